using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using EvroLin;
using NgimuDevice;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.EvroLinIws
{
	/// <summary>
	/// Stand-in IMUs (stubs/NgimuDevice) started in-process on 127.0.0.21-29, ports 9201-9299,
	/// fed from a small input; disposed with the test.
	/// </summary>
	public class IwsStandIns : IDisposable
	{
		// Two quaternions, two sensor rows (gyro, acc in g, mag, barometer), one GPS line.
		public const string Input =
			"quaternion 1 0 0 0\nquaternion 0.7071 0.7071 0 0\n" +
			"sensors 1 2 3 0 0 1 10 20 30 1000\nsensors 1 2 3 0.5 0 1 10 20 30 1001\n" +
			"temperature 25\nbattery 90\nhumidity 40\nrssi 70\nanalogue 0.1 0.2 0.3 0.4 0.5 0.6 0.7 0.8\n" +
			"auxserial $GPGGA,123519,4807.038,N,01131.000,W,1,08,0.9,545.4,M,46.9,M,,*47\n";

		readonly string m_file = Path.GetTempFileName();
		readonly List<ImuDevice> m_devices = new List<ImuDevice>();
		public readonly List<Sensor> Sensors = new List<Sensor>();

		public IwsStandIns()
		{
			File.WriteAllText(m_file, Input);
		}

		/// <summary>
		/// Starts a stand-in at 127.0.0.&lt;last&gt;:&lt;port&gt;; its ID in the search is "name - serial".
		/// </summary>
		public string Start(int last, int port, string name, bool master = false)
		{
			lock (m_devices)
				m_devices.Add(new ImuDevice(m_file, IPAddress.Parse("127.0.0." + last), port, name, "S" + port, master));
			return name + " - S" + port;
		}

		public void Stop(int index)
		{
			m_devices[index].Dispose();
		}

		public ConnectionInfo Find(string id)
		{
			SensorDiscoverer discoverer = new SensorDiscoverer();
			discoverer.LookForDevices(Sensor.SensorModel.IXVATO_IWS, ConnectionInfo.CommunicationSystem.WiFi, 1000);
			ConnectionInfo info = discoverer.GetConnectionInfo(id);
			discoverer.QuitSearch();
			Assert.NotNull(info);
			return info;
		}

		public Sensor Connect(string id)
		{
			Sensor sensor = Sensor.CreateSensor(Sensor.SensorModel.IXVATO_IWS);
			Assert.True(sensor.Connect(Find(id)));
			Sensors.Add(sensor);
			return sensor;
		}

		public void Dispose()
		{
			foreach (Sensor sensor in Sensors)
				if (sensor.IsConnected())
					sensor.Disconnect();
			foreach (ImuDevice device in m_devices)
				device.Dispose();
			File.Delete(m_file);
		}
	}
}
