/*
 * Abstract description of one discovered sensor. The base constructor first resets the model and
 * communication fields to NONE, and each subclass constructor then sets them. Each subclass
 * supplies an ID, a display name and a copy. The virtual sensor-type methods describe an IMU-only
 * device whose type cannot be changed, and some families override them.
 */
using System;

namespace EvroLin
{
    public abstract class ConnectionInfo
    {
        protected Sensor.SensorModel m_sensorModelType;
        protected CommunicationSystem m_communicationSystem;

        public enum CommunicationSystem
        {
            NONE = 0,
            Bluetooth = 1,
            WiFi = 2,
            ISenHub = 3,
            USB = 4,
            DORLATRA_AKTOS = 5,
            Synthetic = 6,
            Delsys = 7,
            DelsysAPI = 8,
            LAST_CommunicationSystem = 9
        };

        public enum SensorType
        {
            IMU = 0,
            EMG = 1,
            FSW = 2
        }
        public abstract String GetStringID();
        public abstract String GetFriendlyNameOfDevice();

        // Factory
        public abstract ConnectionInfo GetCopy();

        public ConnectionInfo()
        {
            m_sensorModelType = Sensor.SensorModel.NONE;
            m_communicationSystem = ConnectionInfo.CommunicationSystem.NONE;
        }

        public Sensor.SensorModel GetSensorModelType()
        {
            return m_sensorModelType;
        }

        public ConnectionInfo.CommunicationSystem GetCommunicationSystem()
        {
            return m_communicationSystem;
        }

        public virtual bool CheckSensorType(SensorType sensor_type)
        {
            return sensor_type == SensorType.IMU;
        }

        public virtual bool CanChangeSensorType()
        {
            return false; // by default, the tracker can only be IMU
        }

        /// <summary>
        /// The return value says whether the change was applied, so false here means the request is
        /// ignored.
        /// </summary>
        public virtual bool EnableSensorType(SensorType sensor_type, bool enabled)
        {
            // by default, the sensor_type is not set
            return false;
        }
    }
}
