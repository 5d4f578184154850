// Stands in for the IMU vendor API's command sender (NgimuApi.Commands), which is not served: a
// command goes out as an OSC message and counts as done when the device answers at the same
// address.
using System.Text;
using System.Text.RegularExpressions;
using Rug.Osc;

namespace NgimuApi
{
	public static class Commands
	{
		/// <summary>
		/// The command's name split into lower-case words: SendHeartbeat is "/send/heartbeat".
		/// </summary>
		public static string GetAddress(Command command)
		{
			return "/" + Regex.Replace(command.ToString(), "(?<=[a-z])(?=[A-Z])", "/").ToLowerInvariant();
		}

		public static CommunicationProcessResult Send(Connection connection, Command command, int timeout, int retries)
		{
			OscMessage reply;
			return connection.Request(new OscMessage(GetAddress(command)), timeout, retries, out reply);
		}

		/// <summary>
		/// Sends dataSent as a blob with the command; dataReceived is the blob the device answers
		/// with (null when its answer holds none).
		/// </summary>
		public static CommunicationProcessResult Send(Connection connection, Command command, int timeout, int retries, out byte[] dataReceived, byte[] dataSent)
		{
			OscMessage reply;
			CommunicationProcessResult result = connection.Request(new OscMessage(GetAddress(command), dataSent), timeout, retries, out reply);
			dataReceived = (reply != null && reply.Count > 0) ? reply[0] as byte[] : null;
			return result;
		}
	}
}
