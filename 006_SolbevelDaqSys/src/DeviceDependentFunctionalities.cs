/*
 * Reports which optional device operations are available, as read-only flags behind
 * IDeviceDependentFunctionalities. Callers outside the assembly can only read them, while the
 * internal fields let code in the same assembly set each flag; any flag left unset stays false.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    public class DeviceDependentFunctionalities : IDeviceDependentFunctionalities
    {
        public bool RfFrequencySettingSupported { get { return this._rfFrequencySettingSupported; } }
        /// <summary>
        /// Writable only from within the assembly, since the public property has no setter.
        /// </summary>
        internal bool _rfFrequencySettingSupported;

        public bool SelectiveMemoryReadingSupported { get { return this._selectiveMemoryReadingSupported; } }
        internal bool _selectiveMemoryReadingSupported;

        public bool FromSensorInfoReadingSupported { get { return this._fromSensorInfoReadingSupported; } }
        internal bool _fromSensorInfoReadingSupported;

        public bool GyroscopeOffsetCalibSupported { get { return this._gyroscopeOffsetCalibSupported; } }
        internal bool _gyroscopeOffsetCalibSupported;

        public bool MPLStatusSavingSupported { get { return this._mPLStatusSavingSupported; } }
        internal bool _mPLStatusSavingSupported;
    }
}
