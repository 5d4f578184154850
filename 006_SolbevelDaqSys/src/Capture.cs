/*
 * Drives a capture unit through a device object. It sends capture settings to the firmware and
 * checks the echo, starts and stops live sampling, reads the sensors' memory status and info
 * bytes, and downloads recorded trials. Every start runs the device's data transfer, whose events
 * come back into DataTransferDataAvailable. That handler passes live scans straight on, or, while
 * memory reading is on, feeds them to SensorMemoryDataProcess, which collects a header into
 * _memoryStatusBuffer and then splits later scans into trials at marker samples. The status and
 * info readers poll a flag that this processor sets, so they share its header buffer, trial tables
 * and lock-guarded flags. The memory status must be read before any trial download, because only
 * that read sets the trial count and the selective-read flag.
 */
using System;
using System.Linq;
using System.Threading;

using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Helpers;
using Solbevel.DaqSys.Exceptions;





using Solbevel.DaqSys;
using IxviRo.Shared.Definitions;


namespace Solbevel.DaqSys
{
    /// <summary>
    /// Holds capture state for one device: the active configuration, per-port sensor enable and
    /// type arrays refreshed on every start, and the memory-download state machine driven by
    /// data-transfer events arriving on another thread.
    /// </summary>
    internal class Capture : ICapture
    {
        /// <summary>
        /// Owning device. Every public entry point first asks it whether the action is allowed in
        /// the current device state, and all transfer and sensor commands go through it.
        /// </summary>
        private readonly Device _device;

        // Stato di disposing del dispositivo di acquisizione.
        private readonly object _isDisposingLocker = new object();
        /// <summary>
        /// Set only by Dispose. The event paths check it through IsDisposing so that no handler is
        /// raised once disposal has begun.
        /// </summary>
        private bool _isDisposing;

        // Variabili di stato dell'acquisizione e della dispositivo di acquisizione.
        private readonly object _isMemoryReadingLocker = new object();                          // _isMemoryReading lock.
        /// <summary>
        /// Each shared flag has its own lock object, so a lock covers a single read or write only.
        /// A sequence such as checking IsMemoryStatusAvailable and then IsMemoryStatusReading is
        /// not atomic as a whole.
        /// </summary>
        private readonly object _isMemoryStatusReadingLocker = new object();                    // _isMemoryStatusReading lock.
        private readonly object _isMemoryStatusAvailableLocker = new object();                  // _isMemoryStatusAvailable lock.
        private readonly object _sensorMemoryHeaderReadingLostPacketsLocker = new object();     // _memoryHeaderReadingLostPackets lock.
        private readonly object _isMemorySelectiveReadingLocker = new object();                 // _isMemorySelectiveReading lock.
        private readonly object _memorySelectiveTrialLocker = new object();                     // _memorySelectiveTrial lock.
        private readonly object _memoryTrialsNumberLocker = new object();                       // _memoryTrialsNumber lock.

        // Impostazioni dell'acquisizione.
        internal readonly ICaptureConfiguration _captureConfiguration;

        // Stato di disposing della classe.
        private bool _disposed;                                             // Indica se la classe da gestire e' disposed.

        // Array dei sensori abilitati.
        private readonly bool[] _enabledSensors;

        // Segnala che si sta leggendo la memoria in uso.
        private bool _isMemoryReading;

        // Segnala che si sta leggendo lo stato della memoria dei sensori.
        private bool _isMemoryStatusReading;

        // Segnala che e' disponibile lo stato della memoria dei sensori.
        private bool _isMemoryStatusAvailable;

        // Segnala se il contatore di bytes per la lettura dello stato della memoria e' in corso.
        private bool _memoryStatusBytesCounterStarted;

        // Conta i bytes scaricati per leggere lo stato della memoria.
        private int _memoryStatusBytesCounter;

        // Contiene i bytes per la lettura dello stato della memoria provenienti dalla scheda di comunicazione.
        internal byte[,] _memoryStatusBuffer;

        // Segnala se l'intestazione e' stata acquisita correttamente dalla memoria dei sensori.
        private bool _isMemoryHeaderRead;

        // Segnala se e' stato rilevato la fine di una prova.
        private bool _memoryEndOfTrialDetected;

        // Contiene il numero di pacchetti non ricevuti dalla memoria dei sensori durante la lettura dell'intestazione della memoria.
        private int[] _memoryHeaderReadingLostPackets;

        // Codice di errore generato dalla lettura dalla memoria dei sensori.
        private DeviceError _memoryReadingErrorCode;

        // Contiene il numero di campioni da trasferire affinche la lettura della memoria dei sensori possa considerarsi terminata.
        private int _memoryScanToTransfer;

        // Contiene il numero di campioni da trasferire per ciascuna prova affinche la lettura della prova possa considerarsi conclusa.
        private readonly int[] _memoryTrialsScanToTransfer;
        
        // Contiene il numero di campioni trasferiti durante la lettura della memoria dei sensori.
        private int _memoryTransferredScan;

        // Contiene il numero di campioni trasferiti durante la lettura della memoria dei sensori.
        private int _memoryCurrentTrialTransferredScan;

        // Tentativi di lettura intestazione memoria dei sensori sono terminati.
        private int _memoryHeaderReadingAttempts;

        // Contiene il contatore di errore di timeout durante la lettura dell'intestazione dalla memoria dei sensori.
        private int _memoryHeaderReadingTimeoutCounter;

        // Segnala se la lettura dalla memoria dei sensori deve essere attiva o no.
        private bool _memoryDataProcessingEnabled;

        // Request number for wireless devices
        private readonly int _deviceReq;

        // Contiene gli indirizzi dell'inizio delle prove.
        internal byte[,] _memoryTrialAddrPagSecSeg;

        // Contiene il numero di prove contiene nella memoria dei sensori.
        internal int _memoryTrialsNumber;



        // Segnala se si sta leggendo la memoria selettiva di un sensore.
        private bool _isMemorySelectiveReading;

        // Segnala se il sensore supporta la lettura selettiva della memoria.
        private bool _sensorSupportsSelectiveMemoryReading;

        // Numero di prova da leggere nella memoria selettiva di un sensore.
        private int _memorySelectiveTrial;

        // Numero di prova attuale.
        private int _memoryCurrentTrial;

        
        // Tipo dispositivo su porta 0
        private readonly SensorType[] _sensorType;

        // Event data for a data available event.
        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        // Event data for a data available event.
        public event EventHandler<SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;



        // Create an instance of the class.
        internal Capture(Device device, int deviceReq)
        {
            // Initialize private variables.
            _disposed = false;
            // The device request type is stored before SetDefaultConfiguration runs below, because
            // that method picks the trigger defaults from _deviceReq.
            IsDisposing = false;
            _device = device;
            _deviceReq = deviceReq;
            IsMemorySelectiveReading = false;
            _sensorSupportsSelectiveMemoryReading = false;
            MemorySelectiveTrial = 0;
            _memoryCurrentTrial = 0;

            // Create capture configuration variables.
            _captureConfiguration = new CaptureConfiguration();

            // Assign default capture configuration.
            SetDefaultConfiguration();

            // Create memory reading status array.
            _memoryStatusBuffer = new byte[16, 224];

            // Crea gli array delle variabili di gestione del sensore
            _sensorType = new SensorType[16];

            // Create trials scan to transfer array.
            _memoryTrialsScanToTransfer = new int[31];

            // Create memory trial address and page array.
            _memoryTrialAddrPagSecSeg = new byte[31,3];
            // Every one of the 31 trial rows starts at page 16, sector 0, segment 0 with zero
            // scans to transfer. GetSensorsMemoryStatus restores the same values, and row 0 keeps
            // this start address because the status parser only writes rows from 1 upward.
            for (int trial = 0; trial < 31; trial++)
            {
                _memoryTrialAddrPagSecSeg[trial, 0] = 16;
                _memoryTrialAddrPagSecSeg[trial, 1] = 0;
                _memoryTrialAddrPagSecSeg[trial, 2] = 0;
                _memoryTrialsScanToTransfer[trial] = 0;
            }
            // Zero trials means StartFromSensorMemory rejects every trial index until a memory
            // status read has filled in the real count.
            MemoryTrialsNumber = 0;

            // Reset the memory status reading booleans.
            IsMemoryStatusAvailable = false;
            _memoryStatusBytesCounterStarted = false;
            _isMemoryHeaderRead = false;
            // Starting with the end-of-trial flag set means marker samples that come before any
            // data scan cannot raise a TrialEnd event with zero samples.
            _memoryEndOfTrialDetected = true;
            _memoryScanToTransfer = 0;
            _memoryTransferredScan = 0;
            _memoryCurrentTrialTransferredScan = 0;

            // Create enabled sensor array.
            _enabledSensors = new bool[16];

            // Create memory header reading lost packets array.
            SensorMemoryHeaderReadingLostPackets = new int[16];
        }

        // Write data in sync port.
        public void WriteSyncData(double data, bool absoluteValue)
        {
            // When the action is not allowed, the sync write is silently skipped. Unlike the other
            // entry points, no exception is thrown here.
            if (_device.IsActionAllowed(DeviceAction.WriteSyncData))
            {
                // Write data.
                _device.DataTransfer.SyncDataWrite(data, absoluteValue);
            }
        }


        // Start the capturing from SensorADC.
        public void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod, bool changeDeviceState)
        {
            // Passing false for changeDeviceState skips the action check and leaves the device
            // state alone. This lets a caller start the transfer inside a state change that it
            // manages itself.
            if (_device.IsActionAllowed(DeviceAction.StartCapturing) ||
                !changeDeviceState
               )
            {
                // Stop data transfer.
                _device.DataTransfer.Stop();
                // Clearing both memory flags makes DataTransferDataAvailable route the coming
                // events to the DataAvailable event and not to the memory processor. It also
                // undoes the flags left set by an earlier status or info read.
                IsMemoryReading = false;
                IsMemoryStatusReading = false;

                // Get enabled sensors.
                _device._sensor.GetEnabledSensors(_enabledSensors); 
                // Get sensor type.
                _device._sensor.GetSensorType(_sensorType);

                // Start data transfer.
                DeviceError dataTransferError;
                // The transfer gets the trigger settings and sampling rate from the stored
                // configuration and the full-scale values from the sensor object. IsMemoryReading
                // is false here, so the transfer runs in live mode.
                if ((dataTransferError = _device.DataTransfer.Start(_captureConfiguration.ExternalTriggerEnabled,
                                                                    _captureConfiguration.ExternalTriggerActiveLevel,
                                                                    _captureConfiguration.SamplingRate,
                                                                    _device._sensor._accelerometerFullScale,
                                                                    _device._sensor._gyroscopeFullScale,
                                                                    IsMemoryReading,
                                                                    _captureConfiguration.IMU_AcqType,
                                                                    dataAvailableEventPeriod)) != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCaptureDataTransfer,
                                                 dataTransferError);
                }

                // The device state changes only after the transfer has started. On a start failure
                // the exception above leaves the state unchanged.
                if (changeDeviceState)
                {
                    _device.SetDeviceState(DeviceState.Capturing, true);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing,
                                             DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        // Stop the capturing.
        public void StopFromSensorADC(bool changeDeviceState)
        {
            // This mirrors StartFromSensorADC: with changeDeviceState false, the action check is
            // skipped and the device stays in its current state after the transfer stops.
            if (_device.IsActionAllowed(DeviceAction.StopCapturing) ||
                !changeDeviceState
               )
            {
                // Stop data transfer.
                _device.DataTransfer.Stop();

                if (changeDeviceState)
                {
                    _device.SetDeviceState(DeviceState.Idle, true);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading,
                                             DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        // Start the reading of sensor memory.
        public void StartFromSensorMemory(bool isFromRestartCall,
                                          bool isMemorySelectiveReading,
                                          int memorySelectiveTrial)
        {
            // Check if memory reading is allowed.
            if (_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory))
            {
                // A restart call reuses the selective mode and trial chosen by the first call, so
                // the index check and the stored values are skipped.
                if (!isFromRestartCall)
                {
                    // The index is checked even when isMemorySelectiveReading is false. With
                    // MemoryTrialsNumber still 0 before any status read, every index fails, so
                    // SensorsMemoryStatus must run first. Example: 3 saved trials allow indices 0
                    // to 2, and index 3 throws.
                    if (memorySelectiveTrial < 0 || memorySelectiveTrial >= MemoryTrialsNumber)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, DeviceError.WrongTrialNumber);                        
                    }
                    IsMemorySelectiveReading = isMemorySelectiveReading;
                    MemorySelectiveTrial = memorySelectiveTrial;
                }

                // Stop data transfer.
                _device.DataTransfer.Stop();
                // Setting IsMemoryReading routes every transfer event to SensorMemoryDataProcess.
                // Clearing IsMemoryStatusReading turns on header validation, retries and event
                // raising there.
                IsMemoryReading = true;
                IsMemoryStatusReading = false;

                // Set the initial memory trial.
                _memoryCurrentTrial = IsMemorySelectiveReading ? MemorySelectiveTrial : 0;

                // Get enabled sensors.
                _device._sensor.GetEnabledSensors(_enabledSensors);
                // Get sensor type.
                _device._sensor.GetSensorType(_sensorType);

                // Reset the sensor memory header lost packets.
                for (int device = 0; device < 16; device++)
                {
                    // These per-sensor counters are zeroed in place on every start, so the array
                    // reference created in the constructor is kept.
                    SensorMemoryHeaderReadingLostPackets[device] = 0;
                }

                // Ssensor memory data process initialization.
                SensorMemoryDataProcessInitialize();


                // Start data transfer.
                DeviceError dataTransferError;
                // SensorMemoryDataProcessInitialize has just cleared the header buffer and enabled
                // processing. The transfer is started before the sensors are told to read, so
                // events are already being delivered when they begin to stream. Trigger is off and
                // the event period is fixed at ms_10.
                if ((dataTransferError = _device.DataTransfer.Start(false,
                                                                    0,
                                                                    _captureConfiguration.SamplingRate,
                                                                    _device._sensor._accelerometerFullScale,
                                                                    _device._sensor._gyroscopeFullScale,
                                                                    IsMemoryReading,
                                                                    _captureConfiguration.IMU_AcqType,
                                                                    DataAvailableEventPeriod.ms_10)) != DeviceError.Success)
                {                    
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading,
                                                 dataTransferError);
                }
                    
                // Start sensor memory reading.
                if (IsMemorySelectiveReading)
                {
                    // _sensorSupportsSelectiveMemoryReading is set only by the last memory status
                    // read. If that read found the feature unavailable, or failed before reaching
                    // it, selective reading is refused.
                    if (!_sensorSupportsSelectiveMemoryReading)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading,
                                         DeviceError.SensorDoesNotProvideSelectiveMemoryReading);
                    }

                    // The selective command asks the sensors for one stored trial. The other
                    // branch asks for the whole memory, and _memoryCurrentTrial then counts up
                    // from 0 as trial ends are detected.
                    _device.Sensor.StartSelectiveMemoryReading(MemorySelectiveTrial);
                }
                else
                {
                    _device.Sensor.StartMemoryReading();
                }

                // Set the timeout counter to start the timeout.
                _memoryHeaderReadingTimeoutCounter = 0;

                // Only the first call changes the device state and resets the retry count.
                // Restarts launched from SensorMemoryDataProcess keep counting toward its limit of
                // 5 attempts.
                if (!isFromRestartCall)
                {
                    // Set the device state.
                    _device.SetDeviceState(DeviceState.ReadingSensorMemory, true);
                    _memoryHeaderReadingAttempts = 0;
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading,
                                             DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        // Stop the reading of sensor memory.
        public void StopFromSensorMemory(bool isFromRestartCall)
        {
            // Check if stopping the memory reading is allowed.
            if (_device.IsActionAllowed(DeviceAction.StopReadingSensorMemory))
            {
                // Stop data transfer.
                _device.DataTransfer.Stop();

                // A restart stop leaves the device in ReadingSensorMemory, so the
                // StartFromSensorMemory that follows still passes its action check.
                if (!isFromRestartCall)
                    _device.SetDeviceState(DeviceState.Idle, true);
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading,
                                             DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        // Stop sensor memory reading and start again.
        private void RestartSensorMemoryDataProcess()
        {
            // Stop memory reading.
            _device.Sensor.StopMemoryReading();
            // Stop data capture.
            StopFromSensorMemory(true);
            // Small pause.
            Thread.Sleep(200);
            // Restart memory reading.
            StartFromSensorMemory(true, IsMemorySelectiveReading, MemorySelectiveTrial);
        }

        // Read the sensors memory status.
        public ISensorMemoryStatus SensorsMemoryStatus()
        {
            // Check if memory reading is allowed.
            if (_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory))
            {
                // Stop data transfer. 
                _device.DataTransfer.Stop();
                // Both flags are left set when this method returns. The next StartFromSensorADC or
                // StartFromSensorMemory call is what clears them.
                IsMemoryReading = true;
                IsMemoryStatusReading = true;

                // Create the sensor memory status variable.
                ISensorMemoryStatus sensorMemoryStatus = new SensorMemoryStatus
                {
                    ResidualRecTime_sec = 0,
                    SavedTrialsNumber = 0,
                    UsedMemorySpaceInPercent = 0,
                    SavedTrialsDuration_sec = null,
                    SensorSupportsSelectiveMemoryReading = false,
                };

                // Get the enabled sensors.
                _device._sensor.GetEnabledSensors(_enabledSensors);
                // Get sensor type.
                _device._sensor.GetSensorType(_sensorType);

                // These buffers receive the info bytes as a side product of the status read. This
                // method does not return them.
                byte[,] sensorInfoDataBytes = new byte[16, 8];
                bool[] sensorInfoDataAvailable = new bool[16];
                
                // Get the sensors memory status.
                int attempts = 0;
                DeviceError getSensorMemoryStatusError;
                // Up to 5 attempts with a 200 ms pause after each failure except the last. A full
                // failure therefore takes about four pauses plus up to five status waits of about
                // 2 seconds each.
                do
                {
                    getSensorMemoryStatusError = GetSensorsMemoryStatus(sensorMemoryStatus, sensorInfoDataBytes, sensorInfoDataAvailable);
                    attempts++;
                    // If an error occour than wait 200 ms before to try again.
                    if (attempts < 5 && getSensorMemoryStatusError != DeviceError.Success) Thread.Sleep(200);
                } while (attempts < 5 && getSensorMemoryStatusError != DeviceError.Success);

                // Check if an error occour.
                if (getSensorMemoryStatusError != DeviceError.Success)
                {
                    // An empty-memory result is not treated as an error. The status filled in
                    // before the address table check failed is returned, with
                    // SensorSupportsSelectiveMemoryReading still false.
                    if (getSensorMemoryStatusError == DeviceError.SensorMemoryWrongTrialAddressFormat)
                    {
                        return sensorMemoryStatus;
                    }
                    else
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorMemoryStatus, getSensorMemoryStatusError);
                    }
                }

                return sensorMemoryStatus;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorMemoryStatus, 
                                             DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        // Read sensor info data.
        public ISensorInfoData[] SensorsInfoData()
        {
            // Check if memory reading is allowed.
            if (_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory))
            {
                // Check if SensorInfo is supported.
                if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.FromSensorInfoReading))
                {
                    // The action check above is the same one used by memory reading, and info
                    // reading additionally needs the conditioned functionality. Without it the
                    // call throws before the transfer is touched.
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorInfo,
                                                 DeviceError.FunctionNotAvailable);
                }

                // Stop data transfer.
                _device.DataTransfer.Stop();
                IsMemoryReading = true;
                IsMemoryStatusReading = true;

                // Create the sensor memory status variable.
                ISensorMemoryStatus sensorMemoryStatus = new SensorMemoryStatus
                {
                    ResidualRecTime_sec = 0,
                    SavedTrialsNumber = 0,
                    UsedMemorySpaceInPercent = 0,
                    SavedTrialsDuration_sec = null,
                    SensorSupportsSelectiveMemoryReading = false,
                };

                // The availability flags are cleared only here, not between attempts. A sensor
                // whose info was valid on an earlier attempt stays marked available, and its bytes
                // are kept, even if a later attempt returns nothing for it.
                byte[,] sensorInfoDataBytes = new byte[16, 8];
                bool[] sensorInfoDataAvailable = new bool[16];
                ISensorInfoData[] sensorsInfoData = new ISensorInfoData[16];
                for (int sensorId = 0; sensorId < 16; sensorId++)
                {
                    sensorInfoDataAvailable[sensorId] = false;
                    for (int index = 0; index < 8; index++)
                    {
                        sensorInfoDataBytes[sensorId, index] = 0;
                    }
                }
                // Get the enabled sensors.
                _device._sensor.GetEnabledSensors(_enabledSensors);
                // Get sensor type.
                _device._sensor.GetSensorType(_sensorType);


                // Get sensor info data.
                int attempts = 0;
                DeviceError getSensorInfoDataError;
                bool sensorInfoAvailable;
                // The loop ends when an attempt returns no error, when every enabled sensor has
                // its info, or after 5 attempts. The pause runs only after an error, as in
                // SensorsMemoryStatus.
                do
                {
                    getSensorInfoDataError = GetSensorsMemoryStatus(sensorMemoryStatus, sensorInfoDataBytes, sensorInfoDataAvailable);
                    attempts++;
                    sensorInfoAvailable = true;
                    for (int sensorId = 0; sensorId < 16; sensorId++)
                    {
                        if (_enabledSensors[sensorId] && !sensorInfoDataAvailable[sensorId])
                        {
                            sensorInfoAvailable = false;
                        }
                    }

                    // If an error occour than wait 200 ms before to try again.
                    if (attempts < 5 && getSensorInfoDataError != DeviceError.Success) Thread.Sleep(200);
                } while (attempts < 5 && getSensorInfoDataError != DeviceError.Success && !sensorInfoAvailable);
                // One entry is built for each of the 16 ports, enabled or not. Bytes 0, 1 and 2
                // become the major numbers of System.Version with minor 0. Example: byte 0 equal to
                // 3 gives FirmwareVersion_N 3.0. Non-INERTIAL_SENSOR sensors always have byte 1 at
                // 0, so their FirmwareVersion_T is 0.0.
                for (int sensorId = 0; sensorId < 16; sensorId++)
                {
                    sensorsInfoData[sensorId] = new SensorInfoData
                    {
                        FirmwareVersion_N = new Version(sensorInfoDataBytes[sensorId, 0], 0),
                        FirmwareVersion_T = new Version(sensorInfoDataBytes[sensorId, 1], 0),
                        HardwareVersion = new Version(sensorInfoDataBytes[sensorId, 2], 0),
                        InfoAvailable = sensorInfoDataAvailable[sensorId],
                    };
                }

                // Check if an error occour.
                if (getSensorInfoDataError != DeviceError.Success)
                {
                    // As with the memory status, an empty memory still returns the info gathered
                    // so far. The info bytes come before the trial table in
                    // GetSensorsMemoryStatus.
                    if (getSensorInfoDataError == DeviceError.SensorMemoryWrongTrialAddressFormat)
                    {
                        return sensorsInfoData;
                    }
                    else
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorInfo, getSensorInfoDataError);
                    }
                }

                return sensorsInfoData;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorInfo,
                                             DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        // Read sensor info data from sensor memory.
        private DeviceError GetSensorsMemoryStatus(ISensorMemoryStatus sensorsMemoryStatus, byte[,] sensorsInfoDataBytes, bool[] sensorInfoDataAvailable)
        {
            // Indici per bytes informazioni sensori da leggere dallo status a seconda del tipo di dispositivo.
            int il = 0;  // Point to data in lower baord sensors.
            // ih and il move the info block within the 224-byte header of each port. If port 0 is
            // EMG_SENSOR, ANALOG_GP_SENSOR or UNKNOWN_SENSOR, INERTIAL_SENSOR ports are read 8
            // bytes higher and the others at the base offsets. Otherwise INERTIAL_SENSOR ports use
            // the base offsets and the others are read 8 bytes lower. Example: the first check byte
            // is at 18 or 10 for INERTIAL_SENSOR, and at 10 or 2 for the other types.
            int ih = 8;  // Point to data in higher baord sensors.
            if (_sensorType[0] == SensorType.EMG_SENSOR || _sensorType[0] == SensorType.ANALOG_GP_SENSOR || _sensorType[0] == SensorType.UNKNOWN_SENSOR)
            {
                ih = 8;
                il = 0;
            }
            else
            {
                ih = 0;
                il = -8;
            }

            // Clear the trial duration array.
            sensorsMemoryStatus.SavedTrialsDuration_sec = new float[31];


            // Reset the memory header lost packets.
            for (int board = 0; board < 16; board++)
            {
                SensorMemoryHeaderReadingLostPackets[board] = 0;
            }

            // Clear trials informations.
            MemoryTrialsNumber = 0;
            // The trial table and the selective-read flag are cleared before the transfer starts,
            // so a failed or partial read never leaves values from an earlier read behind.
            _sensorSupportsSelectiveMemoryReading = false;
            for (int trial = 0; trial < 31; trial++)
            {
                _memoryTrialAddrPagSecSeg[trial, 0] = 16;
                _memoryTrialAddrPagSecSeg[trial, 1] = 0;
                _memoryTrialAddrPagSecSeg[trial, 2] = 0;
                _memoryTrialsScanToTransfer[trial] = 0;
                sensorsMemoryStatus.SavedTrialsDuration_sec[trial] = 0;
            }


            // Sensor memory data process initialization.
            SensorMemoryDataProcessInitialize();


            // Start data transfer.
            DeviceError dataTransferStartError;
            // A start failure is returned as an error code, not thrown, so the retry loops in the
            // public callers can try again.
            if ((dataTransferStartError = _device.DataTransfer.Start(false,
                                                                     0,
                                                                     _captureConfiguration.SamplingRate,
                                                                     _device._sensor._accelerometerFullScale,
                                                                     _device._sensor._gyroscopeFullScale,
                                                                     IsMemoryReading,
                                                                     _captureConfiguration.IMU_AcqType,
                                                                     DataAvailableEventPeriod.ms_10)) != DeviceError.Success)
            {
                return dataTransferStartError;
            }

                // Start sensors memory reading engine.
                _device.Sensor.StartMemoryReading();

                // Set the timeout counter to start the timeout.
                _memoryHeaderReadingTimeoutCounter = 0;

                // Wait for sensors memory status.
                int i;
                // IsMemoryStatusAvailable is set from the transfer event thread once
                // SensorMemoryDataProcess has stored 224 header bytes. Because
                // IsMemoryStatusReading is true, that path skips validation and retries. The poll
                // waits at most 20 × 100 ms, about 2 seconds.
                for (i = 0; !IsMemoryStatusAvailable && i < 20; i++)
                {
                    Thread.Sleep(100);
                }

            // Stop reading the sensors memory.
            _device.Sensor.StopMemoryReading();

            // Stop data transfer.
            _device.DataTransfer.Stop();

            // The sensors and the transfer are stopped before the timeout is reported, so no
            // stream keeps running after a failed attempt.
            if (i >= 20)
            {                
                return DeviceError.TimeoutReadingSensorMemoryStatus;
            }

            // Extract sensor info data and trial information from sensors memory status array.
            if (_enabledSensors[0])
            {
                // Port 0's header has to carry the value 170 at bytes 10 and 11 and 240 at bytes
                // 2, 4, 6 and 8. Any mismatch fails the whole read, and the caller retries. With
                // port 0 disabled, nothing is checked.
                if (_memoryStatusBuffer[0, 10] != 170)
                {
                    return DeviceError.SensorMemoryHeaderCorrupted;
                }
                if (_memoryStatusBuffer[0, 11] != 170)
                {
                    return DeviceError.SensorMemoryHeaderCorrupted;
                }
                if (_memoryStatusBuffer[0, 2] != 240)
                {
                    return DeviceError.SensorMemoryHeaderCorrupted;
                }
                if (_memoryStatusBuffer[0, 4] != 240)
                {
                    return DeviceError.SensorMemoryHeaderCorrupted;
                }
                if (_memoryStatusBuffer[0, 6] != 240)
                {
                    return DeviceError.SensorMemoryHeaderCorrupted;
                }
                if (_memoryStatusBuffer[0, 8] != 240)
                {
                    return DeviceError.SensorMemoryHeaderCorrupted;
                }
            }


            if (_enabledSensors[0])
            {
                byte val;
                // Info is parsed only when port 0 is enabled. Each enabled port is then checked by
                // its own type, so one header can hold both layouts chosen by ih and il.
                for (int i1 = 0; i1 < 16; i1++)
                {
                    if (_enabledSensors[i1])
                    {
                        if (_sensorType[i1] == SensorType.INERTIAL_SENSOR)
                        {
                            // Check if sensor info data are valid of sensor i1.
                            bool sensorInfoDataValid = true;
                            // The same marker layout as port 0 is checked, shifted by ih. Any
                            // mismatch marks just this sensor's info as invalid and does not fail
                            // the read.
                            if (_memoryStatusBuffer[i1, 10 + ih] != 170) sensorInfoDataValid = false;
                            if (_memoryStatusBuffer[i1, 11 + ih] != 170) sensorInfoDataValid = false;
                            if (_memoryStatusBuffer[i1, 2 + ih] != 240) sensorInfoDataValid = false;
                            if (_memoryStatusBuffer[i1, 4 + ih] != 240) sensorInfoDataValid = false;
                            if (_memoryStatusBuffer[i1, 6 + ih] != 240) sensorInfoDataValid = false;
                            if (_memoryStatusBuffer[i1, 8 + ih] != 240) sensorInfoDataValid = false;

                            // The values 253, 254 and 255 in bytes 12 to 14 reject the info block.
                            // Example: byte 13 + ih equal to 255 leaves this sensor unavailable
                            // even when all the markers match.
                            if ((val = _memoryStatusBuffer[i1, 12 + ih]) == 254 || val == 255 || val == 253)
                            {
                                sensorInfoDataValid = false;
                            }
                            if ((val = _memoryStatusBuffer[i1, 13 + ih]) == 254 || val == 255 || val == 253)
                            {
                                sensorInfoDataValid = false;
                            }
                            if ((val = _memoryStatusBuffer[i1, 14 + ih]) == 254 || val == 255 || val == 253)
                            {
                                sensorInfoDataValid = false;
                            }

                            // The eight info bytes are copied in swapped pairs: header bytes 12
                            // and 13 go to slots 1 and 0, bytes 14 and 15 to slots 3 and 2, and so
                            // on up to byte 19.
                            if (sensorInfoDataValid)
                            {
                                sensorsInfoDataBytes[i1, 1] = _memoryStatusBuffer[i1, 12 + ih];
                                sensorsInfoDataBytes[i1, 0] = _memoryStatusBuffer[i1, 13 + ih];
                                sensorsInfoDataBytes[i1, 3] = _memoryStatusBuffer[i1, 14 + ih];
                                sensorsInfoDataBytes[i1, 2] = _memoryStatusBuffer[i1, 15 + ih];
                                sensorsInfoDataBytes[i1, 5] = _memoryStatusBuffer[i1, 16 + ih];
                                sensorsInfoDataBytes[i1, 4] = _memoryStatusBuffer[i1, 17 + ih];
                                sensorsInfoDataBytes[i1, 7] = _memoryStatusBuffer[i1, 18 + ih];
                                sensorsInfoDataBytes[i1, 6] = _memoryStatusBuffer[i1, 19 + ih];
                                sensorInfoDataAvailable[i1] = true;
                            }
                        }
                        // These types use the il offset. When il is -8, offsets 2, 4 and 6 plus il
                        // would be negative, and the guard below skips those three checks when
                        // port 0 is INERTIAL_SENSOR.
                        if (_sensorType[i1] == SensorType.EMG_SENSOR ||
                            _sensorType[i1] == SensorType.ANALOG_GP_SENSOR || 
                            _sensorType[i1] == SensorType.UNKNOWN_SENSOR)
                        {
                            // Check if sensor info data are valid of sensor i1.
                            bool sensorInfoDataValid = true;
                            if (_memoryStatusBuffer[i1, 10 + il] != 170) sensorInfoDataValid = false;
                            if (_memoryStatusBuffer[i1, 11 + il] != 170) sensorInfoDataValid = false;
                            if (_sensorType[0] != SensorType.INERTIAL_SENSOR)
                            {
                                if (_memoryStatusBuffer[i1, 2 + il] != 240) sensorInfoDataValid = false;
                                if (_memoryStatusBuffer[i1, 4 + il] != 240) sensorInfoDataValid = false;
                                if (_memoryStatusBuffer[i1, 6 + il] != 240) sensorInfoDataValid = false;
                            }
                            if (_memoryStatusBuffer[i1, 8 + il] != 240) sensorInfoDataValid = false;

                            if ((val = _memoryStatusBuffer[i1, 13 + il]) == 254 || val == 255 || val == 253)
                            {
                                sensorInfoDataValid = false;
                            }
                            if ((val = _memoryStatusBuffer[i1, 14 + il]) == 254 || val == 255 || val == 253)
                            {
                                sensorInfoDataValid = false;
                            }

                            // Slot 1 is forced to 0 for these types, and the remaining slots use
                            // the same swapped-pair copy as the INERTIAL_SENSOR branch, shifted by il.
                            if (sensorInfoDataValid)
                            {
                                sensorsInfoDataBytes[i1, 1] = 0;
                                sensorsInfoDataBytes[i1, 0] = _memoryStatusBuffer[i1, 13 + il];
                                sensorsInfoDataBytes[i1, 3] = _memoryStatusBuffer[i1, 14 + il];
                                sensorsInfoDataBytes[i1, 2] = _memoryStatusBuffer[i1, 15 + il];
                                sensorsInfoDataBytes[i1, 5] = _memoryStatusBuffer[i1, 16 + il];
                                sensorsInfoDataBytes[i1, 4] = _memoryStatusBuffer[i1, 17 + il];
                                sensorsInfoDataBytes[i1, 7] = _memoryStatusBuffer[i1, 18 + il];
                                sensorsInfoDataBytes[i1, 6] = _memoryStatusBuffer[i1, 19 + il];
                                sensorInfoDataAvailable[i1] = true;
                            }
                        }
                    }
                }
            }
            

            // Calcolo la quantita dati disponibili sulla memoria.
            double residuoDati, operazione;
            // Header bytes 3, 5 and 7 of port 0 form a used-byte count with weights 256, 65536 and
            // 16777216. Example: bytes 0, 0 and 1 give 16777216, so the residual time is
            // (134217728 − 16777216) / 4571.428 ≈ 25690 and the used space is 16777216 / 134217728
            // × 100 = 12.5. These are truncated to 25690 and 12 when stored below.
            if (_enabledSensors[0])
            {
                int dy3 = _memoryStatusBuffer[0, 7];  // Byte sistema trial memorizzati.
                int dy2 = _memoryStatusBuffer[0, 5];  // Byte sistema trial memorizzati.
                int dy1 = _memoryStatusBuffer[0, 3];  // Byte sistema trial memorizzati.
                operazione = (double)(dy1 * 256 + dy2 * 65536 + dy3 * 16777216);
                residuoDati = (134217728.0 - operazione) / 4571.428;
                operazione = operazione / 134217728.0 * 100.0; // Bytes
            }
            else
            {
                residuoDati = 0;
                operazione = 0;
            }

            // Store sensor memory status.
            sensorsMemoryStatus.SavedTrialsNumber = (int)_memoryStatusBuffer[0, 9];
            sensorsMemoryStatus.ResidualRecTime_sec = (int)residuoDati;
            sensorsMemoryStatus.UsedMemorySpaceInPercent = (int)operazione;

            // Check if trials duration should be extracted from trial memory informations.
            // Store trials number.
            MemoryTrialsNumber = sensorsMemoryStatus.SavedTrialsNumber;
            // The trial address table is parsed only when trials exist and the device has the
            // selective-reading functionality. Otherwise the durations stay at 0 and
            // _memoryTrialsScanToTransfer stays zeroed, so the per-trial percentage in
            // SensorMemoryDataProcess reports 0.
            if (MemoryTrialsNumber > 0 && _device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading))
            {
                // Extract trial informations.
                int selectiveReadingLowerBoard = 0;
                // The table starts at byte 28 for EMG_SENSOR and ANALOG_GP_SENSOR, at byte 20 for
                // INERTIAL_SENSOR, and at 0 for any other type of port 0.
                if (_sensorType[0] == SensorType.EMG_SENSOR || _sensorType[0] == SensorType.ANALOG_GP_SENSOR)
                {
                    selectiveReadingLowerBoard = 28;
                }
                if (_sensorType[0] == SensorType.INERTIAL_SENSOR)
                {
                    selectiveReadingLowerBoard = 20;
                }
                // N trials need N + 1 six-byte entries: entry k holds the 240 markers at +0, +2
                // and +4 and page, sector and segment at +1, +3 and +5. Entry 0 is checked but not
                // stored, so trial 0 starts at the default row 0. Example: INERTIAL_SENSOR with 2 trials
                // reads entries at 20, 26 and 32.
                for (int counter = 0; counter <= MemoryTrialsNumber; counter++)
                {
                    // Check data consistency.
                    if (_memoryStatusBuffer[0, selectiveReadingLowerBoard] != 240)
                    {
                        return DeviceError.SensorMemoryWrongTrialAddressFormat;
                    }
                    if (_memoryStatusBuffer[0, selectiveReadingLowerBoard+2] != 240)
                    {
                        return DeviceError.SensorMemoryWrongTrialAddressFormat;
                    }
                    if (_memoryStatusBuffer[0, selectiveReadingLowerBoard+4] != 240)
                    {
                        return DeviceError.SensorMemoryWrongTrialAddressFormat;
                    }
                    // Extract address informations.
                    byte page = _memoryStatusBuffer[0, selectiveReadingLowerBoard + 1];
                    // A broken marker in any entry returns SensorMemoryWrongTrialAddressFormat. The
                    // public callers then return the partly filled status instead of throwing.
                    byte sector = _memoryStatusBuffer[0, selectiveReadingLowerBoard + 3];
                    byte segment = _memoryStatusBuffer[0, selectiveReadingLowerBoard + 5];
                    // Store informations for the next trial.
                    if (counter > 0)
                    {
                        _memoryTrialAddrPagSecSeg[counter, 0] = page;
                        _memoryTrialAddrPagSecSeg[counter, 1] = sector;
                        _memoryTrialAddrPagSecSeg[counter, 2] = segment;

                        // Compute trial size.

                        float trialSize = ComputeMemoryTrialSize(_memoryTrialAddrPagSecSeg[counter - 1, 0], _memoryTrialAddrPagSecSeg[counter - 1, 1], _memoryTrialAddrPagSecSeg[counter - 1, 2], _memoryTrialAddrPagSecSeg[counter, 0], _memoryTrialAddrPagSecSeg[counter, 1], _memoryTrialAddrPagSecSeg[counter, 2]);

                        // Trial k − 1 runs from row k − 1 to row k. Its duration in seconds is
                        // rounded to one decimal for the status.
                        sensorsMemoryStatus.SavedTrialsDuration_sec[counter - 1] = (float) System.Math.Round(trialSize, 1);

                        // The scan count expected for a trial is its duration times the configured
                        // rate as returned by SamplingRateHelper. Example: 14.221 s at a rate
                        // converting to 20 gives (int)284.42 = 284 scans.
                        _memoryTrialsScanToTransfer[counter - 1] = (int) (trialSize * SamplingRateHelper.ConvertEnumToUShort(_captureConfiguration.SamplingRate));
                    }
                    // Next trial.
                    selectiveReadingLowerBoard += 6;
                }
                // Both the returned status and the private flag are set, because
                // StartFromSensorMemory checks only the private one.
                sensorsMemoryStatus.SensorSupportsSelectiveMemoryReading = true;
                _sensorSupportsSelectiveMemoryReading = true;
            }
            // Memory is empty.
            if (MemoryTrialsNumber == 0 && _device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading))
            {
                // An empty memory on a capable device still reports selective support, so a later
                // selective start is not refused for lack of it.
                sensorsMemoryStatus.SensorSupportsSelectiveMemoryReading = true;
                _sensorSupportsSelectiveMemoryReading = true;
            }

            return DeviceError.Success;
        }

        // Compute trial size in seconds.
        private static float ComputeMemoryTrialSize(int firstPage, int firstSector, int firstSegment, int lastPage, int lastSector, int lastSegment)
        {
            // Set time to CurrentStart+48 samples.
            const int inc = 51;
            // The start address is moved forward by 51 steps with page carries before the
            // difference is taken. Example: start (16, 0, 0) becomes (67, 0, 0).
            IncrementMemoryAddress(ref firstPage, ref firstSector, ref firstSegment, inc);

            // Correct the trial shift introduced by CurrentStop with respect to CurrentStart adding 48 samples.
            int dy0 = lastPage - firstPage;
            int dy1 = lastSector - firstSector;
            int dy2 = lastSegment - firstSegment;
            // As in the status size calculation, page, sector and segment weigh 256, 65536 and
            // 16777216. Example: end (67, 1, 0) against moved start (67, 0, 0) gives 65536. Then
            // (65536 − 491.42851) / 4571.428 ≈ 14.2285, minus 0.0075 gives 14.221 seconds.
            double operation = (double) (dy0 * 256 + dy1 * 65536 + dy2 * 16777216);
            operation = (operation - 491.42851) / 4571.428;
            operation -= 0.0075;
            // An end address at or before the moved start would give a negative size, so the
            // result is clamped to 0 seconds.
            if (operation < 0) operation = 0.0;
            return (float)operation;
        }

        // Increment memory address values by a specific number of scans.
        private static void IncrementMemoryAddress(ref int pag, ref int sec, ref int seg, int inc)
        {
            // Loop inc times and increment pag,sec and seg.
            for (int counter = 0; counter < inc; counter++)
            {
                // Check if the page pointer is max value.
                if (pag < 255)
                {
                    // Each step adds one page. Page carries into sector after 255, and sector
                    // carries into segment after 255. Example: (255, 3, 0) steps to (0, 4, 0).
                    pag++;
                }
                else
                {
                    // Set page at minimum.
                    pag = 0;
                    // Check if the sector pointer is max value.
                    if (sec < 255)
                    {
                        sec++;
                    }
                    else
                    {
                        // Set sector at minimum.
                        sec = 0;
                        // Check if the segment pointer is max value.
                        if (seg < 7)
                        {
                            // The segment stops at 7. At (255, 255, 7), a step wraps page and
                            // sector to 0 and leaves the segment at 7.
                            seg++;
                        }
                    }
                }
            }
        }

        // Set capture configuration.
        public void Configure(ICaptureConfiguration captureConfiguration)
        {
            // The firmware round-trip runs before anything is stored, so a failed send or a
            // mismatched echo leaves the previous configuration in force.
            if (_device.IsActionAllowed(DeviceAction.ConfigureCapture))
            {
                // Send capture configuration data to firmware and check data.
                DeviceError setCaptureConfigurationError;
                // Fields are copied one by one into the instance owned by this class, so later
                // changes to the caller's object do not affect the stored configuration.
                if ((setCaptureConfigurationError = SendConfiguration(captureConfiguration)) != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, setCaptureConfigurationError);
                }

                // Store new configurations into ICapture.
                _captureConfiguration.SamplingRate = captureConfiguration.SamplingRate;

                _captureConfiguration.ExternalTriggerEnabled = captureConfiguration.ExternalTriggerEnabled;
                _captureConfiguration.ExternalTriggerActiveLevel = captureConfiguration.ExternalTriggerActiveLevel;

                _captureConfiguration.FootSwProtocol = captureConfiguration.FootSwProtocol;

                _captureConfiguration.IMU_AcqType = captureConfiguration.IMU_AcqType;

                _captureConfiguration.FootSwATransducerEnabled.T_A = captureConfiguration.FootSwATransducerEnabled.T_A;
                _captureConfiguration.FootSwATransducerEnabled.T_1 = captureConfiguration.FootSwATransducerEnabled.T_1;
                _captureConfiguration.FootSwATransducerEnabled.T_5 = captureConfiguration.FootSwATransducerEnabled.T_5;
                _captureConfiguration.FootSwATransducerEnabled.T_T = captureConfiguration.FootSwATransducerEnabled.T_T;

                _captureConfiguration.FootSwBTransducerEnabled.T_A = captureConfiguration.FootSwBTransducerEnabled.T_A;
                _captureConfiguration.FootSwBTransducerEnabled.T_1 = captureConfiguration.FootSwBTransducerEnabled.T_1;
                _captureConfiguration.FootSwBTransducerEnabled.T_5 = captureConfiguration.FootSwBTransducerEnabled.T_5;
                _captureConfiguration.FootSwBTransducerEnabled.T_T = captureConfiguration.FootSwBTransducerEnabled.T_T;

                _captureConfiguration.FootSwATransducerThreshold.T_A = captureConfiguration.FootSwATransducerThreshold.T_A;
                _captureConfiguration.FootSwATransducerThreshold.T_1 = captureConfiguration.FootSwATransducerThreshold.T_1;
                _captureConfiguration.FootSwATransducerThreshold.T_5 = captureConfiguration.FootSwATransducerThreshold.T_5;
                _captureConfiguration.FootSwATransducerThreshold.T_T = captureConfiguration.FootSwATransducerThreshold.T_T;

                _captureConfiguration.FootSwBTransducerThreshold.T_A = captureConfiguration.FootSwBTransducerThreshold.T_A;
                _captureConfiguration.FootSwBTransducerThreshold.T_1 = captureConfiguration.FootSwBTransducerThreshold.T_1;
                _captureConfiguration.FootSwBTransducerThreshold.T_5 = captureConfiguration.FootSwBTransducerThreshold.T_5;
                _captureConfiguration.FootSwBTransducerThreshold.T_T = captureConfiguration.FootSwBTransducerThreshold.T_T;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration,
                                             DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        // Return the capture configuration.
        public ICaptureConfiguration Configuration()
        {
            if (_device.IsActionAllowed(DeviceAction.GetCaptureConfiguration))
            {
                // Returns a new object. The nested initializers without new set the transducer
                // members of the instances that the CaptureConfiguration constructor already
                // created, so the caller gets copies and cannot change the stored configuration
                // through them.
                ICaptureConfiguration captureConfigurationTest = new CaptureConfiguration
                {
                    SamplingRate = _captureConfiguration.SamplingRate,
                    ExternalTriggerEnabled = _captureConfiguration.ExternalTriggerEnabled,
                    ExternalTriggerActiveLevel = _captureConfiguration.ExternalTriggerActiveLevel,
                    FootSwProtocol = _captureConfiguration.FootSwProtocol,
                    IMU_AcqType = _captureConfiguration.IMU_AcqType,
                    FootSwATransducerEnabled =
                    {
                        T_A = _captureConfiguration.FootSwATransducerEnabled.T_A,
                        T_1 = _captureConfiguration.FootSwATransducerEnabled.T_1,
                        T_5 = _captureConfiguration.FootSwATransducerEnabled.T_5,
                        T_T = _captureConfiguration.FootSwATransducerEnabled.T_T,
                    },
                    FootSwBTransducerEnabled =
                    {
                        T_A = _captureConfiguration.FootSwBTransducerEnabled.T_A,
                        T_1 = _captureConfiguration.FootSwBTransducerEnabled.T_1,
                        T_5 = _captureConfiguration.FootSwBTransducerEnabled.T_5,
                        T_T = _captureConfiguration.FootSwBTransducerEnabled.T_T,
                    },
                    FootSwATransducerThreshold =
                    {
                        T_A = _captureConfiguration.FootSwATransducerThreshold.T_A,
                        T_1 = _captureConfiguration.FootSwATransducerThreshold.T_1,
                        T_5 = _captureConfiguration.FootSwATransducerThreshold.T_5,
                        T_T = _captureConfiguration.FootSwATransducerThreshold.T_T,
                    },
                    FootSwBTransducerThreshold =
                    {
                        T_A = _captureConfiguration.FootSwBTransducerThreshold.T_A,
                        T_1 = _captureConfiguration.FootSwBTransducerThreshold.T_1,
                        T_5 = _captureConfiguration.FootSwBTransducerThreshold.T_5,
                        T_T = _captureConfiguration.FootSwBTransducerThreshold.T_T,
                    },
                };
                return captureConfigurationTest;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetCaptureConfiguration,
                                             DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        // Turn OFF sensor internal trigger.
        public void TurnInternalTrigger_OFF()
        {
            // Command 216 is sent with no payload. Any error from the device is thrown with its
            // code.
            if (_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
            {
                byte[] inData = null;

                DeviceError sendFirmwareError;
                if ((sendFirmwareError = _device.SendCommand(216, ref inData)) != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_OFF, sendFirmwareError);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_OFF, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        // Turn ON sensor internal trigger.
        public void TurnInternalTrigger_ON()
        {
            // The ON variant is the same round-trip with command 215.
            if (_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
            {
                byte[] outData = null;

                DeviceError sendFirmwareError;
                if ((sendFirmwareError = _device.SendCommand(215, ref outData)) != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_ON, sendFirmwareError);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_ON, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }


        // Inform sensors on dataAvailable event.
        internal void DataTransferDataAvailable(object sender, DataAvailableEventArgs e)
        {
            // Events with no scans are dropped, so the processors never build arrays of length
            // zero. Once disposal starts, every event is ignored.
            if (e.ScanNumber <= 0 || IsDisposing) return;

            // check if sensor memory reading has generated the event.
            if (IsMemoryReading)
            {
                SensorMemoryDataProcess(e);
            }
            else
            {
                // Raise a DataAvailable event.
                if (DataAvailable != null) 
                {
                    DataAvailable(this, e);
                }
            }
        }

        // Initialize memory reading process.
        internal void SensorMemoryDataProcessInitialize()
        {
            // Processing is enabled again here, after SensorMemoryDataProcess turned it off to
            // schedule a restart. The restart path reaches this call through
            // StartFromSensorMemory, so events are ignored for the whole time between the two.
            IsMemoryStatusAvailable = false;
            _memoryStatusBytesCounterStarted = false;
            _isMemoryHeaderRead = false;
            _memoryEndOfTrialDetected = true;
            _memoryScanToTransfer = 0;
            _memoryTransferredScan = 0;
            _memoryCurrentTrialTransferredScan = 0;
            _memoryReadingErrorCode = DeviceError.Success;
            _memoryDataProcessingEnabled = true;

            // Initilialize memory status buffer.
            for (int device = 0; device < 16; device++)
            {
                // All 16 × 224 header bytes are zeroed, so a short or timed-out header cannot pass
                // the 170 and 240 checks with bytes left from a previous read.
                for (int index = 0; index < 224; index++)
                {
                    _memoryStatusBuffer[device, index] = 0;
                }
            }

        }

        // Sensor memory reading process.
        internal void SensorMemoryDataProcess(DataAvailableEventArgs e)
        {
            // Check if the sensor memory data process is enabled.
            if (!_memoryDataProcessingEnabled) return;

            // Create the sensor memory data available event args.
            SensorMemoryDataAvailableEventArgs sensorMemoryEventArgs = new SensorMemoryDataAvailableEventArgs
            {
                Samples = new float[16, e.ScanNumber],
                ImuSamples = new float[16, 4, e.ScanNumber],
                AccelerometerSamples = new float[16, 3, e.ScanNumber],
                GyroscopeSamples = new float[16, 3, e.ScanNumber],
                MagnetometerSamples = new float[16, 3, e.ScanNumber],
                FootSwSamples = new float[2, e.ScanNumber],
                FootSwRawSamples = new float [2, 4, e.ScanNumber],
                SensorStates = new Int16[16, e.ScanNumber],
                FootSwSensorStates = new Int16[2, e.ScanNumber],
                SensorLostPackets = new Int32[16],
            };

            // Understand of we have received the memory status before to assume that sensor are did'nt started internal memory acquisition.
            if (!IsMemoryStatusAvailable && !IsMemoryStatusReading)
            {
                // The counter rises by one per event until a header arrives, so the limit is 20
                // events without a status. During status reads this block is skipped, and
                // GetSensorsMemoryStatus applies its own time limit.
                if (_memoryHeaderReadingTimeoutCounter >= 20)
                {
                    // Up to 5 restarts per download. The count is reset only by a non-restart call
                    // to StartFromSensorMemory.
                    if (_memoryHeaderReadingAttempts < 5)
                    {
                        _memoryHeaderReadingAttempts++;

                        // Turning processing off makes later events return at once. Without this,
                        // events that arrive before the restart stops the transfer would raise the
                        // timeout again and could schedule more restart threads.
                        _memoryDataProcessingEnabled = false;

                        // The restart runs on a background thread, so this handler returns at once
                        // instead of waiting through the 200 ms pause and the stop and start of
                        // the transfer that delivers these events.
                        Thread t;
                        t = new Thread(RestartSensorMemoryDataProcess);
                        t.IsBackground = true;
                        t.Priority = ThreadPriority.Normal;
                        t.Start();

                        return;
                    }
                    else
                    {
                        // Once the attempts are used up, an error event with
                        // TimeoutReadingSensorMemoryStatus and the raw event arrays is raised
                        // on every event. Processing is not stopped, so the scan loop below still
                        // runs.
                        sensorMemoryEventArgs.Samples = e.Samples;
                        sensorMemoryEventArgs.ImuSamples = e.ImuSamples;
                        sensorMemoryEventArgs.AccelerometerSamples = e.AccelerometerSamples;
                        sensorMemoryEventArgs.GyroscopeSamples = e.GyroscopeSamples;
                        sensorMemoryEventArgs.MagnetometerSamples = e.MagnetometerSamples;
                        sensorMemoryEventArgs.SensorStates = e.SensorStates;
                        sensorMemoryEventArgs.FootSwSamples = e.FootSwSamples;
                        sensorMemoryEventArgs.FootSwRawSamples = e.FootSwRawSamples;
                        sensorMemoryEventArgs.FootSwSensorStates = e.FootSwSensorStates;
                        sensorMemoryEventArgs.TrialEnd = false;
                        sensorMemoryEventArgs.TransferredSamplesInPercent = 0;
                        sensorMemoryEventArgs.CurrentTrialTransferredSamplesInPercent = 0;
                        sensorMemoryEventArgs.CurrentTrial = _memoryCurrentTrial + 1;
                        sensorMemoryEventArgs.SamplesNumber = 0;
                        sensorMemoryEventArgs.SavedTrialsNumber = 0;
                        sensorMemoryEventArgs.DataTransferRate = e.DataTransferRate;
                        sensorMemoryEventArgs.LostPackets = e.USBLostPackets;
                        sensorMemoryEventArgs.SensorLostPackets = e.SensorRFLostPackets;
                        sensorMemoryEventArgs.ErrorCode = DeviceError.TimeoutReadingSensorMemoryStatus;

                        // One of these two IsDisposing checks has no effect. The handler is raised
                        // only while undisposed and when a subscriber exists.
                        if (!IsDisposing &&
                            !IsDisposing &&
                            SensorMemoryDataAvailable != null)
                        {
                            SensorMemoryDataAvailable(this, sensorMemoryEventArgs);
                        }
                    }
                }
                else
                {
                    // Increment the timeout counter.
                    _memoryHeaderReadingTimeoutCounter++;
                }
            }
            

            // create variabili helper.
            int scanCounter = 0; 
            // scanCounter is the write index into the outgoing arrays. It counts only data scans,
            // so marker and header scans leave no gaps.
            int ir;
            ushort val;
            bool sensorMemoryHeaderStatusError;
            Thread t1;

            // Now process acquired data for data extraction.
            for (int scan = 0; scan < e.ScanNumber; scan++)
            {
                // Until the header is complete, every scan feeds the header state machine. After
                // it, scans are trial data or trial-end markers.
                if (!_isMemoryHeaderRead)
                {
                    // Port 0's sample finds the start of the header: 65535 for EMG_SENSOR and
                    // ANALOG_GP_SENSOR, and 0 for INERTIAL_SENSOR. The marker scan itself is stored
                    // at bytes 0 and 1.
                    val = (ushort)e.Samples[0, scan];
                    if (_sensorType[0] == SensorType.EMG_SENSOR || _sensorType[0] == SensorType.ANALOG_GP_SENSOR)
                    {
                        // The start flag stops header values equal to the marker from restarting
                        // the count. The transfer counters are zeroed here, so each download's
                        // percentages count only data after its header.
                        if (!_memoryStatusBytesCounterStarted && val == 65535) //Find first marker byte.
                        {
                            _memoryStatusBytesCounterStarted = true;
                            _memoryStatusBytesCounter = 0;
                            _memoryTransferredScan = 0;
                            _memoryCurrentTrialTransferredScan = 0;
                        }
                    }
                    if (_sensorType[0] == SensorType.INERTIAL_SENSOR)
                    {
                        if (!_memoryStatusBytesCounterStarted && val == 0) //Find first marker byte.
                        {
                            _memoryStatusBytesCounterStarted = true;
                            _memoryStatusBytesCounter = 0;
                            _memoryTransferredScan = 0;
                            _memoryCurrentTrialTransferredScan = 0;
                        }
                    }
                    // Each scan adds 2 bytes per port, so 112 scans fill bytes 0 to 223. Scans
                    // after byte 223 until the count reaches 448 are read but neither stored nor
                    // forwarded, and they are consumed before any trial data.
                    if (_memoryStatusBytesCounterStarted)
                    {
                        if (_memoryStatusBytesCounter < 224)
                        {
                            for (ir = 0; ir < 16; ir++)
                            {
                                if (_enabledSensors[ir])
                                {
                                    //Estratto lo sampled in unsigned word.
                                    val = (ushort)e.Samples[ir, scan];
                                    // Immagazzino velocizzando i calcoli.
                                    _memoryStatusBuffer[ir, _memoryStatusBytesCounter] = (byte)(val & 0xff);
                                    // Each 16-bit sample is split low byte first. Example: 0xAAF0
                                    // stores 0xF0 at the current index and 0xAA at the next.
                                    // Disabled ports get zeros, so their bytes never match the
                                    // markers.
                                    _memoryStatusBuffer[ir, _memoryStatusBytesCounter + 1] = (byte)(val / 256);
                                }
                                else
                                {
                                    _memoryStatusBuffer[ir, _memoryStatusBytesCounter] = 0;
                                    _memoryStatusBuffer[ir, _memoryStatusBytesCounter + 1] = 0;
                                }
                            }
                        }
                        // Validation runs once, at the scan whose count equals 224. The count then
                        // goes past this value and the block does not repeat.
                        if (_memoryStatusBytesCounter == 224)
                        {
                            // If the header is not correct, than try to restar the memory reading?
                            if (!IsMemoryStatusReading)
                            {                                
                                sensorMemoryHeaderStatusError = false;
                                if (_enabledSensors[0])
                                {
                                    if (_memoryStatusBuffer[0, 10] != 170)
                                    {
                                        sensorMemoryHeaderStatusError = true;
                                    }
                                    if (_memoryStatusBuffer[0, 11] != 170)
                                    {
                                        sensorMemoryHeaderStatusError = true;
                                    }
                                    if (_memoryStatusBuffer[0, 2] != 240)
                                    {
                                        sensorMemoryHeaderStatusError = true;
                                    }
                                    if (_memoryStatusBuffer[0, 4] != 240)
                                    {
                                        sensorMemoryHeaderStatusError = true;
                                    }
                                    if (_memoryStatusBuffer[0, 6] != 240)
                                    {
                                        sensorMemoryHeaderStatusError = true;
                                    }
                                    if (_memoryStatusBuffer[0, 8] != 240)
                                    {
                                        sensorMemoryHeaderStatusError = true;
                                    }
                                }

                                // If the header is not correct thant start a new thread to restart the memory reading.
                                if (sensorMemoryHeaderStatusError)
                                {
                                    // A bad header uses the same restart path as the timeout and
                                    // shares its 5-attempt count. After the last attempt, a
                                    // SensorMemoryHeaderCorrupted event is raised and the download
                                    // continues with this header.
                                    if (_memoryHeaderReadingAttempts < 5)
                                    {
                                        _memoryHeaderReadingAttempts++;

                                        _memoryDataProcessingEnabled = false;

                                        t1 = new Thread(RestartSensorMemoryDataProcess);
                                        t1.IsBackground = true;
                                        t1.Priority = ThreadPriority.Normal;
                                        t1.Start();

                                        return;
                                    }
                                    else
                                    {
                                        // Create the sensor memory data available event.
                                        sensorMemoryEventArgs.Samples = e.Samples;
                                        // As with the timeout error, the raw event arrays are
                                        // handed over by reference and not copied.
                                        sensorMemoryEventArgs.ImuSamples = e.ImuSamples;
                                        sensorMemoryEventArgs.AccelerometerSamples = e.AccelerometerSamples;
                                        sensorMemoryEventArgs.GyroscopeSamples = e.GyroscopeSamples;
                                        sensorMemoryEventArgs.MagnetometerSamples = e.MagnetometerSamples;
                                        sensorMemoryEventArgs.SensorStates = e.SensorStates;
                                        sensorMemoryEventArgs.FootSwSamples = e.FootSwSamples;
                                        sensorMemoryEventArgs.FootSwRawSamples = e.FootSwRawSamples;
                                        sensorMemoryEventArgs.FootSwSensorStates = e.FootSwSensorStates;
                                        sensorMemoryEventArgs.TrialEnd = false;
                                        sensorMemoryEventArgs.TransferredSamplesInPercent = 0;
                                        sensorMemoryEventArgs.CurrentTrialTransferredSamplesInPercent = 0;
                                        sensorMemoryEventArgs.CurrentTrial = _memoryCurrentTrial + 1;
                                        sensorMemoryEventArgs.SamplesNumber = 0;
                                        sensorMemoryEventArgs.SavedTrialsNumber = 0;
                                        sensorMemoryEventArgs.DataTransferRate = e.DataTransferRate;
                                        sensorMemoryEventArgs.LostPackets = e.USBLostPackets;
                                        sensorMemoryEventArgs.SensorLostPackets = e.SensorRFLostPackets;
                                        sensorMemoryEventArgs.ErrorCode = DeviceError.SensorMemoryHeaderCorrupted;

                                        if (!IsDisposing &&
                                            !IsDisposing &&
                                            SensorMemoryDataAvailable != null)
                                        {
                                            SensorMemoryDataAvailable(this, sensorMemoryEventArgs);
                                        }
                                    }
                                }

                                // If not error occour and memory is empty, than create an event to close the initial window.
                                if (!sensorMemoryHeaderStatusError)
                                {
                                    // Check if memory is empty.
                                    if (_memoryStatusBuffer[0, 9] <= 0)
                                    {
                                        // Create the sensor memory data available event.
                                        sensorMemoryEventArgs.Samples = e.Samples;
                                        // An empty memory means byte 9 of port 0 is 0. A TrialEnd
                                        // event at 100 percent with zero samples tells subscribers
                                        // the download is done.
                                        sensorMemoryEventArgs.ImuSamples = e.ImuSamples;
                                        sensorMemoryEventArgs.AccelerometerSamples = e.AccelerometerSamples;
                                        sensorMemoryEventArgs.GyroscopeSamples = e.GyroscopeSamples;
                                        sensorMemoryEventArgs.MagnetometerSamples = e.MagnetometerSamples;
                                        sensorMemoryEventArgs.SensorStates = e.SensorStates;
                                        sensorMemoryEventArgs.FootSwSamples = e.FootSwSamples;
                                        sensorMemoryEventArgs.FootSwRawSamples = e.FootSwRawSamples;
                                        sensorMemoryEventArgs.FootSwSensorStates = e.FootSwSensorStates;
                                        sensorMemoryEventArgs.TrialEnd = true;
                                        sensorMemoryEventArgs.TransferredSamplesInPercent = 100;
                                        sensorMemoryEventArgs.CurrentTrialTransferredSamplesInPercent = _device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading) ? 100 : 0;
                                        sensorMemoryEventArgs.CurrentTrial = _memoryCurrentTrial + 1;
                                        sensorMemoryEventArgs.SamplesNumber = 0;
                                        sensorMemoryEventArgs.SavedTrialsNumber = 0;
                                        sensorMemoryEventArgs.DataTransferRate = e.DataTransferRate;
                                        sensorMemoryEventArgs.LostPackets = e.USBLostPackets;
                                        sensorMemoryEventArgs.SensorLostPackets = e.SensorRFLostPackets;
                                        sensorMemoryEventArgs.ErrorCode = DeviceError.Success;

                                        if (!IsDisposing &&
                                            !IsDisposing &&
                                            SensorMemoryDataAvailable != null)
                                        {
                                            SensorMemoryDataAvailable(this, sensorMemoryEventArgs);
                                        }
                                    }

                                    // Calcolo la quantita dati da scaricare della memoria.
                                    if (_enabledSensors[0])
                                    {
                                        // The scan total is computed from the same weighted
                                        // used-byte count as the status. 4096 plus 12800 per saved
                                        // trial is taken off, and the result is scaled by 14/32.
                                        // Example: 16777216 with 2 trials gives 16777216 − 4096 −
                                        // 25600 = 16747520, and 16747520 / 32 × 14 = 7327040
                                        // scans.
                                        int byt = _memoryStatusBuffer[0, 9];
                                        int dy3 = _memoryStatusBuffer[0, 7];  // Byte sistema trial memorizzati.
                                        int dy2 = _memoryStatusBuffer[0, 5];  // Byte sistema trial memorizzati.
                                        int dy1 = _memoryStatusBuffer[0, 3];  // Byte sistema trial memorizzati.
                                        double operation = (double)(dy1 * 256 + dy2 * 65536 + dy3 * 16777216);
                                        double dati = operation - 4096.0 - byt * 256 * 50;
                                        if (dati < 0) dati = 0.0;
                                        // A value of 0 turns off the overall percentage, which the
                                        // progress code then reports as 0.
                                        _memoryScanToTransfer = (int)(dati / 32 * 14);
                                    }
                                    else
                                    {
                                        _memoryScanToTransfer = 0;
                                    }
                                }
                            }
                            
                            // set memory status available.
                            IsMemoryStatusAvailable = true;
                        }


                        // After 448 bytes, that is 225 scans counting the marker, the header is
                        // complete. The scan that reaches 448 still adds 2, and the next scan goes
                        // to the trial data branch.
                        if (_sensorType[0] == SensorType.EMG_SENSOR || _sensorType[0] == SensorType.ANALOG_GP_SENSOR)
                        {
                            if (_memoryStatusBytesCounter == 448)
                            {
                                _isMemoryHeaderRead = true;
                            }
                        }
                        if (_sensorType[0] == SensorType.INERTIAL_SENSOR)
                        {
                            if (_memoryStatusBytesCounter == 448)
                            {
                                _isMemoryHeaderRead = true;
                            }
                        }



                        _memoryStatusBytesCounter += 2;
                    }
                }
                else // File data
                {
                    // For EMG_SENSOR and ANALOG_GP_SENSOR, a port 0 sample other than 65535 is data
                    // and 65535 marks the end of a trial. The INERTIAL_SENSOR branch below is the
                    // same with 0 as the marker.
                    if (_sensorType[0] == SensorType.EMG_SENSOR || _sensorType[0] == SensorType.ANALOG_GP_SENSOR)
                    {
                        // A data scan clears the end-of-trial flag, so the next marker raises
                        // exactly one TrialEnd. Further markers in a row are ignored.
                        if (e.Samples[0, scan] != 65535f)
                        {
                            _memoryEndOfTrialDetected = false;
                            for (ir = 0; ir < 16; ir++)
                            {
                                // Samples are re-centred on 32768 and scaled. Example: 33768 gives
                                // 1000 × 0.10070800781 ≈ 100.708. All 16 ports are copied whether
                                // enabled or not, and the other channels are passed on unscaled.
                                sensorMemoryEventArgs.Samples[ir, scanCounter] = (float)((e.Samples[ir, scan] - 32768) * 0.10070800781);

                                for (int jr = 0; jr < 3; jr++)
                                    sensorMemoryEventArgs.AccelerometerSamples[ir, jr, scanCounter] = e.AccelerometerSamples[ir, jr, scan];

                                for (int jr = 0; jr < 3; jr++)
                                    sensorMemoryEventArgs.GyroscopeSamples[ir, jr, scanCounter] = e.GyroscopeSamples[ir, jr, scan];

                                for (int jr = 0; jr < 3; jr++)
                                    sensorMemoryEventArgs.MagnetometerSamples[ir, jr, scanCounter] = e.MagnetometerSamples[ir, jr, scan];

                                sensorMemoryEventArgs.SensorStates[ir, scanCounter] = e.SensorStates[ir, scan];

                                for (int jr = 0; jr < 4; jr++)
                                    sensorMemoryEventArgs.ImuSamples[ir, jr, scanCounter] = e.ImuSamples[ir, jr, scan];
                            }
                            // Both footswitch channels, their four raw transducers and their
                            // states are copied at the same compact index.
                            for (int jr = 0; jr < 4; jr++)
                                sensorMemoryEventArgs.FootSwRawSamples[0, jr, scanCounter] = e.FootSwRawSamples[0, jr, scan];
                            for (int jr = 0; jr < 4; jr++)
                                sensorMemoryEventArgs.FootSwRawSamples[1, jr, scanCounter] = e.FootSwRawSamples[1, jr, scan];


                            sensorMemoryEventArgs.FootSwSamples[0, scanCounter] = e.FootSwSamples[0, scan];
                            sensorMemoryEventArgs.FootSwSamples[1, scanCounter] = e.FootSwSamples[1, scan];
                            sensorMemoryEventArgs.FootSwSensorStates[0, scanCounter] = e.FootSwSensorStates[0, scan];
                            sensorMemoryEventArgs.FootSwSensorStates[1, scanCounter] = e.FootSwSensorStates[1, scan];


                            // The overall and per-trial counters grow only with data scans, so
                            // markers and headers never count toward progress.
                            scanCounter++;
                            _memoryTransferredScan++;
                            _memoryCurrentTrialTransferredScan++;
                        }
                        else
                        {
                            if (!_memoryEndOfTrialDetected)
                            {
                                // The trial-end event carries the scans gathered from the start of
                                // this event, or since the previous marker in it, up to this
                                // marker.
                                sensorMemoryEventArgs.TrialEnd = true;
                                sensorMemoryEventArgs.SamplesNumber = scanCounter;
                                sensorMemoryEventArgs.SavedTrialsNumber = _memoryStatusBuffer[0, 9];
                                val = _memoryStatusBuffer[0, 9];
                                if (_memoryScanToTransfer > 0)
                                {
                                    // Calcolo la percentuale della memoria.
                                    if (val == (_memoryCurrentTrial + 1) && !IsMemorySelectiveReading)
                                    {
                                        // The full download reaches 100 percent at the last saved
                                        // trial. Example: with 3 saved trials, the end of trial
                                        // index 2 gives 3 == 2 + 1. Selective reads always use the
                                        // computed ratio.
                                        sensorMemoryEventArgs.TransferredSamplesInPercent = 100;
                                    }
                                    else
                                    {
                                        // Multiplying in long avoids an overflow of int before the
                                        // division, and the result is clamped to 0 to 100.
                                        // Example: 3663520 of 7327040 scans gives 50.
                                        long perc = (long)_memoryTransferredScan * 100;
                                        perc /= _memoryScanToTransfer;
                                        if (perc > 100) perc = 100;
                                        if (perc < 0) perc = 0;
                                        sensorMemoryEventArgs.TransferredSamplesInPercent = (int)perc;
                                    }
                                    sensorMemoryEventArgs.CurrentTrialTransferredSamplesInPercent = _device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading) ? 100 : 0;
                                }
                                else
                                {
                                    sensorMemoryEventArgs.TransferredSamplesInPercent = 0;
                                    sensorMemoryEventArgs.CurrentTrialTransferredSamplesInPercent = 0;
                                }
                                // CurrentTrial is 1-based for subscribers, while
                                // _memoryCurrentTrial indexes the per-trial arrays from 0.
                                sensorMemoryEventArgs.CurrentTrial = _memoryCurrentTrial + 1;
                                sensorMemoryEventArgs.DataTransferRate = e.DataTransferRate;
                                sensorMemoryEventArgs.LostPackets = e.USBLostPackets;
                                sensorMemoryEventArgs.SensorLostPackets = e.SensorRFLostPackets;
                                sensorMemoryEventArgs.ErrorCode = _memoryReadingErrorCode;

                                // The index is reset before the event is raised. The current count
                                // is already stored in SamplesNumber, and the next trial's scans
                                // are written from index 0.
                                scanCounter = 0;

                                if (!IsDisposing &&
                                    !IsMemoryStatusReading &&
                                    SensorMemoryDataAvailable != null)
                                {
                                    SensorMemoryDataAvailable(this, sensorMemoryEventArgs);
                                }

                                // Increment memory counter.
                                if (_memoryCurrentTrial < 29) _memoryCurrentTrial++;

                                // The trial index stops at 29, inside the 31-entry per-trial array
                                // read below, and the per-trial counter restarts for the next
                                // trial.
                                _memoryCurrentTrialTransferredScan = 0;

                                _memoryEndOfTrialDetected = true;
                            }
                        }
                    }
                    // INERTIAL_SENSOR trial data is handled the same way, with 0 as the end marker.
                    if (_sensorType[0] == SensorType.INERTIAL_SENSOR)
                    {
                        if (e.Samples[0, scan] != 0f)
                        {
                            _memoryEndOfTrialDetected = false;
                            for (ir = 0; ir < 16; ir++)
                            {
                                sensorMemoryEventArgs.Samples[ir, scanCounter] = (float)((e.Samples[ir, scan] - 32768) * 0.10070800781);

                                for (int jr = 0; jr < 3; jr++)
                                    sensorMemoryEventArgs.AccelerometerSamples[ir, jr, scanCounter] = e.AccelerometerSamples[ir, jr, scan];

                                for (int jr = 0; jr < 3; jr++)
                                    sensorMemoryEventArgs.GyroscopeSamples[ir, jr, scanCounter] = e.GyroscopeSamples[ir, jr, scan];

                                for (int jr = 0; jr < 3; jr++)
                                    sensorMemoryEventArgs.MagnetometerSamples[ir, jr, scanCounter] = e.MagnetometerSamples[ir, jr, scan];

                                sensorMemoryEventArgs.SensorStates[ir, scanCounter] = e.SensorStates[ir, scan];

                                for (int jr = 0; jr < 4; jr++)
                                    sensorMemoryEventArgs.ImuSamples[ir, jr, scanCounter] = e.ImuSamples[ir, jr, scan];
                            }
                            for (int jr = 0; jr < 4; jr++)
                                sensorMemoryEventArgs.FootSwRawSamples[0, jr, scanCounter] = e.FootSwRawSamples[0, jr, scan];
                            for (int jr = 0; jr < 4; jr++)
                                sensorMemoryEventArgs.FootSwRawSamples[1, jr, scanCounter] = e.FootSwRawSamples[1, jr, scan];


                            sensorMemoryEventArgs.FootSwSamples[0, scanCounter] = e.FootSwSamples[0, scan];
                            sensorMemoryEventArgs.FootSwSamples[1, scanCounter] = e.FootSwSamples[1, scan];
                            sensorMemoryEventArgs.FootSwSensorStates[0, scanCounter] = e.FootSwSensorStates[0, scan];
                            sensorMemoryEventArgs.FootSwSensorStates[1, scanCounter] = e.FootSwSensorStates[1, scan];


                            scanCounter++;
                            _memoryTransferredScan++;
                            _memoryCurrentTrialTransferredScan++;
                        }
                        else
                        {
                            if (!_memoryEndOfTrialDetected)
                            {
                                sensorMemoryEventArgs.TrialEnd = true;
                                sensorMemoryEventArgs.SamplesNumber = scanCounter;
                                sensorMemoryEventArgs.SavedTrialsNumber = _memoryStatusBuffer[0, 9];
                                val = _memoryStatusBuffer[0, 9];
                                if (_memoryScanToTransfer > 0)
                                {
                                    // Calcolo la percentuale della memoria.
                                    if (val == (_memoryCurrentTrial + 1) && !IsMemorySelectiveReading)
                                    {
                                        sensorMemoryEventArgs.TransferredSamplesInPercent = 100;
                                    }
                                    else
                                    {
                                        long perc = (long)_memoryTransferredScan * 100;
                                        perc /= _memoryScanToTransfer;
                                        if (perc > 100) perc = 100;
                                        if (perc < 0) perc = 0;
                                        sensorMemoryEventArgs.TransferredSamplesInPercent = (int)perc;
                                    }
                                    sensorMemoryEventArgs.CurrentTrialTransferredSamplesInPercent = _device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading) ? 100 : 0;
                                }
                                else
                                {
                                    sensorMemoryEventArgs.TransferredSamplesInPercent = 0;
                                    sensorMemoryEventArgs.CurrentTrialTransferredSamplesInPercent = 0;
                                }
                                sensorMemoryEventArgs.CurrentTrial = _memoryCurrentTrial + 1;
                                sensorMemoryEventArgs.DataTransferRate = e.DataTransferRate;
                                sensorMemoryEventArgs.LostPackets = e.USBLostPackets;
                                sensorMemoryEventArgs.SensorLostPackets = e.SensorRFLostPackets;
                                sensorMemoryEventArgs.ErrorCode = _memoryReadingErrorCode;

                                scanCounter = 0;

                                if (!IsDisposing &&
                                    !IsMemoryStatusReading &&
                                    SensorMemoryDataAvailable != null)
                                {
                                    SensorMemoryDataAvailable(this, sensorMemoryEventArgs);
                                }

                                // Increment memory counter.
                                if (_memoryCurrentTrial < 29) _memoryCurrentTrial++;

                                _memoryCurrentTrialTransferredScan = 0;

                                _memoryEndOfTrialDetected = true;
                            }
                        }
                    }
                }
            }

            // Check if data are available to be notified to the user.
            if (scanCounter > 0 &&
                !IsDisposing)
            {
                // Scans left over after the last marker in this event go out as a progress event
                // with TrialEnd false.
                sensorMemoryEventArgs.TrialEnd = false;
                sensorMemoryEventArgs.SamplesNumber = scanCounter;
                sensorMemoryEventArgs.SavedTrialsNumber = _memoryStatusBuffer[0, 9];
                if (_memoryScanToTransfer > 0)
                {
                    // Calcolo la percentuale della memoria.
                    long perc = (long)_memoryTransferredScan * 100;
                    perc /= _memoryScanToTransfer;
                    if (perc > 100) perc = 100;
                    if (perc < 0) perc = 0;
                    sensorMemoryEventArgs.TransferredSamplesInPercent = (int)perc;
                }
                else
                {
                    sensorMemoryEventArgs.TransferredSamplesInPercent = 0;
                }
                // The per-trial percentage uses the scan count from the status read. Example: 142
                // of 284 scans gives 50. When the count is 0, for example without selective
                // support, 0 is reported.
                if (_memoryTrialsScanToTransfer[_memoryCurrentTrial] > 0)
                {
                    // Calcolo la percentuale della memoria.
                    long perc = (long)_memoryCurrentTrialTransferredScan * 100;
                    perc /= _memoryTrialsScanToTransfer[_memoryCurrentTrial];
                    if (perc > 100) perc = 100;
                    if (perc < 0) perc = 0;
                    sensorMemoryEventArgs.CurrentTrialTransferredSamplesInPercent = (int)perc;
                }
                else
                {
                    sensorMemoryEventArgs.CurrentTrialTransferredSamplesInPercent = 0;
                }
                sensorMemoryEventArgs.CurrentTrial = _memoryCurrentTrial + 1;
                sensorMemoryEventArgs.DataTransferRate = e.DataTransferRate;
                sensorMemoryEventArgs.LostPackets = e.USBLostPackets;
                sensorMemoryEventArgs.SensorLostPackets = e.SensorRFLostPackets;
                sensorMemoryEventArgs.ErrorCode = _memoryReadingErrorCode;

                // No progress events are raised during status or info reads. Those callers read
                // only the header buffer.
                if (!IsMemoryStatusReading && SensorMemoryDataAvailable != null)
                {
                    SensorMemoryDataAvailable(this, sensorMemoryEventArgs);
                }
            }
        }


        #region " Helpers "
        // Send current configuration to the device.
        internal DeviceError SendCurrentConfiguration()
        {
            // Send capture configuration data to firmware and check data.
            DeviceError sendCaptureConfiguration = SendConfiguration(_captureConfiguration);

            // Resends the stored configuration through the same checked round-trip, returning an
            // error code instead of throwing.
            return sendCaptureConfiguration;
        }

        // Set default configurations.
        internal void SetDefaultConfiguration()
        {
            // Defaults are applied once by the constructor. The sampling rate and footswitch
            // settings do not depend on the device type.
            _captureConfiguration.SamplingRate = SamplingRate.Hz_2000;

            // The trigger defaults depend on the device request: the master request uses the
            // internal trigger, active high. Other requests keep whatever CaptureConfiguration sets
            // by default.
            if (_deviceReq == Definitions.DeviceConstant.DEVICE_MASTER_MASTERSLAVE_REQ)
            {
                _captureConfiguration.ExternalTriggerEnabled = false;
                _captureConfiguration.ExternalTriggerActiveLevel = (int)DaqSysInterface.ExternalTriggerActiveLevel.TriggerUp;
            }

            // The slave requests default to the external trigger, active low.
            if (_deviceReq == Definitions.DeviceConstant.DEVICE_SLAVE_MASTERSLAVE_REQ || _deviceReq == Definitions.DeviceConstant.DEVICE_SLAVE_REQ)
            {
                _captureConfiguration.ExternalTriggerEnabled = true;
                _captureConfiguration.ExternalTriggerActiveLevel = (int)DaqSysInterface.ExternalTriggerActiveLevel.TriggerDown;
            }
            // All eight transducers are enabled by default, each with a threshold of 20.
            _captureConfiguration.FootSwProtocol = FootSwProtocol.FullFoot;
            _captureConfiguration.IMU_AcqType = ImuAcqType.RawData;
            
            _captureConfiguration.FootSwATransducerEnabled.T_A = true;
            _captureConfiguration.FootSwATransducerEnabled.T_1 = true;
            _captureConfiguration.FootSwATransducerEnabled.T_5 = true;
            _captureConfiguration.FootSwATransducerEnabled.T_T = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_A = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_1 = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_5 = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_T = true;

            _captureConfiguration.FootSwATransducerThreshold.T_A = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_1 = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_5 = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_T = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_A = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_1 = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_5 = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_T = 20;
        }

        // Send capture configuration data to firmware and check data.
        internal DeviceError SendConfiguration(ICaptureConfiguration captureConfiguration)
        {
            // Store IMU_AcqType into sensor variable.
            _device._sensor.SetIMU_AcqType(captureConfiguration.IMU_AcqType);

            // Set external trigger configuration, internal or external.
            DeviceError sendFirmwareError;
            // The trigger source is sent first, with command 219 for external and 218 for
            // internal. A failure there returns before the parameter block is sent.
            byte[] outData = null;
            // The IMU acquisition type is given to the sensor object above before any command is
            // sent. It keeps the new value even if a later step fails.
            if (captureConfiguration.ExternalTriggerEnabled)
            {
                if ((sendFirmwareError = _device.SendCommand(219, ref outData)) != DeviceError.Success)
                {
                    return sendFirmwareError;
                }
            }
            else
            {
                if ((sendFirmwareError = _device.SendCommand(218, ref outData))
                    != DeviceError.Success)
                {
                    return sendFirmwareError;
                }
            }

            // Encode capture configuration data into device.
            byte[] outData1 = new byte[38];
            // The parameters are encoded into a 38-byte block. Command 211 takes the block by ref,
            // so the device reply replaces its contents.
            if ((sendFirmwareError = CaptureConfigurationConverter.EncodeParameters(captureConfiguration, outData1)) != DeviceError.Success)
            {
                return sendFirmwareError;
            }

            // Send capture configuration data to device and get data from device.
            if ((sendFirmwareError = _device.SendCommand(211, ref outData1)) != DeviceError.Success)
            {
                return sendFirmwareError;
            }

            // Check received data are consistents with data sent.
            CaptureConfiguration captureConfigurationTest = new CaptureConfiguration();
            // The reply is decoded into a new configuration and compared with the one that was
            // sent.
            if ((sendFirmwareError = CaptureConfigurationConverter.DecodeParameters(captureConfigurationTest, outData1)) != DeviceError.Success)
            {
                return sendFirmwareError;
            }
            // Only the sampling rate is compared, so a reply that differs in any other field still
            // counts as success.
            sendFirmwareError = CompareConfigurations(captureConfiguration, captureConfigurationTest);
            return sendFirmwareError;
            
        }

        // Compara due configurazioni di acquisizione.
        private static DeviceError CompareConfigurations(ICaptureConfiguration captureConfiguration1, ICaptureConfiguration captureConfiguration2)
        {
            // A rate mismatch gives ReadingBackCaptureConfigurationSamplingRate, and Configure then
            // throws without storing the new settings.
            if (captureConfiguration1.SamplingRate != captureConfiguration2.SamplingRate)
            {
                return DeviceError.ReadingBackCaptureConfigurationSamplingRate;
            }
            return DeviceError.Success;
        }

        // Get the value of _isDisposing in a thread safe way.
        private bool IsDisposing
        {
            get
            {
                // Read by the event path on the transfer thread and written by Dispose, so both
                // sides take the same lock.
                lock (_isDisposingLocker)
                {
                    return _isDisposing;
                }
            }
            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }
        #endregion

        #region Managed and Unmanaged parts
        // Class destructor.
        ~Capture()
        {
            // The finalizer only sets the disposing flags, because this class releases no
            // resources of its own.
            Dispose(false);
        }

        // Dispose all the object.
        public void Dispose()
        {
            // SuppressFinalize stops the finalizer from running after an explicit dispose.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Called by Dispose.
        protected virtual void Dispose(bool disposing)
        {
            // Disposal only sets IsDisposing, which silences the event paths. The data transfer is
            // not stopped here.
            if (!_disposed)
            {
                // Set disposing state.
                IsDisposing = true;
                _disposed = true;
             }
        }
        #endregion

        #region " Helpers "
        // Get the value of _isMemoryReading in a thread safe way.
        private bool IsMemoryReading
        {
            get
            {
                // Written by the start and status methods on the caller thread, and read by
                // DataTransferDataAvailable on the transfer thread to choose between live and
                // memory routing.
                lock (_isMemoryReadingLocker)
                {
                    return _isMemoryReading;
                }
            }
            set
            {
                lock (_isMemoryReadingLocker)
                {
                    _isMemoryReading = value;
                }
            }
        }

        // Get the value of _isMemoryStatusReading in a thread safe way.
        private bool IsMemoryStatusReading
        {
            get
            {
                lock (_isMemoryStatusReadingLocker)
                {
                    return _isMemoryStatusReading;
                }
            }
            set
            {
                lock (_isMemoryStatusReadingLocker)
                {
                    _isMemoryStatusReading = value;
                }
            }
        }

        // Get the value of _isMemoryStatusAvailable in a thread safe way.
        private bool IsMemoryStatusAvailable
        {
            get
            {
                lock (_isMemoryStatusAvailableLocker)
                {
                    return _isMemoryStatusAvailable;
                }
            }
            set
            {
                lock (_isMemoryStatusAvailableLocker)
                {
                    _isMemoryStatusAvailable = value;
                }
            }
        }

        // Get the value of _memoryHeaderReadingLostPackets in a thread safe way.
        private int[] SensorMemoryHeaderReadingLostPackets
        {
            get
            {
                // The lock covers only the array reference. Element writes, such as the resets in
                // the start and status methods, are done without it.
                lock (_sensorMemoryHeaderReadingLostPacketsLocker)
                {
                    return _memoryHeaderReadingLostPackets;
                }
            }
            set
            {
                lock (_sensorMemoryHeaderReadingLostPacketsLocker)
                {
                    _memoryHeaderReadingLostPackets = value;
                }
            }
        }

        // Get the value of _isMemorySelectiveReading in a thread safe way.
        private bool IsMemorySelectiveReading
        {
            get
            {
                lock (_isMemorySelectiveReadingLocker)
                {
                    return _isMemorySelectiveReading;
                }
            }
            set
            {
                lock (_isMemorySelectiveReadingLocker)
                {
                    _isMemorySelectiveReading = value;
                }
            }
        }

        // Get the value of _memorySelectiveTrial in a thread safe way.
        private int MemorySelectiveTrial
        {
            get
            {
                lock (_memorySelectiveTrialLocker)
                {
                    return _memorySelectiveTrial;
                }
            }
            set
            {
                lock (_memorySelectiveTrialLocker)
                {
                    _memorySelectiveTrial = value;
                }
            }
        }

        // Get the value of _memoryTrialsNumber in a thread safe way.
        private int MemoryTrialsNumber
        {
            get
            {
                lock (_memoryTrialsNumberLocker)
                {
                    return _memoryTrialsNumber;
                }
            }
            set
            {
                lock (_memoryTrialsNumberLocker)
                {
                    _memoryTrialsNumber = value;
                }
            }
        }
        #endregion
    }
}
