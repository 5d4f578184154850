/*
 * Replays frame files through GyroSensorAPI with StartFileAcquisition and checks the raw,
 * converted and processed data, the saved files, calibration loading and the magnetometer bias
 * fit. Each test gets a fresh API and its own temporary folder, both removed in Dispose. Frames
 * and calibration files come from GyroInput. Replay waits until the API has stopped recording and
 * holds one processed sample for each frame after the first 49.
 */
using System;
using System.IO;
using System.Linq;
using GyroSensorAPI_space;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.Gyro
{
	public class FileReplayTests : IDisposable
	{
		readonly string m_folder = Path.Combine(Path.GetTempPath(), "gyro-" + Guid.NewGuid().ToString("N"));
		readonly GyroSensorAPI m_api = GyroSensorAPI.CreateGyroSensorAPI();

		public FileReplayTests()
		{
			Directory.CreateDirectory(m_folder);
		}

		public void Dispose()
		{
			GyroSensorAPI.DeleteGyroSensorAPI(m_api);
			Directory.Delete(m_folder, true);
		}

		void Replay(string framesFile, int nFrames)
		{
			Assert.True(m_api.StartFileAcquisition(framesFile, 0));
			// With 300 frames that is 300 − 49 = 251 processed samples. The poll allows 20 s
			// before the assertion fails.
			Assert.True(Poll.Until(() => !m_api.IsRecording(10) && m_api.GetNumberOfProcessedData() == nFrames - 49, 20000));
			m_api.StopAcquisition();
		}

		[Fact]
		public void ReplayTurnsTheOrientationBy45DegreesAboutZ()
		{
			Assert.True(m_api.SetCalibrationFile(GyroInput.Write(m_folder, "s.cal", GyroInput.Cal3)));
			// 50 frames at rest, then 45 degree/s for one second.
			Replay(GyroInput.Write(m_folder, "f.txt", GyroInput.Frames(50, 250, 45.0)), 300);

			Assert.Equal(300, m_api.GetNumberOfArrivedPackets());
			Assert.Equal(0, m_api.GetNumberOfMissingPackets());

			RawData raw = new RawData();
			Assert.True(m_api.GetRawData(-1, ref raw));
			// Counts start at 1001, so the 300th frame is 1300. Gyro Z is 8192 + 45 × 10 = 8642
			// counts.
			Assert.Equal(1300, raw.m_count);
			Assert.Equal(8642, raw.m_gyroZ);

			ConvertedData conv = new ConvertedData();
			Assert.True(m_api.GetConvertedData(-1, ref conv));
			// Cal3 turns these back: 0.1 × (8642 − 8192) = 45 degree/s and 0.001 × (9192 − 8192) =
			// 1 g.
			Assert.Equal(45.0, conv.m_gyroZ, 6);
			Assert.Equal(1.0, conv.m_accZ, 6);
			Assert.Equal(250.0, conv.m_freq, 6);

			// The reference is the sensor flat under an absolute gravity pointing down: a half
			// turn about X. The turn about the sensor's Z follows it.
			ProcessedData first = new ProcessedData(), last = new ProcessedData();
			Assert.True(m_api.GetProcessedData(0, ref first));
			Assert.True(m_api.GetProcessedData(-1, ref last));
			Assert.Equal(1.0, first.m_quatX, 3);
			// The 45 degree turn is a rotation of half-angle pi/8 composed with the half turn
			// about X, which puts cos(pi/8) on X and −sin(pi/8) on Y.
			Assert.Equal(Math.Cos(Math.PI / 8), last.m_quatX, 2);
			Assert.Equal(-Math.Sin(Math.PI / 8), last.m_quatY, 2);
			// The last sample is index 250 of 251, so it lies 250 frames at 250 Hz, one second,
			// after the first.
			Assert.Equal(250 / 250.0, last.m_time, 3);
			// At rest and turning in place nothing moves.
			Assert.Equal(0.0, last.m_globalAccZ, 2);
			Assert.Equal(0.0, last.m_globalPosX, 3);

			AllData all = new AllData();
			Assert.True(m_api.GetAllData(-1, ref all));
			// GetAllData carries the same last sample as the separate getters.
			Assert.Equal(raw.m_count, all.m_raw_count);
			Assert.Equal(last.m_quatY, all.m_proc_quatY);
		}

		[Fact]
		public void SavedRawDataReplaysToTheSameFrames()
		{
			Assert.True(m_api.SetCalibrationFile(GyroInput.Write(m_folder, "s.cal", GyroInput.Cal3)));
			string[] frames = GyroInput.Frames(60, 40, 90.0);
			Replay(GyroInput.Write(m_folder, "f.txt", frames), 100);

			string raw = Path.Combine(m_folder, "raw.txt"), conv = Path.Combine(m_folder, "conv.csv"), proc = Path.Combine(m_folder, "proc.csv");
			Assert.True(m_api.SaveRawData(raw, false));
			Assert.True(m_api.SaveConvertedData(conv, true));
			Assert.True(m_api.SaveProcessedData(proc, true));

			// Only the frames after the 49 reference frames are kept.
			Assert.Equal(frames.Skip(49), File.ReadAllLines(raw).Select(l => l.Replace(";", ",")));
			// The first converted line begins with frequency 250 and acceleration 0, 0, 1 for the
			// sensor at rest.
			Assert.Equal("250, 0, 0, 1,", File.ReadAllLines(conv)[0].Substring(0, 13));
			// Each processed line splits into 22 comma-separated fields.
			Assert.Equal(22, File.ReadAllLines(proc)[0].Split(',').Length);

			m_api.SetCalculationMode(CalculationMode.Calculation_Off);
			// With calculation off, saving converted data fails.
			Assert.False(m_api.SaveConvertedData(conv, true));
		}

		[Fact]
		public void CalibrationRemovesBiasAndTemperatureDriftThenScales()
		{
			string cal = GyroInput.Cal3.Replace("<Acc_Temperature_Deltas>0 0 0", "<Acc_Temperature_Deltas>2 0 0")
				.Replace("<Reference_Temperature> 250", "<Reference_Temperature> 240")
				.Replace("<Freq_temp_cal_data>0 1", "<Freq_temp_cal_data>0.001 1");
			Assert.True(m_api.SetCalibrationFile(GyroInput.Write(m_folder, "s.cal", cal)));
			// Acc Y 0.001 × (8692 − 8192) = 0.5, gyro X 0.1 × (8292 − 8192) = 10 and mag X 0.00025
			// × (9192 − 8192) = 0.25 give the values asserted below.
			string[] frames = Enumerable.Range(0, 60).Select(i => GyroInput.Line(1001 + i, 9212, 8692, 9192, 9192, 8192, 6460, 8292, 8192, 8192, 250)).ToArray();
			Replay(GyroInput.Write(m_folder, "f.txt", frames), 60);

			ConvertedData conv = new ConvertedData();
			Assert.True(m_api.GetConvertedData(-1, ref conv));
			// acc X: 0.001 * (9212 - 2 * (250 - 240) - 8192) + 0.00001 * (8692 - 8192)
			Assert.Equal(1.0 + 0.005, conv.m_accX, 9);
			Assert.Equal(0.5, conv.m_accY, 9);
			Assert.Equal(10.0, conv.m_gyroX, 9);
			Assert.Equal(0.25, conv.m_magX, 9);
			// Temperature is 0.1 × 250 = 25. The frequency factor 1.25 equals 0.001 × 250 + 1 from
			// the edited Freq_temp_cal_data.
			Assert.Equal(25.0, conv.m_temp, 9);
			Assert.Equal(250.0 * 1.25, conv.m_freq, 9);
		}

		[Fact]
		public void ACalibrationFileThatDoesNotLoadLeavesNoCalibration()
		{
			// Three files fail to load: a missing file, a file without <bm>, and a file labelled
			// version 5 that lacks the Case_Quaternion and Correction_Bm that Cal5 adds.
			Assert.False(m_api.SetCalibrationFile(Path.Combine(m_folder, "missing.cal")));
			Assert.False(m_api.SetCalibrationFile(GyroInput.Write(m_folder, "nobm.cal", GyroInput.Cal3.Replace("<bm>8192 8192 8192</bm>", ""))));
			Assert.False(m_api.SetCalibrationFile(GyroInput.Write(m_folder, "v5.cal", GyroInput.Cal3.Replace("<Version> 3.0", "<Version> 5.0"))));

			Replay(GyroInput.Write(m_folder, "f.txt", GyroInput.Frames(60, 0, 0.0)), 60);
			ConvertedData conv = new ConvertedData();
			Assert.True(m_api.GetConvertedData(-1, ref conv));
			// With no calibration loaded, acc Z converts to 0 instead of 1 g.
			Assert.Equal(0.0, conv.m_accZ);
		}

		[Fact]
		public void MagnetometerBiasIsFittedFromARecording()
		{
			// Raw magnetometer readings on a sphere of 2000 counts around 8192 + (40, -25, 15).
			Random random = new Random(3);
			string[] lines = new string[400];
			for (int i = 0; i < lines.Length; i++)
			{
				// A uniform z in [−1, 1] with a uniform angle spreads the points evenly over the
				// sphere.
				double z = 2 * random.NextDouble() - 1, a = 2 * Math.PI * random.NextDouble(), r = Math.Sqrt(1 - z * z);
				lines[i] = string.Format("{0}; 8192; 8192; 9192; {1}; {2}; {3}; 8192; 8192; 8192; 250;", 1001 + i,
					Math.Round(8232 + 2000 * r * Math.Cos(a)), Math.Round(8167 + 2000 * r * Math.Sin(a)), Math.Round(8207 + 2000 * z));
			}
			string raw = GyroInput.Write(m_folder, "raw.txt", lines);
			string cal = GyroInput.Write(m_folder, "s.cal", GyroInput.Cal5);

			// Before a fit there is no bias to write, so this call fails.
			Assert.False(m_api.WriteBiasOfMagnetometer(Path.Combine(m_folder, "none.cal")));
			Assert.True(m_api.CalibrateBiasOfMagnetometer(raw, cal));
			string outCal = Path.Combine(m_folder, "new.cal");
			Assert.True(m_api.WriteBiasOfMagnetometer(outCal));

			// The new hard iron bias takes the fitted offset off the factory bias.
			string bias = File.ReadAllLines(outCal).Single(l => l.Contains("<Correction_Bm>"));
			double[] b = bias.Replace("<Correction_Bm>", " ").Replace("</Correction_Bm>", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			// Rounded to whole counts, the written bias is 0 − (40, −25, 15), taken off Cal5's
			// zero Correction_Bm.
			Assert.Equal(-40.0, b[0], 0);
			Assert.Equal(25.0, b[1], 0);
			Assert.Equal(-15.0, b[2], 0);
		}
	}
}
