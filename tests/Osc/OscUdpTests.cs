using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NgimuApi;
using Rug.Osc;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.Osc
{
	/// <summary>
	/// A connection to a UDP socket playing the device on loopback ports 9101-9107.
	/// </summary>
	public class OscUdpTests
	{
		static Connection Open(int devicePort, int receivePort)
		{
			Connection connection = new Connection(new UdpConnectionInfo { SendIPAddress = IPAddress.Loopback, SendPort = devicePort, AdapterIPAddress = IPAddress.Loopback, ReceivePort = receivePort });
			connection.Connect();
			return connection;
		}

		static OscMessage Receive(Socket device, int timeout)
		{
			if (!device.Poll(timeout * 1000, SelectMode.SelectRead))
				return null;
			byte[] buffer = new byte[2048];
			int count = device.Receive(buffer);
			return (OscMessage)OscPacket.Read(buffer, count);
		}

		[Fact]
		public void AReplyThatNeverComesIsSentAgainThenGivenUp()
		{
			using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9101)))
			using (Connection connection = Open(9101, 9102))
			{
				Stopwatch watch = Stopwatch.StartNew();
				Assert.Equal(CommunicationProcessResult.RetriesExceedLimit, Commands.Send(connection, Command.Sleep, 50, 2));
				Assert.InRange(watch.ElapsedMilliseconds, 140, 3000);
				for (int i = 0; i < 3; i++)
					Assert.Equal("/sleep", Receive(device.Client, 500).Address);
				Assert.Null(Receive(device.Client, 50));

				connection.Dispose();
				Assert.Equal(CommunicationProcessResult.Failed, Commands.Send(connection, Command.Sleep, 50, 2));
			}
		}

		[Fact]
		public void AnAnswerToARetrySucceedsAndTheSettingTakesWhatTheDeviceAnswered()
		{
			using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9103)))
			using (Connection connection = Open(9103, 9104))
			{
				IPEndPoint host = new IPEndPoint(IPAddress.Loopback, 9104);
				Thread answerer = new Thread(() =>
				{
					Receive(device.Client, 2000);
					OscMessage second = Receive(device.Client, 2000);
					byte[] answer = new OscMessage(second.Address, 40f).ToByteArray();
					device.Send(answer, answer.Length, host);
					byte[] echo = Receive(device.Client, 2000).ToByteArray();
					device.Send(echo, echo.Length, host);
				});
				answerer.Start();
				connection.Settings.SendRates.SendRateQuaternion.Value = 50;

				Assert.Equal(CommunicationProcessResult.Succeeded, connection.Settings.SendRates.SendRateQuaternion.Write(300, 3));
				Assert.Equal(40f, connection.Settings.SendRates.SendRateQuaternion.Value);
				Assert.True(connection.Settings.SendRates.SendRateQuaternion.HasRemoteValue);
				byte[] back;
				Assert.Equal(CommunicationProcessResult.Succeeded, Commands.Send(connection, Command.SendHeartbeat, 1000, 0, out back, new byte[] { 1, 2, 3 }));
				Assert.Equal(new byte[] { 1, 2, 3 }, back);
				answerer.Join(3000);
			}
		}

		[Fact]
		public void DataInABundleRaisesReceivedWithTheBundleTimeAndTheListenerSeesItsOrigin()
		{
			using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9105)))
			using (Connection connection = Open(9105, 9106))
			using (OscListener listener = new OscListener(9107))
			{
				ManualResetEvent got = new ManualResetEvent(false);
				decimal time = 0;
				connection.Quaternion.Received += (sender, e) => { time = ((NgimuApi.Data.QuaternionData)sender).Timestamp.SecondsDecimal; got.Set(); };
				IPEndPoint from = null;
				ManualResetEvent heard = new ManualResetEvent(false);
				listener.Attach("/sync", m => { from = m.Origin; heard.Set(); });
				listener.Connect();

				byte[] data = new OscBundle(new OscTimeTag(3UL << 32), new OscMessage("/quaternion", 1f, 0f, 0f, 0f)).ToByteArray();
				device.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, 9106));
				byte[] sync = new OscBundle(new OscTimeTag(1), new OscMessage("/sync", OscTimeTag.Now)).ToByteArray();
				device.Send(sync, sync.Length, new IPEndPoint(IPAddress.Loopback, 9107));

				Assert.True(got.WaitOne(2000));
				Assert.Equal(3m, time);
				Assert.Equal(1f, connection.Quaternion.Quaternion.W);
				Assert.True(heard.WaitOne(2000));
				Assert.Equal(9105, from.Port);
			}
		}
	}
}
