// Starts the stand-in IMU (see ImuDevice.cs):
//   NgimuDevice.exe <input file> [--ip 127.0.0.1] [--port 9010] [--name NAME] [--serial SERIAL]
//                   [--master] [--seconds N]
// Several instances on different ports (or loopback addresses) stand for several IMUs.
using System;
using System.Net;
using System.Threading;

namespace NgimuDevice
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: NgimuDevice.exe <input file> [--ip 127.0.0.1] [--port 9010] [--name NAME] [--serial SERIAL] [--master] [--seconds N]");
				return 2;
			}
			IPAddress ip = IPAddress.Loopback;
			int port = 9010;
			string name = null, serial = null;
			bool master = false;
			int seconds = -1;
			for (int i = 1; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--ip": ip = IPAddress.Parse(args[++i]); break;
					case "--port": port = int.Parse(args[++i]); break;
					case "--name": name = args[++i]; break;
					case "--serial": serial = args[++i]; break;
					case "--master": master = true; break;
					case "--seconds": seconds = int.Parse(args[++i]); break;
					default:
						Console.Error.WriteLine("unknown argument " + args[i]);
						return 2;
				}
			}
			if (ip.GetAddressBytes()[0] != 127)
			{
				Console.Error.WriteLine("the stand-in runs on loopback addresses (127.x.x.x) only");
				return 2;
			}
			using (ImuDevice device = new ImuDevice(args[0], ip, port, name ?? "IMU " + port, serial ?? ip.GetAddressBytes()[3].ToString("X2") + port.ToString("X4"), master))
			{
				Console.WriteLine("IMU stand-in on {0}", device.EndPoint);
				Thread.Sleep(seconds < 0 ? Timeout.Infinite : seconds * 1000);
			}
			return 0;
		}
	}
}
