using System;
using System.IO;

namespace EmbeddedHardwareRobotics.Tests.Native
{
    /// <summary>
    /// Points a native stand-in at a recording written to a temporary file.
    /// </summary>
    static class NativeInput
    {
        public static void Use(string variable, string recording)
        {
            string path = Path.Combine(Path.GetTempPath(), "ehr-native-" + variable + ".txt");
            File.WriteAllText(path, recording.Replace("\r", ""));
            Environment.SetEnvironmentVariable(variable, path);
        }
    }
}
