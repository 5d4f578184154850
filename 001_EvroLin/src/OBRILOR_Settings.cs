/*
 * Switches the ConsoleDisplay console echo; messages are stacked either way.
 */
namespace EvroLin
{
    public class OBRILOR_Settings
    {
        public static void ShowConsoleMessages(bool showMessages)
        {
            ConsoleDisplay.ShowMessages = showMessages;
        }
    }
}
