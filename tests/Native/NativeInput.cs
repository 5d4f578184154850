using System;
using System.IO;
using System.Threading;

namespace EmbeddedHardwareRobotics.Tests.Native
{
    /// <summary>
    /// Points a native stand-in at a recording written to a temporary file, and waits, bounded,
    /// for what the stand-in serves in real time.
    /// </summary>
    static class NativeInput
    {
        public static void Use(string variable, string recording)
        {
            string path = Path.Combine(Path.GetTempPath(), "ehr-native-" + variable + ".txt");
            File.WriteAllText(path, recording.Replace("\r", ""));
            Environment.SetEnvironmentVariable(variable, path);
        }

        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 150 && !condition(); i++)
                Thread.Sleep(20);
            return condition();
        }
    }
}
