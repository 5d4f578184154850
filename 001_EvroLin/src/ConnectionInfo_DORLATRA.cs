namespace EvroLin
{
    /// <summary>
    /// DORLATRA channel taken from the XML config. Its sensor type is fixed when the object is built,
    /// and the communication system stays NONE.
    /// </summary>
    class ConnectionInfo_DORLATRA : ConnectionInfo
    {
        protected int m_channel;
        protected string m_friendlyName;
        protected IxviRo.Shared.Definitions.SensorType m_dorlatraSensorType;

        /// <summary>
        /// The ID comes from the config by channel and is not the stored friendly name.
        /// </summary>
        public override string GetStringID()
        {
            return DorlatraConfigData.GetDorlatraSensorFriendlyName(m_channel);
        }

        public override string GetFriendlyNameOfDevice()
        {
            return m_friendlyName;
        }

        /// <summary>
        /// The communication system is not copied. Like the other constructors here, it stays NONE
        /// from the base class.
        /// </summary>
        public ConnectionInfo_DORLATRA(ConnectionInfo_DORLATRA other)
        {
            m_sensorModelType = Sensor.SensorModel.DORLATRA;
            m_channel = other.m_channel;
            m_friendlyName = other.m_friendlyName;
            m_dorlatraSensorType = other.m_dorlatraSensorType;
        }

        /// <summary>
        /// A channel of -1 and an empty name stand for "no channel set yet".
        /// </summary>
        public ConnectionInfo_DORLATRA()
        {
            m_sensorModelType = Sensor.SensorModel.DORLATRA;
            m_channel = -1;
            m_friendlyName = "";
            m_dorlatraSensorType = IxviRo.Shared.Definitions.SensorType.INERTIAL_SENSOR;
        }

        public ConnectionInfo_DORLATRA(int channel, string friendlyName, IxviRo.Shared.Definitions.SensorType dorlatraSensorType)
        {
            m_sensorModelType = Sensor.SensorModel.DORLATRA;
            m_channel = channel;
            m_friendlyName = friendlyName;
            m_dorlatraSensorType = dorlatraSensorType;
        }

        public int GetChannel()
        {
            return m_channel;
        }

        /// <summary>
        /// Maps the three local types onto the Solbevel type. Only one of them can be true at a
        /// time, and this class has no override to change it.
        /// </summary>
        public override bool CheckSensorType(SensorType sensor_type)
        {
            switch (sensor_type)
            {
                case SensorType.IMU:
                    return m_dorlatraSensorType == IxviRo.Shared.Definitions.SensorType.INERTIAL_SENSOR;

                case SensorType.EMG:
                    return m_dorlatraSensorType == IxviRo.Shared.Definitions.SensorType.EMG_SENSOR;

                case SensorType.FSW:
                    return m_dorlatraSensorType == IxviRo.Shared.Definitions.SensorType.FSW_SENSOR;

                default:
                    return false;
            }
        }

        public IxviRo.Shared.Definitions.SensorType GetDorlatraSensorType()
        {
            return m_dorlatraSensorType;
        }

        /// <summary>
        /// Only the exact type is copied. Subclasses get null.
        /// </summary>
        public override ConnectionInfo GetCopy()
        {
            if (GetType() == typeof(ConnectionInfo_DORLATRA))
            {
                return new ConnectionInfo_DORLATRA(this);
            }
            else
            {
                return null;
            }
        }
    }
}
