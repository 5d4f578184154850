using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GyroSensorAPI_space;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.Gyro
{
	/// <summary>
	/// GyroSensorAPI over the TCP relay stand-in (stubs/IsenHubRelay) on loopback. The relay's
	/// ports are fixed (UDP 2205/2250, TCP 1909), so these tests run one at a time.
	/// </summary>
	[Collection("Relay")]
	public class RelayTests : IDisposable
	{
		readonly string m_folder = Path.Combine(Path.GetTempPath(), "gyro-relay-" + Guid.NewGuid().ToString("N"));
		readonly GyroSensorAPI m_api = GyroSensorAPI.CreateGyroSensorAPI();
		Process m_relay;

		public RelayTests()
		{
			Directory.CreateDirectory(m_folder);
			// Set in the constructor so the loopback relay address is in place before any
			// discovery or connect.
			Environment.SetEnvironmentVariable("GYROSENSOR_RELAY_ADDRESS", "127.0.0.1");
		}

		public void Dispose()
		{
			GyroSensorAPI.DeleteGyroSensorAPI(m_api);
			if (m_relay != null)
				GyroInput.StopRelay(m_relay);
			Directory.Delete(m_folder, true);
		}

		// An IXVATO sensor at rest, counts around 32768: 1 g on z, -10 degree/s about z by the calibration of the tests.
		static string[] IxvatoFrames(int count = 60)
		{
			return Enumerable.Range(0, count).Select(i => GyroInput.Line(i, 32768, 32768, 33768, 33768, 32768, 31036, 32868, 32768, 32668, 250)).ToArray();
		}

		void Connect(params string[] frames)
		{
			// The default path uses the iSenHub protocol with the serial IRN000042 that the
			// identity test expects.
			Connect(CommsType.iSenHub, "IRN000042", frames);
		}

		void Connect(CommsType commsType, string serial, params string[] frames)
		{
			m_relay = GyroInput.StartRelay(GyroInput.Write(m_folder, "frames.txt", frames), serial);
			m_api.SetCommsType(commsType);
			// The address is given in lower case. Discovery reports it in upper case, as
			// GyroInput.Address.
			m_api.SetConnectionPort(GyroInput.Address.ToLower());
			// 1 means success. ConnectToASensorNoRelayHasFails expects -1 for an address the relay
			// does not serve.
			Assert.Equal(1, m_api.Connect(2000));
		}

		[Fact]
		public void DiscoveryFindsTheSensorAndKeepsItsAlias()
		{
			m_relay = GyroInput.StartRelay(GyroInput.Write(m_folder, "frames.txt", GyroInput.Frames(1, 0, 0)), "IRN000042");
			DevicesDiscoverer discoverer = DevicesDiscoverer.CreateDevicesDiscoverer();
			discoverer.SetCommsType(CommsType.iSenHub);
			Assert.True(discoverer.DiscoverDevices(""));
			Assert.Equal(1, discoverer.GetNumberOfDiscoveredDevices());
			Assert.Equal(GyroInput.Address, discoverer.GetNameOfDevice(0));

			string aliases = Path.Combine(m_folder, "IBSAlias.txt");
			// The alias goes into a file and is read back by a fresh discoverer, so the mapping
			// below comes from the file.
			Assert.True(discoverer.UpdateAliasFile(aliases, GyroInput.Address, "left arm"));
			DevicesDiscoverer.DeleteDevicesDiscoverer(discoverer);

			discoverer = DevicesDiscoverer.CreateDevicesDiscoverer();
			Assert.True(discoverer.ReadAliasFile(aliases));
			Assert.Equal("left arm", discoverer.GetAlias(GyroInput.Address));
			Assert.Equal(GyroInput.Address, discoverer.GetParameter("left arm"));
			// Asking for an address with no alias gives back "unknown" here.
			Assert.Equal("unknown", discoverer.GetAlias("unknown"));
		}

		[Fact]
		public void ConnectReadsIdentityAndKeepsUserData()
		{
			Connect(GyroInput.Frames(1, 0, 0));
			Assert.Equal("IRN000042", m_api.GetSerialVersion());
			Assert.Equal("IRN stand-in v1.0.0", m_api.GetFirmwareInfo());
			Assert.True(m_api.SetUserData("left arm"));
			Assert.Equal("left arm", m_api.GetUserData());
			// User data over 20 characters is refused. This text has 27.
			Assert.False(m_api.SetUserData("more than twenty characters"));
		}

		[Fact]
		public void ConnectToASensorNoRelayHasFails()
		{
			m_relay = GyroInput.StartRelay(GyroInput.Write(m_folder, "frames.txt", GyroInput.Frames(1, 0, 0)), "IRN000042");
			m_api.SetCommsType(CommsType.iSenHub);
			m_api.SetConnectionPort("0006660FFFFF");
			// An address the relay does not serve gives -1 and leaves no serial.
			Assert.Equal(-1, m_api.Connect(2000));
			Assert.Null(m_api.GetSerialVersion());
		}

		[Fact]
		public void RangesAndHardwareFrequencyAreSetInTheSensor()
		{
			Connect(GyroInput.Frames(1, 0, 0));
			Assert.Equal(Ranges.Range_4_G, m_api.GetAccRange());
			Assert.True(m_api.SetAccRange(Ranges.Range_12_G));
			Assert.Equal(Ranges.Range_12_G, m_api.GetAccRange());
			// A gyro range passed as the accelerometer range is refused.
			Assert.False(m_api.SetAccRange(Ranges.Range_450_D));
			Assert.True(m_api.SetGyroRange(Ranges.Range_2000_D));
			Assert.Equal(Ranges.Range_2000_D, m_api.GetGyroRange());

			Assert.Equal(250.0, m_api.GetHardwareFreq(), 1);
			// SetHardwareFreq returns the rate in effect, here the 100 Hz asked for.
			Assert.Equal(100.0, m_api.SetHardwareFreq(100.0), 1);
			Assert.Equal(100.0, m_api.GetHardwareFreq(), 1);
		}

		[Fact]
		public void CalibrationWrittenToTheSensorReadsBack()
		{
			Connect(GyroInput.Frames(1, 0, 0));
			// Before any write the sensor holds no calibration, so reading it back fails.
			Assert.False(m_api.IsCalibrationDataAvailableInMemory());
			Assert.False(m_api.ReadCalibrationParametersFromSensor());

			Assert.True(m_api.WriteCalibrationParametersToSensor(GyroInput.Write(m_folder, "s.cal", GyroInput.Cal3)));
			// Cal3 goes into the sensor as format 4 because of its 0.00001 cross term. The
			// diagonal case below becomes format 1.
			Assert.Equal(4, m_api.CalibrationDataFormatInMemory());
			Assert.True(m_api.ReadCalibrationParametersFromSensor());
			string saved = Path.Combine(m_folder, "sensor.cal");
			Assert.True(m_api.SaveSensorCalibrationParameters(saved));
			string[] lines = File.ReadAllLines(saved);
			// The saved file reproduces the Cal3 lines, so the values survive the trip through the
			// sensor.
			Assert.Contains("  <Version> 3.0 </Version>", lines);
			Assert.Contains("  <bm>8192 8192 8192</bm>", lines);
			Assert.Contains(lines, l => l.Contains("<Reference_Temperature> 250 </Reference_Temperature>"));
		}

		[Fact]
		public void CalibrationInTheFirstFormatConvertsAsTheFile()
		{
			// Diagonal matrices go into the sensor as format 1, one gain an axis.
			string cal = GyroInput.Write(m_folder, "s.cal", GyroInput.Cal3.Replace("0.00001", "0").Replace("8192", "32768"));
			string[] frames = IxvatoFrames();
			Connect(CommsType.IiSenHub, "STANDIN", frames);
			Assert.True(m_api.WriteCalibrationParametersToSensor(cal));
			Assert.Equal(1, m_api.CalibrationDataFormatInMemory());
			Assert.True(m_api.ReadCalibrationParametersFromSensor());

			Assert.True(m_api.StartSerialAcquisition());
			// 60 frames, less the held-back last one and the 49 reference frames, leave 10
			// processed samples.
			Assert.True(Poll.Until(() => m_api.GetNumberOfProcessedData() == frames.Length - 1 - 49, 20000));
			m_api.StopAcquisition();
			ConvertedData conv = new ConvertedData();
			Assert.True(m_api.GetConvertedData(0, ref conv));
			// Acc Z is 0.001 × (33768 − 32768) = 1 g and gyro Z is 0.1 × (32668 − 32768) = −10
			// degree/s, the same as with the file calibration.
			Assert.Equal(1.0, conv.m_accZ, 6);
			Assert.Equal(-10.0, conv.m_gyroZ, 5);
		}

		[Fact]
		public void OrientationOnTheSensorComesWithItsTime()
		{
			// Firmware 0.0.7 and a calibration in memory format 4 make the sensor stamp its frames; the
			// first 500 (two seconds at the nominal 250 Hz) are skipped.
			Connect(CommsType.IiSenHub, "STANDIN", IxvatoFrames(700));
			Assert.True(m_api.WriteCalibrationParametersToSensor(GyroInput.Write(m_folder, "s.cal", GyroInput.Cal3.Replace("8192", "32768"))));
			Assert.Equal(4, m_api.CalibrationDataFormatInMemory());
			m_api.SetCalculationMode(CalculationMode.Calculation_On_Sensor);
			Assert.True(m_api.StartSerialAcquisition());
			// More than 100 samples must be held for index 100 to exist.
			Assert.True(Poll.Until(() => m_api.GetNumberOfProcessedData() > 100, 20000));
			m_api.StopAcquisition();
			// 200 frames a second, stamped in 0.1 ms.
			ProcessedData first = new ProcessedData(), later = new ProcessedData();
			Assert.True(m_api.GetProcessedData(0, ref first));
			Assert.True(m_api.GetProcessedData(100, ref later));
			// Samples 100 apart differ by 0.5 s, not the 0.4 s that 250 Hz would give.
			Assert.Equal(0.5, later.m_time - first.m_time, 4);
		}

		[Fact]
		public void MagnetometerBiasIsWrittenToAndResetInTheSensor()
		{
			Connect(GyroInput.Frames(1, 0, 0));
			string cal = GyroInput.Write(m_folder, "s.cal", GyroInput.Cal5);
			Assert.True(m_api.WriteCalibrationParametersToSensor(cal));
			// Cal5 adds Case_Quaternion and Correction_Bm and goes in as format 6.
			Assert.Equal(6, m_api.CalibrationDataFormatInMemory());

			// Magnetometer X and Y trace a circle of 2000 counts around (8232, 8167) with Z fixed
			// at 8192. 200 steps of 0.1 rad go round a little over three times.
			string[] sphere = Enumerable.Range(0, 200).Select(i => string.Format("{0}; 8192; 8192; 9192; {1}; {2}; 8192; 8192; 8192; 8192; 250;",
				1001 + i, Math.Round(8232 + 2000 * Math.Cos(i * 0.1)), Math.Round(8167 + 2000 * Math.Sin(i * 0.1)))).ToArray();
			Assert.True(m_api.CalibrateBiasOfMagnetometer(GyroInput.Write(m_folder, "raw.txt", sphere), cal));
			// With no path given, the fitted bias is written to the connected sensor, and
			// ResetMagnetometerBias then resets it there.
			Assert.True(m_api.WriteBiasOfMagnetometer());
			Assert.True(m_api.ResetMagnetometerBias());
		}

		[Fact]
		public void AcquisitionStreamsTheFramesOfTheInputFile()
		{
			// The file calibration is set before connecting and applies to the streamed frames.
			Assert.True(m_api.SetCalibrationFile(GyroInput.Write(m_folder, "s.cal", GyroInput.Cal3)));
			// 602 frames: 100 at rest, then about 2 s at 45 degree/s, roughly a 90 degree turn.
			string[] frames = GyroInput.Frames(100, 502, 45.0);
			Connect(frames);
			Assert.True(m_api.StartSerialAcquisition());
			Assert.True(m_api.IsRecording(10));
			// The last frame waits for a separator that never comes.
			Assert.True(Poll.Until(() => m_api.GetNumberOfProcessedData() == frames.Length - 1 - 49, 20000));
			m_api.StopAcquisition();

			// All frames but the held-back last one arrive, 601 of 602, and none is missing.
			Assert.Equal(frames.Length - 1, m_api.GetNumberOfArrivedPackets());
			Assert.Equal(0, m_api.GetNumberOfMissingPackets());
			// The relay's pace is only checked to lie between 200 and 300 frames a second.
			Assert.InRange(m_api.GetFreqArrivingPackets(), 200.0, 300.0);
			RawData raw = new RawData();
			Assert.True(m_api.GetRawData(0, ref raw));
			// The first stored raw sample is frame 49, the first after the reference frames,
			// rebuilt in GyroInput.Line's format.
			Assert.Equal(frames[49], GyroInput.Line(raw.m_count, raw.m_accX, raw.m_accY, raw.m_accZ, raw.m_magX, raw.m_magY, raw.m_magZ, raw.m_gyroX, raw.m_gyroY, raw.m_gyroZ, raw.m_temp));
			ProcessedData proc = new ProcessedData();
			Assert.True(m_api.GetProcessedData(-1, ref proc));
			// A turn of about 90 degrees about Z, applied on top of the half-turn reference, gives
			// −sin(pi/4) on Y. One decimal place absorbs the frames short of a full 90.
			Assert.Equal(-Math.Sin(Math.PI / 4), proc.m_quatY, 1);
		}

		[Fact]
		public void TheIxvatoProtocolStreamsSignedFramesAroundTheMiddle()
		{
			// The same sensor as the other tests, its counts moved from 8192 up to 32768.
			Assert.True(m_api.SetCalibrationFile(GyroInput.Write(m_folder, "s.cal", GyroInput.Cal3.Replace("8192", "32768"))));
			string[] frames = IxvatoFrames();
			Connect(CommsType.IiSenHub, "STANDIN", frames);
			Assert.Equal("STANDIN", m_api.GetSerialVersion());
			Assert.Equal(250.0, m_api.GetHardwareFreq(), 6);
			Assert.True(m_api.SetUserData("left arm"));
			// The returned user data is padded with NUL characters, so it is trimmed before
			// comparing.
			Assert.Equal("left arm", m_api.GetUserData().TrimEnd('\0'));

			Assert.True(m_api.StartSerialAcquisition());
			Assert.True(Poll.Until(() => m_api.GetNumberOfProcessedData() == frames.Length - 1 - 49, 20000));
			m_api.StopAcquisition();
			RawData raw = new RawData();
			Assert.True(m_api.GetRawData(0, ref raw));
			// IXVATO counts start at 0, so raw sample 0 is the frame with count 49.
			Assert.Equal(frames[49], GyroInput.Line(raw.m_count, raw.m_accX, raw.m_accY, raw.m_accZ, raw.m_magX, raw.m_magY, raw.m_magZ, raw.m_gyroX, raw.m_gyroY, raw.m_gyroZ, raw.m_temp));
			ConvertedData conv = new ConvertedData();
			Assert.True(m_api.GetConvertedData(0, ref conv));
			Assert.Equal(-10.0, conv.m_gyroZ, 6);
		}

		[Fact]
		public void FramesCutShortOrOutOfSequenceCountAsMissing()
		{
			// Counts run from 1001 to 1080.
			string[] frames = GyroInput.Frames(80, 0, 0.0);
			// Frame 1002 is left out, 1030 is cut short, 1050..1052 are left out.
			frames[29] = "1030, 8192, 8192, 9192, 9192,";
			// Index 1 is count 1002 and indices 49 to 51 are counts 1050 to 1052, which leaves 76
			// lines.
			frames = frames.Where((f, i) => i != 1 && (i < 49 || i > 51)).ToArray();
			Connect(frames);
			Assert.True(m_api.StartSerialAcquisition());
			// 74 packets arrive. The cut-short 1030 is not counted, and the last frame waits for
			// its separator.
			Assert.True(Poll.Until(() => m_api.GetNumberOfArrivedPackets() == frames.Length - 2, 20000));
			m_api.StopAcquisition();

			// The missing ones are 1002, 1030 and 1050 to 1052, five in all.
			Assert.Equal(5, m_api.GetNumberOfMissingPackets());
			RawData raw = new RawData();
			Assert.True(m_api.GetRawData(-1, ref raw));
			// The last stored frame is 1079, because 1080 is the one held back.
			Assert.Equal(1079, raw.m_count);
		}
	}
}
