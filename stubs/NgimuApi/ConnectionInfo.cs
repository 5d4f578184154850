// Stands in for the IMU vendor API's connection descriptions (NgimuApi), which are not served:
// where a Connection sends to and listens on, over UDP or over a serial port.
using System.Net;

namespace NgimuApi
{
	public interface IConnectionInfo
	{
	}

	public class UdpConnectionInfo : IConnectionInfo
	{
		/// <summary>
		/// The device's address, where messages are sent.
		/// </summary>
		public IPAddress SendIPAddress { get; set; }

		/// <summary>
		/// The port the device receives on.
		/// </summary>
		public int SendPort { get; set; }

		/// <summary>
		/// The local port the device sends to; 0 takes a free port when the connection opens.
		/// </summary>
		public int ReceivePort { get; set; }

		/// <summary>
		/// The local address the connection listens on.
		/// </summary>
		public IPAddress AdapterIPAddress { get; set; }

		public override string ToString()
		{
			return string.Format("UDP {0}:{1} -> {2}:{3}", SendIPAddress, SendPort, AdapterIPAddress, ReceivePort);
		}
	}

	public class SerialConnectionInfo : IConnectionInfo
	{
		public string PortName { get; set; }

		public int BaudRate { get; set; }

		public bool RtsCtsEnabled { get; set; }

		public override string ToString()
		{
			return string.Format("Serial {0} {1}", PortName, BaudRate);
		}
	}
}
