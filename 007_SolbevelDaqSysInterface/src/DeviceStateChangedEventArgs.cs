/*
 * Carries the new DeviceState to StateChanged handlers; the state is set once in the constructor
 * and only readable afterwards.
 */
using System;

namespace Solbevel.DaqSysInterface
{
	public class DeviceStateChangedEventArgs : EventArgs
	{
		private readonly DeviceState _state;

		public DeviceState State { get { return _state; } }

		public DeviceStateChangedEventArgs(DeviceState state)
		{
			this._state = state;
		}
	}
}
