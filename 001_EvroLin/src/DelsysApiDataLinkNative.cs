/*
 * Declares P/Invoke entry points of the native DelsysApiDataLink library, each operating on a
 * singleton that the library manages. The pointer to that singleton is fetched by a static field
 * initializer, so the library is first loaded when this class is first touched. All functions use
 * the Cdecl calling convention. Frame reads take a sensor number, a frame number and a data type
 * number, and return the values through caller-supplied storage.
 */
using System;
using System.Runtime.InteropServices;

namespace EvroLin
{
    //====================================================================================================
    //====================================================================================================
    internal class DelsysApiDataLinkNative
    {
        [DllImport(@"DelsysApiDataLink", EntryPoint = "getDelsysApiSingleton", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr getDelsysApiSingletonNative();
        /// <summary>
        /// Runs during type initialization. If the native library cannot be loaded, the first use
        /// of any member of this class fails with TypeInitializationException.
        /// </summary>
        internal static volatile IntPtr delsys_singleton_ptr = getDelsysApiSingletonNative();

        /// <summary>
        /// Return values are marshalled as bool, and the meaning of true or false is defined by the
        /// native library.
        /// </summary>
        [DllImport(@"DelsysApiDataLink", EntryPoint = "callInitializeSingleton", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool callInitializeSingletonNative();

        [DllImport(@"DelsysApiDataLink", EntryPoint = "callUninitializeSingleton", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool callUninitializeSingletonNative();

        [DllImport(@"DelsysApiDataLink", EntryPoint = "callConnectSensorsSingleton", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int callConnectSensorsSingletonNative();

        [DllImport(@"DelsysApiDataLink", EntryPoint = "callStartStreamingSingleton", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool callStartStreamingSingletonNative();

        [DllImport(@"DelsysApiDataLink", EntryPoint = "callStopStreamingSingleton", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool callStopStreamingSingletonNative();

        [DllImport(@"DelsysApiDataLink", EntryPoint = "callGetNumberOfSensorsSingleton", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int callGetNumberOfSensorsSingletonNative();

        [DllImport(@"DelsysApiDataLink", EntryPoint = "callGetNumberOfFramesSingleton", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int callGetNumberOfFramesSingletonNative(int sensor, int type);

        /// <summary>
        /// The native side fills the caller-allocated values array, which [Out] copies back after
        /// the call, and writes the frame's timestamp through the ref parameter. The array must be
        /// large enough for one frame of the requested type.
        /// </summary>
        [DllImport(@"DelsysApiDataLink", EntryPoint = "callGetSpecificFrameSingleton", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool callGetSpecificFrameSingletonNative(int sensor, int frame, int type, ref ulong timestamp, [Out] float[] values);

        /// <summary>
        /// Returns an unsigned 64-bit value from the native singleton with no parameters.
        /// </summary>
        [DllImport(@"DelsysApiDataLink", EntryPoint = "callGetQPCOfFirstFrameTimeSingleton", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong callGetQPCOfFirstFrameTimeSingletonNative();
    }
}
