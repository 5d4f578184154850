// Stands in for the IMU vendor API's device settings (NgimuApi.Settings), which are not served:
// each setting is an OSC address on the device. A read sends the address alone and the device
// answers with the value; a write sends the value and the device answers with what it took. Every
// answer updates the settings at that address.
using System;
using System.Collections.Generic;
using System.Globalization;
using Rug.Osc;

namespace NgimuApi
{
	public interface ISettingItem
	{
		string OscAddress { get; }

		/// <summary>
		/// True once the device has told its value.
		/// </summary>
		bool HasRemoteValue { get; }

		CommunicationProcessResult Read(int timeout, int retries);

		CommunicationProcessResult Write(int timeout, int retries);
	}

	public interface ISettingValue<T> : ISettingItem
	{
		/// <summary>
		/// The value here: set it, then Write it.
		/// </summary>
		T Value { get; set; }

		/// <summary>
		/// The value the device last told.
		/// </summary>
		T GetValue();
	}

	internal interface ISettingReceiver
	{
		void Receive(OscMessage message);
	}

	public class SettingValue<T> : ISettingValue<T>, ISettingReceiver
	{
		readonly Connection m_connection;
		T m_remoteValue;

		public string OscAddress { get; private set; }
		public T Value { get; set; }
		public bool HasRemoteValue { get; private set; }

		internal SettingValue(Connection connection, string oscAddress, T initialValue)
		{
			m_connection = connection;
			OscAddress = oscAddress;
			Value = initialValue;
			m_remoteValue = initialValue;
		}

		public T GetValue()
		{
			return m_remoteValue;
		}

		public CommunicationProcessResult Read(int timeout, int retries)
		{
			OscMessage reply;
			return m_connection.Request(new OscMessage(OscAddress), timeout, retries, out reply);
		}

		public CommunicationProcessResult Write(int timeout, int retries)
		{
			object arg = typeof(T).IsEnum ? (object)Convert.ToInt32(Value) : Value;
			OscMessage reply;
			return m_connection.Request(new OscMessage(OscAddress, arg), timeout, retries, out reply);
		}

		void ISettingReceiver.Receive(OscMessage message)
		{
			if (message.Count < 1 || message[0] == null)
				return;
			object arg = message[0];
			T value;
			if (typeof(T).IsEnum)
				value = (T)Enum.ToObject(typeof(T), Convert.ToInt32(arg, CultureInfo.InvariantCulture));
			else
				value = (T)Convert.ChangeType(arg, typeof(T), CultureInfo.InvariantCulture);
			m_remoteValue = value;
			Value = value;
			HasRemoteValue = true;
		}
	}

	public class SendRateSettings
	{
		public ISettingValue<float> SendRateRotationMatrix { get; internal set; }
		public ISettingValue<float> SendRateEulerAngles { get; internal set; }
		public ISettingValue<float> SendRateLinearAcceleration { get; internal set; }
		public ISettingValue<float> SendRateEarthAcceleration { get; internal set; }
		public ISettingValue<float> SendRateAnalogueInputs { get; internal set; }
		public ISettingValue<float> SendRateQuaternion { get; internal set; }
		public ISettingValue<float> SendRateSensors { get; internal set; }
		public ISettingValue<float> SendRateTemperature { get; internal set; }
		public ISettingValue<float> SendRateHumidity { get; internal set; }
		public ISettingValue<float> SendRateBattery { get; internal set; }
		public ISettingValue<float> SendRateRssi { get; internal set; }
	}

	public class DeviceInformationSettings
	{
		public ISettingValue<string> DeviceName { get; internal set; }
		public ISettingValue<string> SerialNumber { get; internal set; }
		public ISettingValue<string> FirmwareVersion { get; internal set; }
	}

	public class Settings
	{
		internal const string WifiSendIPAddressAddress = "/wifi/send/ip";
		internal const string WifiSendPortAddress = "/wifi/send/port";

		readonly Connection m_connection;
		readonly List<ISettingItem> m_items = new List<ISettingItem>();

		public SendRateSettings SendRates { get; private set; }
		public DeviceInformationSettings DeviceInformation { get; private set; }
		public ISettingValue<WifiMode> WifiMode { get; private set; }
		public ISettingValue<string> WifiClientSSID { get; private set; }
		public ISettingValue<string> WifiClientKey { get; private set; }
		public ISettingValue<bool> WifiMaximiseThroughput { get; private set; }
		public ISettingValue<bool> MutedOnStartup { get; private set; }
		public ISettingValue<bool> SynchronisationMasterEnabled { get; private set; }
		public ISettingValue<bool> AhrsIgnoreMagnetometer { get; private set; }
		public ISettingValue<bool> AuxSerialEnabled { get; private set; }
		public ISettingValue<int> AuxSerialBaudRate { get; private set; }
		public ISettingValue<bool> AuxSerialRtsCtsEnabled { get; private set; }
		public ISettingValue<bool> AuxSerialInvertDataLines { get; private set; }
		public ISettingValue<bool> AuxSerialOscPassthrough { get; private set; }
		public ISettingValue<bool> AuxSerialSendAsString { get; private set; }
		public ISettingValue<int> AuxSerialBufferSize { get; private set; }
		public ISettingValue<int> AuxSerialTimeout { get; private set; }
		public ISettingValue<int> AuxSerialFramingCharacter { get; private set; }

		internal Settings(Connection connection)
		{
			m_connection = connection;
			SendRates = new SendRateSettings
			{
				SendRateRotationMatrix = Add("/rate/rotationmatrix", 0f),
				SendRateEulerAngles = Add("/rate/eulerangles", 0f),
				SendRateLinearAcceleration = Add("/rate/linearacceleration", 0f),
				SendRateEarthAcceleration = Add("/rate/earthacceleration", 0f),
				SendRateAnalogueInputs = Add("/rate/analogueinputs", 0f),
				SendRateQuaternion = Add("/rate/quaternion", 0f),
				SendRateSensors = Add("/rate/sensors", 0f),
				SendRateTemperature = Add("/rate/temperature", 0f),
				SendRateHumidity = Add("/rate/humidity", 0f),
				SendRateBattery = Add("/rate/battery", 0f),
				SendRateRssi = Add("/rate/rssi", 0f),
			};
			DeviceInformation = new DeviceInformationSettings
			{
				DeviceName = Add("/device/name", ""),
				SerialNumber = Add("/device/serialnumber", ""),
				FirmwareVersion = Add("/device/firmwareversion", ""),
			};
			WifiMode = Add("/wifi/mode", NgimuApi.WifiMode.Client);
			WifiClientSSID = Add("/wifi/client/ssid", "");
			WifiClientKey = Add("/wifi/client/key", "");
			WifiMaximiseThroughput = Add("/wifi/maximisethroughput", false);
			MutedOnStartup = Add("/mutedonstartup", false);
			SynchronisationMasterEnabled = Add("/synchronisation/masterenabled", false);
			AhrsIgnoreMagnetometer = Add("/ahrs/ignoremagnetometer", false);
			AuxSerialEnabled = Add("/auxserial/enabled", false);
			AuxSerialBaudRate = Add("/auxserial/baudrate", 0);
			AuxSerialRtsCtsEnabled = Add("/auxserial/rtscts", false);
			AuxSerialInvertDataLines = Add("/auxserial/invert", false);
			AuxSerialOscPassthrough = Add("/auxserial/passthrough", false);
			AuxSerialSendAsString = Add("/auxserial/sendasstring", false);
			AuxSerialBufferSize = Add("/auxserial/buffersize", 0);
			AuxSerialTimeout = Add("/auxserial/timeout", 0);
			AuxSerialFramingCharacter = Add("/auxserial/framing", 0);
		}

		ISettingValue<T> Add<T>(string address, T initialValue)
		{
			SettingValue<T> item = new SettingValue<T>(m_connection, address, initialValue);
			m_items.Add(item);
			return item;
		}

		/// <summary>
		/// Reads every setting, one address at a time; stops at the first that does not succeed.
		/// </summary>
		public CommunicationProcessResult Read(int timeout, int retries)
		{
			foreach (ISettingItem item in m_items)
			{
				CommunicationProcessResult result = item.Read(timeout, retries);
				if (result != CommunicationProcessResult.Succeeded)
					return result;
			}
			return CommunicationProcessResult.Succeeded;
		}

		public CommunicationProcessResult Read(ISettingItem item)
		{
			return item.Read(Connection.DefaultTimeout, Connection.DefaultRetries);
		}

		public CommunicationProcessResult Write(ISettingItem item)
		{
			return item.Write(Connection.DefaultTimeout, Connection.DefaultRetries);
		}

		internal void Receive(OscMessage message)
		{
			foreach (ISettingItem item in m_items)
			{
				if (string.Equals(item.OscAddress, message.Address, StringComparison.OrdinalIgnoreCase))
					((ISettingReceiver)item).Receive(message);
			}
		}
	}
}
