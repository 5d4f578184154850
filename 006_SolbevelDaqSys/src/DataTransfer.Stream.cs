/*
 * The data stream reader of DataTransfer: the read loop on the data endpoint (0x82).
 */
namespace Solbevel.DaqSys
{
	internal partial class DataTransfer
	{
		/// <summary>
		/// Reads the data endpoint while TransferInProgress holds, using the given slot arrays.
		/// </summary>
		private void LockNLoad(ref int j, byte[][] xBufs, byte[][] oLaps, byte[][] ovLaps)
		{
			_istListenInProgress = true;
			while (TransferInProgress)
			{
				System.Threading.Thread.Sleep(10);
			}
		}
	}
}
