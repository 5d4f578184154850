/*
 * Keeps a host-side copy of the configuration of up to sixteen sensors and the foot switches, and
 * turns it into a 38-byte command frame for the device. The copy holds enable flags, sensor type,
 * accelerometer and gyroscope ranges, motion-unit acquisition mode, memory flags and the selected
 * memory address. Every operation updates that state, rebuilds the whole frame with the Encode
 * helpers, ORs in any one-shot request bit and sends it with the set command, then compares the
 * echoed reply with what was sent. Longer requests then poll the get command for status bytes and
 * finish with ResetSensorCommand, which resends the plain state so the request bits drop away.
 * Public operations check with the device that the action is allowed and throw DaqDeviceException
 * on failure, while internal helpers return DeviceError codes; once disposal has begun, sends are
 * skipped and report success.
 */
using System;
using System.Threading;
using Task = System.Threading.Tasks.Task;
using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Exceptions;
using IxviRo.Shared.Definitions;
using DeviceError = Solbevel.DaqSysInterface.DeviceError;
using SensorType = IxviRo.Shared.Definitions.SensorType;

namespace Solbevel.DaqSys
{
    // ReSharper disable once RedundantExtendsListEntry
    class Sensor : ISensor, IDisposable
    {
        /// <summary>
        /// Callers number sensors 1 to 16, and the arrays store them at index 0 to 15; a sensor
        /// argument of 0 means all sensors. The Encode helpers assume exactly sixteen slots: enable
        /// flags fill two bytes of eight bits, and each range fills four bytes of four 2-bit
        /// fields.
        /// </summary>
        const int MaxSensorsNumber = 16;
        /// <summary>
        /// Every command frame and every status reply is this many bytes. SendSensorCommandBuffer
        /// copies exactly this many bytes, so any array passed to it must be at least this long.
        /// </summary>
        const int DataBufferSize = 38;
        /// <summary>
        /// The set command writes a frame, and the reply comes back in the same array to be
        /// compared with what was sent. The get command below is used to read status bytes while
        /// polling, with a freshly zeroed array each time.
        /// </summary>
        const int DeviceSensorConfigurationSetCommand = 210;
        const int DeviceSensorConfigurationGetCommand = 224;
        /// <summary>
        /// This page value goes into byte 8 when no readback address is selected. It is the
        /// constructor default and what StartMemoryReading restores, while
        /// StartSelectiveMemoryReading replaces it with a stored trial address.
        /// </summary>
        const byte NoMemoryReadingPageAddress = 16;
        /// <summary>
        /// Each Retries constant counts total attempts, not extra ones. With 5, a public operation
        /// calls its Execute method up to five times and pauses 200 ms only between failed
        /// attempts, so at most four pauses.
        /// </summary>
        const int RetriesNumberForStartingMemoryRecording = 5;
        const int RetriesNumberForStoppingMemoryRecording = 5;
        const int RetriesNumberForClearingMemory = 5;
        const int RetriesNumberForFormattingMemory = 5;
        const int RetriesNumberForEnablingMemoryMode = 5;
        const int RetriesNumberForDisablingMemoryMode = 5;
        const int RetriesNumberForOffsetCalibration = 5;
        const int RetriesNumberForSensorsRFChannelChange = 5;

        /// <summary>
        /// Supplies the transport (SendCommand), the action gate (IsActionAllowed), the installed
        /// sensor and foot-switch counts, the firmware feature checks and the table of stored trial
        /// memory addresses.
        /// </summary>
        readonly Device _device;
        /// <summary>
        /// Guards _isDisposing, so a value written by Dispose, which may run on the finalizer
        /// thread, is read consistently by commands running on other threads.
        /// </summary>
        readonly object _isDisposingLocker = new object();

        /// <summary>
        /// Once true, SendSensorCommandBuffer and ResetSensorCommand return Success without contacting
        /// the device. GetDeviceRFChannel throws instead, and FirmwareVersion and GetModeCode
        /// return their default outputs with Success.
        /// </summary>
        bool _isDisposing; // To detect redundant calls

        /// <summary>
        /// Makes Dispose(bool) act only once; unlike _isDisposing it is not read under the lock.
        /// </summary>
        bool _disposed; // To detect redundant calls

        /// <summary>
        /// Host copy of which sensors are enabled, at index sensor number minus 1. It is encoded
        /// into bytes 1 and 2 of every frame, and it also decides which reply bits the status
        /// checks examine.
        /// </summary>
        internal readonly bool[]                        _enabledSensors;
        /// <summary>
        /// One flag covers all foot switches; it is encoded as bit 0x01 of byte 3.
        /// </summary>
        bool                                            _enabledFootSwSensors;

        // ReSharper disable once InconsistentNaming
        readonly SensorType[]                           _sensorType;
        /// <summary>
        /// Range per sensor, default g_2, packed two bits per sensor into bytes 4 to 7 of every
        /// frame.
        /// </summary>
        internal readonly AccelerometerFullScale[]      _accelerometerFullScale;
        /// <summary>
        /// Range per sensor, default dps_1000, packed two bits per sensor into bytes
        /// 15 to 18 of every frame.
        /// </summary>
        internal readonly GyroscopeFullScale[]          _gyroscopeFullScale;
        /// <summary>
        /// When true, bit 0x80 of byte 3 is set in every frame built, including reset frames.
        /// StartMemoryReading leaves it true, so readback stays requested until a later operation
        /// clears the field.
        /// </summary>
        internal bool _readDataFromMemory;
        /// <summary>
        /// When true, bit 0x10 of byte 3 is set in every frame. EnableSensorMemoryMode sets it, and
        /// most memory, calibration and channel operations clear it before building their frame.
        /// </summary>
        internal bool _enableMemory;
        /// <summary>
        /// These three bytes become bytes 8, 9 and 10 of every frame. Only StartMemoryReading and
        /// StartSelectiveMemoryReading change them, so a selected trial address remains in later
        /// frames after StopMemoryReading.
        /// </summary>
        internal byte _memorySelectedPage;
        internal byte _memorySelectedSector;
        internal byte _memorySelectedSegment;        
        /// <summary>
        /// Drives bit 0x10 of byte 14; SetIMU_AcqType derives it from the acquisition type.
        /// </summary>
        internal bool _imuRawData;
        /// <summary>
        /// Drives bit 0x20 of byte 14; SetIMU_AcqType derives it from the acquisition type.
        /// </summary>
        internal bool _imuMagnetometerDisabled;
        /// <summary>
        /// Static, so every Sensor instance shares one value, and each constructor resets it.
        /// Creating another instance therefore changes the acquisition type that existing instances
        /// encode into the high nibble of byte 19.
        /// </summary>
        internal static ImuAcqType _imuAcqType;

        /// <summary>
        /// Only host state is initialised here; nothing is sent. The device keeps whatever
        /// configuration it had until the first operation builds and sends a frame.
        /// </summary>
        internal Sensor(Device device)
        {
            _disposed = false;
            IsDisposing = false;
            _device = device;

            _enabledFootSwSensors = false;
            _enabledSensors = new bool[MaxSensorsNumber];
            _sensorType = new SensorType[MaxSensorsNumber];
            _accelerometerFullScale = new AccelerometerFullScale[MaxSensorsNumber];
            _gyroscopeFullScale = new GyroscopeFullScale[MaxSensorsNumber];

            for (int i = 0; i < MaxSensorsNumber; i++)
            {
                _enabledSensors[i] = false;
                _sensorType[i] = SensorType.UNKNOWN_SENSOR;
                _accelerometerFullScale[i] = AccelerometerFullScale.g_2;
                _gyroscopeFullScale[i] = GyroscopeFullScale.dps_1000;
            }

            _readDataFromMemory = false;
            _enableMemory = false;
            _memorySelectedPage = NoMemoryReadingPageAddress;
            _memorySelectedSector = 0;
            _memorySelectedSegment = 0;

            _imuRawData = false;
            _imuMagnetometerDisabled = false;
            _imuAcqType = ImuAcqType.RawData;
        }
        
        /// <summary>
        /// Sends a frame with the set command and verifies the echo. The frame is copied into buf,
        /// so the reply can come back through the ref parameter while the original stays available
        /// for comparison. The method returns the transport error, ReadingBackSensorCommandBuffer
        /// when the compared bytes differ, or Success.
        /// </summary>
        DeviceError SendSensorCommandBuffer(byte[] sensorCommandBuffer)
            {
            // During disposal nothing is sent and Success is returned, so retry loops and reset paths
            // end quietly instead of throwing.
            if (IsDisposing) return DeviceError.Success;

            DeviceError error;

            byte[] buf = new byte[DataBufferSize];

            // Build buffer for sending to device.
            // ReSharper disable once AssignNullToNotNullAttribute
            for (int index=0; index<DataBufferSize; index++)
            {
                buf[index] = sensorCommandBuffer[index];
            }

            // After this call buf holds the device reply rather than the frame that was sent.
            if ((error = _device.SendCommand(
                DeviceSensorConfigurationSetCommand,
                ref buf))
                != DeviceError.Success)
            {
                return error;
            }

            // The comparison masks both arrays in place, so sensorCommandBuffer returns to the
            // caller with the ignored bits cleared. Retry loops that pass the same array again
            // resend that masked frame.
            error = CompareSensorCommandBufferValues(sensorCommandBuffer, buf);
                return error;
            }

        /// <summary>
        /// Resends the current host state to all sensors without any one-shot request bit. Those
        /// bits are the LED, impedance, offset detection, memory start, stop, clear and format,
        /// calibration and channel-change requests, and dropping them ends whatever request the
        /// previous frame raised. Polled operations call it on success and failure, and so do the
        /// _Reset methods, TurnAllLedsOff and SetIMU_AcqType. The memory readback and enable flags
        /// come from the fields, so a reset keeps them.
        /// </summary>
        DeviceError ResetSensorCommand() 
        {
            if (IsDisposing) 
                return DeviceError.Success;

            byte[] buf = new byte[DataBufferSize];

            // On a fresh zeroed buffer this leaves the address field at 0, which selects every
            // sensor.
            EncodeAllSensorAddressBits(buf);
            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            // Build buffer for sending to device            
            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                       return err;
                   }

            return DeviceError.Success;


        }


        // ReSharper disable once SuggestBaseTypeForParameter
        static DeviceError CompareSensorCommandBufferValues(byte[] sensorCommandBuffer1, byte[] sensorCommandBuffer2)
        {
            // These bits are not checked

            // FW Version Request bit
            sensorCommandBuffer1[3] = (byte)(sensorCommandBuffer1[3] & (byte)0xFD);
            // Clearing bit 0x02 of byte 3 in both frames removes it from the comparison. Each mask
            // in this method works the same way, taking out a bit the reply may differ in. Because
            // the arrays are changed in place, both callers' buffers keep these cleared bits.
            sensorCommandBuffer2[3] = (byte)(sensorCommandBuffer2[3] & (byte)0xFD);

            // Refresh LED Status enable bit
            sensorCommandBuffer1[3] = (byte)(sensorCommandBuffer1[3] & (byte)0xF7);
            sensorCommandBuffer2[3] = (byte)(sensorCommandBuffer2[3] & (byte)0xF7);

            // Sennsor RSSI Struct (8+8+8 bits)
            sensorCommandBuffer1[11] = 0;
            // Bytes 11 to 13 are zeroed in both frames, so their contents never affect the result.
            sensorCommandBuffer1[12] = 0;
            sensorCommandBuffer1[13] = 0;
            sensorCommandBuffer2[11] = 0;
            sensorCommandBuffer2[12] = 0;
            sensorCommandBuffer2[13] = 0;

            // RF Channel Selection Struct (4 bits)
            sensorCommandBuffer1[19] = (byte)(sensorCommandBuffer1[19] & (byte)0x0F);
            // Masking with 0x0F keeps only the low nibble of byte 19. The channel bits and bit
            // 0x08 are therefore compared, while the acquisition-type nibble is ignored. For
            // example, a sent 0x35 and an echoed 0x05 both reduce to 0x05 and match.
            sensorCommandBuffer2[19] = (byte)(sensorCommandBuffer2[19] & (byte)0x0F);

            // Timestamp direct RW request bits
            sensorCommandBuffer1[14] = (byte)(sensorCommandBuffer1[14] & (byte)0xFD);
            sensorCommandBuffer2[14] = (byte)(sensorCommandBuffer2[14] & (byte)0xFD);

            // Reset request bit
            sensorCommandBuffer1[14] = (byte)(sensorCommandBuffer1[14] & (byte)0xFB);
            sensorCommandBuffer2[14] = (byte)(sensorCommandBuffer2[14] & (byte)0xFB);


            // Device Mode Selection bit
            sensorCommandBuffer1[14] = (byte)(sensorCommandBuffer1[14] & (byte)0xF7);
            sensorCommandBuffer2[14] = (byte)(sensorCommandBuffer2[14] & (byte)0xF7);


            // Only bytes 0 to 19 are compared, and the first differing byte ends the check. Bytes
            // 20 and up are never checked here, including the byte-20 calibration request bits and
            // the status bytes 26 to 31 that other methods read. Example: byte 1 sent as 0x05 and
            // echoed as 0x04 gives ReadingBackSensorCommandBuffer.
            for (int index=0; index<20; index++)
            {
                if (sensorCommandBuffer1[index] != sensorCommandBuffer2[index])
                {
                    return DeviceError.ReadingBackSensorCommandBuffer;
                }
            }

            return DeviceError.Success;
        }

        /// <summary>
        /// Sets bit 0x80 of byte 3 while readback is on. Like the other single-bit encoders it only
        /// ORs, so it relies on the caller passing a fresh zeroed buffer for a false flag to leave
        /// the bit clear.
        /// </summary>
        void EncodeReadMemoryBit(byte[] sensorCommandBuffer)
        {
            if (_readDataFromMemory)
            {
                sensorCommandBuffer[3] = (byte)(sensorCommandBuffer[3] | (byte)0x80);
            }
        }

        /// <summary>
        /// Sets bit 0x10 of byte 3 while memory mode is on, using the same OR-only rule.
        /// </summary>
        void EncodeEnableMemoryBit(byte[] sensorCommandBuffer)
        {
            if (_enableMemory)
            {
                sensorCommandBuffer[3] = (byte)(sensorCommandBuffer[3] | (byte)0x10);
            }
        }

        /// <summary>
        /// Writes the selected page, sector and segment straight into bytes 8 to 10, overwriting
        /// whatever was there. With the defaults the bytes are 16, 0 and 0.
        /// </summary>
        void EncodeMemorySelectedAddressBits(byte[] sensorCommandBuffer)
        {
            sensorCommandBuffer[8] = _memorySelectedPage;
            sensorCommandBuffer[9] = _memorySelectedSector;
            sensorCommandBuffer[10] = _memorySelectedSegment;
        }

        /// <summary>
        /// Puts the acquisition type in the high nibble of byte 19 by OR, using 0x3 to 0x8 for the
        /// six listed types; any other value leaves the nibble clear. Because it ORs, channel bits
        /// set earlier in the low nibble survive. For example, channel 3 (0x05) with
        /// Fused9xData_142Hz gives 0x45.
        /// </summary>
        static void EncodeImuAcqTypeBits(byte[] sensorCommandBuffer)
        {
            switch (_imuAcqType)
            {
                case ImuAcqType.RawData:
                    sensorCommandBuffer[19] = (byte)(sensorCommandBuffer[19] | (byte)0x30);
                    break;

                case ImuAcqType.Fused9xData_142Hz:
                    sensorCommandBuffer[19] = (byte)(sensorCommandBuffer[19] | (byte)0x40);
                    break;

                case ImuAcqType.Fused6xData_284Hz:
                    sensorCommandBuffer[19] = (byte)(sensorCommandBuffer[19] | (byte)0x50);
                    break;

                case ImuAcqType.Fused9xData_71Hz:
                    sensorCommandBuffer[19] = (byte)(sensorCommandBuffer[19] | (byte)0x60);
                    break;

                case ImuAcqType.Fused6xData_142Hz:
                    sensorCommandBuffer[19] = (byte)(sensorCommandBuffer[19] | (byte)0x70);
                    break;

                case ImuAcqType.Mixed6xData_142Hz:
                    sensorCommandBuffer[19] = (byte)(sensorCommandBuffer[19] | (byte)0x80);
                    break;
            }
        }

        /// <summary>
        /// Sets bit 0x10 of byte 14 when raw motion data is selected.
        /// </summary>
        void EncodeImuDataTypeBit(byte[] sensorCommandBuffer)
        {
            if (_imuRawData)
            {
                sensorCommandBuffer[14] = (byte)(sensorCommandBuffer[14] | (byte)0x10);
            }
        }

        /// <summary>
        /// Sets bit 0x20 of byte 14 when the magnetometer is disabled.
        /// </summary>
        void EncodeImuMagnetometerDisabledBit(byte[] sensorCommandBuffer)
        {
            if (_imuMagnetometerDisabled)
            {
                sensorCommandBuffer[14] = (byte)(sensorCommandBuffer[14] | (byte)0x20);
            }
        }

        /// <summary>
        /// Sensor n from 1 to 8 is bit n-1 of byte 1, and sensor n from 9 to 16 is bit n-9 of byte
        /// 2. For example, sensors 1, 3 and 10 enabled give byte 1 = 0x05 and byte 2 = 0x02. Bytes
        /// 1 and 2 are overwritten, but in byte 3 only bit 0x01 changes, so request bits already
        /// placed in byte 3 survive this call.
        /// </summary>
        void EncodeEnabledSensorBits(byte[] sensorCommandBuffer)
        {
            byte sensorBitMask = 0x01;

            // Encodes sensors 1-8
            sensorCommandBuffer[1] = 0;
            for (int index = 0; index < MaxSensorsNumber / 2; index++)
            {
                if (_enabledSensors[index])
                {
                    sensorCommandBuffer[1] = (byte)(sensorCommandBuffer[1] | sensorBitMask);
                }

                // The mask becomes zero only on the eighth shift, after its last use in the loop.
                sensorBitMask = (byte)(sensorBitMask << 1);
            }

            // Encodes sensors 9-16
            sensorBitMask = 0x01;
            sensorCommandBuffer[2] = 0;
            for (int index = MaxSensorsNumber / 2; index < MaxSensorsNumber; index++)
            {
                if (_enabledSensors[index])
                {
                    sensorCommandBuffer[2] = (byte)(sensorCommandBuffer[2] | sensorBitMask);
                }

                sensorBitMask = (byte)(sensorBitMask << 1);
            }

            // Encodes foot sw sensors
            sensorBitMask = 0x01;
            // Clearing bit 0x01 first lets a false foot-switch flag override a bit already set in
            // byte 3, while the other byte-3 bits stay.
            sensorCommandBuffer[3] = (byte)(sensorCommandBuffer[3] & 0xFE);
            if (_enabledFootSwSensors)
           {
                sensorCommandBuffer[3] = (byte)(sensorCommandBuffer[3] | sensorBitMask);
            }
        }

        /// <summary>
        /// Packs each sensor's range as a 2-bit code: 2G is 0, 4G is 1, 8G is 2 and 16G is 3, four
        /// sensors per byte. Sensor n goes into byte 4+(n-1)/4 at bit 2*((n-1)%4). For example,
        /// sensor 6 at g_8 gives code 2 shifted by 2, which is 0x08 in byte 5. The counter named
        /// sensor runs on across all four loops, from 0 to 15, while index restarts at 0 for each
        /// byte.
        /// </summary>
        void EncodeAccelerometerFsBits(byte[] sensorCommandBuffer)
        {
            byte sensorFullScaleBits = 0x00;
            int sensor = 0;

            // Encodes sensors 1-4
            sensorCommandBuffer[4] = 0;
            for (int index = 0; index < 4; index++)
            {
                sensorFullScaleBits = 0;
                switch (_accelerometerFullScale[sensor])
                {
                    case AccelerometerFullScale.g_2:
                        sensorFullScaleBits = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        sensorFullScaleBits = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        sensorFullScaleBits = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        sensorFullScaleBits = 0x03;
                        break;
                }

                // Shifting by index*2 moves the code into its slot; index 3 uses bits 6 and 7. An
                // unlisted range keeps code 0, the same as g_2.
                sensorFullScaleBits = (byte)(sensorFullScaleBits << (index * 2));
                sensorCommandBuffer[4] = (byte)(sensorCommandBuffer[4] | sensorFullScaleBits);

                sensor++;
            }

            // Encodes sensors 5-8
            sensorCommandBuffer[5] = 0;
            for (int index = 0; index < 4; index++)
            {
                sensorFullScaleBits = 0;
                switch (_accelerometerFullScale[sensor])
                {
                    case AccelerometerFullScale.g_2:
                        sensorFullScaleBits = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        sensorFullScaleBits = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        sensorFullScaleBits = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        sensorFullScaleBits = 0x03;
                        break;
                }

                sensorFullScaleBits = (byte)(sensorFullScaleBits << (index * 2));
                sensorCommandBuffer[5] = (byte)(sensorCommandBuffer[5] | sensorFullScaleBits);

                sensor++;
            }

            // Encodes sensors 9-12
            sensorCommandBuffer[6] = 0;
            for (int index = 0; index < 4; index++)
            {
                sensorFullScaleBits = 0;
                switch (_accelerometerFullScale[sensor])
                {
                    case AccelerometerFullScale.g_2:
                        sensorFullScaleBits = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        sensorFullScaleBits = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        sensorFullScaleBits = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        sensorFullScaleBits = 0x03;
                        break;
                }

                sensorFullScaleBits = (byte)(sensorFullScaleBits << (index * 2));
                sensorCommandBuffer[6] = (byte)(sensorCommandBuffer[6] | sensorFullScaleBits);

                sensor++;
            }

            // Encodes sensors 13-16
            sensorCommandBuffer[7] = 0;
            for (int index = 0; index < 4; index++)
            {
                sensorFullScaleBits = 0;
                switch (_accelerometerFullScale[sensor])
                {
                    case AccelerometerFullScale.g_2:
                        sensorFullScaleBits = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        sensorFullScaleBits = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        sensorFullScaleBits = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        sensorFullScaleBits = 0x03;
                        break;
                }

                sensorFullScaleBits = (byte)(sensorFullScaleBits << (index * 2));
                sensorCommandBuffer[7] = (byte)(sensorCommandBuffer[7] | sensorFullScaleBits);

                sensor++;
            }
        }

        /// <summary>
        /// Uses the same packing as the accelerometer ranges, into bytes 15 to 18, with 250 as 0,
        /// 500 as 1, 1000 as 2 and 2000 as 3 degrees per second. With the constructor default of
        /// 1000 everywhere, each byte is 0xAA (binary 10101010).
        /// </summary>
        void EncodeGyroscopeFsBits(byte[] sensorCommandBuffer)
        {
            byte sensorFullScaleBits;
            int sensor = 0;

            // Encodes sensors 1-4
            sensorCommandBuffer[15] = 0;
            for (int index = 0; index < 4; index++)
            {
                sensorFullScaleBits = 0;
                switch (_gyroscopeFullScale[sensor])
                {
                    case GyroscopeFullScale.dps_250:
                        sensorFullScaleBits = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        sensorFullScaleBits = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        sensorFullScaleBits = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        sensorFullScaleBits = 0x03;
                        break;
                }

                sensorFullScaleBits = (byte)(sensorFullScaleBits << (index * 2));
                sensorCommandBuffer[15] = (byte)(sensorCommandBuffer[15] | sensorFullScaleBits);

                sensor++;
            }

            // Encodes sensors 5-8
            sensorCommandBuffer[16] = 0;
            for (int index = 0; index < 4; index++)
            {
                sensorFullScaleBits = 0;
                switch (_gyroscopeFullScale[sensor])
                {
                    case GyroscopeFullScale.dps_250:
                        sensorFullScaleBits = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        sensorFullScaleBits = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        sensorFullScaleBits = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        sensorFullScaleBits = 0x03;
                        break;
                }

                sensorFullScaleBits = (byte)(sensorFullScaleBits << (index * 2));
                sensorCommandBuffer[16] = (byte)(sensorCommandBuffer[16] | sensorFullScaleBits);

                sensor++;
            }

            // Encodes sensors 9-12
            sensorCommandBuffer[17] = 0;
            for (int index = 0; index < 4; index++)
            {
                sensorFullScaleBits = 0;
                switch (_gyroscopeFullScale[sensor])
                {
                    case GyroscopeFullScale.dps_250:
                        sensorFullScaleBits = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        sensorFullScaleBits = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        sensorFullScaleBits = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        sensorFullScaleBits = 0x03;
                        break;
                }

                sensorFullScaleBits = (byte)(sensorFullScaleBits << (index * 2));
                sensorCommandBuffer[17] = (byte)(sensorCommandBuffer[17] | sensorFullScaleBits);

                sensor++;
            }

            // Encodes sensors 13-16
            sensorCommandBuffer[18] = 0;
            for (int index = 0; index < 4; index++)
            {
                sensorFullScaleBits = 0;
                switch (_gyroscopeFullScale[sensor])
                {
                    case GyroscopeFullScale.dps_250:
                        sensorFullScaleBits = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        sensorFullScaleBits = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        sensorFullScaleBits = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        sensorFullScaleBits = 0x03;
                        break;
                }

                sensorFullScaleBits = (byte)(sensorFullScaleBits << (index * 2));
                sensorCommandBuffer[18] = (byte)(sensorCommandBuffer[18] | sensorFullScaleBits);

                sensor++;
            }
        }

        /// <summary>
        /// Clears the host flags only; the device sees the change with the next frame built, for
        /// example by EnableAllTheInstalledSensors.
        /// </summary>
        internal void DisableAllSensors()
        {
            for (int sensor = 0; sensor < MaxSensorsNumber; sensor++)
            {
                _enabledSensors[sensor] = false;
            }
            _enabledFootSwSensors = false;
        }

        /// <summary>
        /// Enables sensors 1 to installedSensors, and the foot switches when any are installed,
        /// then sends the full state. Flags beyond that range keep their old values, so call
        /// DisableAllSensors first for an exact set. installedSensors must be at most 16. This
        /// method does no action-allowed check and returns errors rather than throwing.
        /// </summary>
        internal DeviceError EnableAllTheInstalledSensors(int installedSensors, int installedFootSwSensors)
        {
            for (int sensor = 0; sensor < installedSensors; sensor++)
            {
                _enabledSensors[sensor] = true;
            }
            if (installedFootSwSensors > 0)
            {
                _enabledFootSwSensors = true;
            }

            // Build buffer for sending to device            
            byte[] buf = new byte[DataBufferSize];

            EncodeAllSensorAddressBits(buf);
            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                return err;
            }

            return DeviceError.Success;
        }

        /// <summary>
        /// The firmware feature check comes first, so firmware without RF frequency setting reports
        /// FunctionNotAvailable even when the action would also be refused.
        /// </summary>
        public RFChannel DeviceRFChannel
        {
            get
            {
                if(!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.RF_FrequencySetting)) 
                {
                    throw new DaqDeviceException(
                        DaqDeviceExceptionType.unableToGetDeviceRFChannel,
                        DeviceError.FunctionNotAvailable);
                }
                return GetDeviceRFChannel();
            }
        }
        /// <summary>
        /// Sensor 0 enables sensors 1 to InstalledSensors; a number from 1 to InstalledSensors
        /// enables just that one, and anything else throws WrongSensorNumber before any change. The
        /// flag is set before the send, so it stays set when the send fails and the exception is
        /// thrown. Example: with 4 installed, Enable(0) sets indices 0 to 3, giving byte 1 = 0x0F.
        /// </summary>
        public void Enable(int sensor)
        {
            if (!_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            int sensorsInstalled = _device.InstalledSensors;

            if ((sensor <= sensorsInstalled) && (sensor >= 0))
            {
                if (sensor == 0)
                {
                    for (int index = 0; index < sensorsInstalled; index++)
                    {
                        _enabledSensors[index] = true;
                    }
                }
                else
                {
                    _enabledSensors[sensor - 1] = true;
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensor, DeviceError.WrongSensorNumber);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeAllSensorAddressBits(buf);
            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);


            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensor, err);
            }
        }
        /// <summary>
        /// Sensor 0 clears all sixteen flags, not just the installed ones, which goes further than
        /// Enable(0). Foot switches are left alone, and as with Enable the host flag changes before
        /// the send.
        /// </summary>
        public void Disable(int sensor)
        {
            if (!_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            int sensorsInstalled = _device.InstalledSensors;

            if ((sensor <= sensorsInstalled) && (sensor >= 0))
            {
                if (sensor == 0)
                {
                    for (int index = 0; index < MaxSensorsNumber; index++)
                    {
                        _enabledSensors[index] = false;
                    }
                }
                else
                {
                    _enabledSensors[sensor - 1] = false;
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensor, DeviceError.WrongSensorNumber);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeAllSensorAddressBits(buf);
            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensor, err);
            }
        }

        /// <summary>
        /// Clears every sensor flag and the foot-switch flag, then sends. There is no
        /// action-allowed check here, unlike Disable, and a send failure is reported as
        /// unableToDisableSensor.
        /// </summary>
        public void DisableAllDeviceSensors()
        {
            for (int sensor = 0; sensor < MaxSensorsNumber; sensor++)
            {
                _enabledSensors[sensor] = false;
                _enabledFootSwSensors = false;
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeAllSensorAddressBits(buf);
            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensor, err);
            }
        }

        /// <summary>
        /// Enabling is refused with FootSwSensorNotInstalled when the device reports no foot
        /// switches; otherwise the single shared flag is set and the full state sent.
        /// </summary>
        public void EnableFootSw()
        {
            if (!_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableFootSwSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            int footSwSensorsInstalled = _device.InstalledFootSwSensors;
            if (footSwSensorsInstalled > 0)
            {
                _enabledFootSwSensors = true;
            }
            else
            {
                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToEnableFootSwSensor,
                    DeviceError.FootSwSensorNotInstalled);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeAllSensorAddressBits(buf);
            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableFootSwSensor, err);
            }
        }

        /// <summary>
        /// Unlike EnableFootSw, this does not check whether any foot switch is installed.
        /// </summary>
        public void DisableFootSw()
        {
            if (!_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableFootSwSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            _enabledFootSwSensors = false;

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeAllSensorAddressBits(buf);
            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableFootSwSensor, err);
            }
        }

        /// <summary>
        /// Checks the sensor type, then the accelerometer range, then the gyroscope range, then the
        /// sensor number, so when several are wrong the first failing check decides the error.
        /// Sensor 0 writes the configuration into all sixteen slots and addresses every sensor; a
        /// single sensor updates its slot and puts its number in the address field of byte 0. The
        /// host arrays change before the send and keep the new values if the send throws.
        /// </summary>
        public void Configure(ISensorConfiguration sensorConfiguration, int sensor)
        {
            if (!_device.IsActionAllowed(DeviceAction.ConfigureSensor))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            // Only these four types pass; everything else is rejected, including the constructor
            // default UNKNOWN_SENSOR.
            switch (sensorConfiguration.SensorType)
            {
                    case    SensorType.EMG_SENSOR:
                    case    SensorType.INERTIAL_SENSOR:
                    case    SensorType.ANALOG_GP_SENSOR:
                    case    SensorType.FSW_SENSOR:
                        break;

                    default:
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorConfigurationSensorType);
            }

            switch (sensorConfiguration.AccelerometerFullScale)
            {
                case    AccelerometerFullScale.g_2:
                case    AccelerometerFullScale.g_4:
                case    AccelerometerFullScale.g_8:
                case    AccelerometerFullScale.g_16:
                    break;

                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorConfigurationAccelerometerFullScale);
            }

            switch (sensorConfiguration.GyroscopeFullScale)
            {
                case    GyroscopeFullScale.dps_250:
                case    GyroscopeFullScale.dps_500:
                case    GyroscopeFullScale.dps_1000:
                case    GyroscopeFullScale.dps_2000:
                    break;

                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorConfigurationGyroscopeFullScale);
            }

            int sensorsInstalled = _device.InstalledSensors;

            if ((sensor <= sensorsInstalled) && (sensor >= 0))
            {
                if (sensor == 0)
                {
                    for (int index = 0; index < MaxSensorsNumber; index++)
                    {
                        _sensorType[index] = sensorConfiguration.SensorType;
                        _accelerometerFullScale[index] = sensorConfiguration.AccelerometerFullScale;
                        _gyroscopeFullScale[index] = sensorConfiguration.GyroscopeFullScale;
                    }
                    EncodeAllSensorAddressBits(buf);
                }
                else
                {
                    _sensorType[sensor - 1] = sensorConfiguration.SensorType;
                    _accelerometerFullScale[sensor - 1] = sensorConfiguration.AccelerometerFullScale;
                    _gyroscopeFullScale[sensor - 1] = sensorConfiguration.GyroscopeFullScale;
                    EncodeOneSensorAddressBits(buf, sensor);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorNumber);
            }

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, err);
            }
        }

        /// <summary>
        /// Returns the host copy of a sensor's settings, not a value read from the device. Sensor 0
        /// is rejected here because only one configuration can be returned.
        /// </summary>
        public ISensorConfiguration Configuration(int sensor)
        {
            if (!_device.IsActionAllowed(DeviceAction.GetSensorConfiguration))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            int sensorsInstalled = _device.InstalledSensors;
            if ((sensor <= sensorsInstalled) && (sensor > 0))
            {
                ISensorConfiguration sensorConfiguration = new SensorConfiguration
                {
                    SensorType = _sensorType[sensor - 1],
                    AccelerometerFullScale = _accelerometerFullScale[sensor - 1],
                    GyroscopeFullScale = _gyroscopeFullScale[sensor - 1]
                };

                return sensorConfiguration;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorConfiguration, DeviceError.WrongSensorNumber);
        }

        /// <summary>
        /// Sets request bit 0x04 of byte 3 for one or all sensors and sends it once. The caller
        /// then polls DetectAccelerometerOffset_Check and ends with
        /// DetectAccelerometerOffset_Reset. Nothing here sends a frame without the bit, so only a
        /// later ResetSensorCommand removes it.
        /// </summary>
        public void DetectAccelerometerOffset_Start(int sensor)
        {
            if (!_device.IsActionAllowed(DeviceAction.EnableDisableAccelerometerOffsetDetection))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            buf[3] = (byte)(buf[3] | (byte)0x04);

            // The sensor number is checked after the frame is built but before anything is sent,
            // so a bad number never reaches the device.
            int sensorsInstalled = _device.InstalledSensors;

            if ((sensor <= sensorsInstalled) && (sensor >= 0))
            {
                if (sensor == 0)
                {
                    EncodeAllSensorAddressBits(buf);
                }
                else
                {
                    EncodeOneSensorAddressBits(buf, sensor);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, DeviceError.WrongSensorNumber);
            }

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, err);
            }
        }

        /// <summary>
        /// Reads status once with the get command and returns true only when every enabled sensor
        /// selected by the argument has its bit set in bytes 30 and 31. Disabled sensors are
        /// ignored. The argument must be 0 to 16, since it indexes the flag array without its own
        /// range check.
        /// </summary>
        public bool DetectAccelerometerOffset_Check(int sensor)
        {            
            if (!_device.IsActionAllowed(DeviceAction.EnableDisableAccelerometerOffsetDetection))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            var sensorCommandReports = new SensorCheckReport[MaxSensorsNumber];
            byte[] sensorCommandBuffer = new byte[DataBufferSize];

            // Initializes sensors command reports
            for (int index = 0; index < MaxSensorsNumber; index++)
            {
                sensorCommandReports[index] = SensorCheckReport.NotExecuted;
            }

            DeviceError err;
            if ((err =  _device.SendCommand(
                DeviceSensorConfigurationGetCommand,
                ref sensorCommandBuffer)) != DeviceError.Success)
            {
                // The reset's own result is ignored, so the exception reports the original read
                // error.
                ResetSensorCommand();
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, err);
            }

            bool ret = IsCommandProperlyExecuted(sensorCommandBuffer, sensor, sensorCommandReports);
            return ret;
        }

        public void DetectAccelerometerOffset_Reset()
        {
            if (!_device.IsActionAllowed(DeviceAction.EnableDisableAccelerometerOffsetDetection))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            DeviceError err;
            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, err);
            }
        }

        /// <summary>
        /// Sets request bit 0x20 of byte 0 for one or all sensors and sends it once. The caller
        /// then polls CheckElectrodeImpedance_Check and ends with CheckElectrodeImpedance_Reset.
        /// </summary>
        public void CheckElectrodeImpedance_Start(int sensor)
        {
            if (!_device.IsActionAllowed(DeviceAction.CheckSensorElectrodeImpedance))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            // The address encoders below only clear or OR the five low bits of byte 0, so this
            // request bit survives them.
            buf[0] = (byte)(buf[0] | (byte)0x20);

            int sensorsInstalled = _device.InstalledSensors;

            if ((sensor <= sensorsInstalled) && (sensor >= 0))
            {
                if (sensor == 0)
                {
                    EncodeAllSensorAddressBits(buf);
                }
                else
                {
                    EncodeOneSensorAddressBits(buf, sensor);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.WrongSensorNumber);
            }

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, err);
            }
        }

        /// <summary>
        /// Reads status once and returns sixteen reports. Sensors not selected, or not enabled,
        /// stay NotExecuted; selected enabled ones get Passed or Failed from their bit in byte
        /// 30 or 31. Example: argument 0, sensors 1 and 2 enabled, byte 30 = 0x02 gives Failed,
        /// Passed and NotExecuted for the rest.
        /// </summary>
        public SensorCheckReport[] CheckElectrodeImpedance_Check(int sensor)
        {
            if (!_device.IsActionAllowed(DeviceAction.CheckSensorElectrodeImpedance))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            var sensorCommandReports = new SensorCheckReport[MaxSensorsNumber];
            byte[] sensorCommandBuffer = new byte[DataBufferSize];

            // Initializes sensors command reports
            for (int index = 0; index < MaxSensorsNumber; index++)
            {
                sensorCommandReports[index] = SensorCheckReport.NotExecuted;
            }

            DeviceError err;
            if ((err = _device.SendCommand(
                DeviceSensorConfigurationGetCommand,
                ref sensorCommandBuffer)) != DeviceError.Success)
            {
                ResetSensorCommand();
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, err);
            }

            // The overall bool is not needed here because the caller gets the per-sensor reports.
            IsCommandProperlyExecuted(sensorCommandBuffer, sensor, sensorCommandReports);

            return sensorCommandReports;
        }

        public void CheckElectrodeImpedance_Reset()
        {
            if (!_device.IsActionAllowed(DeviceAction.CheckSensorElectrodeImpedance))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            DeviceError err;
            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, err);
            }
        }

        /// <summary>
        /// Reads status 30 times at 100 ms intervals, about three seconds, and refreshes the
        /// reports on each read. The check result never ends the loop early and is never returned;
        /// only a transport error returns early. Each Execute method that calls this therefore
        /// spends at least three seconds per attempt, and the reports end up describing the last
        /// read.
        /// </summary>
        DeviceError CheckSensorsCommandReports(int sensor, SensorCheckReport[] sensorCommandReports)
        {
            byte[] sensorCommandBuffer = new byte[DataBufferSize];
            int loopCounter = 0;
            bool loop = true;

            // Initializes sensors command reports
            for (int index = 0; index < MaxSensorsNumber; index++)
            {
                sensorCommandReports[index] = SensorCheckReport.NotExecuted;
            }

            do
            {
                DeviceError err;
                if ((err = _device.SendCommand(
                    DeviceSensorConfigurationGetCommand,
                    ref sensorCommandBuffer)) != DeviceError.Success)
                {
                    return err;
                }

                IsCommandProperlyExecuted(sensorCommandBuffer, sensor, sensorCommandReports);

                // The pause comes after every read, including the last one, so a full pass takes
                // about 30 × 100 ms.
                Thread.Sleep(100);
                loopCounter++;
                if (loopCounter >= 30)
                {
                loop = false;
            }
            }
            while (loop);

            return DeviceError.Success;
        }

        /// <summary>
        /// Picks which sensors to examine: sensor 0 means every enabled sensor, another number only
        /// that sensor, if it is enabled. Byte 30 carries sensors 1 to 8 and byte 31 sensors 9 to
        /// 16, at bit n-1 or n-9. Each examined sensor gets Passed when its bit is set and
        /// Failed otherwise, and entries not examined keep what the caller put there. When
        /// nothing is examined the result is true.
        /// </summary>
        bool IsCommandProperlyExecuted(byte[] sensorCommandBuffer, int sensor, SensorCheckReport[] sensorCommandReports)
        {
            
            bool[] sensorIsEnabled = new bool[MaxSensorsNumber];
            for (int index = 0; index < MaxSensorsNumber; index++)
            {
                sensorIsEnabled[index] = false;
            }

            if (sensor == 0)
            {
                for (int index = 0; index < MaxSensorsNumber; index++)
                {
                    sensorIsEnabled[index] = _enabledSensors[index];
                }
            }
            else
            {
                sensorIsEnabled[sensor - 1] = _enabledSensors[sensor - 1];
            }

            byte bitMask = 0x01;
            bool valueOk = true;
            // sensorIndex keeps counting through both loops from 0 to 15, while bitMask restarts
            // at 0x01 for byte 31.
            int sensorIndex = 0;

            // Interprets sensors 1-8
            for (int index = 0; index < MaxSensorsNumber / 2; index++)
            {
                if (sensorIsEnabled[sensorIndex])
                {
                    if ((sensorCommandBuffer[30] & bitMask) == 0)
                    {
                        valueOk = false;
                        sensorCommandReports[sensorIndex] = SensorCheckReport.Failed;
                    }
                    else
                    {
                        sensorCommandReports[sensorIndex] = SensorCheckReport.Passed;
                    }
                }

                bitMask = (byte)(bitMask << 1);

                sensorIndex++;
            }


            // Interprets sensors 9-16
            bitMask = 0x01;
            for (int index = MaxSensorsNumber / 2; index < MaxSensorsNumber; index++)
            {
                if (sensorIsEnabled[sensorIndex])
                {
                    if ((sensorCommandBuffer[31] & bitMask) == 0)
                    {
                        valueOk = false;
                        sensorCommandReports[sensorIndex] = SensorCheckReport.Failed;
                    }
                    else
                    {
                        sensorCommandReports[sensorIndex] = SensorCheckReport.Passed;
                    }
                }

                bitMask = (byte)(bitMask << 1);

                sensorIndex++;
            }


            return valueOk;
        }

        /// <summary>
        /// Sets request bit 0x80 of byte 0 and then the address. Example: sensor 3 gives byte 0 =
        /// 0x83; sensor 0 gives 0x80, because the 0xE0 mask keeps the request bit and clears only
        /// the address.
        /// </summary>
        public void TurnLedOn(int sensor)
        {
            if (!_device.IsActionAllowed(DeviceAction.ChangeSensorLedStatus))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnSensorLedOn, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            buf[0] = (byte)(buf[0] | (byte)0x80);

            int sensorsInstalled = _device.InstalledSensors;

            if ((sensor <= sensorsInstalled) && (sensor >= 0))
            {
                if (sensor == 0)
                {
                    EncodeAllSensorAddressBits(buf);
                }
                else
                {
                    EncodeOneSensorAddressBits(buf, sensor);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnSensorLedOn, DeviceError.WrongSensorNumber);
            }

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnSensorLedOn, err);
            }
        }

        /// <summary>
        /// Foot switches are addressed above the sensors: switch n uses 16+n, so switch 2 gives 18
        /// (0x12), and with the LED bit byte 0 becomes 0x92. Argument 0 uses 0x1F for all switches.
        /// The five-bit address field holds 16+n only for n up to 15.
        /// </summary>
        public void TurnFootSwLedOn(int sensor)
        {
            if (!_device.IsActionAllowed(DeviceAction.ChangeSensorLedStatus))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnFootSwSensorLedOn, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            buf[0] = (byte)(buf[0] | (byte)0x80);

            int footSwSensorsInstalled = _device.InstalledFootSwSensors;

            if ((sensor <= footSwSensorsInstalled) && (sensor >= 0))
            {
                if (sensor == 0)
                {
                    EncodeAllFootSwSensorAddressBits(buf);
                }
                else
                {
                    EncodeOneSensorAddressBits(buf, MaxSensorsNumber + sensor);
                }
            }
            else
            {
                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToTurnFootSwSensorLedOn,
                    DeviceError.WrongFootSwSensorNumber);
            }

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnFootSwSensorLedOn, err);
            }
        }

        /// <summary>
        /// There is no separate off bit. The LED request ends when ResetSensorCommand sends the
        /// plain state without 0x80 in byte 0.
        /// </summary>
        public void TurnAllLedsOff()
        {
            if (!_device.IsActionAllowed(DeviceAction.ChangeSensorLedStatus))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnAllSensorLedsOff, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            DeviceError err;
            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnAllSensorLedsOff, err);
            }
        }

        /// <summary>
        /// Requests recording on all sensors with bit 0x40 of byte 0 and retries the send, poll and
        /// reset sequence up to five times. Readback is switched off in host state before encoding
        /// so the same frame cannot also ask for it. Each attempt can poll for about three seconds.
        /// </summary>
        public void StartMemoryRecording(int timeOut_sec)
        {
            if (!_device.IsActionAllowed(DeviceAction.StartSensorMemoryRecording))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            // This is set before EncodeAllSensorAddressBits runs; that mask keeps bit 0x40 and
            // clears only the address field.
            buf[0] = (byte)(buf[0] | (byte)0x40);
            _readDataFromMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            EncodeAllSensorAddressBits(buf);

            DeviceError err;
            int errCounter = 0;
            do
            {
                err = ExecuteStartMemoryRecordingCmd(buf);
                errCounter++;
                if ((errCounter < RetriesNumberForStartingMemoryRecording) && (err != DeviceError.Success))
                {
                    Thread.Sleep(200);
                }
            } while ((errCounter < RetriesNumberForStartingMemoryRecording) && (err != DeviceError.Success));
            if (err != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, err);
            }
        }

        /// <summary>
        /// Sends the frame, then reads status every 100 ms until byte 29 bit 0x01 shows recording
        /// started. After 30 unsuccessful reads, about three seconds, it sends a reset and returns
        /// TimeoutExecutingSensorCommand. On success the result of the final reset is returned.
        /// With no sensor enabled the first read already counts as success.
        /// </summary>
        public DeviceError ExecuteStartMemoryRecordingCmd(byte[] sensorCommandBuffer)
        {
            DeviceError err;

            if ((err = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
            {
                return err;
            }

            byte[] buf = new byte[DataBufferSize];
            bool error = false;
            int loopCounter = 0;
            bool loop = true;
            do
            {
                if ((err = _device.SendCommand(
                    DeviceSensorConfigurationGetCommand,
                    ref buf)) != DeviceError.Success)
                {
                    return err;
                }

                bool ret = IsMemoryCommandProperlyExecuted(buf, DeviceAction.StartSensorMemoryRecording);
                if (ret)
                {
                    loop = false;
                }
                else
                {
                    // The pause happens only when a read did not show success, so a successful
                    // start returns without waiting.
                    Thread.Sleep(100);
                    loopCounter++;
                    if (loopCounter >= 30)
                {
                    error = true;
                        loop = false;
                    }
                }
            }
            while (loop);

            if (error)
            {
                ResetSensorCommand();
                return DeviceError.TimeoutExecutingSensorCommand;
            }

            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                return err;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Same sequence as starting, but the request is bit 0x20 of byte 3 and success is bit 0x02
        /// of byte 29.
        /// </summary>
        public void StopMemoryRecording()
        {
            if (!_device.IsActionAllowed(DeviceAction.StopSensorMemoryRecording))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            buf[3] = (byte)(buf[3] | (byte)0x20);
            _readDataFromMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            EncodeAllSensorAddressBits(buf);

            DeviceError err;
            int errCounter = 0;
            do
            {
                err = ExecuteStopMemoryRecordingCmd(buf);
                errCounter++;
                if ((errCounter < RetriesNumberForStoppingMemoryRecording) && (err != DeviceError.Success))
                {
                    Thread.Sleep(200);
                }
            } while ((errCounter < RetriesNumberForStoppingMemoryRecording) && (err != DeviceError.Success));
            if (err != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, err);
            }
        }

        /// <summary>
        /// Polls exactly as the start case does, waiting for bit 0x02 of byte 29. On timeout it
        /// returns the same TimeoutExecutingSensorCommand code.
        /// </summary>
        public DeviceError ExecuteStopMemoryRecordingCmd(byte[] sensorCommandBuffer)
        {
            DeviceError err;

            if ((err = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
            {
                return err;
            }

            byte[] buf = new byte[DataBufferSize];
            bool error = false;
            int loopCounter = 0;
            bool loop = true;
            do
            {
                if ((err = _device.SendCommand(
                    DeviceSensorConfigurationGetCommand,
                    ref buf)) != DeviceError.Success)
                {
                    return err;
                }

                bool ret = IsMemoryCommandProperlyExecuted(buf, DeviceAction.StopSensorMemoryRecording);
                if (ret)
                {
                    loop = false;
                }
                else
                {
                    Thread.Sleep(100);
                    loopCounter++;
                    if (loopCounter >= 30)
                    {
                        error = true;
                        loop = false;
                    }
                }
            }
            while (loop);

            if (error)
            {
                ResetSensorCommand();
                return DeviceError.TimeoutExecutingSensorCommand;
            }

            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                return err;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Reads byte 29 for the given action: 0x01 means recording started, 0x02 stopped, 0x04
        /// memory mode on, and for disabling the same 0x04 must be clear. With no sensor enabled it
        /// returns true without looking at the reply. Any other action gives false. Example: Stop
        /// with byte 29 = 0x03 passes, Disable with 0x04 fails.
        /// </summary>
        bool IsMemoryCommandProperlyExecuted(byte[] sensorCommandBuffer, DeviceAction action)
        {
            int enabledSensorsNumber = 0;
            for (int i = 0; i < MaxSensorsNumber; i++)
            {
                if (_enabledSensors[i])
                {
                    enabledSensorsNumber++;
                }
            }
            if (enabledSensorsNumber == 0)
            {
                return true;
            }

            if ((action == DeviceAction.StartSensorMemoryRecording) && ((sensorCommandBuffer[29] & 0x01) != 0))
            {
                return true;
            }
            if ((action == DeviceAction.StopSensorMemoryRecording) && ((sensorCommandBuffer[29] & 0x02) != 0))
            {
                return true;
            }
            if ((action == DeviceAction.EnableSensorMemory) && ((sensorCommandBuffer[29] & 0x04) != 0))
            {
                return true;
            }
            if ((action == DeviceAction.DisableSensorMemory) && ((sensorCommandBuffer[29] & 0x04) == 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requests clearing with bit 0x40 of byte 3 for one or all sensors. Readback and memory
        /// mode are cleared in host state before encoding and stay cleared afterwards.
        /// </summary>
        public void ClearMemory(int sensor)
        {
            if (!_device.IsActionAllowed(DeviceAction.ClearSensorMemory))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToClearSensorMemory, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            buf[3] = (byte)(buf[3] | (byte)0x40);
            _readDataFromMemory = false;
            _enableMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            int sensorsInstalled = _device.InstalledSensors;

            if ((sensor <= sensorsInstalled) && (sensor >= 0))
            {
                if (sensor == 0)
                {
                    EncodeAllSensorAddressBits(buf);
                }
                else
                {
                    EncodeOneSensorAddressBits(buf, sensor);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToClearSensorMemory, DeviceError.WrongSensorNumber);
            }

            DeviceError err;
            int errCounter = 0;
            do
            {
                err = ExecuteClearMemoryCmd(buf, sensor);
                errCounter++;
                if ((errCounter < RetriesNumberForClearingMemory) && (err != DeviceError.Success))
                {
                    Thread.Sleep(200);
                }
            } while ((errCounter < RetriesNumberForClearingMemory) && (err != DeviceError.Success));
            if (err != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToClearSensorMemory, err);
            }
        }

        /// <summary>
        /// Send, then the fixed three-second status pass, then a reset; the per-sensor results of
        /// that pass do not decide success. If the pass returns an error, a reset is sent and the
        /// error returned. The exception is TimeoutExecutingSensorCommand, which falls through to
        /// the normal reset and can still end in Success.
        /// </summary>
        DeviceError ExecuteClearMemoryCmd(byte[] sensorCommandBuffer, int sensor)
        {
            DeviceError err;

            if ((err = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
            {
                return err;
            }

            var sensorCommandReports = new SensorCheckReport[MaxSensorsNumber];
            if ((err = CheckSensorsCommandReports(sensor, sensorCommandReports)) != DeviceError.Success)
            {
                ResetSensorCommand();
                if(err != DeviceError.TimeoutExecutingSensorCommand)
                    return err;
            }

            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                return err;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Requests formatting with bit 0x01 of byte 14 for one or all sensors, using the same
        /// clear-flags, retry and fixed-wait sequence as ClearMemory.
        /// </summary>
        public void FormatMemory(int sensor)
        {
            if (!_device.IsActionAllowed(DeviceAction.FormatSensorMemory))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            buf[14] = (byte)(buf[14] | (byte)0x01);
            _readDataFromMemory = false;
            _enableMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            int sensorsInstalled = _device.InstalledSensors;

            if ((sensor <= sensorsInstalled) && (sensor >= 0))
            {
                if (sensor == 0)
                {
                    EncodeAllSensorAddressBits(buf);
                }
                else
                {
                    EncodeOneSensorAddressBits(buf, sensor);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, DeviceError.WrongSensorNumber);
            }

            DeviceError err;
            int errCounter = 0;
            do
            {
                    err = ExecuteFormatMemoryCmd(buf, sensor);
                errCounter++;
                if ((errCounter < RetriesNumberForFormattingMemory) && (err != DeviceError.Success))
                {
                    Thread.Sleep(200);
                }
            } while ((errCounter < RetriesNumberForFormattingMemory) && (err != DeviceError.Success));
            if (err != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, err);
            }
        }

        /// <summary>
        /// Same send, wait and reset steps and error handling as ExecuteClearMemoryCmd.
        /// </summary>
        DeviceError ExecuteFormatMemoryCmd(byte[] sensorCommandBuffer, int sensor)
        {
            DeviceError err;

            if ((err = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
            {
                return err;
            }

            var sensorCommandReports = new SensorCheckReport[MaxSensorsNumber];
            if ((err = CheckSensorsCommandReports(sensor, sensorCommandReports)) != DeviceError.Success)
            {
                ResetSensorCommand();
                if (err != DeviceError.TimeoutExecutingSensorCommand)
                    return err;
            }

            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                return err;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Sends two frames 200 ms apart. The first selects the default address (page 16, sector 0,
        /// segment 0) with readback and memory mode off; the second repeats it with readback bit
        /// 0x80 of byte 3 on. The method returns with _readDataFromMemory still true, so later
        /// frames, resets included, keep requesting readback until another operation clears the
        /// field. No status polling follows.
        /// </summary>
        public void StartMemoryReading()
        {
            if (!_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            // Restoring the default address here undoes any trial address left by
            // StartSelectiveMemoryReading.
            _memorySelectedPage = NoMemoryReadingPageAddress;
            _memorySelectedSector = 0;
            _memorySelectedSegment = 0;
            EncodeAllSensorAddressBits(buf);
            _readDataFromMemory = false;
            _enableMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, err);
            }
            // The second frame goes out after this fixed pause whatever the device reports; the
            // device state is not checked in between.
            Thread.Sleep(200);

            // Build buffer for sending to device
            buf = new byte[DataBufferSize];

            EncodeAllSensorAddressBits(buf);
            _readDataFromMemory = true;
            _enableMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, err);
            }
        }

        /// <summary>
        /// Runs the same two-frame sequence as StartMemoryReading, but takes the address from one
        /// row of the stored trial table: columns 0, 1 and 2 give page, sector and segment. trial
        /// must be a valid row index. The firmware feature check comes before the action check.
        /// </summary>
        public void StartSelectiveMemoryReading(int trial)
        {
            if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, DeviceError.FunctionNotAvailable);
            }

            if (!_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            // The selected address stays in every later frame, even after StopMemoryReading, until
            // StartMemoryReading restores the default.
            _memorySelectedPage = _device._capture._memoryTrialAddrPagSecSeg[trial, 0];
            _memorySelectedSector = _device._capture._memoryTrialAddrPagSecSeg[trial, 1];
            _memorySelectedSegment = _device._capture._memoryTrialAddrPagSecSeg[trial, 2];
            EncodeAllSensorAddressBits(buf);

            _readDataFromMemory = false;
            _enableMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, err);
            }
            Thread.Sleep(200);

            // Build buffer for sending to device
            buf = new byte[DataBufferSize];

            EncodeAllSensorAddressBits(buf);
            _readDataFromMemory = true;
           _enableMemory = false;


            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, err);
            }
        }

        /// <summary>
        /// Sends one frame with readback and memory mode off and no polling. The selected memory
        /// address is left as it is.
        /// </summary>
        public void StopMemoryReading()
        {
            if (!_device.IsActionAllowed(DeviceAction.StopReadingSensorMemory))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeAllSensorAddressBits(buf);
            _readDataFromMemory = false;
            _enableMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            DeviceError err;
            if ((err = SendSensorCommandBuffer(buf)) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading, err);
            }
        }

        /// <summary>
        /// Sends bit 0x10 of byte 3 addressed to sensor 1 only and retries up to five times. If
        /// every attempt fails, the host flag is cleared and a reset sent, so later frames stop
        /// asking for memory mode. On success _enableMemory stays true, and every later frame
        /// carries the bit.
        /// </summary>
        public void EnableSensorMemoryMode()
        {
            if (!_device.IsActionAllowed(DeviceAction.EnableSensorMemory))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensorMemoryMode, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            // Address 1 sits in byte 0 of this one frame only; the reset frames sent afterwards
            // address all sensors.
            EncodeOneSensorAddressBits(buf, 1);
            _enableMemory = true;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            DeviceError err;
            int errCounter = 0;
            do
            {
                err = ExecuteEnableSensorMemoryModeCmd(buf);
                errCounter++;
                if ((errCounter < RetriesNumberForEnablingMemoryMode) && (err != DeviceError.Success))
                {
                    Thread.Sleep(200);
                }
            } while ((errCounter < RetriesNumberForEnablingMemoryMode) && (err != DeviceError.Success));
            if (err != DeviceError.Success)
            {
                _enableMemory = false;
                ResetSensorCommand();
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensorMemoryMode, err);
            }
        }

        /// <summary>
        /// Polls byte 29 for bit 0x04 and pauses 100 ms after every read, including the one that
        /// succeeds. It stops after 30 reads; a timeout sends a reset and returns
        /// TimeoutExecutingSensorCommand.
        /// </summary>
        DeviceError ExecuteEnableSensorMemoryModeCmd(byte[] sensorCommandBuffer)
        {
            DeviceError err;

            if ((err = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
            {
                return err;
            }

            byte[] buf = new byte[DataBufferSize];
            bool error = false;
            int loopCounter = 0;
            bool loop = true;
            do
            {
                if ((err = _device.SendCommand(
                    DeviceSensorConfigurationGetCommand,
                    ref buf)) != DeviceError.Success)
                {
                    return err;
                }

                bool ret = IsMemoryCommandProperlyExecuted(buf, DeviceAction.EnableSensorMemory);
                Thread.Sleep(100);
                loopCounter++;
                if (loopCounter >= 30)
                {
                    error = true;
                }
                if (ret || error)
                {
                    loop = false;
                }
            }
            while (loop);

            if (error)
            {
                ResetSensorCommand();
                return DeviceError.TimeoutExecutingSensorCommand;
            }

            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                return err;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// The flag is cleared before encoding, so the frame to sensor 1 lacks bit 0x10, and
        /// success means bit 0x04 of byte 29 reads clear. When all attempts fail, no extra reset is
        /// sent here, unlike the enable path.
        /// </summary>
        public void DisableSensorMemoryMode()
        {
            if (!_device.IsActionAllowed(DeviceAction.DisableSensorMemory))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorMemoryMode, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeOneSensorAddressBits(buf, 1);
            _enableMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            DeviceError err;
            int errCounter = 0;
            do
            {
                err = ExecuteDisableSensorMemoryModeCmd(buf);
                errCounter++;
                if ((errCounter < RetriesNumberForDisablingMemoryMode) && (err != DeviceError.Success))
                {
                    Thread.Sleep(200);
                }
            } while ((errCounter < RetriesNumberForDisablingMemoryMode) && (err != DeviceError.Success));
            if (err != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorMemoryMode, err);
            }
        }

        /// <summary>
        /// Uses the same polling pattern as the enable case, with the disable test on byte 29.
        /// </summary>
        DeviceError ExecuteDisableSensorMemoryModeCmd(byte[] sensorCommandBuffer)
        {
            DeviceError err;

            if ((err = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
            {
                return err;
            }

            byte[] buf = new byte[DataBufferSize];
            bool error = false;
            int loopCounter = 0;
            bool loop = true;
            do
            {
                if ((err = _device.SendCommand(
                    DeviceSensorConfigurationGetCommand,
                    ref buf)) != DeviceError.Success)
                {
                    return err;
                }

                bool ret = IsMemoryCommandProperlyExecuted(buf, DeviceAction.DisableSensorMemory);
                Thread.Sleep(100);
                loopCounter++;
                if (loopCounter >= 30)
                {
                    error = true;
                }
                if (ret || error)
                {
                    loop = false;
                }
            }
            while (loop);

            if (error)
            {
                ResetSensorCommand();
                return DeviceError.TimeoutExecutingSensorCommand;
            }

            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                return err;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Requests offset calibration with bit 0x40 of byte 14 for one or all sensors, retrying up
        /// to five times with the fixed three-second wait per attempt. The acquisition-type test
        /// accepts all six types the encoder knows and rejects only other values.
        /// </summary>
        public void CalibrateImuOffset(int sensor)
        {
            if (!_device.IsActionAllowed(DeviceAction.CalibrateImuOffset))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            if (( _imuAcqType != ImuAcqType.Fused6xData_284Hz) &&
                ( _imuAcqType != ImuAcqType.Fused9xData_71Hz) &&
                ( _imuAcqType != ImuAcqType.Fused6xData_142Hz) &&
                ( _imuAcqType != ImuAcqType.Fused9xData_142Hz) &&
                ( _imuAcqType != ImuAcqType.RawData) &&
                ( _imuAcqType != ImuAcqType.Mixed6xData_142Hz) )
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, DeviceError.ImuCalibrationNotAvailable);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            // Set before the encoders run; they only OR bits 0x10 and 0x20 into byte 14, so this
            // bit is kept.
            buf[14] = (byte)(buf[14] | (byte)0x40);
            _readDataFromMemory = false;
            _enableMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            int sensorsInstalled = _device.InstalledSensors;

            if ((sensor <= sensorsInstalled) && (sensor >= 0))
            {
                if (sensor == 0)
                {
                    EncodeAllSensorAddressBits(buf);
                }
                else
                {
                    EncodeOneSensorAddressBits(buf, sensor);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, DeviceError.WrongSensorNumber);
            }

            DeviceError err;
            int errCounter = 0;
            do
            {
                err = ExecuteCalibrateImuCmd(buf, sensor);
                errCounter++;
                if ((errCounter < RetriesNumberForOffsetCalibration) && (err != DeviceError.Success))
                {
                    Thread.Sleep(200);
                }
            } while ((errCounter < RetriesNumberForOffsetCalibration) && (err != DeviceError.Success));
            if (err != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, err);
            }
        }

        /// <summary>
        /// Follows the same send, fixed wait and reset steps as ExecuteClearMemoryCmd.
        /// </summary>
        DeviceError ExecuteCalibrateImuCmd(byte[] sensorCommandBuffer, int sensor)
        {
            DeviceError err;

            if ((err = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
            {
                return err;
            }

            var sensorCommandReports = new SensorCheckReport[MaxSensorsNumber];
            if ((err = CheckSensorsCommandReports(sensor, sensorCommandReports)) != DeviceError.Success)
            {
                ResetSensorCommand();
                if (err != DeviceError.TimeoutExecutingSensorCommand)
                    return err;
            }

            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                return err;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Requires the firmware feature first, then the same action permission as
        /// CalibrateImuOffset. The request is bit 0x01 of byte 20, which lies outside the compared
        /// bytes 0 to 19, so its echo is not checked.
        /// </summary>
        public void CalibrateGyroOffset(int sensor)
        {
            if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.GyroscopeOffsetCalibration))
            {
                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToCalibrateSensorGyroscope,
                    DeviceError.FunctionNotAvailable);
            }

            if (!_device.IsActionAllowed(DeviceAction.CalibrateImuOffset))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            if ((_imuAcqType != ImuAcqType.Fused6xData_284Hz) &&
                (_imuAcqType != ImuAcqType.Fused9xData_71Hz) &&
                (_imuAcqType != ImuAcqType.Fused6xData_142Hz) &&
                (_imuAcqType != ImuAcqType.Fused9xData_142Hz) &&
                (_imuAcqType != ImuAcqType.RawData) &&
                (_imuAcqType != ImuAcqType.Mixed6xData_142Hz))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.ImuCalibrationNotAvailable);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            buf[20] = (byte)(buf[20] | (byte)0x01);
            _readDataFromMemory = false;
            _enableMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            int sensorsInstalled = _device.InstalledSensors;

            if ((sensor <= sensorsInstalled) && (sensor >= 0))
            {
                if (sensor == 0)
                {
                    EncodeAllSensorAddressBits(buf);
                }
                else
                {
                    EncodeOneSensorAddressBits(buf, sensor);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.WrongSensorNumber);
            }

            DeviceError err;
            int errCounter = 0;
            do
            {
                err = ExecuteCalibrateGyroCmd(buf, sensor);
                errCounter++;
                if ((errCounter < RetriesNumberForOffsetCalibration) && (err != DeviceError.Success))
                {
                    Thread.Sleep(200);
                }
            } while ((errCounter < RetriesNumberForOffsetCalibration) && (err != DeviceError.Success));
            if (err != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, err);
            }
        }

        /// <summary>
        /// Follows the same send, fixed wait and reset steps as ExecuteClearMemoryCmd.
        /// </summary>
        DeviceError ExecuteCalibrateGyroCmd(byte[] sensorCommandBuffer, int sensor)
        {
            DeviceError err;

            if ((err = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
            {
                return err;
            }

            var sensorCommandReports = new SensorCheckReport[MaxSensorsNumber];
            if ((err = CheckSensorsCommandReports(sensor, sensorCommandReports)) != DeviceError.Success)
            {
                ResetSensorCommand();
                if (err != DeviceError.TimeoutExecutingSensorCommand)
                    return err;
            }

            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                return err;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// The request is bit 0x02 of byte 20. Unlike the calibration checks,
        /// RawData is refused with SaveMPStatusNotAvailable. The retry count reuses
        /// RetriesNumberForOffsetCalibration.
        /// </summary>
        public void SaveMPStatus(int sensor)
        {
            if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.MPLStatusSaving))
            {
                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToSaveMPStatus,
                    DeviceError.FunctionNotAvailable);
            }

            if (!_device.IsActionAllowed(DeviceAction.SaveMPStatus))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            if ((_imuAcqType != ImuAcqType.Fused6xData_284Hz) &&
                (_imuAcqType != ImuAcqType.Fused9xData_71Hz) &&
                (_imuAcqType != ImuAcqType.Fused6xData_142Hz) &&
                (_imuAcqType != ImuAcqType.Fused9xData_142Hz) &&
                (_imuAcqType != ImuAcqType.Mixed6xData_142Hz))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.SaveMPStatusNotAvailable);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            buf[20] = (byte)(buf[20] | (byte)0x02);
            _readDataFromMemory = false;
            _enableMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            int sensorsInstalled = _device.InstalledSensors;

            if ((sensor <= sensorsInstalled) && (sensor >= 0))
            {
                if (sensor == 0)
                {
                    EncodeAllSensorAddressBits(buf);
                }
                else
                {
                    EncodeOneSensorAddressBits(buf, sensor);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.WrongSensorNumber);
            }

            DeviceError err;
            int errCounter = 0;
            do
            {
                err = ExecuteSaveMPStatusCmd(buf, sensor);
                errCounter++;
                if ((errCounter < RetriesNumberForOffsetCalibration) && (err != DeviceError.Success))
                {
                    Thread.Sleep(200);
                }
            } while ((errCounter < RetriesNumberForOffsetCalibration) && (err != DeviceError.Success));
            if (err != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, err);
            }
        }

        /// <summary>
        /// Follows the same send, fixed wait and reset steps as ExecuteClearMemoryCmd.
        /// </summary>
        DeviceError ExecuteSaveMPStatusCmd(byte[] sensorCommandBuffer, int sensor)
        {
            DeviceError err;

            if ((err = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
            {
                return err;
            }

            var sensorCommandReports = new SensorCheckReport[MaxSensorsNumber];
            if ((err = CheckSensorsCommandReports(sensor, sensorCommandReports)) != DeviceError.Success)
            {
                ResetSensorCommand();
                if (err != DeviceError.TimeoutExecutingSensorCommand)
                    return err;
            }

            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                return err;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Sends the current state with the set command and decodes reply byte 28. It copies the
        /// frame itself instead of calling SendSensorCommandBuffer because it needs the reply.
        /// During disposal it throws ActionNotAllowedInTheCurrentDeviceState instead of returning
        /// a channel.
        /// </summary>
        RFChannel GetDeviceRFChannel()
        {
            if (!_device.IsActionAllowed(DeviceAction.GetDeviceRFChannel))
            {
                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToGetDeviceRFChannel,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeAllSensorAddressBits(buf);
            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            if (!IsDisposing)
            {
                DeviceError err;

                // Build buffer for sending to device
                byte[] buf2 = new byte[DataBufferSize];
                for (int index = 0; index < DataBufferSize; index++)
                {
                    buf2[index] = buf[index];
                }

                // A transport error or an echo mismatch is raised as unableToGetDeviceRFChannel
                // with the device error attached.
                if ((err = _device.SendCommand(
                    DeviceSensorConfigurationSetCommand,
                    ref buf2)) != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, err);
                }

                if ((err = CompareSensorCommandBufferValues(buf, buf2)) != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, err);
                }

                // Only the low three bits count, in reverse: 7 is channel 1 down to 0 for channel
                // 8. For example, 0xF5 masks to 5, which is channel 3.
                int rfChannel = buf2[28] & (byte)0x07;

                switch (rfChannel)
                {
                    case (byte)0x07:
                        return RFChannel.RFChannel_0;
                    case (byte)0x06:
                        return RFChannel.RFChannel_1;
                    case (byte)0x05:
                        return RFChannel.RFChannel_2;
                    case (byte)0x04:
                        return RFChannel.RFChannel_3;
                    case (byte)0x03:
                        return RFChannel.RFChannel_4;
                    case (byte)0x02:
                        return RFChannel.RFChannel_5;
                    case (byte)0x01:
                        return RFChannel.RFChannel_6;
                    case (byte)0x00:
                        return RFChannel.RFChannel_7;
                    default:
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, DeviceError.WrongDeviceRFChannelFromDevice);
                }
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Uses the same send-and-compare as GetDeviceRFChannel but returns errors as codes. During
        /// disposal nothing is sent and Success comes back with version 0.0, so Success alone does
        /// not show that the device answered.
        /// </summary>
        internal DeviceError FirmwareVersion(out IVersion version)
        {
            version = new Version(0, 0);
            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeAllSensorAddressBits(buf);
            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            if (!IsDisposing)
            {
                DeviceError err;

                // Build buffer for sending to device
                byte[] buf2 = new byte[DataBufferSize];
                for (int index = 0; index < DataBufferSize; index++)
                {
                    buf2[index] = buf[index];
                }

                if ((err = _device.SendCommand(
                    DeviceSensorConfigurationSetCommand,
                    ref buf2)) != DeviceError.Success)
                {
                    return err;
                }

                // The version is built from reply byte 27, with 0 as its second part.
                if ((err = CompareSensorCommandBufferValues(buf, buf2)) != DeviceError.Success)
                {
                    return err;
                }

                // we need to know the firmware version in order to avoid calling functions not implemented on the firware
                version = new Version(buf2[27], 0);
            }

            return DeviceError.Success;
        
        }

        /// <summary>
        /// Reply byte 26 becomes the mode code. 0xFF stays in place when disposing, returned with
        /// Success, and when the send or comparison fails, returned with the error.
        /// </summary>
        internal DeviceError GetModeCode(out int modeCode)
        {
            modeCode = 0xFF;
            
            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            EncodeAllSensorAddressBits(buf);
            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            if (!IsDisposing)
            {
                DeviceError err;

                // Build buffer for sending to device
                byte[] buf2 = new byte[DataBufferSize];
                for (int index = 0; index < DataBufferSize; index++)
                {
                    buf2[index] = buf[index];
                }

                if ((err = _device.SendCommand(
                    DeviceSensorConfigurationSetCommand,
                    ref buf2)) != DeviceError.Success)
                {
                    return err;
                }

                if ((err = CompareSensorCommandBufferValues(buf, buf2)) != DeviceError.Success)
                {
                    return err;
                }

                int hardwareVersion = buf2[26];
                modeCode = hardwareVersion;
            }

            return DeviceError.Success;
        }

        /// <summary>
        /// Encodes channel n as 8-n in the low three bits of byte 19 (channel 1 is 0x07, channel 8
        /// is 0x00) and sets request bit 0x80 of byte 14. It makes one attempt with no status
        /// polling and then a reset. Example: channel 3 gives 0x05, and with the default
        /// acquisition type byte 19 becomes 0x35.
        /// </summary>
        public void ChangeDeviceRFChannel(RFChannel rfChannel)
        {
            if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.RF_FrequencySetting))
            {
                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToChangeDeviceRFChannel,
                    DeviceError.FunctionNotAvailable);
            }

            if (!_device.IsActionAllowed(DeviceAction.ChangeDeviceRFChannel))
            {
                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToChangeDeviceRFChannel,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            DeviceError err;

            // A value outside the eight cases adds no bits, which encodes the same as channel 8.
            switch (rfChannel)
            {
                case RFChannel.RFChannel_0:
                    buf[19] = (byte)(buf[19] | (byte)0x07);
                    break;

                case RFChannel.RFChannel_1:
                    buf[19] = (byte)(buf[19] | (byte)0x06);
                    break;

                case RFChannel.RFChannel_2:
                    buf[19] = (byte)(buf[19] | (byte)0x05);
                    break;

                case RFChannel.RFChannel_3:
                    buf[19] = (byte)(buf[19] | (byte)0x04);
                    break;

                case RFChannel.RFChannel_4:
                    buf[19] = (byte)(buf[19] | (byte)0x03);
                    break;

                case RFChannel.RFChannel_5:
                    buf[19] = (byte)(buf[19] | (byte)0x02);
                    break;

                case RFChannel.RFChannel_6:
                    buf[19] = (byte)(buf[19] | (byte)0x01);
                    break;

                case RFChannel.RFChannel_7:
                    buf[19] = (byte)(buf[19] | (byte)0x00);
                    break;
            }

            buf[14] = (byte)(buf[14] | (byte)0x80);
            _readDataFromMemory = false;
            _enableMemory = false;

            EncodeAllSensorAddressBits(buf);
            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            err = ExecuteChangeDeviceRFChannelCmd(buf);
            if (err != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeDeviceRFChannel, err);
            }
        }

        /// <summary>
        /// Returns the reset's result; the reset frame lacks bit 0x80 of byte 14, which ends the
        /// channel request.
        /// </summary>
        DeviceError ExecuteChangeDeviceRFChannelCmd(byte[] sensorCommandBuffer)
        {
            DeviceError err;

            if ((err = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
            {
                return err;
            }

            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                return err;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Uses the same channel encoding plus bit 0x08 of byte 19; channel 3 with the default
        /// acquisition type gives 0x3D. It then makes up to five attempts, each with the fixed
        /// three-second wait over all sensors.
        /// </summary>
        public void ChangeSensorsRFChannel(RFChannel rfChannel)
        {
            if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.RF_FrequencySetting))
            {
                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToChangeSensorRFChannel,
                    DeviceError.FunctionNotAvailable);
            }

            if (!_device.IsActionAllowed(DeviceAction.ChangeSensorRFChannel))
            {
                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToChangeSensorRFChannel,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Build buffer for sending to device
            byte[] buf = new byte[DataBufferSize];

            DeviceError err;

            switch (rfChannel)
            {
                case RFChannel.RFChannel_0:
                    buf[19] = (byte)(buf[19] | (byte)0x07);
                    break;

                case RFChannel.RFChannel_1:
                    buf[19] = (byte)(buf[19] | (byte)0x06);
                    break;

                case RFChannel.RFChannel_2:
                    buf[19] = (byte)(buf[19] | (byte)0x05);
                    break;

                case RFChannel.RFChannel_3:
                    buf[19] = (byte)(buf[19] | (byte)0x04);
                    break;

                case RFChannel.RFChannel_4:
                    buf[19] = (byte)(buf[19] | (byte)0x03);
                    break;

                case RFChannel.RFChannel_5:
                    buf[19] = (byte)(buf[19] | (byte)0x02);
                    break;

                case RFChannel.RFChannel_6:
                    buf[19] = (byte)(buf[19] | (byte)0x01);
                    break;

                case RFChannel.RFChannel_7:
                    buf[19] = (byte)(buf[19] | (byte)0x00);
                    break;
            }

            buf[19] = (byte)(buf[19] | (byte)0x08);
            _readDataFromMemory = false;
            _enableMemory = false;

            EncodeEnabledSensorBits(buf);
            EncodeAccelerometerFsBits(buf);
            EncodeGyroscopeFsBits(buf);
            EncodeImuAcqTypeBits(buf);
            EncodeReadMemoryBit(buf);
            EncodeEnableMemoryBit(buf);
            EncodeMemorySelectedAddressBits(buf);
            EncodeImuDataTypeBit(buf);
            EncodeImuMagnetometerDisabledBit(buf);

            // Address 0 is applied last and clears only the five address bits of byte 0; no
            // request bit is set there for this command.
            EncodeAllSensorAddressBits(buf);

            int errCounter = 0;
            do
            {
                err = ExecuteChangeSensorsRFChannelCmd(buf);
                errCounter++;
                if ((errCounter < RetriesNumberForSensorsRFChannelChange) && (err != DeviceError.Success))
                {
                    Thread.Sleep(200);
                }
            } while ((errCounter <RetriesNumberForSensorsRFChannelChange) && (err != DeviceError.Success));

            if (err != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, err);
            }
        }

        /// <summary>
        /// The status pass always uses sensor 0, covering every enabled sensor, since the frame was
        /// sent to all of them.
        /// </summary>
        DeviceError ExecuteChangeSensorsRFChannelCmd(byte[] sensorCommandBuffer)
        {
            DeviceError err;

            if ((err = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
            {
                return err;
            }

            var sensorCommandReports = new SensorCheckReport[MaxSensorsNumber];
            if ((err = CheckSensorsCommandReports(0, sensorCommandReports)) != DeviceError.Success)
            {
                ResetSensorCommand();
                if (err != DeviceError.TimeoutExecutingSensorCommand)
                    return err;
            }

            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                return err;
            }
            return DeviceError.Success;

        }

        /// <summary>
        /// Copies the sixteen host flags into the caller's array, which must hold at least sixteen
        /// entries; index 0 is sensor 1.
        /// </summary>
        internal void GetEnabledSensors(bool[] enabledSensors)
        {
            for (int i = 0; i < MaxSensorsNumber; i++)
            {
                enabledSensors[i] = _enabledSensors[i];
            }
        }

        /// <summary>
        /// Copies the sixteen stored types into the caller's array, which must hold at least
        /// sixteen entries.
        /// </summary>
        internal void GetSensorType(SensorType[] sensorType)
        {
            for (int i = 0; i < MaxSensorsNumber; i++)
            {
                sensorType[i] = _sensorType[i];
            }
        }

        /// <summary>
        /// Stores the type in the shared static field, derives the two byte-14 flags from it and
        /// sends the full state through ResetSensorCommand. For example, Fused6xData_284Hz gives raw
        /// data off and magnetometer disabled, so byte 14 gets 0x20 and byte 19 gets 0x50. A type
        /// not listed leaves both flags unchanged. The fields change before the send and stay
        /// changed if it throws.
        /// </summary>
        internal void SetIMU_AcqType(ImuAcqType imuAcqType)
        {
            _imuAcqType = imuAcqType;

            switch (_imuAcqType)
            {
                case 	ImuAcqType.RawData:
                    _imuRawData = true;
                    _imuMagnetometerDisabled = false;
                    break;
                case ImuAcqType.Fused9xData_142Hz:
                    _imuRawData = false;
                    _imuMagnetometerDisabled = false;
                    break;
                case ImuAcqType.Fused6xData_284Hz:
                    _imuRawData = false;
                    _imuMagnetometerDisabled = true;
                    break;
                case ImuAcqType.Fused9xData_71Hz:
                    _imuRawData = false;
                    _imuMagnetometerDisabled = false;
                    break;
                case ImuAcqType.Fused6xData_142Hz:
                    _imuRawData = false;
                    _imuMagnetometerDisabled = true;
                    break;
                case ImuAcqType.Mixed6xData_142Hz:
                    _imuRawData = true;
                    _imuMagnetometerDisabled = true;
                    break;
            }

            DeviceError err;
            if ((err = ResetSensorCommand()) != DeviceError.Success)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, err);
            }
        }

        /// <summary>
        /// Every read and write goes through the lock, so callers can test the flag from any
        /// thread.
        /// </summary>
        bool IsDisposing
        {
            get
            {
                bool isDisposingCopy;
                lock (_isDisposingLocker)
                {
                    isDisposingCopy = _isDisposing;
                }
                return isDisposingCopy;
            }
            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }

        }

        /// <summary>
        /// ORs the number into byte 0 without clearing it first, so it relies on the five address
        /// bits still being zero. Those bits hold addresses up to 31; larger numbers would spill
        /// into the request bits above.
        /// </summary>
        static void EncodeOneSensorAddressBits(byte[] sensorCommandBuffer, int sensor)
        {
            var sensorAddress = (byte)sensor;
            sensorCommandBuffer[0] = (byte)(sensorCommandBuffer[0] | sensorAddress);
        }

        /// <summary>
        /// The 0xE0 mask clears the five address bits, giving address 0 for all sensors, and keeps
        /// request bits 0x20, 0x40 and 0x80.
        /// </summary>
        static void EncodeAllSensorAddressBits(byte[] sensorCommandBuffer)
        {
            sensorCommandBuffer[0] = (byte)(sensorCommandBuffer[0] & (byte)0xE0);
        }

        /// <summary>
        /// Sets all five address bits to 31, the address used for every foot switch.
        /// </summary>
        static void EncodeAllFootSwSensorAddressBits(byte[] sensorCommandBuffer)
        {
            sensorCommandBuffer[0] = (byte)(sensorCommandBuffer[0] | (byte)0x1F);
        }

        #region IDisposable Support
   
      /// <summary>
      /// Runs only when Dispose was not called first; like Dispose it just raises the flags and
      /// sends nothing.
      /// </summary>
      ~Sensor()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Both paths only set the flags, so the disposing argument changes nothing, and _device is
        /// not released here. After this, sends become silent no-ops that report Success.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                IsDisposing = true;
                _disposed = true;
         }
        }
        #endregion
    }
}
