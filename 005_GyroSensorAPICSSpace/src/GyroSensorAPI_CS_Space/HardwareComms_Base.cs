using System;
using System.Collections;

namespace GyroSensorAPI_CS_Space
{
	/// <summary>
	/// Abstract base class for the hardware communications links to a sensor.
	/// </summary>
	internal abstract class HardwareComms_Base
	{
		#region abstract methods in this class hierarchy

		//
		// Abstract methods in this class hierarchy.
		//
		// These are 'abstract', so there are no 'default' responses to any of them.
		//
		public abstract void SetConnectionParameters(string parameter, int baudRate);
		/// <summary>
		/// btDeviceName is used only by links that discover devices by name; other links ignore it.
		/// </summary>
		public abstract bool OpenConnection(int timeOutInMs, string btDeviceName);
		public abstract void CloseConnection();
		/// <summary>
		/// Implementations return the number of bytes read, or -2 when the read failed or timed
		/// out.
		/// </summary>
		public abstract int Read(byte[] bufferArray, int offset, int bufferSize);
		public abstract int ReadForEmptyInputBuffer(byte[] bufferArray, int offset, int bufferSize);
		public abstract void Write(byte[] bufferArray, int bufferSize);
		public abstract void DiscardInputBuffer();
		public abstract bool IsConnected();
		public abstract string GetParameter();
		public abstract int DiscoverDevices(String btDeviceName, string parameter, ArrayList addressList);
		#endregion abstract methods in this class hierarchy

		/// <summary>
		/// Identifies which link type to build; only Serial_COM and ThirtyTwoFeet have
		/// implementations among these classes.
		/// </summary>
		public enum HardwareCommsType
		{
			Serial_COM,
			ThirtyTwoFeet,
			iSenHub
		};
	}
}
