/*
 * Drives an inertial sensor device through an NgimuApi connection and Rug.Osc packets, turning the
 * framework's data-type requests into device send-rate settings and device messages into framework
 * data records. Connect or ConnectSerial builds m_imuConnection, and ConnectionCommon then mutes
 * the device, reads every setting, zeroes the send rates and applies default settings, so no
 * stream is running after a connection. SetAcquisitionFreq writes per-type send rates, with the
 * four raw sensor types sharing one rate through m_sensorFreqs. StartAcquisition reads those rates
 * back to size storage buffers, subscribes the Received handlers and unmutes; each handler
 * converts a device message and adds it to m_dataStorage, and StopAcquisition mutes and
 * unsubscribes.
 */
using Rug.Osc;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace EvroLin
{
    class Sensor_IWS : Sensor_Base
    {
        /// <summary>
        /// The device delivers accelerometer, gyroscope, magnetometer and barometer in one sensors
        /// message with one SendRateSensors setting, so this struct keeps each type's last
        /// requested rate and the device rate is derived from all four.
        /// </summary>
        protected struct SensorFrequencies
        {
            public float localAcc;
            public float localGyro;
            public float localMag;
            public float barometer;
            /// <summary>
            /// Returns the largest of the four rates, never below zero because max starts at 0.
            /// Example: acc 100, gyro 50, mag 0, barometer 25 gives 100; all four negative gives 0.
            /// </summary>
            public float GetCommonFreq()
            {
                float max = 0;
                max = (max > localAcc) ? max : localAcc;
                max = (max > localGyro) ? max : localGyro;
                max = (max > localMag) ? max : localMag;
                max = (max > barometer) ? max : barometer;
                return max;
            }
        }

        /// <summary>
        /// Zeroed in the constructor and in ConnectionCommon, and written only by
        /// SetAcquisitionFreq.
        /// </summary>
        protected SensorFrequencies m_sensorFreqs;
        /// <summary>
        /// Standard gravity in m/s², multiplied into each accelerometer axis in
        /// ActiveConnection_Sensors.
        /// </summary>
        const float s_gravityAcc = 9.81f;
        /// <summary>
        /// Null until Connect or ConnectSerial runs; IsConnected checks for null before asking the
        /// connection.
        /// </summary>
        public NgimuApi.Connection m_imuConnection;
        /// <summary>
        /// GPS rate is held only locally, not on the device. Zero after a connect means the
        /// auxiliary serial port has not been set up yet, and SetAcquisitionFreq uses that to
        /// decide whether to run the port configuration.
        /// </summary>
        public float m_gps_freq;
        /// <summary>
        /// Set only by Calibrate and reported by HasBeenCalibrated.
        /// </summary>
        public bool m_is_calibrated;
        /// <summary>
        /// Rate table exposed through GetNumberOfFrequencies and GetFrequency; SetAcquisitionFreq
        /// does not check requests against it.
        /// </summary>
        static double[] frequencies = { 25, 50, 100, 200, 400 };

        /// <summary>
        /// EMGData is listed but returns false, the same answer as any type not listed.
        /// </summary>
        public override bool CanAcquire(Type type)
        {
            if (type == typeof(QuaternionData))
                return true;
            if (type == typeof(LocalAccelerometerData))
                return true;
            if (type == typeof(LocalGyroscopeData))
                return true;
            if (type == typeof(LocalMagnetometerData))
                return true;
            if (type == typeof(GPSData))
                return true;
            if (type == typeof(BarometerData))
                return true;
            if (type == typeof(TemperatureData))
                return true;
            if (type == typeof(HumidityData))
                return true;
            if (type == typeof(BatteryData))
                return true;
            if (type == typeof(RssiData))
                return true;
            if (type == typeof(EMGData))
                return false;
            if (type == typeof(AnalogueInput8Data))
                return true;
            return false;
        }

        /// <summary>
        /// Returns the requested freq when the device already had that rate or the write succeeded,
        /// and -1 when not connected, on a failed write or for an unsupported type. Each successful
        /// change is followed by Mute(), so changing a rate leaves data stopped until
        /// StartAcquisition unmutes.
        /// </summary>
        public override double SetAcquisitionFreq(Type type, double freq)
        {
            if (!IsConnected()) return -1;

            if (type == typeof(QuaternionData))
            {
                // Skips the device round trip when the locally held value already matches the
                // request.
                if (m_imuConnection.Settings.SendRates.SendRateQuaternion.Value == freq)
                    return freq;
                m_imuConnection.Settings.SendRates.SendRateQuaternion.Value = (float)freq;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.SendRates.SendRateQuaternion.Write(100, 3)))
                    return -1;

                Mute();
                return freq;
            }
            // All four raw types map to one device rate, the maximum of their requests. Example:
            // acc 100 then gyro 200 writes 200, and GetAcquisitionFreq for acc then reports 200;
            // lowering acc to 50 while gyro stays 200 writes nothing, because the common rate is
            // unchanged.
            if (type == typeof(LocalAccelerometerData) || type == typeof(LocalGyroscopeData) || type == typeof(LocalMagnetometerData) || type == typeof(BarometerData))
            {
                if (type == typeof(LocalAccelerometerData))
                    m_sensorFreqs.localAcc = (float)freq;
                else if (type == typeof(LocalGyroscopeData))
                    m_sensorFreqs.localGyro = (float)freq;
                else if (type == typeof(LocalMagnetometerData))
                    m_sensorFreqs.localMag = (float)freq;
                else if (type == typeof(BarometerData))
                    m_sensorFreqs.barometer = (float)freq;
                float sensorFreq = m_sensorFreqs.GetCommonFreq();



                // Compares against the derived common rate, but the value returned is the caller's
                // freq, not the rate actually on the device.
                if (m_imuConnection.Settings.SendRates.SendRateSensors.Value == sensorFreq)
                    return freq;
                m_imuConnection.Settings.SendRates.SendRateSensors.Value = (float)sensorFreq;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.SendRates.SendRateSensors.Write(100, 3)))
                    return -1;

                Mute();
                return freq;
            }
            if (type == typeof(TemperatureData))
            {
                if (m_imuConnection.Settings.SendRates.SendRateTemperature.Value == freq)
                    return freq;
                m_imuConnection.Settings.SendRates.SendRateTemperature.Value = (float)freq;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.SendRates.SendRateTemperature.Write(100, 3)))
                    return -1;
                
                Mute();
                return freq;
            }
            if (type == typeof(HumidityData))
            {
                if (m_imuConnection.Settings.SendRates.SendRateHumidity.Value == freq)
                    return freq;
                m_imuConnection.Settings.SendRates.SendRateHumidity.Value = (float)freq;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.SendRates.SendRateHumidity.Write(100, 3)))
                    return -1;

                Mute();
                return freq;
            }
            if (type == typeof(BatteryData))
            {
                if (m_imuConnection.Settings.SendRates.SendRateBattery.Value == freq)
                    return freq;
                m_imuConnection.Settings.SendRates.SendRateBattery.Value = (float)freq;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.SendRates.SendRateBattery.Write(100, 3)))
                    return -1;

                Mute();
                return freq;
            }
            if (type == typeof(RssiData))
            {
                if (m_imuConnection.Settings.SendRates.SendRateRssi.Value == freq)
                    return freq;
                m_imuConnection.Settings.SendRates.SendRateRssi.Value = (float)freq;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.SendRates.SendRateRssi.Write(100, 3)))
                    return -1;

                Mute();
                return freq;
            }
            if (type == typeof(AnalogueInput8Data))
            {
                if (m_imuConnection.Settings.SendRates.SendRateAnalogueInputs.Value == freq)
                    return freq;
                m_imuConnection.Settings.SendRates.SendRateAnalogueInputs.Value = (float)freq;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.SendRates.SendRateAnalogueInputs.Write(100, 3)))
                    return -1;

                Mute();
                return freq;
            }
            // On the first non-zero GPS request since connecting, the auxiliary serial port is
            // configured twice: first at 9600 baud without the baud packet, then at 115200 with
            // the baud packet. Any failure mutes and returns -1 before m_gps_freq changes.
            if (type == typeof(GPSData))
            {
                if (m_gps_freq == 0 && freq > 0)
                {
                    if (!ConfigureAuxSerialForGps(9600, false))
                    {
                        Mute();
                        return -1;
                    }
                    // Pauses 200 ms between the two configuration passes.
                    System.Threading.Thread.Sleep(200);
                    if (!ConfigureAuxSerialForGps(115200, true))
                    {
                        Mute();
                        return -1;
                    }
                }
                // Only 1 and 10 have a fixed blob sent out of the auxiliary serial port, and 0
                // sends nothing but is still recorded. Any other value returns -1 after the port
                // configuration above may already have run. Example: 5 on a fresh connection
                // configures the port, returns -1 and leaves m_gps_freq at 0, so the next request
                // configures the port again.
                if (freq == 1)
                {
                    OscPacket packet = OscPacket.Parse("/auxserial, { Blob: 0x24504D544B3232302C313030302A31460D0A }");
                    m_imuConnection.Send(packet);
                }
                else if(freq == 10)
                { 
                     OscPacket packet = OscPacket.Parse("/auxserial, { Blob: 0x24504D544B3232302C3130302A32460D0A }");
                     m_imuConnection.Send(packet);
                }
                else if(freq != 0)
                {
                    return -1;
                }

                // Records the rate that GetAcquisitionFreq and StartAcquisition later read for
                // GPS.
                m_gps_freq = (float)freq;
                Mute();
                return freq;
            }
            return -1;
        }

        /// <summary>
        /// Reads the Values held in the local Settings object rather than querying the device, so
        /// it reflects the last read or write. The four raw types all report the shared
        /// SendRateSensors value.
        /// </summary>
        public override double GetAcquisitionFreq(Type type)
        {
            if (!IsConnected()) return -1;

            if (type == typeof(QuaternionData))
                return m_imuConnection.Settings.SendRates.SendRateQuaternion.Value;
            if (type == typeof(LocalAccelerometerData) || type == typeof(LocalGyroscopeData) || type == typeof(LocalMagnetometerData) || type == typeof(BarometerData))
                return m_imuConnection.Settings.SendRates.SendRateSensors.Value;
            if (type == typeof(TemperatureData))
                return m_imuConnection.Settings.SendRates.SendRateTemperature.Value;
            if (type == typeof(HumidityData))
                return m_imuConnection.Settings.SendRates.SendRateHumidity.Value;
            if (type == typeof(BatteryData))
                return m_imuConnection.Settings.SendRates.SendRateBattery.Value;
            if (type == typeof(RssiData))
                return m_imuConnection.Settings.SendRates.SendRateRssi.Value;
            if (type == typeof(AnalogueInput8Data))
                return m_imuConnection.Settings.SendRates.SendRateAnalogueInputs.Value;
            if (type == typeof(GPSData))
                return m_gps_freq;
            return -1;
        }

        /// <summary>
        /// Fills the local setting Values from the device. ConnectionCommon calls it before any
        /// comparison such as `Value != 0`, so those comparisons reflect the device's state. Only
        /// Succeeded returns true; other results are logged and give false.
        /// </summary>
        bool ReadAllSettings()
        {
            switch (m_imuConnection.Settings.Read(200, 5))
            {
                case NgimuApi.CommunicationProcessResult.Succeeded:
                    ConsoleDisplay.WriteInfo("Settings read successfully.");
                    return true;
                case NgimuApi.CommunicationProcessResult.Failed:
                    ConsoleDisplay.WriteError("Settings could not be read.");
                    break;
                case NgimuApi.CommunicationProcessResult.RetriesExceedLimit:
                    ConsoleDisplay.WriteError("Settings could not be read. Retries exceeded limit.");
                    break;
                default:
                    ConsoleDisplay.WriteInfo("Default");
                    break;
            }
            return false;
        }

        /// <summary>
        /// Same logging and result mapping as ReadAllSettings, but for a single setting.
        /// </summary>
        bool ReadSpecificSetting(NgimuApi.ISettingItem setting)
        {
            switch (m_imuConnection.Settings.Read(setting))
            {
                case NgimuApi.CommunicationProcessResult.Succeeded:
                    ConsoleDisplay.WriteInfo("Settings read successfully.");
                    return true;
                case NgimuApi.CommunicationProcessResult.Failed:
                    ConsoleDisplay.WriteError("Settings could not be read.");
                    break;
                case NgimuApi.CommunicationProcessResult.RetriesExceedLimit:
                    ConsoleDisplay.WriteError("Settings could not be read. Retries exceeded limit.");
                    break;
                default:
                    ConsoleDisplay.WriteInfo("Default");
                    break;
            }
            return false;
        }

        /// <summary>
        /// Write counterpart of ReadSpecificSetting; true only on Succeeded.
        /// </summary>
        bool WriteSpecificSetting(NgimuApi.ISettingItem setting)
        {
            switch (m_imuConnection.Settings.Write(setting))
            {
                case NgimuApi.CommunicationProcessResult.Succeeded:
                    ConsoleDisplay.WriteInfo("Settings write successfully.");
                    return true;
                case NgimuApi.CommunicationProcessResult.Failed:
                    ConsoleDisplay.WriteError("Settings could not be written.");
                    break;
                case NgimuApi.CommunicationProcessResult.RetriesExceedLimit:
                    ConsoleDisplay.WriteError("Settings could not be written. Retries exceeded limit.");
                    break;
                default:
                    ConsoleDisplay.WriteInfo("Default");
                    break;
            }
            return false;
        }

        /// <summary>
        /// Sends one command through Commands.Send and maps the result: true only on Succeeded,
        /// with each outcome logged.
        /// </summary>
        bool SendCommand(NgimuApi.Command command)
        {
            switch (NgimuApi.Commands.Send(m_imuConnection, command, 100, 5))
            {
                case NgimuApi.CommunicationProcessResult.Succeeded:
                    ConsoleDisplay.WriteInfo("Command sent successfully.");
                    return true;
                case NgimuApi.CommunicationProcessResult.Failed:
                    ConsoleDisplay.WriteError("Command could not be sent.");
                    break;
                case NgimuApi.CommunicationProcessResult.RetriesExceedLimit:
                    ConsoleDisplay.WriteError("Command could not be sent. Retries exceeded limit.");
                    break;
                default:
                    ConsoleDisplay.WriteInfo("Command could not be sent. Default.");
                    break;
            }
            return false;
        }

        /// <summary>
        /// Sends the synchronise-now command carrying the given time tag; used when SyncMaster is
        /// set.
        /// </summary>
        bool SetSyncTime(OscTimeTag time)
        {
            if (m_imuConnection.SendCommand(NgimuApi.Command.SynchronisationSynchroniseNow, time) != NgimuApi.CommunicationProcessResult.Succeeded)
                return false;
            return true;
        }


        /// <summary>
        /// Brings the auxiliary serial port to a fixed state: enabled, no RTS/CTS, data lines not
        /// inverted, no OSC passthrough, sent as string, buffer 1024, timeout 16, framing on '\n'.
        /// Each setting is written only if its local value differs. The first failed write returns
        /// false and leaves earlier writes applied. ActiveConnection_GPSUsingAuxSerial handles only
        /// string data, which the send-as-string setting provides.
        /// </summary>
        bool ConfigureAuxSerialForGps(int bauds, bool send_baud_packet)
        {
            if (!m_imuConnection.Settings.AuxSerialEnabled.Value)
            {
                m_imuConnection.Settings.AuxSerialEnabled.Value = true;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.AuxSerialEnabled.Write(100, 3)))
                    return false;
            }
            if (m_imuConnection.Settings.AuxSerialRtsCtsEnabled.Value)
            {
                m_imuConnection.Settings.AuxSerialRtsCtsEnabled.Value = false;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.AuxSerialRtsCtsEnabled.Write(100, 3)))
                    return false;
            }
            if (m_imuConnection.Settings.AuxSerialInvertDataLines.Value)
            {
                m_imuConnection.Settings.AuxSerialInvertDataLines.Value = false;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.AuxSerialInvertDataLines.Write(100, 3)))
                    return false;
            }
            if (m_imuConnection.Settings.AuxSerialOscPassthrough.Value)
            {
                m_imuConnection.Settings.AuxSerialOscPassthrough.Value = false;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.AuxSerialOscPassthrough.Write(100, 3)))
                    return false;
            }
            if (!m_imuConnection.Settings.AuxSerialSendAsString.Value)
            {
                m_imuConnection.Settings.AuxSerialSendAsString.Value = true;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.AuxSerialSendAsString.Write(100, 3)))
                    return false;
            }
            if (m_imuConnection.Settings.AuxSerialBufferSize.Value != 1024)
            {
                m_imuConnection.Settings.AuxSerialBufferSize.Value = 1024;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.AuxSerialBufferSize.Write(100, 3)))
                    return false;
            }
            if (m_imuConnection.Settings.AuxSerialTimeout.Value != 16)
            {
                m_imuConnection.Settings.AuxSerialTimeout.Value = 16;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.AuxSerialTimeout.Write(100, 3)))
                    return false;
            }
            if (m_imuConnection.Settings.AuxSerialFramingCharacter.Value != (int)'\n')
            {
                m_imuConnection.Settings.AuxSerialFramingCharacter.Value = (int)'\n';
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.AuxSerialFramingCharacter.Write(100, 3)))
                    return false;
            }

            // Only 9600 and 115200 are handled; any other bauds leaves the baud setting untouched
            // and still returns true. When send_baud_packet is set, the blob goes out of the port
            // before the device's own baud setting is changed, and only when that setting differs.
            if (bauds == 9600)
            {
                if (m_imuConnection.Settings.AuxSerialBaudRate.Value != 9600)
                {
                    if (send_baud_packet)
                    {
                        OscPacket packet = OscPacket.Parse("/auxserial, { Blob: 0x24504D544B3235312C393630302A31370D0A }");
                        m_imuConnection.Send(packet);
                    }
                    m_imuConnection.Settings.AuxSerialBaudRate.Value = 9600;
                    if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.AuxSerialBaudRate.Write(100, 3)))
                        return false;
                }
            }
            else if (bauds == 115200)
            {
                if (m_imuConnection.Settings.AuxSerialBaudRate.Value != 115200)
                {
                    if (send_baud_packet)
                    {
                        OscPacket packet = OscPacket.Parse("/auxserial, { Blob: 0x24504D544B3235312C3131353230302A31460D0A }");
                        m_imuConnection.Send(packet);
                    }
                    m_imuConnection.Settings.AuxSerialBaudRate.Value = 115200;
                    if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.AuxSerialBaudRate.Write(100, 3)))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Mute and Unmute send the data mute commands; every caller in the class ignores their
        /// return value.
        /// </summary>
        bool Mute()
        {
            return !SendCommand(NgimuApi.Command.DataMute);
        }
        bool Unmute()
        {
            return !SendCommand(NgimuApi.Command.DataUnmute);
        }


        /// <summary>
        /// StopAcquisition runs first, so handlers are removed before being added again and never
        /// receive each event twice. Storage is reset and buffers are created only for types with a
        /// positive rate.
        /// </summary>
        public override bool StartAcquisition(DataStorage dataStorage)
        {
            if (!IsConnected()) return false;
            if (!StopAcquisition()) return false;

            // Replaces the storage that the handlers write into, so data from this session goes to
            // the new object.
            m_dataStorage = dataStorage;
            m_dataStorage.ResetStorage();

            double freq_quat = this.GetAcquisitionFreq(typeof(QuaternionData));
            double freq_acc = this.GetAcquisitionFreq(typeof(LocalAccelerometerData));
            double freq_temp = this.GetAcquisitionFreq(typeof(TemperatureData));
            double freq_humidity = this.GetAcquisitionFreq(typeof(HumidityData));
            double freq_battery = this.GetAcquisitionFreq(typeof(BatteryData));
            double freq_rssi = this.GetAcquisitionFreq(typeof(RssiData));
            double freq_analogue = this.GetAcquisitionFreq(typeof(AnalogueInput8Data));
            // GPS uses the locally recorded m_gps_freq; every other rate is the local copy of a
            // device setting.
            double freq_gps = this.GetAcquisitionFreq(typeof(GPSData));

            if (freq_quat > 0) m_dataStorage.AddBuffer(typeof(QuaternionData), freq_quat);
            // The gyroscope, magnetometer and barometer buffers use the accelerometer rate,
            // because the four share SendRateSensors.
            if (freq_acc > 0) m_dataStorage.AddBuffer(typeof(LocalAccelerometerData), freq_acc);
            if (freq_acc > 0) m_dataStorage.AddBuffer(typeof(LocalGyroscopeData), freq_acc);
            if (freq_acc > 0) m_dataStorage.AddBuffer(typeof(LocalMagnetometerData), freq_acc);
            if (freq_acc > 0) m_dataStorage.AddBuffer(typeof(BarometerData), freq_acc);
            if (freq_temp > 0) m_dataStorage.AddBuffer(typeof(TemperatureData), freq_temp);
            if (freq_humidity > 0) m_dataStorage.AddBuffer(typeof(HumidityData), freq_humidity);
            if (freq_battery > 0) m_dataStorage.AddBuffer(typeof(BatteryData), freq_battery);
            if (freq_rssi > 0) m_dataStorage.AddBuffer(typeof(RssiData), freq_rssi);
            if (freq_analogue > 0) m_dataStorage.AddBuffer(typeof(AnalogueInput8Data), freq_analogue);
            if (freq_gps > 0) m_dataStorage.AddBuffer(typeof(GPSData), freq_gps);

            // All eight handlers are subscribed whatever the rates, before Unmute, so the first
            // messages after unmuting are already handled.
            m_imuConnection.Quaternion.Received += ActiveConnection_Quaternion;
            m_imuConnection.Sensors.Received += ActiveConnection_Sensors;
            m_imuConnection.Temperature.Received += ActiveConnection_Temperature;
            m_imuConnection.Battery.Received += ActiveConnection_Battery;
            m_imuConnection.Humidity.Received += ActiveConnection_Humidity;
            m_imuConnection.Rssi.Received += ActiveConnection_Rssi;
            m_imuConnection.AnalogueInputs.Received += ActiveConnection_AnalogueInput;
            m_imuConnection.AuxiliarySerial.Received += ActiveConnection_GPSUsingAuxSerial;

            // Unmuting last starts the data flow once storage and handlers are ready.
            Unmute();

            return true;
        }
        /// <summary>
        /// Mutes before removing handlers. Removing a handler that was never added has no effect in
        /// C# events, so calling this while idle only sends the mute.
        /// </summary>
        public override bool StopAcquisition()
        {
            if (!IsConnected()) return false;
            Mute();

            m_imuConnection.Quaternion.Received -= ActiveConnection_Quaternion;
            m_imuConnection.Sensors.Received -= ActiveConnection_Sensors;
            m_imuConnection.Temperature.Received -= ActiveConnection_Temperature;
            m_imuConnection.Battery.Received -= ActiveConnection_Battery;
            m_imuConnection.Humidity.Received -= ActiveConnection_Humidity;
            m_imuConnection.Rssi.Received -= ActiveConnection_Rssi;
            m_imuConnection.AnalogueInputs.Received -= ActiveConnection_AnalogueInput;
            m_imuConnection.AuxiliarySerial.Received -= ActiveConnection_GPSUsingAuxSerial;

            return true;
        }
     
        /// <summary>
        /// Negating the vector part stores the conjugate, which for a unit quaternion is the
        /// inverse rotation. Example: (w,x,y,z) = (0.7, 0.7, 0, 0) is stored as (0.7, -0.7, 0, 0).
        /// </summary>
        void ActiveConnection_Quaternion(object sender, EventArgs e)
        {
            NgimuApi.Data.QuaternionData data = sender as NgimuApi.Data.QuaternionData;
            QuaternionData quat = new QuaternionData();
            // The device timestamp in decimal seconds becomes the record time here and in every
            // other handler.
            quat.time = data.Timestamp.SecondsDecimal;

            quat.SetWXYZ(data.Quaternion.W, -data.Quaternion.X, -data.Quaternion.Y, -data.Quaternion.Z);

            m_dataStorage.AddData(quat);
        }

        /// <summary>
        /// One device message yields four records that share its timestamp.
        /// </summary>
        public void ActiveConnection_Sensors(object sender, EventArgs e)
        {
            NgimuApi.Data.SensorsData data = (NgimuApi.Data.SensorsData)sender;
            LocalAccelerometerData acc = new LocalAccelerometerData();
            LocalGyroscopeData gyro = new LocalGyroscopeData();
            LocalMagnetometerData mag = new LocalMagnetometerData();
            BarometerData barometer = new BarometerData();

            // Axes are remapped as X = -x, Y = -z, Z = y, then scaled by gravity. Example: a
            // device reading (0, 1, 0) becomes (0, 0, 9.81), and (0, 0, 1) becomes (0, -9.81, 0).
            acc.SetTXYZ(data.Timestamp.SecondsDecimal,
                        -s_gravityAcc * data.Accelerometer.X,
                        -s_gravityAcc * data.Accelerometer.Z,
                         s_gravityAcc * data.Accelerometer.Y);

            // Gyroscope and magnetometer use the same axis remapping as the accelerometer, but
            // without the scaling.
            gyro.SetTXYZ(data.Timestamp.SecondsDecimal,
                         -data.Gyroscope.X,
                         -data.Gyroscope.Z,
                         data.Gyroscope.Y);

            mag.SetTXYZ(data.Timestamp.SecondsDecimal,
                        -data.Magnetometer.X,
                        -data.Magnetometer.Z,
                        data.Magnetometer.Y);

            // The barometer value is stored without scaling.
            barometer.SetTV(data.Timestamp.SecondsDecimal,
                            data.Barometer);

            m_dataStorage.AddData(acc);
            m_dataStorage.AddData(gyro);
            m_dataStorage.AddData(mag);
            m_dataStorage.AddData(barometer);
        }

        /// <summary>
        /// Stores the reading the device labels GyroscopeAndAccelerometer as the temperature value.
        /// </summary>
        public void ActiveConnection_Temperature(object sender, EventArgs e)
        {
            NgimuApi.Data.TemperatureData data = (NgimuApi.Data.TemperatureData)sender;
            TemperatureData temp = new TemperatureData();

            temp.SetTV(data.Timestamp.SecondsDecimal,
                       data.GyroscopeAndAccelerometer);

            m_dataStorage.AddData(temp);
        }

        /// <summary>
        /// Stores the battery percentage as the value.
        /// </summary>
        public void ActiveConnection_Battery(object sender, EventArgs e)
        {
            NgimuApi.Data.BatteryData data = (NgimuApi.Data.BatteryData)sender;
            BatteryData battery = new BatteryData();

            battery.SetTV(data.Timestamp.SecondsDecimal,
                          data.Percentage);

            m_dataStorage.AddData(battery);
        }

        /// <summary>
        /// Stores the humidity reading unchanged.
        /// </summary>
        public void ActiveConnection_Humidity(object sender, EventArgs e)
        {
            NgimuApi.Data.HumidityData data = (NgimuApi.Data.HumidityData)sender;
            HumidityData humidity = new HumidityData();

            humidity.SetTV(data.Timestamp.SecondsDecimal,
                          data.Humidity);

            m_dataStorage.AddData(humidity);
        }

        /// <summary>
        /// RSSI is stored as the device's Percentage field.
        /// </summary>
        public void ActiveConnection_Rssi(object sender, EventArgs e)
        {
            NgimuApi.Data.RssiData data = (NgimuApi.Data.RssiData)sender;
            RssiData rssi = new RssiData();

            rssi.SetTV(data.Timestamp.SecondsDecimal,
                         data.Percentage);

            m_dataStorage.AddData(rssi);
        }

        /// <summary>
        /// Passes the device's whole analogue input array to the record.
        /// </summary>
        public void ActiveConnection_AnalogueInput(object sender, EventArgs e)
        {
            NgimuApi.Data.AnalogueInputsData data = (NgimuApi.Data.AnalogueInputsData)sender;
            AnalogueInput8Data analogue = new AnalogueInput8Data();

            analogue.SetTValues(data.Timestamp.SecondsDecimal,
                                data.Array);

            m_dataStorage.AddData(analogue);
        }

        /// <summary>
        /// Parses NMEA GGA sentences arriving as strings on the auxiliary serial port and stores
        /// latitude, longitude and altitude. Empty coordinate fields leave that value at 0. Any
        /// parse exception is caught and the sentence is dropped without a record.
        /// </summary>
        public void ActiveConnection_GPSUsingAuxSerial(object sender, EventArgs e)
        {
            NgimuApi.Data.AuxiliarySerialData data = (NgimuApi.Data.AuxiliarySerialData)sender;
            if (data.IsDataAString)
            {
                string[] split = data.StringData.Split(',');
                // At least 12 fields are needed because indices up to 11 are read. Only the exact
                // "$GPGGA" talker is accepted; for example "$GNGGA" is ignored.
                if (split.Length >= 12 && split[0] == "$GPGGA")
                {
                    try
                    {
                        double lat = 0;
                        if (split[2].Length > 2)
                        {
                            // Latitude is ddmm.mmmm: two digits of degrees plus minutes divided by
                            // 60. Example: "4807.038" gives 48 + 7.038/60 = 48.1173, negated when
                            // field 3 is "S".
                            lat = float.Parse(split[2].Substring(0, 2), CultureInfo.InvariantCulture) + float.Parse(split[2].Substring(2), CultureInfo.InvariantCulture) / 60.0f;
                            if (split[3] == "S")
                                lat *= -1.0d;
                        }
                        double lng = 0;
                        if (split[4].Length > 3)
                        {
                            // Longitude uses three degree digits. Example: "01131.000" gives 11 +
                            // 31/60 = 11.5167, negated when field 5 is "W".
                            lng = float.Parse(split[4].Substring(0, 3), CultureInfo.InvariantCulture) + float.Parse(split[4].Substring(3), CultureInfo.InvariantCulture) / 60.0f;
                            if (split[5] == "W")
                                lng *= -1.0d;
                        }
                        double alt = 0;
                        if (split[9].Length > 0 && split[11].Length > 0)
                        {
                            // Altitude is field 9 plus field 11, the mean-sea-level altitude plus
                            // the geoid separation in GGA. Both must be non-empty, otherwise it
                            // stays 0.
                            alt = float.Parse(split[9], CultureInfo.InvariantCulture) + float.Parse(split[11], CultureInfo.InvariantCulture);
                        }

                        GPSData gps = new GPSData();
                        // GPSData holds latitude in X, longitude in Y and altitude in Z, narrowed
                        // to float.
                        gps.SetTXYZ(data.Timestamp.SecondsDecimal, (float)lat, (float)lng, (float)alt);
                        m_dataStorage.AddData(gps);
                    }catch(Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Acquisition never stops by itself for this sensor, and no calibration is required before
        /// use.
        /// </summary>
        public override bool HasAcquisitionAutoStopped()
        {
            return false;
        }

        public override bool RequiresCalibration()
        {
            return false;
        }

        /// <summary>
        /// Only magnetometer calibration is handled, and it runs the device's calibration command.
        /// Other types return false without changing m_is_calibrated.
        /// </summary>
        public override bool Calibrate(Sensor.CalibrationType type)
        {
            if (!IsConnected()) return false;

            if (type == Sensor.CalibrationType.MagnetometerCalibration)
            {
                // The flag reflects only whether the calibration command was acknowledged, so a
                // failed send sets it back to false.
                m_is_calibrated = SendCommand(NgimuApi.Command.CalibrateMagnetometer);

                return m_is_calibrated;
            }
            return false;
        }

        public override bool HasBeenCalibrated()
        {
            return m_is_calibrated;
        }

        public override bool Connect(ConnectionInfo connectionInfo)
        {
            ConnectionInfo_IWS iws_info = connectionInfo as ConnectionInfo_IWS;
            if (iws_info.GetCommunicationSystem() == ConnectionInfo.CommunicationSystem.WiFi)
            {
                try
                {
                    NgimuApi.UdpConnectionInfo cInfo = iws_info.ImuApiConnectionInfo.ConnectionInfo as NgimuApi.UdpConnectionInfo;
                    if (cInfo.SendIPAddress.GetAddressBytes()[3] != cInfo.SendPort - 8000 || !cInfo.SendIPAddress.Equals(cInfo.AdapterIPAddress))
                    {
                        NgimuApi.UdpConnectionInfo connectionInfoConfigureUnique = NgimuApi.Connection.ConfigureUniqueUdpConnection(cInfo, null, 500, 20);
                        m_imuConnection = new NgimuApi.Connection(connectionInfoConfigureUnique);
                    }
                    else
                    {
                        m_imuConnection = new NgimuApi.Connection(cInfo);
                    }
                }catch(Exception e)
                {
                    ConsoleDisplay.WriteException("An exception occurred configuring unique udp connection.", e);
                    return false;
                }
            }
            else
            {
                NgimuApi.SerialConnectionInfo cInfo = iws_info.ImuApiConnectionInfo.ConnectionInfo as NgimuApi.SerialConnectionInfo;
                m_imuConnection = new NgimuApi.Connection(cInfo);
            }

            // Keeps a copy of the connection info for the base class. ConnectSerial does not set
            // it, and Disconnect clears it.
            m_connectionInfo = connectionInfo.GetCopy();

            return ConnectionCommon();
        }
        /// <summary>
        /// Opens a serial connection at a fixed 115200 baud without RTS/CTS and runs the same setup
        /// as Connect, without storing connection info.
        /// </summary>
        public override bool ConnectSerial(string portName)
        {
            NgimuApi.SerialConnectionInfo cInfo = new NgimuApi.SerialConnectionInfo();
            cInfo.PortName = portName;
            cInfo.BaudRate = 115200;
            cInfo.RtsCtsEnabled = false;

            m_imuConnection = new NgimuApi.Connection(cInfo);

            return ConnectionCommon();
        }

        /// <summary>
        /// The order matters: settings are read before anything compares local Values, and send
        /// rates are zeroed and the device muted, so no stream runs until SetAcquisitionFreq and
        /// StartAcquisition. A Connect exception only disposes the connection; any later failure
        /// goes through Disconnect.
        /// </summary>
        protected bool ConnectionCommon()
        { 

            try
            {
            m_imuConnection.Connect();
            }catch(Exception e)
            {
                ConsoleDisplay.WriteException("An exception occurred during connection.", e);
                Dispose();
                return false;
            }
            Mute();
            if (!ReadAllSettings())
            {
                Disconnect();
                return false;
            }
            Mute();
            if (!SetAllSendingRatesToZero())
            {
                Disconnect();
                return false;
            }
            if (!SetDefaultIXVATOSettings())
            {
                Disconnect();
                return false;
            }
            Mute();

            // Resets the local rate record to match the zeroed device, so GetCommonFreq starts
            // from nothing and the next GPS request reconfigures the auxiliary port.
            m_sensorFreqs.localAcc = 0;
            m_sensorFreqs.localGyro = 0;
            m_sensorFreqs.localMag = 0;
            m_sensorFreqs.barometer = 0;
            m_gps_freq = 0;

            return true;
        }
        /// <summary>
        /// Writes three defaults only where they differ: WiFi throughput maximised, muted on
        /// startup, and auxiliary baud 9600. The 9600 baud matches the first GPS configuration
        /// pass, so that pass needs no baud change. On a failed write it disconnects itself and
        /// returns false, and ConnectionCommon then calls Disconnect again.
        /// </summary>
        public bool SetDefaultIXVATOSettings()
        {
            bool wifiMaximisedThroughput = true;
            bool mutedOnStartUp = true;

            if (m_imuConnection.Settings.WifiMaximiseThroughput.Value != wifiMaximisedThroughput)
            {
                m_imuConnection.Settings.WifiMaximiseThroughput.Value = wifiMaximisedThroughput;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.WifiMaximiseThroughput.Write(100, 3)))
                {
                    Disconnect();
                    return false;
                }
            }
            if (m_imuConnection.Settings.MutedOnStartup.Value != mutedOnStartUp)
            {
                m_imuConnection.Settings.MutedOnStartup.Value = mutedOnStartUp;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.MutedOnStartup.Write(100, 3)))
                {

                    Disconnect();
                    return false;
                }
            }

            if (m_imuConnection.Settings.AuxSerialBaudRate.Value != 9600)
            {
                m_imuConnection.Settings.AuxSerialBaudRate.Value = 9600;
                if (!CheckImuAnswerToSettingsChange(m_imuConnection.Settings.AuxSerialBaudRate.Write(100, 3)))
                {
                    Disconnect();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Zeroes the device send rates only while connected and ignores that result, then clears
        /// the stored info and disposes the connection. It returns true in every case.
        /// </summary>
        public override bool Disconnect()
        {
            if (IsConnected())
            {
                SetAllSendingRatesToZero();
            }
            m_connectionInfo = null;
            Dispose();

            return true;
        }
        public override bool IsConnected()
        {
            return m_imuConnection != null && m_imuConnection.IsConnected;
        }

        /// <summary>
        /// True only when both arrays have the same length and every byte matches; a null
        /// dataReceived returns false.
        /// </summary>
        public static bool CheckBytes(byte[] dataSent, byte[] dataReceived)
        {
            if (dataReceived == null)
                return false;
            if (dataSent.Length != dataReceived.Length)
                return false;

            int countDiferent = 0;
            for(int i =0; i<dataSent.Length; i++)
            {
                if (dataSent[i] != dataReceived[i])
                    countDiferent++;
            }
            if (countDiferent > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Sends a heartbeat command without checking it, then sends it again carrying an ASCII
        /// payload. The connection counts as alive only if that send succeeds and the returned
        /// bytes equal the payload exactly.
        /// </summary>
        public override bool CheckConnection()
        {
            if (!IsConnected())
                return false;

            m_imuConnection.SendCommand(NgimuApi.Command.SendHeartbeat);
            string data = "Heart beat test";
            byte[] dataSent = Encoding.ASCII.GetBytes(data);
            byte[] dataReceived;
            if (NgimuApi.Commands.Send(m_imuConnection, NgimuApi.Command.SendHeartbeat, 500, 0, out dataReceived, dataSent) != NgimuApi.CommunicationProcessResult.Succeeded)
                return false;

            return CheckBytes(dataSent, dataReceived);        
        }

        /// <summary>
        /// Zeroes eleven send rates, writing only those not already 0. The non-short-circuit &amp;
        /// keeps the write running for every setting after a failure, while one failure still makes
        /// the result false. Auxiliary serial output and m_gps_freq are not part of this list.
        /// </summary>
        public bool SetAllSendingRatesToZero()
        {
            bool value = true;
            List<NgimuApi.ISettingValue<float>> setValue2Zero = new List<NgimuApi.ISettingValue<float>>();

            setValue2Zero.Add(m_imuConnection.Settings.SendRates.SendRateRotationMatrix);
            setValue2Zero.Add(m_imuConnection.Settings.SendRates.SendRateEulerAngles);
            setValue2Zero.Add(m_imuConnection.Settings.SendRates.SendRateLinearAcceleration);
            setValue2Zero.Add(m_imuConnection.Settings.SendRates.SendRateEarthAcceleration);
            setValue2Zero.Add(m_imuConnection.Settings.SendRates.SendRateAnalogueInputs);
            setValue2Zero.Add(m_imuConnection.Settings.SendRates.SendRateQuaternion);
            setValue2Zero.Add(m_imuConnection.Settings.SendRates.SendRateSensors);
            setValue2Zero.Add(m_imuConnection.Settings.SendRates.SendRateTemperature);
            setValue2Zero.Add(m_imuConnection.Settings.SendRates.SendRateHumidity);
            setValue2Zero.Add(m_imuConnection.Settings.SendRates.SendRateBattery);
            setValue2Zero.Add(m_imuConnection.Settings.SendRates.SendRateRssi);

            for (int i = 0; i < setValue2Zero.Count; i++)
            {
                if (setValue2Zero[i].Value != 0)
                {
                    setValue2Zero[i].Value = 0;
                    value = value & CheckImuAnswerToSettingsChange(setValue2Zero[i].Write(100, 3));
                }
            }

            return value;
        }

        /// <summary>
        /// Disposes the connection but leaves the field set, so IsConnected then depends on the
        /// disposed object.
        /// </summary>
        public void Dispose()
        {
            if (m_imuConnection != null)
                m_imuConnection.Dispose();
        }

        public static int GetNumberOfFrequencies()
        {
            return frequencies.Length;
        }

        /// <summary>
        /// Returns -1.0 for an index outside the table. Example: index 2 gives 100, index 5 gives
        /// -1.0.
        /// </summary>
        public static double GetFrequency(int index)
        {
            if (index < 0 || index >= GetNumberOfFrequencies()) return -1.0;
            return frequencies[index];
        }

        /// <summary>
        /// SyncMaster and IgnoreMagnetometer report true only when the setting has a value read
        /// from the device and that value is true. The calculation, timestamp and IMU properties
        /// have fixed answers, and any other property gives false with false.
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
                case Sensor.SensorProperties.WiFi_ModeClient:
                    propertyValue = m_imuConnection.Settings.WifiMode.Value == NgimuApi.WifiMode.Client;
                    return true;
                case Sensor.SensorProperties.CanPerformCalculationOnClient:
                    propertyValue = false;
                    return true;
                case Sensor.SensorProperties.PerformCalculationOnClient:
                    propertyValue = false;
                    return true;
                case Sensor.SensorProperties.IsTimestampSync:
                    propertyValue = true;
                    return true;
                case Sensor.SensorProperties.IsIMU:
                    propertyValue = true;
                    return true;
                case Sensor.SensorProperties.SyncMaster:
                    propertyValue = (m_imuConnection.Settings.SynchronisationMasterEnabled.HasRemoteValue && m_imuConnection.Settings.SynchronisationMasterEnabled.Value);
                    return true;
                case Sensor.SensorProperties.IgnoreMagnetometer:
                    propertyValue = (m_imuConnection.Settings.AhrsIgnoreMagnetometer.HasRemoteValue && m_imuConnection.Settings.AhrsIgnoreMagnetometer.Value);
                    return true;
            }
            propertyValue = false;
            return false;
        }
        /// <summary>
        /// The int and double property overloads support no property and return false with 0.
        /// </summary>
        public override bool GetProperty(Sensor.SensorProperties property, out int propertyValue)
        {
            IsConnected();
            propertyValue = 0;
            return false;
        }
        public override bool GetProperty(Sensor.SensorProperties property, out double propertyValue)
        {
            IsConnected();
            propertyValue = 0;
            return false;
        }
        /// <summary>
        /// When not connected the value is null. A connected call for an unsupported property gives
        /// an empty string and false.
        /// </summary>
        public override bool GetProperty(Sensor.SensorProperties property, out string propertyValue)
        {
            if (!IsConnected())
            {
                propertyValue = null;
                return false;
            }
            switch (property)
            {
                case Sensor.SensorProperties.FriendlyName:
                    propertyValue = m_imuConnection.Settings.DeviceInformation.DeviceName.Value.ToString();
                    return true;
                case Sensor.SensorProperties.SerialNumber:
                    propertyValue = m_imuConnection.Settings.DeviceInformation.SerialNumber.GetValue().ToString();
                    return true;
                case Sensor.SensorProperties.FirmwareVersion:
                    propertyValue = m_imuConnection.Settings.DeviceInformation.FirmwareVersion.GetValue().ToString();
                    return true;
                case Sensor.SensorProperties.WiFi_SSID:
                    propertyValue = m_imuConnection.Settings.WifiClientSSID.Value;
                    return true;
                case Sensor.SensorProperties.WiFi_Key:
                    propertyValue = m_imuConnection.Settings.WifiClientKey.Value;
                    return true;
            }
            propertyValue = "";
            return false;
        }


        /// <summary>
        /// Starts with all rates zero and not calibrated, the same state ConnectionCommon restores.
        /// </summary>
        public Sensor_IWS() : base()
        {
            m_sensorFreqs.localAcc = 0;
            m_sensorFreqs.localGyro = 0;
            m_sensorFreqs.localMag = 0;
            m_sensorFreqs.barometer = 0;
            m_gps_freq = 0;
            m_is_calibrated = false;
        }

		public override Sensor.SensorModel GetSensorModel(){
			return Sensor.SensorModel.IXVATO_IWS;
		}
		#region SetProperty family

		/// <summary>
		/// Logs each write outcome and returns true only for Succeeded; every other result,
		/// including unknown values, is false.
		/// </summary>
		protected bool CheckImuAnswerToSettingsChange(NgimuApi.CommunicationProcessResult result)
        {
            switch (result)
            {
                case NgimuApi.CommunicationProcessResult.Succeeded:
                    ConsoleDisplay.WriteInfo("Settings write successfully.");
                    return true;
                case NgimuApi.CommunicationProcessResult.Failed:
                    ConsoleDisplay.WriteError("Settings could not be written.");
                    return false;
                case NgimuApi.CommunicationProcessResult.RetriesExceedLimit:
                    ConsoleDisplay.WriteError("Settings could not be written. Retries exceeded limit.");
                    return false;
                default:
                    ConsoleDisplay.WriteError("Default");
                    return false;
            }
        }
        /// <summary>
        /// Only WiFi mode, SyncMaster and IgnoreMagnetometer are writable; anything else returns
        /// false.
        /// </summary>
        public override bool SetProperty(Sensor.SensorProperties property, bool propertyValue)
        {
            if (!IsConnected()) return false;
            bool ans = false;
            switch (property)
            {
                case Sensor.SensorProperties.WiFi_ModeClient:
                    // true selects client mode and false selects access-point mode.
                    if (propertyValue)
                        m_imuConnection.Settings.WifiMode.Value = NgimuApi.WifiMode.Client;
                    else
                        m_imuConnection.Settings.WifiMode.Value = NgimuApi.WifiMode.AccessPoint;

                    ans = CheckImuAnswerToSettingsChange(m_imuConnection.Settings.WifiMode.Write(100, 3));
                    Mute();
                    return ans;
                case Sensor.SensorProperties.SyncMaster:
                    m_imuConnection.Settings.SynchronisationMasterEnabled.Value = propertyValue;
                    ans = CheckImuAnswerToSettingsChange(m_imuConnection.Settings.SynchronisationMasterEnabled.Write(100, 3));
                    if (ans)
                    {
                        // Enabling sends the current time as the sync time; disabling sends a zero
                        // time tag. The sync command runs only if the flag write succeeded.
                        if (propertyValue)
                            ans = SetSyncTime(OscTimeTag.Now);
                        else
                            ans = SetSyncTime(new OscTimeTag(0));
                    }
                    // The Sleep command is sent only when enabling succeeded, and its own result
                    // does not change ans.
                    if (propertyValue & ans)
                    {
                        SendCommand(NgimuApi.Command.Sleep);
                    }
                    return ans;
                case Sensor.SensorProperties.IgnoreMagnetometer:
                    m_imuConnection.Settings.AhrsIgnoreMagnetometer.Value = propertyValue;
                    ans = CheckImuAnswerToSettingsChange(m_imuConnection.Settings.AhrsIgnoreMagnetometer.Write(100, 3));
                    // After a successful write the device is sent the Sleep command, whose result
                    // is not checked.
                    if (ans)
                    {
                        SendCommand(NgimuApi.Command.Sleep);
                    }
                    return ans;
            }
            return false;
        }
        /// <summary>
        /// The int and double overloads write nothing and return false, connected or not.
        /// </summary>
        public override bool SetProperty(Sensor.SensorProperties property, int propertyValue)
        {
            if (!IsConnected()) return false;

            return false;
        }
        public override bool SetProperty(Sensor.SensorProperties property, double propertyValue)
        {
            if (!IsConnected()) return false;

            return false;
        }
        /// <summary>
        /// Writes the name, SSID or key, mutes, and returns the write result. Any other property
        /// returns false.
        /// </summary>
        public override bool SetProperty(Sensor.SensorProperties property, string propertyValue)
        {
            if (!IsConnected()) return false;
            switch (property)
            {
                case Sensor.SensorProperties.FriendlyName:
                    m_imuConnection.Settings.DeviceInformation.DeviceName.Value = propertyValue;
                    bool ans = CheckImuAnswerToSettingsChange(m_imuConnection.Settings.DeviceInformation.DeviceName.Write(100, 3));
                    Mute();
                    return ans;
                case Sensor.SensorProperties.WiFi_SSID:
                    m_imuConnection.Settings.WifiClientSSID.Value = propertyValue;
                    bool ans2=CheckImuAnswerToSettingsChange(m_imuConnection.Settings.WifiClientSSID.Write(100, 3));
                    Mute();
                    return ans2;
                case Sensor.SensorProperties.WiFi_Key:
                    m_imuConnection.Settings.WifiClientKey.Value = propertyValue;
                    bool ans3 = CheckImuAnswerToSettingsChange(m_imuConnection.Settings.WifiClientKey.Write(100, 3));
                    Mute();
                    return ans3;
            }
            return false;
        }
        #endregion
    }
}
