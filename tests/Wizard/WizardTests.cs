using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SkeletonCalibrationWizard;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.Wizard
{
	[Collection("WinForms")]
	public unsafe class WizardTests : IDisposable
	{
		readonly SkeletonCalibrationWizardControl m_wizard = new SkeletonCalibrationWizardControl();
		readonly int* m_lastClicked = (int*)Marshal.AllocHGlobal(sizeof(int));

		public void Dispose()
		{
			m_wizard.Dispose();
			Marshal.FreeHGlobal((IntPtr)m_lastClicked);
		}

		bool InitModel(int modelId)
		{
			int* lastClicked = m_lastClicked;
			return m_wizard.initModel(modelId, &lastClicked);
		}

		// Shows the wizard as a host does and, after the given time, does what the user does.
		// Returns the code the wizard wrote; a wizard still shown after 5 s is hidden.
		int Show(Action user, int after = 50)
		{
			*m_lastClicked = 0;
			Exception failure = null;
			using (Timer start = new Timer { Interval = after }, guard = new Timer { Interval = 5000 })
			{
				start.Tick += (s, e) =>
				{
					start.Stop();
					try { user(); }
					catch (Exception x) { failure = x; m_wizard.Hide(); }
				};
				guard.Tick += (s, e) => m_wizard.Hide();
				start.Start();
				guard.Start();
				m_wizard.ShowDialog();
			}
			if (failure != null)
				throw failure;
			return *m_lastClicked;
		}

		T Control<T>(string name)
		{
			return (T)typeof(SkeletonCalibrationWizardControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_wizard);
		}

		void Click(string button)
		{
			Control<Button>(button).PerformClick();
		}

		[Fact]
		public void ButtonsReportTheirCodesThroughTheStepsOfAModel()
		{
			Assert.True(InitModel(1));

			string[] clicks = { "m_nextButton", "m_previousButton", "m_nextButton", "m_nextButton", "m_nextButton", "m_cancelButton" };
			int[] codes = new int[clicks.Length];
			string[] imageCounts = new string[clicks.Length];
			for (int i = 0; i < clicks.Length; i++)
				codes[i] = Show(() =>
				{
					imageCounts[i] = Control<Label>("m_imageCountLabel").Text;
					Click(clicks[i]);
				});

			// Steps 1, 2, back to 1, 2, 3 (last: finish), and cancel stays at 3.
			Assert.Equal(new[] { 1, 2, 1, 3, 5, 4 }, codes);
			Assert.Equal(new[] { "1/2", "1/1", "1/2", "1/1", "1/1", "1/1" }, imageCounts);
		}

		[Fact]
		public void CountdownAtItsLimitEndsTheStepAsNextAndCancelStopsIt()
		{
			Assert.True(InitModel(1));
			m_wizard.SetTimeLimit(1);
			m_wizard.ActiveCountDown(true);
			string shown = Control<Button>("m_timerControl").Text;

			Stopwatch watch = Stopwatch.StartNew();
			int code = Show(() => { }, 4000);

			Assert.Equal("1", shown);
			Assert.Equal(1, code);
			Assert.InRange(watch.ElapsedMilliseconds, 900, 3900);

			// Cancelled with the countdown running, the hidden wizard reports nothing more while
			// the host's message loop runs on.
			m_wizard.ActiveCountDown(true);
			Assert.Equal(4, Show(() => Click("m_cancelButton")));
			for (watch.Restart(); watch.ElapsedMilliseconds < 1500; System.Threading.Thread.Sleep(10))
				Application.DoEvents();
			Assert.Equal(4, *m_lastClicked);
		}

		[Fact]
		public void SlideshowWrapsAroundTheImagesOfTheStep()
		{
			Assert.True(InitModel(1));
			string counts = "";
			bool backAtFirst = false;

			// The slide timer (1500 ms) has moved to the second image; next wraps to the first,
			// previous wraps back to the last.
			Show(() =>
			{
				Label count = Control<Label>("m_imageCountLabel");
				counts += count.Text;
				Click("m_nextImageButton");
				counts += " " + count.Text;
				backAtFirst = Control<PictureBox>("m_picture").Image == Control<System.Collections.ArrayList>("m_imageList")[0];
				Click("m_previousImageButton");
				counts += " " + count.Text;
				Click("m_cancelButton");
			}, 2200);

			Assert.Equal("2/2 1/2 2/2", counts);
			Assert.True(backAtFirst);
		}

		[Fact]
		public void UnknownModelIsRefused()
		{
			Assert.False(InitModel(2));
		}
	}
}
