using System;
using System.Collections.Generic;
using System.Linq;
using CyUSB;
using IxviRo.Shared.Definitions;
using Solbevel.DaqSys;
using Solbevel.DaqSys.Exceptions;
using Solbevel.DaqSysInterface;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.DaqSys
{
	// The stand-in receiver is one process-wide USB bus: every class that plugs it joins this collection.
	[CollectionDefinition("Receiver", DisableParallelization = true)]
	public class ReceiverCollection { }

	// The device jobs of DaqSystem on the stand-in receiver (stubs/CyUSB/Receiver.cs).
	[Collection("Receiver")]
	public class ReceiverJobsTests : IDisposable
	{
		/// <summary>
		/// Set by Open; _daq stays null when a test fails before opening, which Dispose checks.
		/// </summary>
		Receiver _receiver;
		DaqSystem _daq;
		/// <summary>
		/// Every state DaqSystem reports through StateChanged after Open subscribes, in order; both
		/// the handler and the reading test take the list's lock.
		/// </summary>
		readonly List<DeviceState> _states = new List<DeviceState>();

		/// <summary>
		/// StateChanged is subscribed only after the constructor returns, so states passed through
		/// while opening never reach _states.
		/// </summary>
		DaqSystem Open(params string[] lines)
		{
			_receiver = Receiver.FromLines(lines);
			Receiver.Plug(_receiver);
			_daq = new DaqSystem();
			_daq.StateChanged += (s, e) => { lock (_states) _states.Add(e.State); };
			return _daq;
		}

		DaqSystem OpenEight()
		{
			// Used by most tests: the reports run from 1 to 8, so eight sensors are installed, of
			// which only 1, 2, 3 and 5 answer, 3 with bad electrode contact; there are foot
			// switches 1 and 2, and the radio is on channel 2.
			return Open("hardware = 1.4", "firmware = 2.3", "type = 0", "rf = 2", "sensors = 1 2 3 5", "footswitches = 1 2", "badelectrodes = 3");
		}

		// Unplugged first: DaqSystem.Dispose reads the receiver type, which a receiver in an error state refuses.
		public void Dispose()
		{
			Receiver.Unplug();
			if (_daq != null)
				_daq.Dispose();
		}

		internal static void Fails(DeviceError error, Action job)
		{
			// Passes only if the job throws DaqDeviceException whose message ends in "DA", the
			// numeric value of the expected error and "]".
			var e = Assert.Throws<DaqDeviceException>(job);
			Assert.EndsWith("DA" + (int)error + "]", e.Message);
		}

		[Fact]
		public void OpensTheReceiverAndReadsWhatItIs()
		{
			var daq = Open("hardware = 1.4", "firmware = 3.1", "type = 1", "mode = 0", "sensors = 1");
			Assert.Equal(DeviceState.Idle, daq.State);
			Assert.Equal(DeviceError.Success, daq.InitialError);
			Assert.Equal("Solbevel", string.Join(",", daq.Type));
			Assert.Equal("Master", string.Join(",", daq.Mode));
			// Firmware that answers the version query gives its major only.
			Assert.Equal(3, daq.FirmwareVersion.Single().Major);
			Assert.Equal(0, daq.FirmwareVersion.Single().Minor);
			Assert.Equal(4, daq.HardwareVersion.Single().Minor);
			// The installed counts follow the type, not the sensors line: type 1 gives 16 sensors
			// and 2 foot switches, though only sensor 1 is listed.
			Assert.Equal(16, daq.InstalledSensors);
			Assert.Equal(2, daq.InstalledFootSwSensors);
			var f = daq.DeviceDependentFunctionalities.Single();
			Assert.True(f.RfFrequencySettingSupported && f.SelectiveMemoryReadingSupported && f.FromSensorInfoReadingSupported
				&& f.GyroscopeOffsetCalibSupported && f.MPLStatusSavingSupported);
			// Start-up: sync out, FIFO reset, internal trigger off; all installed sensors and foot switches on.
			Assert.Equal(1, _receiver.SyncOutPulses);
			Assert.Equal(1, _receiver.FifoResets);
			// With 16 sensors installed, bytes 1 and 2 are both 0xFF; bit 0 of byte 3 is the foot
			// switch bit that EnablesAndConfiguresSensorsAndFootSwitches clears and sets.
			Assert.Equal(new byte[] { 0xFF, 0xFF, 0x01 }, _receiver.SensorFrame.Skip(1).Take(3));
		}

		[Fact]
		public void SmallBoardIsTheLightTypeWithFourSensors()
		{
			var daq = Open("type = 10", "mode = 2", "firmware = 1.1", "sensors = 1 2");
			Assert.Equal("SolbevelLight", string.Join(",", daq.Type));
			Assert.Equal("MasterSlave", string.Join(",", daq.Mode));
			// Type 10 gives four sensors and no foot switches.
			Assert.Equal(4, daq.InstalledSensors);
			Assert.Equal(0, daq.InstalledFootSwSensors);
			Assert.False(daq.DeviceDependentFunctionalities.Single().SelectiveMemoryReadingSupported);
		}

		[Fact]
		public void ConfiguresTheCapture()
		{
			var daq = OpenEight();
			var config = daq.CaptureConfiguration();
			config.ExternalTriggerEnabled = true;
			config.FootSwProtocol = FootSwProtocol.QuarterFoot;
			daq.ConfigureCapture(config);
			Assert.True(_receiver.ExternalTrigger);
			// Once QuarterFoot is chosen, byte 2 of the receiver's capture setup holds 2. Fields
			// left unset, such as the sampling rate, read back as CaptureConfiguration first gave
			// them.
			Assert.Equal(2, _receiver.CaptureSetup[2]);
			var back = daq.CaptureConfiguration();
			Assert.True(back.ExternalTriggerEnabled);
			Assert.Equal(FootSwProtocol.QuarterFoot, back.FootSwProtocol);
			Assert.Equal(SamplingRate.Hz_2000, back.SamplingRate);
		}

		[Fact]
		public void EnablesAndConfiguresSensorsAndFootSwitches()
		{
			var daq = OpenEight();
			daq.DisableSensor(2);
			daq.DisableFootSwSensors();
			// Disabling sensor 2 clears bit 1 of byte 1: 0xFF with 0x02 cleared is 0xFD.
			Assert.Equal(0xFD, _receiver.SensorFrame[1]);
			Assert.Equal(0, _receiver.SensorFrame[3] & 0x01);
			daq.EnableSensor(2);
			daq.EnableFootSwSensors();
			Assert.Equal(0xFF, _receiver.SensorFrame[1]);
			Assert.Equal(1, _receiver.SensorFrame[3] & 0x01);

			daq.ConfigureSensor(new SensorConfiguration { SensorType = SensorType.INERTIAL_SENSOR,
				AccelerometerFullScale = AccelerometerFullScale.g_8, GyroscopeFullScale = GyroscopeFullScale.dps_2000 }, 5);
			// The configuration of sensor 5 lands in bytes 5 and 16 of the frame, and
			// SensorConfiguration(5) reads the same values back.
			Assert.Equal(0x02, _receiver.SensorFrame[5]);
			Assert.Equal(0xAB, _receiver.SensorFrame[16]);
			var c = daq.SensorConfiguration(5);
			Assert.Equal(SensorType.INERTIAL_SENSOR, c.SensorType);
			Assert.Equal(AccelerometerFullScale.g_8, c.AccelerometerFullScale);
			Assert.Equal(GyroscopeFullScale.dps_2000, c.GyroscopeFullScale);
		}

		[Fact]
		public void TurnsLedsOnAndOff()
		{
			var daq = OpenEight();
			daq.TurnSensorLedOn(2);
			Assert.Equal(new[] { 2 }, _receiver.LedsOn);
			daq.TurnAllSensorLedsOn();
			Assert.Equal(new[] { 1, 2, 3, 5, 17, 18 }, _receiver.LedsOn);
			daq.TurnAllSensorLedsOff();
			Assert.Empty(_receiver.LedsOn);
		}

		[Fact]
		public void ChecksElectrodesAndOffsetsOfTheSensorsThatAnswer()
		{
			var daq = OpenEight();
			var reports = daq.CheckElectrodeImpedance(0);
			// 3 has bad contact, 4 and 6..8 are installed but do not answer, 9.. are not installed.
			Assert.Equal("Passed,Passed,Failed,Failed,Passed,Failed,Failed,Failed,NotExecuted", string.Join(",", reports.Take(9)));
			daq.DetectAccelerometerOffset(1);
			// Requests holds each job the receiver was asked for, in order, with its argument;
			// after the offset detection, bit 2 of byte 3 reads 0.
			Assert.Equal(new[] { "impedance 0", "offset 1" }, _receiver.Requests);
			Assert.Equal(0, _receiver.SensorFrame[3] & 0x04);
		}

		[Fact]
		public void CalibratesImuAndGyroscopeWithProgress()
		{
			var daq = OpenEight();
			// The calibration re-applies the sensor's configuration, so the sensor must have been configured.
			daq.ConfigureSensor(new SensorConfiguration { SensorType = SensorType.INERTIAL_SENSOR,
				AccelerometerFullScale = AccelerometerFullScale.g_4, GyroscopeFullScale = GyroscopeFullScale.dps_500 }, 5);
			var progress = new List<int>();
			daq.ProcessProgressChanged += (s, e) => progress.Add(e.ProgressInPercent);
			daq.CalibrateSensorImuOffset(5);
			Assert.Equal(100, progress.Last());
			// Each value must be below the next. Zip pairs neighbours, so 10, 40, 100 gives true,
			// true, while a repeated 40 would fail.
			Assert.True(progress.Zip(progress.Skip(1), (a, b) => a < b).All(x => x));
			progress.Clear();
			daq.CalibrateGyroscopeOffset(5);
			Assert.Equal(100, progress.Last());
			Assert.Contains("imu 5", _receiver.Requests);
			Assert.Contains("gyro 5", _receiver.Requests);
		}

		[Fact]
		public void MovesReceiverAndSensorsToAnotherRadioChannel()
		{
			var daq = OpenEight();
			Assert.Equal(RFChannel.RFChannel_2, daq.DeviceRFChannel(0));
			// The sensors are moved before the receiver. Afterwards the receiver records channel 6
			// for the sensors, and DaqSystem reads channel 6 back for the receiver.
			daq.ChangeSensorsRFChannel(RFChannel.RFChannel_6, 0);
			daq.ChangeDeviceRFChannel(RFChannel.RFChannel_6, 0);
			Assert.Equal(6, _receiver.SensorsRfChannel);
			Assert.Equal(RFChannel.RFChannel_6, daq.DeviceRFChannel(0));
		}

		[Fact]
		public void RecordsIntoSensorMemoryAndClearsIt()
		{
			var daq = OpenEight();
			// The installed sensors that do not answer, 4 and 6 to 8, are disabled before
			// recording, which leaves only 1, 2, 3 and 5 on.
			foreach (int absent in new[] { 4, 6, 7, 8 })
				daq.DisableSensor(absent);
			daq.StartSensorMemoryRecording(10);
			Assert.True(_receiver.Recording);
			daq.StopSensorMemoryRecording();
			Assert.False(_receiver.Recording);
			// One start and stop leaves one trial in the receiver's memory, and
			// ClearSensorMemory(0) removes it.
			Assert.Single(_receiver.MemoryTrials);
			daq.EnableSensorMemoryMode();
			Assert.True(_receiver.MemoryMode);
			daq.DisableSensorMemoryMode();
			Assert.False(_receiver.MemoryMode);
			daq.ClearSensorMemory(0);
			Assert.Empty(_receiver.MemoryTrials);
		}

		[Fact]
		public void UpdatesTheFpgaFromTheInstalledImage()
		{
			var daq = OpenEight();
			daq.UpdateFirmware(0);
			// The image text fills the first 22 bytes of the 272 the receiver was sent, and the
			// update ends with DaqSystem back in Idle.
			Assert.Equal("PLACEHOLDER FPGA IMAGE", System.Text.Encoding.ASCII.GetString(_receiver.FpgaImage, 0, 22));
			Assert.Equal(272, _receiver.FpgaImage.Length);
			Assert.Equal(DeviceState.Idle, daq.State);
		}

		[Fact]
		public void SeesTheReceiverUnpluggedAndPluggedAgain()
		{
			var daq = OpenEight();
			Receiver.Unplug();
			Assert.Equal(DeviceState.NotConnected, daq.State);
			Receiver.Plug(_receiver);
			Assert.Equal(DeviceState.Idle, daq.State);
			// The recorded events hold NotConnected three times for the one unplug and a single
			// Idle for the replug.
			lock (_states)
				Assert.Equal("NotConnected,NotConnected,NotConnected,Idle", string.Join(",", _states));
		}

		[Fact]
		public void WithoutFpgaTheReceiverStopsInErrorAndRefusesActions()
		{
			var daq = Open("fpga = 0", "sensors = 1");
			// With fpga = 0, opening stops in InitializingError, and both a sensor job and a
			// firmware update are then refused with the state error.
			Assert.Equal(DeviceState.InitializingError, daq.State);
			Assert.Equal(DeviceError.FpgaConfiguredFlagNotAsserted, daq.InitialError);
			Fails(DeviceError.ActionNotAllowedInTheCurrentDeviceState, () => daq.EnableSensor(1));
			Fails(DeviceError.ActionNotAllowedInTheCurrentDeviceState, () => daq.UpdateFirmware(0));
		}

		[Fact]
		public void RejectsWrongSensorAndReceiverNumbers()
		{
			var daq = OpenEight();
			// Sensor numbers start at 1, so -1, -3 and 0 are all refused. Receiver index 1 fails
			// as not connected because only receiver 0 exists.
			Fails(DeviceError.WrongSensorNumber, () => daq.EnableSensor(-1));
			Fails(DeviceError.WrongSensorNumber, () => daq.TurnSensorLedOn(-3));
			Fails(DeviceError.WrongSensorNumber, () => daq.SensorConfiguration(0));
			Fails(DeviceError.DeviceNotConnected, () => daq.DeviceRFChannel(1));
			// The refused LED call lit nothing on the receiver.
			Assert.Empty(_receiver.LedsOn);
		}
	}
}
