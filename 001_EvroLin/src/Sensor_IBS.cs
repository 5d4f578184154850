/*
 * Drives one inertial sensor through a GyroSensorAPI object, which the code uses for the link,
 * calibration, rate and a ring buffer of processed samples. Connect creates that object and opens
 * the port, StartAcquisition prepares storage and spawns a thread, and StopAcquisition signals
 * that thread and joins it. The thread waits 20 ms between polls and copies each new sample into
 * DataStorage. It stores either the quaternion alone or, in client mode, the quaternion plus
 * converted and raw accelerometer, gyroscope, magnetometer and temperature values.
 * m_performCalculationOnClient picks the API mode, the loop and the buffers.
 */
using System;
using System.Threading;

namespace EvroLin
{
    internal class Sensor_IBS : Sensor_Base
    {
        #region Public Methods.
        /// <summary>
        /// Calculation on the sensor is the default until SetProperty changes
        /// PerformCalculationOnClient.
        /// </summary>
        public Sensor_IBS()
        {
            m_performCalculationOnClient = false;
        }


        public override Sensor.SensorModel GetSensorModel()
        {
            return Sensor.SensorModel.IXVATO_IBS;
        }


        /// <summary>
        /// Returns false when not connected, when a previous acquisition cannot be stopped, when no
        /// calibration data is in memory, or when the serial acquisition does not start. Storage is
        /// reset and its buffers added before that last check, so they stay set up after such a
        /// failure.
        /// </summary>
        public override bool StartAcquisition(DataStorage dataStorage)
        {
            if (!IsConnected())
                return false;

            //Make sure the acquisition is stopped before starting it.
            if (!StopAcquisition())
                return false;

            if (m_performCalculationOnClient)
            {
                m_gyroAPI.SetCalculationMode(GyroSensorAPI_space.CalculationMode.Calculation_On_Client);
            }
            else
            {
                m_gyroAPI.SetCalculationMode(GyroSensorAPI_space.CalculationMode.Calculation_On_Sensor);
            }

            // Starting requires calibration data in memory; without it nothing is started. The
            // client-side conversion uses that calibration, so it is loaded here.
            if (!m_gyroAPI.IsCalibrationDataAvailableInMemory())
                return false;
            m_gyroAPI.ReadCalibrationParametersFromSensor();

            m_dataStorage = dataStorage;

            m_dataStorage.ResetStorage();

            //Reset the ring buffer.
            m_gyroAPI.SetRingDataBufferLength((int)(m_dataStorage.m_nSecondsToStore + 30));
            // The ring buffer length set above is the storage's seconds plus 30, for example 90
            // for 60, with any fraction dropped by the int cast. Every buffer uses the current
            // hardware rate, which SetAcquisitionFreq may have changed.
            double freq = m_gyroAPI.GetHardwareFreq();
            m_dataStorage.AddBuffer(typeof(QuaternionData), freq);

            // These eight buffers match the eight extra types the client loop stores per sample;
            // in sensor mode only quaternions are stored.
            if (m_performCalculationOnClient)
            {
                m_dataStorage.AddBuffer(typeof(LocalAccelerometerData), freq);
                m_dataStorage.AddBuffer(typeof(LocalGyroscopeData), freq);
                m_dataStorage.AddBuffer(typeof(LocalMagnetometerData), freq);
                m_dataStorage.AddBuffer(typeof(TemperatureData), freq);

                m_dataStorage.AddBuffer(typeof(LocalRawAccelerometerData), freq);
                m_dataStorage.AddBuffer(typeof(LocalRawGyroscopeData), freq);
                m_dataStorage.AddBuffer(typeof(LocalRawMagnetometerData), freq);
                m_dataStorage.AddBuffer(typeof(RawTemperatureData), freq);
            }

            if (!m_gyroAPI.StartSerialAcquisition())
                return false;

            // The stop event is created before the thread starts, because both loops wait on it
            // from their first pass.
            m_stopAcquisition = new ManualResetEvent(false);

            if (m_performCalculationOnClient)
            {
                m_acquisitionThread = new Thread(new ThreadStart(AcquisitionLoop_CalculationOnClient));
            }
            else
            {
                m_acquisitionThread = new Thread(new ThreadStart(AcquisitionLoop_CalculationOnServer));
            }

            // The thread is not marked background, so it keeps the process running until
            // StopAcquisition or Disconnect ends it.
            m_acquisitionThread.Start();

            return true;
        }


        /// <summary>
        /// Returns true when nothing is running, which lets StartAcquisition call it first. The API
        /// is stopped before the event is set; the loop sees the event at its next wait and ends,
        /// and Join then returns. Both fields are cleared afterward, so a second call returns true
        /// at once.
        /// </summary>
        public override bool StopAcquisition()
        {
            if (!IsConnected())
                return false;

            if (m_stopAcquisition == null || m_acquisitionThread == null)
                return true;

            m_gyroAPI.StopAcquisition();
            m_stopAcquisition.Set();        //Tell the acquisition to stop.
            m_acquisitionThread.Join();     //Wait for it to stop.

            m_acquisitionThread = null;
            m_stopAcquisition = null;

            return true;
        }


        /// <summary>
        /// Keeps one instance of each data type and refills it for every sample before passing it
        /// to AddData.
        /// </summary>
        public void AcquisitionLoop_CalculationOnClient()
        {
            int end = 0;
            int tempEnd;
            int num_processed_samples = 0;
            GyroSensorAPI_space.AllData data = new GyroSensorAPI_space.AllData();

            QuaternionData quaternion = new QuaternionData();
            LocalAccelerometerData locA = new LocalAccelerometerData();
            LocalGyroscopeData locG = new LocalGyroscopeData();
            LocalMagnetometerData locM = new LocalMagnetometerData();
            TemperatureData temp = new TemperatureData();

            RawTemperatureData Rtemp = new RawTemperatureData();
            LocalRawAccelerometerData RlocA = new LocalRawAccelerometerData();
            LocalRawGyroscopeData RlocG = new LocalRawGyroscopeData();
            LocalRawMagnetometerData RlocM = new LocalRawMagnetometerData();

            // WaitOne with a 20 ms timeout is the pause between passes. It returns false on
            // timeout and true once StopAcquisition sets the event, which ends the loop before
            // another read.
            for (; ; )
            {
                if (m_stopAcquisition.WaitOne(20, false))
                {
                    break;
                }

                num_processed_samples = m_gyroAPI.GetNumberOfProcessedData();

                // Reads only indices not yet seen. Example: with end at 5 and a processed count of
                // 8, samples 5, 6 and 7 are read, then end becomes 8.
                for (tempEnd = end; tempEnd < num_processed_samples; tempEnd++)
                {
                    m_gyroAPI.GetAllData(tempEnd, ref data);

                    // All nine records share this sample's processed time. Converted values are
                    // narrowed to float, while raw values are passed as the API gives them.
                    decimal time = (decimal)data.m_proc_time;
                    quaternion.SetTWXYZ(   (decimal)time, (float)data.m_proc_quatW  , (float)data.m_proc_quatX  , (float)data.m_proc_quatY  , (float)data.m_proc_quatZ  );
                    locA.SetTXYZ(          (decimal)time, (float)data.m_conv_accX   , (float)data.m_conv_accY   , (float)data.m_conv_accZ   );
                    RlocA.SetTXYZ(         (decimal)time,       data.m_raw_accX     ,       data.m_raw_accY     ,       data.m_raw_accZ     );
                    locG.SetTXYZ(          (decimal)time, (float)data.m_conv_gyroX  , (float)data.m_conv_gyroY  , (float)data.m_conv_gyroZ  );
                    RlocG.SetTXYZ(         (decimal)time,       data.m_raw_gyroX    ,       data.m_raw_gyroY    ,       data.m_raw_gyroZ    );
                    locM.SetTXYZ(          (decimal)time, (float)data.m_conv_magX   , (float)data.m_conv_magY   , (float)data.m_conv_magZ   );
                    RlocM.SetTXYZ(         (decimal)time,       data.m_raw_magX     ,       data.m_raw_magY     ,       data.m_raw_magZ     );
                    temp.SetTV(     (decimal)time, (float)data.m_conv_temp);
                    Rtemp.SetTV(  (decimal)time,       data.m_raw_temp  );

                    // Each sample adds nine records, one to each buffer StartAcquisition created
                    // in client mode.
                    m_dataStorage.AddData(quaternion);
                    m_dataStorage.AddData(locA);
                    m_dataStorage.AddData(locG);
                    m_dataStorage.AddData(locM);
                    m_dataStorage.AddData(temp);
                    m_dataStorage.AddData(RlocA);
                    m_dataStorage.AddData(RlocG);
                    m_dataStorage.AddData(RlocM);
                    m_dataStorage.AddData(Rtemp);
                }

                end = num_processed_samples;
            }
        }


        /// <summary>
        /// Polls the same way as the client loop but reads only processed quaternions, each stored
        /// with time 0.
        /// </summary>
        public void AcquisitionLoop_CalculationOnServer()
        {
            int end = 0;
            int tempEnd;
            int num_processed_samples = 0;
            GyroSensorAPI_space.ProcessedData data=new GyroSensorAPI_space.ProcessedData();

            QuaternionData quaternion = new QuaternionData();

            for (; ; )
            {
                if (m_stopAcquisition.WaitOne(20, false))
                {
                    break;
                }

                num_processed_samples = m_gyroAPI.GetNumberOfProcessedData();

                for (tempEnd = end; tempEnd < num_processed_samples; tempEnd++)
                {
                    m_gyroAPI.GetProcessedData(tempEnd, ref data);
                    decimal time = 0;
                    quaternion.SetTWXYZ(time, (float)data.m_quatW  , (float)data.m_quatX  , (float)data.m_quatY  , (float)data.m_quatZ  );
                    m_dataStorage.AddData(quaternion);
                }

                end = num_processed_samples;
            }
        }


        public override bool HasAcquisitionAutoStopped()
        {
            return false;
        }


        public override bool RequiresCalibration()
        {
            return false;
        }


        public override bool Calibrate(Sensor.CalibrationType type)
        {
            return false;
        }


        public override bool HasBeenCalibrated()
        {
            return false;
        }


        /// <summary>
        /// Accepts quaternions, converted and raw accelerometer, gyroscope and magnetometer data,
        /// and raw temperature. Everything else, RSSI and EMG included, gives false.
        /// </summary>
        public override bool CanAcquire(Type type)
        {
            if (type == typeof(QuaternionData))
                return true;
            if (type == typeof(LocalRawAccelerometerData))
                return true;
            if (type == typeof(LocalRawGyroscopeData))
                return true;
            if (type == typeof(LocalRawMagnetometerData))
                return true;
            if (type == typeof(RawTemperatureData))
                return true;
            if (type == typeof(LocalAccelerometerData))
                return true;
            if (type == typeof(LocalGyroscopeData))
                return true;
            if (type == typeof(LocalMagnetometerData))
                return true;
            if (type == typeof(RssiData))
                return false;
            if (type == typeof(EMGData))
                return false;
            return false;
        }


        /// <summary>
        /// A rate of 0 is returned as is without touching the hardware. Any other rate goes to
        /// SetHardwareFreq, and that call's return value is passed back. Types outside the list
        /// give 0.
        /// </summary>
        public override double SetAcquisitionFreq(Type type, double freq)
        {
            if (!IsConnected())
                return -1;

            if (type == typeof(QuaternionData) ||
                type == typeof(LocalRawAccelerometerData) ||
                type == typeof(LocalRawGyroscopeData) ||
                type == typeof(LocalRawMagnetometerData) ||
                type == typeof(RawTemperatureData) ||
                type == typeof(LocalAccelerometerData) ||
                type == typeof(LocalGyroscopeData) ||
                type == typeof(LocalMagnetometerData))
            {
                if (freq != 0)
                {
                    // The rate is set for the calculation mode that StartAcquisition will use.
                    m_gyroAPI.SetCalculationMode(m_performCalculationOnClient ? GyroSensorAPI_space.CalculationMode.Calculation_On_Client : GyroSensorAPI_space.CalculationMode.Calculation_On_Sensor);
                    freq = m_gyroAPI.SetHardwareFreq(freq);
                }

                return freq;
            }

            return 0;
        }


        /// <summary>
        /// The quaternion rate is always the hardware rate. The other listed types report that rate
        /// only in client mode and 0 otherwise, since only the client loop produces them. Example:
        /// at 100 in sensor mode, LocalGyroscopeData gives 0.
        /// </summary>
        public override double GetAcquisitionFreq(Type type)
        {
            if (!IsConnected())
                return -1;

            if (type == typeof(QuaternionData))
                return m_gyroAPI.GetHardwareFreq();

            if (type == typeof(LocalRawAccelerometerData) ||
                type == typeof(LocalRawGyroscopeData) ||
                type == typeof(LocalRawMagnetometerData) ||
                type == typeof(RawTemperatureData) ||
                type == typeof(LocalAccelerometerData) ||
                type == typeof(LocalGyroscopeData) ||
                type == typeof(LocalMagnetometerData))
            {
                if (m_performCalculationOnClient)
                    return m_gyroAPI.GetHardwareFreq();
                else
                    return 0;
            }

            return 0;
        }


        /// <summary>
        /// Any previous connection is closed and its API object deleted first.
        /// </summary>
        public override bool Connect(ConnectionInfo connectionInfo)
        {
            Disconnect();

            //Getting the gyroscope API.
            m_gyroAPI = GyroSensorAPI_space.GyroSensorAPI.CreateGyroSensorAPI();

            // connectionInfo must be a ConnectionInfo_IBS; with another type the as-cast yields
            // null and the next call throws NullReferenceException.
            var serialInfo = (connectionInfo as ConnectionInfo_IBS);
            //Setting up the type of communications.
            GyroSensorAPI_space.CommsType type = serialInfo.GetCommsType();
            m_gyroAPI.SetCommsType(type);

            //Setting up the connection port.
            string type_port = serialInfo.GetMacAddress();
            m_gyroAPI.SetConnectionPort(type_port);

            //Opening a connection.
            if (m_gyroAPI.Connect(1000) < 0)
            {
                // A negative Connect result means the port did not open. Disconnect then releases
                // the new API object, so IsConnected reports false.
                ConsoleDisplay.WriteError("Unable to open connection port.", type_port, OBRILOR_MessageCode.Generic);

                Disconnect();

                return false;
            }

            // The serial version read from the sensor becomes the alias of the caller's connection
            // info, before the copy is stored.
            string serialNumber = m_gyroAPI.GetSerialVersion();

            serialInfo.UpdateAlias(serialNumber);

            m_connectionInfo = connectionInfo.GetCopy();

            return true;
        }


        public override bool ConnectSerial(string portName)
        {
            return false;
        }


        /// <summary>
        /// Always returns true. StopAcquisition runs while m_gyroAPI is still set, so a running
        /// thread is joined before the API object is deleted.
        /// </summary>
        public override bool Disconnect()
        {
            StopAcquisition();
            m_connectionInfo = null;
            GyroSensorAPI_space.GyroSensorAPI.DeleteGyroSensorAPI(m_gyroAPI);
            m_gyroAPI = null;
            return true;
        }


        /// <summary>
        /// Reflects only whether an API object exists; CheckConnection is the method that queries
        /// the sensor.
        /// </summary>
        public override bool IsConnected()
        {
            return m_gyroAPI != null;
        }


        /// <summary>
        /// A null serial version or firmware info from the API counts as a lost connection.
        /// </summary>
        public override bool CheckConnection()
        {
            if (!IsConnected())
                return false;

            if (m_gyroAPI.GetSerialVersion() == null)
                return false;
            if (m_gyroAPI.GetFirmwareInfo() == null)
                return false;

            return true;
        }


        /// <summary>
        /// Backed by the static list at the end of the class; GetFrequency returns -1 for an index
        /// outside it, for example 6.
        /// </summary>
        public static int GetNumberOfFrequencies()
        {
            return frequencies.Length;
        }


        public static double GetFrequency(int index)
        {
            if (index < 0 || index >= GetNumberOfFrequencies())
                return -1;

            return frequencies[index];
        }


        /// <summary>
        /// CanPerformCalculationOnClient, IsTimestampSync, IsIMU and SyncMaster have fixed answers,
        /// and only PerformCalculationOnClient reflects state. Other properties return false with a
        /// false value.
        /// </summary>
        public override bool GetProperty(Sensor.SensorProperties property, out bool propertyValue)
        {
            if (!IsConnected())
            {
                propertyValue = false;
                return false;
            }

            switch (property)
            {
                case Sensor.SensorProperties.CanPerformCalculationOnClient: //Does this sensor support performing calculations on client?
                    propertyValue = true;
                    return true;
                case Sensor.SensorProperties.PerformCalculationOnClient: //Perform the calculations on client?
                    propertyValue = m_performCalculationOnClient;
                    return true;
                case Sensor.SensorProperties.IsTimestampSync: //Has Timestamp Sync? No
                    propertyValue = false;
                    return true;
                case Sensor.SensorProperties.IsIMU: //Is IMU? Yes
                    propertyValue = true;
                    return true;
                case Sensor.SensorProperties.SyncMaster: //Is the parent in a Timestamp Sync group? No
                    propertyValue = false;
                    return true;
            }

            propertyValue = false;
            return false;
        }


        public override bool GetProperty(Sensor.SensorProperties property, out int propertyValue)
        {
            if (!IsConnected())
            {
                propertyValue = 0;
                return false;
            }

            propertyValue = 0;
            return false;
        }


        public override bool GetProperty(Sensor.SensorProperties property, out double propertyValue)
        {
            if (!IsConnected())
            {
                propertyValue = 0;
                return false;
            }

            propertyValue = 0;
            return false;
        }


        /// <summary>
        /// Disconnected gives null, while an unknown property gives an empty string. FriendlyName
        /// and SerialNumber both return the serial version.
        /// </summary>
        public override bool GetProperty(Sensor.SensorProperties property, out string propertyValue)
        {
            if (!IsConnected())
            {
                propertyValue=null;
                return false;
            }

            switch(property)
            {
                case Sensor.SensorProperties.FriendlyName:     //Friendly name of the device.
                    propertyValue = m_gyroAPI.GetSerialVersion();
                    return true;
                case Sensor.SensorProperties.SerialNumber:     //Serial number of the device.
                    propertyValue = m_gyroAPI.GetSerialVersion();
                    return true;
                case Sensor.SensorProperties.FirmwareVersion:  //Firmware version of the sensor.
                    propertyValue = m_gyroAPI.GetFirmwareInfo();
                    return true;
            }

            //Unknown/Not implmemented feature.
            propertyValue = "";
            return false;
        }

        /// <summary>
        /// Only PerformCalculationOnClient is accepted. The new value applies to the next
        /// SetAcquisitionFreq or StartAcquisition, and a running loop keeps the mode it started
        /// with.
        /// </summary>
        public override bool SetProperty(Sensor.SensorProperties property, bool propertyValue)
        {
            if (!IsConnected())
                return false;

            if(property==Sensor.SensorProperties.PerformCalculationOnClient)
            {
                m_performCalculationOnClient= propertyValue;
                return true;
            }

            return false;
        }


        public override bool SetProperty(Sensor.SensorProperties property, int propertyValue)
        {
            if (!IsConnected())
            {
                return false;
            }

            return false;
        }


        public override bool SetProperty(Sensor.SensorProperties property, double propertyValue)
        {
            if (!IsConnected())
            {
                return false;
            }

            return false;
        }


        public override bool SetProperty(Sensor.SensorProperties property, string propertyValue)
        {
            if (!IsConnected())
            {
                return false;
            }

            return false;
        }
        #endregion

        #region Private Data
        /// <summary>
        /// Null whenever disconnected; Connect creates it and Disconnect deletes it.
        /// </summary>
        private GyroSensorAPI_space.GyroSensorAPI m_gyroAPI;
        private bool m_performCalculationOnClient;

        /// <summary>
        /// Both are set together by StartAcquisition and cleared together by StopAcquisition; null
        /// means no acquisition is running.
        /// </summary>
        private Thread m_acquisitionThread = null;
        private ManualResetEvent m_stopAcquisition = null;

        /// <summary>
        /// 66.67f is a float literal widened to double, so the stored value is the nearest float,
        /// not exactly 66.67.
        /// </summary>
        private static double[] frequencies = { 25, 50, 66.67f, 100, 125, 200 };
        #endregion
    }
}
