/*
 * Manages one Dorlatra DAQ system for the application's sensor channels. It creates and configures
 * the device on the first Connect, tracks which channels are connected and which are acquiring,
 * and starts or stops the device only when the first channel starts or the last one stops. Live
 * data and data read back from sensor memory arrive through device callbacks, which timestamp each
 * packet and forward it to per-channel handler callers indexed by channel number. A static
 * Madgwick fusion object and a static calibration flag are shared by all instances. The fusion is
 * fed live frames during a blocking calibration capture and is prepared at acquisition start when
 * raw IMU data is selected.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using MFusion_DLL;
using Solbevel.DaqSysInterface;
using Solbevel.DaqSys;

namespace EvroLin
{
    /// <summary>
    /// Instances share s_madgwickFusion and m_hasBeenCalibrated; everything else, including the
    /// DaqSystem, belongs to each instance.
    /// </summary>
    internal class DorlatraManager
    {
        /// <summary>
        /// Returns the static fusion instance shared by every DorlatraManager; the calibration
        /// routine and the raw-data start and stop paths all go through it.
        /// </summary>
        public static MadgwickFusion GetMadgwickFusion() 
        {
            return s_madgwickFusion;
        }

        /// <summary>
        /// Loads the fusion's settings from the configured folder; StartAcquisition calls this each
        /// time a raw-data acquisition starts, before the fusion is prepared with its sample rate.
        /// </summary>
        private void InitializeMFusion() 
        {
            s_madgwickFusion.Initialize(DorlatraConfigData.m_configFolder);
        }

        /// <summary>
        /// Returns false without doing anything if the type is neither gyro offset nor magnetometer
        /// calibration. Otherwise it runs a blocking capture from every registered IMU sensor and
        /// returns the filter's verdict.
        /// </summary>
        public bool FeedMFusionWithCalibRawDataForRegisterredSensors(Sensor.CalibrationType type) 
        {
            if (s_madgwickFusion == null)
                return false;

            // At most one of these flags can be true; once the check below passes, a false
            // gyroOffsetData means the magnetometer path is taken.
            bool gyroOffsetData = type == Sensor.CalibrationType.GyroOffsetCompensation;
            bool alignmentData = type == Sensor.CalibrationType.MagnetometerCalibration;
            if (!alignmentData && !gyroOffsetData)
                return false;
            
            // Only registered sensors whose IsIMU returns true take part; their order fixes the
            // index i used in every parallel array below.
            List<Sensor_DORLATRA> sensorsDorlatra_filterd = new List<Sensor_DORLATRA>();
            
            // One DataStorage per IMU sensor, filled by that sensor's acquisition and polled in
            // the loop below.
            List<DataStorage> dsForDorlatraSensors = new List<DataStorage>();
            {
                int connectedSensors_count = m_connectedSensors.Count();
                for (int i = 0; i < connectedSensors_count; ++i)
                {
                    if (m_connectedSensors[i].IsIMU())
                        sensorsDorlatra_filterd.Add(m_connectedSensors[i]);
                }
            }



            int calibrationCountsBufferSize = 60;

            int dorlatraSensorsCount = sensorsDorlatra_filterd.Count();
            // newBufferIndex[i] holds the next sample index not yet sent to the fusion for sensor
            // i; channelsForDorlatraSensor[i] holds that sensor's channel, which identifies the
            // sensor to the fusion.
            int[] newBufferIndex = new int[dorlatraSensorsCount];
            int[] channelsForDorlatraSensor = new int[dorlatraSensorsCount];

            for (int i = 0; i < dorlatraSensorsCount; ++i)
            {
                // The other streams are set to frequency 0 and the accelerometer, magnetometer and
                // gyroscope all get the same 284.0, because the loop below pairs the three streams
                // by sample index.
                sensorsDorlatra_filterd[i].SetAcquisitionFreq(typeof(QuaternionData), 0); //no need for quaternion data
                sensorsDorlatra_filterd[i].SetAcquisitionFreq(typeof(EMGData), 0); //no need for emg data
                sensorsDorlatra_filterd[i].SetAcquisitionFreq(typeof(FSWData), 0);

                sensorsDorlatra_filterd[i].SetAcquisitionFreq(typeof(LocalAccelerometerData), 284.0); //fixed frequency for filter
                sensorsDorlatra_filterd[i].SetAcquisitionFreq(typeof(LocalMagnetometerData), 284.0); //fixed frequency for filter
                sensorsDorlatra_filterd[i].SetAcquisitionFreq(typeof(LocalGyroscopeData), 284.0); //fixed frequency for filter

                // Passes -1 for the memory-acquisition property; in this class a negative trial
                // index means live capture rather than a memory download.
                sensorsDorlatra_filterd[i].SetProperty(Sensor.SensorProperties.PerformAcquisitionFromMemory, -1);

                // The direct cast requires every IMU sensor in the list to carry a
                // ConnectionInfo_DORLATRA; any other type throws InvalidCastException here.
                ConnectionInfo_DORLATRA conInfo_dorlatra = (ConnectionInfo_DORLATRA)sensorsDorlatra_filterd[i].GetConnectionInfo();
                channelsForDorlatraSensor[i] = conInfo_dorlatra.GetChannel();
                newBufferIndex[i] = 0;
                // Each per-sensor storage is created with the size of 60 set above.
                dsForDorlatraSensors.Add(new DataStorage(calibrationCountsBufferSize));
            }

            // Acquisition is started on every sensor before the fusion enters its calibration
            // acquisition for the chosen type.
            for (int i = 0; i < dorlatraSensorsCount; ++i)
                sensorsDorlatra_filterd[i].StartAcquisition(dsForDorlatraSensors[i]);

            if (gyroOffsetData)
                GetMadgwickFusion().StartOfAlignmentAcquisition(MadgwickFusion.CalibrationType.GyroOffset);
            else
                GetMadgwickFusion().StartOfAlignmentAcquisition(MadgwickFusion.CalibrationType.MagnetometerCalibration);

            MadgwickFusion.SingleSensorFrameData frameData = new MadgwickFusion.SingleSensorFrameData(0);
            LocalAccelerometerData l_acc = new LocalAccelerometerData();
            LocalMagnetometerData l_mag = new LocalMagnetometerData();
            LocalGyroscopeData l_gyro = new LocalGyroscopeData();

            // The loop polls every 50 ms and exits only when the fusion's
            // CancelAlignmentAcquisition returns true; until then this method blocks the calling
            // thread.
            while (true)
            {
                
                Thread.Sleep(50);

                if (GetMadgwickFusion().CancelAlignmentAcquisition())
                    break;

                for (int i = 0; i < dorlatraSensorsCount; ++i)
                {
                    int numAccSamples = dsForDorlatraSensors[i].GetLastDataIndex(typeof(LocalAccelerometerData));
                    int numMagSamples = dsForDorlatraSensors[i].GetLastDataIndex(typeof(LocalMagnetometerData));
                    int numGyroSamples = dsForDorlatraSensors[i].GetLastDataIndex(typeof(LocalGyroscopeData));

                    // Only samples present in all three streams are forwarded, with the index
                    // treated as an exclusive bound. Example: 12 accelerometer, 11 magnetometer
                    // and 12 gyroscope samples give numSamples 11, so indices from
                    // newBufferIndex[i] up to 10 are sent and the next pass starts at 11.
                    int numSamples = Math.Min(Math.Min(numAccSamples, numMagSamples), numGyroSamples);

                    for (int j = newBufferIndex[i]; j < numSamples; ++j)
                    {
                        // The three reusable data objects and frameData are overwritten for each
                        // sample, and the frame is passed by reference together with the sensor's
                        // channel.
                        dsForDorlatraSensors[i].GetData(j, l_acc);
                        dsForDorlatraSensors[i].GetData(j, l_mag);
                        dsForDorlatraSensors[i].GetData(j, l_gyro);
                        frameData.acc[0] = l_acc.x;
                        frameData.acc[1] = l_acc.y;
                        frameData.acc[2] = l_acc.z;
                        frameData.mag[0] = l_mag.x;
                        frameData.mag[1] = l_mag.y;
                        frameData.mag[2] = l_mag.z;
                        frameData.gyro[0] = l_gyro.x;
                        frameData.gyro[1] = l_gyro.y;
                        frameData.gyro[2] = l_gyro.z;

                        GetMadgwickFusion().SetAlignmentAcquisitionFrame(channelsForDorlatraSensor[i], ref frameData);
                    }
                    // Recording the bound keeps samples that were already sent from being fed a
                    // second time on the next poll.
                    newBufferIndex[i] = numSamples;
                }
            }

            // Sensor acquisition is stopped once the loop exits and before
            // EndOfAlignmentAcquisition is asked for the result.
            for (int i = 0; i < dorlatraSensorsCount; ++i)
                sensorsDorlatra_filterd[i].StopAcquisition();

            // This flag is static, so its result is shared by every DorlatraManager instance, the same
            // way s_madgwickFusion is.
            m_hasBeenCalibrated = GetMadgwickFusion().EndOfAlignmentAcquisition();
            return m_hasBeenCalibrated;
        }

        /// <summary>
        /// Prepares 128 event callers for each data path, indexed directly by channel number, so
        /// channels passed to Connect must lie in 0 to 127 or HookMessage throws
        /// IndexOutOfRangeException. The constructor sets the acquisition type to
        /// Fused9xData_142Hz, replacing the field initializer's Fused6xData_284Hz because
        /// constructor code runs after field initializers.
        /// </summary>
        public DorlatraManager()
        {
            // Initialise Dorlatra unit sensor specific data
            int myoEventListenerCount = 128;

            m_dorlatraEventCallerByIndex = new DorlatraEventHandlerCaller[myoEventListenerCount];
            for (int i = 0; i < myoEventListenerCount; i++)
                m_dorlatraEventCallerByIndex[i] = new DorlatraEventHandlerCaller();

            m_dorlatraSensorMemoryEventCallerByIndex = new DorlatraSensorMemoryEventHandlerCaller[myoEventListenerCount];
            for (int i = 0; i < myoEventListenerCount; ++i)
                m_dorlatraSensorMemoryEventCallerByIndex[i] = new DorlatraSensorMemoryEventHandlerCaller();

            m_channelsBeingConnected = new List<int>();
            m_channelsBeingAcquiring = new List<int>();

            m_connectedSensors = new List<Sensor_DORLATRA>();

            m_currentImuAcqType = ImuAcqType.Fused9xData_142Hz;
        }

        /// <summary>
        /// Any state other than NotConnected counts as connected, including CommunicationError.
        /// Before the first Connect, or after Dispose, there is no system and the result is false.
        /// </summary>
        public bool IsConnected()
        {
            if (m_daqSystem == null)
                return false;
            if (m_daqSystem.State == DeviceState.NotConnected)
                return false;
            return true;
        }

        /// <summary>
        /// Channels from 65 upward skip sensor configuration but are still hooked and recorded. A
        /// channel already connected is logged and refused. If creating the system or configuring
        /// the sensor fails, nothing is hooked and the channel stays free for a later attempt.
        /// </summary>
        public bool Connect(int channel, EventHandler<DorlatraTimedDataArrivedEventArgs> eventHandler, EventHandler<DorlatraTimedDataArrivedSensorMemoryEventArgs> eventSensorMemoryHandler)
        {
            bool no_sync_sensor = channel >= 65;

            if(m_channelsBeingConnected.Contains(channel))
            {
                // The exception is created only so the logging call has one to report; it is never
                // thrown.
                Exception ex = new Exception();
                ConsoleDisplay.WriteException("Channel " + channel.ToString() + " already in use", ex, OBRILOR_MessageCode.Generic);

                return false;
            }

            if (m_daqSystem == null)
            {
                if (!InitializeSystem())
                    return false;
            }

            if (no_sync_sensor == false)
            {
                try
                {
                    // Sensor type and full-scale ranges come from the per-channel settings in
                    // DorlatraConfigData.
                    ISensorConfiguration sensorConfig = new SensorConfiguration
                    {
                        SensorType = DorlatraConfigData.GetDorlatraSensorType(channel),
                        AccelerometerFullScale = DorlatraConfigData.GetAccRange(channel),
                        GyroscopeFullScale = DorlatraConfigData.GetDPSRange(channel)
                    };

                    m_daqSystem.ConfigureSensor(sensorConfig, channel);
                }
                catch (Exception e)
                {
                    ConsoleDisplay.WriteException("An exception occurred configuring Dorlatra unit #" + channel.ToString(), e, OBRILOR_MessageCode.Generic);
                    return false;
                }
            }

            // Handlers are hooked and the channel is recorded only after configuration has
            // succeeded.
            HookMessage(channel, eventHandler, eventSensorMemoryHandler);
            m_channelsBeingConnected.Add(channel);

            return true;
        }

        /// <summary>
        /// Creates the system, logs the installed sensor count, works out whether selective memory
        /// reading is possible, subscribes to the three device events and applies the current
        /// capture configuration. Any failure disposes the partly built system and resets
        /// m_daqSystem to null, so the next Connect tries again from scratch.
        /// </summary>
        private bool InitializeSystem()
        {
            try
            {
                m_daqSystem = new DaqSystem();

                int sensorCount = m_daqSystem.InstalledSensors;
                ConsoleDisplay.WriteInfo("Number of installed sensors: " + sensorCount.ToString(), OBRILOR_MessageCode.Generic);

                // Selective download is available only when at least one device-dependent
                // functionality entry exists and every entry supports it. Example: an empty list
                // gives false, and entries reporting true, true, false give false at the third
                // one.
                m_isSelectiveDownloadAvailable = m_daqSystem.DeviceDependentFunctionalities.Count() != 0;
                for (int i = 0; i < m_daqSystem.DeviceDependentFunctionalities.Count(); ++i)
                {
                    if (!m_daqSystem.DeviceDependentFunctionalities[i].SelectiveMemoryReadingSupported)
                    {
                        m_isSelectiveDownloadAvailable = false;
                        break;
                    }
                }

                m_daqSystem.StateChanged += Device_StateChanged;
                m_daqSystem.DataAvailable += Capture_DataAvailable;
                m_daqSystem.SensorMemoryDataAvailable += Capture_SensorMemoryDataAvailable;

                if (!ConfigureAcquisition(m_currentImuAcqType))
                {
                    m_daqSystem.Dispose();
                    m_daqSystem = null;
                    return false;
                }
            }
            catch (Exception e)
            {
                if (m_daqSystem != null)
                    m_daqSystem.Dispose();
                m_daqSystem = null;
                ConsoleDisplay.WriteException("An exception occurred initializing Dorlatra DAQ system.", e, OBRILOR_MessageCode.Generic);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A request for the current type returns true without touching the device. Otherwise the
        /// capture is reconfigured, which needs an initialized system: before the first Connect,
        /// the call on the null m_daqSystem throws inside ConfigureAcquisition's try block, is
        /// logged and yields false.
        /// </summary>
        public bool ChangeAcquisitionType(ImuAcqType imuAcqType)
        {
            if (m_currentImuAcqType == imuAcqType)
                return true;

            return ConfigureAcquisition(imuAcqType);
        }
        public ImuAcqType GetAcquisitionType()
        {
            return m_currentImuAcqType;
        }


        /// <summary>
        /// Builds the capture configuration from the sampling rate and both foot-switch settings,
        /// sends it to the device, then updates the values in m_acquisitionVars that every
        /// forwarded data event carries. Exceptions are logged and turn into false.
        /// </summary>
        private bool ConfigureAcquisition(ImuAcqType imuAcqType)
        {
            try
            {
                // A transducer is enabled only when its own flag and its foot switch's available
                // flag are both true; thresholds are copied whether or not the switch is
                // available.
                ICaptureConfiguration captureConfiguration = new CaptureConfiguration
                {
                    SamplingRate = m_sampligRate,
                    ExternalTriggerEnabled = false,
                    ExternalTriggerActiveLevel = (int)ExternalTriggerActiveLevel.TriggerUp,

                    FootSwATransducerEnabled =
                    {
                        T_A = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.transducerA_Enabled && DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.available,
                        T_1 = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.transducer1_Enabled && DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.available,
                        T_5 = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.transducer5_Enabled && DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.available,
                        T_T = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.transducerT_Enabled && DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.available
                    },
                    FootSwATransducerThreshold =
                    {
                        T_A = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.transducerA_Threshold,
                        T_1 = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.transducer1_Threshold,
                        T_5 = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.transducer5_Threshold,
                        T_T = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_A.transducerT_Threshold
                    },
                    FootSwBTransducerEnabled =
                    {
                        T_A = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.transducerA_Enabled && DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.available,
                        T_1 = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.transducer1_Enabled && DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.available,
                        T_5 = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.transducer5_Enabled && DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.available,
                        T_T = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.transducerT_Enabled && DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.available
                    },
                    FootSwBTransducerThreshold =
                    {
                        T_A = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.transducerA_Threshold,
                        T_1 = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.transducer1_Threshold,
                        T_5 = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.transducer5_Threshold,
                        T_T = DorlatraConfigData.m_dorlatraFootSwitchConnectionData_B.transducerT_Threshold
                    }
                };

                captureConfiguration.FootSwProtocol = DorlatraConfigData.m_footSwProtocol;
                captureConfiguration.IMU_AcqType = imuAcqType;

                m_daqSystem.ConfigureCapture(captureConfiguration);

                // Only a real change of type clears the shared calibration flag, so a calibration
                // made under one acquisition type is not reported for another. This runs only
                // after ConfigureCapture returned without throwing.
                if (m_currentImuAcqType != imuAcqType)
                {
                    m_hasBeenCalibrated = false;
                    m_currentImuAcqType = imuAcqType;
                }

                // ((1+3) * 7)), Channel bytes, Samples per chanel...
                switch (m_currentImuAcqType)
                {
                    // m_sampleStep becomes 28 for Fused9xData_71Hz, 14 for the three 142 Hz types,
                    // and 7 for Fused6xData_284Hz and RawData. A type not listed keeps the
                    // previous step.
                    case ImuAcqType.Fused9xData_71Hz:
                        {
                            m_acquisitionVars.m_sampleStep = 7 * (1 + 3);
                            break;
                        }
                    case ImuAcqType.Mixed6xData_142Hz:
                        {
                            m_acquisitionVars.m_sampleStep = 7 * (1 + 1);
                            break;
                        }
                    case ImuAcqType.Fused9xData_142Hz:
                        {
                            m_acquisitionVars.m_sampleStep = 7 * (1 + 1);
                            break;
                        }
                    case ImuAcqType.Fused6xData_284Hz:
                        {
                            m_acquisitionVars.m_sampleStep = 7 * 1;
                            break;
                        }
                    case ImuAcqType.Fused6xData_142Hz:
                        {
                            m_acquisitionVars.m_sampleStep = 7 * (1 + 1);
                            break;
                        }
                    case ImuAcqType.RawData:
                        {
                            m_acquisitionVars.m_sampleStep = 7 * 1;
                            break;
                        }
                }


                // The period is set only for the 2000 Hz rate, the fixed value of m_sampligRate.
                // At 2000 Hz it is 0.0005 s, so a packet of 20 scans advances the running time by
                // 0.01 s.
                if (m_sampligRate == SamplingRate.Hz_2000)
                    m_acquisitionVars.m_samplePeriod = 1.0/2000.0;

            }
            catch (Exception e)
            {
                ConsoleDisplay.WriteException("An exception occurred configuring Dorlatra system", e, OBRILOR_MessageCode.Generic);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unsubscribes the three handlers before disposing, then clears m_daqSystem so IsConnected
        /// returns false and the next Connect builds a new system. It dereferences m_daqSystem, so
        /// it needs a prior successful initialization.
        /// </summary>
        public void Dispose()
        {
            m_daqSystem.StateChanged -= Device_StateChanged;
            m_daqSystem.DataAvailable -= Capture_DataAvailable;
            m_daqSystem.SensorMemoryDataAvailable -= Capture_SensorMemoryDataAvailable;

            m_daqSystem.Dispose();

            m_daqSystem = null;
        }

        /// <summary>
        /// Disconnecting an unknown channel does nothing; removing a known one lets a later Connect
        /// use that channel again.
        /// </summary>
        public void Disconnect(int channel, EventHandler<DorlatraTimedDataArrivedEventArgs> eventHandler, EventHandler<DorlatraTimedDataArrivedSensorMemoryEventArgs> eventSensorMemoryHandler)
        {
            int idx = m_channelsBeingConnected.IndexOf(channel);
            if (idx >= 0)
            {
                m_channelsBeingConnected.RemoveAt(idx);
                UnhookMessage(channel, eventHandler, eventSensorMemoryHandler);
            }
        }

        /// <summary>
        /// index is the channel number. Each channel has one caller for live data and one for
        /// memory data, and both handlers are added to those two callers.
        /// </summary>
        protected void HookMessage(int index, EventHandler<DorlatraTimedDataArrivedEventArgs> eventHandler, EventHandler<DorlatraTimedDataArrivedSensorMemoryEventArgs> eventSensorMemoryHandler)
        {
            m_dorlatraEventCallerByIndex[index].NewDorlatraDataArrived += eventHandler;
            m_dorlatraSensorMemoryEventCallerByIndex[index].NewDorlatraDataArrived += eventSensorMemoryHandler;
        }

        protected void UnhookMessage(int index, EventHandler<DorlatraTimedDataArrivedEventArgs> eventHandler, EventHandler<DorlatraTimedDataArrivedSensorMemoryEventArgs> eventSensorMemoryHandler)
        {
            m_dorlatraEventCallerByIndex[index].NewDorlatraDataArrived -= eventHandler;
            m_dorlatraSensorMemoryEventCallerByIndex[index].NewDorlatraDataArrived -= eventSensorMemoryHandler;
        }

        public void ChangeAcquisitionMode(ImuAcqType imuAcqType)
        {
        }

        /// <summary>
        /// Uses the trial stored by PerformAcquisitionFromMemory; its initial value of -1 means
        /// live capture.
        /// </summary>
        public bool StartAcquisition(int channel)
        {
            return StartAcquisition(channel, m_trialToDownload);
        }

        /// <summary>
        /// The lock serializes starts and stops. A channel must already be connected, and a channel
        /// that is already acquiring returns true at once. Only the first acquiring channel starts
        /// the device; later channels join the list and receive the same data. A negative
        /// trialToDownload starts live capture with data events every 10 ms and an internal start
        /// trigger, while zero or more reads sensor memory.
        /// </summary>
        public bool StartAcquisition(int channel, int trialToDownload)
        {
            lock (m_lockAcqStartStop)
            {
                if (m_channelsBeingConnected.IndexOf(channel) < 0)
                    return false;

                if (m_channelsBeingAcquiring.IndexOf(channel) >= 0)
                    return true;

                m_channelsBeingAcquiring.Add(channel);
                if (!m_currentlyAcquiring)
                {

                    // For raw data the shared fusion is reloaded and prepared with fs = 1 /
                    // 0.0035, about 285.7 Hz, before its acquisition starts; StopAcquisition ends
                    // it when the last channel stops.
                    if (m_currentImuAcqType == ImuAcqType.RawData)
                    {
                        InitializeMFusion();
                        double fs = 1.0 / 0.0035;
                        GetMadgwickFusion().PrepareForNewAcquisition(fs);
                        GetMadgwickFusion().StartOfAquisition();
                    }

                    // The running time restarts at zero, so timestamps of this acquisition count
                    // from its start.
                    m_currentlyAcquiredTimeInSeconds = 0;

                    if (trialToDownload < 0)
                    {
                        // Pass the messages to the 'new sample data' handler
                        try
                        {
                            m_daqSystem.StartCapturing(DataAvailableEventPeriod.ms_10);
                            m_daqSystem.GenerateInternalStartTrigger();
                        }
                        catch (Exception e)
                        {
                            ConsoleDisplay.WriteException("An exception occurred starting online capture", e, OBRILOR_MessageCode.Failed_Dorlatra_StartingOnlineCapture);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // With selective reading the device is asked for the wanted trial
                            // only. Without it, all stored trials are read and m_currentTrial
                            // restarts at 0, so Capture_SensorMemoryDataAvailable can count trial
                            // ends to reach the wanted one. That count is compared with the
                            // m_trialToDownload field, not with this method's parameter.
                            if (m_isSelectiveDownloadAvailable)
                                m_daqSystem.StartSensorSelectiveMemoryReading(trialToDownload + 1); // m_daqSystem.StartSensorSelectiveMemoryReading is 1 based. 
                            else
                            {
                                m_currentTrial = 0;
                                m_daqSystem.StartSensorMemoryReading(); // Device not supporting selective memory reading capabilities
                            }


                        }
                        catch (Exception e)
                        {
                            ConsoleDisplay.WriteException("An exception occurred starting offline capture", e, OBRILOR_MessageCode.Failed_Dorlatra_StartingOfflineCapture);
                            return false;
                        }
                    }

                    // These are set only after the device call succeeded. A countdown of 0 makes
                    // the data handlers drop exactly one callback: 0 passes the >= 0 test and
                    // becomes -1, and later calls fall through.
                    m_currentlyAcquiring = true;
                    m_hasAcquisitionAutoStopped = false;
                    m_skipFirstDataCountdown = 0;

                }
            }
            return true;
        }

        public void StopAcquisition(int channel)
        {
            StopAcquisition(channel, m_trialToDownload);
        }

        /// <summary>
        /// Removes the channel and, when it was the last acquiring one, stops the device.
        /// trialToDownload chooses the stop call, so it must be negative for a live capture and
        /// zero or more for a memory download. An unknown channel returns at once.
        /// </summary>
        public void StopAcquisition(int channel, int trialToDownload)
        {
            lock (m_lockAcqStartStop)
            {
                int idx = m_channelsBeingAcquiring.IndexOf(channel);
                if (idx < 0)
                    return;

                m_channelsBeingAcquiring.RemoveAt(idx);

                if (m_channelsBeingAcquiring.Count == 0)
                {
                    if (trialToDownload < 0)
                    {
                        m_daqSystem.GenerateInternalStopTrigger();
                        m_daqSystem.StopCapturing();
                    }
                    else
                    {
                        m_daqSystem.StopSensorMemoryReading();
                    }
                    m_currentlyAcquiring = false;

                    if (m_currentImuAcqType == ImuAcqType.RawData)
                    {
                        GetMadgwickFusion().EndOfAquisition();
                    }
                }
            }
        }

        /// <summary>
        /// True after a memory download delivered the end of the wanted trial; StartAcquisition
        /// clears it.
        /// </summary>
        public bool HasAcquisitionAutoStopped()
        {
            return m_hasAcquisitionAutoStopped;
        }

        protected void Device_StateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            DeviceState state = e.State;

            // eventArgs stays null for states that raise no event, which keeps EventHandlers from
            // being called for them.
            Sensor.SensorEventArgs eventArgs = null;
            switch (state)
            {
                case DeviceState.Idle:
                    {
                        // The capture is reconfigured only when the device returns from NotConnected,
                        // because unplugging loses the configuration the device had. Other
                        // transitions into Idle fire no event.
                        if (m_lastDeviceState == DeviceState.NotConnected)
                        {
                            ConfigureAcquisition(m_currentImuAcqType);
                            eventArgs = new Sensor.SensorEventArgs();
                            eventArgs.EventID = Sensor.EventID.Event_SensorConnected;
                        }
                    }
                    break;
                case DeviceState.NotConnected:
                    {
                        eventArgs = new Sensor.SensorEventArgs();
                        eventArgs.EventID = Sensor.EventID.EVent_SensorDisconnected;
                    }
                    break;
                case DeviceState.CommunicationError:
                    // Handle device error
                    break;
            }
            // The previous state is recorded for every state, including ones not handled here, so
            // that the NotConnected-to-ready check above sees the real previous state.
            m_lastDeviceState = state;

            if (eventArgs != null && EventHandlers != null)
                EventHandlers(this, eventArgs);

            ConsoleDisplay.WriteInfo("  State changed to: '" + state.ToString() + "'", OBRILOR_MessageCode.Generic);
        }

        /// <summary>
        /// The first callback after each start is dropped by the countdown. Each later packet is
        /// wrapped once, with the current running time as m_timeOfFirstPacket, and handed to the
        /// caller of every acquiring channel. The time then advances by ScanNumber times the sample
        /// period.
        /// </summary>
        protected void Capture_DataAvailable(object sender, DataAvailableEventArgs e)
        {
            if (m_skipFirstDataCountdown >= 0)
            {
                m_skipFirstDataCountdown--;
                return;
            }

            DorlatraTimedDataArrivedEventArgs timedArgs = new DorlatraTimedDataArrivedEventArgs
                    {
                        m_timeOfFirstPacket = m_currentlyAcquiredTimeInSeconds,
                        m_dorlatraData = e,
                        m_acquisitionVars = m_acquisitionVars
                    };

            for (int i = 0; i < m_channelsBeingAcquiring.Count; ++i)
            {
                int channel = m_channelsBeingAcquiring[i];

                // Pass the messages to the 'new sample data' handler

                // Dorlatra callback is triggered by the DLL so we don't know the thread... 
                // Hence, the CallEventHandler use InvokeRequired for eventually invoking the event handler in the right thread
                m_dorlatraEventCallerByIndex[channel].CallEventHandler(timedArgs);
            }

            m_currentlyAcquiredTimeInSeconds += e.ScanNumber * m_acquisitionVars.m_samplePeriod;
        }

        /// <summary>
        /// Memory data passes three gates before it is forwarded: trial skipping when selective
        /// reading is unavailable, the auto-stop flag, and the one-callback countdown. Example
        /// without selective reading and m_trialToDownload 2: events are dropped while
        /// m_currentTrial is 0 and 1, each TrialEnd moves it on, and the countdown then drops the
        /// first event of trial 2. The timestamp advances by SamplesNumber times the sample period.
        /// </summary>
        protected void Capture_SensorMemoryDataAvailable(object sender, SensorMemoryDataAvailableEventArgs e)
        {

            // If the acquisition is in selective memory download mode there's no point in checking trial number:
            // since selective download is only possible if there's only one trial to download, ...
            // that's the one to go
            // Instead, if the Sensor isn't in selective download mode, we need to skip until the right trial is reached
            if (!m_isSelectiveDownloadAvailable && m_currentTrial != m_trialToDownload)
            {
                if (e.TrialEnd)
                    m_currentTrial++;

                return;
            }

            // Looks like there's the need for checking m_hasAcquisitionAutoStopped of single SensorMemoryDataAvailable events
            // let's play it safe, and check it within the event handler
            if (m_hasAcquisitionAutoStopped)
                return;

            if (m_skipFirstDataCountdown >= 0)
            {
                m_skipFirstDataCountdown--;
                return;
            }

            DorlatraTimedDataArrivedSensorMemoryEventArgs timedArgs = new DorlatraTimedDataArrivedSensorMemoryEventArgs();
            timedArgs.m_timeOfFirstPacket = m_currentlyAcquiredTimeInSeconds;
            timedArgs.m_dorlatraSensorMemoryData = e;
            timedArgs.m_acquisitionVars = m_acquisitionVars;

            for (int i = 0; i < m_channelsBeingAcquiring.Count; ++i)
            {
                int channel = m_channelsBeingAcquiring[i];

                // Pass the messages to the 'new sample data' handler

                // Dorlatra callback is triggered by the DLL so we don't know the thread... 
                // Hence, the CallEventHandler use InvokeRequired for eventually invoking the event handler in the right thread
                m_dorlatraSensorMemoryEventCallerByIndex[channel].CallEventHandler(timedArgs);
            }

            m_currentlyAcquiredTimeInSeconds += e.SamplesNumber * m_acquisitionVars.m_samplePeriod;

            // The trial-end event itself is still forwarded; after it, the flag blocks every later
            // memory event until StartAcquisition clears it.
            if (e.TrialEnd)
                m_hasAcquisitionAutoStopped = true;
        }

        /// <summary>
        /// Asks the device to calibrate the IMU offset at the given index and sets the shared flag
        /// once that call returns without throwing; exceptions from the call are not caught here.
        /// It returns false only when no system exists.
        /// </summary>
        public bool AutoCalibrateAlignment(int index)
        {
            if (m_daqSystem == null)
                return false;

            m_daqSystem.CalibrateSensorImuOffset(index);
            
            m_hasBeenCalibrated = true;
            return true;
        }

        public bool HasBeenCalibrated()
        {
            return m_hasBeenCalibrated;
        }

        /// <summary>
        /// Returns 0 when not connected or when the device reports no status, -1 when the status
        /// query throws, and otherwise the saved trial count.
        /// </summary>
        public int GetNumberOfAcquisitionsInMemory()
        {
            if (!IsConnected())
                return 0;

            ISensorMemoryStatus sensorMemoryStatus;
            try
            {
                sensorMemoryStatus = m_daqSystem.SensorsMemoryStatus();
            }
            catch (Exception e)
            {
                ConsoleDisplay.WriteException("An exception occurred calling 'SensorsMemoryStatus'", e, OBRILOR_MessageCode.Failed_Dorlatra_ReadingNumberOfMemoryTrials);
                return -1;
            }

			if (sensorMemoryStatus == null)
				return 0;

            return sensorMemoryStatus.SavedTrialsNumber;
        }

        /// <summary>
        /// The zero-based trial index is stored only while connected; StartAcquisition(channel)
        /// reads it later, and a negative value keeps live capture.
        /// </summary>
        public void PerformAcquisitionFromMemory(int trialNumber)
        {
            if (!IsConnected())
                return;

            m_trialToDownload = trialNumber;
        }

        /// <summary>
        /// Returns -1 when not connected, which is also the value that means live capture.
        /// </summary>
        public int GetPerformAcquisitionFromMemory()
        {
            if (!IsConnected())
                return -1;

            return m_trialToDownload;
        }

        /// <summary>
        /// Exceptions from clearing memory are logged and not rethrown, so the caller gets no
        /// failure signal.
        /// </summary>
        public void CleanAcquisitionFromMemory(int trialNumber)
        {
            if (!IsConnected())
                return;

            try
            {
                m_daqSystem.ClearSensorMemory(0); // Argument not used
            }
            catch (Exception e)
            {
                ConsoleDisplay.WriteException("An exception occurred calling 'ClearSensorMemory'", e, OBRILOR_MessageCode.Failed_Dorlatra_CleaningMemoryTrials);
            }

        }

        /// <summary>
        /// Like CleanAcquisitionFromMemory, does nothing when not connected and only logs a
        /// failure.
        /// </summary>
        public void FormatMemory(int channel)
        {
            if (!IsConnected())
                return;

            try
            {
                m_daqSystem.FormatSensorMemory(0); // Argument not used
            }
            catch (Exception e)
            {
                ConsoleDisplay.WriteException("An exception occurred calling 'FormatSensorMemory'", e, OBRILOR_MessageCode.Failed_Dorlatra_FormattingMemory);
            }
        }

        /// <summary>
        /// The list itself is the lock object; a sensor that is already present is not added again,
        /// so each sensor appears at most once.
        /// </summary>
        public void RegisterSensor(Sensor_DORLATRA sensor)
        {
            lock (m_connectedSensors)
            {
                if (m_connectedSensors.IndexOf(sensor) >= 0)
                    return;

                m_connectedSensors.Add(sensor);
            }
        }

        /// <summary>
        /// Removing a sensor that was never registered does nothing.
        /// </summary>
        public void UnregisterSensor(Sensor_DORLATRA sensor)
        {
            lock (m_connectedSensors)
            {
                int idx = m_connectedSensors.IndexOf(sensor);
                if (idx >= 0)
                    m_connectedSensors.RemoveAt(idx);
            }
        }

        /// <summary>
        /// Static, so one fusion object serves every instance.
        /// </summary>
        static private MadgwickFusion s_madgwickFusion = new MadgwickFusion();
        static private bool m_hasBeenCalibrated = false;

        private DaqSystem m_daqSystem;

        /// <summary>
        /// Both arrays hold 128 callers indexed by channel; Capture_DataAvailable uses the first
        /// and Capture_SensorMemoryDataAvailable the second.
        /// </summary>
        private DorlatraEventHandlerCaller[] m_dorlatraEventCallerByIndex;
        private DorlatraSensorMemoryEventHandlerCaller[] m_dorlatraSensorMemoryEventCallerByIndex;
        /// <summary>
        /// Connect adds to the connected list and Disconnect removes from it. StartAcquisition adds
        /// a channel to the acquiring list only when it is already connected, and StopAcquisition
        /// removes it.
        /// </summary>
        private List<int> m_channelsBeingConnected;
        private List<int> m_channelsBeingAcquiring;
        /// <summary>
        /// Guards StartAcquisition and StopAcquisition so the first-start and last-stop decisions
        /// see a consistent list.
        /// </summary>
        private object m_lockAcqStartStop = new Object();

        private bool m_currentlyAcquiring = false;

        /// <summary>
        /// A value of 0 or more means callbacks still to drop; -1 lets data through.
        /// </summary>
        private int m_skipFirstDataCountdown = 0; // Written during first data is available

        private SamplingRate m_sampligRate = SamplingRate.Hz_2000; // Fixed at the moment. Should be moved libConfigFile

        /// <summary>
        /// Seconds from the acquisition start to the first sample of the next packet;
        /// StartAcquisition resets it and both data handlers advance it.
        /// </summary>
        public double m_currentlyAcquiredTimeInSeconds = 0;

        /// <summary>
        /// Carried by every forwarded event, so handlers can read the m_sampleStep and
        /// m_samplePeriod set by ConfigureAcquisition.
        /// </summary>
        private AcquisitionVars m_acquisitionVars = new AcquisitionVars();

        private bool m_hasAcquisitionAutoStopped = false; // This flag is turned to true upon SensorMemoryDataAvailable.TrialEnd (end of a new trial)
        /// <summary>
        /// -1 means live capture.
        /// </summary>
        private int m_trialToDownload = -1; // 0 based
        /// <summary>
        /// Counts trial ends seen during a non-selective memory read.
        /// </summary>
        private int m_currentTrial = 0; // 0 based
        private ImuAcqType m_currentImuAcqType = ImuAcqType.Fused6xData_284Hz;
        /// <summary>
        /// Set by InitializeSystem from the device's functionalities.
        /// </summary>
        private bool m_isSelectiveDownloadAvailable;

        private List<Sensor_DORLATRA> m_connectedSensors;
        /// <summary>
        /// Receives the connect and disconnect events raised by Device_StateChanged, which checks
        /// it for null before calling.
        /// </summary>
        public EventHandler<Sensor.SensorEventArgs> EventHandlers;
        private DeviceState m_lastDeviceState;
    }
}
