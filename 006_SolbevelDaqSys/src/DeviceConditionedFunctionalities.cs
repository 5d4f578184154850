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
            _funcAvailableTable[(int)ConditionedFunctionalities.EepromAccess] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.AudioConfiguration] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.SetRecPeriod] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.GetRecMaxTime] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.SetRTC] = false;
        }

        internal void Initialize(IVersion fwVersion)
        {
            _funcAvailableTable[(int)ConditionedFunctionalities.EepromAccess] = true;
            _funcAvailableTable[(int)ConditionedFunctionalities.AudioConfiguration] = true;
			_funcAvailableTable[(int)ConditionedFunctionalities.SetRecPeriod] = true;
            _funcAvailableTable[(int)ConditionedFunctionalities.GetRecMaxTime] = true;
            _funcAvailableTable[(int)ConditionedFunctionalities.SetRTC] = true;
            // Either version part above 200 turns off everything except SetRTC; the later checks
            // can only clear more flags, never set one.
            if (fwVersion.Major > 200 || fwVersion.Minor > 200)
            {
                _funcAvailableTable[(int)ConditionedFunctionalities.EepromAccess] = false;
                _funcAvailableTable[(int)ConditionedFunctionalities.AudioConfiguration] = false;
                _funcAvailableTable[(int)ConditionedFunctionalities.SetRecPeriod] = false;
                _funcAvailableTable[(int)ConditionedFunctionalities.GetRecMaxTime] = false;
            }
            if (fwVersion.Major < 1)
            {
				_funcAvailableTable[(int)ConditionedFunctionalities.EepromAccess] = false;
            }
            // Worked example: version 1.1 keeps EepromAccess because its minor is not below 1. It
            // loses AudioConfiguration and SetRTC because its minor is below 2, and loses the two
            // recording items because its major is below 2. Any 2.x up to 200 keeps all five.
            if (fwVersion.Major == 1 && fwVersion.Minor < 1)
            {
                _funcAvailableTable[(int)ConditionedFunctionalities.EepromAccess] = false;
            }

            if (fwVersion.Major < 1)
            {
                _funcAvailableTable[(int)ConditionedFunctionalities.AudioConfiguration] = false;
                _funcAvailableTable[(int)ConditionedFunctionalities.SetRTC] = false;
            }
            if (fwVersion.Major == 1 && fwVersion.Minor < 2)
            {
                _funcAvailableTable[(int)ConditionedFunctionalities.AudioConfiguration] = false;
                _funcAvailableTable[(int)ConditionedFunctionalities.SetRTC] = false;
            }
			if (fwVersion.Major < 2)
			{
				_funcAvailableTable[(int)ConditionedFunctionalities.SetRecPeriod] = false;
				_funcAvailableTable[(int)ConditionedFunctionalities.GetRecMaxTime] = false;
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
