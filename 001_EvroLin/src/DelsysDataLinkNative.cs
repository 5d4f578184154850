/*
 * Declares the entry points of the native DelsysDataLink library, all using the Cdecl calling
 * convention. A static field obtains the native object handle from getDelsysDataLinkSingleton
 * during type initialization. Every other entry point takes that handle as its first argument,
 * separately for EMG and IMU data.
 */
using System;
using System.Runtime.InteropServices;

namespace EvroLin
{
    class DelsysDataLinkNative
    {
        /// <summary>
        /// Fetched once when the class is first used. A failure to load the library or find the
        /// entry point shows up as a TypeInitializationException at that first use.
        /// </summary>
        internal static volatile IntPtr delsys_singleton_ptr = getDelsysDataLinkSingletonNative();

        // GetSingleton
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "getDelsysDataLinkSingleton")]
        public static extern IntPtr getDelsysDataLinkSingletonNative();

        #region DirectNative

        // Start/Stop
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callInit")]
        public static extern int callInitNative(IntPtr DelsysObject, [MarshalAs(UnmanagedType.LPStr)] string configFile);

        /// <summary>
        /// The config path on callInit is marshaled as an ANSI string, unlike the UTF-16 path given
        /// to callWriteExternalDeviceFile.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callStartReadingData")]
        public static extern int callStartReadingDataNative(IntPtr DelsysObject);

        /// <summary>
        /// Takes only the native handle; the int result is passed back unchanged.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callStopReadingData")]
        public static extern int callStopReadingDataNative(IntPtr DelsysObject);

        /// <summary>
        /// LPWStr sends the path as UTF-16, so non-ANSI folder names reach the library intact.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callWriteExternalDeviceFile")]
        public static extern int callWriteExternalDeviceFileNative(IntPtr DelsysObject, [MarshalAs(UnmanagedType.LPWStr)] String configFile);

        // EMG
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetNumChannelsEMG")]
        public static extern int callGetNumChannelsEMGNative(IntPtr DelsysObject);

        /// <summary>
        /// The per-second size comes from the native side, separately from the managed fixed-size
        /// estimate.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetMemoryRequiredPerSecond")]
        public static extern int callGetMemoryRequiredPerSecondNative(IntPtr DelsysObject);

        /// <summary>
        /// Returns the count of EMG frames buffered on the native side.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetNumFrames")]
        public static extern int callGetNumFramesNative(IntPtr DelsysObject);

        /// <summary>
        /// Returns one float sample directly, with no time output.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetValue")]
        public static extern float callGetValueNative(IntPtr DelsysObject, int numChannel, int numFrame);

        /// <summary>
        /// The start and end times are written through ref into a 64-bit integer; the int return is
        /// the call's status.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetStartTime")]
        public static extern int callGetStartTimeNative(IntPtr DelsysObject, ref Int64 pTime);

        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetEndTime")]
        public static extern int callGetEndTimeNative(IntPtr DelsysObject, ref Int64 pTime);

        /// <summary>
        /// Returns a double and also writes the frame's raw 64-bit time through ref.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetTime")]
        public static extern double callGetTimeNative(IntPtr DelsysObject, int numFrame, ref Int64 pTime);

        // IMU
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetNumFramesIMU")]
        public static extern int callGetNumFramesIMUNative(IntPtr DelsysObject);

        /// <summary>
        /// The IMU channel count is kept separate from the EMG count.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetNumChannelsIMU")]
        public static extern int callGetNumChannelsIMUNative(IntPtr DelsysObject);

        /// <summary>
        /// Returns a pointer rather than an array, so the caller must copy the values out with
        /// Marshal.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetValueIMU")]
        public static extern IntPtr callGetValueIMUNative(IntPtr DelsysObject, int numChannel, int numFrame);

        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetStartTimeIMU")]
        public static extern int callGetStartTimeIMUNative(IntPtr DelsysObject, ref Int64 pTime);

        /// <summary>
        /// Uses the same ref 64-bit pattern as the EMG time calls.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetEndTimeIMU")]
        public static extern int callGetEndTimeIMUNative(IntPtr DelsysObject, ref Int64 pTime);

        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callGetTimeIMU")]
        public static extern double callGetTimeIMUNative(IntPtr DelsysObject, int numFrame, ref Int64 pTime);

        /// <summary>
        /// With default marshaling, the bool is read as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callSetMode")]
        public static extern bool callSetModeNative(IntPtr DelsysObjectt, int modeIndex);

        /// <summary>
        /// Returns nothing, so there is no status to check after the call.
        /// </summary>
        [DllImport("DelsysDataLink", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl, EntryPoint = "callUpdateSensorsStatus")]
        public static extern void callUpdateSensorsStatus(IntPtr DelsysObjectt);

        #endregion
    }
}
