/*
 * Progress percentage sent by ProcessProgressChanged, held in a public mutable field.
 */
using System;

namespace Solbevel.DaqSysInterface
{
	public class ProcProgressEventArgs : EventArgs
	{
		public int ProgressInPercent;
	}
}
