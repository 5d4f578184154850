/*
 * Turns a stream of acquisition blocks into blocks whose missing samples are filled by linear
 * interpolation, using two alternating buffer sets and returning each block one call late.
 * ProcessData copies the incoming block into the free set and finds the first valid sample of
 * every tracked channel in it. It then bridges the gap between the previous block's tail and the
 * new block's head, fills the previous block's interior gaps and returns that previous block. Sync
 * samples are handled unless memory is being read back, and IMU axes only in raw mixed
 * acquisition. During read-back, separator sequences in sensor 0's Samples row are zeroed.
 */
namespace Solbevel.DaqSys {
    using EncDec;
    using Solbevel.DaqSysInterface;
    using IxviRo.Shared.Definitions;
    internal class DataProcessing {
        
        /// <summary>
        /// Value placed in an accelerometer, gyroscope or magnetometer sample to mark it as
        /// missing. The search and interpolation methods compare against it with ==, which matches
        /// exactly because 100000 has an exact float representation. Any sample holding this value
        /// is treated as a gap and, where valid samples exist on both sides, is overwritten with an
        /// interpolated value.
        /// </summary>
        private const float NotSignificantImuSampleValue = 100000f;
        /// <summary>
        /// Marker for a missing sync sample, used like the IMU marker but on the single sync
        /// channel. Because it is a different value, the two kinds of gap are detected
        /// independently; -1000000 is also exactly representable, so the == tests are exact.
        /// </summary>
        private const float NotSignificantSyncSampleValue = -1000000f;
        /// <summary>
        /// Which buffer set (1 or 2) the next incoming block is copied into. The other set holds
        /// the block received on the previous call, which is the one finished and returned;
        /// ProcessData flips this value on every call after the first.
        /// </summary>
        private int _procBuffCurrNum;
        /// <summary>
        /// True until the first block has been stored. That first call has no earlier block to
        /// return, so ProcessData only records where the block's first valid samples are and
        /// returns null.
        /// </summary>
        private bool _procBuffFirstTime;
        /// <summary>
        /// Scan count of the block held in set 1. The per-scan arrays are sized for maxScan, but
        /// only the first ScanNumber columns are refreshed per block, and every search,
        /// interpolation and separator loop on set 1 is bounded by this value rather than by the
        /// array length.
        /// </summary>
        private int _procBuffScanNumber1;        
        /// <summary>
        /// Set 1 buffers, indexed [sensor, scan] or [sensor, sample type or axis, scan]. Only the
        /// accelerometer, gyroscope, magnetometer and sync arrays are interpolated. Sensor 0's row
        /// of the Samples array is changed only by separator zeroing, and the remaining arrays are
        /// copied through unchanged.
        /// </summary>
        private readonly float[,] _procBuffSamples1;
        private readonly float[,] _procBuffFootSwSamples1;
        private readonly float[,,] _procBuffFootSwRawSamples1;
        private readonly float[,,] _procBuffImuSamples1;
        private readonly float[,,] _procBuffAccelerometerSamples1;
        private readonly float[,,] _procBuffGyroscopeSamples1;
        private readonly float[,,] _procBuffMagnetometerSamples1;        
        private readonly float[] _procBuffSyncSamples1;
        private readonly short[,] _procBuffSensorStates1;
        private readonly short[,] _procBuffFootSwSensorStates1;
        private bool _procBuffStartTriggerDetected1;
        private bool _procBuffStopTriggerDetected1;
        private int _procBuffStartTriggerScan1;
        private int _procBuffStopTriggerScan1;
        private int _procBuffDataTransferRate1;
        private readonly int[] _procBuffSensorRFLostPackets1;
        private int _procUSBlostPackets1;
        /// <summary>
        /// Set 2 mirrors set 1 field for field; the two sets swap roles on every call, one
        /// receiving the new block while the other is completed and returned.
        /// </summary>
        private int _procBuffScanNumber2;
        private readonly float[,] _procBuffSamples2;
        private readonly float[,] _procBuffFootSwSamples2;
        private readonly float[,,] _procBuffFootSwRawSamples2;
        private readonly float[,,] _procBuffImuSamples2;
        private readonly float[,,] _procBuffAccelerometerSamples2;
        private readonly float[,,] _procBuffGyroscopeSamples2;
        private readonly float[,,] _procBuffMagnetometerSamples2;
        private readonly float[] _procBuffSyncSamples2;
        private readonly short[,] _procBuffSensorStates2;
        private readonly short[,] _procBuffFootSwSensorStates2;
        private bool _procBuffStartTriggerDetected2;
        private bool _procBuffStopTriggerDetected2;
        private int _procBuffStartTriggerScan2;
        private int _procBuffStopTriggerScan2;
        private int _procBuffDataTransferRate2;
        private readonly int[] _procBuffSensorRFLostPackets2;
        private int _procUSBlostPackets2;        
        /// <summary>
        /// Per sensor and axis, for each set: the index of the first valid sample, its value, and
        /// the length of the marker run before it; and the index of the last valid sample, its
        /// value, and the marker run after it. An index of RemarkableValue.NotPresent means the
        /// block had no valid sample on that channel. The first-sample entries of a set are
        /// computed when the block arrives, and the last-sample entries one call later, just before
        /// the block is finished.
        /// </summary>
        private readonly int[,] _procFirstSignificantAccSampleIndex1;
        private readonly float[,] _procFirstSignificantAccSampleValue1;
        private readonly int[,] _procFirstNotSignificantAccSampleSeqLen1;
        private readonly int[,] _procLastSignificantAccSampleIndex1;
        private readonly float[,] _procLastSignificantAccSampleValue1;
        private readonly int[,] _procLastNotSignificantAccSampleSeqLen1;
        private readonly int[,] _procFirstSignificantAccSampleIndex2;
        private readonly float[,] _procFirstSignificantAccSampleValue2;
        private readonly int[,] _procFirstNotSignificantAccSampleSeqLen2;
        private readonly int[,] _procLastSignificantAccSampleIndex2;
        private readonly float[,] _procLastSignificantAccSampleValue2;
        private readonly int[,] _procLastNotSignificantAccSampleSeqLen2;        
        private readonly int[,] _procFirstSignificantGyroSampleIndex1;
        private readonly float[,] _procFirstSignificantGyroSampleValue1;
        private readonly int[,] _procFirstNotSignificantGyroSampleSeqLen1;
        private readonly int[,] _procLastSignificantGyroSampleIndex1;
        private readonly float[,] _procLastSignificantGyroSampleValue1;
        private readonly int[,] _procLastNotSignificantGyroSampleSeqLen1;
        private readonly int[,] _procFirstSignificantGyroSampleIndex2;
        private readonly float[,] _procFirstSignificantGyroSampleValue2;
        private readonly int[,] _procFirstNotSignificantGyroSampleSeqLen2;
        private readonly int[,] _procLastSignificantGyroSampleIndex2;
        private readonly float[,] _procLastSignificantGyroSampleValue2;
        private readonly int[,] _procLastNotSignificantGyroSampleSeqLen2;        
        private readonly int[,] _procFirstSignificantMagSampleIndex1;
        private readonly float[,] _procFirstSignificantMagSampleValue1;
        private readonly int[,] _procFirstNotSignificantMagSampleSeqLen1;
        private readonly int[,] _procLastSignificantMagSampleIndex1;
        private readonly float[,] _procLastSignificantMagSampleValue1;
        private readonly int[,] _procLastNotSignificantMagSampleSeqLen1;
        private readonly int[,] _procFirstSignificantMagSampleIndex2;
        private readonly float[,] _procFirstSignificantMagSampleValue2;
        private readonly int[,] _procFirstNotSignificantMagSampleSeqLen2;
        private readonly int[,] _procLastSignificantMagSampleIndex2;
        private readonly float[,] _procLastSignificantMagSampleValue2;
        private readonly int[,] _procLastNotSignificantMagSampleSeqLen2;
        /// <summary>
        /// The same first and last bookkeeping for the single sync channel, so these are scalars
        /// rather than arrays. They are not updated while memory is being read back, since
        /// ProcessData skips the sync steps then.
        /// </summary>
        private int _procFirstSignificantSyncSampleIndex1;
        private float _procFirstSignificantSyncSampleValue1;
        private int _procFirstNotSignificantSyncSampleSeqLen1;
        private int _procLastSignificantSyncSampleIndex1;
        private float _procLastSignificantSyncSampleValue1;
        private int _procLastNotSignificantSyncSampleSeqLen1;
        private int _procFirstSignificantSyncSampleIndex2;
        private float _procFirstSignificantSyncSampleValue2;
        private int _procFirstNotSignificantSyncSampleSeqLen2;
        private int _procLastSignificantSyncSampleIndex2;
        private float _procLastSignificantSyncSampleValue2;
        private int _procLastNotSignificantSyncSampleSeqLen2;
        // *******************  MEMORY READING STUFF ********************
        private bool _isFirstSeparatorSequence;
        /// <summary>
        /// Number of upcoming scans of sensor 0's Samples row to overwrite with zero without
        /// feeding them to MemoryMarkerFinder. It is a field shared by FindSeparatorSeq1 and
        /// FindSeparatorSeq2, so a countdown started near the end of one block carries on into the
        /// following blocks.
        /// </summary>
        private int _separatorScanCounter;
        /// <summary>
        /// Number of upcoming scans to pass over untouched, neither zeroed nor fed to the finder.
        /// It is consumed before _separatorScanCounter is looked at, so after a handshake the skip
        /// period comes first and any zeroing period follows it.
        /// </summary>
        private int _nopScanCounter;
        /// <summary>
        /// _device is queried in the separator search to choose how the scans after the handshake
        /// are handled. _dataTransfer supplies the per-sensor type array that decides which sensor
        /// slots the IMU and separator steps touch.
        /// </summary>
        private readonly Device _device;
        private readonly DataTransfer _dataTransfer;
 #region PUBLIC METHODS

        /// <summary>
        /// maxScan is the largest ScanNumber any block may carry. Every per-scan array of both sets
        /// is allocated with that many columns, and the copy loops in ProcessData index up to the
        /// incoming ScanNumber, so a larger block would run past the end of these arrays. The
        /// per-sensor and per-axis tracking arrays do not depend on maxScan.
        /// </summary>
        public DataProcessing(DataTransfer dataTransfer, int maxScan, Device device) {
            _dataTransfer = dataTransfer;
            _device = device;
            _procBuffSamples1 = new float[DeviceSettings.MaxSensorsNumber, maxScan];
            _procBuffFootSwSamples1 = new float[DeviceSettings.MaxFootSwsNumber, maxScan];
            _procBuffFootSwRawSamples1 = new float[DeviceSettings.MaxFootSwsNumber, DeviceSettings.MaxSampleTypesNumber,
                                                   maxScan];
            _procBuffImuSamples1 = new float[DeviceSettings.MaxSensorsNumber,
                                             DeviceSettings.MaxSampleTypesNumber, maxScan];
            _procBuffAccelerometerSamples1 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber,
                                                       maxScan];
            _procBuffGyroscopeSamples1 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber, maxScan];
            _procBuffMagnetometerSamples1 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber,
                                                      maxScan];
            _procBuffSyncSamples1 = new float[maxScan];
            _procBuffSensorStates1 = new short[DeviceSettings.MaxSensorsNumber, maxScan];
            _procBuffFootSwSensorStates1 = new short[DeviceSettings.MaxFootSwsNumber, maxScan];
            _procBuffSensorRFLostPackets1 = new int[DeviceSettings.MaxSensorsNumber];
            _procFirstSignificantAccSampleIndex1 = new int[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procFirstSignificantAccSampleValue1 = new float[DeviceSettings.MaxSensorsNumber,
                                                             DeviceSettings.AxisNumber];
            _procFirstNotSignificantAccSampleSeqLen1 = new int[DeviceSettings.MaxSensorsNumber,
                                                               DeviceSettings.AxisNumber];
            _procLastSignificantAccSampleIndex1 = new int[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procLastSignificantAccSampleValue1 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procLastNotSignificantAccSampleSeqLen1 = new int[DeviceSettings.MaxSensorsNumber,
                                                              DeviceSettings.AxisNumber];
            _procFirstSignificantGyroSampleIndex1 = new int[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procFirstSignificantGyroSampleValue1 = new float[DeviceSettings.MaxSensorsNumber,
                                                              DeviceSettings.AxisNumber];
            _procFirstNotSignificantGyroSampleSeqLen1 = new int[DeviceSettings.MaxSensorsNumber,
                                                                DeviceSettings.AxisNumber];
            _procLastSignificantGyroSampleIndex1 = new int[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procLastSignificantGyroSampleValue1 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procLastNotSignificantGyroSampleSeqLen1 = new int[DeviceSettings.MaxSensorsNumber,
                                                               DeviceSettings.AxisNumber];
            _procFirstSignificantMagSampleIndex1 = new int[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procFirstSignificantMagSampleValue1 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procFirstNotSignificantMagSampleSeqLen1 = new int[DeviceSettings.MaxSensorsNumber,
                                                               DeviceSettings.AxisNumber];
            _procLastSignificantMagSampleIndex1 = new int[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procLastSignificantMagSampleValue1 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procLastNotSignificantMagSampleSeqLen1 = new int[DeviceSettings.MaxSensorsNumber,
                                                              DeviceSettings.AxisNumber];
            _procBuffSamples2 = new float[DeviceSettings.MaxSensorsNumber, maxScan];
            _procBuffFootSwSamples2 = new float[DeviceSettings.MaxFootSwsNumber, maxScan];
            _procBuffFootSwRawSamples2 = new float[DeviceSettings.MaxFootSwsNumber, DeviceSettings.MaxSampleTypesNumber,
                                                   maxScan];
            _procBuffImuSamples2 = new float[DeviceSettings.MaxSensorsNumber,
                                             DeviceSettings.MaxSampleTypesNumber, maxScan];
            _procBuffAccelerometerSamples2 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber,
                                                       maxScan];
            _procBuffGyroscopeSamples2 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber, maxScan];
            _procBuffMagnetometerSamples2 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber,
                                                      maxScan];
            _procBuffSyncSamples2 = new float[maxScan];
            _procBuffSensorStates2 = new short[DeviceSettings.MaxSensorsNumber, maxScan];
            _procBuffFootSwSensorStates2 = new short[DeviceSettings.MaxFootSwsNumber, maxScan];
            _procBuffSensorRFLostPackets2 = new int[DeviceSettings.MaxSensorsNumber];
            _procFirstSignificantAccSampleIndex2 = new int[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procFirstSignificantAccSampleValue2 = new float[DeviceSettings.MaxSensorsNumber,
                                                             DeviceSettings.AxisNumber];
            _procFirstNotSignificantAccSampleSeqLen2 = new int[DeviceSettings.MaxSensorsNumber,
                                                               DeviceSettings.AxisNumber];
            _procLastSignificantAccSampleIndex2 = new int[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procLastSignificantAccSampleValue2 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procLastNotSignificantAccSampleSeqLen2 = new int[DeviceSettings.MaxSensorsNumber,
                                                              DeviceSettings.AxisNumber];
            _procFirstSignificantGyroSampleIndex2 = new int[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procFirstSignificantGyroSampleValue2 = new float[DeviceSettings.MaxSensorsNumber,
                                                              DeviceSettings.AxisNumber];
            _procFirstNotSignificantGyroSampleSeqLen2 = new int[DeviceSettings.MaxSensorsNumber,
                                                                DeviceSettings.AxisNumber];
            _procLastSignificantGyroSampleIndex2 = new int[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procLastSignificantGyroSampleValue2 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procLastNotSignificantGyroSampleSeqLen2 = new int[DeviceSettings.MaxSensorsNumber,
                                                               DeviceSettings.AxisNumber];
            _procFirstSignificantMagSampleIndex2 = new int[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procFirstSignificantMagSampleValue2 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procFirstNotSignificantMagSampleSeqLen2 = new int[DeviceSettings.MaxSensorsNumber,
                                                               DeviceSettings.AxisNumber];
            _procLastSignificantMagSampleIndex2 = new int[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procLastSignificantMagSampleValue2 = new float[DeviceSettings.MaxSensorsNumber, DeviceSettings.AxisNumber];
            _procLastNotSignificantMagSampleSeqLen2 = new int[DeviceSettings.MaxSensorsNumber,
                                                              DeviceSettings.AxisNumber];
            // Starting values read by the fallback paths before any block has been scanned. For
            // example, if the very first block has no valid accelerometer sample,
            // FindFirstSignificantSample1 copies _procLastSignificantAccSampleValue2, which is
            // still this 0.
            for (int i = 0; i < DeviceSettings.MaxSensorsNumber; i++) {
                for (int j = 0; j < DeviceSettings.AxisNumber; j++) {
                    _procFirstSignificantAccSampleValue1[i, j] = 0;
                    _procFirstSignificantGyroSampleValue1[i, j] = 0;
                    _procFirstSignificantMagSampleValue1[i, j] = 0;
                    _procLastSignificantAccSampleValue1[i, j] = 0;
                    _procLastSignificantGyroSampleValue1[i, j] = 0;
                    _procLastSignificantMagSampleValue1[i, j] = 0;
                    _procFirstSignificantAccSampleValue2[i, j] = 0;
                    _procFirstSignificantGyroSampleValue2[i, j] = 0;
                    _procFirstSignificantMagSampleValue2[i, j] = 0;
                    _procLastSignificantAccSampleValue2[i, j] = 0;
                    _procLastSignificantGyroSampleValue2[i, j] = 0;
                    _procLastSignificantMagSampleValue2[i, j] = 0;
                }
            }
            // Same starting values for the sync channel: FindFirstSignificantSyncSample1 on an
            // all-marker first block takes _procLastSignificantSyncSampleValue2, which is 0 here.
            _procFirstSignificantSyncSampleValue1 = 0;
            _procLastSignificantSyncSampleValue1 = 0;
            _procFirstSignificantSyncSampleValue2 = 0;
            _procLastSignificantSyncSampleValue2 = 0;
            // The first block goes into set 1 and is held back; the first finished block is
            // returned on the second call.
            _procBuffCurrNum = 1;
            _procBuffFirstTime = true;
            // INITIALIZE ALSO THE MEMORY READING STUFF
            _isFirstSeparatorSequence = true;
            // With both counters at zero, the first separator search feeds every scan of sensor
            // 0's Samples row to MemoryMarkerFinder from the first scan on.
            _separatorScanCounter = 0;
            _nopScanCounter = 0;
        }

        /// <summary>
        /// Stores one incoming block and returns the previous one with its gaps filled, or null on
        /// the very first call. imuRawMixedDataAcq enables the accelerometer, gyroscope and
        /// magnetometer gap filling, and isMemoryReading disables the sync gap filling and enables
        /// the separator search. Each returned block has had its leading gap bridged on the call
        /// that stored it; its interior and trailing gap are filled on this call, once the newer
        /// block is known.
        /// </summary>
        internal DataAvailableEventArgs ProcessData(DataAvailableEventArgs dataAvailableEventArgs, bool imuRawMixedDataAcq
            , bool isMemoryReading) {
            DataAvailableEventArgs dataToBeProcessed;
            // Set 1 is free: the new block goes into set 1 and, unless this is the first call, set
            // 2 (received last call) is completed and returned. The code after this branch is the
            // same sequence with the roles of the sets swapped.
            if (_procBuffCurrNum == 1) {
                // Per-block metadata is stored with the samples so that the returned block carries
                // the trigger, transfer-rate and lost-packet figures of the scans it actually
                // contains, not those of the newer block just received.
                _procBuffScanNumber1 = dataAvailableEventArgs.ScanNumber;                
                _procBuffStartTriggerDetected1 = dataAvailableEventArgs.StartTriggerDetected;
                _procBuffStopTriggerDetected1 = dataAvailableEventArgs.StopTriggerDetected;
                _procBuffStartTriggerScan1 = dataAvailableEventArgs.StartTriggerScan;
                _procBuffStopTriggerScan1 = dataAvailableEventArgs.StopTriggerScan;
                _procBuffDataTransferRate1 = dataAvailableEventArgs.DataTransferRate;
                _procUSBlostPackets1 = dataAvailableEventArgs.USBLostPackets;
                // Only the first ScanNumber columns are copied, for every sensor slot up to
                // MaxSensorsNumber whatever its type. Columns beyond that keep values from an
                // older block; the search, interpolation and separator loops on this set stop at
                // _procBuffScanNumber1 and never read them.
                for (int i = 0; i < DeviceSettings.MaxSensorsNumber; i++) {
                    for (int j = 0; j < dataAvailableEventArgs.ScanNumber; j++) {
                        _procBuffSamples1[i, j] = dataAvailableEventArgs.Samples[i, j];                        
                        _procBuffSensorStates1[i, j] = dataAvailableEventArgs.SensorStates[i, j];
                        for (int c = 0; c < DeviceSettings.MaxSampleTypesNumber; c++) {
                            // ImuSamples is copied but never interpolated; only the separate
                            // accelerometer, gyroscope and magnetometer arrays are gap-filled
                            // later.
                            _procBuffImuSamples1[i, c, j] = dataAvailableEventArgs.ImuSamples[i, c, j];
                        }
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procBuffAccelerometerSamples1[i, c, j] = dataAvailableEventArgs.AccelerometerSamples[i, c,
                                                                                                                  j];
                            _procBuffGyroscopeSamples1[i, c, j] = dataAvailableEventArgs.GyroscopeSamples[i, c, j];
                            _procBuffMagnetometerSamples1[i, c, j] = dataAvailableEventArgs.MagnetometerSamples[i, c,
                                                                                                                j];
                        }
                    }
                    // The RF lost-packet count is per sensor, not per scan, so it is copied once
                    // per sensor outside the scan loop.
                    _procBuffSensorRFLostPackets1[i] = dataAvailableEventArgs.SensorRFLostPackets[i];
                }
                // Foot-switch slots are copied the same way over MaxFootSwsNumber; they take no
                // part in gap filling or separator handling.
                for (int i = 0; i < DeviceSettings.MaxFootSwsNumber; i++) {
                    for (int j = 0; j < dataAvailableEventArgs.ScanNumber; j++) {
                        _procBuffFootSwSamples1[i, j] = dataAvailableEventArgs.FootSwSamples[i, j];
                        _procBuffFootSwSensorStates1[i, j] = dataAvailableEventArgs.FootSwSensorStates[i, j];
                        // Raw foot-switch samples are copied for the first MaxFSRnumber entries of
                        // their middle dimension.
                        for (int c = 0; c < DeviceSettings.MaxFSRnumber; c++) {
                            _procBuffFootSwRawSamples1[i, c, j] = dataAvailableEventArgs.FootSwRawSamples[i, c, j];
                        }                        
                    }
                }
                // The sync row is copied into set 1 so that its markers can be overwritten in
                // place by the sync interpolation without writing into the incoming array.
                for (int j = 0; j < dataAvailableEventArgs.ScanNumber; j++) {
                    _procBuffSyncSamples1[j] = dataAvailableEventArgs.SyncSamples[j];
                }
                // First block: there is no earlier block, so its leading gap is never bridged and
                // stays as markers. Only the first valid sample positions are recorded here, for
                // use when the next block arrives; the matching last-sample search for this set
                // happens on the next call.
                if (_procBuffFirstTime) {
                    if (!isMemoryReading) {
                        FindFirstSignificantSyncSample1();
                    }
                    if (imuRawMixedDataAcq) {
                        FindFirstSignificantSample1();
                    }
                    // MemoryMarkerFinder is called through its type name, so its state outlives
                    // this instance. Clearing it here drops any partial sequence left from earlier
                    // use before the first scan of the run is fed to it.
                    if (isMemoryReading) {
                        MemoryMarkerFinder.Clear();
                        FindSeparatorSeq1();
                    }
                    // Set 2 takes the next block, and returning null tells the caller that nothing
                    // is ready yet.
                    _procBuffCurrNum = 2;
                    _procBuffFirstTime = false;
                    return null;
                }
                // Order matters. FindLastSignificantSyncSample2 runs first because
                // FindFirstSignificantSyncSample1 falls back to its value when set 1 has no valid
                // sync sample, and both must run before the boundary fill that uses their indices,
                // values and gap lengths. InterpolateSync2 then fills set 2's interior between the
                // first index found last call and the last index found now. Set 2's leading gap
                // was bridged last call, so after these steps set 2 is complete.
                if (!isMemoryReading) {
                    FindLastSignificantSyncSample2();
                    FindFirstSignificantSyncSample1();
                    InterpolateLastSyncSeq2AndFirstSyncSeq1();
                    InterpolateSync2();
                }
                if (imuRawMixedDataAcq) {
                    // The same four steps as for sync, applied to each accelerometer, gyroscope
                    // and magnetometer axis of every INERTIAL_SENSOR sensor.
                    FindLastSignificantSample2();
                    FindFirstSignificantSample1();
                    InterpolateLastSeq2AndFirstSeq1();
                    // The boundary fill writes only set 2 positions after its last valid index and
                    // set 1 positions before its first. Interpolate2 writes only positions
                    // strictly between set 2's first and last valid indices, so the two never
                    // overwrite each other's results.
                    Interpolate2();
                }
                if (isMemoryReading) {
                    // This runs on the new set 1 before set 2 is returned, because a separator
                    // detected in one of set 1's first four scans zeroes the last samples of set
                    // 2, and those must be zeroed before set 2 is handed out.
                    FindSeparatorSeq1();
                }
                // The result is built from set 2, the block received on the previous call; set 2
                // is also the set the next call copies its incoming block into.
                dataToBeProcessed = new DataAvailableEventArgs();
                // ScanNumber comes from set 2, so consumers know how many columns of the set 2
                // arrays belong to this block.
                dataToBeProcessed.ScanNumber = _procBuffScanNumber2;
                dataToBeProcessed.Samples = _procBuffSamples2;
                dataToBeProcessed.ImuSamples = _procBuffImuSamples2;
                dataToBeProcessed.FootSwSamples = _procBuffFootSwSamples2;
                dataToBeProcessed.FootSwRawSamples = _procBuffFootSwRawSamples2;
                dataToBeProcessed.AccelerometerSamples = _procBuffAccelerometerSamples2;
                dataToBeProcessed.GyroscopeSamples = _procBuffGyroscopeSamples2;
                dataToBeProcessed.MagnetometerSamples = _procBuffMagnetometerSamples2;
                dataToBeProcessed.SyncSamples = _procBuffSyncSamples2;
                dataToBeProcessed.SensorStates = _procBuffSensorStates2;
                dataToBeProcessed.FootSwSensorStates = _procBuffFootSwSensorStates2;
                // Trigger and rate fields are the ones stored with set 2, so they describe the
                // same scans as the samples above.
                dataToBeProcessed.StartTriggerDetected = _procBuffStartTriggerDetected2;
                dataToBeProcessed.StopTriggerDetected = _procBuffStopTriggerDetected2;
                dataToBeProcessed.StartTriggerScan = _procBuffStartTriggerScan2;
                dataToBeProcessed.StopTriggerScan = _procBuffStopTriggerScan2;
                dataToBeProcessed.DataTransferRate = _procBuffDataTransferRate2;
                dataToBeProcessed.USBLostPackets = _procUSBlostPackets2;
                dataToBeProcessed.SensorRFLostPackets = _procBuffSensorRFLostPackets2;
                // Set 1 now holds the newest, unfinished block; the next call fills set 2 and
                // returns set 1.
                _procBuffCurrNum = 2;
                return dataToBeProcessed;
            }
            // Set 2 is free: the new block goes into set 2, and set 1, received on the previous
            // call, is completed and returned. Copying follows the same rules as for set 1.
            _procBuffScanNumber2 = dataAvailableEventArgs.ScanNumber;            
            _procBuffStartTriggerDetected2 = dataAvailableEventArgs.StartTriggerDetected;
            _procBuffStopTriggerDetected2 = dataAvailableEventArgs.StopTriggerDetected;
            _procBuffStartTriggerScan2 = dataAvailableEventArgs.StartTriggerScan;
            _procBuffStopTriggerScan2 = dataAvailableEventArgs.StopTriggerScan;
            _procBuffDataTransferRate2 = dataAvailableEventArgs.DataTransferRate;
            _procUSBlostPackets2 = dataAvailableEventArgs.USBLostPackets;
            // Only the first ScanNumber columns of each row are copied, for every sensor slot
            // regardless of type.
            for (int i = 0; i < DeviceSettings.MaxSensorsNumber; i++) {
                for (int j = 0; j < dataAvailableEventArgs.ScanNumber; j++) {
                    _procBuffSamples2[i, j] = dataAvailableEventArgs.Samples[i, j];
                    _procBuffSensorStates2[i, j] = dataAvailableEventArgs.SensorStates[i, j];
                    for (int c = 0; c < DeviceSettings.MaxSampleTypesNumber; c++) {
                        _procBuffImuSamples2[i, c, j] = dataAvailableEventArgs.ImuSamples[i, c, j];
                    }
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        _procBuffAccelerometerSamples2[i, c, j] = dataAvailableEventArgs.AccelerometerSamples[i, c, j];
                        _procBuffGyroscopeSamples2[i, c, j] = dataAvailableEventArgs.GyroscopeSamples[i, c, j];
                        _procBuffMagnetometerSamples2[i, c, j] = dataAvailableEventArgs.MagnetometerSamples[i, c, j];
                    }
                }
                _procBuffSensorRFLostPackets2[i] = dataAvailableEventArgs.SensorRFLostPackets[i];
            }
            for (int i = 0; i < DeviceSettings.MaxFootSwsNumber; i++) {
                for (int j = 0; j < dataAvailableEventArgs.ScanNumber; j++) {
                    _procBuffFootSwSamples2[i, j] = dataAvailableEventArgs.FootSwSamples[i, j];
                    _procBuffFootSwSensorStates2[i, j] = dataAvailableEventArgs.FootSwSensorStates[i, j];
                    for (int c = 0; c < DeviceSettings.MaxFSRnumber; c++) {
                        _procBuffFootSwRawSamples2[i, c, j] = dataAvailableEventArgs.FootSwRawSamples[i, c, j];
                    }
                }                
            }
            // Sync row of set 2, filled in place by the steps below.
            for (int j = 0; j < dataAvailableEventArgs.ScanNumber; j++) {
                _procBuffSyncSamples2[j] = dataAvailableEventArgs.SyncSamples[j];
            }
            // This mirrors the set 1 branch. Set 1's trailing positions are found now, and set 2's
            // leading ones next. The gap across the boundary is then bridged, and InterpolateSync1
            // fills set 1's interior using the first index found on the previous call.
            // FindLastSignificantSyncSample1 must stay first because
            // FindFirstSignificantSyncSample2 falls back to its value.
            if (!isMemoryReading) {
                FindLastSignificantSyncSample1();
                FindFirstSignificantSyncSample2();
                InterpolateLastSyncSeq1AndFirstSyncSeq2();
                // When set 1 is returned, its sync markers remain only in an edge gap whose
                // neighbouring block had no valid sync sample, in the leading gap of the very
                // first block, or throughout a block with no valid sync sample.
                InterpolateSync1();
            }
            if (imuRawMixedDataAcq) {
                // The same four steps run for every accelerometer, gyroscope and magnetometer axis
                // of each INERTIAL_SENSOR sensor, and Interpolate1 completes set 1 before it is
                // returned.
                FindLastSignificantSample1();
                FindFirstSignificantSample2();
                InterpolateLastSeq1AndFirstSeq2();
                Interpolate1();
            }
            if (isMemoryReading) {
                // Scanning set 2 may zero the last samples of set 1, so this runs before set 1 is
                // returned.
                FindSeparatorSeq2();
            }
            // Set 1 is returned while set 2 waits for the next call to supply the block that will
            // close its trailing gap.
            dataToBeProcessed = new DataAvailableEventArgs();
            dataToBeProcessed.ScanNumber = _procBuffScanNumber1;
            dataToBeProcessed.Samples = _procBuffSamples1;
            dataToBeProcessed.ImuSamples = _procBuffImuSamples1;
            dataToBeProcessed.FootSwSamples = _procBuffFootSwSamples1;
            dataToBeProcessed.FootSwRawSamples = _procBuffFootSwRawSamples1;
            dataToBeProcessed.AccelerometerSamples = _procBuffAccelerometerSamples1;
            dataToBeProcessed.GyroscopeSamples = _procBuffGyroscopeSamples1;
            dataToBeProcessed.MagnetometerSamples = _procBuffMagnetometerSamples1;
            dataToBeProcessed.SyncSamples = _procBuffSyncSamples1;
            dataToBeProcessed.SensorStates = _procBuffSensorStates1;
            dataToBeProcessed.FootSwSensorStates = _procBuffFootSwSensorStates1;
            dataToBeProcessed.StartTriggerDetected = _procBuffStartTriggerDetected1;
            dataToBeProcessed.StopTriggerDetected = _procBuffStopTriggerDetected1;
            dataToBeProcessed.StartTriggerScan = _procBuffStartTriggerScan1;
            dataToBeProcessed.StopTriggerScan = _procBuffStopTriggerScan1;
            dataToBeProcessed.DataTransferRate = _procBuffDataTransferRate1;
            dataToBeProcessed.USBLostPackets = _procUSBlostPackets1;
            dataToBeProcessed.SensorRFLostPackets = _procBuffSensorRFLostPackets1;
            _procBuffCurrNum = 1;
            return dataToBeProcessed;
        }

#endregion
#region PRIVATE METHODS

        /// <summary>
        /// Scans buffer set 1 forward for the first sample that is not the IMU marker, separately
        /// for accelerometer, gyroscope and magnetometer of each INERTIAL_SENSOR sensor. Only axis
        /// 0 is tested, and the resulting index and leading gap length are applied to all axes. A
        /// marker on axis 0 therefore marks the whole triad as missing.
        /// </summary>
        private void FindFirstSignificantSample1() {
            for (int i = 0; i < DeviceSettings.MaxSensorsNumber; i++) {
                // Only INERTIAL_SENSOR slots are searched. For other types the tracking entries
                // keep whatever they last held, and the interpolation methods skip the same slots.
                if (_dataTransfer._sensorType[i] == SensorType.INERTIAL_SENSOR) {
                    bool sampleFound = false;
                    int j = 0;
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        // Value and gap length are reset before each search so that the counter
                        // starts at 0. The index is not reset; it is overwritten only when a
                        // sample is found or by the NotPresent fallback.
                        _procFirstSignificantAccSampleValue1[i, c] = 0;
                        _procFirstNotSignificantAccSampleSeqLen1[i, c] = 0;
                    }
                    // Forward scan on axis 0 until the first non-marker. For example, with
                    // ScanNumber 6 and axis 0 = [M, M, 4.0, M, 5.0, 6.0], the loop counts 2
                    // markers and stops at j = 2. Every axis then gets index 2 and leading gap 2,
                    // and each axis's value is read at column 2 of its own row.
                    while ((!sampleFound) && j < _procBuffScanNumber1) {
                        // Exact comparison with the marker; any other value on axis 0 counts as
                        // valid, including 0.
                        if (_procBuffAccelerometerSamples1[i, 0, j] == NotSignificantImuSampleValue) {
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++)
                                _procFirstNotSignificantAccSampleSeqLen1[i, c]++;
                        } else {
                            sampleFound = true;
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                                _procFirstSignificantAccSampleIndex1[i, c] = j;
                            }
                        }
                        j++;
                    }
                    if (sampleFound) {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procFirstSignificantAccSampleValue1[i, c] =
                                _procBuffAccelerometerSamples1[i, c, _procFirstSignificantAccSampleIndex1[i, c]];
                        }
                    } else {
                        // No valid sample: the loop has ended with the gap length equal to
                        // _procBuffScanNumber1, the index becomes NotPresent, and the value is
                        // taken from set 2's last significant value. ProcessData computes that
                        // value just before this call, except on the first call, where it is still
                        // 0.
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procFirstSignificantAccSampleIndex1[i, c] = RemarkableValue.NotPresent;
                            _procFirstSignificantAccSampleValue1[i, c] = _procLastSignificantAccSampleValue2[i, c];
                        }
                    }
                    // The same search, reset and fallback for the gyroscope triad.
                    sampleFound = false;
                    j = 0;
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        _procFirstSignificantGyroSampleValue1[i, c] = 0;
                        _procFirstNotSignificantGyroSampleSeqLen1[i, c] = 0;
                    }
                    while ((!sampleFound) && j < _procBuffScanNumber1) {
                        if (_procBuffGyroscopeSamples1[i, 0, j] == NotSignificantImuSampleValue) {
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++)
                                _procFirstNotSignificantGyroSampleSeqLen1[i, c]++;
                        } else {
                            sampleFound = true;
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                                _procFirstSignificantGyroSampleIndex1[i, c] = j;
                            }
                        }
                        j++;
                    }
                    if (sampleFound) {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procFirstSignificantGyroSampleValue1[i, c] =
                                _procBuffGyroscopeSamples1[i, c, _procFirstSignificantGyroSampleIndex1[i, c]];
                        }
                    } else {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procFirstSignificantGyroSampleIndex1[i, c] = RemarkableValue.NotPresent;
                            _procFirstSignificantGyroSampleValue1[i, c] = _procLastSignificantGyroSampleValue2[i, c];
                        }
                    }
                    // And again for the magnetometer triad.
                    sampleFound = false;
                    j = 0;
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        _procFirstSignificantMagSampleValue1[i, c] = 0;
                        _procFirstNotSignificantMagSampleSeqLen1[i, c] = 0;
                    }
                    while ((!sampleFound) && j < _procBuffScanNumber1) {
                        if (_procBuffMagnetometerSamples1[i, 0, j] == NotSignificantImuSampleValue) {
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++)
                                _procFirstNotSignificantMagSampleSeqLen1[i, c]++;
                        } else {
                            sampleFound = true;
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                                _procFirstSignificantMagSampleIndex1[i, c] = j;
                            }
                        }
                        j++;
                    }
                    if (sampleFound) {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procFirstSignificantMagSampleValue1[i, c] =
                                _procBuffMagnetometerSamples1[i, c, _procFirstSignificantMagSampleIndex1[i, c]];
                        }
                    } else {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procFirstSignificantMagSampleIndex1[i, c] = RemarkableValue.NotPresent;
                            _procFirstSignificantMagSampleValue1[i, c] = _procLastSignificantMagSampleValue2[i, c];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backward scan of set 1 from its last scan: it counts the trailing run of axis-0 markers
        /// and records the last valid index for all axes. For example, with 100 scans whose axis 0
        /// holds markers at 98 and 99, the result is index 97 and trailing gap 2. With ScanNumber
        /// 0, j starts at -1 and the loop does not run. It is called in the call that stores set 2,
        /// after set 1's first-sample search from the previous call.
        /// </summary>
        private void FindLastSignificantSample1() {
            for (int i = 0; i < DeviceSettings.MaxSensorsNumber; i++) {
                if (_dataTransfer._sensorType[i] == SensorType.INERTIAL_SENSOR) {
                    bool sampleFound = false;
                    int j = _procBuffScanNumber1 - 1;
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        _procLastSignificantAccSampleValue1[i, c] = 0;
                        _procLastNotSignificantAccSampleSeqLen1[i, c] = 0;
                    }
                    while ((!sampleFound) && j >= 0) {
                        if (_procBuffAccelerometerSamples1[i, 0, j] == NotSignificantImuSampleValue) {
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++)
                                _procLastNotSignificantAccSampleSeqLen1[i, c]++;
                        } else {
                            sampleFound = true;
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                                _procLastSignificantAccSampleIndex1[i, c] = j;
                            }
                        }
                        j--;
                    }
                    if (sampleFound) {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procLastSignificantAccSampleValue1[i, c] =
                                _procBuffAccelerometerSamples1[i, c, _procLastSignificantAccSampleIndex1[i, c]];
                        }
                    } else {
                        // Nothing valid in set 1: the index becomes NotPresent, and the value
                        // falls back to set 1's own first significant value, which was itself
                        // carried over from set 2 because set 1 had no valid sample.
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procLastSignificantAccSampleIndex1[i, c] = RemarkableValue.NotPresent;
                            _procLastSignificantAccSampleValue1[i, c] = _procFirstSignificantAccSampleValue1[i, c];
                        }
                    }
                    // Gyroscope triad, searched backward the same way.
                    sampleFound = false;
                    j = _procBuffScanNumber1 - 1;
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        _procLastSignificantGyroSampleValue1[i, c] = 0;
                        _procLastNotSignificantGyroSampleSeqLen1[i, c] = 0;
                    }
                    while ((!sampleFound) && j >= 0) {
                        if (_procBuffGyroscopeSamples1[i, 0, j] == NotSignificantImuSampleValue) {
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++)
                                _procLastNotSignificantGyroSampleSeqLen1[i, c]++;
                        } else {
                            sampleFound = true;
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                                _procLastSignificantGyroSampleIndex1[i, c] = j;
                            }
                        }
                        j--;
                    }
                    if (sampleFound) {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procLastSignificantGyroSampleValue1[i, c] =
                                _procBuffGyroscopeSamples1[i, c, _procLastSignificantGyroSampleIndex1[i, c]];
                        }
                    } else {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procLastSignificantGyroSampleIndex1[i, c] = RemarkableValue.NotPresent;
                            _procLastSignificantGyroSampleValue1[i, c] = _procFirstSignificantGyroSampleValue1[i, c];
                        }
                    }
                    // Magnetometer triad, same backward search and fallback.
                    sampleFound = false;
                    j = _procBuffScanNumber1 - 1;
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        _procLastSignificantMagSampleValue1[i, c] = 0;
                        _procLastNotSignificantMagSampleSeqLen1[i, c] = 0;
                    }
                    while ((!sampleFound) && j >= 0) {
                        if (_procBuffMagnetometerSamples1[i, 0, j] == NotSignificantImuSampleValue) {
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++)
                                _procLastNotSignificantMagSampleSeqLen1[i, c]++;
                        } else {
                            sampleFound = true;
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                                _procLastSignificantMagSampleIndex1[i, c] = j;
                            }
                        }
                        j--;
                    }
                    if (sampleFound) {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procLastSignificantMagSampleValue1[i, c] =
                                _procBuffMagnetometerSamples1[i, c, _procLastSignificantMagSampleIndex1[i, c]];
                        }
                    } else {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procLastSignificantMagSampleIndex1[i, c] = RemarkableValue.NotPresent;
                            _procLastSignificantMagSampleValue1[i, c] = _procFirstSignificantMagSampleValue1[i, c];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forward search of set 2, mirroring FindFirstSignificantSample1. It is called in the call
        /// that stores set 2, right after FindLastSignificantSample1, whose values it copies into
        /// the first-value entries when set 2 has no valid sample on axis 0.
        /// </summary>
        private void FindFirstSignificantSample2() {
            for (int i = 0; i < DeviceSettings.MaxSensorsNumber; i++) {
                if (_dataTransfer._sensorType[i] == SensorType.INERTIAL_SENSOR) {
                    bool sampleFound = false;
                    int j = 0;
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        _procFirstSignificantAccSampleValue2[i, c] = 0;
                        _procFirstNotSignificantAccSampleSeqLen2[i, c] = 0;
                    }
                    // The scan is bounded by _procBuffScanNumber2, the scan count of the block
                    // just stored.
                    while ((!sampleFound) && j < _procBuffScanNumber2) {
                        if (_procBuffAccelerometerSamples2[i, 0, j] == NotSignificantImuSampleValue) {
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++)
                                _procFirstNotSignificantAccSampleSeqLen2[i, c]++;
                        } else {
                            sampleFound = true;
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                                _procFirstSignificantAccSampleIndex2[i, c] = j;
                            }
                        }
                        j++;
                    }
                    if (sampleFound) {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procFirstSignificantAccSampleValue2[i, c] =
                                _procBuffAccelerometerSamples2[i, c, _procFirstSignificantAccSampleIndex2[i, c]];
                        }
                    } else {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procFirstSignificantAccSampleIndex2[i, c] = RemarkableValue.NotPresent;
                            // The fallback copies set 1's last value, just computed by
                            // FindLastSignificantSample1.
                            _procFirstSignificantAccSampleValue2[i, c] = _procLastSignificantAccSampleValue1[i, c];
                        }
                    }
                    sampleFound = false;
                    j = 0;
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        _procFirstSignificantGyroSampleValue2[i, c] = 0;
                        _procFirstNotSignificantGyroSampleSeqLen2[i, c] = 0;
                    }
                    while ((!sampleFound) && j < _procBuffScanNumber2) {
                        if (_procBuffGyroscopeSamples2[i, 0, j] == NotSignificantImuSampleValue) {
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++)
                                _procFirstNotSignificantGyroSampleSeqLen2[i, c]++;
                        } else {
                            sampleFound = true;
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                                _procFirstSignificantGyroSampleIndex2[i, c] = j;
                            }
                        }
                        j++;
                    }
                    if (sampleFound) {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procFirstSignificantGyroSampleValue2[i, c] =
                                _procBuffGyroscopeSamples2[i, c, _procFirstSignificantGyroSampleIndex2[i, c]];
                        }
                    } else {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procFirstSignificantGyroSampleIndex2[i, c] = RemarkableValue.NotPresent;
                            _procFirstSignificantGyroSampleValue2[i, c] = _procLastSignificantGyroSampleValue1[i, c];
                        }
                    }
                    sampleFound = false;
                    j = 0;
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        _procFirstSignificantMagSampleValue2[i, c] = 0;
                        _procFirstNotSignificantMagSampleSeqLen2[i, c] = 0;
                    }
                    while ((!sampleFound) && j < _procBuffScanNumber2) {
                        if (_procBuffMagnetometerSamples2[i, 0, j] == NotSignificantImuSampleValue) {
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++)
                                _procFirstNotSignificantMagSampleSeqLen2[i, c]++;
                        } else {
                            sampleFound = true;
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                                _procFirstSignificantMagSampleIndex2[i, c] = j;
                            }
                        }
                        j++;
                    }
                    if (sampleFound) {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procFirstSignificantMagSampleValue2[i, c] =
                                _procBuffMagnetometerSamples2[i, c, _procFirstSignificantMagSampleIndex2[i, c]];
                        }
                    } else {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procFirstSignificantMagSampleIndex2[i, c] = RemarkableValue.NotPresent;
                            _procFirstSignificantMagSampleValue2[i, c] = _procLastSignificantMagSampleValue1[i, c];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backward search of set 2, mirroring FindLastSignificantSample1. It runs in the call that
        /// stores set 1. When set 2 has no valid sample, its fallback value is the first
        /// significant value that FindFirstSignificantSample2 recorded for set 2 on the previous
        /// call.
        /// </summary>
        private void FindLastSignificantSample2() {
            for (int i = 0; i < DeviceSettings.MaxSensorsNumber; i++) {
                if (_dataTransfer._sensorType[i] == SensorType.INERTIAL_SENSOR) {
                    bool sampleFound = false;
                    int j = _procBuffScanNumber2 - 1;
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        _procLastSignificantAccSampleValue2[i, c] = 0;
                        _procLastNotSignificantAccSampleSeqLen2[i, c] = 0;
                    }
                    while ((!sampleFound) && j >= 0) {
                        if (_procBuffAccelerometerSamples2[i, 0, j] == NotSignificantImuSampleValue) {
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++)
                                _procLastNotSignificantAccSampleSeqLen2[i, c]++;
                        } else {
                            sampleFound = true;
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                                _procLastSignificantAccSampleIndex2[i, c] = j;
                            }
                        }
                        j--;
                    }
                    if (sampleFound) {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procLastSignificantAccSampleValue2[i, c] =
                                _procBuffAccelerometerSamples2[i, c, _procLastSignificantAccSampleIndex2[i, c]];
                        }
                    } else {
                        // Set 2 has no valid sample on axis 0: the index is NotPresent and the
                        // value comes from set 2's first value.
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procLastSignificantAccSampleIndex2[i, c] = RemarkableValue.NotPresent;
                            _procLastSignificantAccSampleValue2[i, c] = _procFirstSignificantAccSampleValue2[i, c];
                        }
                    }
                    sampleFound = false;
                    j = _procBuffScanNumber2 - 1;
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        _procLastSignificantGyroSampleValue2[i, c] = 0;
                        _procLastNotSignificantGyroSampleSeqLen2[i, c] = 0;
                    }
                    while ((!sampleFound) && j >= 0) {
                        if (_procBuffGyroscopeSamples2[i, 0, j] == NotSignificantImuSampleValue) {
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++)
                                _procLastNotSignificantGyroSampleSeqLen2[i, c]++;
                        } else {
                            sampleFound = true;
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                                _procLastSignificantGyroSampleIndex2[i, c] = j;
                            }
                        }
                        j--;
                    }
                    if (sampleFound) {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procLastSignificantGyroSampleValue2[i, c] =
                                _procBuffGyroscopeSamples2[i, c, _procLastSignificantGyroSampleIndex2[i, c]];
                        }
                    } else {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procLastSignificantGyroSampleIndex2[i, c] = RemarkableValue.NotPresent;
                            _procLastSignificantGyroSampleValue2[i, c] = _procFirstSignificantGyroSampleValue2[i, c];
                        }
                    }
                    sampleFound = false;
                    j = _procBuffScanNumber2 - 1;
                    for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                        _procLastSignificantMagSampleValue2[i, c] = 0;
                        _procLastNotSignificantMagSampleSeqLen2[i, c] = 0;
                    }
                    while ((!sampleFound) && j >= 0) {
                        if (_procBuffMagnetometerSamples2[i, 0, j] == NotSignificantImuSampleValue) {
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++)
                                _procLastNotSignificantMagSampleSeqLen2[i, c]++;
                        } else {
                            sampleFound = true;
                            for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                                _procLastSignificantMagSampleIndex2[i, c] = j;
                            }
                        }
                        j--;
                    }
                    if (sampleFound) {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procLastSignificantMagSampleValue2[i, c] =
                                _procBuffMagnetometerSamples2[i, c, _procLastSignificantMagSampleIndex2[i, c]];
                        }
                    } else {
                        for (int c = 0; c < DeviceSettings.AxisNumber; c++) {
                            _procLastSignificantMagSampleIndex2[i, c] = RemarkableValue.NotPresent;
                            _procLastSignificantMagSampleValue2[i, c] = _procFirstSignificantMagSampleValue2[i, c];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bridges the gap that spans the end of set 1 and the start of set 2 with one straight
        /// line from set 1's last valid value to set 2's first. Example: last valid 10.0 at index
        /// 97 of 100 scans (trailing gap 2) and first valid 16.0 at index 1 of set 2 (leading gap
        /// 1). The step is 6 / (2 + 1 + 1) = 1.5, so set 1 gets 11.5 and 13.0 at 98 and 99, and set
        /// 2 gets 14.5 at 0.
        /// </summary>
        private void InterpolateLastSeq1AndFirstSeq2() {
            for (int i = 0; i < DeviceSettings.MaxSensorsNumber; i++) {
                if (_dataTransfer._sensorType[i] == SensorType.INERTIAL_SENSOR) {
                    for (int j = 0; j < DeviceSettings.AxisNumber; j++) {
                        float difference;
                        // Skipped when either block has no valid sample on this axis. The trailing
                        // markers of set 1 and the leading markers of set 2 then stay in place, so
                        // a block that is entirely missing leaves the gaps on both of its sides
                        // unfilled.
                        if (_procLastSignificantAccSampleIndex1[i, j] != RemarkableValue.NotPresent &&
                            _procFirstSignificantAccSampleIndex2[i, j] != RemarkableValue.NotPresent) {
                            difference = _procFirstSignificantAccSampleValue2[i, j] -
                                         _procLastSignificantAccSampleValue1[i, j];
                            // The divisor is the number of steps from the last valid value to the
                            // first valid value, that is, the total gap length plus one, so it is
                            // at least 1.
                            difference = difference /
                                         (_procLastNotSignificantAccSampleSeqLen1[i, j] +
                                          _procFirstNotSignificantAccSampleSeqLen2[i, j] + 1);
                            float temp = _procLastSignificantAccSampleValue1[i, j];
                            int k = 1;
                            // Trailing gap of set 1, starting just after its last valid index; k
                            // counts steps from the last valid value.
                            for (int c = 0; c < _procLastNotSignificantAccSampleSeqLen1[i, j]; c++) {
                                // The write index is the last valid index + 1 + c, so as c runs up
                                // to the trailing gap length minus one, the writes end exactly at
                                // the block's last stored scan.
                                _procBuffAccelerometerSamples1[i, j, _procLastSignificantAccSampleIndex1[i, j] + 1 + c
                                    ] = temp + difference*k;
                                k = k + 1;
                            }
                            // Leading gap of set 2 from index 0. k keeps counting from where the
                            // trailing fill stopped, so the two halves form one continuous ramp
                            // that reaches the first valid value on the next step.
                            for (int c = 0; c < _procFirstNotSignificantAccSampleSeqLen2[i, j]; c++) {
                                _procBuffAccelerometerSamples2[i, j, c] = temp + difference*k;
                                k = k + 1;
                            }
                        }
                        // Gyroscope axis, same bridge with its own indices and gap lengths.
                        if (_procLastSignificantGyroSampleIndex1[i, j] != RemarkableValue.NotPresent &&
                            _procFirstSignificantGyroSampleIndex2[i, j] != RemarkableValue.NotPresent) {
                            difference = _procFirstSignificantGyroSampleValue2[i, j] -
                                         _procLastSignificantGyroSampleValue1[i, j];
                            difference = difference /
                                         (_procLastNotSignificantGyroSampleSeqLen1[i, j] +
                                          _procFirstNotSignificantGyroSampleSeqLen2[i, j] + 1);
                            float temp = _procLastSignificantGyroSampleValue1[i, j];
                            int k = 1;
                            for (int c = 0; c < _procLastNotSignificantGyroSampleSeqLen1[i, j]; c++) {
                                _procBuffGyroscopeSamples1[i, j, _procLastSignificantGyroSampleIndex1[i, j] + 1 + c] =
                                    temp + difference*k;
                                k = k + 1;
                            }
                            for (int c = 0; c < _procFirstNotSignificantGyroSampleSeqLen2[i, j]; c++) {
                                _procBuffGyroscopeSamples2[i, j, c] = temp + difference*k;
                                k = k + 1;
                            }
                        }
                        // Magnetometer axis, same bridge.
                        if (_procLastSignificantMagSampleIndex1[i, j] != RemarkableValue.NotPresent &&
                            _procFirstSignificantMagSampleIndex2[i, j] != RemarkableValue.NotPresent) {
                            difference = _procFirstSignificantMagSampleValue2[i, j] -
                                         _procLastSignificantMagSampleValue1[i, j];
                            difference = difference /
                                         (_procLastNotSignificantMagSampleSeqLen1[i, j] +
                                          _procFirstNotSignificantMagSampleSeqLen2[i, j] + 1);
                            float temp = _procLastSignificantMagSampleValue1[i, j];
                            int k = 1;
                            for (int c = 0; c < _procLastNotSignificantMagSampleSeqLen1[i, j]; c++) {
                                _procBuffMagnetometerSamples1[i, j, _procLastSignificantMagSampleIndex1[i, j] + 1 + c] =
                                    temp + difference*k;
                                k = k + 1;
                            }
                            for (int c = 0; c < _procFirstNotSignificantMagSampleSeqLen2[i, j]; c++) {
                                _procBuffMagnetometerSamples2[i, j, c] = temp + difference*k;
                                k = k + 1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same bridge in the other direction, from the last valid sample of set 2 to the first of
        /// set 1; it is used when set 1 has just received a block newer than set 2. Trailing set 2
        /// positions are written first, then set 1 from index 0, with the step (first of set 1 -
        /// last of set 2) / (trailing gap + leading gap + 1).
        /// </summary>
        private void InterpolateLastSeq2AndFirstSeq1() {
            for (int i = 0; i < DeviceSettings.MaxSensorsNumber; i++) {
                if (_dataTransfer._sensorType[i] == SensorType.INERTIAL_SENSOR) {
                    for (int j = 0; j < DeviceSettings.AxisNumber; j++) {
                        float difference;
                        if (_procLastSignificantAccSampleIndex2[i, j] != RemarkableValue.NotPresent &&
                            _procFirstSignificantAccSampleIndex1[i, j] != RemarkableValue.NotPresent) {
                            difference = _procFirstSignificantAccSampleValue1[i, j] -
                                         _procLastSignificantAccSampleValue2[i, j];
                            difference = difference /
                                         (_procLastNotSignificantAccSampleSeqLen2[i, j] +
                                          _procFirstNotSignificantAccSampleSeqLen1[i, j] + 1);
                            float temp = _procLastSignificantAccSampleValue2[i, j];
                            int k = 1;
                            for (int c = 0; c < _procLastNotSignificantAccSampleSeqLen2[i, j]; c++) {
                                _procBuffAccelerometerSamples2[i, j, _procLastSignificantAccSampleIndex2[i, j] + 1 + c] =
                                    temp + difference*k;
                                k = k + 1;
                            }
                            for (int c = 0; c < _procFirstNotSignificantAccSampleSeqLen1[i, j]; c++) {
                                _procBuffAccelerometerSamples1[i, j, c] = temp + difference*k;
                                k = k + 1;
                            }
                        }
                        if (_procLastSignificantGyroSampleIndex2[i, j] != RemarkableValue.NotPresent &&
                            _procFirstSignificantGyroSampleIndex1[i, j] != RemarkableValue.NotPresent) {
                            difference = _procFirstSignificantGyroSampleValue1[i, j] -
                                         _procLastSignificantGyroSampleValue2[i, j];
                            difference = difference /
                                         (_procLastNotSignificantGyroSampleSeqLen2[i, j] +
                                          _procFirstNotSignificantGyroSampleSeqLen1[i, j] + 1);
                            float temp = _procLastSignificantGyroSampleValue2[i, j];
                            int k = 1;
                            for (int c = 0; c < _procLastNotSignificantGyroSampleSeqLen2[i, j]; c++) {
                                _procBuffGyroscopeSamples2[i, j, _procLastSignificantGyroSampleIndex2[i, j] + 1 + c] =
                                    temp + difference*k;
                                k = k + 1;
                            }
                            for (int c = 0; c < _procFirstNotSignificantGyroSampleSeqLen1[i, j]; c++) {
                                _procBuffGyroscopeSamples1[i, j, c] = temp + difference*k;
                                k = k + 1;
                            }
                        }
                        if (_procLastSignificantMagSampleIndex2[i, j] != RemarkableValue.NotPresent &&
                            _procFirstSignificantMagSampleIndex1[i, j] != RemarkableValue.NotPresent) {
                            difference = _procFirstSignificantMagSampleValue1[i, j] -
                                         _procLastSignificantMagSampleValue2[i, j];
                            difference = difference /
                                         (_procLastNotSignificantMagSampleSeqLen2[i, j] +
                                          _procFirstNotSignificantMagSampleSeqLen1[i, j] + 1);
                            float temp = _procLastSignificantMagSampleValue2[i, j];
                            int k = 1;
                            for (int c = 0; c < _procLastNotSignificantMagSampleSeqLen2[i, j]; c++) {
                                _procBuffMagnetometerSamples2[i, j, _procLastSignificantMagSampleIndex2[i, j] + 1 + c] =
                                    temp + difference*k;
                                k = k + 1;
                            }
                            for (int c = 0; c < _procFirstNotSignificantMagSampleSeqLen1[i, j]; c++) {
                                _procBuffMagnetometerSamples1[i, j, c] = temp + difference*k;
                                k = k + 1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills gaps strictly inside set 1, between its first and last valid samples, with one
        /// straight segment per gap. Example on one axis: [2.0, M, M, 8.0] with first index 0 and
        /// last index 3. Reaching 8.0 after two markers gives the step (8.0 - 2.0) / 3 = 2.0, so
        /// indices 1 and 2 become 4.0 and 6.0.
        /// </summary>
        private void Interpolate1() {
            for (int i = 0; i < DeviceSettings.MaxSensorsNumber; i++) {
                if (_dataTransfer._sensorType[i] == SensorType.INERTIAL_SENSOR) {
                    for (int j = 0; j < DeviceSettings.AxisNumber; j++) {
                        // Both ends are needed; with no valid sample there is no interior to fill.
                        if (_procLastSignificantAccSampleIndex1[i, j] != RemarkableValue.NotPresent &&
                            _procFirstSignificantAccSampleIndex1[i, j] != RemarkableValue.NotPresent) {
                            float startValue = _procFirstSignificantAccSampleValue1[i, j];
                            // toIndex walks forward looking for the next valid sample; fromIndex
                            // marks where the current run of markers began, one past the last
                            // valid sample seen.
                            int toIndex = _procFirstSignificantAccSampleIndex1[i, j] + 1;
                            int fromIndex = _procFirstSignificantAccSampleIndex1[i, j] + 1;
                            int notSignificantSequenceLength = 0;
                            // The scan stops at the last valid index; markers after it belong to
                            // the boundary gap handled by InterpolateLastSeq1AndFirstSeq2.
                            while (toIndex <= _procLastSignificantAccSampleIndex1[i, j]) {
                                // Markers are tested on each axis here, unlike in the searches, so
                                // a marker on axis 1 or 2 alone is also filled, as long as it lies
                                // between the first and last valid index found on axis 0.
                                if (_procBuffAccelerometerSamples1[i, j, toIndex] ==
                                    NotSignificantImuSampleValue) {
                                    notSignificantSequenceLength++;
                                } else {
                                    // A valid sample closes the current run. With a run length of
                                    // 0 (two adjacent valid samples), nothing is written and only
                                    // startValue moves on.
                                    float difference = _procBuffAccelerometerSamples1[i, j, toIndex] - startValue;
                                    difference = difference/(notSignificantSequenceLength + 1);
                                    for (int c = 0; c < notSignificantSequenceLength; c++) {
                                        _procBuffAccelerometerSamples1[i, j, fromIndex + c] = startValue + difference*(c + 1);
                                    }
                                    // startValue and fromIndex move to the sample just reached, so
                                    // the next gap is measured from it.
                                    startValue = _procBuffAccelerometerSamples1[i, j, toIndex];
                                    fromIndex = toIndex + 1;
                                    notSignificantSequenceLength = 0;
                                }
                                toIndex++;
                            }
                        }
                        // Gyroscope and magnetometer axes use the same segment-by-segment fill
                        // with their own first and last indices.
                        if (_procLastSignificantGyroSampleIndex1[i, j] != RemarkableValue.NotPresent &&
                            _procFirstSignificantGyroSampleIndex1[i, j] != RemarkableValue.NotPresent) {
                            float startValue = _procFirstSignificantGyroSampleValue1[i, j];
                            int toIndex = _procFirstSignificantGyroSampleIndex1[i, j] + 1;
                            int fromIndex = _procFirstSignificantGyroSampleIndex1[i, j] + 1;
                            int notSignificantSequenceLength = 0;
                            while (toIndex <= _procLastSignificantGyroSampleIndex1[i, j]) {
                                if (_procBuffGyroscopeSamples1[i, j, toIndex] ==
                                    NotSignificantImuSampleValue) {
                                    notSignificantSequenceLength++;
                                } else {
                                    float difference = _procBuffGyroscopeSamples1[i, j, toIndex] - startValue;
                                    difference = difference/(notSignificantSequenceLength + 1);
                                    for (int c = 0; c < notSignificantSequenceLength; c++) {
                                        _procBuffGyroscopeSamples1[i, j, fromIndex + c] = startValue + difference*(c + 1);
                                    }
                                    startValue = _procBuffGyroscopeSamples1[i, j, toIndex];
                                    fromIndex = toIndex + 1;
                                    notSignificantSequenceLength = 0;
                                }
                                toIndex++;
                            }
                        }
                        if (_procLastSignificantMagSampleIndex1[i, j] != RemarkableValue.NotPresent &&
                            _procFirstSignificantMagSampleIndex1[i, j] != RemarkableValue.NotPresent) {
                            float startValue = _procFirstSignificantMagSampleValue1[i, j];
                            int toIndex = _procFirstSignificantMagSampleIndex1[i, j] + 1;
                            int fromIndex = _procFirstSignificantMagSampleIndex1[i, j] + 1;
                            int notSignificantSequenceLength = 0;
                            while (toIndex <= _procLastSignificantMagSampleIndex1[i, j]) {
                                if (_procBuffMagnetometerSamples1[i, j, toIndex] ==
                                    NotSignificantImuSampleValue) {
                                    notSignificantSequenceLength++;
                                } else {
                                    float difference = _procBuffMagnetometerSamples1[i, j, toIndex] - startValue;
                                    difference = difference/(notSignificantSequenceLength + 1);
                                    for (int c = 0; c < notSignificantSequenceLength; c++) {
                                        _procBuffMagnetometerSamples1[i, j, fromIndex + c] = startValue +
                                                                                             difference*(c + 1);
                                    }
                                    startValue = _procBuffMagnetometerSamples1[i, j, toIndex];
                                    fromIndex = toIndex + 1;
                                    notSignificantSequenceLength = 0;
                                }
                                toIndex++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interior fill for set 2, identical to Interpolate1. It runs in the call that stores set
        /// 1, after FindLastSignificantSample2 has supplied set 2's last valid index.
        /// </summary>
        private void Interpolate2() {
            for (int i = 0; i < DeviceSettings.MaxSensorsNumber; i++) {
                if (_dataTransfer._sensorType[i] == SensorType.INERTIAL_SENSOR) {
                    for (int j = 0; j < DeviceSettings.AxisNumber; j++) {
                        if (_procLastSignificantAccSampleIndex2[i, j] != RemarkableValue.NotPresent &&
                            _procFirstSignificantAccSampleIndex2[i, j] != RemarkableValue.NotPresent) {
                            // Work starts from set 2's first valid value; the leading gap before
                            // it was bridged on the previous call.
                            float startValue = _procFirstSignificantAccSampleValue2[i, j];
                            int toIndex = _procFirstSignificantAccSampleIndex2[i, j] + 1;
                            int fromIndex = _procFirstSignificantAccSampleIndex2[i, j] + 1;
                            int notSignificantSequenceLength = 0;
                            while (toIndex <= _procLastSignificantAccSampleIndex2[i, j]) {
                                if (_procBuffAccelerometerSamples2[i, j, toIndex] ==
                                    NotSignificantImuSampleValue) {
                                    notSignificantSequenceLength++;
                                } else {
                                    float difference = _procBuffAccelerometerSamples2[i, j, toIndex] - startValue;
                                    difference = difference/(notSignificantSequenceLength + 1);
                                    for (int c = 0; c < notSignificantSequenceLength; c++) {
                                        _procBuffAccelerometerSamples2[i, j, fromIndex + c] = startValue + difference*(c + 1);
                                    }
                                    startValue = _procBuffAccelerometerSamples2[i, j, toIndex];
                                    fromIndex = toIndex + 1;
                                    notSignificantSequenceLength = 0;
                                }
                                toIndex++;
                            }
                        }
                        if (_procLastSignificantGyroSampleIndex2[i, j] != RemarkableValue.NotPresent &&
                            _procFirstSignificantGyroSampleIndex2[i, j] != RemarkableValue.NotPresent) {
                            float startValue = _procFirstSignificantGyroSampleValue2[i, j];
                            int toIndex = _procFirstSignificantGyroSampleIndex2[i, j] + 1;
                            int fromIndex = _procFirstSignificantGyroSampleIndex2[i, j] + 1;
                            int notSignificantSequenceLength = 0;
                            while (toIndex <= _procLastSignificantGyroSampleIndex2[i, j]) {
                                if (_procBuffGyroscopeSamples2[i, j, toIndex] ==
                                    NotSignificantImuSampleValue) {
                                    notSignificantSequenceLength++;
                                } else {
                                    float difference = _procBuffGyroscopeSamples2[i, j, toIndex] - startValue;
                                    difference = difference/(notSignificantSequenceLength + 1);
                                    for (int c = 0; c < notSignificantSequenceLength; c++) {
                                        _procBuffGyroscopeSamples2[i, j, fromIndex + c] = startValue + difference*(c + 1);
                                    }
                                    startValue = _procBuffGyroscopeSamples2[i, j, toIndex];
                                    fromIndex = toIndex + 1;
                                    notSignificantSequenceLength = 0;
                                }
                                toIndex++;
                            }
                        }
                        if (_procLastSignificantMagSampleIndex2[i, j] != RemarkableValue.NotPresent &&
                            _procFirstSignificantMagSampleIndex2[i, j] != RemarkableValue.NotPresent) {
                            float startValue = _procFirstSignificantMagSampleValue2[i, j];
                            int toIndex = _procFirstSignificantMagSampleIndex2[i, j] + 1;
                            int fromIndex = _procFirstSignificantMagSampleIndex2[i, j] + 1;
                            int notSignificantSequenceLength = 0;
                            while (toIndex <= _procLastSignificantMagSampleIndex2[i, j]) {
                                if (_procBuffMagnetometerSamples2[i, j, toIndex] ==
                                    NotSignificantImuSampleValue) {
                                    notSignificantSequenceLength++;
                                } else {
                                    float difference = _procBuffMagnetometerSamples2[i, j, toIndex] - startValue;
                                    difference = difference/(notSignificantSequenceLength + 1);
                                    for (int c = 0; c < notSignificantSequenceLength; c++) {
                                        _procBuffMagnetometerSamples2[i, j, fromIndex + c] = startValue +
                                                                                             difference*(c + 1);
                                    }
                                    startValue = _procBuffMagnetometerSamples2[i, j, toIndex];
                                    fromIndex = toIndex + 1;
                                    notSignificantSequenceLength = 0;
                                }
                                toIndex++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// During memory read-back, this watches channel 0 of sensor 0 in set 1 for separator
        /// sequences reported by MemoryMarkerFinder and blanks them to zero. It does nothing unless
        /// sensor 0 is an INERTIAL_SENSOR. Each sample is truncated to ushort before being passed
        /// to the finder.
        /// </summary>
        private void FindSeparatorSeq1() {
            // Nothing happens unless sensor slot 0 is INERTIAL_SENSOR, and then not even the
            // counters advance.
            if (_dataTransfer._sensorType[0] == SensorType.INERTIAL_SENSOR) {
                for (int i = 0; i < _procBuffScanNumber1; i++) {
                    // Skipped scans are counted down one per scan, across block boundaries too,
                    // since the counter is shared with FindSeparatorSeq2. For example, after a
                    // selective-reading handshake the next 111 scans pass through untouched,
                    // whichever blocks they fall in.
                    if (_nopScanCounter > 0) {
                        _nopScanCounter--;
                    } else {
                        // During a zeroing period each scan is overwritten with 0 and not fed to
                        // the finder, so no sequence can be reported from inside that period.
                        if (_separatorScanCounter > 0) {
                            _procBuffSamples1[0, i] = 0;
                            _separatorScanCounter--;
                        } else {
                            ushort separatorValue = (ushort) _procBuffSamples1[0, i];
                            // The finder is fed one value per scan, and the code treats a true
                            // return as a detected separator sequence.
                            if (MemoryMarkerFinder.InsertNewValue(separatorValue)) {
                                if (_isFirstSeparatorSequence) { // It is just the handshake separator.
                                    _procBuffSamples1[0, i] = 0;
                                    _isFirstSeparatorSequence = false;
                                    // The sample that completed the handshake has just been
                                    // zeroed. What follows depends on the device: with selective
                                    // memory reading the next 111 scans are skipped and none are
                                    // zeroed; otherwise 5 scans are skipped, then 2235 are zeroed,
                                    // and after that the finder is fed again.
                                    if (_device._deviceConditionedFunctionalities.IsAvailable(
                                        ConditionedFunctionalities.SelectiveMemoryReading)) {
                                        // The zeroing count stays 0 with selective reading, so
                                        // after the 111 skipped scans the finder is fed again
                                        // right away.
                                        _separatorScanCounter = 0;
                                        _nopScanCounter = 111;
                                    } else {
                                        _separatorScanCounter = 2235;
                                        _nopScanCounter = 5;
                                    }
                                } else { // It is a real separator.                            
                                    // Set to zero some of the last samples.        
                                    if (i <= 3) {
                                        // A real separator zeroes the current sample and the four
                                        // before it, five in all. When fewer than four precede it
                                        // in set 1, the rest are taken from the end of set 2, the
                                        // block before. For example, at i = 1 this zeroes set 1
                                        // indices 1 and 0 and the last three scans of set 2.
                                        switch (i) {
                                            case 3:
                                                _procBuffSamples1[0, i] = 0;
                                                _procBuffSamples1[0, i - 1] = 0;
                                                _procBuffSamples1[0, i - 2] = 0;
                                                _procBuffSamples1[0, i - 3] = 0;
                                                // _procBuffScanNumber2 is the scan count of set 2,
                                                // the block received before set 1, so these indices
                                                // are its final scans.
                                                _procBuffSamples2[0, _procBuffScanNumber2 - 1] = 0;
                                                break;
                                            case 2:
                                                _procBuffSamples1[0, i] = 0;
                                                _procBuffSamples1[0, i - 1] = 0;
                                                _procBuffSamples1[0, i - 2] = 0;
                                                _procBuffSamples2[0, _procBuffScanNumber2 - 1] = 0;
                                                _procBuffSamples2[0, _procBuffScanNumber2 - 2] = 0;
                                                break;
                                            case 1:
                                                _procBuffSamples1[0, i] = 0;
                                                _procBuffSamples1[0, i - 1] = 0;
                                                _procBuffSamples2[0, _procBuffScanNumber2 - 1] = 0;
                                                _procBuffSamples2[0, _procBuffScanNumber2 - 2] = 0;
                                                _procBuffSamples2[0, _procBuffScanNumber2 - 3] = 0;
                                                break;
                                            case 0:
                                                _procBuffSamples1[0, i] = 0;
                                                _procBuffSamples2[0, _procBuffScanNumber2 - 1] = 0;
                                                _procBuffSamples2[0, _procBuffScanNumber2 - 2] = 0;
                                                _procBuffSamples2[0, _procBuffScanNumber2 - 3] = 0;
                                                _procBuffSamples2[0, _procBuffScanNumber2 - 4] = 0;
                                                break;
                                        }
                                    } else {
                                        // At index 4 or later, all five positions i - 4 to i lie
                                        // in set 1.
                                        _procBuffSamples1[0, i] = 0;
                                        _procBuffSamples1[0, i - 1] = 0;
                                        _procBuffSamples1[0, i - 2] = 0;
                                        _procBuffSamples1[0, i - 3] = 0;
                                        _procBuffSamples1[0, i - 4] = 0;
                                    }
                                    // The 5936 scans after a real separator are then zeroed, and
                                    // the zeroing continues into later blocks when this one ends
                                    // first.
                                    _separatorScanCounter = 5936;
                                }
                                // The finder is cleared after both kinds of hit, so a new sequence
                                // must be built up entirely from scans after the skip and zeroing
                                // periods end.
                                MemoryMarkerFinder.Clear();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of FindSeparatorSeq1 for set 2. It shares the same finder and counters, so
        /// detection continues from where set 1 left off. A real separator in set 2's first four
        /// scans zeroes the tail of set 1, the block that this same ProcessData call returns.
        /// </summary>
        private void FindSeparatorSeq2() {
            if (_dataTransfer._sensorType[0] == SensorType.INERTIAL_SENSOR) {
                for (int i = 0; i < _procBuffScanNumber2; i++) {
                    // Skip, zero and feed steps run exactly as in FindSeparatorSeq1, now over set
                    // 2's scans.
                    if (_nopScanCounter > 0) {
                        _nopScanCounter--;
                    } else {
                        if (_separatorScanCounter > 0) {
                            _procBuffSamples2[0, i] = 0;
                            _separatorScanCounter--;
                        } else {
                            ushort separatorValue = (ushort) _procBuffSamples2[0, i];
                            if (MemoryMarkerFinder.InsertNewValue(separatorValue)) {
                                if (_isFirstSeparatorSequence) { // It is just the handshake separator.
                                    _procBuffSamples2[0, i] = 0;
                                    _isFirstSeparatorSequence = false;
                                    if (_device._deviceConditionedFunctionalities.IsAvailable(
                                        ConditionedFunctionalities.SelectiveMemoryReading)) {
                                        _separatorScanCounter = 0;
                                        _nopScanCounter = 111;
                                    } else {
                                        _separatorScanCounter = 2235;
                                        _nopScanCounter = 5;
                                    }
                                } else { // It is a real separator.                            
                                    // Set to zero some of the last samples.
                                    if (i <= 3) {
                                        // Same split as in set 1: i = 0 zeroes set 2 index 0 and
                                        // the last four scans of set 1, while i = 3 zeroes set 2
                                        // indices 0 to 3 and the last scan of set 1.
                                        switch (i) {
                                            case 3:
                                                _procBuffSamples2[0, i] = 0;
                                                _procBuffSamples2[0, i - 1] = 0;
                                                _procBuffSamples2[0, i - 2] = 0;
                                                _procBuffSamples2[0, i - 3] = 0;
                                                // _procBuffScanNumber1 is the scan count of set 1,
                                                // the block that precedes set 2, so these indices
                                                // are the final scans of that block.
                                                _procBuffSamples1[0, _procBuffScanNumber1 - 1] = 0;
                                                break;
                                            case 2:
                                                _procBuffSamples2[0, i] = 0;
                                                _procBuffSamples2[0, i - 1] = 0;
                                                _procBuffSamples2[0, i - 2] = 0;
                                                _procBuffSamples1[0, _procBuffScanNumber1 - 1] = 0;
                                                _procBuffSamples1[0, _procBuffScanNumber1 - 2] = 0;
                                                break;
                                            case 1:
                                                _procBuffSamples2[0, i] = 0;
                                                _procBuffSamples2[0, i - 1] = 0;
                                                _procBuffSamples1[0, _procBuffScanNumber1 - 1] = 0;
                                                _procBuffSamples1[0, _procBuffScanNumber1 - 2] = 0;
                                                _procBuffSamples1[0, _procBuffScanNumber1 - 3] = 0;
                                                break;
                                            case 0:
                                                _procBuffSamples2[0, i] = 0;
                                                _procBuffSamples1[0, _procBuffScanNumber1 - 1] = 0;
                                                _procBuffSamples1[0, _procBuffScanNumber1 - 2] = 0;
                                                _procBuffSamples1[0, _procBuffScanNumber1 - 3] = 0;
                                                _procBuffSamples1[0, _procBuffScanNumber1 - 4] = 0;
                                                break;
                                        }
                                    } else {
                                        // From index 4 on, the five zeroed positions all lie in
                                        // set 2.
                                        _procBuffSamples2[0, i] = 0;
                                        _procBuffSamples2[0, i - 1] = 0;
                                        _procBuffSamples2[0, i - 2] = 0;
                                        _procBuffSamples2[0, i - 3] = 0;
                                        _procBuffSamples2[0, i - 4] = 0;
                                    }
                                    // Zeroing period after a real separator in set 2; it carries
                                    // on into set 1 on the next call if set 2 ends first.
                                    _separatorScanCounter = 5936;
                                }
                                MemoryMarkerFinder.Clear();
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Forward search of set 1's sync channel: it counts the leading markers and records the
        /// first valid index and value. For example, [M, M, M, 7.0, ...] gives index 3, leading gap
        /// 3 and value 7.0. With no valid sample, the gap equals the scan count, the index is
        /// NotPresent and the value is taken from set 2's last sync value.
        /// </summary>
        private void FindFirstSignificantSyncSample1() {
            bool sampleFound = false;
            int j = 0;
            _procFirstSignificantSyncSampleValue1 = 0;
            _procFirstNotSignificantSyncSampleSeqLen1 = 0;
            while ((!sampleFound) && j < _procBuffScanNumber1) {
                // Equality with the marker decides; any other value, including 0, counts as valid.
                if (_procBuffSyncSamples1[j] == NotSignificantSyncSampleValue) {
                    _procFirstNotSignificantSyncSampleSeqLen1++;
                } else {
                    sampleFound = true;
                    _procFirstSignificantSyncSampleIndex1 = j;
                }
                j++;
            }
            // When a sample is found, the leading gap equals the found index.
            if (sampleFound) {
                _procFirstSignificantSyncSampleValue1 = _procBuffSyncSamples1[_procFirstSignificantSyncSampleIndex1];
            } else {
                _procFirstSignificantSyncSampleIndex1 = RemarkableValue.NotPresent;
                _procFirstSignificantSyncSampleValue1 = _procLastSignificantSyncSampleValue2;
            }
        }

        /// <summary>
        /// Backward search of set 1's sync channel for the trailing marker run and the last valid
        /// sample; it runs in the call that stores set 2. If no sample is valid, the value falls
        /// back to set 1's own first sync value.
        /// </summary>
        private void FindLastSignificantSyncSample1() {
            bool sampleFound = false;
            int j = _procBuffScanNumber1 - 1;
            // Value and gap are reset before counting; the index itself is written only on a hit
            // or by the NotPresent fallback.
            _procLastSignificantSyncSampleValue1 = 0;
            _procLastNotSignificantSyncSampleSeqLen1 = 0;
            while ((!sampleFound) && j >= 0) {
                if (_procBuffSyncSamples1[j] == NotSignificantSyncSampleValue) {
                    _procLastNotSignificantSyncSampleSeqLen1++;
                } else {
                    sampleFound = true;
                    _procLastSignificantSyncSampleIndex1 = j;
                }
                j--;
            }
            if (sampleFound) {
                _procLastSignificantSyncSampleValue1 = _procBuffSyncSamples1[_procLastSignificantSyncSampleIndex1];
            } else {
                _procLastSignificantSyncSampleIndex1 = RemarkableValue.NotPresent;
                // If set 1 had no valid sync sample at all, this is the value carried over from
                // set 2 by FindFirstSignificantSyncSample1.
                _procLastSignificantSyncSampleValue1 = _procFirstSignificantSyncSampleValue1;
            }
        }

        /// <summary>
        /// Bridges the sync gap from the end of set 2 into the start of set 1, the newer block.
        /// Example: last valid 3.0 in set 2 with 1 trailing marker, and first valid 6.0 in set 1 at
        /// index 2. The step is 3.0 / (1 + 2 + 1) = 0.75, giving 3.75 at the end of set 2, and 4.5
        /// and 5.25 at set 1 indices 0 and 1.
        /// </summary>
        private void InterpolateLastSyncSeq2AndFirstSyncSeq1() {
            float difference;
            // Skipped if either block has no valid sync sample, which leaves both gaps as markers.
            if (_procLastSignificantSyncSampleIndex2 != RemarkableValue.NotPresent &&
                _procFirstSignificantSyncSampleIndex1 != RemarkableValue.NotPresent) {
                difference = _procFirstSignificantSyncSampleValue1 - _procLastSignificantSyncSampleValue2;
                difference = difference/(_procLastNotSignificantSyncSampleSeqLen2 +
                                         _procFirstNotSignificantSyncSampleSeqLen1 + 1);
                float temp = _procLastSignificantSyncSampleValue2;
                int k = 1;
                // The trailing part of set 2 is filled first, from just after its last valid index
                // to its last scan, then set 1 from index 0. k runs across both parts, so the ramp
                // ends one step short of set 1's first valid value.
                for (int c = 0; c < _procLastNotSignificantSyncSampleSeqLen2; c++) {
                    _procBuffSyncSamples2[_procLastSignificantSyncSampleIndex2 + 1 + c] = temp + difference*k;
                    k = k + 1;
                }
                for (int c = 0; c < _procFirstNotSignificantSyncSampleSeqLen1; c++) {
                    _procBuffSyncSamples1[c] = temp + difference*k;
                    k = k + 1;
                }
            }
        }

        /// <summary>
        /// Fills sync gaps inside set 1 between its first and last valid samples, one straight
        /// segment per run of markers, before set 1 is returned. For example, [1.0, M, 4.0] gives
        /// the step (4.0 - 1.0) / 2 = 1.5 and fills in 2.5.
        /// </summary>
        private void InterpolateSync1() {
            if (_procLastSignificantSyncSampleIndex1 != RemarkableValue.NotPresent &&
                _procFirstSignificantSyncSampleIndex1 != RemarkableValue.NotPresent) {
                float startValue = _procFirstSignificantSyncSampleValue1;
                int toIndex = _procFirstSignificantSyncSampleIndex1 + 1;
                int fromIndex = _procFirstSignificantSyncSampleIndex1 + 1;
                int notSignificantSequenceLength = 0;
                // Markers after the last valid index are left for the boundary fill with the next
                // block.
                while (toIndex <= _procLastSignificantSyncSampleIndex1) {
                    if (_procBuffSyncSamples1[toIndex] == NotSignificantSyncSampleValue) {
                        notSignificantSequenceLength++;
                    } else {
                        // A valid sample closes the run; startValue then moves to it, so the next
                        // run starts from the latest valid value.
                        float difference = _procBuffSyncSamples1[toIndex] - startValue;
                        difference = difference/(notSignificantSequenceLength + 1);
                        for (int c = 0; c < notSignificantSequenceLength; c++) {
                            _procBuffSyncSamples1[fromIndex + c] = startValue + difference*(c + 1);
                        }
                        startValue = _procBuffSyncSamples1[toIndex];
                        fromIndex = toIndex + 1;
                        notSignificantSequenceLength = 0;
                    }
                    toIndex++;
                }
            }
        }

        /// <summary>
        /// Forward sync search of set 2. It runs in the call that stores set 2, after
        /// FindLastSignificantSyncSample1, so that an all-marker set 2 can take set 1's last sync
        /// value.
        /// </summary>
        private void FindFirstSignificantSyncSample2() {
            bool sampleFound = false;
            int j = 0;
            _procFirstSignificantSyncSampleValue2 = 0;
            _procFirstNotSignificantSyncSampleSeqLen2 = 0;
            while ((!sampleFound) && j < _procBuffScanNumber2) {
                if (_procBuffSyncSamples2[j] == NotSignificantSyncSampleValue) {
                    _procFirstNotSignificantSyncSampleSeqLen2++;
                } else {
                    sampleFound = true;
                    _procFirstSignificantSyncSampleIndex2 = j;
                }
                j++;
            }
            if (sampleFound) {
                _procFirstSignificantSyncSampleValue2 = _procBuffSyncSamples2[_procFirstSignificantSyncSampleIndex2];
            } else {
                // An all-marker set 2 carries set 1's last sync value.
                _procFirstSignificantSyncSampleIndex2 = RemarkableValue.NotPresent;
                _procFirstSignificantSyncSampleValue2 = _procLastSignificantSyncSampleValue1;
            }
        }

        /// <summary>
        /// Backward sync search of set 2; it runs when set 1 receives the next block. An all-marker
        /// set 2 takes its own first sync value, recorded on the previous call.
        /// </summary>
        private void FindLastSignificantSyncSample2() {
            bool sampleFound = false;
            int j = _procBuffScanNumber2 - 1;
            _procLastSignificantSyncSampleValue2 = 0;
            _procLastNotSignificantSyncSampleSeqLen2 = 0;
            while ((!sampleFound) && j >= 0) {
                if (_procBuffSyncSamples2[j] == NotSignificantSyncSampleValue) {
                    _procLastNotSignificantSyncSampleSeqLen2++;
                } else {
                    sampleFound = true;
                    _procLastSignificantSyncSampleIndex2 = j;
                }
                j--;
            }
            if (sampleFound) {
                _procLastSignificantSyncSampleValue2 = _procBuffSyncSamples2[_procLastSignificantSyncSampleIndex2];
            } else {
                // No valid sync sample in set 2: the index is NotPresent and the value is set 2's
                // first sync value.
                _procLastSignificantSyncSampleIndex2 = RemarkableValue.NotPresent;
                _procLastSignificantSyncSampleValue2 = _procFirstSignificantSyncSampleValue2;
            }
        }

        /// <summary>
        /// Bridges the sync gap from the end of set 1 into the start of set 2, the newer block,
        /// with the same step rule: (first of set 2 - last of set 1) / (trailing gap + leading gap
        /// + 1).
        /// </summary>
        private void InterpolateLastSyncSeq1AndFirstSyncSeq2() {
            float difference;
            if (_procLastSignificantSyncSampleIndex1 != RemarkableValue.NotPresent &&
                _procFirstSignificantSyncSampleIndex2 != RemarkableValue.NotPresent) {
                difference = _procFirstSignificantSyncSampleValue2 - _procLastSignificantSyncSampleValue1;
                difference = difference/(_procLastNotSignificantSyncSampleSeqLen1 +
                                         _procFirstNotSignificantSyncSampleSeqLen2 + 1);
                float temp = _procLastSignificantSyncSampleValue1;
                int k = 1;
                for (int c = 0; c < _procLastNotSignificantSyncSampleSeqLen1; c++) {
                    _procBuffSyncSamples1[_procLastSignificantSyncSampleIndex1 + 1 + c] = temp + difference*k;
                    k = k + 1;
                }
                for (int c = 0; c < _procFirstNotSignificantSyncSampleSeqLen2; c++) {
                    // Set 2's leading markers, from index 0, continuing the same ramp.
                    _procBuffSyncSamples2[c] = temp + difference*k;
                    k = k + 1;
                }
            }
        }

        /// <summary>
        /// Interior sync fill for set 2, identical to InterpolateSync1. Its first index comes from
        /// the previous call, and its last index from FindLastSignificantSyncSample2 just before.
        /// </summary>
        private void InterpolateSync2() {
            if (_procLastSignificantSyncSampleIndex2 != RemarkableValue.NotPresent &&
                _procFirstSignificantSyncSampleIndex2 != RemarkableValue.NotPresent) {
                float startValue = _procFirstSignificantSyncSampleValue2;
                int toIndex = _procFirstSignificantSyncSampleIndex2 + 1;
                int fromIndex = _procFirstSignificantSyncSampleIndex2 + 1;
                int notSignificantSequenceLength = 0;
                // Bounded by set 2's last valid sync index, found in this same call.
                while (toIndex <= _procLastSignificantSyncSampleIndex2) {
                    if (_procBuffSyncSamples2[toIndex] == NotSignificantSyncSampleValue) {
                        notSignificantSequenceLength++;
                    } else {
                        float difference = _procBuffSyncSamples2[toIndex] - startValue;
                        difference = difference/(notSignificantSequenceLength + 1);
                        for (int c = 0; c < notSignificantSequenceLength; c++) {
                            _procBuffSyncSamples2[fromIndex + c] = startValue + difference*(c + 1);
                        }
                        startValue = _procBuffSyncSamples2[toIndex];
                        fromIndex = toIndex + 1;
                        notSignificantSequenceLength = 0;
                    }
                    toIndex++;
                }
            }
        }
#endregion
    }
}
