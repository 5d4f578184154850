/*
 * Plain per-channel records: a synthetic channel's number, display name and IMU/EMG flags, and a
 * real sensor's type, channel, name and accelerometer and gyroscope ranges.
 */
namespace EvroLin
{
    public struct IXVATOSyntheticConnectionData
    {
        public int channel;
        public string friendlyName;
        public bool is_imu;
        public bool is_emg;
    }

    public struct DorlatraSensorConnectionData
    {
        public IxviRo.Shared.Definitions.SensorType dorlatraSensorType;
        public int channel;
        public string friendlyName;
        public Solbevel.DaqSysInterface.AccelerometerFullScale accFullScale;
        public Solbevel.DaqSysInterface.GyroscopeFullScale gyroFullScale;
        
    }
}
