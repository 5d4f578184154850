/*
 * Part of the stand-in receiver (Receiver.cs): what it sends on the bulk IN data endpoint 0x82.
 */
namespace CyUSB
{
	public partial class Receiver
	{
		/// <summary>
		/// One read of the data endpoint: fills buf with up to len bytes and sets len to the count
		/// sent. No data yet: the stream is written with the capture reader.
		/// </summary>
		internal bool ReadData(CyUSBEndPoint endPoint, ref byte[] buf, ref int len)
		{
			len = 0;
			return true;
		}
	}
}
