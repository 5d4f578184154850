/*
 * Presents one or two USB receivers, found through the CyUSB device list, as a single acquisition
 * system. Every public call takes one shared lock and is routed to the first receiver, the second,
 * or both. System sensor numbers are split so that the first receiver's sensors come first. During
 * capture, each receiver's data events are copied into its own 20000-scan ring buffer.
 * SynchronizeDataFromDevices then reads both rings in step, discards scans until both have reached
 * their start trigger, and raises one combined DataAvailable event. Calibration routines stop
 * running capture, work on the sensors, reset the ring state and restart capture.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Exceptions;
using CyUSB;

namespace Solbevel.DaqSys
{
    /// <summary>
    /// Callers see one sensor range, one combined state and one set of events. Only the firmware,
    /// RF channel and receiver-specific queries take a device index, where 0 is the first receiver
    /// and 1 the second.
    /// </summary>
    public class DaqSystem : IDaqSystem
    {
        #region DaqSystem constructor and destructor

        #region private declarations
        /// <summary>
        /// Serialises every public method and property, and the USB attach and remove handlers, so
        /// routing decisions and receiver calls from different callers never interleave.
        /// </summary>
        private readonly Object _codeLocher = new Object();
        /// <summary>
        /// Shared by both DataAvailable handlers, so the two ring writers and
        /// SynchronizeDataFromDevices, which reads both rings, run one at a time. It is separate
        /// from the code lock, so packets keep being buffered while a public call holds that lock,
        /// for example while StartCapturing polls.
        /// </summary>
        private readonly Object _dataAvailableHandlersLocher = new Object();
        /// <summary>
        /// Guards only the disposing flag, so event-raising paths can test it without taking the
        /// code lock.
        /// </summary>
        private readonly Object _isDisposingLocker = new Object();

        /// <summary>
        /// _disposed makes Dispose run its teardown once. _isDisposing, read through IsDisposing,
        /// is set at the start of disposal and from then on suppresses every outgoing event.
        /// </summary>
        private bool _disposed = false;
        private bool _isDisposing = false;
        /// <summary>
        /// Created once in the constructor. Both receivers are opened from this list, and its
        /// attach and remove events trigger re-binding of both.
        /// </summary>
        private readonly USBDeviceList _usbDevices;
        /// <summary>
        /// Passed by reference into the device constructors and the re-bind calls, so the device
        /// code decides their values. Nearly every routing test in this class reads them.
        /// </summary>
        private bool _device1Enabled;
        private bool _device2Enabled;
        /// <summary>
        /// Last combined state. The state-changed handlers compare against it so that StateChanged
        /// is raised only when the combined value actually differs.
        /// </summary>
        private DeviceState _daqDeviceState;

        /// <summary>
        /// One ring per receiver, holding up to 20000 scans for 32 sensor rows. The literal 20000
        /// in the data handlers and in SynchronizeDataFromDevices must match these allocations.
        /// </summary>
        private readonly DataSyncBuffer _dataSyncBuffer1;
        private readonly DataSyncBuffer _dataSyncBuffer2;
        /// <summary>
        /// A write index is where the data handler puts its next scan. A read index is where the
        /// synchronizer takes its next scan. Both wrap from 19999 back to 0.
        /// </summary>
        private int _dataSyncBuffer1WriteIndex;
        private int _dataSyncBuffer2WriteIndex;
        private int _dataSyncBuffer1ReadIndex;
        private int _dataSyncBuffer2ReadIndex;
        /// <summary>
        /// Write position seen at the previous synchronization, used to count how many scans
        /// arrived since then.
        /// </summary>
        private int _dataSyncBuffer1WritePrevIndex;
        private int _dataSyncBuffer2WritePrevIndex;
        /// <summary>
        /// Scans written but not yet emitted or discarded by the synchronizer. A value above 20000
        /// means the writer lapped the reader, and synchronization then throws.
        /// </summary>
        private int _dataSyncBuffer1AvailableScan;
        private int _dataSyncBuffer2AvailableScan;
        /// <summary>
        /// Set by a data handler when a trigger falls inside an incoming packet. Cleared by the
        /// synchronizer once its read index reaches the recorded ring position. Stop triggers are
        /// tracked only for the first receiver.
        /// </summary>
        private bool _startTrigger1Detected = false;
        private bool _stopTrigger1Detected = false;
        private bool _startTrigger2Detected = false;
        /// <summary>
        /// Ring indices at which the start and stop triggers were written, compared against the
        /// read indices during synchronization.
        /// </summary>
        private int _startTrigger1SyncBufferScan;
        private int _startTrigger2SyncBufferScan;
        private int _stopTrigger1SyncBufferScan;
        /// <summary>
        /// Set when that ring's read index has reached its start trigger. While only one of the two
        /// is set, the other ring is advanced alone until both are set, which is how the streams
        /// are aligned.
        /// </summary>
        private bool _startTrigger1TransferBufferDetected = false;
        private bool _startTrigger2TransferBufferDetected = false;

        /// <summary>
        /// Expected total and elapsed duration, in milliseconds, of a running calibration or status
        /// save. Their ratio becomes the reported progress percentage.
        /// </summary>
        private int _imuOffsetAndMpSaveProcessLen_ms = 0;
        private int _imuOffsetAndMpSaveProcessCurrLen_ms = 0;
        /// <summary>
        /// Raised on the calling thread of the calibration and status-save methods, while the code
        /// lock is held.
        /// </summary>
        public event EventHandler<ProcProgressEventArgs> ProcessProgressChanged;

        /// <summary>
        /// Callback period given to StartCapturing. The calibration routines reuse it when they
        /// restart capture.
        /// </summary>
        private DataAvailableEventPeriod _dataAvailableEventPeriod;

        /// <summary>
        /// Receiver wrappers. Device1 is always opened with index 0, and Device2 with an index
        /// chosen from Device1's mode.
        /// </summary>
        internal IDevice _device1;
        internal IDevice _device2;
        #endregion

        #region DaqSystem constructor
        /// <summary>
        /// Opens both receivers from the USB list, subscribes to their data and state events, and
        /// computes the initial combined state. Ring indices and trigger flags start at zero or
        /// false, the same reset that StartCapturing and the calibration routines repeat before
        /// capture.
        /// </summary>
        public DaqSystem()
        {
            lock (_codeLocher)
            {
                _disposed = false;
                IsDisposing = false;

                // DEVICES_CYUSB limits the list to devices bound to the CyUSB driver. Attach and
                // removal of those devices then reach the two handlers hooked up here.
                _usbDevices = new USBDeviceList(CyConst.DEVICES_CYUSB);
                _usbDevices.DeviceRemoved += usbDevices_DeviceRemoved;
                _usbDevices.DeviceAttached += usbDevices_DeviceAttached;

                _device1Enabled = false;
                _device2Enabled = false;

                _daqDeviceState = DeviceState.NotConnected;

                _dataSyncBuffer1WriteIndex = 0;
                _dataSyncBuffer2WriteIndex = 0;
                _dataSyncBuffer1ReadIndex = 0;
                _dataSyncBuffer2ReadIndex = 0;
                _dataSyncBuffer1WritePrevIndex = 0;
                _dataSyncBuffer2WritePrevIndex = 0;
                _dataSyncBuffer1AvailableScan = 0;
                _dataSyncBuffer2AvailableScan = 0;

                _startTrigger1Detected = false;
                _stopTrigger1Detected = false;
                _startTrigger2Detected = false;
                _startTrigger1SyncBufferScan = 0;
                _startTrigger2SyncBufferScan = 0;
                _stopTrigger1SyncBufferScan = 0;
                _startTrigger1TransferBufferDetected = false;
                _startTrigger2TransferBufferDetected = false;

                // Zero until StartCapturing stores the caller's period, so a calibration restart
                // before any capture uses the default value.
                _dataAvailableEventPeriod = default(DataAvailableEventPeriod);

                _dataSyncBuffer1 = new DataSyncBuffer();
                _dataSyncBuffer2 = new DataSyncBuffer();

                // The data handlers fill only rows 0–15. All 32 rows and 20000 scans are allocated
                // once here, so the rings are never resized.
                _dataSyncBuffer1.Samples = new float[32, 20000];
                _dataSyncBuffer1.ImuSamples = new float[32, 4, 20000];
                _dataSyncBuffer1.AccelerometerSamples = new float[32, 3, 20000];
                _dataSyncBuffer1.GyroscopeSamples = new float[32, 3, 20000];
                _dataSyncBuffer1.MagnetometerSamples = new float[32, 3, 20000];
                _dataSyncBuffer1.FootSwSamples = new float[2, 20000];
                _dataSyncBuffer1.FootSwRawSamples = new float[2, 4, 20000];
                _dataSyncBuffer1.SyncSamples = new float[20000];
                _dataSyncBuffer1.SensorStates = new Int16[32, 20000];
                _dataSyncBuffer1.FootSwSensorStates = new Int16[2, 20000];
                _dataSyncBuffer1.SensorRFLostPackets = new int[32];
                _dataSyncBuffer1.imuCalibrationStep = new int[32];

                _dataSyncBuffer2.Samples = new float[32, 20000];
                _dataSyncBuffer2.ImuSamples = new float[32, 4, 20000];
                _dataSyncBuffer2.AccelerometerSamples = new float[32, 3, 20000];
                _dataSyncBuffer2.GyroscopeSamples = new float[32, 3, 20000];
                _dataSyncBuffer2.MagnetometerSamples = new float[32, 3, 20000];
                _dataSyncBuffer2.FootSwSamples = new float[2, 20000];
                _dataSyncBuffer2.FootSwRawSamples = new float[2, 4, 20000];
                _dataSyncBuffer2.SensorStates = new Int16[32, 20000];
                _dataSyncBuffer2.FootSwSensorStates = new Int16[2, 20000];
                _dataSyncBuffer2.SensorRFLostPackets = new int[32];
                _dataSyncBuffer2.imuCalibrationStep = new int[32];

                // The index argument for the second receiver depends on the first one's mode: 1
                // for Master, 2 for MasterSlave and 3 for Undefined. The same mapping is repeated
                // in the removal handler.
                Device1 = new DaqSys.Device(_usbDevices, 0, ref _device1Enabled);
                if (Device1.Mode == DeviceMode.Master)
                {
                    Device2 = new DaqSys.Device(_usbDevices, 1, ref _device2Enabled);
                }
                if (Device1.Mode == DeviceMode.MasterSlave)
                {
                    Device2 = new DaqSys.Device(_usbDevices, 2, ref _device2Enabled);
                }
                if (Device1.Mode == DeviceMode.Undefined)
                {
                    Device2 = new DaqSys.Device(_usbDevices, 3, ref _device2Enabled);
                }

                // Device 1 feeds ring 1 and forwards its memory data. Device 2 feeds ring 2, but
                // its memory handler is empty, so memory transfers surface from device 1 only.
                Device1.Capture.DataAvailable += DataAvailableHandler1;
                Device1.Capture.SensorMemoryDataAvailable += SensorMemoryDataAvailableHandler1;
                Device1.StateChanged += StateChangedHandler1;

                Device2.Capture.DataAvailable += DataAvailableHandler2;
                Device2.Capture.SensorMemoryDataAvailable += SensorMemoryDataAvailableHandler2;
                Device2.StateChanged += StateChangedHandler2;

                // Stored as the baseline that the later state-changed handlers compare against.
                _daqDeviceState = GetDaqDeviceState();
            }
        }
        #endregion

        #region Event handlers for device attached and removed
        /// <summary>
        /// Reports NotConnected first, so listeners see the system as unavailable while the receivers
        /// re-bind. It then re-binds both receivers with the constructor's index rule and reports
        /// the recomputed state. Both events are skipped once disposal has begun.
        /// </summary>
        private void usbDevices_DeviceRemoved(object sender, EventArgs e)
        {
            lock (_codeLocher)
            {
                DeviceState newDaqDeviceState;

                if ((StateChanged != null) && (!IsDisposing))
                {
                    StateChanged(this, new DeviceStateChangedEventArgs(DeviceState.NotConnected));
                }

                Device1.DeviceRemoved(_usbDevices, 0, ref _device1Enabled);
                if (Device1.Mode == DeviceMode.Master)
                {
                    Device2.DeviceRemoved(_usbDevices, 1, ref _device2Enabled);
                }
                if (Device1.Mode == DeviceMode.MasterSlave)
                {
                    Device2.DeviceRemoved(_usbDevices, 2, ref _device2Enabled);
                }
                if (Device1.Mode == DeviceMode.Undefined)
                {
                    Device2.DeviceRemoved(_usbDevices, 3, ref _device2Enabled);
                }

                newDaqDeviceState = GetDaqDeviceState();
                _daqDeviceState = newDaqDeviceState;

                if ((StateChanged != null) && (!IsDisposing))
                {
                    StateChanged(this, new DeviceStateChangedEventArgs(_daqDeviceState));
                }
            }
        }

        /// <summary>
        /// Follows the same sequence as removal: report NotConnected, re-bind through DeviceAttached,
        /// then report the recomputed state. Device 2 is re-bound here only when device 1's mode is
        /// Master or MasterSlave.
        /// </summary>
        private void usbDevices_DeviceAttached(object sender, EventArgs e)
        {
            lock (_codeLocher)
            {
                DeviceState newDaqDeviceState;

                if ((StateChanged != null) && (!IsDisposing))
                {
                    StateChanged(this, new DeviceStateChangedEventArgs(DeviceState.NotConnected));
                }

                Device1.DeviceAttached(_usbDevices, 0, ref _device1Enabled);
                if (Device1.Mode == DeviceMode.Master)
                {
                    Device2.DeviceAttached(_usbDevices, 1, ref _device2Enabled);
                }
                if (Device1.Mode == DeviceMode.MasterSlave)
                {
                    Device2.DeviceAttached(_usbDevices, 2, ref _device2Enabled);
                }

                newDaqDeviceState = GetDaqDeviceState();
                _daqDeviceState = newDaqDeviceState;
                if ((StateChanged != null) && (!IsDisposing))
                {
                    StateChanged(this, new DeviceStateChangedEventArgs(_daqDeviceState));
                }
            }
        }
        #endregion

        #region UpdateFirmware method



        /// <summary>
        /// 0 selects the first receiver and 1 the second. Any other value, or a disabled receiver,
        /// does nothing and raises no error.
        /// </summary>
        public void UpdateFirmware(int device)
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (device == 0))
                {
                    Device1.Utils.UpdateFPGAFirmware();
                }
                if ((_device2Enabled) && (device == 1))
                {
                    Device2.Utils.UpdateFPGAFirmware();
                }
            }
        }
        #endregion
        #endregion

        #region Public properties

        #region Device instances
        /// <summary>
        /// Internal so the receiver objects can be reached inside the assembly. Only the
        /// constructor sets them.
        /// </summary>
        internal IDevice Device1
        {
            get { return _device1; }
            private set { _device1 = value; }
        }
        internal IDevice Device2
        {
            get { return _device2; }
            private set { _device2 = value; }
        }
        #endregion

        #region DAQ System state
        /// <summary>
        /// Recomputed from the receivers on every read rather than returning the cached
        /// _daqDeviceState, so it can differ from the last value sent through StateChanged.
        /// </summary>
        public DeviceState State
        { 
            get 
            { 
                lock (_codeLocher) 
                { 
                    return GetDaqDeviceState(); 
                } 
            } 
        }
        /// <summary>
        /// Combines the two receiver states, with device 1 taking priority. A disabled receiver
        /// counts as NotConnected, so a disabled device 1 always yields NotConnected. Device 1's
        /// NotConnected, InitializingError, UpdatingFirmware, CommunicationError, Initializing,
        /// Capturing or ReadingSensorMemory state is returned as it is. Device 2 is consulted, with
        /// the same two tiers, only when device 1 is in some other state such as Idle. Example:
        /// device 1 Idle and device 2 Capturing gives Capturing, while both Idle falls through to
        /// Idle.
        /// </summary>
        private DeviceState GetDaqDeviceState()
        {
            DeviceState device1State = DeviceState.NotConnected;
            DeviceState device2State = DeviceState.NotConnected;

            if (_device1Enabled)
            {
                device1State = Device1.State;
            }

            if (_device2Enabled)
            {
                device2State = Device2.State;
            }

            switch (device1State)
            {
                case DeviceState.NotConnected:
                case DeviceState.InitializingError:
                    return device1State;
            }

            switch (device1State)
            {
                case DeviceState.UpdatingFirmware:
                case DeviceState.CommunicationError:
                case DeviceState.Initializing:
                case DeviceState.Capturing:
                case DeviceState.ReadingSensorMemory:
                    return (device1State);
            }

            // With one receiver, a device 1 state outside both lists always ends in
            // Idle.
            if (_device2Enabled)
            {
                switch (device2State)
                {
                    case DeviceState.NotConnected:
                    case DeviceState.InitializingError:
                        return device2State;
                }

                switch (device2State)
                {
                    case DeviceState.UpdatingFirmware:
                    case DeviceState.CommunicationError:
                    case DeviceState.Initializing:
                    case DeviceState.Capturing:
                    case DeviceState.ReadingSensorMemory:
                        return (device2State);
                }
            }

            return (DeviceState.Idle);
        }        
        #endregion

        #region Initial error
        /// <summary>
        /// The first error from device 1 wins, then the one from device 2. Disabled receivers count
        /// as Success.
        /// </summary>
        public DeviceError InitialError
        {
            get
            {
                lock (_codeLocher)
                {
                    DeviceError d1InitialError = DeviceError.Success;
                    DeviceError d2InitialError = DeviceError.Success;

                    if (_device1Enabled)
                    {
                        d1InitialError = Device1.Error;
                    }

                    if (_device2Enabled)
                    {
                        d2InitialError = Device2.Error;
                    }

                    if (d1InitialError != DeviceError.Success)
                    {
                        return d1InitialError;
                    }

                    if (d2InitialError != DeviceError.Success)
                    {
                        return d2InitialError;
                    }

                    return DeviceError.Success;
                }
            }
        }        
        #endregion

        #region Firmware version
        /// <summary>
        /// Holds one entry per enabled receiver, in device order. The list is empty when none is
        /// enabled. When only the second receiver is enabled, its entry sits at position 0, so list
        /// positions are not device indices.
        /// </summary>
        public List<IVersion> FirmwareVersion 
        {
            get 
            {
                lock (_codeLocher)
                {
                    List<IVersion> firmwareVersion = new List<IVersion>();

                    if (_device1Enabled)
                    {
                        firmwareVersion.Add(Device1.FirmwareVersion);
                    }

                    if (_device2Enabled)
                    {
                        firmwareVersion.Add(Device2.FirmwareVersion);
                    }

                    return firmwareVersion;
                }
            }
        }        
        #endregion

        #region Hardware version
        /// <summary>
        /// Built like FirmwareVersion, with one entry per enabled receiver in device order.
        /// </summary>
        public List<IVersion> HardwareVersion 
        {
            get 
            {
                lock (_codeLocher)
                {
                    List<IVersion> hardwareVersion = new List<IVersion>();

                    if (_device1Enabled)
                    {
                        hardwareVersion.Add(Device1.HardwareVersion);
                    }

                    if (_device2Enabled)
                    {
                        hardwareVersion.Add(Device2.HardwareVersion);
                    }

                    return hardwareVersion;
                }
            }
        }        
        #endregion

        #region Mode
        /// <summary>
        /// Built like FirmwareVersion. Device1's own Mode, not this list, drives the index choice
        /// for the second receiver.
        /// </summary>
        public List<DeviceMode> Mode
        {
            get 
            {
                lock (_codeLocher)
                {
                    List<DeviceMode> mode = new List<DeviceMode>();

                    if (_device1Enabled)
                    {
                        mode.Add(Device1.Mode);
                    }

                    if (_device2Enabled)
                    {
                        mode.Add(Device2.Mode);
                    }

                    return mode;
                }
            }
        }        

        #endregion

        #region  Device dependent functionalities availability

        /// <summary>
        /// Asks each enabled receiver about every conditioned feature and packs the answers into
        /// one object per receiver, in device order. The casts to Device work because the
        /// constructor creates both receivers as Device.
        /// </summary>
        public List<IDeviceDependentFunctionalities> DeviceDependentFunctionalities
        {
            get
            {
                lock (_codeLocher)
                {
                    List<IDeviceDependentFunctionalities> dependentFunctionalities = new List<IDeviceDependentFunctionalities>();
                    if (_device1Enabled)
                    {
                        DeviceDependentFunctionalities d1 = new DeviceDependentFunctionalities();
                        d1._rfFrequencySettingSupported = ((Device)Device1).GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.RF_FrequencySetting);
                        d1._selectiveMemoryReadingSupported = ((Device)Device1).GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.SelectiveMemoryReading);
                        d1._fromSensorInfoReadingSupported = ((Device)Device1).GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.FromSensorInfoReading);
                        d1._gyroscopeOffsetCalibSupported = ((Device)Device1).GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.GyroscopeOffsetCalibration);
                        d1._mPLStatusSavingSupported = ((Device)Device1).GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.MPLStatusSaving);

                        dependentFunctionalities.Add(d1);
                    }

                    if (_device2Enabled)
                    {
                        DeviceDependentFunctionalities d2 = new DeviceDependentFunctionalities();
                        d2._rfFrequencySettingSupported = ((Device)Device2).GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.RF_FrequencySetting);
                        d2._selectiveMemoryReadingSupported = ((Device)Device2).GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.SelectiveMemoryReading);
                        d2._fromSensorInfoReadingSupported = ((Device)Device2).GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.FromSensorInfoReading);
                        d2._gyroscopeOffsetCalibSupported = ((Device)Device2).GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.GyroscopeOffsetCalibration);
                        d2._mPLStatusSavingSupported = ((Device)Device2).GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.MPLStatusSaving);

                        dependentFunctionalities.Add(d2);
                    }

                    return dependentFunctionalities;
                }
            }
        }

        #endregion

        #region Software version
        /// <summary>
        /// Version of the assembly that contains this class, not of any receiver firmware.
        /// </summary>
        public IExtVersion SoftwareVersion
        {
            get
            {
                lock (_codeLocher)
                {
                    System.Version v;
                    ExtVersion extVersion;

                    v = Assembly.GetExecutingAssembly().GetName().Version;
                    extVersion = new ExtVersion(v.Major, v.Minor, v.Build, v.Revision);
                    return extVersion;
                }
            }
        }        
        #endregion

        #endregion 

        #region Methods

        #region Capture
        /// <summary>
        /// Device 1 receives the caller's configuration unchanged. Device 2 receives a copy with
        /// external triggering always enabled. It keeps the caller's active level when the caller
        /// enabled the trigger, and uses 1 otherwise. Because device 2 therefore always runs with
        /// an external trigger, it reports start triggers that the synchronizer aligns against
        /// device 1's.
        /// </summary>
        public void ConfigureCapture(ICaptureConfiguration captureConfiguration)
        {
            lock (_codeLocher)
            {
                if (_device1Enabled)
                {
                    Device1.Capture.Configure(captureConfiguration);
                }

                if (_device2Enabled)
                {
                    // Working on a copy leaves the caller's configuration object untouched.
                    CaptureConfiguration captureConfig = new CaptureConfiguration();
                    captureConfig.Copy(captureConfiguration);
                    captureConfig.ExternalTriggerEnabled = true;
                    captureConfig.ExternalTriggerActiveLevel = (captureConfiguration.ExternalTriggerEnabled) ? captureConfiguration.ExternalTriggerActiveLevel : 1;
                    Device2.Capture.Configure(captureConfig);
                }
            }
        }
        /// <summary>
        /// Returns device 1's configuration, or null when device 1 is disabled. Device 2's forced
        /// trigger settings are never reported.
        /// </summary>
        public ICaptureConfiguration CaptureConfiguration()
        {
            lock (_codeLocher)
            {
                if (_device1Enabled)
                {
                    return Device1.Capture.Configuration();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Resets all ring and trigger state, stores the event period for later restarts, then
        /// starts each enabled receiver. With two receivers it polls every 10 ms, up to 400 times
        /// (about 4 s), until both report Capturing. If that never happens, both receivers are stopped
        /// again. The method returns without an error either way.
        /// </summary>
        public void StartCapturing(DataAvailableEventPeriod dataAvailableEventPeriod)
        {
            lock (_codeLocher)
            {
                bool d1StartState;
                int timeOutCount;

                // Cleared before the receivers start, so the first packets are counted from empty
                // rings rather than against indices left by an earlier run.
                _dataSyncBuffer1WriteIndex = 0;
                _dataSyncBuffer2WriteIndex = 0;
                _dataSyncBuffer1ReadIndex = 0;
                _dataSyncBuffer2ReadIndex = 0;
                _dataSyncBuffer1WritePrevIndex = 0;
                _dataSyncBuffer2WritePrevIndex = 0;
                _dataSyncBuffer1AvailableScan = 0;
                _dataSyncBuffer2AvailableScan = 0;

                _startTrigger1Detected = false;
                _stopTrigger1Detected = false;
                _startTrigger2Detected = false;
                _startTrigger1SyncBufferScan = 0;
                _startTrigger2SyncBufferScan = 0;
                _stopTrigger1SyncBufferScan = 0;
                _startTrigger1TransferBufferDetected = false;
                _startTrigger2TransferBufferDetected = false;

                _dataAvailableEventPeriod = dataAvailableEventPeriod;
                if (_device1Enabled)
                {
                    Device1.Capture.StartFromSensorADC(_dataAvailableEventPeriod, true);
                }
                if (_device2Enabled)
                {
                    Device2.Capture.StartFromSensorADC(_dataAvailableEventPeriod, true);
                    // The loop sleeps 10 ms even after success, so a start seen on the third poll
                    // returns after about 30 ms.
                    d1StartState = false;
                    timeOutCount = 0;
                    do
                    {
                        // Capturing is the state this method treats as a successful start. The
                        // calibration routines use it the same way to detect running capture.
                        if ((Device1.State == DaqSysInterface.DeviceState.Capturing) && (Device2.State == DaqSysInterface.DeviceState.Capturing))
                        {
                            d1StartState = true;
                        }
                        timeOutCount += 1;
                        Thread.Sleep(10);
                    }
                    while (!(d1StartState) && (timeOutCount < 400));

                    // 400 polls without both receivers Capturing counts as a failed start, and both are
                    // stopped.
                    if (timeOutCount >= 400)
                    {
                        Device1.Capture.StopFromSensorADC(true);
                        Device2.Capture.StopFromSensorADC(true);
                    }
                }
            }
        }

        /// <summary>
        /// Stops every enabled receiver. With two receivers it polls up to 400 × 10 ms for both to
        /// reach Idle, and simply returns when the wait runs out.
        /// </summary>
        public void StopCapturing()
        {
            lock (_codeLocher)
            {
                bool d1StopState;
                int timeOutCount;

                if (_device1Enabled)
                {
                    Device1.Capture.StopFromSensorADC(true);
                }
                if (_device2Enabled)
                {
                    Device2.Capture.StopFromSensorADC(true);
                    d1StopState = false;
                    timeOutCount = 0;
                    do
                    {
                        if ((Device1.State == DaqSysInterface.DeviceState.Idle) && (Device2.State == DaqSysInterface.DeviceState.Idle))
                        {
                            d1StopState = true;
                        }
                        timeOutCount += 1;
                        Thread.Sleep(10);
                    }
                    while (!(d1StopState) && (timeOutCount < 400));
                }
            }
        }
        #endregion

        #region Manual triggers
        /// <summary>
        /// Only device 1 is triggered internally. Device 2 runs with external triggering as set by
        /// ConfigureCapture, and the synchronizer aligns on the start trigger each receiver
        /// reports.
        /// </summary>
        public void GenerateInternalStartTrigger()
        {
            lock (_codeLocher)
            {
                if (_device1Enabled)
                {
                    Device1.Capture.TurnInternalTrigger_ON();
                }
            }
        }
        /// <summary>
        /// Device 1 only. The synchronizer also takes stop triggers from ring 1 alone.
        /// </summary>
        public void GenerateInternalStopTrigger()
        {
            lock (_codeLocher)
            {
                if (_device1Enabled)
                {
                    Device1.Capture.TurnInternalTrigger_OFF();
                }
            }
        }
        #endregion

        #region Synchronization data writing (only via device 1)
        /// <summary>
        /// Only device 1 is written to. The combined stream's sync samples likewise come from ring
        /// 1 alone.
        /// </summary>
        public void WriteSyncData(double data, bool absoluteValue)
        {
            lock (_codeLocher)
            {
                if (_device1Enabled)
                {
                    Device1.Capture.WriteSyncData(data, absoluteValue);
                }
            }
        }
        #endregion

        #region Sensor
        /// <summary>
        /// Built like FirmwareVersion, with one entry per enabled receiver in device order.
        /// </summary>
        public List<DeviceType> Type
        {
            get
            {
                lock (_codeLocher)
                {
                    List<DeviceType> type = new List<DeviceType>();

                    if (_device1Enabled)
                    {
                        type.Add(Device1.Type);
                    }

                    if (_device2Enabled)
                    {
                        type.Add(Device2.Type);
                    }

                    return type;
                }
            }

        }

        /// <summary>
        /// Sum over the enabled receivers. System sensor numbers 1..N1 belong to device 1 and
        /// N1+1..N1+N2 to device 2, where N1 and N2 are the two installed counts.
        /// </summary>
        public int InstalledSensors
        {
            get
            {
                lock (_codeLocher)
                {
                    int numOfSensors;

                    numOfSensors = 0;
                    if (_device1Enabled)
                    {
                        numOfSensors = Device1.InstalledSensors;
                    }

                    if (_device2Enabled)
                    {
                        numOfSensors += Device2.InstalledSensors;
                    }

                    return numOfSensors;
                }
            }

        }

        /// <summary>
        /// Counts device 1's foot switches only, matching the synchronizer, which copies foot
        /// switches from ring 1.
        /// </summary>
        public int InstalledFootSwSensors
        {
            get
            {
                lock (_codeLocher)
                {
                    int numOfFootSwSensors;

                    numOfFootSwSensors = 0;
                    if (_device1Enabled)
                    {
                        numOfFootSwSensors = Device1.InstalledFootSwSensors;
                    }

                    return numOfFootSwSensors;
                }
            }

        }


        /// <summary>
        /// Uses system sensor numbering. 0 means all sensors and is sent as 0 to both receivers.
        /// Numbers 1..N1 go to device 1 unchanged, and anything larger is shifted down by N1 for
        /// device 2. Example: with 16 sensors on device 1, sensor 20 becomes sensor 4 of device 2.
        /// </summary>
        public void EnableSensor(Int32 sensor)
        {
            lock (_codeLocher)
            {
                if (sensor == 0)
                {
                    if (_device1Enabled)
                    {
                        Device1.Sensor.Enable(sensor);
                    }

                    if (_device2Enabled)
                    {
                        Device2.Sensor.Enable(sensor);
                    }
                }

                if (sensor <= Device1.InstalledSensors)
                {
                    if (_device1Enabled)
                    {
                        Device1.Sensor.Enable(sensor);
                    }

                    return;
                }

                // Reached only for numbers above device 1's count. The shifted value is device 2's
                // local, 1-based sensor number.
                sensor -= Device1.InstalledSensors;

                if (_device2Enabled)
                {
                    Device2.Sensor.Enable(sensor);
                }

                return;
            }
        }
        /// <summary>
        /// Routed exactly like EnableSensor, with 0 meaning all sensors on both receivers.
        /// </summary>
        public void DisableSensor(Int32 sensor)
        {
            lock (_codeLocher)
            {
                if (sensor == 0)
                {
                    if (_device1Enabled)
                    {
                        Device1.Sensor.Disable(sensor);
                    }

                    if (_device2Enabled)
                    {
                        Device2.Sensor.Disable(sensor);
                    }
                }

                if (sensor <= Device1.InstalledSensors)
                {
                    if (_device1Enabled)
                    {
                        Device1.Sensor.Disable(sensor);
                    }

                    return;
                }

                sensor -= Device1.InstalledSensors;

                if (_device2Enabled)
                {
                    Device2.Sensor.Disable(sensor);
                }

                return;
            }
        }

        /// <summary>
        /// In this class, foot switches are handled on device 1 only.
        /// </summary>
        public void EnableFootSwSensors() 
        {
            lock (_codeLocher)
            {
                if (_device1Enabled)
                {
                    Device1.Sensor.EnableFootSw();
                }
            }
        }

        public void DisableFootSwSensors() 
        {
            lock (_codeLocher)
            {
                if (_device1Enabled)
                {
                    Device1.Sensor.DisableFootSw();
                }
            }
        }
        
        /// <summary>
        /// Routed like EnableSensor. The same configuration object is passed to every receiver it
        /// targets.
        /// </summary>
        public void ConfigureSensor(ISensorConfiguration sensorConfiguration, Int32 sensor)
        {
            lock (_codeLocher)
            {
                if (sensor == 0)
                {
                    if (_device1Enabled)
                    {
                        Device1.Sensor.Configure(sensorConfiguration, sensor);
                    }

                    if (_device2Enabled)
                    {
                        Device2.Sensor.Configure(sensorConfiguration, sensor);
                    }
                }

                if (sensor <= Device1.InstalledSensors)
                {
                    if (_device1Enabled)
                    {
                        Device1.Sensor.Configure(sensorConfiguration, sensor);
                    }

                    return;
                }

                sensor -= Device1.InstalledSensors;

                if (_device2Enabled)
                {
                    Device2.Sensor.Configure(sensorConfiguration, sensor);
                }

                return;
            }
        }
        /// <summary>
        /// Sensor 0 falls into the device 1 branch. Returns null when the receiver owning the
        /// sensor is disabled.
        /// </summary>
        public ISensorConfiguration SensorConfiguration(Int32 sensor)
        {
            lock (_codeLocher)
            {
                if (sensor <= Device1.InstalledSensors)
                {
                    if (_device1Enabled)
                    {
                        return Device1.Sensor.Configuration(sensor);
                    }
                }
                else
                {
                    sensor -= Device1.InstalledSensors;
                    if (_device2Enabled)
                    {
                        return Device2.Sensor.Configuration(sensor);
                    }
                }

                return null;
            }
        }        
       
        /// <summary>
        /// Rejected at once when either enabled receiver is of SolbevelLight type. Otherwise it
        /// stops every receiver that was Capturing and runs offset detection on the targeted sensors. It
        /// calls the check every 100 ms for 30 rounds, then resets. The finally block clears the
        /// ring and trigger state and restarts the receivers that were Capturing, so an exception still
        /// leaves capture running as before.
        /// </summary>
        public void DetectAccelerometerOffset(Int32 sensor)
        {
            lock (_codeLocher)
            {
                // && binds tighter than ||, so this reads as (device 1 enabled and SolbevelLight)
                // or (device 2 enabled and SolbevelLight).
                if ((_device1Enabled) && (Device1.Type == DeviceType.SolbevelLight) ||
                    (_device2Enabled) && (Device2.Type == DeviceType.SolbevelLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, DeviceError.FeatureNotSupportedByTheDevice);
                }

                // Recorded before anything is stopped, because stopping changes the very states
                // these flags must remember.
                bool d1StartState = Device1.State == DeviceState.Capturing;
                bool d2StartState = Device2.State == DeviceState.Capturing;

                // Stopped with false, as every internal stop and restart pair here does. The
                // public StartCapturing and StopCapturing pass true.
                if ((_device1Enabled) && (d1StartState))
                {
                    Device1.Capture.StopFromSensorADC(false);
                }
                if ((_device2Enabled) && (d2StartState))
                {
                    Device2.Capture.StopFromSensorADC(false);
                }

                try
                {
                    if (_device1Enabled)
                    {
                        // Device 1 handles sensor 0 and its own range. Device 2 handles 0 and
                        // numbers above N1, shifted down by N1.
                        if (sensor == 0 || sensor <= Device1.InstalledSensors)
                        {
                            Device1.Sensor.DetectAccelerometerOffset_Start(sensor);
                        }
                    }

                    if (_device2Enabled && sensor == 0)
                    {
                        Device2.Sensor.DetectAccelerometerOffset_Start(sensor);
                    }

                    if (_device2Enabled && sensor > Device1.InstalledSensors)
                    {
                        Device2.Sensor.DetectAccelerometerOffset_Start(sensor - Device1.InstalledSensors);
                    }

                    // A fixed wait: the loop never exits early, so the call always takes about 3 s
                    // plus the time of the device calls.
                    int timeOutValue = 0;
                    bool timeOutNotValue = true;
                    do
                    {
                        if (_device1Enabled)
                        {
                            if (sensor == 0 || sensor <= Device1.InstalledSensors)
                            {
                                Device1.Sensor.DetectAccelerometerOffset_Check(sensor);
                            }
                        }

                        if (_device2Enabled && sensor == 0)
                        {
                            Device2.Sensor.DetectAccelerometerOffset_Check(sensor);
                        }

                        if (_device2Enabled && sensor > Device1.InstalledSensors)
                        {
                            Device2.Sensor.DetectAccelerometerOffset_Check(sensor - Device1.InstalledSensors);
                        }

                        Thread.Sleep(100);
                        timeOutValue++;
                        if (timeOutValue >= 30.0)
                        {
                            timeOutNotValue = false;
                        }
                    }
                    while (timeOutNotValue);

                    if (_device1Enabled)
                    {
                        if (sensor == 0 || sensor <= Device1.InstalledSensors)
                        {
                            Device1.Sensor.DetectAccelerometerOffset_Reset();
                        }
                    }

                    if (_device2Enabled && sensor == 0)
                    {
                        Device2.Sensor.DetectAccelerometerOffset_Reset();
                    }

                    if (_device2Enabled && sensor > Device1.InstalledSensors)
                    {
                        Device2.Sensor.DetectAccelerometerOffset_Reset();
                    }
                }
                finally
                {
                    // After this reset, two rings are read index for index from 0 until a new
                    // start trigger appears. Scans buffered before the stop are dropped.
                    _dataSyncBuffer1WriteIndex = 0;
                    _dataSyncBuffer2WriteIndex = 0;
                    _dataSyncBuffer1ReadIndex = 0;
                    _dataSyncBuffer2ReadIndex = 0;
                    _dataSyncBuffer1WritePrevIndex = 0;
                    _dataSyncBuffer2WritePrevIndex = 0;
                    _dataSyncBuffer1AvailableScan = 0;
                    _dataSyncBuffer2AvailableScan = 0;

                    _startTrigger1Detected = false;
                    _stopTrigger1Detected = false;
                    _startTrigger2Detected = false;
                    _startTrigger1SyncBufferScan = 0;
                    _startTrigger2SyncBufferScan = 0;
                    _stopTrigger1SyncBufferScan = 0;
                    _startTrigger1TransferBufferDetected = false;
                    _startTrigger2TransferBufferDetected = false;

                    // Restarted with the period saved by StartCapturing, and only where capture
                    // was running on entry.
                    if (_device1Enabled)
                    {
                        if ((d1StartState))
                        {
                            Device1.Capture.StartFromSensorADC(_dataAvailableEventPeriod, false);
                        }
                    }
                    if ((_device2Enabled))
                    {
                        if ((d2StartState))
                        {
                            Device2.Capture.StartFromSensorADC(_dataAvailableEventPeriod, false);
                        }
                    }
                }
            }
        }        

        /// <summary>
        /// Starts the impedance check on the targeted receivers, polls it every 100 ms for 30
        /// rounds keeping the last reports, resets, then merges the results into a 32-entry array
        /// in system numbering. Capture is not stopped first. Example: with 16 and 8 sensors, slots
        /// 0–15 come from device 1, 16–23 from device 2, and 24–31 stay NotExecuted.
        /// </summary>
        public SensorCheckReport[] CheckElectrodeImpedance(Int32 sensor)
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (sensor == 0 || sensor <= Device1.InstalledSensors))
                {
                    Device1.Sensor.CheckElectrodeImpedance_Start(sensor);
                }

                if ((_device2Enabled) && (sensor == 0))
                {
                    Device2.Sensor.CheckElectrodeImpedance_Start(sensor);
                }

                if ((_device2Enabled) && (sensor > Device1.InstalledSensors))
                {
                    Device2.Sensor.CheckElectrodeImpedance_Start(sensor - Device1.InstalledSensors);
                }

                // Stays null when that receiver is not targeted or never returns reports, which
                // leaves its slots as NotExecuted.
                SensorCheckReport[] d1Reports = null;
                SensorCheckReport[] d2Reports = null;

                int timeOutValue = 0;
                bool timeOutNotValue = true; 
                do
                {
                    // Each round overwrites the previous reports, so only the last answer of the
                    // 30 rounds is kept.
                    if ((_device1Enabled) && (sensor == 0 || sensor <= Device1.InstalledSensors))
                    {
                        d1Reports = Device1.Sensor.CheckElectrodeImpedance_Check(sensor);
                    }

                    if ((_device2Enabled) && (sensor == 0))
                    {
                        d2Reports = Device2.Sensor.CheckElectrodeImpedance_Check(sensor);
                    }

                    if ((_device2Enabled) && (sensor > Device1.InstalledSensors))
                    {
                        d2Reports = Device2.Sensor.CheckElectrodeImpedance_Check(sensor - Device1.InstalledSensors);
                    }

                    Thread.Sleep(100);
                    timeOutValue += 1;
                    if (timeOutValue >= 30.0)
                    {
                        timeOutNotValue = false;
                    }
                } while (timeOutNotValue);

                if ((_device1Enabled) && (sensor == 0 || sensor <= Device1.InstalledSensors))
                {
                    Device1.Sensor.CheckElectrodeImpedance_Reset();
                }

                if ((_device2Enabled) && (sensor == 0))
                {
                    Device2.Sensor.CheckElectrodeImpedance_Reset();
                }

                if ((_device2Enabled) && (sensor > Device1.InstalledSensors))
                {
                    Device2.Sensor.CheckElectrodeImpedance_Reset();
                }

                SensorCheckReport[] SensorsReports = new SensorCheckReport[32];
                for (int s = 0; s < 32; s++)
                {
                    SensorsReports[s] = SensorCheckReport.NotExecuted;
                }

                // Device 1's reports fill the first N1 slots one to one.
                if ((_device1Enabled) && (d1Reports != null))
                {
                    for (int s = 0; s < Device1.InstalledSensors; s++)
                    {
                        SensorsReports[s] = d1Reports[s];
                    }
                }

                if ((_device2Enabled) && (d2Reports != null))
                {
                    for (int s = 0; s < Device2.InstalledSensors; s++)
                    {
                        // Device 2's reports are indexed locally from 0 and shifted past device
                        // 1's sensors.
                        SensorsReports[Device1.InstalledSensors + s] = d2Reports[s];
                    }
                }

                return (SensorsReports);
            }
        }        

        /// <summary>
        /// Sensor 0 lights every LED on both receivers. Any other number first switches all LEDs
        /// off on both receivers, then lights only the chosen sensor, so at most one sensor is lit
        /// afterwards. Numbers above N1 are shifted down by N1 for device 2.
        /// </summary>
        public void TurnSensorLedOn(Int32 sensor)
        {
            lock (_codeLocher)
            {
                if (sensor == 0)
                {
                    if (_device1Enabled)
                    {
                        Device1.Sensor.TurnLedOn(sensor);
                    }
                    if (_device2Enabled)
                    {
                        Device2.Sensor.TurnLedOn(sensor);
                    }
                    return;
                }
                    
                if (_device1Enabled)
                {
                    Device1.Sensor.TurnAllLedsOff();
                }

                if (_device2Enabled)
                {
                    Device2.Sensor.TurnAllLedsOff();
                }

                if (sensor <= Device1.InstalledSensors)
                {
                    if (_device1Enabled)
                    {
                        Device1.Sensor.TurnLedOn(sensor);
                    }

                    return;
                }
                
                sensor -= Device1.InstalledSensors;
                
                if (_device2Enabled)
                {
                    Device2.Sensor.TurnLedOn(sensor);
                }
            }
        }
        
        public void TurnAllSensorLedsOff()
        {
            lock (_codeLocher)
            {
                if (_device1Enabled)
                {
                    Device1.Sensor.TurnAllLedsOff();
                }

                if (_device2Enabled)
                {
                    Device2.Sensor.TurnAllLedsOff();
                }
            }
        }
        
        /// <summary>
        /// Sensor number 0 addresses every sensor of a receiver, as in TurnSensorLedOn.
        /// </summary>
        public void TurnAllSensorLedsOn()
        {
            lock (_codeLocher)
            {
                if (_device1Enabled)
                {
                    Device1.Sensor.TurnLedOn(0);
                }

                if (_device2Enabled)
                {
                    Device2.Sensor.TurnLedOn(0);
                }
            }
        }

        /// <summary>
        /// device 0 is the first receiver and 1 the second. Any other value, or a disabled
        /// receiver, throws DaqDeviceException with unableToGetDeviceRFChannel.
        /// </summary>
        public RFChannel DeviceRFChannel(int device) 
        {
            lock (_codeLocher)
            {
                if (device == 0 && _device1Enabled)
                {
                    return Device1.Sensor.DeviceRFChannel;
                }

                if (device == 1 && _device2Enabled)
                {
                    return Device2.Sensor.DeviceRFChannel;
                }
                throw new Solbevel.DaqSys.Exceptions.DaqDeviceException(Solbevel.DaqSys.Exceptions.DaqDeviceExceptionType.unableToGetDeviceRFChannel, Solbevel.DaqSysInterface.DeviceError.DeviceNotConnected);
            }
        }

        /// <summary>
        /// Changes the receiver's own channel. Invalid device numbers and disabled receivers are
        /// ignored without an error.
        /// </summary>
        public void ChangeDeviceRFChannel(RFChannel rfChannel, int device) 
        {
            lock (_codeLocher)
            {
                if (device == 0 && _device1Enabled)
                {
                    Device1.Sensor.ChangeDeviceRFChannel(rfChannel);
                }

                if (device == 1 && _device2Enabled)
                {
                    Device2.Sensor.ChangeDeviceRFChannel(rfChannel);
                }
            }
        }

        /// <summary>
        /// Same device selection as ChangeDeviceRFChannel, but it calls the sensors' channel change
        /// on that receiver.
        /// </summary>
        public void ChangeSensorsRFChannel(RFChannel rfChannel, int device) 
        {
            lock (_codeLocher)
            {
                if (device == 0 && _device1Enabled)
                {
                    Device1.Sensor.ChangeSensorsRFChannel(rfChannel);
                }

                if (device == 1 && _device2Enabled)
                {
                    Device2.Sensor.ChangeSensorsRFChannel(rfChannel);
                }
            }
        }

        /// <summary>
        /// Every sensor memory call first rejects any setup that contains an enabled SolbevelLight
        /// receiver, then acts through device 1 alone, even when two receivers are present. The
        /// timeout is passed on in seconds unchanged.
        /// </summary>
        public void StartSensorMemoryRecording(int timeOut_sec)
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (Device1.Type == DeviceType.SolbevelLight) ||
                    (_device2Enabled) && (Device2.Type == DeviceType.SolbevelLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording,
                                                    DeviceError.FeatureNotSupportedByTheDevice);
                }

                if (_device1Enabled)
                {
                    Device1.Sensor.StartMemoryRecording(timeOut_sec);
                }
            }
        }

        /// <summary>
        /// Same rejection rule and device 1 routing as StartSensorMemoryRecording.
        /// </summary>
        public void StopSensorMemoryRecording()
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (Device1.Type == DeviceType.SolbevelLight) ||
                    (_device2Enabled) && (Device2.Type == DeviceType.SolbevelLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording,
                                                    DeviceError.FeatureNotSupportedByTheDevice);
                }

                if (_device1Enabled)
                {
                    Device1.Sensor.StopMemoryRecording();
                }
            }
        }

        /// <summary>
        /// The sensor number goes to device 1 unchanged, with no shift for device 2 sensors.
        /// </summary>
        public void ClearSensorMemory(int sensor)
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (Device1.Type == DeviceType.SolbevelLight) ||
                    (_device2Enabled) && (Device2.Type == DeviceType.SolbevelLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToClearSensorMemory,
                                                    DeviceError.FeatureNotSupportedByTheDevice);
                }

                if (_device1Enabled)
                {
                    Device1.Sensor.ClearMemory(sensor);
                }
            }
        }

        /// <summary>
        /// Same rule as ClearSensorMemory: rejected with any SolbevelLight receiver, otherwise sent
        /// to device 1 unshifted.
        /// </summary>
        public void FormatSensorMemory(int sensor)
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (Device1.Type == DeviceType.SolbevelLight) ||
                    (_device2Enabled) && (Device2.Type == DeviceType.SolbevelLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory,
                                                    DeviceError.FeatureNotSupportedByTheDevice);
                }

                if (_device1Enabled)
                {
                    Device1.Sensor.FormatMemory(sensor);
                }
            }
        }

        /// <summary>
        /// Stops running receivers, calibrates the IMU offset on the targeted sensors, waits a
        /// fixed 5 s, runs ForceImuSensorReconfig, then resets the rings and restarts what was
        /// running. Progress assumes 2000 ms per enabled receiver, plus 5000 ms of waiting, plus
        /// 2000 ms of reconfiguration. Example with both receivers and sensor 0: the total is 11000
        /// ms. Progress reads 18% after device 1 and 36% after device 2, steps from 45% to 81% over
        /// the five seconds, and reaches 100% after reconfiguration.
        /// </summary>
        public void CalibrateSensorImuOffset(int sensor)
        {
            lock (_codeLocher)
            {
                // Capturing is taken to mean capture is running, as in StartCapturing. These flags
                // decide which receivers are restarted at the end.
                bool d1StartState = Device1.State == DeviceState.Capturing;
                bool d2StartState = Device2.State == DeviceState.Capturing;

                if ((_device1Enabled) && (d1StartState))
                {
                    Device1.Capture.StopFromSensorADC(false);
                }
                if ((_device2Enabled) && (d2StartState))
                {
                    Device2.Capture.StopFromSensorADC(false);
                }

                // The totals are reset on every call, so progress from an earlier process never
                // carries over.
                _imuOffsetAndMpSaveProcessLen_ms = 0;
                _imuOffsetAndMpSaveProcessCurrLen_ms = 0;
                if (_device1Enabled)
                {
                    _imuOffsetAndMpSaveProcessLen_ms += 2000;
                }
                if (_device2Enabled)
                {
                    _imuOffsetAndMpSaveProcessLen_ms += 2000;
                }
                _imuOffsetAndMpSaveProcessLen_ms += 5000;
                _imuOffsetAndMpSaveProcessLen_ms += 2000;

                try
                {
                    if (_device1Enabled)
                    {
                        if (sensor == 0 || sensor <= Device1.InstalledSensors)
                        {
                            Device1.Sensor.CalibrateImuOffset(sensor);
                            _imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                            GenerateProcProgressEvent();
                        }
                    }

                    if (_device2Enabled && sensor == 0)
                    {
                        Device2.Sensor.CalibrateImuOffset(sensor);
                        _imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                        GenerateProcProgressEvent();
                    }

                    if (_device2Enabled && sensor > Device1.InstalledSensors)
                    {
                        Device2.Sensor.CalibrateImuOffset(sensor - Device1.InstalledSensors);
                        _imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                        GenerateProcProgressEvent();
                    }
                }
                finally
                {
                    // The wait and the reconfiguration sit in finally, so they run even when a
                    // calibration call throws. The exception then propagates after capture has
                    // been restarted.
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(1000);
                        _imuOffsetAndMpSaveProcessCurrLen_ms += 1000;
                        GenerateProcProgressEvent();
                    }

                    // Receives the system sensor number. ForceImuSensorReconfig does its own
                    // routing between the two receivers.
                    ForceImuSensorReconfig(sensor);
                    _imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                    GenerateProcProgressEvent();

                    _dataSyncBuffer1WriteIndex = 0;
                    _dataSyncBuffer2WriteIndex = 0;
                    _dataSyncBuffer1ReadIndex = 0;
                    _dataSyncBuffer2ReadIndex = 0;
                    _dataSyncBuffer1WritePrevIndex = 0;
                    _dataSyncBuffer2WritePrevIndex = 0;
                    _dataSyncBuffer1AvailableScan = 0;
                    _dataSyncBuffer2AvailableScan = 0;

                    _startTrigger1Detected = false;
                    _stopTrigger1Detected = false;
                    _startTrigger2Detected = false;
                    _startTrigger1SyncBufferScan = 0;
                    _startTrigger2SyncBufferScan = 0;
                    _stopTrigger1SyncBufferScan = 0;
                    _startTrigger1TransferBufferDetected = false;
                    _startTrigger2TransferBufferDetected = false;

                    if (_device1Enabled)
                    {
                        if ((d1StartState))
                        {
                            Device1.Capture.StartFromSensorADC(_dataAvailableEventPeriod, false);
                        }
                    }
                    if (_device2Enabled)
                    {
                        if ((d2StartState))
                        {
                            Device2.Capture.StartFromSensorADC(_dataAvailableEventPeriod, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same stop, progress, wait, reconfiguration and restart sequence as
        /// CalibrateSensorImuOffset, with the gyroscope offset calibration as the device call.
        /// </summary>
        public void CalibrateGyroscopeOffset(int sensor)
        {
            lock (_codeLocher)
            {
                bool d1StartState = Device1.State == DeviceState.Capturing;
                bool d2StartState = Device2.State == DeviceState.Capturing;

                if ((_device1Enabled) && (d1StartState))
                {
                    Device1.Capture.StopFromSensorADC(false);
                }
                if ((_device2Enabled) && (d2StartState))
                {
                    Device2.Capture.StopFromSensorADC(false);
                }

                _imuOffsetAndMpSaveProcessLen_ms = 0;
                _imuOffsetAndMpSaveProcessCurrLen_ms = 0;
                if (_device1Enabled)
                {
                    _imuOffsetAndMpSaveProcessLen_ms += 2000;
                }
                if (_device2Enabled)
                {
                    _imuOffsetAndMpSaveProcessLen_ms += 2000;
                }
                _imuOffsetAndMpSaveProcessLen_ms += 5000;
                _imuOffsetAndMpSaveProcessLen_ms += 2000;

                try
                {
                    if (_device1Enabled)
                    {
                        if (sensor == 0 || sensor <= Device1.InstalledSensors)
                        {
                            Device1.Sensor.CalibrateGyroOffset(sensor);
                            _imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                            GenerateProcProgressEvent();
                        }
                    }

                    if (_device2Enabled && sensor == 0)
                    {
                        Device2.Sensor.CalibrateGyroOffset(sensor);
                        _imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                        GenerateProcProgressEvent();
                    }

                    if (_device2Enabled && sensor > Device1.InstalledSensors)
                    {
                        Device2.Sensor.CalibrateGyroOffset(sensor - Device1.InstalledSensors);
                        _imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                        GenerateProcProgressEvent();
                    }
                }
                finally
                {
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(1000);
                        _imuOffsetAndMpSaveProcessCurrLen_ms += 1000;
                        GenerateProcProgressEvent();
                    }

                    ForceImuSensorReconfig(sensor);
                    _imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                    GenerateProcProgressEvent();

                    _dataSyncBuffer1WriteIndex = 0;
                    _dataSyncBuffer2WriteIndex = 0;
                    _dataSyncBuffer1ReadIndex = 0;
                    _dataSyncBuffer2ReadIndex = 0;
                    _dataSyncBuffer1WritePrevIndex = 0;
                    _dataSyncBuffer2WritePrevIndex = 0;
                    _dataSyncBuffer1AvailableScan = 0;
                    _dataSyncBuffer2AvailableScan = 0;

                    _startTrigger1Detected = false;
                    _stopTrigger1Detected = false;
                    _startTrigger2Detected = false;
                    _startTrigger1SyncBufferScan = 0;
                    _startTrigger2SyncBufferScan = 0;
                    _stopTrigger1SyncBufferScan = 0;
                    _startTrigger1TransferBufferDetected = false;
                    _startTrigger2TransferBufferDetected = false;

                    if (_device1Enabled)
                    {
                        if ((d1StartState))
                        {
                            Device1.Capture.StartFromSensorADC(_dataAvailableEventPeriod, false);
                        }
                    }
                    if ((_device2Enabled))
                    {
                        if ((d2StartState))
                        {
                            Device2.Capture.StartFromSensorADC(_dataAvailableEventPeriod, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same stop, reset and restart frame as the calibrations, but without the 5 s
        /// wait. The total is 2000 ms per enabled receiver plus 2000 ms for reconfiguration.
        /// Example with both receivers and sensor 0: progress reads 33% after device 1, 66% after
        /// device 2, and 100% after reconfiguration.
        /// </summary>
        public void SaveMPStatus(int sensor)
        {
            lock (_codeLocher)
            {
                bool d1StartState = Device1.State == DeviceState.Capturing;
                bool d2StartState = Device2.State == DeviceState.Capturing;

                if ((_device1Enabled) && (d1StartState))
                {
                    Device1.Capture.StopFromSensorADC(false);
                }
                if ((_device2Enabled) && (d2StartState))
                {
                    Device2.Capture.StopFromSensorADC(false);
                }

                _imuOffsetAndMpSaveProcessLen_ms = 0;
                _imuOffsetAndMpSaveProcessCurrLen_ms = 0;
                if (_device1Enabled)
                {
                    _imuOffsetAndMpSaveProcessLen_ms += 2000;
                }
                if (_device2Enabled)
                {
                    _imuOffsetAndMpSaveProcessLen_ms += 2000;
                }
                _imuOffsetAndMpSaveProcessLen_ms += 2000;

                try
                {
                    if (_device1Enabled)
                    {
                        if (sensor == 0 || sensor <= Device1.InstalledSensors)
                        {
                            Device1.Sensor.SaveMPStatus(sensor);
                            _imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                            GenerateProcProgressEvent();
                        }
                    }

                    if (_device2Enabled && sensor == 0)
                    {
                        Device2.Sensor.SaveMPStatus(sensor);
                        _imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                        GenerateProcProgressEvent();
                    }

                    if (_device2Enabled && sensor > Device1.InstalledSensors)
                    {
                        Device2.Sensor.SaveMPStatus(sensor - Device1.InstalledSensors);
                        _imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                        GenerateProcProgressEvent();
                    }
                }
                finally
                {
                    // Reconfiguration still runs when the save throws, and its 2000 ms step
                    // completes the progress.
                    ForceImuSensorReconfig(sensor);
                    _imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                    GenerateProcProgressEvent();

                    _dataSyncBuffer1WriteIndex = 0;
                    _dataSyncBuffer2WriteIndex = 0;
                    _dataSyncBuffer1ReadIndex = 0;
                    _dataSyncBuffer2ReadIndex = 0;
                    _dataSyncBuffer1WritePrevIndex = 0;
                    _dataSyncBuffer2WritePrevIndex = 0;
                    _dataSyncBuffer1AvailableScan = 0;
                    _dataSyncBuffer2AvailableScan = 0;

                    _startTrigger1Detected = false;
                    _stopTrigger1Detected = false;
                    _startTrigger2Detected = false;
                    _startTrigger1SyncBufferScan = 0;
                    _startTrigger2SyncBufferScan = 0;
                    _stopTrigger1SyncBufferScan = 0;
                    _startTrigger1TransferBufferDetected = false;
                    _startTrigger2TransferBufferDetected = false;

                    if (_device1Enabled)
                    {
                        if ((d1StartState))
                        {
                            Device1.Capture.StartFromSensorADC(_dataAvailableEventPeriod, false);
                        }
                    }
                    if ((_device2Enabled))
                    {
                        if ((d2StartState))
                        {
                            Device2.Capture.StartFromSensorADC(_dataAvailableEventPeriod, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts elapsed time over total time into an integer percentage, clamped to 0–100 and
        /// truncated rather than rounded. A total of 0 means no process is set up, and nothing is
        /// raised.
        /// </summary>
        private void GenerateProcProgressEvent()
        {
            if (_imuOffsetAndMpSaveProcessLen_ms == 0)
            {
                return;
            }

            // Example: 9000 of 11000 gives 81.8, reported as 81.
            double progInPercentLocal = ((double)_imuOffsetAndMpSaveProcessCurrLen_ms / (double)_imuOffsetAndMpSaveProcessLen_ms) * 100.0;
            if (progInPercentLocal > 100.0)
            {
                progInPercentLocal = 100.0;
            }
            if (progInPercentLocal < 0.0)
            {
                progInPercentLocal = 0.0;
            }
            if (ProcessProgressChanged != null)
            {
                ProcProgressEventArgs procProgressEventArgs = new ProcProgressEventArgs()
                {
                    ProgressInPercent = (int)(progInPercentLocal),
                };

                ProcessProgressChanged(this, procProgressEventArgs);
            }
        }

        /// <summary>
        /// Reads the configuration of every installed sensor (1-based numbers) on both receivers.
        /// Each targeted sensor is then written a configuration with its accelerometer full scale
        /// moved one step: 2G→4G, 4G→8G, 8G→16G and 16G→8G. After a 2 s wait the original values
        /// are written back, so every targeted sensor receives two different configurations in a
        /// row and ends on its original settings. Sensor 0 targets all sensors on both receivers;
        /// other numbers use the usual N1 split.
        /// </summary>
        private void ForceImuSensorReconfig(int sensor)
        {
            // The snapshots are indexed from 0, one slot per installed sensor, while the
            // configuration calls use s + 1.
            ISensorConfiguration[] d1SensorConfig = new ISensorConfiguration[32];
            ISensorConfiguration[] d2SensorConfig = new ISensorConfiguration[32];

            if (_device1Enabled)
            {
                for (int s = 0; s < Device1.InstalledSensors; s++)
                {
                    d1SensorConfig[s] = Device1.Sensor.Configuration(s + 1);
                }
            }
            if (_device2Enabled)
            {
                for (int s = 0; s < Device2.InstalledSensors; s++)
                {
                    d2SensorConfig[s] = Device2.Sensor.Configuration(s + 1);
                }
            }

            // One object is reused for every write. Only gyroscope full scale, sensor type and
            // accelerometer full scale are set; other properties keep what the SensorConfiguration
            // constructor gives them.
            ISensorConfiguration sensorConfig = new SensorConfiguration();

            if (_device1Enabled)
            {
                if (sensor == 0)
                {
                    for (int s = 0; s < Device1.InstalledSensors; s++)
                    {
                        sensorConfig.GyroscopeFullScale = d1SensorConfig[s].GyroscopeFullScale;
                        sensorConfig.SensorType = d1SensorConfig[s].SensorType;
                        // 16G has no larger step, so it goes down to 8G. Each listed value
                        // therefore maps to a different one.
                        switch (d1SensorConfig[s].AccelerometerFullScale)
                        {
                            case AccelerometerFullScale.g_2:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_4;
                                break;
                            case AccelerometerFullScale.g_4:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                                break;
                            case AccelerometerFullScale.g_8:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_16;
                                break;
                            case AccelerometerFullScale.g_16:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                                break;
                        }
                        Device1.Sensor.Configure(sensorConfig, s + 1);
                    }
                }

                // A single sensor on device 1 uses snapshot slot sensor − 1 and is configured by
                // its own number.
                if (sensor > 0 && sensor <= Device1.InstalledSensors)
                {
                    sensorConfig.GyroscopeFullScale = d1SensorConfig[sensor - 1].GyroscopeFullScale;
                    sensorConfig.SensorType = d1SensorConfig[sensor - 1].SensorType;
                    switch (d1SensorConfig[sensor - 1].AccelerometerFullScale)
                    {
                        case AccelerometerFullScale.g_2:
                            sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_4;
                            break;
                        case AccelerometerFullScale.g_4:
                            sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                            break;
                        case AccelerometerFullScale.g_8:
                            sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_16;
                            break;
                        case AccelerometerFullScale.g_16:
                            sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                            break;
                    }
                    Device1.Sensor.Configure(sensorConfig, sensor);
                }
            }

            if (_device2Enabled)
            {
                if (sensor == 0)
                {
                    for (int s = 0; s < Device2.InstalledSensors; s++)
                    {
                        sensorConfig.GyroscopeFullScale = d2SensorConfig[s].GyroscopeFullScale;
                        sensorConfig.SensorType = d2SensorConfig[s].SensorType;
                        switch (d2SensorConfig[s].AccelerometerFullScale)
                        {
                            case AccelerometerFullScale.g_2:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_4;
                                break;
                            case AccelerometerFullScale.g_4:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                                break;
                            case AccelerometerFullScale.g_8:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_16;
                                break;
                            case AccelerometerFullScale.g_16:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                                break;
                        }
                        Device2.Sensor.Configure(sensorConfig, s + 1);
                    }
                }
                // The index sensor − N1 − 1 turns the system number into device 2's 0-based slot.
                // Example: N1 = 16 and sensor 18 give slot 1, which is configured as device 2
                // sensor 2.
                if (sensor > 0 && sensor > Device1.InstalledSensors)
                {
                    sensorConfig.GyroscopeFullScale = d2SensorConfig[sensor - Device1.InstalledSensors - 1].GyroscopeFullScale;
                    sensorConfig.SensorType = d2SensorConfig[sensor - Device1.InstalledSensors - 1].SensorType;
                    switch (d2SensorConfig[sensor - Device1.InstalledSensors - 1].AccelerometerFullScale)
                    {
                        case AccelerometerFullScale.g_2:
                            sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_4;
                            break;
                        case AccelerometerFullScale.g_4:
                            sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                            break;
                        case AccelerometerFullScale.g_8:
                            sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_16;
                            break;
                        case AccelerometerFullScale.g_16:
                            sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                            break;
                    }
                    Device2.Sensor.Configure(sensorConfig, sensor - Device1.InstalledSensors);
                }
            }

            // Leaves the sensors 2 s on the altered setting before the originals are written back.
            // The callers count this as the 2000 ms reconfiguration step.
            Thread.Sleep(2000);

            // Restores the snapshotted accelerometer full scale together with the gyroscope full
            // scale and sensor type.
            if (_device1Enabled)
            {
                if (sensor == 0)
                {
                    for (int s = 0; s < Device1.InstalledSensors; s++)
                    {
                        sensorConfig.AccelerometerFullScale = d1SensorConfig[s].AccelerometerFullScale;
                        sensorConfig.GyroscopeFullScale = d1SensorConfig[s].GyroscopeFullScale;
                        sensorConfig.SensorType = d1SensorConfig[s].SensorType;
                        Device1.Sensor.Configure(sensorConfig, s + 1);
                    }
                }

                if (sensor > 0 && sensor <= Device1.InstalledSensors)
                {
                    sensorConfig.AccelerometerFullScale = d1SensorConfig[sensor - 1].AccelerometerFullScale;
                    sensorConfig.GyroscopeFullScale = d1SensorConfig[sensor - 1].GyroscopeFullScale;
                    sensorConfig.SensorType = d1SensorConfig[sensor - 1].SensorType;
                    Device1.Sensor.Configure(sensorConfig, sensor);
                }
            }

            if (_device2Enabled)
            {
                if (sensor == 0)
                {
                    for (int s = 0; s < Device2.InstalledSensors; s++)
                    {
                        sensorConfig.AccelerometerFullScale = d2SensorConfig[s].AccelerometerFullScale;
                        sensorConfig.GyroscopeFullScale = d2SensorConfig[s].GyroscopeFullScale;
                        sensorConfig.SensorType = d2SensorConfig[s].SensorType;
                        Device2.Sensor.Configure(sensorConfig, s + 1);
                    }
                }
                if (sensor > 0 && sensor > Device1.InstalledSensors)
                {
                    sensorConfig.AccelerometerFullScale = d2SensorConfig[sensor - Device1.InstalledSensors - 1].AccelerometerFullScale;
                    sensorConfig.GyroscopeFullScale = d2SensorConfig[sensor - Device1.InstalledSensors - 1].GyroscopeFullScale;
                    sensorConfig.SensorType = d2SensorConfig[sensor - Device1.InstalledSensors - 1].SensorType;
                    Device2.Sensor.Configure(sensorConfig, sensor - Device1.InstalledSensors);
                }
            }
        }
        #endregion

        #region SensorMemory
        /// <summary>
        /// Starts a full memory read on device 1. The second argument is true only in the selective
        /// read below, which also passes a trial index.
        /// </summary>
        public void StartSensorMemoryReading()
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (Device1.Type == DeviceType.SolbevelLight) ||
                    (_device2Enabled) && (Device2.Type == DeviceType.SolbevelLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading,
                                                    DeviceError.FeatureNotSupportedByTheDevice);
                }

                if (_device1Enabled)
                {
                    Device1.Capture.StartFromSensorMemory(false, false, 0);
                }
            }
        }

        /// <summary>
        /// trial is given 1-based and passed on 0-based. The memory status is queried and 200 ms
        /// allowed to pass before reading starts; the status result itself is not used here.
        /// </summary>
        public void StartSensorSelectiveMemoryReading(int trial)
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (Device1.Type == DeviceType.SolbevelLight) ||
                    (_device2Enabled) && (Device2.Type == DeviceType.SolbevelLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading,
                                                    DeviceError.FeatureNotSupportedByTheDevice);
                }
                if (_device1Enabled)
                {
                    Device1.Capture.SensorsMemoryStatus();
                    Thread.Sleep(200);
                    Device1.Capture.StartFromSensorMemory(false, true, trial - 1);
                }
            }
        }

        /// <summary>
        /// Stops the sensors' memory reading first, then the capture path that receives the data.
        /// </summary>
        public void StopSensorMemoryReading()
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (Device1.Type == DeviceType.SolbevelLight) ||
                    (_device2Enabled) && (Device2.Type == DeviceType.SolbevelLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading,
                                                    DeviceError.FeatureNotSupportedByTheDevice);
                }

                if (_device1Enabled)
                {
                    Device1.Sensor.StopMemoryReading();
                    Device1.Capture.StopFromSensorMemory(false);
                }
            }
        }

        /// <summary>
        /// Returns null when device 1 is disabled. Device 2 is never asked.
        /// </summary>
        public ISensorMemoryStatus SensorsMemoryStatus()
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (Device1.Type == DeviceType.SolbevelLight) ||
                        (_device2Enabled) && (Device2.Type == DeviceType.SolbevelLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorMemoryStatus,
                                                    DeviceError.FeatureNotSupportedByTheDevice);
                }

                if (_device1Enabled)
                {
                    return Device1.Capture.SensorsMemoryStatus();
                }
            }

            return null;
        }

        /// <summary>
        /// Merges both receivers' sensor information into 32 slots in system order. Every slot from
        /// the combined count upward is filled with a placeholder marked InfoAvailable = false,
        /// with all versions 0.0. Example: 16 + 8 sensors give data in slots 0–23 and placeholders
        /// in 24–31.
        /// </summary>
        public ISensorInfoData[] SensorsInfoData()
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (Device1.Type == DeviceType.SolbevelLight) ||
                        (_device2Enabled) && (Device2.Type == DeviceType.SolbevelLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorInfo,
                                                    DeviceError.FeatureNotSupportedByTheDevice);
                }

                ISensorInfoData[] d1SensorInfoData = null;
                ISensorInfoData[] d2SensorInfoData = null;

                if (_device1Enabled)
                {
                    d1SensorInfoData = Device1.Capture.SensorsInfoData();
                }
                if (_device2Enabled)
                {
                    d2SensorInfoData = Device2.Capture.SensorsInfoData();
                }

                ISensorInfoData[] allSensorInfo = new ISensorInfoData[32];
                int s = 0;

                if ((_device1Enabled) && (d1SensorInfoData != null))
                {
                    for (int deviceLocalSensor = 0; deviceLocalSensor < Device1.InstalledSensors; deviceLocalSensor++)
                    {
                        allSensorInfo[deviceLocalSensor] = d1SensorInfoData[deviceLocalSensor];
                    }
                    // s counts the filled slots, so the placeholder loop starts right after them.
                    s = Device1.InstalledSensors;
                }

                if ((_device2Enabled) && (d2SensorInfoData != null))
                {
                    for (int deviceLocalSensor = 0; deviceLocalSensor < Device2.InstalledSensors; deviceLocalSensor++)
                    {
                        allSensorInfo[Device1.InstalledSensors + deviceLocalSensor] = d2SensorInfoData[deviceLocalSensor];
                    }
                    s += Device2.InstalledSensors;
                }

                for (int i = s; i < 32; i++)
                {
                    allSensorInfo[i] = new SensorInfoData() 
                    { 
                        FirmwareVersion_N = new Version(0,0), 
                        FirmwareVersion_T = new Version(0,0), 
                        HardwareVersion = new Version(0,0), 
                        InfoAvailable = false 
                    }; 
                }

                return (allSensorInfo);
            }
        }

        /// <summary>
        /// Device 1 only, after the SolbevelLight rejection shared by all memory calls.
        /// </summary>
        public void EnableSensorMemoryMode()
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (Device1.Type == DeviceType.SolbevelLight) ||
                        (_device2Enabled) && (Device2.Type == DeviceType.SolbevelLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensorMemoryMode,
                                                    DeviceError.FeatureNotSupportedByTheDevice);
                }

                if (_device1Enabled)
                {
                    Device1.Sensor.EnableSensorMemoryMode();
                }
            }
        }

        /// <summary>
        /// Mirror of EnableSensorMemoryMode: same rejection rule, device 1 only.
        /// </summary>
        public void DisableSensorMemoryMode()
        {
            lock (_codeLocher)
            {
                if ((_device1Enabled) && (Device1.Type == DeviceType.SolbevelLight) ||
                        (_device2Enabled) && (Device2.Type == DeviceType.SolbevelLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorMemoryMode,
                                                    DeviceError.FeatureNotSupportedByTheDevice);
                }
                if (_device1Enabled)
                {
                    Device1.Sensor.DisableSensorMemoryMode();
                }
            }
        }
        #endregion

        #endregion

        #region Event/handlers 31

        #region Event/handlers publishers
        /// <summary>
        /// Raised only while not disposing. DataAvailable is raised inside the data-handler lock,
        /// so a slow subscriber also holds up the other receiver's packets.
        /// </summary>
        public event EventHandler<DeviceStateChangedEventArgs> StateChanged;
        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        public event EventHandler<SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;
        #endregion

        #region Event/handlers subscribers
        /// <summary>
        /// Appends one packet from device 1 to ring 1, then synchronizes. Trigger positions are
        /// stored as ring indices rather than packet offsets, so the synchronizer can recognise
        /// them when its read index gets there. Only sensor rows 0–15 and both foot switches are
        /// copied. Lost-packet counts and the transfer rate are overwritten with the packet's
        /// latest values rather than summed.
        /// </summary>
        internal void DataAvailableHandler1(Object sender, DataAvailableEventArgs e)
        {
            lock (_dataAvailableHandlersLocher)
            {
                for (int s = 0; s < e.ScanNumber; s++)
                {
                    // Recorded before this scan is written, so the stored index is the ring slot
                    // holding the trigger scan itself.
                    if ((e.StartTriggerDetected) && (s == e.StartTriggerScan))
                    {
                        _startTrigger1SyncBufferScan = _dataSyncBuffer1WriteIndex;
                        _startTrigger1Detected = true;
                    }

                    if ((e.StopTriggerDetected) && (s == e.StopTriggerScan))
                    {
                        _stopTrigger1SyncBufferScan = _dataSyncBuffer1WriteIndex;
                        _stopTrigger1Detected = true;
                    }

                    for (int i = 0; i < 16; i++)
                    {
                        _dataSyncBuffer1.Samples[i, _dataSyncBuffer1WriteIndex] = e.Samples[i, s];
                        for (int j = 0; j < 4; j++)
                        {
                            _dataSyncBuffer1.ImuSamples[i, j, _dataSyncBuffer1WriteIndex] = e.ImuSamples[i, j, s];
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            _dataSyncBuffer1.AccelerometerSamples[i, j, _dataSyncBuffer1WriteIndex] = e.AccelerometerSamples[i, j, s];
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            _dataSyncBuffer1.GyroscopeSamples[i, j, _dataSyncBuffer1WriteIndex] = e.GyroscopeSamples[i, j, s];
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            _dataSyncBuffer1.MagnetometerSamples[i, j, _dataSyncBuffer1WriteIndex] = e.MagnetometerSamples[i, j, s];
                        }
                        _dataSyncBuffer1.SensorStates[i, _dataSyncBuffer1WriteIndex] = e.SensorStates[i, s];
                    }

                    // Only ring 1 stores sync samples, and the synchronizer reads them from here
                    // alone.
                    _dataSyncBuffer1.SyncSamples[_dataSyncBuffer1WriteIndex] = e.SyncSamples[s];
                    for (int j = 0; j < 2; j++)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            _dataSyncBuffer1.FootSwRawSamples[j, i, _dataSyncBuffer1WriteIndex] = e.FootSwRawSamples[j, i, s];
                        }

                        _dataSyncBuffer1.FootSwSamples[j, _dataSyncBuffer1WriteIndex] = e.FootSwSamples[j, s];
                        _dataSyncBuffer1.FootSwSensorStates[j, _dataSyncBuffer1WriteIndex] = e.FootSwSensorStates[j, s];
                    }

                    // Wraps at 20000. Overrun is not checked here but later, in
                    // SynchronizeDataFromDevices, through the available-scan count.
                    _dataSyncBuffer1WriteIndex += 1;
                    if (_dataSyncBuffer1WriteIndex == 20000)
                    {
                        _dataSyncBuffer1WriteIndex = 0;
                    }
                }

                for (int i = 0; i < 16; i++)
                {
                    _dataSyncBuffer1.SensorRFLostPackets[i] = e.SensorRFLostPackets[i];
                }
                _dataSyncBuffer1.SensorUSBLostPackets = e.USBLostPackets;
                _dataSyncBuffer1.DataTransferRate = e.DataTransferRate;
                // Runs inside the handler lock, so ring 2 cannot change while ring 1's new scans
                // are being combined.
                SynchronizeDataFromDevices();
            }
        }
        /// <summary>
        /// Copies a memory packet from device 1 into 32-row arrays, with rows 0–15 from the packet
        /// and rows 16–31 set to zero. Per-sensor lost packets are widened the same way. The packet
        /// is re-raised with all trial, progress and error fields passed through. This path uses
        /// neither the ring buffers nor either lock.
        /// </summary>
        internal void SensorMemoryDataAvailableHandler1(Object sender, SensorMemoryDataAvailableEventArgs e)
        {
            float[,] samples1 = new float[32, e.SamplesNumber];
            float[,,] imuSamples1 = new float[32, 4, e.SamplesNumber];
            float[,,] accelerometerSamples1 = new float[32, 3, e.SamplesNumber];
            float[,,] gyroscopeSamples1 = new float[32, 3, e.SamplesNumber];
            float[,,] magnetometerSamples1 = new float[32, 3, e.SamplesNumber];
            float[,] footSwSamples1 = new float[2, e.SamplesNumber];
            float[,,] footSwRawSamples1 = new float[2, 4, e.SamplesNumber];
            Int16[,] sensorStates1 = new Int16[32, e.SamplesNumber];
            Int16[,] footSwSensorStates1 = new Int16[2, e.SamplesNumber];

            int[] lostPackets = new int[32];
            for (int t = 0; t < e.SamplesNumber; t++)
            {
                for (int i = 0; i < 32; i++)
                {
                    if (i < 16)
                    {
                        samples1[i, t] = e.Samples[i, t];
                        sensorStates1[i, t] = e.SensorStates[i, t];
                        for (int j = 0; j < 4; j++)
                        {
                            imuSamples1[i, j, t] = e.ImuSamples[i, j, t];
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            accelerometerSamples1[i, j, t] = e.AccelerometerSamples[i, j, t];
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            gyroscopeSamples1[i, j, t] = e.GyroscopeSamples[i, j, t];
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            magnetometerSamples1[i, j, t] = e.MagnetometerSamples[i, j, t];
                        }
                    }
                    else
                    {
                        samples1[i, t] = 0.0f;
                        sensorStates1[i, t] = (Int16)0;
                        for (int j = 0; j < 4; j++)
                        {
                            imuSamples1[i, j, t] = 0.0f;
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            accelerometerSamples1[i, j, t] = 0.0f;
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            gyroscopeSamples1[i, j, t] = 0.0f;
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            magnetometerSamples1[i, j, t] = 0.0f;
                        }
                    }
                }
                for (int j = 0; j < 2; j++)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        footSwRawSamples1[j, i, t] = e.FootSwRawSamples[j, i, t];
                    }

                    footSwSamples1[j, t] = e.FootSwSamples[j, t];
                    footSwSensorStates1[j, t] = e.FootSwSensorStates[j, t];
                }
            }

            // Widened to 32 entries like the sample arrays, with sensors 16–31 reporting 0.
            for (int i = 0; i < 32; i++)
            {
                if (i < 16)
                {
                    lostPackets[i] = e.SensorLostPackets[i];
                }
                else
                {
                    lostPackets[i] = 0;
                }
            }

            SensorMemoryDataAvailableEventArgs SenilGroupDataAvailableEventArgs = new SensorMemoryDataAvailableEventArgs()
            {
                SamplesNumber = e.SamplesNumber,

                Samples = samples1,
                ImuSamples = imuSamples1,
                AccelerometerSamples = accelerometerSamples1,
                GyroscopeSamples = gyroscopeSamples1,
                MagnetometerSamples = magnetometerSamples1,
                SensorStates = sensorStates1,

                FootSwSamples = footSwSamples1,
                FootSwRawSamples = footSwRawSamples1,
                FootSwSensorStates = footSwSensorStates1,

                TrialEnd = e.TrialEnd,
                SavedTrialsNumber = e.SavedTrialsNumber,

                TransferredSamplesInPercent = e.TransferredSamplesInPercent,
                CurrentTrialTransferredSamplesInPercent = e.CurrentTrialTransferredSamplesInPercent,

                CurrentTrial = e.CurrentTrial,
                DataTransferRate = e.DataTransferRate,
                LostPackets = e.LostPackets,
                SensorLostPackets = lostPackets,
                ErrorCode = e.ErrorCode
            };

            // Forwarded only while not disposing, on the thread that delivered the device event.
            if ((SensorMemoryDataAvailable != null) && (!IsDisposing))
            {
                SensorMemoryDataAvailable(this, SenilGroupDataAvailableEventArgs);
            }
        }
        /// <summary>
        /// Recomputes the combined state on any device 1 state change. StateChanged is raised only
        /// when the result differs from the cached value, so a change that leaves the combined
        /// state the same stays silent.
        /// </summary>
        internal void StateChangedHandler1(Object sender, DeviceStateChangedEventArgs e)
        {
            DeviceState newDaqDeviceState = GetDaqDeviceState();
            if (_daqDeviceState != newDaqDeviceState)
            {
                _daqDeviceState = newDaqDeviceState;
                if ((StateChanged != null) && (!IsDisposing))
                {
                    StateChanged(this, new DeviceStateChangedEventArgs(_daqDeviceState));
                }
            }
        }

        /// <summary>
        /// Device 2's counterpart of DataAvailableHandler1, writing into ring 2. It records only
        /// start triggers and stores no sync samples, because the synchronizer takes stop triggers
        /// and sync samples from ring 1.
        /// </summary>
        internal void DataAvailableHandler2(Object sender, DataAvailableEventArgs e)
        {
            lock (_dataAvailableHandlersLocher)
            {
                for (int s = 0; s < e.ScanNumber; s++)
                {
                    if ((e.StartTriggerDetected) && (s == e.StartTriggerScan))
                    {
                        _startTrigger2SyncBufferScan = _dataSyncBuffer2WriteIndex;
                        _startTrigger2Detected = true;
                    }

                    for (int i = 0; i < 16; i++)
                    {
                        _dataSyncBuffer2.Samples[i, _dataSyncBuffer2WriteIndex] = e.Samples[i, s];
                        for (int j = 0; j < 4; j++)
                        {
                            _dataSyncBuffer2.ImuSamples[i, j, _dataSyncBuffer2WriteIndex] = e.ImuSamples[i, j, s];
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            _dataSyncBuffer2.AccelerometerSamples[i, j, _dataSyncBuffer2WriteIndex] = e.AccelerometerSamples[i, j, s];
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            _dataSyncBuffer2.GyroscopeSamples[i, j, _dataSyncBuffer2WriteIndex] = e.GyroscopeSamples[i, j, s];
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            _dataSyncBuffer2.MagnetometerSamples[i, j, _dataSyncBuffer2WriteIndex] = e.MagnetometerSamples[i, j, s];
                        }
                        _dataSyncBuffer2.SensorStates[i, _dataSyncBuffer2WriteIndex] = e.SensorStates[i, s];
                    }

                    for (int j = 0; j < 2; j++)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            _dataSyncBuffer2.FootSwRawSamples[j, i, _dataSyncBuffer2WriteIndex] = e.FootSwRawSamples[j, i, s];
                        }

                        _dataSyncBuffer2.FootSwSamples[j, _dataSyncBuffer2WriteIndex] = e.FootSwSamples[j, s];
                        _dataSyncBuffer2.FootSwSensorStates[j, _dataSyncBuffer2WriteIndex] = e.FootSwSensorStates[j, s];
                    }

                    _dataSyncBuffer2WriteIndex += 1;
                    if (_dataSyncBuffer2WriteIndex == 20000)
                    {
                        _dataSyncBuffer2WriteIndex = 0;
                    }
                }

                for (int i = 0; i < 16; i++)
                {
                    _dataSyncBuffer2.SensorRFLostPackets[i] = e.SensorRFLostPackets[i];
                }
                _dataSyncBuffer2.SensorUSBLostPackets = e.USBLostPackets;
                _dataSyncBuffer2.DataTransferRate = e.DataTransferRate;
                // Either handler may run the synchronizer. Whichever packet arrives second
                // supplies the scans the shorter ring was missing.
                SynchronizeDataFromDevices();
            }
        }
        /// <summary>
        /// Runs after every packet from either receiver. It adds each ring's newly written scans to
        /// its available count, then processes as many scans as the shorter ring holds (ring 1
        /// alone with one receiver). Each iteration either emits one combined scan, with device 1
        /// sensors followed by device 2 sensors, or discards a scan from a ring for alignment. The
        /// event's ScanNumber counts only emitted scans, while its arrays are sized for all
        /// processed ones.
        /// </summary>
        private void SynchronizeDataFromDevices()
        {
            int packetsNumber;
            bool startTriggerDetected = false;
            bool stopTriggerDetected = false;
            int startTriggerScan = 0;
            int stopTriggerScan = 0;
            // Counts the scans written since the last call, allowing for one wrap. Example:
            // previous write index 19990 and current index 10 give 20000 − 19990 + 10 = 20.
            if (_dataSyncBuffer1WriteIndex >= _dataSyncBuffer1WritePrevIndex)
            {
                packetsNumber = _dataSyncBuffer1WriteIndex - _dataSyncBuffer1WritePrevIndex;
            }
            else
            {
                packetsNumber = 20000 - _dataSyncBuffer1WritePrevIndex + _dataSyncBuffer1WriteIndex;
            }
            _dataSyncBuffer1WritePrevIndex = _dataSyncBuffer1WriteIndex;
            _dataSyncBuffer1AvailableScan += packetsNumber;
            // More than 20000 unread scans means unread data was overwritten. The exception
            // propagates out of whichever data handler called this.
            if (_dataSyncBuffer1AvailableScan > 20000)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSynchronizeData, DeviceError.SyncBuffer1Overrun);
            }

            if (_dataSyncBuffer2WriteIndex >= _dataSyncBuffer2WritePrevIndex)
            {
                packetsNumber = _dataSyncBuffer2WriteIndex - _dataSyncBuffer2WritePrevIndex;
            }
            else
            {
                packetsNumber = 20000 - _dataSyncBuffer2WritePrevIndex + _dataSyncBuffer2WriteIndex;
            }
            _dataSyncBuffer2WritePrevIndex = _dataSyncBuffer2WriteIndex;
            _dataSyncBuffer2AvailableScan += packetsNumber;
            if (_dataSyncBuffer2AvailableScan > 20000)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSynchronizeData, DeviceError.SyncBuffer2Overrun);
            }

            int samplesNumber;
            // Taking the minimum keeps reads within data both rings hold. Example: 120 available
            // in ring 1 and 100 in ring 2 process 100 scans and leave 20 in ring 1 for the next
            // call.
            if (_device2Enabled)
            {
                if (_dataSyncBuffer1AvailableScan < _dataSyncBuffer2AvailableScan)
                {
                    samplesNumber = _dataSyncBuffer1AvailableScan;
                }
                else
                {
                    samplesNumber = _dataSyncBuffer2AvailableScan;
                }
            }
            else
            {
                samplesNumber = _dataSyncBuffer1AvailableScan;
            }

            // Allocated at the processed count. Trailing columns stay zero when scans were
            // discarded for alignment.
            float[,] samples = new float[32, samplesNumber];
            float[,,] imuSamples = new float[32, 4, samplesNumber];
            float[,,] accelerometerSamples = new float[32, 3, samplesNumber];
            float[,,] gyroscopeSamples = new float[32, 3, samplesNumber];
            float[,,] magnetometerSamples = new float[32, 3, samplesNumber];
            float[] syncSamples = new float[samplesNumber];
            Int16[,] sensorStates = new Int16[32, samplesNumber];
            int[] sensorRFLostPackets = new int[32];
            int[] imuCalibrationStep = new int[32];

            float[,] footSwSamples = new float[2, samplesNumber];
            float[,,] footSwRawSamples = new float[2, 4, samplesNumber];
            Int16[,] footSwSensorStates = new Int16[2, samplesNumber];

            int validSampleNumber = 0;

            for (int t = 0; t < samplesNumber; t++)
            {
                bool updateCanRead = true;

                // A pending trigger takes effect when the read index reaches the ring position
                // recorded by the handler.
                if (_startTrigger1Detected)
                {
                    if (_dataSyncBuffer1ReadIndex == _startTrigger1SyncBufferScan)
                    {
                        _startTrigger1Detected = false;
                        _startTrigger1TransferBufferDetected = true;
                    }
                }

                // A stop trigger is reported at the output position of the scan where ring 1
                // reaches it. Device 2 has no stop trigger.
                if (_stopTrigger1Detected)
                {
                    if (_dataSyncBuffer1ReadIndex == _stopTrigger1SyncBufferScan)
                    {
                        _stopTrigger1Detected = false;
                        stopTriggerDetected = true;
                        stopTriggerScan = validSampleNumber;
                    }
                }

                if (_device2Enabled)
                {
                    if (_startTrigger2Detected)
                    {
                        if (_dataSyncBuffer2ReadIndex == _startTrigger2SyncBufferScan)
                        {
                            _startTrigger2Detected = false;
                            _startTrigger2TransferBufferDetected = true;
                        }
                    }

                    // Whichever ring reaches its start trigger first waits there while the other
                    // ring's scans are discarded. Example: triggers at ring 1 index 5 and ring 2
                    // index 8, both read from 0. Scans 0–4 are emitted in pairs, then ring 2
                    // indexes 5, 6 and 7 are discarded over three iterations. On the next
                    // iteration the start trigger is reported at output scan 5, pairing ring 1
                    // index 5 with ring 2 index 8.
                    if ((!(_startTrigger1TransferBufferDetected)) && (_startTrigger2TransferBufferDetected))
                    {
                        _dataSyncBuffer1ReadIndex++;
                        if (_dataSyncBuffer1ReadIndex == 20000)
                        {
                            _dataSyncBuffer1ReadIndex = 0;
                        }
                        _dataSyncBuffer1AvailableScan--;
                        // A discarding iteration still uses up one of the samplesNumber passes, so
                        // fewer scans are emitted than processed.
                        updateCanRead = false;
                    }

                    if ((_startTrigger1TransferBufferDetected) && (!(_startTrigger2TransferBufferDetected)))
                    {
                        _dataSyncBuffer2ReadIndex++;
                        if (_dataSyncBuffer2ReadIndex == 20000)
                        {
                            _dataSyncBuffer2ReadIndex = 0;
                        }
                        _dataSyncBuffer2AvailableScan--;
                        updateCanRead = false;
                    }

                    // Both rings are at their triggers: the flags are cleared and the trigger is
                    // reported at the current output scan, which is emitted in this same
                    // iteration.
                    if ((_startTrigger1TransferBufferDetected) && (_startTrigger2TransferBufferDetected))
                    {
                        _startTrigger1TransferBufferDetected = false;
                        _startTrigger2TransferBufferDetected = false;
                        startTriggerDetected = true;
                        startTriggerScan = validSampleNumber;
                    }
                }
                else
                {
                    // With one receiver nothing has to wait, and the trigger is reported where
                    // ring 1 reaches it.
                    if (_startTrigger1TransferBufferDetected)
                    {
                        _startTrigger1TransferBufferDetected = false;
                        startTriggerDetected = true;
                        startTriggerScan = validSampleNumber;
                    }
                }

                // Output rows hold device 1's installed sensors first, then device 2's. Device 2's
                // row is therefore N1 plus its local index, matching the system sensor numbering
                // used elsewhere.
                if (updateCanRead)
                {
                    int tmpSensor = 0;
                    for (int s = 0; s < _device1.InstalledSensors; s++)
                    {
                        samples[tmpSensor, validSampleNumber] = _dataSyncBuffer1.Samples[s, _dataSyncBuffer1ReadIndex];
                        for (int i = 0; i < 4; i++)
                        {
                            imuSamples[tmpSensor, i, validSampleNumber] = _dataSyncBuffer1.ImuSamples[s, i, _dataSyncBuffer1ReadIndex];
                        }
                        for (int i = 0; i < 3; i++)
                        {
                            accelerometerSamples[tmpSensor, i, validSampleNumber] = _dataSyncBuffer1.AccelerometerSamples[s, i, _dataSyncBuffer1ReadIndex];
                        }
                        for (int i = 0; i < 3; i++)
                        {
                            gyroscopeSamples[tmpSensor, i, validSampleNumber] = _dataSyncBuffer1.GyroscopeSamples[s, i, _dataSyncBuffer1ReadIndex];
                        }
                        for (int i = 0; i < 3; i++)
                        {
                            magnetometerSamples[tmpSensor, i, validSampleNumber] = _dataSyncBuffer1.MagnetometerSamples[s, i, _dataSyncBuffer1ReadIndex];
                        }
                        sensorStates[tmpSensor, validSampleNumber] = _dataSyncBuffer1.SensorStates[s, _dataSyncBuffer1ReadIndex];
                        tmpSensor++;
                    }
                    syncSamples[validSampleNumber] = _dataSyncBuffer1.SyncSamples[_dataSyncBuffer1ReadIndex];
                    if (_device2Enabled)
                    {
                        for (int s = 0; s < _device2.InstalledSensors; s++)
                        {
                            samples[tmpSensor, validSampleNumber] = _dataSyncBuffer2.Samples[s, _dataSyncBuffer2ReadIndex];
                            for (int i = 0; i < 4; i++)
                            {
                                imuSamples[tmpSensor, i, validSampleNumber] = _dataSyncBuffer2.ImuSamples[s, i, _dataSyncBuffer2ReadIndex];
                            }
                            for (int i = 0; i < 3; i++)
                            {
                                accelerometerSamples[tmpSensor, i, validSampleNumber] = _dataSyncBuffer2.AccelerometerSamples[s, i, _dataSyncBuffer2ReadIndex];
                            }
                            for (int i = 0; i < 3; i++)
                            {
                                gyroscopeSamples[tmpSensor, i, validSampleNumber] = _dataSyncBuffer2.GyroscopeSamples[s, i, _dataSyncBuffer2ReadIndex];
                            }
                            for (int i = 0; i < 3; i++)
                            {
                                magnetometerSamples[tmpSensor, i, validSampleNumber] = _dataSyncBuffer2.MagnetometerSamples[s, i, _dataSyncBuffer2ReadIndex];
                            }
                            sensorStates[tmpSensor, validSampleNumber] = _dataSyncBuffer2.SensorStates[s, _dataSyncBuffer2ReadIndex];
                            tmpSensor++;
                        }
                    }

                    // Foot-switch rows restart at 0 and come from ring 1 only.
                    tmpSensor = 0;
                    for (int s = 0; s < _device1.InstalledFootSwSensors; s++)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            footSwRawSamples[tmpSensor, i, validSampleNumber] = _dataSyncBuffer1.FootSwRawSamples[s, i, _dataSyncBuffer1ReadIndex];
                        }

                        footSwSamples[tmpSensor, validSampleNumber] = _dataSyncBuffer1.FootSwSamples[s, _dataSyncBuffer1ReadIndex];
                        footSwSensorStates[tmpSensor, validSampleNumber] = _dataSyncBuffer1.FootSwSensorStates[s, _dataSyncBuffer1ReadIndex];
                        tmpSensor++;
                    }


                    // Both rings advance together on an emitted scan, which keeps the pairing
                    // fixed once alignment is done.
                    _dataSyncBuffer1ReadIndex++;
                    if (_dataSyncBuffer1ReadIndex == 20000)
                    {
                        _dataSyncBuffer1ReadIndex = 0;
                    }
                    _dataSyncBuffer1AvailableScan--;
                    if (_device2Enabled)
                    {
                        _dataSyncBuffer2ReadIndex++;
                        if (_dataSyncBuffer2ReadIndex == 20000)
                        {
                            _dataSyncBuffer2ReadIndex = 0;
                        }
                        _dataSyncBuffer2AvailableScan--;
                    }
                    validSampleNumber++;
                }
            }

            // No event is raised when there was nothing to process. A call whose processed scans
            // were all discarded still raises one, with ScanNumber 0.
            if (samplesNumber > 0)
            {
                int tmpSensor = 0;
                for (int s = 0; s < _device1.InstalledSensors; s++)
                {
                    // Per-sensor counters use the same device-1-then-device-2 order. They reflect
                    // each receiver's latest packet, not only the scans emitted.
                    sensorRFLostPackets[tmpSensor] = _dataSyncBuffer1.SensorRFLostPackets[s];
                    imuCalibrationStep[tmpSensor] = _dataSyncBuffer1.imuCalibrationStep[s];
                    tmpSensor++;
                }
                int dataTransferRate = _dataSyncBuffer1.DataTransferRate;
                int sensorUSBLostPackets = _dataSyncBuffer1.SensorUSBLostPackets;

                if (_device2Enabled)
                {
                    for (int s = 0; s < _device2.InstalledSensors; s++)
                    {
                        sensorRFLostPackets[tmpSensor] = _dataSyncBuffer2.SensorRFLostPackets[s];
                        imuCalibrationStep[tmpSensor] = _dataSyncBuffer2.imuCalibrationStep[s];
                        tmpSensor++;
                    }
                    // The transfer rate is the integer mean of the two, e.g. 100 and 91 give 95.
                    // USB lost packets are summed.
                    dataTransferRate = (dataTransferRate + _dataSyncBuffer2.DataTransferRate) / 2;
                    sensorUSBLostPackets += _dataSyncBuffer2.SensorUSBLostPackets;
                }

                DataAvailableEventArgs DataAvailableEventArgs = new DataAvailableEventArgs()
                {
                    ScanNumber = validSampleNumber,
                    StartTriggerDetected = startTriggerDetected,
                    StopTriggerDetected = stopTriggerDetected,
                    StartTriggerScan = startTriggerScan,
                    StopTriggerScan = stopTriggerScan,
                    DataTransferRate = dataTransferRate,
                    USBLostPackets = sensorUSBLostPackets,
                    Samples = samples,
                    ImuSamples = imuSamples,
                    AccelerometerSamples = accelerometerSamples,
                    GyroscopeSamples = gyroscopeSamples,
                    MagnetometerSamples = magnetometerSamples,
                    FootSwSamples = footSwSamples,
                    FootSwRawSamples = footSwRawSamples,
                    SyncSamples = syncSamples,
                    SensorStates = sensorStates,
                    FootSwSensorStates = footSwSensorStates,
                    SensorRFLostPackets = sensorRFLostPackets,
                };

                if ((DataAvailable != null) && (!IsDisposing))
                {
                    DataAvailable(this, DataAvailableEventArgs);
                }
            }
        }

        /// <summary>
        /// Memory data arriving from device 2 is dropped, so only device 1 feeds
        /// SensorMemoryDataAvailable.
        /// </summary>
        internal static void SensorMemoryDataAvailableHandler2(Object sender, SensorMemoryDataAvailableEventArgs e)
        {
        }
        /// <summary>
        /// Same as StateChangedHandler1, for device 2's state changes.
        /// </summary>
        internal void StateChangedHandler2(Object sender, DeviceStateChangedEventArgs e)
        {
            DeviceState newDaqDeviceState = GetDaqDeviceState();
            if (_daqDeviceState != newDaqDeviceState)
            {
                _daqDeviceState = newDaqDeviceState;

                if ((StateChanged != null) && (!IsDisposing))
                {
                    StateChanged(this, new DeviceStateChangedEventArgs(_daqDeviceState));
                }
            }
        }
        #endregion

        #region Exclusive processes access management

        /// <summary>
        /// Read and written under its own lock, so Dispose can set it and event-raising code on
        /// other threads sees it without the code lock.
        /// </summary>
        private bool IsDisposing
        {
            get
            {
                lock (this._isDisposingLocker)
                {
                    return this._isDisposing;
                }
            }
            set
            {
                lock (this._isDisposingLocker)
                {
                    this._isDisposing = value;
                }
            }
        }

        #endregion

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Finalization is suppressed because the full teardown has already run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizer path: Dispose(false) only marks disposal as begun and touches no other object.
        /// </summary>
        ~DaqSystem()
        {
            Dispose(false);
        }

        /// <summary>
        /// On explicit disposal it detaches this object's handlers from each receiver, then
        /// disposes each receiver. A receiver of type SolbevelLight first has all its sensors
        /// disabled. It then unhooks the USB list events and disposes the list. IsDisposing is set
        /// first, so no event leaves this object during teardown. _disposed is set last, which
        /// makes later calls no-ops. The code lock is not taken.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                IsDisposing = true;

                // When called from the finalizer, only the disposing flag is set. _disposed stays
                // false.
                if (!disposing)
                {
                    return;
                }

                Device1.Capture.DataAvailable -= DataAvailableHandler1;
                Device1.Capture.SensorMemoryDataAvailable -= SensorMemoryDataAvailableHandler1;
                Device1.StateChanged -= StateChangedHandler1;
                // Type lists enabled receivers only, so index 0 here is the first enabled
                // receiver, and device 2 is the last entry.
                if ((_device1Enabled) && (Type[0] == DeviceType.SolbevelLight))
                {
                    Device1.Sensor.DisableAllDeviceSensors();
                }

                ((IDisposable)Device1).Dispose();

                Device2.Capture.DataAvailable -= DataAvailableHandler2;
                Device2.Capture.SensorMemoryDataAvailable -= SensorMemoryDataAvailableHandler2;
                Device2.StateChanged -= StateChangedHandler2;
                if ((_device2Enabled) && (Type[Type.Count - 1] == DeviceType.SolbevelLight))
                {
                    Device2.Sensor.DisableAllDeviceSensors();
                }
                ((IDisposable)Device2).Dispose();

                // Handlers are removed before the list is disposed, so no attach or remove
                // callback reaches this object during teardown.
                if (_usbDevices != null)
                {
                    _usbDevices.DeviceRemoved -= usbDevices_DeviceRemoved;
                }
                if (_usbDevices != null)
                {
                    _usbDevices.DeviceAttached -= usbDevices_DeviceAttached;
                }

                if (_usbDevices != null)
                {
                    _usbDevices.Dispose();
                }

                _disposed = true;
            }
        }

        #endregion
    }
}
