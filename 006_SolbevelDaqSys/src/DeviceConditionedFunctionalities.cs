/*
 * Keeps one availability flag per ConditionedFunctionalities value and recomputes them from the
 * firmware version. Initialize first enables all five, then clears some of them by version
 * thresholds, and IsAvailable reads a flag back. DisableAllFunctionalities clears all five again,
 * so callers see nothing available until Initialize runs. The table is indexed by the enum's
 * integer value, so it assumes those values run from 0 to count minus 1.
 */
using System;
using Solbevel.DaqSys.Exceptions;
using Solbevel.DaqSys.Helpers;
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    internal class DeviceConditionedFunctionalities
    {
        /// <summary>
        /// Sized from the number of enum members; a new bool array starts with every entry false.
        /// </summary>
        private readonly bool[] _funcAvailableTable = new bool[Enum.GetValues(typeof(ConditionedFunctionalities)).Length];

        internal DeviceConditionedFunctionalities()
        {
			_funcAvailableTable[0] = false;
            _funcAvailableTable[1] = false;
            _funcAvailableTable[2] = false;
            _funcAvailableTable[3] = false;
            _funcAvailableTable[4] = false;
        }

        internal void DisableAllFunctionalities()
        {
            _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetCalibration] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.FromSensorInfoReading] = false;
        }

        internal void Initialize(IVersion fwVersion)
        {
            _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = true;
            _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = true;
			_funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetCalibration] = true;
            _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = true;
            _funcAvailableTable[(int)ConditionedFunctionalities.FromSensorInfoReading] = true;
            // Either version part above 200 turns off everything except FromSensorInfoReading; the later checks
            // can only clear more flags, never set one.
            if (fwVersion.Major > 200 || fwVersion.Minor > 200)
            {
                _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
                _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetCalibration] = false;
                _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
            }
            if (fwVersion.Major < 1)
            {
				_funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
            }
            // Worked example: version 1.1 keeps RF_FrequencySetting because its minor is not below
            // 1. It loses SelectiveMemoryReading and FromSensorInfoReading because its minor is
            // below 2, and loses the two calibration items because its major is below 2. Any 2.x up to 200 keeps all five.
            if (fwVersion.Major == 1 && fwVersion.Minor < 1)
            {
                _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
            }

            if (fwVersion.Major < 1)
            {
                _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                _funcAvailableTable[(int)ConditionedFunctionalities.FromSensorInfoReading] = false;
            }
            if (fwVersion.Major == 1 && fwVersion.Minor < 2)
            {
                _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                _funcAvailableTable[(int)ConditionedFunctionalities.FromSensorInfoReading] = false;
            }
			if (fwVersion.Major < 2)
			{
				_funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetCalibration] = false;
				_funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
			}
		}

        /// <summary>
        /// An out-of-range value cast to the enum makes the array access throw
        /// IndexOutOfRangeException.
        /// </summary>
        internal bool IsAvailable(ConditionedFunctionalities functionality)
        {
            return _funcAvailableTable[(int)functionality];
        }
    }
}
