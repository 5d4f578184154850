using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvroLin;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.EvroLinTests
{
	/// <summary>
	/// The message stack is global and other tests' sensors may push onto it meanwhile, so each
	/// test pops until Empty and looks only at its own messages.
	/// </summary>
	[Collection("EvroLinStatics")]
	public class ConsoleDisplayTests
	{
		static List<OBRILOR_MessageData> PopOwn(string tag)
		{
			List<OBRILOR_MessageData> own = new List<OBRILOR_MessageData>();
			OBRILOR_MessageData message = ConsoleDisplay.PopMessage();
			for (int i = 0; i < 100000 && message.messageCode != OBRILOR_MessageCode.Empty; ++i)
			{
				if (message.messageStr.StartsWith(tag))
					own.Add(message);
				message = ConsoleDisplay.PopMessage();
			}
			Assert.Equal(OBRILOR_MessageCode.Empty, message.messageCode);
			Assert.Equal(OBRILOR_MessageLevel.Info, message.messageLevel);
			return own;
		}

		[Fact]
		public void MessagesComeBackNewestFirstThenEmpty()
		{
			OBRILOR_Settings.ShowConsoleMessages(false);

			ConsoleDisplay.WriteInfo("stack connected");
			ConsoleDisplay.WriteError("stack settings could not be read");
			ConsoleDisplay.WriteException("stack memory", new InvalidOperationException("busy"), OBRILOR_MessageCode.Failed_Dorlatra_FormattingMemory);

			List<OBRILOR_MessageData> own = PopOwn("stack ");
			Assert.Equal(new[] { "stack memory", "stack settings could not be read", "stack connected" }, own.Select(m => m.messageStr).ToArray());
			Assert.Equal(new[] { OBRILOR_MessageLevel.Exception, OBRILOR_MessageLevel.Error, OBRILOR_MessageLevel.Info }, own.Select(m => m.messageLevel).ToArray());
			Assert.Equal(OBRILOR_MessageCode.Failed_Dorlatra_FormattingMemory, own[0].messageCode);
			Assert.Equal(new[] { "busy", "", "" }, own.Select(m => m.detailsStr).ToArray());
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
				ConsoleDisplay.WriteInfo("print shown-message", "shown-detail");
				OBRILOR_Settings.ShowConsoleMessages(false);
				ConsoleDisplay.WriteError("print hidden-message", "hidden-detail");
			}
			finally
			{
				Console.SetOut(console);
			}

			Assert.Contains("print shown-message" + Environment.NewLine + "shown-detail", output.ToString());
			Assert.DoesNotContain("hidden", output.ToString());
			Assert.Equal(new[] { "hidden-detail", "shown-detail" }, PopOwn("print ").Select(m => m.detailsStr).ToArray());
		}
	}
}
