using System;
using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Helpers;

namespace Solbevel.DaqSys
{
    //This class records the actions allowed in each state at the moment
    internal static class DeviceActionAllowed
    {
        /// <summary>
        /// Rows are indexed by the converted DeviceState value and columns by the converted
        /// DeviceAction value. Any cell not set to true in the static constructor keeps the bool
        /// default of false, so an action is rejected unless it is listed in that state's row.
        /// </summary>
        private static readonly bool[,] _actionsAllowedTable;

        /// <summary>
        /// Static constructor to initialize the table with the actions allowed 
        /// in each device state
        /// </summary>
        static DeviceActionAllowed()
        {
            //Initializing the 2D array with the correct number of rows and columns
            //the columns and rows of the _actionsAllowedTable represents device sates and actions
            //the cells between them represents if that action if allowed or not in that state
            //allowed (true): the action is valid and perform it might lead to a valid state change
            //not allowed (false): the action is not allowed for this state
            _actionsAllowedTable = new bool[Enum.GetValues(typeof(DeviceState)).Length,          //Get the number of enumerated elements in the DeviceState enum
                                            Enum.GetValues(typeof(DeviceAction)).Length];        //Get the number of enumerated elements in the DeviceAction enum

            
            //Initializing the cells with the correct valid actions and DeviceState
            #region DeviceState.UpdatingFirmware

            //DeviceState.UpdatingFirmware row initialization

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.UpdatingFirmware), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UpDateDeviceFirmware)] = true;

            // Only the five actions in this row are accepted in UpdatingFirmware. Capture, sensor and
            // memory actions all stay false here.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.UpdatingFirmware), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceFirmwareVersion)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.UpdatingFirmware), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceHardwareVersion)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.UpdatingFirmware), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.AccessDeviceEEPROM)] = true;

            // Reading the RF channel is listed in every state's row, so it is never rejected while
            // the state is one of these four.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.UpdatingFirmware), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceRFChannel)] = true;

            
            #endregion


            #region DeviceState.Idle


            //DeviceState.Idle row initialization -----------------------------------------------------

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                          DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartCapturing)] = true;

            // From here on, each entry adds one accepted action to the Idle row.
            // This is the widest row, and it is the only row that allows StartCapturing,
            // UpDateDeviceFirmware, the memory recording, clearing and formatting actions, and RF
            // channel changes.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ConfigureCapture)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopCapturing)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetCaptureConfiguration)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                 DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ChangeSensorLedStatus)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                     DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CheckSensorElectrodeImpedance)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EnableDisableSensor)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                 DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EnableDisableAccelerometerOffsetDetection)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                     DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ConfigureSensor)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetSensorConfiguration)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceFirmwareVersion)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                     DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceHardwareVersion)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.AccessDeviceEEPROM)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                 DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ConfigureDeviceAudio)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceAudioConfiguration)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceInstalledSensors)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceType)] = true;

            // This row allows starting a firmware update, which the UpdatingFirmware row also accepts.
            // No other row lists it.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UpDateDeviceFirmware)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartSensorMemoryRecording)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopSensorMemoryRecording)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ClearSensorMemory)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.FormatSensorMemory)] = true;

            // Starting and stopping memory reads are allowed here and in ReadingSensorMemory. They are
            // not allowed in Capturing.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                     DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartReadingSensorMemory)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                     DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopReadingSensorMemory)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EnableSensorMemory)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DisableSensorMemory)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CalibrateImuOffset)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteSyncData)] = true;

            // Changing the device or sensor RF channel appears only in this row. Every other state
            // can read the channel but not change it.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                          DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ChangeDeviceRFChannel)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ChangeSensorRFChannel)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceRFChannel)] = true;

            // Both IMU calibration step actions appear only in this row.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetFirstImuCalibrationStep)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetNextImuCalibrationStep)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SaveMPStatus)] = true;

            // GetDeviceDependentFunctAvailability is listed for all states except UpdatingFirmware.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceDependentFunctAvailability)] = true;

            //DeviceState.Idle row initialization ends here -----------------------------------------------------

            #endregion


            #region DeviceState.Capturing

            //DeviceState.Capturing row initialization

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                    DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopCapturing)] = true;

            // Rows that are not listed here are untouched, so the Capturing row is
            // limited to these entries. StartCapturing is absent, so a second start is rejected
            // while a session runs.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetCaptureConfiguration)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetSensorConfiguration)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ChangeSensorLedStatus)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EnableDisableAccelerometerOffsetDetection)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceFirmwareVersion)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceHardwareVersion)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ConfigureDeviceAudio)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceAudioConfiguration)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceInstalledSensors)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceType)] = true;

            // ChangeInternalTriggerStatus is set only in the Capturing row, so it is
            // rejected in every other state.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ChangeInternalTriggerStatus)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                     DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CalibrateImuOffset)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteSyncData)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceRFChannel)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SaveMPStatus)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceDependentFunctAvailability)] = true;

            // ConfigureSensor is accepted here as well as in Idle.
            // ConfigureCapture is not, so the capture setup cannot be changed while this state
            // holds.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ConfigureSensor)] = true;

            //DeviceState.Capturing row initialization ends here -----------------------------------------------------
            
            #endregion


            #region DeviceState.ReadingSensorMemory


            //DeviceState.ReadingSensorMemory row initialization

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetCaptureConfiguration)] = true;

            // The ReadingSensorMemory row holds only queries, audio configuration and the start/stop
            // memory read pair. No capture, sensor configuration or memory write action is set
            // true for this state.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetSensorConfiguration)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceFirmwareVersion)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                                     DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceHardwareVersion)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ConfigureDeviceAudio)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceAudioConfiguration)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceInstalledSensors)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceType)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                                      DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartReadingSensorMemory)] = true;

            // StopReadingSensorMemory must stay listed in this row, or a read started in this
            // state could not be stopped through this check.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                                          DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopReadingSensorMemory)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceRFChannel)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                                        DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceDependentFunctAvailability)] = true;

            //DeviceState.ReadingSensorMemory row initialization ends here -----------------------------------------------------

            
            #endregion


        }//static constructor ends here

        /// <summary>
        /// Returns whether the action is listed for the given state. Nothing is checked here beyond
        /// the table lookup itself.
        /// </summary>
        internal static bool isActionAllowedInCurrentState(DeviceState state, DeviceAction action)
        {
            // The table is sized from the number of members in each enum. A converted value equal
            // to or above that count throws IndexOutOfRangeException instead of returning false.
            // Adding an enum member with a value past the member count therefore breaks lookups
            // for it, even though the table grows by one.
            return _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(state), DeviceActionHelper.ConvertEnumToUShort(action)];
        }

    }
}
