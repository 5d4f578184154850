/*
 * Checks MadgwickFusion in four areas. It runs a fusion step sequence against a known rotation and
 * checks the magnetometer calibration fit and the file that fit writes. It also checks that a
 * one-plane recording is rejected, and tests the parameter files Initialize writes and reads. Each
 * test works in its own temporary folder, deleted in Dispose. Ending a magnetometer calibration
 * opens a modal window, so those calls go through CloseMessageBoxDuring on a separate STA thread.
 * The tests share the WinForms collection so they do not run in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using MFusion_DLL;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.MFusion
{
	[Collection("WinForms")]
	public class MadgwickFusionTests : IDisposable
	{
		readonly string m_folder = Path.Combine(Path.GetTempPath(), "mfusion-" + Guid.NewGuid().ToString("N"));

		public MadgwickFusionTests()
		{
			Directory.CreateDirectory(m_folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_folder, true);
		}

		[Fact]
		public void FusionStepFollowsARotationAboutX()
		{
			MadgwickFusion fusion = new MadgwickFusion();
			fusion.Initialize(m_folder);
			// Frames come at 100 a second, so the 800 held frames below cover the 8 s align time
			// and the 200 turning frames add 90 degrees.
			fusion.PrepareForNewAcquisition(100);
			MadgwickFusion.SingleSensorFrameData frame = new MadgwickFusion.SingleSensorFrameData(0);

			// 8 s held at 10 deg about x (the align time), then 45 deg/s about x for 2 s, with
			// gravity seen in the turning sensor frame.
			for (int k = 0; k <= 1000; k++)
			{
				// At k = 1000 the angle is 10 + 200 × 0.45 = 100 degrees.
				double angle = (10 + Math.Max(0, k - 800) * 45.0 / 100) * Math.PI / 180;
				frame.gyro[0] = k > 800 ? 45.0 : 0;
				// Gravity of 1 g, seen in a sensor turned by this angle about x, reads (0, sin,
				// cos).
				frame.acc[1] = Math.Sin(angle);
				frame.acc[2] = Math.Cos(angle);
				fusion.madgwickFusionStep(0, ref frame);
			}

			// 100 deg about x is (cos 50, sin 50, 0, 0); the output axes give (q0, q2, -q1, q3).
			double c = Math.Cos(50 * Math.PI / 180), s = Math.Sin(50 * Math.PI / 180);
			double[] expected = { c, 0, -s, 0 };
			for (int i = 0; i < 4; i++)
				Assert.InRange(frame.q_raw[i], expected[i] - 0.02, expected[i] + 0.02);
		}

		[Fact]
		public void MagnetometerCalibrationRecoversHardAndSoftIron()
		{
			double[] offset = { 40, -22, 15 };
			double[] gains = { 1 / 55.0, 1 / 40.0, 1 / 48.0 };
			double[,] soft = Rotated(gains);
			// R is orthogonal, so R diag(1/g) R^T is the inverse of R diag(g) R^T.
			double[,] softInverse = Rotated(gains.Select(g => 1 / g).ToArray());

			MadgwickFusion fusion = new MadgwickFusion();
			fusion.Initialize(m_folder);
			fusion.StartOfAlignmentAcquisition(MadgwickFusion.CalibrationType.MagnetometerCalibration);
			MadgwickFusion.SingleSensorFrameData frame = new MadgwickFusion.SingleSensorFrameData(0);
			int n = 400;
			for (int k = 0; k < n; k++)
			{
				// Unit vectors spread over the sphere, put through the inverse soft iron, then shifted.
				double z = 1 - (2.0 * k + 1) / n, r = Math.Sqrt(1 - z * z), phi = k * Math.PI * (3 - Math.Sqrt(5));
				double[] u = { r * Math.Cos(phi), r * Math.Sin(phi), z };
				for (int i = 0; i < 3; i++)
					frame.mag[i] = offset[i] + softInverse[i, 0] * u[0] + softInverse[i, 1] * u[1] + softInverse[i, 2] * u[2];
				// Sent as channel 1, which is stored as the first 13-value record of the file.
				fusion.SetAlignmentAcquisitionFrame(1, ref frame);
			}
			// Cancel returns false at this point, and the acquisition still ends below with a
			// stored result.
			Assert.False(fusion.CancelAlignmentAcquisition());

			string caption = CloseMessageBoxDuring(() => fusion.EndOfAlignmentAcquisition());

			Assert.Equal("MAG Calibration values", caption);
			double[] file;
			// The file holds 32 × 13 doubles, read in order.
			using (BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(m_folder, "MFusionCalib.bin"))))
				file = Enumerable.Range(0, 32 * 13).Select(i => reader.ReadDouble()).ToArray();
			// Per sensor: flag, mag_X row by row, mag_T.
			Assert.Equal(1.0, file[0]);
			for (int i = 0; i < 9; i++)
				Assert.Equal(soft[i / 3, i % 3], file[1 + i], 6);
			for (int i = 0; i < 3; i++)
				Assert.Equal(offset[i], file[10 + i], 6);
			// A sensor that sent nothing stays uncalibrated and is stored as zeros.
			Assert.All(file.Skip(13).Take(13), v => Assert.Equal(0.0, v));
		}

		[Fact]
		public void MagnetometerCalibrationTurnedInOnePlaneThrowsAndWritesNoFile()
		{
			MadgwickFusion fusion = new MadgwickFusion();
			fusion.Initialize(m_folder);
			fusion.StartOfAlignmentAcquisition(MadgwickFusion.CalibrationType.MagnetometerCalibration);
			MadgwickFusion.SingleSensorFrameData frame = new MadgwickFusion.SingleSensorFrameData(0);
			for (int k = 0; k < 300; k++)
			{
				// The points span only the plane z = 15, and ending the acquisition is expected to
				// throw.
				frame.mag[0] = 40 + 45 * Math.Cos(k * 0.021);
				frame.mag[1] = -22 + 38 * Math.Sin(k * 0.021);
				frame.mag[2] = 15;
				fusion.SetAlignmentAcquisitionFrame(1, ref frame);
			}

			// CloseMessageBoxDuring rethrows the exception from its thread, so Assert.Throws sees
			// it here.
			Assert.Throws<InvalidOperationException>(() => CloseMessageBoxDuring(() => fusion.EndOfAlignmentAcquisition()));
			Assert.False(File.Exists(Path.Combine(m_folder, "MFusionCalib.bin")));
		}

		[Fact]
		public void InitializeWritesDefaultParameterFilesAndReadsThemBack()
		{
			MadgwickFusion fusion = new MadgwickFusion();
			Assert.True(fusion.Initialize(m_folder));

			string generalFile = Path.Combine(m_folder, "GeneralMFusionParameters.xml");
			XElement general = XDocument.Load(generalFile).Root;
			Assert.Equal("0.01", general.Element("gyroMeasDrift").Attribute("Value").Value);
			Assert.Equal("80", general.Element("gyroMeasError_align").Attribute("Value").Value);
			Assert.Equal("5", general.Element("gyroMeasError_normal").Attribute("Value").Value);
			Assert.Equal("50", general.Element("omega_use_mag").Attribute("Value").Value);
			Assert.Equal("8", general.Element("alignFramesModeDurationInSecs").Attribute("Value").Value);
			XElement[] units = XDocument.Load(Path.Combine(m_folder, "SingleSensorMFusionParameters.xml")).Root.Elements("IMUUnit").ToArray();
			// There is one IMUUnit element for each channel from 1 to 32, and all of them use the
			// magnetometer.
			Assert.Equal(Enumerable.Range(1, 32).Select(c => c.ToString()), units.Select(u => u.Attribute("channel").Value));
			Assert.All(units, u => Assert.Equal("yes", u.Attribute("use_mag").Value));

			// With the default align error a tilted reading turns the quaternion; with an align
			// error of 0 read from the file it does not.
			Assert.True(Math.Abs(TiltedStep(fusion)[2]) > 1e-3);
			// The replace needs the exact serialized form of the element. If the text differs,
			// nothing changes and the value stays 80.
			File.WriteAllText(generalFile, File.ReadAllText(generalFile).Replace("<gyroMeasError_align Value=\"80\"/>", "<gyroMeasError_align Value=\"0\"/>"));
			MadgwickFusion edited = new MadgwickFusion();
			edited.Initialize(m_folder);
			Assert.Equal(0.0, TiltedStep(edited)[2], 5);

			// A folder that is not there gets no files, and the defaults stay.
			MadgwickFusion unwritten = new MadgwickFusion();
			// Initialize still returns true for a missing folder.
			Assert.True(unwritten.Initialize(Path.Combine(m_folder, "missing")));
			Assert.True(Math.Abs(TiltedStep(unwritten)[2]) > 1e-3);
		}

		static float[] TiltedStep(MadgwickFusion fusion)
		{
			// Each call prepares a new acquisition at 100 a second before the two steps.
			fusion.PrepareForNewAcquisition(100);
			MadgwickFusion.SingleSensorFrameData frame = new MadgwickFusion.SingleSensorFrameData(0);
			// Gravity lies along y alone and there is no rate, so any change to q_raw comes from
			// the accelerometer correction.
			frame.acc[1] = 1;
			fusion.madgwickFusionStep(0, ref frame);
			fusion.madgwickFusionStep(0, ref frame);
			return frame.q_raw;
		}

		// R diag(d) R^T with R a turn of 30 deg about z and 20 deg about x.
		static double[,] Rotated(double[] d)
		{
			// The turns are 30 degrees about z and 20 degrees about x.
			double c = Math.Cos(Math.PI / 6), s = Math.Sin(Math.PI / 6), cx = Math.Cos(Math.PI / 9), sx = Math.Sin(Math.PI / 9);
			double[,] rz = { { c, -s, 0 }, { s, c, 0 }, { 0, 0, 1 } };
			double[,] rx = { { 1, 0, 0 }, { 0, cx, -sx }, { 0, sx, cx } };
			double[,] m = new double[3, 3];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					for (int k = 0; k < 3; k++)
					{
						// rik and rjk are entries of R = Rz·Rx, recomputed on each pass.
						double rik = rz[i, 0] * rx[0, k] + rz[i, 1] * rx[1, k] + rz[i, 2] * rx[2, k];
						double rjk = rz[j, 0] * rx[0, k] + rz[j, 1] * rx[1, k] + rz[j, 2] * rx[2, k];
						m[i, j] += rik * d[k] * rjk;
					}
			return m;
		}

		// Runs the call on its own thread and closes the modal box it opens; returns the box's caption.
		static string CloseMessageBoxDuring(Action call)
		{
			string caption = null;
			Exception error = null;
			Thread thread = new Thread(() =>
			{
				// A Forms timer ticks through the message loop that the modal window runs on this
				// thread, so it fires while call is blocked.
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					// The forms are copied to an array because closing one changes
					// Application.OpenForms. caption keeps the title of the last form closed.
					foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
					{
						caption = form.Text;
						form.Close();
					}
				};
				timer.Start();
				try { call(); }
				catch (Exception e) { error = e; }
				timer.Dispose();
			});
			// The thread is a background thread, so a window that never closes does not keep the
			// process alive after the 60 s join fails.
			thread.IsBackground = true;
			// WinForms windows need a single-threaded apartment.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(60000), "the modal box was not closed");
			// The exception is rethrown on the test thread so callers can assert on it.
			if (error != null)
				throw error;
			return caption;
		}
	}
}
