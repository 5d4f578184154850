using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace EmbeddedHardwareRobotics.Tests.Gyro
{
	/// <summary>
	/// Input for the GyroSensorAPI tests: frames in SaveRawData's format, calibration files, and
	/// the relay stand-in run as a process.
	/// </summary>
	static class GyroInput
	{
		public const string Address = "00066601A0B1";

		// Raw counts around 8192: 1000 a g, 4000 a gauss, 10 a degree/s; raw temperature 250.
		public const string Cal3 = @"<?xml version=""1.0"" encoding=""utf-8""?>
<SensorData>
  <Version> 3.0 </Version>
  <Ra>0.001 0.00001 0 0 0.001 0 0 0 0.001</Ra> <Ka>1 1 1</Ka> <ba>8192 8192 8192</ba>
  <Rg>0.1 0 0 0 0.1 0 0 0 0.1</Rg> <Kg>1 1 1</Kg> <bg>8192 8192 8192</bg>
  <Rm>0.00025 0 0 0 0.00025 0 0 0 0.00025</Rm> <Km>1 1 1</Km> <bm>8192 8192 8192</bm>
  <Kt> 0.1 </Kt> <bt> 0 </bt>
  <Acc_Temperature_Deltas>0 0 0</Acc_Temperature_Deltas>
  <Mag_Temperature_Deltas>0 0 0</Mag_Temperature_Deltas>
  <Gyro_Temperature_Deltas>0 0 0</Gyro_Temperature_Deltas>
  <Reference_Temperature> 250 </Reference_Temperature>
  <Freq_temp_cal_data>0 1</Freq_temp_cal_data>
</SensorData>";

		public static string Cal5
		{
			get
			{
				return Cal3.Replace("<Version> 3.0", "<Version> 5.0").Replace("</SensorData>",
					"<Case_Quaternion>1 0 0 0</Case_Quaternion> <Correction_Bm>0 0 0</Correction_Bm>\n</SensorData>");
			}
		}

		/// <summary>
		/// A sensor lying flat: at rest for restFrames, then turning about its Z axis at
		/// degPerSec for turnFrames, at 250 Hz. Counts start at 1001.
		/// </summary>
		public static string[] Frames(int restFrames, int turnFrames, double degPerSec)
		{
			string[] lines = new string[restFrames + turnFrames];
			double yaw = 0.0;
			for (int i = 0; i < lines.Length; i++)
			{
				double rate = i < restFrames ? 0.0 : degPerSec;
				double mx = 0.25 * Math.Cos(yaw), my = -0.25 * Math.Sin(yaw), mz = -0.433;
				lines[i] = Line(1001 + i, 8192, 8192, 9192,
					(int)Math.Round(8192 + mx * 4000), (int)Math.Round(8192 + my * 4000), (int)Math.Round(8192 + mz * 4000),
					8192, 8192, (int)Math.Round(8192 + rate * 10), 250);
				yaw += rate * Math.PI / 180.0 / 250.0;
			}
			return lines;
		}

		public static string Line(params int[] words)
		{
			return string.Join(", ", words) + ",";
		}

		public static string Write(string folder, string name, params string[] lines)
		{
			string path = Path.Combine(folder, name);
			File.WriteAllLines(path, lines);
			return path;
		}

		/// <summary>
		/// Starts stubs/IsenHubRelay on loopback with the given frames file and waits until it
		/// listens.
		/// </summary>
		public static Process StartRelay(string framesFile, string serial)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (dir != null && !Directory.Exists(Path.Combine(dir, "stubs", "IsenHubRelay", "bin")))
				dir = Path.GetDirectoryName(dir);
			string exe = Directory.GetFiles(Path.Combine(dir, "stubs", "IsenHubRelay", "bin"), "IsenHubRelay.exe", SearchOption.AllDirectories)
				.OrderByDescending(File.GetLastWriteTimeUtc).First();

			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + framesFile + "\" " + Address + " " + serial);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			Process relay = Process.Start(info);
			var ready = relay.StandardOutput.ReadLineAsync();
			if (!ready.Wait(20000) || ready.Result == null || !ready.Result.Contains("listening"))
			{
				StopRelay(relay);
				throw new InvalidOperationException("relay stand-in did not start");
			}
			return relay;
		}

		public static void StopRelay(Process relay)
		{
			if (!relay.HasExited)
				relay.Kill();
			relay.WaitForExit(5000);
			relay.Dispose();
		}
	}
}
