using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("EmbeddedHardwareRobotics.Tests")]
