/*
 * Records status messages on a shared static stack and, when ShowMessages is on, also prints them
 * to the console. Each Write method wraps its text in an OBRILOR_MessageData with a level, pushes
 * it and then echoes it. Callers drain the stack with PopMessage, newest first, and both pushing
 * and popping lock the stack.
 */
using System;
using System.Collections.Generic;

namespace EvroLin
{
    /// <summary>
    /// One recorded message: a level, a code, the main text and a detail string.
    /// </summary>
    public struct OBRILOR_MessageData
    {
        public OBRILOR_MessageLevel messageLevel;
        public OBRILOR_MessageCode messageCode;
        public string messageStr;
        public string detailsStr;

        public OBRILOR_MessageData(OBRILOR_MessageLevel level, OBRILOR_MessageCode code, string message, string details)
        {
            this.messageLevel = level;
            this.messageCode = code;
            this.messageStr = message;
            this.detailsStr = details;
        }
    };

    public class ConsoleDisplay
    {
        /// <summary>
        /// Only the console echo depends on this; every Write call stacks its message either way.
        /// </summary>
        public static bool ShowMessages { get; set; } // show or not console
                                                      // Put all messages
        private static Stack<OBRILOR_MessageData> s_messagesStack = new Stack<OBRILOR_MessageData>();
        public static void WriteInfo(string message, OBRILOR_MessageCode code = OBRILOR_MessageCode.Generic)
        {
            ConsoleDisplay.PushMessage(new OBRILOR_MessageData(OBRILOR_MessageLevel.Info, code, message, ""));
            if (ConsoleDisplay.ShowMessages)
                Console.WriteLine(message);
        }

        public static void WriteInfo(string message, string detail, OBRILOR_MessageCode code = OBRILOR_MessageCode.Generic)
        {
            ConsoleDisplay.PushMessage(new OBRILOR_MessageData(OBRILOR_MessageLevel.Info, code, message, detail));
            if (ConsoleDisplay.ShowMessages)
            {
                Console.WriteLine(message);
                Console.WriteLine(detail);
            }
        }

        /// <summary>
        /// The detail defaults to empty, so a plain error still prints an empty second line when
        /// echo is on.
        /// </summary>
        public static void WriteError(string message, string detail = "", OBRILOR_MessageCode code = OBRILOR_MessageCode.Generic)
        {
            ConsoleDisplay.PushMessage(new OBRILOR_MessageData(OBRILOR_MessageLevel.Error, code, message, detail));
            if (ConsoleDisplay.ShowMessages)
            {
                Console.WriteLine(message);
                Console.WriteLine(detail);
            }
        }

        /// <summary>
        /// Only ex.Message is kept as the detail; the exception object itself is not stored.
        /// </summary>
        public static void WriteException(string message, Exception ex, OBRILOR_MessageCode code = OBRILOR_MessageCode.Generic)
        {
            ConsoleDisplay.PushMessage(new OBRILOR_MessageData(OBRILOR_MessageLevel.Exception, code, message, ex.Message.ToString()));
            if (ConsoleDisplay.ShowMessages)
            {
                Console.WriteLine(message);
                Console.WriteLine(ex.Message.ToString());
            }
        }

        // message stack
        public static void PushMessage(OBRILOR_MessageLevel level, OBRILOR_MessageCode code, string message, string details)
        {
            PushMessage(new OBRILOR_MessageData(level, code, message, details));
        }

        public static void PushMessage(OBRILOR_MessageData messageData)
        {
            // The stack itself is the lock object, shared by PushMessage and PopMessage.
            lock (s_messagesStack)
            {
                s_messagesStack.Push(messageData);
            }
        }

        /// <summary>
        /// Last in, first out: after pushing A and then B, the first pop returns B. An empty stack
        /// gives an Info message with code Empty and empty strings instead of throwing, so callers
        /// can poll until they see Empty.
        /// </summary>
        public static OBRILOR_MessageData PopMessage()
        {
            OBRILOR_MessageData messageData;
            lock (s_messagesStack)
            {
                if (s_messagesStack.Count == 0)
                {
                    return new OBRILOR_MessageData(OBRILOR_MessageLevel.Info, OBRILOR_MessageCode.Empty, "", "");
                }
                messageData = s_messagesStack.Pop();
            }
            return messageData;
        }
    }
}
