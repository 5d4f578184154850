/*
 * Exposes three board-level operations of a Device: writing the board EEPROM record, reading it
 * back and updating the FPGA configuration. Each method first asks the device whether the action
 * is allowed in its current state, then makes a single device call and turns any result other than
 * DeviceError.Success into a DaqDeviceException carrying the matching exception type and the error
 * code. A refused action raises the same exception type with
 * ActionNotAllowedInTheCurrentDeviceState. Disposal only sets a flag.
 */
using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Exceptions;
using System;
using IxviRo.Shared.Definitions;

namespace Solbevel.DaqSys
{

    /// <summary>
    ///  Utility functions of Device
    /// </summary>

    internal class Utils : IUtils, IDisposable
    {
        #region Members

        /// <summary>
        /// Every operation goes through this device; Dispose leaves it untouched.
        /// </summary>
        private readonly Device _device;
        // Flag: Has Dispose already been called?
        private Boolean _disposed;

        #endregion

        #region Constructors
        
        internal Utils(Device device)
        {
            _disposed = false;
            _device = device;
        }

        #endregion

        #region Methods



        public void UpdateDeviceBoardEEPROMInfo(IDeviceBoardEEpromInfo eepromInfo)
        {
            // The permission check comes before any device access, so a refused action never
            // reaches the board. The refusal is reported with the same exception type as a failed
            // write, distinguished by DeviceError.ActionNotAllowedInTheCurrentDeviceState.
            if (_device.IsActionAllowed(DeviceAction.AccessDeviceEEPROM))
            {
                // The write reports its outcome only through the returned DeviceError, so success
                // means returning without a value.
                var ret = _device.WriteDeviceBoardEEPROMInfo(eepromInfo);
                if (ret != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToUpdateDeviceBoardEEPROMInfo, ret);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToUpdateDeviceBoardEEPROMInfo,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Uses the same permission action as the write, so reading and writing the EEPROM are
        /// allowed or refused together.
        /// </summary>
        public IDeviceBoardEEpromInfo GetDeviceBoardEEPROMInfo()
        {
            if (_device.IsActionAllowed(DeviceAction.AccessDeviceEEPROM))
            {
                // A fresh object is passed to the device to fill; on a failed read it is dropped
                // and never reaches the caller.
                var devBrdEpromInfo = new DeviceBoardEEpromInfo();
                var ret = _device.ReadDeviceBoardEEPROMInfo(devBrdEpromInfo);
                if (ret != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceBoardEEPROMInfo, ret);
                }
                return devBrdEpromInfo;
            }
            
            // Reached only when the permission check fails, because the allowed branch always
            // either returns or throws.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceBoardEEPROMInfo, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Update FPGA firmware 
        /// </summary>
        public void UpdateFPGAFirmware()
        {
            // Checks the firmware-update action, not the EEPROM one, so the device state may allow
            // one of these operations and refuse the other.
            if (_device.IsActionAllowed(DeviceAction.UpDateDeviceFirmware))
            {
                var ret = _device.UpdateFPGAFirmware();
                if (ret != DeviceError.Success)
                {
                    // ExceptionHelper renders this type as a message about FPGA configuration,
                    // matching this method.
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToUpdateFirmware, ret);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToUpdateFirmware, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        ///  Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing.
            if (!_disposed)
            {
                _disposed = true;
            }
        }
        #endregion


    }
}
