/*
 * Declares the P/Invoke entry points of the native XIO_IWS2 library, each using the cdecl calling
 * convention and taking the library's object pointer as its first argument. The pointer is fetched
 * once into a static field, and the sensor code passes that field to every call, so all devices
 * share one native object. Strings with explicit LPStr marshaling go out as null-terminated
 * single-byte ANSI, enum parameters as their integer values, and bool parameters and results use
 * the default four-byte Win32 BOOL marshaling.
 */
using System;
using System.Runtime.InteropServices;

namespace EvroLin {
    class Sensor_IWS2Native {
        [DllImport("XIO_IWS2", EntryPoint = "getXIO_IWS2Singleton", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr getXIO_IWS2SingletonNative();
        /// <summary>
        /// Set by the static field initializer, so the native singleton getter runs once, before
        /// the field is first read; volatile makes every read fetch the currently stored pointer
        /// across threads.
        /// </summary>
        internal static volatile IntPtr iws2_singleton_ptr = Sensor_IWS2Native.getXIO_IWS2SingletonNative();

        [DllImport("XIO_IWS2", EntryPoint = "callConnectSensors", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int callConnectSensorsNative(
            IntPtr pObject,
            ConnectionInfo.CommunicationSystem connectionType
        );

        /// <summary>
        /// The explicit LPStr marshaling overrides CharSet.Auto, so the sensor name is sent as a
        /// single-byte ANSI string.
        /// </summary>
        [DllImport("XIO_IWS2", EntryPoint = "callConnectSpecificSensor", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int callConnectSpecificSensorNative(
            IntPtr pObject,
            ConnectionInfo.CommunicationSystem connectionType,
            [MarshalAs(UnmanagedType.LPStr)]
            string sensor_name
        );

        [DllImport("XIO_IWS2", EntryPoint = "callDisconnectSpecificSensor", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int callDisconnectSpecificSensorNative(
            IntPtr pObject,
            ConnectionInfo.CommunicationSystem connectionType,
            [MarshalAs(UnmanagedType.LPStr)]
            string sensor_name
        );

        [DllImport("XIO_IWS2", EntryPoint = "callGetFirmwareVersions", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool callGetFirmwareVersionsNative(
            IntPtr pObject,
            ConnectionInfo.CommunicationSystem connectionType
        );

        [DllImport("XIO_IWS2", EntryPoint = "callGetSensorsData", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool callGetSensorsDataNative(
            IntPtr pObject
        );

        [DllImport("XIO_IWS2", EntryPoint = "callGetSensorData", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool callGetSensorDataNative(
            IntPtr pObject,
            [MarshalAs(UnmanagedType.LPStr)]
            string serial_number
        );

        /// <summary>
        /// Returns a raw native pointer; the caller has to turn it into a managed string itself,
        /// for example with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("XIO_IWS2", EntryPoint = "callGetSensorName", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr callGetSensorNameNative(
            IntPtr pObject,
            int index,
            ConnectionInfo.CommunicationSystem connectionType
        );

        [DllImport("XIO_IWS2", EntryPoint = "callStartStreaming", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void callStartStreamingNative(
            IntPtr pObject,
            bool isWifi
        );

        [DllImport("XIO_IWS2", EntryPoint = "callBalanceData", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool callBalanceDataNative(
            IntPtr pObject,
            bool isWifi
        );

        [DllImport("XIO_IWS2", EntryPoint = "callStopStreaming", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool callStopStreamingNative(
            IntPtr pObject
        );

        [DllImport("XIO_IWS2", EntryPoint = "callGetNumberOfFrames", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int callGetNumberOfFramesNative(
            IntPtr pObject,
            int sensor,
            int type
        );

        [DllImport("XIO_IWS2", EntryPoint = "callGetNumberOfSensors", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int callGetNumberOfSensorsNative(
            IntPtr pObject,
            ConnectionInfo.CommunicationSystem connectionType
        );

        /// <summary>
        /// frame selects the sample, timestamps is written back through the ref, and values is
        /// passed as a pointer to the array's first element, so the caller's array must be large
        /// enough for whatever the native side writes for that type.
        /// </summary>
        [DllImport("XIO_IWS2", EntryPoint = "callGetSpecificFrame", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool callGetSpecificFrameNative(
            IntPtr pObject,
            int sensor,
            UInt64 frame,
            int type,
            ref UInt64 timestamps,
            float[] values
        );

        [DllImport("XIO_IWS2", EntryPoint = "callGetLatestTimestamp", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 callGetLatestTimestampNative(
            IntPtr pObject,
            int sensor,
            int type
        );

        [DllImport("XIO_IWS2", EntryPoint = "callGetNextTimestamp", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 callGetNextTimestampNative(
            IntPtr pObject,
            int sensor,
            int type,
            UInt64 initialFrame,
            UInt64 endFrame
        );

        /// <summary>
        /// type carries an IWS2Type value as int (e.g. 1 for local free acceleration); Sensor_IWS2
        /// caches the int result as that type's rate.
        /// </summary>
        [DllImport("XIO_IWS2", EntryPoint = "callSetFrequencies", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int callSetFrequenciesNative(
            IntPtr pObject,
            int type,
            int frequency
        );

        [DllImport("XIO_IWS2", EntryPoint = "callGetFrequencies", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int callGetFrequenciesNative(
            IntPtr pObject,
            int type
        );

        /// <summary>
        /// The name comes before the communication system here, the reverse of the connect and
        /// disconnect calls.
        /// </summary>
        [DllImport("XIO_IWS2", EntryPoint = "callGetSensorIndex", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int callGetSensorIndexNative(
            IntPtr pObject,
            [MarshalAs(UnmanagedType.LPStr)]
            string device_name,
            ConnectionInfo.CommunicationSystem connectionType
        );

        /// <summary>
        /// Sensor_IWS2 calls this for IgnoreMagnetometer and, during alignment calibration, with
        /// LAST_SensorProperty and true.
        /// </summary>
        [DllImport("XIO_IWS2", EntryPoint = "callSetProperty", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool callSetPropertyNative(
            IntPtr pObject,
            Sensor.SensorProperties propertyType,
            bool value
        );
    }
}
