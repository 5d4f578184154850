using System;
using Solbevel.DaqSys;
using Solbevel.DaqSys.Exceptions;
using Solbevel.DaqSys.Helpers;
using Solbevel.DaqSysInterface;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.DaqSys
{
	// The pure rules DaqSystem's jobs rest on, without a receiver.
	public class RulesTests
	{
		static string Code(DaqDeviceExceptionType type, DeviceError error)
		{
			return "[" + (int)type + "DA" + (int)error + "]";
		}

		[Fact]
		public void CaptureSetupFrameCarriesTheRateAndRejectsOthers()
		{
			var config = new CaptureConfiguration { SamplingRate = SamplingRate.Hz_2000 };
			var frame = new byte[38];
			frame[7] = 0x55;
			Assert.Equal(DeviceError.Success, CaptureConfigurationConverter.EncodeParameters(config, frame));
			Assert.Equal(2, frame[2]);
			Assert.Equal(0, frame[7]);

			var back = new CaptureConfiguration { SamplingRate = (SamplingRate)9 };
			frame[2] = 0x06;
			Assert.Equal(DeviceError.Success, CaptureConfigurationConverter.DecodeParameters(back, frame));
			Assert.Equal(SamplingRate.Hz_2000, back.SamplingRate);

			frame[2] = 0x01;
			Assert.Equal(DeviceError.WrongCaptureConfigurationSamplingRateFromDevice, CaptureConfigurationConverter.DecodeParameters(back, frame));
			Assert.Equal(DeviceError.WrongCaptureConfigurationSamplingRate,
				CaptureConfigurationConverter.EncodeParameters(new CaptureConfiguration { SamplingRate = (SamplingRate)1 }, frame));
			Assert.Equal(2000, SamplingRateHelper.ConvertEnumToUShort(SamplingRate.Hz_2000));
		}

		[Fact]
		public void FullScalesConvertBothWaysAndRejectOtherRanges()
		{
			foreach (ushort g in new ushort[] { 2, 4, 8, 16 })
				Assert.Equal(g, AccelerometerFullScaleHelper.ConvertEnumToUShort(AccelerometerFullScaleHelper.ConvertUShortToEnum(g)));
			foreach (ushort dps in new ushort[] { 250, 500, 1000, 2000 })
				Assert.Equal(dps, GyroscopeFullScaleHelper.ConvertEnumToUShort(GyroscopeFullScaleHelper.ConvertUShortToEnum(dps)));
			Assert.Equal(AccelerometerFullScale.g_8, AccelerometerFullScaleHelper.ConvertUShortToEnum(8));
			Assert.Equal(GyroscopeFullScale.dps_500, GyroscopeFullScaleHelper.ConvertUShortToEnum(500));

			var acc = Assert.Throws<DaqDeviceException>(() => AccelerometerFullScaleHelper.ConvertUShortToEnum(3));
			Assert.Contains(Code(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongSensorConfigurationAccelerometerFullScale), acc.Message);
			var gyro = Assert.Throws<DaqDeviceException>(() => GyroscopeFullScaleHelper.ConvertUShortToEnum(300));
			Assert.Contains(Code(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongSensorConfigurationGyroscopeFullScale), gyro.Message);
		}

		[Fact]
		public void EventPeriodsAndFootSwitchProtocolsKeepTheirCodes()
		{
			Assert.Equal(DataAvailableEventPeriod.ms_25, DataAvailableEventPeriodHelper.ConvertUShortToEnum(25));
			Assert.Equal(10, DataAvailableEventPeriodHelper.ConvertEnumToUShort(DataAvailableEventPeriod.ms_10));
			var period = Assert.Throws<DaqDeviceException>(() => DataAvailableEventPeriodHelper.ConvertUShortToEnum(20));
			Assert.Contains(Code(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationDataAvailableEventPeriod), period.Message);

			foreach (FootSwProtocol p in Enum.GetValues(typeof(FootSwProtocol)))
				Assert.Equal((ushort)p, FootSwProtocolHelper.ConvertEnumToUShort(p));
			Assert.Equal(FootSwProtocol.QuarterFoot, FootSwProtocolHelper.ConvertUShortToEnum(2));
			var fsw = Assert.Throws<DaqDeviceException>(() => FootSwProtocolHelper.ConvertUShortToEnum(3));
			Assert.Contains(Code(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongFootSwProtocol), fsw.Message);
		}

		static CaptureConfiguration FootSwitches(FootSwProtocol protocol)
		{
			var c = new CaptureConfiguration { FootSwProtocol = protocol };
			foreach (var e in new[] { c.FootSwATransducerEnabled, c.FootSwBTransducerEnabled })
				e.T_A = e.T_1 = e.T_5 = e.T_T = true;
			foreach (var t in new[] { c.FootSwATransducerThreshold, c.FootSwBTransducerThreshold })
				t.T_A = t.T_1 = t.T_5 = t.T_T = 20;
			return c;
		}

		[Fact]
		public void FootSwitchEncoderFollowsTheProtocol()
		{
			// Raw samples fall as load rises: 255 - 200 = 55 is above the threshold 20, 255 - 250 is not.
			short[] allLoaded = { 200, 200, 200, 200 };
			short[] heelOnly = { 250, 250, 250, 200 };
			short[] none = { 250, 250, 250, 250 };
			short a, b;

			FootSwChannelsEncoder.Encode(allLoaded, none, out a, out b, FootSwitches(FootSwProtocol.FullFoot));
			Assert.Equal(21845, a);
			Assert.Equal(0, b);

			FootSwChannelsEncoder.Encode(heelOnly, allLoaded, out a, out b, FootSwitches(FootSwProtocol.HalfFoot));
			Assert.Equal(7263, a);
			Assert.Equal(21845, b);

			var quarter = FootSwitches(FootSwProtocol.QuarterFoot);
			FootSwChannelsEncoder.Encode(allLoaded, heelOnly, out a, out b, quarter);
			Assert.Equal(21845, a);
			Assert.Equal(1458, b);
			quarter.FootSwATransducerEnabled.T_A = false;
			FootSwChannelsEncoder.Encode(allLoaded, heelOnly, out a, out b, quarter);
			Assert.Equal(21845 - 11649, a);
		}

		[Fact]
		public void EveryFailureKindHasItsMessage()
		{
			foreach (DaqDeviceExceptionType type in Enum.GetValues(typeof(DaqDeviceExceptionType)))
			{
				var message = new DaqDeviceException(type, DeviceError.WrongSensorNumber).Message;
				Assert.False(message.StartsWith(" ["), type.ToString());
				Assert.EndsWith(Code(type, DeviceError.WrongSensorNumber), message);
			}
		}

		[Fact]
		public void StateTableAllowsActionsByState()
		{
			foreach (DeviceState state in Enum.GetValues(typeof(DeviceState)))
				Assert.Equal(state >= DeviceState.UpdatingFirmware, DeviceActionAllowed.isActionAllowedInCurrentState(state, DeviceAction.GetDeviceRFChannel));
			Assert.True(DeviceActionAllowed.isActionAllowedInCurrentState(DeviceState.Idle, DeviceAction.StartCapturing));
			Assert.False(DeviceActionAllowed.isActionAllowedInCurrentState(DeviceState.Capturing, DeviceAction.StartCapturing));
			Assert.True(DeviceActionAllowed.isActionAllowedInCurrentState(DeviceState.Capturing, DeviceAction.StopCapturing));
			Assert.True(DeviceActionAllowed.isActionAllowedInCurrentState(DeviceState.ReadingSensorMemory, DeviceAction.StopReadingSensorMemory));
			Assert.True(DeviceActionAllowed.isActionAllowedInCurrentState(DeviceState.UpdatingFirmware, DeviceAction.GetDeviceFirmwareVersion));
			Assert.False(DeviceActionAllowed.isActionAllowedInCurrentState(DeviceState.NotConnected, DeviceAction.GetDeviceType));
		}

		[Fact]
		public void FirmwareVersionDecidesTheConditionedFunctions()
		{
			var f = new DeviceConditionedFunctionalities();
			f.Initialize(new Solbevel.DaqSys.Version(1, 1));
			Assert.True(f.IsAvailable(ConditionedFunctionalities.RF_FrequencySetting));
			Assert.False(f.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading));
			Assert.False(f.IsAvailable(ConditionedFunctionalities.FromSensorInfoReading));
			Assert.False(f.IsAvailable(ConditionedFunctionalities.GyroscopeOffsetCalibration));
			f.Initialize(new Solbevel.DaqSys.Version(2, 0));
			foreach (ConditionedFunctionalities c in Enum.GetValues(typeof(ConditionedFunctionalities)))
				Assert.True(f.IsAvailable(c));
			f.DisableAllFunctionalities();
			Assert.False(f.IsAvailable(ConditionedFunctionalities.MPLStatusSaving));
		}
	}
}
