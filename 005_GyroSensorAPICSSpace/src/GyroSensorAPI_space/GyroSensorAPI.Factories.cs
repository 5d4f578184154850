/*
 * Declares two abstract front ends: one for a motion-sensor session and one for finding devices
 * and keeping aliases for them. Callers get each one from a static Create method, which returns a
 * concrete implementation, and release it through a static Delete method, which calls Destroy. The
 * sensor members fall into groups: configuration setters, Connect, asynchronous acquisition from
 * serial or file, non-blocking counters, and index-based data getters. The remaining sensor
 * members cover buffer saving, calibration, ranges, user data and hardware frequency.
 */
using System;
using System.IO; //for file operation
using System.Runtime.InteropServices;    //for dll

namespace GyroSensorAPI_space
{
    public abstract partial class GyroSensorAPI
    {
        // These constants copy the errors returned byt the Gyro-sensor API in the exe processing
        public const int CommError = -1;
        public const int StopError = -2;

        public const int accelError = -3;
        public const int accelTrash = -4;
        public const int magError   = -5;
        public const int magTrash   = -6;
        public const int gyroError  = -7;
        public const int gyroTrash  = -8;
        public const int nameError  = -9;
        public const int firmwareError = -10;

        /// <summary>
        /// This is the only way to obtain an instance, since the class is abstract and its
        /// constructor is protected.
        /// </summary>
        public static GyroSensorAPI CreateGyroSensorAPI()
        {
            return new GyroSensorAPI_Impl();
        }

        /// <summary>
        /// Destroy runs only on a non-null instance; assigning null afterwards changes only this
        /// method's copy of the reference, so the caller's variable still refers to the destroyed
        /// object.
        /// </summary>
        public static void DeleteGyroSensorAPI(GyroSensorAPI gApi)
        {
            if (gApi != null)
            {
                gApi.Destroy();
            }
            gApi = null;
        }

        public static void GetVersionInfo(out VersionInfo versionInfo) 
        {
            versionInfo = new VersionInfo();

            System.Reflection.Assembly assem = System.Reflection.Assembly.GetExecutingAssembly();

            versionInfo.version = assem.GetName().Version.ToString();
        }

        /// <summary>
        /// Protected, so only derived classes can construct; outside code must go through
        /// CreateGyroSensorAPI.
        /// </summary>
        protected GyroSensorAPI()
        {
        }

    }

    /// <summary>
    /// Results are read back by index after DiscoverDevices, from 0 up to
    /// GetNumberOfDiscoveredDevices; GetAlias and GetParameter translate in both directions between
    /// a device parameter and its alias.
    /// </summary>
    public abstract class DevicesDiscoverer
    {
        public abstract void SetCommsType(CommsType commsType);
        public abstract void Destroy();
        public abstract bool DiscoverDevices(string parameter);
        public abstract int GetNumberOfDiscoveredDevices();
        public abstract string GetNameOfDevice(int index);
        public abstract string GetAliasOfDevice(int index);

        public abstract bool ReadAliasFile(string pathFileName);
        public abstract bool WriteAliasFile(string pathFileName);
        public abstract bool UpdateAliasFile(string pathFileName, string parameter, string alias);

        public abstract string GetAlias(string parameter);
        public abstract string GetParameter(string alias);

        public static DevicesDiscoverer CreateDevicesDiscoverer()
        {
            // This is the only creation path, for the same reason as the sensor factory.
            return new DevicesDiscoverer_Impl();
        }

        public static void DeleteDevicesDiscoverer(DevicesDiscoverer obj)
        {
            if (obj != null)
            {
                obj.Destroy();
            }
            // As in DeleteGyroSensorAPI, this clears only the local parameter.
            obj = null;
        }

        protected DevicesDiscoverer()
        {
        }

    }
}
