/*
 * Finds one specific USB unit among the connected devices by vendor and product ID, three bulk
 * endpoints and a mode code in a query answer, then brings it up through a fixed sequence of
 * commands over a command out/in endpoint pair. Every device command goes through SendCommand or
 * SendFirmwareCode. Each builds a request frame, reads the answer and checks its echoed header
 * while holding one endpoint lock, and the probing and dispose code take the same lock. State,
 * mode and error are kept in separately locked fields. State changes can raise StateChanged on a
 * background thread, and the public getters consult an allowed-action table for the current state.
 * Removal and attachment notifications probe the bus again, rebuild the DataTransfer pipe that
 * feeds Capture, and then either reinitialize the unit or return everything to defaults.
 */
namespace Solbevel.DaqSys
{
    #region Import directives
    using System;
    using System.Collections;
    using System.IO;
    using System.Threading;
    using Solbevel.DaqSys.Exceptions;
    using Solbevel.DaqSysInterface;
    using CyUSB;
    #endregion

    /// <summary>
    /// Device implementation
    /// </summary>
    internal class Device : IDevice, IDisposable
    {
        #region Private fields
        /// <summary>
        /// Object for implementing mutual exclusion on the end points
        /// <para/>Note: private object objects are used as locking parameters to enforce thread safety.
        /// </summary>
        readonly private object _endPointAccessCodeLocher = new object();

        /// <summary>
        /// Object for implementing mutual exclusion on the 'state' property
        /// <para/>Note: private object objects are used as locking parameters to enforce thread safety.
        /// </summary>
        readonly private object _stateLocker = new object();

        /// <summary>
        /// Object for implementing mutual exclusion on the 'mode' property
        /// <para/>Note: private object objects are used as locking parameters to enforce thread safety.
        /// </summary>
        readonly private object _modeLocker = new object();

        /// <summary>
        /// Object for implementing mutual exclusion on the 'error' property
        /// <para/>Note: private object objects are used as locking parameters to enforce thread safety.
        /// </summary>
        readonly private object _errorLocker = new object();

        /// <summary>
        /// Object for implementing mutual exclusion on the DataEndPointExposed property
        /// <para/>Note: private object objects are used as locking parameters to enforce thread safety.
        /// </summary>
        readonly private object _dataEndPointLocker = new object();

        /// <summary>
        /// Object for implementing mutual exclusion on the CmdInEndPoint property
        /// <para/>Note: private object objects are used as locking parameters to enforce thread safety.
        /// </summary>
        readonly private object _cmdInEndPointLocker = new object();

        /// <summary>
        /// Object for implementing mutual exclusion on the CmdOutEndPoint property
        /// <para/>Note: private object objects are used as locking parameters to enforce thread safety.
        /// </summary>
        readonly private object _cmdOutEndPointLocker = new object();
        
        /// <summary>
        /// Object that implements the end point for data transfer
        /// </summary>
        private CyUSBEndPoint _dataEndPoint;

        /// <summary>
        /// Object that implements the command input end point
        /// </summary>
        private CyUSBEndPoint _cmdInEndPoint;

        /// <summary>
        /// Object that implements the command output end point
        /// </summary>
        private CyUSBEndPoint _cmdOutEndPoint;

        /// <summary>
        /// Device state
        /// </summary>
        private DeviceState _state;

        /// <summary>
        /// Device mode
        /// </summary>
        private DaqSysInterface.DeviceMode _mode;

        /// <summary>
        /// Device error
        /// </summary>
        private DeviceError _error;

        /// <summary>
        /// Requested device type
        /// </summary>
        private int _deviceReq;

        /// <summary>
        /// Number of sensors installed on the device
        /// </summary>
        private int _installedSensors;

        /// <summary>
        /// Number of foot switches installed on the device
        /// </summary>
        private int _installedFootSwSensors;

        /// <summary>
        /// Device type
        /// </summary>
        private DaqSysInterface.DeviceType _type;
        
        /// <summary>
        /// Variable that indicates that the device is disposing.
        /// <para/>Note: it is used to prevent zombie threads (for example DataTransfer.DataTransferWorker);
        /// when a thread is zombie, it doesn't terminate its job even if the device is not valid any more.
        /// </summary>
        private bool _isDisposing;

        /// <summary>
        /// Object for implementing mutual exclusion on the IsDisposingLocker property
        /// <para/>Note: private object objects are used as locking parameters to enforce thread safety.
        /// </summary>
        readonly private object _isDisposingLocker = new object();
        #endregion

        #region Private objects
        /// <summary>
        /// Object that contains all the infos related to this device
        /// </summary>
        internal readonly IDeviceInfo _deviceInfo;

        /// <summary>
        /// Object that contains all the information on the device conditioned functionalities
        /// </summary>
        internal DeviceConditionedFunctionalities _deviceConditionedFunctionalities;
        #endregion

        #region Public objects
        /// <summary>
        /// Object that allows to manage the capture
        /// </summary>
        internal Capture _capture;

        /// <summary>
        /// Object that allows to manage the start and stop of the device
        /// </summary>
        internal Sensor _sensor;

        /// <summary>
        /// Object that allows to manage the utility functions for the device
        /// </summary>
        internal Utils _utils;
        #endregion

        #region Private variables
        /// <summary>
        /// Object to implement the dispose
        /// </summary>
        private bool _disposed;
        #endregion

        #region Private object to implement thread safe code
        /// <summary>
        /// Locking object for implementing mutual exclusion
        /// </summary>
        private readonly object SetDeviceStateLocher = new object();

        /// <summary>
        /// Locking object for implementing mutual exclusion
        /// </summary>
        private readonly object TriggerDeviceStateChangedEventLocher = new object();
        #endregion

        #region Events
        /// <summary>
        /// Device state change event
        /// </summary>
        public event EventHandler<DeviceStateChangedEventArgs> StateChanged;
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Device constructor
        /// </summary>
        /// <param name="usbDevice">USB devices connected.
        /// <para/>This list is used to auto-detect the Solbevel device.</param>
        /// <param name="deviceReq">Requested device type</param>
        /// <param name="deviceEnabled">Determine if this device wants to be used (true) or not (false)</param>
        internal Device(USBDeviceList usbDevice, int deviceReq, ref bool deviceEnabled)
        {
            //
            // Auto-detect a Solbevel usb device
            //
            _disposed = false;
            // IsDisposing is cleared first because TriggerDeviceStateChangedEvent and
            // SendFirmwareCode check it, and while it is true they drop events and skip transfers.
            this.IsDisposing = false;
            _deviceReq = deviceReq;
            // The caller's flag is forced to false here and set to true only when a probe
            // succeeds, so every failed detection reports false.
            deviceEnabled = false;
            // The state starts as NotConnected and no event is raised. SendCommand refuses to run
            // in this state, so no command reaches the hardware until InitializeDevice sets
            // Initializing.
            this.SetDeviceState(DeviceState.NotConnected, false);
            this.SetDeviceError(DeviceError.Success);
            // _deviceInfo must exist before ClearDeviceInfo fills it with defaults. The counts and
            // type reset below are the values kept whenever detection fails.
            _deviceInfo = new DeviceInfo();
            _deviceConditionedFunctionalities = new DeviceConditionedFunctionalities();
            this.ClearDeviceInfo();
            this.ResetInstalledSensors();
            this.ResetDeviceType();
            bool deviceDetected = false;
            // Request 0 probes mode 0 and then mode 2. Request 1 probes mode 1 and then mode 2.
            // Request 2 probes only mode 1. Any other value probes nothing, so the device stays
            // NotConnected. Example: with request 1 and a unit answering mode 2, the first probe
            // fails, the second stores the endpoints and sets MasterSlave. Each probe
            // clears the endpoints first, so only a successful last probe leaves them set.
            switch (_deviceReq)
            {
                case 0:
                    deviceDetected = this.IsDeviceConnected(usbDevice, 0);
                    if (deviceDetected == false)
                    {
                        deviceDetected = this.IsDeviceConnected(usbDevice, 2);
                    }
                    break;
                case 1:
                    deviceDetected = this.IsDeviceConnected(usbDevice, 1);
                    if (deviceDetected == false)
                    {
                        deviceDetected = this.IsDeviceConnected(usbDevice, 2);
                    }
                    break;
                case 2:
                    deviceDetected = this.IsDeviceConnected(usbDevice, 1);
                    break;
                default:
                    break;
            }

            //
            // Create objects
            //
            _capture = new Capture(this, _deviceReq);
            // Capture, Sensor and Utils are built even when no unit was found. The public
            // properties, DeviceRemoved and Dispose can therefore use them without null checks.
            _sensor = new Sensor(this);
            _utils = new Utils(this);

            //
            // Initiliaze device
            //
            if (deviceDetected == true)
            {
                deviceEnabled = true;
                // DataTransfer stays null when no unit is found. DeviceRemoved, DeviceAttached and
                // Dispose test it for null before use.
                this.DataTransfer = new DataTransfer(this);
                // Capture receives incoming data through this subscription. Every later rebuild of
                // the pipe unsubscribes from the old one first, so the handler is attached to one
                // pipe at a time.
                this.DataTransfer.DataAvailable += _capture.DataTransferDataAvailable;
                // InitializeDevice needs Sensor and Capture already built, because it enables the
                // installed sensors and sends the capture configuration.
                this.InitializeDevice(false);   // Note: do not generate any event, the events will be generated after the initialization
            }

            return;
        }

        /// <summary>
        /// Initialize a device that has been already detected
        /// </summary>
        /// <param name="generateEvents">If true the StateChanged events will be generated, otherwise not</param>
        private void InitializeDevice(bool generateEvents)
        {
            // Each step runs only if the one before it returned Success. The first failure records
            // its error, sets the state to InitializingError, or to CommunicationError for the echo
            // test, and returns. Later steps are left undone and the device never reaches Idle. The
            // empty catch swallows any exception, which leaves state and error as they were last
            // set.
            try
            {
                // Initializing must be set before any command, because SendCommand returns
                // DeviceNotConnected while the state is NotConnected.
                this.SetDeviceState(DeviceState.Initializing, generateEvents);
                DeviceError deviceError;

                //
                // Read device information
                //

                // Communicate with the device
                if ((deviceError = this.DeviceCommunicationTest()) != DeviceError.Success)
                {
                    // A failed echo is the only step reported as CommunicationError. Every later
                    // failure uses InitializingError.
                    this.SetDeviceError(deviceError);
                    this.SetDeviceState(DeviceState.CommunicationError, generateEvents);
                    return;
                }

                // Check if the device has the FPGA the inside
                bool isConfigured;
                // Device info is read only after the FPGA flag reads 1. If the FPGA is not
                // configured, the device stops at InitializingError with
                // FpgaConfiguredFlagNotAsserted. UpdateFPGAFirmware is the code in this class that
                // loads the FPGA image.
                if ((deviceError = this.GetFPGAConfiguredFlag(out isConfigured)) != DeviceError.Success)
                {
                    this.SetDeviceError(deviceError);
                    this.SetDeviceState(DeviceState.InitializingError, generateEvents);
                    return;
                }
                if (isConfigured == false)
                {
                    this.SetDeviceError(DeviceError.FpgaConfiguredFlagNotAsserted);
                    this.SetDeviceState(DeviceState.InitializingError, generateEvents);
                    return;
                }

                // Read device information (it is now possible, FPGA configured)
                if ((deviceError = this.ReadDeviceInfo(_deviceInfo)) != DeviceError.Success)
                {
                    this.SetDeviceError(deviceError);
                    this.SetDeviceState(DeviceState.InitializingError, generateEvents);
                    return;
                }

                // Initialize the device conditioned functionalities now that we have information on firmware version
                _deviceConditionedFunctionalities.Initialize(new Version(_deviceInfo.FwVersionMajor, _deviceInfo.FwVersionMinor));

                // The sync-signal command is sent as one byte and no answer is read. A failure
                // here therefore means only that the out transfer failed.
                if ((deviceError = this.SetSyncSignal()) != DeviceError.Success)
                {
                    this.SetDeviceError(deviceError);
                    this.SetDeviceState(DeviceState.InitializingError, generateEvents);
                    return;
                }
                // SetInstalledSensors and SetDeviceType both switch on _deviceInfo.Type, so they
                // rely on ReadDeviceInfo having succeeded above. Type codes other than 0, 1 and 10
                // end the sequence here with WrongDeviceTypeFromDevice.
                if ((deviceError = this.SetInstalledSensors()) != DeviceError.Success)
                {
                    this.SetDeviceError(deviceError);
                    this.SetDeviceState(DeviceState.InitializingError, generateEvents);
                    return;
                }
                if ((deviceError = this.SetDeviceType()) != DeviceError.Success)
                {
                    this.SetDeviceError(deviceError);
                    this.SetDeviceState(DeviceState.InitializingError, generateEvents);
                    return;
                }

                // Note: at this point we have installed sensors, so we are able to enable sensors
                if ((deviceError = _sensor.EnableAllTheInstalledSensors(_installedSensors, _installedFootSwSensors)) != DeviceError.Success)
                {
                    this.SetDeviceError(deviceError);
                    this.SetDeviceState(DeviceState.InitializingError, generateEvents);
                    return;
                }

                // Configure the device with the last saved configuration parameters
                if ((deviceError = _capture.SendCurrentConfiguration()) != DeviceError.Success)
                {
                    this.SetDeviceError(deviceError);
                    this.SetDeviceState(DeviceState.InitializingError, generateEvents);
                    return;
                }

                // Reset the FIFO after loading the FPGA
                if ((deviceError = this.ResetFIFO()) != DeviceError.Success)
                {
                    this.SetDeviceError(deviceError);
                    this.SetDeviceState(DeviceState.InitializingError, generateEvents);
                    return;
                }

                // Reset the Internal Trigger
                if ((deviceError = this.ResetInternalTrigger()) != DeviceError.Success)
                {
                    this.SetDeviceError(deviceError);
                    this.SetDeviceState(DeviceState.InitializingError, generateEvents);
                    return;
                }

                //
                // The device is ready to operate
                //
                this.SetDeviceState(DeviceState.Idle, generateEvents);
            }
            catch
            {
            }

            return;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Set the IDevice "sync.signal" flag with the device
        /// </summary>
        /// <returns></returns>
        private DeviceError SetSyncSignal()
        {
            DeviceError deviceError;
            byte[] commandBuffer = null;

            // A null buffer makes SendCommand send only the command byte and skip reading an
            // answer. Success therefore means the out transfer completed, not that the device
            // replied.
            if ((deviceError = SendCommand(0xDC, ref commandBuffer)) != DeviceError.Success)
            {
                return deviceError;
            }

            return DeviceError.Success;
        }

        /// <summary>
        /// Set installed sensors
        /// </summary>
        /// <returns>DeviceError.Success in case of success</returns>
        private DeviceError SetInstalledSensors()
        {
            // Both counts are zeroed before the switch, so an unknown type leaves them at zero
            // while WrongDeviceTypeFromDevice is returned.
            this.InstalledSensors = 0;
            this.InstalledFootSwSensors = 0;
            // Type 0 gives 8 sensors and 2 foot switches, type 1 gives 16 and 2, and type 10 gives
            // 4 and 0. These counts are what EnableAllTheInstalledSensors receives in
            // InitializeDevice.
            switch (_deviceInfo.Type)
            {
                case 0:
                    this.InstalledSensors = 8;
                    this.InstalledFootSwSensors = 2;
                    break;
                case 1:
                    this.InstalledSensors = 16;
                    this.InstalledFootSwSensors = 2;
                    break;
                case 10:
                    this.InstalledSensors = 4;
                    this.InstalledFootSwSensors = 0;
                    break;
                default:
                    return DeviceError.WrongDeviceTypeFromDevice;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Reset installed sensors
        /// </summary>
        private void ResetInstalledSensors()
        {
            this.InstalledSensors = 0;
            this.InstalledFootSwSensors = 0;
        }

        /// <summary>
        /// Set device type
        /// </summary>
        /// <returns>DeviceError.Success in case of success</returns>
        private DeviceError SetDeviceType()
        {
            // Uses the same type codes as SetInstalledSensors: 0 and 1 both map to Solbevel and 10
            // maps to SolbevelLight. Any other code leaves Undefined and returns WrongDeviceTypeFromDevice.
            this.Type = DaqSysInterface.DeviceType.Undefined;
            switch (_deviceInfo.Type)
            {
                case 0:
                    this.Type = DaqSysInterface.DeviceType.Solbevel;
                    break;
                case 1:
                    this.Type = DaqSysInterface.DeviceType.Solbevel;
                    break;
                case 10:
                    this.Type = DaqSysInterface.DeviceType.SolbevelLight;
                    break;
                default:
                    return DeviceError.WrongDeviceTypeFromDevice;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Reset device type
        /// </summary>
        private void ResetDeviceType()
        {
            this.Type = DaqSysInterface.DeviceType.Undefined;
        }
        #endregion

        #region Properties IDevice Members
        /// <summary>
        /// Get device firmware version
        /// </summary>
        public IVersion FirmwareVersion
        {
            get
            {
                // The version is built from the cached _deviceInfo bytes and is not read from the
                // hardware. Before ReadDeviceInfo runs, or after ClearDeviceInfo, it is 0.0. If
                // the current state does not allow the action, the getter throws instead of
                // returning a value.
                if (this.IsActionAllowed(DeviceAction.GetDeviceFirmwareVersion))
                {
                    Version version = new Version(_deviceInfo.FwVersionMajor, _deviceInfo.FwVersionMinor);
                    return version;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetFirmwareVersion, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Get device hardware version
        /// </summary>
        public IVersion HardwareVersion
        {
            get
            {
                // The hardware version comes from the board EEPROM bytes cached by ReadDeviceInfo.
                // It reads 0.0 until that call succeeds.
                if (this.IsActionAllowed(DeviceAction.GetDeviceHardwareVersion))
                {
                    Version version = new Version(_deviceInfo.HwVersionMajor, _deviceInfo.HwVersionMinor);
                    return version;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetHardwareVersion, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Get/Set device type
        /// </summary>
        public DaqSysInterface.DeviceType Type
        {
            get
            {
                // Reads of Type, InstalledSensors and InstalledFootSwSensors are gated by the
                // allowed-action table and throw DaqDeviceException with
                // ActionNotAllowedInTheCurrentDeviceState. The private setters are not gated, so
                // the reset and set methods work in any state.
                if (this.IsActionAllowed(DeviceAction.GetDeviceType))
                {
                    DaqSysInterface.DeviceType type = _type;
                    return type;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceType, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Get/Set number of sensors installed on the device
        /// </summary>
        public int InstalledSensors
        {
            get
            {
                if (this.IsActionAllowed(DeviceAction.GetDeviceInstalledSensors))
                {
                    int installedSensors = _installedSensors;
                    return installedSensors;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetInstalledSensors, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set
            {
                _installedSensors = value;
            }
        }

        /// <summary>
        /// Get/Set number of foot switches installed on the device
        /// </summary>
        public int InstalledFootSwSensors
        {
            get
            {
                // The foot-switch count is gated by the same action as the sensor count, so in any
                // state both are readable or neither is.
                if (this.IsActionAllowed(DeviceAction.GetDeviceInstalledSensors))
                {
                    int installedFootSwSensors = _installedFootSwSensors;
                    return installedFootSwSensors;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetInstalledSensors, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set
            {
                _installedFootSwSensors = value;
            }
        }

        /// <summary>
        /// Get/Set capture object
        /// </summary>
        public ICapture Capture
        {
            get
            {
                // Capture, Sensor and Utils are returned without a state check. They are non-null
                // from construction on, even for a unit that was never detected.
                return _capture;
            }
            private set
            {
                // The private setters cast to the concrete classes, so assigning any other
                // implementation of the interface would throw InvalidCastException.
                _capture = (Capture)value;
            }
        }

        /// <summary>
        /// Get/Set sensor object
        /// </summary>
        public ISensor Sensor
        {
            get
            {
                return _sensor;
            }
            private set
            {
                _sensor = (Sensor)value;
            }
        }

        /// <summary>
        /// Get/Set utils object
        /// </summary>
        public IUtils Utils
        {
            get
            {
                return _utils;
            }
            private set
            {
                _utils = (Utils)value;
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Implementation of IDisposable interface
        /// <para/>Note: do not make this method virtual (if so, the compiler complains).
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) releases the owned objects and endpoints. Finalization is then
            // suppressed, so the finalizer path never runs afterwards.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~Device()
        {
            // The finalizer path only sets IsDisposing and returns. It never touches the USB
            // endpoints, the pipe or the owned objects.
            this.Dispose(false);
        }
        #endregion

        #region Internal object
        /// <summary>
        /// Data end point used by the host to receive data
        /// <para/>Note: private fields are begun with an underscore:
        /// for instance _dataEndPoint is the private field and NOT the property
        /// when called inside this class and it is SYNCHRONIZED in order to be thread safe.
        /// </summary>
        internal CyUSBEndPoint DataEndpoint
        {
            get
            {
                CyUSBEndPoint dataEndPoint;
                // Each endpoint property locks only its own field. Code that uses the endpoints
                // together, namely probing, commands and dispose, also holds
                // _endPointAccessCodeLocher, so a command never sees the set half replaced.
                lock (_dataEndPointLocker)
                {
                    dataEndPoint = _dataEndPoint; 
                }
                return dataEndPoint;
            }
            set
            {
                lock (_dataEndPointLocker)
                {
                    _dataEndPoint = value;
                }
            }
        }

        /// <summary>
        /// Command input end point used to receive commands/answers
        /// <para/>Note: private fields are begun with an underscore:
        /// for instance _cmdInEndPoint is the private field and NOT the property
        /// when called inside this class and it is SYNCHRONIZED in order to be thread safe.
        /// </summary>
        internal CyUSBEndPoint CmdInEndPoint
        {
            get
            {
                CyUSBEndPoint cmdInEndPoint;
                lock (_cmdInEndPointLocker)
                {
                    cmdInEndPoint = _cmdInEndPoint;
                }
                return cmdInEndPoint;
            }
            set
            {
                lock (_cmdInEndPointLocker)
                {
                    _cmdInEndPoint = value;
                }
            }
        }

        /// <summary>
        /// Command output end point used to transmit commands
        /// <para/>Note: private fields are begun with an underscore:
        /// for instance _cmdOutEndPoint is the private field and NOT the property
        /// when called inside this class and it is SYNCHRONIZED in order to be thread safe.
        /// </summary>
        internal CyUSBEndPoint CmdOutEndPoint
        {
            get
            {
                CyUSBEndPoint cmdOutEndPoint;
                lock (_cmdOutEndPointLocker)
                {
                    cmdOutEndPoint = _cmdOutEndPoint;
                }
                return cmdOutEndPoint;
            }
            set
            {
                lock (_cmdOutEndPointLocker)
                {
                    _cmdOutEndPoint = value;
                }
            }
        }
        #endregion

        #region Internal properties
        //
        // Tha property must be uninitialized
        // in the constructor in order to skip
        // all the initializations of a device.
        //
        internal DataTransfer DataTransfer { get; private set; }
        #endregion

        #region Internal methods
        /// <summary>
        /// Perform the operations required when the device is removed
        /// </summary>
        /// <param name="usbDevice">USB devices</param>
        /// <param name="deviceReq">Requested device type</param>
        /// <param name="deviceEnabled">Determine if this device wants to be used (true) or not (false)</param>
        public void DeviceRemoved(USBDeviceList usbDevice, int deviceReq, ref bool deviceEnabled)
        {
            //
            // Detect if the device is still connected after the USB device removal
            //
            _deviceReq = deviceReq;
            bool deviceDetected = false;
            // Uses the same request-to-mode probing as the constructor. A successful probe also
            // replaces the stored endpoints with those of the matching unit.
            switch (_deviceReq)
            {
                case 0:
                    deviceDetected = this.IsDeviceConnected(usbDevice, 0);
                    if (deviceDetected == false)
                    {
                        deviceDetected = this.IsDeviceConnected(usbDevice, 2);
                    }
                    break;
                case 1:
                    deviceDetected = this.IsDeviceConnected(usbDevice, 1);
                    if (deviceDetected == false)
                    {
                        deviceDetected = this.IsDeviceConnected(usbDevice, 2);
                    }
                    break;
                case 2:
                    deviceDetected = this.IsDeviceConnected(usbDevice, 1);
                    break;
                default:
                    break;
            }
            // deviceEnabled reports the probe result for both of the outcomes below.
            deviceEnabled = deviceDetected;
            if (deviceDetected == false)
            {
                //
                // Reset the device internal states
                //
                this.SetDeviceState(DeviceState.NotConnected, false); // Do not generate the StateChanged here
                // The state is now NotConnected, so SendCommand and SendFirmwareCode return
                // NotConnected at once and nothing below reaches the hardware through them. The
                // old pipe is unsubscribed before it is disposed, so it can no longer deliver data
                // to Capture, and the null reference marks that no pipe exists.
                if (this.DataTransfer != null)
                {
                    this.DataTransfer.DataAvailable -= _capture.DataTransferDataAvailable;
                    this.DataTransfer.Dispose();
                    this.DataTransfer = null;
                }
                // Every cached value returns to its default: device info with Mode and Type 0xFF,
                // zero counts, type Undefined, the default capture configuration, disabled sensors,
                // no error and no conditioned functionalities. No StateChanged event is raised on
                // this path.
                this.ClearDeviceInfo();
                this.ResetInstalledSensors();
                this.ResetDeviceType();
                _capture.SetDefaultConfiguration();
                _sensor.DisableAllSensors();
                this.ClearDeviceError();
                _deviceConditionedFunctionalities.DisableAllFunctionalities();

                return;
            }

            //
            // The device is still connected. This means that the user reconnects the physical device to USB that was unchanged.
            // Since the USB device has been removed, we need to reinitialize the device
            //
            if (this.DataTransfer != null)
            {
                // The old pipe belongs to the removed USB handle. It is replaced with one built on
                // the endpoints just probed, before the unit is reinitialized.
                this.DataTransfer.DataAvailable -= _capture.DataTransferDataAvailable;
                this.DataTransfer.Dispose();
                this.DataTransfer = null;
            }
            this.DataTransfer = new DataTransfer(this);
            this.DataTransfer.DataAvailable += _capture.DataTransferDataAvailable;
            // A stale error from before the removal is cleared, so a successful reinitialization
            // ends with Success. InitializeDevice records a new error if any step fails.
            this.ClearDeviceError();
            this.InitializeDevice(false);   // Note: do not generate any event, the events will be generated after the initialization
        }

        /// <summary>
        /// Perform the operations required when the device is attached
        /// </summary>
        /// <param name="usbDevice">USB devices</param>
        /// <param name="deviceReq">Requested device type</param>
        /// <param name="deviceEnabled">Determine if this device wants to be used (true) or not (false)</param>
        public void DeviceAttached(USBDeviceList usbDevice, int deviceReq, ref bool deviceEnabled)
        {
            //
            // Detect if the device is still connected after the USB device attaching
            //
            _deviceReq = deviceReq;
            bool deviceDetected = false;
            // Uses the same request-to-mode probing as the constructor and DeviceRemoved.
            switch (_deviceReq)
            {
                case 0:
                    deviceDetected = this.IsDeviceConnected(usbDevice, 0);
                    if (deviceDetected == false)
                    {
                        deviceDetected = this.IsDeviceConnected(usbDevice, 2);
                    }
                    break;
                case 1:
                    deviceDetected = this.IsDeviceConnected(usbDevice, 1);
                    if (deviceDetected == false)
                    {
                        deviceDetected = this.IsDeviceConnected(usbDevice, 2);
                    }
                    break;
                case 2:
                    deviceDetected = this.IsDeviceConnected(usbDevice, 1);
                    break;
                default:
                    break;
            }
            // Unlike DeviceRemoved, this method rebuilds the pipe whether or not the unit was
            // found. The state changes only inside InitializeDevice.
            deviceEnabled = deviceDetected;
            
            //
            // Because the device is attached again (USB old connection is now unplugged)
            // it is necessary to create a new data pipe
            //
            if (this.DataTransfer != null)
            {
                this.DataTransfer.DataAvailable -= _capture.DataTransferDataAvailable;
                this.DataTransfer.Dispose();
                this.DataTransfer = null;
            }
            this.DataTransfer = new DataTransfer(this);
            this.DataTransfer.DataAvailable += _capture.DataTransferDataAvailable;
            this.ClearDeviceError();

            //
            // Initialize the device if it has been detected
            //
            if (deviceDetected == true)
            {
                this.InitializeDevice(false);   // Note: do not generate any event, the events will be generated after the initialization
            }
            else
            {
                // When no unit matches, only the conditioned functionalities are disabled. Device
                // info, counts, type and state keep their previous values.
                _deviceConditionedFunctionalities.DisableAllFunctionalities();
            }
        }

        /// <summary>
        /// Detect if the device has connected to USB
        /// </summary>
        /// <param name="usbDevice">USB devices</param>
        /// <param name="deviceMode">Device mode</param>
        /// <returns>true if this device has been found</returns>
        private bool IsDeviceConnected(USBDeviceList usbDevice, int deviceMode)
        {
            // Holding _endPointAccessCodeLocher stops SendCommand and SendFirmwareCode from using
            // the endpoints while they are cleared and replaced.
            lock (_endPointAccessCodeLocher)
            {
                // Endpoints and Mode are cleared first, so every false return leaves no endpoints
                // and Mode Undefined. Later commands then return DeviceNotConnected.
                CmdOutEndPoint = null;
                CmdInEndPoint = null;
                DataEndpoint = null;
                this.Mode = DaqSysInterface.DeviceMode.Undefined;

                //
                // Check if we haven't any device
                //
                if (usbDevice.Count == 0)
                {
                    return false;
                }

                //
                // Usb devices
                //
                foreach (CyUSBDevice myusbDevice in usbDevice)
                {
                    //
                    // Vid/Pid query
                    //
                    if (myusbDevice.VendorID == 0x04B4 && myusbDevice.ProductID == 0x1002)
                    {
                        //
                        // Find the command input/output bulk endpoint and the data bulk endpoint
                        //
                        CyBulkEndPoint dataInEndPoint = null;
                        CyBulkEndPoint cmdInEndPoint = null;
                        CyBulkEndPoint cmdOutEndPoint = null;
                        CyUSBEndPoint endPoint;

                        // Address 0x01 is OUT endpoint 1, and 0x81 and 0x82 are IN endpoints 1 and
                        // 2, because bit 7 of a USB endpoint address marks the IN direction. An
                        // endpoint that is missing or not bulk stays null, and the unit is
                        // skipped.
                        endPoint = myusbDevice.EndPointOf(0x01);
                        if (endPoint != null && endPoint.Attributes == 2) // not isochronous and bulk
                            cmdOutEndPoint = endPoint as CyBulkEndPoint;

                        endPoint = myusbDevice.EndPointOf(0x81);
                        if (endPoint != null && endPoint.Attributes == 2) // not isochronous and bulk
                            cmdInEndPoint = endPoint as CyBulkEndPoint;

                        endPoint = myusbDevice.EndPointOf(0x82);
                        if (endPoint != null && endPoint.Attributes == 2) // not isochronous and bulk
                            dataInEndPoint = endPoint as CyBulkEndPoint;
                        
                        // All three endpoints must be present. Otherwise the loop moves on to the
                        // next device with the same IDs.
                        if (cmdOutEndPoint != null && cmdInEndPoint != null && dataInEndPoint != null)
                        {
                            // The unit is put on alternate setting 0. Each endpoint has its
                            // pending transfers aborted, is reset, and gets a 2000 ms timeout,
                            // which is the value SendFirmwareCode restores after its longer send.
                            myusbDevice.AltIntfc = 0;
                            cmdOutEndPoint.Abort();
                            cmdOutEndPoint.Reset();
                            cmdOutEndPoint.TimeOut = 2000;
                            cmdInEndPoint.Abort();
                            cmdInEndPoint.Reset();
                            cmdInEndPoint.TimeOut = 2000;
                            dataInEndPoint.Abort();
                            dataInEndPoint.Reset();
                            dataInEndPoint.TimeOut = 2000;

                            //
                            // Query device parameters and determine if this device mode is correct
                            //
                            byte[] appCmdBuffer = new byte[40];
                            // The query is a full 40-byte frame: command 0xD0, a zero byte and 38
                            // zero payload bytes. This is the same command and frame layout that
                            // ReadDeviceBoardEEPROMInfo sends through SendCommand.
                            int cmdBufferLen = 40;

                            appCmdBuffer[0] = 0xD0;
                            appCmdBuffer[1] = 0x00;
                            
                            // Send the command for quering the device parameters
                            if (cmdOutEndPoint.XferData(ref appCmdBuffer, ref cmdBufferLen) == false)
                            {
                                // A failed send or receive resets that endpoint and moves on to
                                // the next device in the list instead of returning.
                                cmdOutEndPoint.Abort();
                                cmdOutEndPoint.Reset();
                            }
                            else
                            {
                                // Read the answer
                                if (cmdInEndPoint.XferData(ref appCmdBuffer, ref cmdBufferLen) == false)
                                {
                                    cmdInEndPoint.Abort();
                                    cmdInEndPoint.Reset();
                                }
                                else
                                {
                                    // Check the answer
                                    if (appCmdBuffer[0] == 0xD0 && appCmdBuffer[1] == 0x00 && appCmdBuffer[6] == deviceMode)
                                    {
                                        // The answer must echo 0xD0 and a zero byte, and byte 6
                                        // must equal the probed mode. Byte 6 is payload byte 4,
                                        // which ReadDeviceBoardEEPROMInfo stores as the EEPROM
                                        // Mode. Mode 0 maps to Master, 1 to Slave and 2 to
                                        // MasterSlave. Example: probing mode 2 against a unit
                                        // whose byte 6 is 2 stores its endpoints and sets
                                        // MasterSlave.
                                        this.CmdOutEndPoint = cmdOutEndPoint;
                                        this.CmdInEndPoint = cmdInEndPoint;
                                        this.DataEndpoint = dataInEndPoint;
                                        switch (deviceMode)
                                        {
                                            case 0:
                                                this.Mode = DaqSysInterface.DeviceMode.Master;
                                                break;                                            
                                            case 2:
                                                this.Mode = DaqSysInterface.DeviceMode.MasterSlave;
                                                break;
                                            case 1:
                                                this.Mode = DaqSysInterface.DeviceMode.Slave;
                                                break;
                                        }
                                        // The first matching unit wins, and later devices in the
                                        // list are not examined.
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Reached when no device matched. Endpoints and Mode stay as they were cleared
                // above.
                return false;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Set the 'isDisposing' flag (thread safe property)
        /// </summary>
        internal bool IsDisposing
        {
            // Read by TriggerDeviceStateChangedEvent, which drops events once disposal has begun,
            // and by SendFirmwareCode, which then skips its transfers.
            get
            {
                bool isDisposing;
                lock (_isDisposingLocker)
                {
                    isDisposing = _isDisposing;
                }
                return isDisposing;
            }
            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }

        #region Dispose methods
        /// <summary>
        /// Dispose method implementation
        /// </summary>
        /// <param name="disposing">Determine if we need to release or not the resources</param>
        protected virtual void Dispose(bool disposing)
        {
            //
            // See if Dispose has already been called
            //
            if (_disposed == false)
            {
                //
                // The device has to be closed even with the NotConnected status because
                // the device is released also when then device is removed from the USB
                //
                this.IsDisposing = true;

                //
                // The Solbevel destructor does not call the Dispose() directly,
                // then we do not need to release/dispose the managed resources because
                // their destructors will be called by the CLR.
                //
                if (!disposing)
                {
                    // 
                    // NOTE: the finalizer is disabled to prevent zombie threads
                    // (for example DataTransfer.DataTransferWorker); when a thread is zombie,
                    // it doesn't terminate its job even if the device is not valid any more.
                    //
                    return;
                }

                //
                // Dispose all the objects that might fire events.
                //
                if (this.DataTransfer != null)
                {
                    // Capture is unsubscribed before anything is disposed, so no data delivery
                    // reaches a Capture that is being torn down.
                    this.DataTransfer.DataAvailable -= _capture.DataTransferDataAvailable;
                }

                //
                // Dispose all the devices objects
                //
                _capture.Dispose();
                // Capture, Sensor and Utils are disposed even when no unit was ever detected. Only
                // the pipe can be null, and it is checked.
                _sensor.Dispose();
                _utils.Dispose();
                if (this.DataTransfer != null)
                {
                    this.DataTransfer.Dispose();
                }

                //
                // Cancel all transfers and clear all the endpoints if the device is connected.
                //
                if (this.State != DeviceState.NotConnected)
                {
                    // The command endpoints are aborted and reset only when the state is not
                    // NotConnected. After DeviceRemoved found no unit, this step is skipped.
                    lock (_endPointAccessCodeLocher)
                    {
                        if (CmdInEndPoint != null)
                        {
                            CmdInEndPoint.Abort();
                            CmdInEndPoint.Reset();
                        }
                        if (CmdOutEndPoint != null)
                        {
                            CmdOutEndPoint.Abort();
                            CmdOutEndPoint.Reset();
                        }
                    }
                }                

                // _disposed is set only on the explicit path, so a second Dispose call does
                // nothing.
                _disposed = true;
            }
        }
        #endregion
        #endregion

        #region Commands
        /// <summary>
        /// This command allows to determine if the device is configured/ready to operate
        /// </summary>
        /// <param name="isConfigured">True if the device is configured/ready to operate, false otherwise</param>
        /// <returns>DeviceError.Success in case of success</returns>
        internal DeviceError GetFPGAConfiguredFlag(out bool isConfigured)
        {
            // A 38-byte buffer makes SendCommand exchange a full frame and copy the answer payload
            // back into the same array.
            byte[] cmdBuffer = new byte[38];
            isConfigured = false;
            DeviceError deviceError;

            // Get the FPGA configuration flag
            if ((deviceError = SendCommand(0xDF, ref cmdBuffer)) != DeviceError.Success)
            {
                return deviceError;
            }
            // Only a payload byte 0 equal to 1 counts as configured. Any other value still returns
            // Success with isConfigured false, so callers must check both results.
            if (cmdBuffer[0] == 0x01)   // Is the FPGA configured?
            {
                isConfigured = true;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Send a command
        /// <para/>Note: if a transfer is already pending, the system is stalled until the current transfer is terminated
        /// </summary>
        /// <param name="cmd">Command</param>
        /// <param name="dataBuffer">In/Out, contains the parameter to send in input and the input parameter if output argument is requested</param>
        /// <returns>DeviceError.Success in case of success</returns>
        internal DeviceError SendCommand(byte cmd, ref byte[] dataBuffer)
        {
            // The state check runs before the lock. Inside the lock, null endpoints left by a
            // failed probe also give DeviceNotConnected.
            if (this.State == DeviceState.NotConnected)
            {
                return DeviceError.DeviceNotConnected;
            }
            // The lock serializes each request and its answer with probing, firmware transfer and
            // dispose, so two exchanges never interleave on the command endpoints.
            lock (_endPointAccessCodeLocher)
            {
                if (CmdOutEndPoint == null || CmdInEndPoint == null)
                {
                    return DeviceError.DeviceNotConnected;
                }
                byte[] appCmdBuffer = new byte[40];
                int cmdBufferLen;
                // With no buffer, only the command code is sent as a single byte and no answer is
                // read.
                if (dataBuffer == null)
                {
                    cmdBufferLen = 1;
                    appCmdBuffer[0] = cmd;
                    if (CmdOutEndPoint.XferData(ref appCmdBuffer, ref cmdBufferLen) == false)
                    {
                        // A failed transfer aborts the pending transfers on that endpoint and
                        // resets it before returning. SendingCommand marks a failed send and
                        // ReceivingCommandReply a failed receive.
                        CmdOutEndPoint.Abort();
                        CmdOutEndPoint.Reset();
                        return DeviceError.SendingCommand;
                    }
                    return DeviceError.Success;
                }
                
                // The frame layout is the same in both directions: byte 0 is the command, byte 1
                // is zero, and bytes 2 to 39 carry the 38-byte payload. dataBuffer must hold at
                // least 38 bytes, or the copy throws IndexOutOfRangeException.
                cmdBufferLen = 40;
                appCmdBuffer[0] = cmd;
                appCmdBuffer[1] = 0x00;
                for (int i = 0; i < 38; i++)
                {
                    appCmdBuffer[i + 2] = dataBuffer[i];
                }

                // Send the command
                if (CmdOutEndPoint.XferData(ref appCmdBuffer, ref cmdBufferLen) == false)
                {
                    CmdOutEndPoint.Abort();
                    CmdOutEndPoint.Reset();
                    return DeviceError.SendingCommand;
                }

                // Read the answer
                if (CmdInEndPoint.XferData(ref appCmdBuffer, ref cmdBufferLen) == false)
                {
                    CmdInEndPoint.Abort();
                    CmdInEndPoint.Reset();
                    return DeviceError.ReceivingCommandReply;
                }
                // The answer is accepted only if it echoes the command and a zero in byte 1. Its
                // payload then overwrites dataBuffer, so callers read results from the array they
                // sent. Example: the echo test sends payload 0 to 9 and expects 0 to 9 back.
                if (appCmdBuffer[0] != cmd || appCmdBuffer[1] != 0x00)
                {
                    return DeviceError.DeviceErrorExecutingCommand;
                }
                for (int i = 0; i < 38; i++)
                {
                    dataBuffer[i] = appCmdBuffer[i + 2];
                }
                return DeviceError.Success;
            }
        }

        /// <summary>
        /// Send the firmware code
        /// <para/>Note: if a transfer is already pending, the system is stalled until the current transfer is terminated
        /// </summary>
        /// <param name="cmd">Command</param>
        /// <param name="fw_offset">Firmware offset</param>
        /// <param name="fw_len">Firmware length</param>
        /// <param name="fw_image">Firmware image</param>
        /// <returns>DeviceError.Success in case of success</returns>
        internal DeviceError SendFirmwareCode(byte cmd, ushort fw_offset, ushort fw_len, ref byte[] fw_image)
        {
            if (this.State == DeviceState.NotConnected)
            {
                return DeviceError.DeviceNotConnected;
            }
            lock (_endPointAccessCodeLocher)
            {
                if (CmdOutEndPoint == null || CmdInEndPoint == null)
                {
                    return DeviceError.DeviceNotConnected;
                }
                // The buffer is sized from CyUSB.Util.MaxFwSize plus a 6-byte header.
                // ConfigureFPGA sets that size to 0xFFFF first, so any ushort fw_len fits in 65541
                // bytes.
                byte[] appCmdBuffer = new byte[CyUSB.Util.MaxFwSize + 6];
                // Only fw_len plus 6 bytes are sent. For example, fw_len 1000 sends 1006 bytes.
                int cmdBufferLen = fw_len + 6;
                appCmdBuffer[0] = cmd;
                appCmdBuffer[1] = 0x00;
                // Offset and length are sent low byte first. For example, offset 0x1234 becomes
                // byte 2 = 0x34 and byte 3 = 0x12.
                appCmdBuffer[2] = (byte)(fw_offset & 0x00FF);
                appCmdBuffer[3] = (byte)((fw_offset >> 8) & 0x00FF);
                appCmdBuffer[4] = (byte)(fw_len & 0x00FF);
                appCmdBuffer[5] = (byte)((fw_len >> 8) & 0x00FF);
                // fw_image must hold at least fw_len bytes.
                for (int i = 0; i < fw_len; i++)
                {
                    appCmdBuffer[i + 6] = fw_image[i];
                }

                // Check if it is not requested to stop the data transfer. In this case, the CmdOutEndPoint may fail beacuse it is busy with the data transfer
                if (this.IsDisposing == false)
                {
                    // Increase the wait timeout (this operation can be slow (2500 ms))
                    CmdOutEndPoint.TimeOut = 10000;

                    // Send the command
                    if (CmdOutEndPoint.XferData(ref appCmdBuffer, ref cmdBufferLen) == false)
                    {
                        CmdOutEndPoint.Abort();
                        CmdOutEndPoint.Reset();
                        return DeviceError.SendingFpgaConfigurationImage;
                    }
                    // Restore the original timeout
                    CmdOutEndPoint.TimeOut = 2000;

                    // Read the answer
                    if (CmdInEndPoint.XferData(ref appCmdBuffer, ref cmdBufferLen) == false)
                    {
                        CmdInEndPoint.Abort();
                        CmdInEndPoint.Reset();
                        return DeviceError.ReceivingUpdateFpgaConfigurationCommandReply;
                    }
                }
                
                // Check the answer
                if (appCmdBuffer[0] != cmd || appCmdBuffer[1] != 0x00)
                {
                    return DeviceError.DeviceErrorExecutingUpdateFpgaConfigurationCommand;
                }
                return DeviceError.Success;
            }
        }
        #endregion

        #region Device status/mode
        /// <summary>
        /// Device state
        /// <para/>Note: private fields are begun with an underscore:
        /// for instance _state is the private field and NOT the property
        /// when called inside this class and it is SYNCHRONIZED in order to be thread safe.
        /// </summary>
        public DeviceState State
        {
            get
            {
                DeviceState state;
                // State, Mode and Error each have their own lock. Reading one never waits on the
                // others, and no combination of them is read as one snapshot.
                lock (_stateLocker)
                {
                    state = _state;
                }
                return state;
            }
            internal set
            {
                lock (_stateLocker)
                {
                    _state = value;
                }
            }
        }

        /// <summary>
        /// Device mode
        /// <para/>Note: private fields are begun with an underscore:
        /// for instance _mode is the private field and NOT the property
        /// when called inside this class and it is SYNCHRONIZED in order to be thread safe.
        /// </summary>
        public DaqSysInterface.DeviceMode Mode
        {
            get
            {
                DaqSysInterface.DeviceMode mode;
                // Mode is written only by IsDeviceConnected from the probed code. It is kept apart
                // from _deviceInfo.Mode, which ReadDeviceInfo fills.
                lock (_modeLocker)
                {
                    mode = _mode;
                }
                return mode;
            }
            internal set
            {
                lock (_modeLocker)
                {
                    _mode = value;
                }
            }
        }

        /// <summary>
        /// Device error
        /// <para/>Note: private fields are begun with an underscore:
        /// for instance _error is the private field and NOT the property
        /// when called inside this class and it is SYNCHRONIZED in order to be thread safe.
        /// </summary>
        public DeviceError Error
        {
            get
            {
                DeviceError error;
                // Error keeps the last recorded failure until ClearDeviceError runs. Reaching
                // Idle does not clear it by itself.
                lock (_errorLocker)
                {
                    error = _error;
                }
                return error;
            }
            internal set
            {
                lock (_errorLocker)
                {
                    _error = value;
                }
            }
        }

        /// <summary>
        /// Set the device state
        /// </summary>
        /// <param name="deviceState">Device state</param>
        /// <param name="generateEvent">If true the StateChanged events will be generated, otherwise not</param>
        internal void SetDeviceState(DeviceState deviceState, bool generateEvent)
        {
            // The lock makes setting the state and starting its event thread a single step for
            // each caller.
            lock (SetDeviceStateLocher)
            {
                this.State = deviceState;
                if (generateEvent == true)
                {
                    Thread executionThread;
                    // Each event runs on a new background thread. The caller never blocks on
                    // StateChanged handlers, the thread does not keep the process alive, and
                    // handlers run on that thread rather than the caller's. Because every event
                    // gets its own thread, two quick changes may reach handlers in either order.
                    ParameterizedThreadStart threadStart = new ParameterizedThreadStart(TriggerDeviceStateChangedEvent);
                    executionThread = new Thread(threadStart);
                    executionThread.IsBackground = true;
                    executionThread.Priority = ThreadPriority.Normal;
                    // The value handed to the thread is read back through State right after it is
                    // set.
                    executionThread.Start(this.State);
                }
            }
        }

        /// <summary>
        /// Launch the StateChanged event
        /// </summary>
        /// <param name="state">Device state (DeviceState type)</param>
        private void TriggerDeviceStateChangedEvent(object state)
        {
            // The lock lets only one handler invocation run at a time. Events are dropped once
            // IsDisposing is true.
            lock (TriggerDeviceStateChangedEventLocher)
            {
                if (StateChanged != null && this.IsDisposing == false)
                {
                    StateChanged(this, new DeviceStateChangedEventArgs((DeviceState)state));
                }
            }
        }

        /// <summary>
        /// Set the device error
        /// </summary>
        /// <param name="deviceError">Device error</param>
        internal void SetDeviceError(DeviceError deviceError)
        {
            // Recording an error does not change the state. Callers pair it with SetDeviceState.
            this.Error = deviceError;
        }

        /// <summary>
        /// Clear the device error
        /// </summary>
        internal void ClearDeviceError()
        {
            this.Error = DeviceError.Success;
        }

        /// <summary>
        /// Detect if the device action is allowed depending on the current state
        /// </summary>
        /// <param name="action">Device action</param>
        /// <returns>true if action is allowed for the current state, false otherwise</returns>
        internal bool IsActionAllowed(DeviceAction action)
        {
            // The state is read once, so the decision uses a single snapshot even if another
            // thread changes the state.
            DeviceState currentState = this.State;
            return DeviceActionAllowed.isActionAllowedInCurrentState(currentState, action);
        }

        /// <summary>
        /// Determine if a device dependent functionality is available
        /// </summary>
        internal bool GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities conditionedFunctionality)
        {
            // Is action allowed?
            if (this.IsActionAllowed(DeviceAction.GetDeviceDependentFunctAvailability))
            {
                // Answers from the table built by Initialize with the firmware version during
                // InitializeDevice, or from its cleared form after DisableAllFunctionalities.
                return _deviceConditionedFunctionalities.IsAvailable(conditionedFunctionality);
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceDependentFunctAvailability, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }
        #endregion

        #region Firmware
        /// <summary>
        /// FPGA firmware update
        /// </summary>
        /// <returns>DeviceError.Success in case of success</returns>
        internal DeviceError UpdateFPGAFirmware()
        {
            // Unlike InitializeDevice, every state change here raises StateChanged: first
            // UpdatingFirmware, then Idle or InitializingError.
            this.ClearDeviceError();

            // Update the device state
            this.SetDeviceState(DeviceState.UpdatingFirmware, true);

            // Stop the data transfer
            this.DataTransfer.Stop();

            // Configure FPGA
            DeviceError deviceError;
            // The data transfer is stopped before the firmware is sent. DataTransfer must exist at
            // this point, which holds after a unit was detected in the constructor or
            // DeviceRemoved, or after DeviceAttached ran.
            if ((deviceError = this.ConfigureFPGA()) != DeviceError.Success)
            {
                this.SetDeviceError(deviceError);
                this.SetDeviceState(DeviceState.InitializingError, true);
                return deviceError;
            }

            // Configure the device with the last saved configuration parameters
            if ((deviceError = _capture.SendCurrentConfiguration()) != DeviceError.Success)
            {
                this.SetDeviceError(deviceError);
                this.SetDeviceState(DeviceState.InitializingError, true);
                return deviceError;
            }

            // The device is ready to operate
            this.SetDeviceState(DeviceState.Idle, true);
            // FIFO and internal trigger are not reset on this path, unlike InitializeDevice.
            return DeviceError.Success;
        }
        #endregion

        #region Private method
        /// <summary>
        /// Configure FPGA
        /// </summary>
        /// <returns>DeviceError.Success in case of success</returns>
        private DeviceError ConfigureFPGA()
        {
            // MaxFwSize is a static of the CyUSB library, so this sets the limit for every user of
            // it in the process. It also sizes the buffer below and the one in SendFirmwareCode.
            CyUSB.Util.MaxFwSize = 0xFFFF;
            // The hex image is read from a fixed path under the Windows system directory, or under
            // the application directory where there is none (Mono). A missing or unreadable file
            // makes the StreamReader throw, and nothing in this class catches that exception.
            string appPath = (Environment.SystemDirectory != "" ? Environment.SystemDirectory : AppDomain.CurrentDomain.BaseDirectory) + "\\Cyvemex\\Solbevel\\SolbevelFpga.hex";
            byte[] dataBuffer = new byte[(int)(CyUSB.Util.MaxFwSize)];
            ushort offset = 0;
            ushort entryLen = 0;
            ArrayList fileHexData = new ArrayList();
            //
            // Retrieve file data and parse it
            //
            using (StreamReader fpgaFile = new StreamReader(appPath))
            {
                // Every line goes into the list as text. ParseHexData then fills dataBuffer and
                // returns the image length and load offset through entryLen and offset.
                while (!fpgaFile.EndOfStream)
                {
                    fileHexData.Add(fpgaFile.ReadLine());
                }
            }
            // A parse failure returns ParsingFpgaConfigurationFile before any command is sent.
            if (CyUSB.Util.ParseHexData(fileHexData, dataBuffer, ref entryLen, ref offset) == false)
            {
                return DeviceError.ParsingFpgaConfigurationFile;
            }
            //
            // Send command
            //
            DeviceError deviceError;
            // The whole image goes out in one transfer. The FPGA flag is then read back, so a
            // transfer that succeeds without the FPGA coming up still fails with
            // FpgaConfiguredFlagNotAsserted.
            if ((deviceError = this.SendFirmwareCode(0xDE, offset, entryLen, ref dataBuffer)) != DeviceError.Success)
            {
                return deviceError;
            }

            // Check if the FPGA has been actually loaded
            bool isConfigured;
            if ((deviceError = this.GetFPGAConfiguredFlag(out isConfigured)) != DeviceError.Success)
            {
                return deviceError;
            }
            if (isConfigured == false)
            {
                return DeviceError.FpgaConfiguredFlagNotAsserted;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Communicate with the device
        /// </summary>
        /// <returns>DeviceError.Success in case of success</returns>
        private DeviceError DeviceCommunicationTest()
        {
            byte[] cmdParams = new byte[38];
            // Payload bytes 0 to 9 are set to 0 through 9 and the rest stay zero. SendCommand
            // overwrites the array with the answer payload, and the loop below requires the first
            // ten bytes to come back unchanged, returning ReadingBackCommunicationTestData
            // otherwise. Bytes 10 to 37 are not compared.
            for (int i = 0; i < 10; i++)
            {
                cmdParams[i] = (byte)i;
            }
            DeviceError deviceError;
            if ((deviceError = SendCommand(0xD9, ref cmdParams)) != DeviceError.Success) // Echo command
            {
                return deviceError;
            }
            for (int i = 0; i < 10; i++)
            {
                if (cmdParams[i] != i)
                {
                    return DeviceError.ReadingBackCommunicationTestData;
                }
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Reset the device FIFO
        /// </summary>
        /// <returns>DeviceError.Success in case of success</returns>
        private DeviceError ResetFIFO()
        {
            byte[] commandBuffer = null;
            // The FIFO reset and the internal trigger reset below are one-byte commands with no
            // answer read.
            DeviceError deviceError = this.SendCommand(0xD5, ref commandBuffer);
            return deviceError;
        }

        /// <summary>
        /// Reset the device Internal Trigger
        /// </summary>
        /// <returns>DeviceError.Success in case of success</returns>
        private DeviceError ResetInternalTrigger()
        {
            byte[] commandBuffer = null;
            DeviceError deviceError = this.SendCommand(0xD8, ref commandBuffer);
            return deviceError;
        }
        #endregion

        #region Read Device Info
        /// <summary>
        /// Read device information from the device and from the sensor board
        /// </summary>
        /// <param name="deviceInfo">Object that implements all the infos related to this device</param>
        /// <returns>DeviceError.Success in case of success</returns>
        internal DeviceError ReadDeviceInfo(IDeviceInfo deviceInfo)
        {
            // Clear the object
            deviceInfo.FwVersionMajor = 0;
            // Fields are reset first, so an early return leaves zero versions and Mode and Type
            // 0xFF. Fields filled before the failing step keep their new values.
            deviceInfo.FwVersionMinor = 0;
            deviceInfo.HwVersionMajor = 0;
            deviceInfo.HwVersionMinor = 0;
            deviceInfo.Mode = 0xFF;
            deviceInfo.Type = 0xFF;

            // Read the device information from the device EEPROM
            DeviceBoardEEpromInfo deviceBoardInfo = new DeviceBoardEEpromInfo();
            // The EEPROM read supplies hardware version, type and a mode code. The firmware
            // version and the stored mode come from either the EEPROM or the firmware, depending
            // on the branch below.
            DeviceError deviceError = this.ReadDeviceBoardEEPROMInfo(deviceBoardInfo);
            if (deviceError != DeviceError.Success)
            {
                return deviceError;
            }
            // Hardware version: also returned by the board EEPROM
            deviceInfo.HwVersionMajor = deviceBoardInfo.HwVersionMajor;
            deviceInfo.HwVersionMinor = deviceBoardInfo.HwVersionMinor;

            // Autodetect the 'Type' of the device: also returned by the board EEPROM
            deviceInfo.Type = deviceBoardInfo.Type;

            // Read the type of the device (it must be compatible with firmware version)
            int modeFromDeviceBoardEEPROM = deviceBoardInfo.Mode;

            // Read the firmware version
            IVersion firmwareVersion;
            // A major version of 0 from this query marks legacy firmware that lacks the command.
            // In that case, the firmware version and mode are taken from the EEPROM.
            deviceError = _sensor.FirmwareVersion(out firmwareVersion);
            if (deviceError != DeviceError.Success)
            {
                return deviceError;
            }

            //
            // Determine if firmware is a legacy firmware or not
            //
            if (firmwareVersion.Major == 0) // Legacy firmware has a firmware version that does not support the related command
            {
                // The device is a legacy device, then we need to get the fw version from the device EEPROM

                // Firmware version: also returned by the board EEPROM
                deviceInfo.FwVersionMajor = deviceBoardInfo.FwVersionMajor;
                deviceInfo.FwVersionMinor = deviceBoardInfo.FwVersionMinor;

                // Device Mode
                deviceInfo.Mode = deviceBoardInfo.Mode;
            }
            else
            {
                // Firmware version: return the one read from the specific command
                deviceInfo.FwVersionMajor = (byte)firmwareVersion.Major;
                // The byte casts keep only the low 8 bits of Major and Minor.
                deviceInfo.FwVersionMinor = (byte)firmwareVersion.Minor;

                //
                // Detect the type of the device
                //
                int deviceModeFromQueryCmd;
                // The mode code from GetModeCode must pair with the EEPROM code as 0 with 0, 1
                // with 2 and 2 with 1. Otherwise ConflictingDeviceModeFromEEPROMandFromMicro is
                // returned. Example: EEPROM 1 with query 2 passes and stores Mode 2. An EEPROM code
                // above 2 is not checked, and the query value is stored.
                deviceError = _sensor.GetModeCode(out deviceModeFromQueryCmd);
                if (deviceError != DeviceError.Success)
                {
                    return deviceError;
                }

                //
                // In case the board EEPROM mode is not in sync with 
                // the mode reported by the current firmware return an error
                //
                if ((modeFromDeviceBoardEEPROM == 0) && (deviceModeFromQueryCmd != 0))
                {
                    return DeviceError.ConflictingDeviceModeFromEEPROMandFromMicro;
                }
                else if ((modeFromDeviceBoardEEPROM == 1) && (deviceModeFromQueryCmd != 2))
                {
                    return DeviceError.ConflictingDeviceModeFromEEPROMandFromMicro;
                }
                else if ((modeFromDeviceBoardEEPROM == 2) && (deviceModeFromQueryCmd != 1))
                {
                    return DeviceError.ConflictingDeviceModeFromEEPROMandFromMicro;
                }
                else
                {
                    // The device is not a legacy device, then we need to get 'Mode' from the 'Get device Mode' command
                    deviceInfo.Mode = (byte)deviceModeFromQueryCmd;
                }
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Read device information from the read device board EEPROM (board with the Cypress FX2LP chip)
        /// </summary>
        /// <param name="eepromInfo">Object that implements all the infos related to the device board EEPROM</param>
        /// <returns>DeviceError.Success in case of success</returns>
        internal DeviceError ReadDeviceBoardEEPROMInfo(IDeviceBoardEEpromInfo eepromInfo)
        {
            byte[] cmdBuffer = new byte[38];
            DeviceError deviceError;

            // On failure every field is zeroed, Mode and Type included, unlike ClearDeviceInfo,
            // which uses 0xFF for those two.
            if ((deviceError = SendCommand(0xD0, ref cmdBuffer)) != DeviceError.Success)
            {
                eepromInfo.HwVersionMajor = 0;
                eepromInfo.HwVersionMinor = 0;
                eepromInfo.FwVersionMajor = 0;
                eepromInfo.FwVersionMinor = 0;
                eepromInfo.Mode = 0;
                eepromInfo.Type = 0;
                return deviceError;
            }
            // Answer payload layout: bytes 0 and 1 hold the hardware version, bytes 2 and 3 the
            // firmware version, byte 4 the mode and byte 5 the type. Bytes 6 to 37 are ignored.
            eepromInfo.HwVersionMajor = cmdBuffer[0];
            eepromInfo.HwVersionMinor = cmdBuffer[1];
            eepromInfo.FwVersionMajor = cmdBuffer[2];
            eepromInfo.FwVersionMinor = cmdBuffer[3];
            eepromInfo.Mode = cmdBuffer[4];
            eepromInfo.Type = cmdBuffer[5];
            return DeviceError.Success;
        }

        /// <summary>
        /// Write device information into the device board EEPROM (board with the Cypress FX2LP chip)
        /// </summary>
        /// <param name="eepromInfo">Object that implements all the infos related to the device board EEPROM</param>
        /// <returns>DeviceError.Success in case of success</returns>
        internal DeviceError WriteDeviceBoardEEPROMInfo(IDeviceBoardEEpromInfo eepromInfo)
        {
            byte[] cmdBuffer = new byte[38];

            // Uses the same six-byte layout as the read, with the rest left zero. The answer
            // payload overwrites cmdBuffer but is discarded, so success means only that the answer
            // echoed 0xD1 and a zero byte.
            cmdBuffer[0] = eepromInfo.HwVersionMajor;
            cmdBuffer[1] = eepromInfo.HwVersionMinor;
            cmdBuffer[2] = eepromInfo.FwVersionMajor;
            cmdBuffer[3] = eepromInfo.FwVersionMinor;
            cmdBuffer[4] = eepromInfo.Mode;
            cmdBuffer[5] = eepromInfo.Type;

            DeviceError deviceError;
            if ((deviceError = SendCommand(0xD1, ref cmdBuffer)) != DeviceError.Success)
            {
                return deviceError;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Clear the device information
        /// </summary>
        private void ClearDeviceInfo()
        {
            // Type 0xFF matches no case in SetInstalledSensors or SetDeviceType. Both would report
            // WrongDeviceTypeFromDevice until ReadDeviceInfo succeeds again.
            _deviceInfo.HwVersionMajor = 0;
            _deviceInfo.HwVersionMinor = 0;
            _deviceInfo.FwVersionMajor = 0;
            _deviceInfo.FwVersionMinor = 0;
            _deviceInfo.Mode = 0xFF;
            _deviceInfo.Type = 0xFF;
        }
        #endregion
    }
}
