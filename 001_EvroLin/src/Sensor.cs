/*
 * Abstract base for sensor devices. Each model implements connection, acquisition into a
 * DataStorage, calibration, and typed property get and set. Static helpers dispatch on SensorModel
 * to create the matching concrete sensor and to look up its supported frequencies. Connection
 * identity is decided by comparing string IDs of ConnectionInfo objects.
 */
using System;

namespace EvroLin
{
    public abstract class Sensor
    {
        /// <summary>
        /// A single array shared by all sensors, with 32 flags.
        /// </summary>
        public static bool[] hasBeenDisconnected = new bool[32];

        //====================================================================================================
        public class SensorEventArgs : EventArgs
        {
            /// <summary>
            /// Tells handlers which connection change happened.
            /// </summary>
            public EventID EventID { get; set; }
        }

        //====================================================================================================
        public enum EventID
        {
            Event_SensorConnected,
            /// <summary>
            /// The spelling EVent_ is part of the enum member name, and callers must use it as
            /// written.
            /// </summary>
            EVent_SensorDisconnected,
        }

        //====================================================================================================
        public enum CalibrationType
        {
            AlignmentCalibration,
            MagnetometerCalibration,
            GyroOffsetCompensation,
        }

        //====================================================================================================
        public enum SensorModel
        {
            /// <summary>
            /// NONE is 0 and the rest count upward, so DelsysAPI is 7 and LAST_SensorModel is 8,
            /// the number of entries before it.
            /// </summary>
            NONE=0,
            IXVATO_IBS,		
            IXVATO_IWS,
            DORLATRA,
            IXVATO_Synthetic,
            Delsys,
            IXVATO_IWS2,
            DelsysAPI,
            LAST_SensorModel
        }

        //====================================================================================================
        public enum SensorProperties
        {
            /// <summary>
            /// None is 0 and each later property is one more than the previous. LAST_SensorProperty
            /// equals the number of entries before it.
            /// </summary>
            None = 0,
	        FriendlyName,		// default name of sensor 
	        SerialNumber,		// see CONNECTION_INFO
	        FirmwareVersion,	// version number (maj.minor.rel)
	        CanPerformCalculationOnClient,	// bool property indicating whether software can perform calculation or not.
	        PerformCalculationOnClient,		// bool property
	        IsTimestampSync,        // bool property

	        WiFi_SSID,				// char * property
	        WiFi_Key,				// char * property
	        WiFi_ModeClient,		// bool property

	        IsIMU,					// bool property

	        NumberOfAcquisitionInMemory,
	        PerformAcquisitionFromMemory,
	        CleanAcquisitionFromMemory,

            DorlatraChannel,
	        FormatMemory,
            SyncMaster,
            Mode,
            IsFSW,
            IsEMG,
            CanHandleEvents,
            IgnoreMagnetometer,
	        LAST_SensorProperty
        }

        //====================================================================================================
        public abstract bool Connect(ConnectionInfo connectionInfo);
        public abstract bool ConnectSerial(string portName);

        public abstract bool Disconnect();
        public abstract bool IsConnected();
        public abstract bool CheckConnection();

        //====================================================================================================
        public static Sensor CreateSensor(SensorModel sensorModel)
        {
            // Returns null for NONE, LAST_SensorModel or any value without a case, so callers must
            // check the result before using it.
            switch (sensorModel)
            {
                case SensorModel.IXVATO_IWS: return new Sensor_IWS();
                case SensorModel.IXVATO_IBS: return new Sensor_IBS();
                case SensorModel.DORLATRA: return new Sensor_DORLATRA();
                case SensorModel.IXVATO_Synthetic: return new Sensor_Synthetic();
                case SensorModel.Delsys: return new Sensor_Delsys();
                case SensorModel.IXVATO_IWS2: return new Sensor_IWS2();
                case SensorModel.DelsysAPI: return new Sensor_DelsysApi();
            }
            return null;
        }

        //====================================================================================================
        public static int GetNumberOfFrequencies(SensorModel sensorModel)
        {
            // Unsupported models report 0 frequencies, which makes GetFrequency reject every index
            // for them.
            switch (sensorModel)
            {
                case SensorModel.IXVATO_IWS: return Sensor_IWS.GetNumberOfFrequencies();
                case SensorModel.IXVATO_IBS: return Sensor_IBS.GetNumberOfFrequencies();
                case SensorModel.DORLATRA: return Sensor_DORLATRA.GetNumberOfFrequencies();
                case SensorModel.IXVATO_Synthetic: return Sensor_Synthetic.GetNumberOfFrequencies();
                case SensorModel.Delsys: return Sensor_Delsys.GetNumberOfFrequencies();
                case SensorModel.IXVATO_IWS2: return Sensor_IWS2.GetNumberOfFrequencies();
                case SensorModel.DelsysAPI: return Sensor_DelsysApi.GetNumberOfFrequencies();
            }
            return 0;
        }

        //====================================================================================================
        public static double GetFrequency(SensorModel sensorModel,int index)
        {
            // Range check against the model's frequency count. For example, a model with 3
            // frequencies accepts only indices 0 to 2, and every other index gets -1.
            if (index<0 || index >= GetNumberOfFrequencies(sensorModel))
                return -1;

            switch (sensorModel)
            {
                case SensorModel.IXVATO_IWS: return Sensor_IWS.GetFrequency(index);
                case SensorModel.IXVATO_IBS: return Sensor_IBS.GetFrequency(index);
                case SensorModel.DORLATRA: return Sensor_DORLATRA.GetFrequency(index);
                case SensorModel.IXVATO_Synthetic: return Sensor_Synthetic.GetFrequency(index);
                case SensorModel.Delsys: return Sensor_Delsys.GetFrequency(index);
                case SensorModel.IXVATO_IWS2: return Sensor_IWS2.GetFrequency(index);
                case SensorModel.DelsysAPI: return Sensor_DelsysApi.GetFrequency(index);
            }
            // Reached only for a model with a nonzero frequency count and no case in the switch.
            return -1;
        }

        //====================================================================================================
        public abstract SensorModel GetSensorModel();

        //====================================================================================================
        public abstract bool CanAcquire(Type type);
        public abstract double SetAcquisitionFreq(Type type, double freq);
        public abstract double GetAcquisitionFreq(Type type);

        //====================================================================================================
        public abstract bool GetProperty(SensorProperties property, out bool propertyValue);
        public abstract bool GetProperty(SensorProperties property, out int propertyValue);
        public abstract bool GetProperty(SensorProperties property, out double propertyValue);
        public abstract bool GetProperty(SensorProperties property, out string propertyValue);

        public abstract bool SetProperty(SensorProperties property, bool propertyValue);
        public abstract bool SetProperty(SensorProperties property, int propertyValue);
        public abstract bool SetProperty(SensorProperties property, double propertyValue);
        public abstract bool SetProperty(SensorProperties property, string propertyValue);


        //====================================================================================================
        public abstract bool StartAcquisition(DataStorage dataStorage);
        public abstract bool StopAcquisition();
        public abstract bool HasAcquisitionAutoStopped();
        public abstract bool RequiresCalibration();
        public abstract bool Calibrate(CalibrationType type);
        public abstract bool HasBeenCalibrated();
        
        //==================================================================================================== 
        protected ConnectionInfo m_connectionInfo;

        //====================================================================================================
        public ConnectionInfo GetConnectionInfo() { return m_connectionInfo; }

        //====================================================================================================
        public bool Disconnect(ConnectionInfo connectionInfo)
        {
            // Because of the && short-circuit, Disconnect() is called only when the given
            // connection matches this sensor. Otherwise the result is false and nothing happens.
            return IsConnection(connectionInfo) && Disconnect();
        }
        public bool IsConnection(string connectionID)
        {
            // Dereferences m_connectionInfo, which must be assigned before any identity check is
            // made.
            return connectionID == m_connectionInfo.GetStringID();
        }

        //====================================================================================================
        public bool IsConnection(ConnectionInfo connectionInfo)
        {
            // Compares by string ID, so two distinct ConnectionInfo objects with the same ID count
            // as the same connection.
            return IsConnection(connectionInfo.GetStringID());
        }

        //====================================================================================================
        public virtual void RegisterEventHandler(EventHandler<SensorEventArgs> eh)
        {
 
        }
        //====================================================================================================
        public virtual void UnregisterEventHandler(EventHandler<SensorEventArgs> eh)
        {

        }
    }
}
