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
    public abstract class GyroSensorAPI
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
        
        //these functions have to be implemented:

                public abstract bool IsCalculationModeAvailable(CalculationMode calculationMode, CommsType commsType);

        public abstract void SetCalculationMode(CalculationMode calculationMode);

        public abstract bool SetCalibrationFile(string fileName);
        public abstract void SetUseFirstPositionAsZeroRef(bool yesOrNot);
        public abstract void SetCommsType(CommsType commsType);
        public abstract void SetBaudRate(int baudRate);
        public abstract void SetRingDataBufferLength(int lengthInSecs);
        public abstract void SetConnectionPort(string portName);
        public abstract string GetConnectionPort();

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

        //these functions have to be implemented:
        public abstract void Destroy();
        /// <summary>
        /// Takes its wait limit in milliseconds and returns an int status, unlike the bool results
        /// of most other members.
        /// </summary>
        public abstract int  Connect(int timeOutInMs);
        
        //asynchronous calls:
        public abstract bool StartSerialAcquisition();
        public abstract bool StartFileAcquisition(string rawFileName, int periodInMs);

        public abstract bool IsRecording(int timeOutInMs);

        public abstract void StopAcquisition();
        //this stays here, discutable whether it should be in the interface
        public abstract void Disconnect();

        // non blocking calls:
        public abstract int GetNumberOfArrivedPackets();
        public abstract int GetNumberOfMissingPackets();
        public abstract int GetNumberOfProcessedData();
        public abstract int GetNumberOfUnprocessedData();
        public abstract double GetFreqArrivingPackets();

        /// <summary>
        /// Each getter fills a caller-owned struct passed by ref for the given buffer index and
        /// reports success as a bool, so a false result leaves the caller to decide what the struct
        /// holds.
        /// </summary>
        public abstract bool GetRawData(int index, ref RawData rawData);
        public abstract bool GetConvertedData(int index, ref ConvertedData convData);
        
        public abstract bool GetProcessedData(int index, ref ProcessedData procData);

        public abstract bool GetAllData(int index, ref AllData allData);


        public abstract int GetInitializationTime();

        //these 3 function save the buffered data (even if it is not needed anymore)
        public abstract bool SaveRawData(string rawFileName, bool useComma);
        public abstract bool SaveConvertedData(string convFileName, bool useComma);
        public abstract bool SaveProcessedData(string procFileName, bool useComma);


        /// <summary>
        /// Works from a recorded raw-data file together with an existing calibration file, both
        /// named by path.
        /// </summary>
        public abstract bool CalibrateBiasOfMagnetometer(string fileWithRawDataAcq, string originalCalFile);

        /// <summary>
        /// The file name defaults to null, so callers may omit it.
        /// </summary>
        public abstract bool WriteBiasOfMagnetometer(string calFileName = null);

        public abstract bool ResetMagnetometerBias();

        /// <summary>
        /// Protected, so only derived classes can construct; outside code must go through
        /// CreateGyroSensorAPI.
        /// </summary>
        protected GyroSensorAPI()
        {
        }

        public abstract Ranges GetAccRange();

        public abstract Ranges GetGyroRange();

        public abstract bool SetAccRange(Ranges range);

        public abstract bool SetGyroRange(Ranges range);

      

        public abstract string GetFirmwareInfo();

        public abstract string GetSerialVersion();

        public abstract string GetUserData();
        public abstract bool SetUserData(string userData);

        public abstract bool IsCalibrationDataAvailableInMemory();
        public abstract byte CalibrationDataFormatInMemory();

        public abstract bool ReadCalibrationParametersFromSensor();
        /// <summary>
        /// The input file is optional and defaults to null, mirroring WriteBiasOfMagnetometer.
        /// </summary>
        public abstract bool WriteCalibrationParametersToSensor(string inCalFileName = null);

        public abstract bool SaveSensorCalibrationParameters(string outCalFileName);

        /// <summary>
        /// Returns a double rather than a bool, so the caller receives a frequency value from the
        /// set call.
        /// </summary>
        public abstract double SetHardwareFreq(double newFreq);
        public abstract double GetHardwareFreq();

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
