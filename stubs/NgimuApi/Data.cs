// Stands in for the IMU vendor API's data messages (NgimuApi.Data), which are not served: each
// object holds the last message of its kind and raises Received, with itself as sender, when a
// new one arrives. Arguments are floats in the order given on each class.
using System;
using Rug.Osc;

namespace NgimuApi.Data
{
	public struct Quaternion
	{
		public float W, X, Y, Z;
	}

	public struct Vector3
	{
		public float X, Y, Z;
	}

	public abstract class DataBase
	{
		public OscTimeTag Timestamp { get; private set; }

		public event EventHandler Received;

		public abstract string OscAddress { get; }

		protected abstract void Read(OscMessage message);

		internal void OnReceived(OscMessage message, OscTimeTag timestamp)
		{
			Read(message);
			Timestamp = timestamp;
			EventHandler handler = Received;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		protected static float F(OscMessage message, int index)
		{
			return Convert.ToSingle(message[index]);
		}

		protected static Vector3 V(OscMessage message, int index)
		{
			return new Vector3 { X = F(message, index), Y = F(message, index + 1), Z = F(message, index + 2) };
		}
	}

	/// <summary>
	/// /quaternion w, x, y, z
	/// </summary>
	public class QuaternionData : DataBase
	{
		public Quaternion Quaternion { get; private set; }
		public override string OscAddress { get { return "/quaternion"; } }

		protected override void Read(OscMessage message)
		{
			Quaternion = new Quaternion { W = F(message, 0), X = F(message, 1), Y = F(message, 2), Z = F(message, 3) };
		}
	}

	/// <summary>
	/// /sensors gyroscope x, y, z (deg/s), accelerometer x, y, z (g), magnetometer x, y, z (uT),
	/// barometer (hPa)
	/// </summary>
	public class SensorsData : DataBase
	{
		public Vector3 Gyroscope { get; private set; }
		public Vector3 Accelerometer { get; private set; }
		public Vector3 Magnetometer { get; private set; }
		public float Barometer { get; private set; }
		public override string OscAddress { get { return "/sensors"; } }

		protected override void Read(OscMessage message)
		{
			Gyroscope = V(message, 0);
			Accelerometer = V(message, 3);
			Magnetometer = V(message, 6);
			Barometer = F(message, 9);
		}
	}

	/// <summary>
	/// /temperature gyroscope and accelerometer (degC)
	/// </summary>
	public class TemperatureData : DataBase
	{
		public float GyroscopeAndAccelerometer { get; private set; }
		public override string OscAddress { get { return "/temperature"; } }

		protected override void Read(OscMessage message)
		{
			GyroscopeAndAccelerometer = F(message, 0);
		}
	}

	/// <summary>
	/// /battery percentage
	/// </summary>
	public class BatteryData : DataBase
	{
		public float Percentage { get; private set; }
		public override string OscAddress { get { return "/battery"; } }

		protected override void Read(OscMessage message)
		{
			Percentage = F(message, 0);
		}
	}

	/// <summary>
	/// /humidity percentage
	/// </summary>
	public class HumidityData : DataBase
	{
		public float Humidity { get; private set; }
		public override string OscAddress { get { return "/humidity"; } }

		protected override void Read(OscMessage message)
		{
			Humidity = F(message, 0);
		}
	}

	/// <summary>
	/// /rssi percentage
	/// </summary>
	public class RssiData : DataBase
	{
		public float Percentage { get; private set; }
		public override string OscAddress { get { return "/rssi"; } }

		protected override void Read(OscMessage message)
		{
			Percentage = F(message, 0);
		}
	}

	/// <summary>
	/// /analogue channels 1 to 8 (V)
	/// </summary>
	public class AnalogueInputsData : DataBase
	{
		public float[] Array { get; private set; }
		public override string OscAddress { get { return "/analogue"; } }

		protected override void Read(OscMessage message)
		{
			float[] values = new float[8];
			for (int i = 0; i < values.Length; i++)
				values[i] = F(message, i);
			Array = values;
		}
	}

	/// <summary>
	/// /auxserial data: a string when the device sends it as a string, else a blob.
	/// </summary>
	public class AuxiliarySerialData : DataBase
	{
		public bool IsDataAString { get; private set; }
		public string StringData { get; private set; }
		public override string OscAddress { get { return "/auxserial"; } }

		protected override void Read(OscMessage message)
		{
			StringData = message[0] as string;
			IsDataAString = StringData != null;
		}
	}
}
