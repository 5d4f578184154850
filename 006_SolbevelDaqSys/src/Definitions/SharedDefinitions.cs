using Solbevel.DaqSys.Definitions;

namespace EncDec
{
    /// <summary>
    /// Array sizes shared by the data processing, taken from DeviceConstant.
    /// </summary>
    internal static class DeviceSettings
    {
        internal const int MaxSensorsNumber = DeviceConstant.MAX_DEVICE_SENSORS_NUM;
        internal const int MaxFootSwsNumber = DeviceConstant.MAX_FSW_SENSORS_NUM;
        internal const int MaxSampleTypesNumber = DeviceConstant.IMU_DATA_DIM;
        internal const int AxisNumber = DeviceConstant.ACC_GYRO_MAG_AXES;
        internal const int MaxFSRnumber = DeviceConstant.FSW_TRANSDUCERS_NUM;
    }

    /// <summary>
    /// Marks a sample index that was not found; never a valid index.
    /// </summary>
    internal static class RemarkableValue
    {
        internal const int NotPresent = -1;
    }
}

namespace Solbevel.DaqSys
{
    internal static class SolbevelDefs
    {
        internal const int MAX_N_OF_SENSOR = DeviceConstant.MAX_DEVICE_SENSORS_NUM;
        internal const int NUM_FOOT_SW = DeviceConstant.MAX_FSW_SENSORS_NUM;
    }
}
