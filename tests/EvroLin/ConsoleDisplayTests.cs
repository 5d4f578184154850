using System;
using System.IO;
using EvroLin;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.EvroLinTests
{
	[Collection("EvroLinStatics")]
	public class ConsoleDisplayTests
	{
		[Fact]
		public void MessagesComeBackNewestFirstThenEmpty()
		{
			while (ConsoleDisplay.PopMessage().messageCode != OBRILOR_MessageCode.Empty) { }
			OBRILOR_Settings.ShowConsoleMessages(false);

			ConsoleDisplay.WriteInfo("connected");
			ConsoleDisplay.WriteError("settings could not be read");
			ConsoleDisplay.WriteException("memory", new InvalidOperationException("busy"), OBRILOR_MessageCode.Failed_Dorlatra_FormattingMemory);

			OBRILOR_MessageData message = ConsoleDisplay.PopMessage();
			Assert.Equal(OBRILOR_MessageLevel.Exception, message.messageLevel);
			Assert.Equal(OBRILOR_MessageCode.Failed_Dorlatra_FormattingMemory, message.messageCode);
			Assert.Equal("busy", message.detailsStr);
			message = ConsoleDisplay.PopMessage();
			Assert.Equal(OBRILOR_MessageLevel.Error, message.messageLevel);
			Assert.Equal("settings could not be read", message.messageStr);
			Assert.Equal("", message.detailsStr);
			Assert.Equal(OBRILOR_MessageLevel.Info, ConsoleDisplay.PopMessage().messageLevel);
			message = ConsoleDisplay.PopMessage();
			Assert.Equal(OBRILOR_MessageCode.Empty, message.messageCode);
			Assert.Equal(OBRILOR_MessageLevel.Info, message.messageLevel);
		}

		[Fact]
		public void MessagesArePrintedOnlyWhenAskedButAlwaysStored()
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				OBRILOR_Settings.ShowConsoleMessages(true);
				ConsoleDisplay.WriteInfo("shown-message", "shown-detail");
				OBRILOR_Settings.ShowConsoleMessages(false);
				ConsoleDisplay.WriteError("hidden-message", "hidden-detail");
			}
			finally
			{
				Console.SetOut(console);
			}

			Assert.Contains("shown-message" + Environment.NewLine + "shown-detail", output.ToString());
			Assert.DoesNotContain("hidden", output.ToString());
			Assert.Equal("hidden-message", ConsoleDisplay.PopMessage().messageStr);
			Assert.Equal("shown-detail", ConsoleDisplay.PopMessage().detailsStr);
		}
	}
}
