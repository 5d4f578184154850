// Stands in for the IMU vendor API's enums and event arguments (NgimuApi), which are not served.
using System;

namespace NgimuApi
{
	/// <summary>
	/// Device commands. Each is sent at the address made of its name's words, lower case:
	/// DataMute is "/data/mute".
	/// </summary>
	public enum Command
	{
		DataMute,
		DataUnmute,
		SendHeartbeat,
		Sleep,
		CalibrateMagnetometer,
		SynchronisationSynchroniseNow,
	}

	public enum CommunicationProcessResult
	{
		Succeeded,
		Failed,
		RetriesExceedLimit,
	}

	public enum WifiMode
	{
		Client = 0,
		AccessPoint = 1,
	}

	public enum MessageDirection
	{
	}

	public class MessageEventArgs : EventArgs
	{
		public string Message { get; private set; }

		public string Detail { get; private set; }

		public MessageEventArgs(string message, string detail)
		{
			Message = message;
			Detail = detail;
		}
	}

	public class ExceptionEventArgs : EventArgs
	{
		public string Message { get; private set; }

		public Exception Exception { get; private set; }

		public ExceptionEventArgs(string message, Exception exception)
		{
			Message = message;
			Exception = exception;
		}
	}
}
