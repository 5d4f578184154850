using System;
using System.Collections.Generic;

namespace Solbevel.DaqSys.Definitions
{
    /// <summary>
    /// Defines all constants for the data acquisition device. To edit the constants' values, the definition shall be recompiled.
    /// </summary>
    public static class DeviceConstant
    {
        // USB endpoint capture timeout in msec. Starting from this time limit, USB endpoint and related Win32 thread, can
        // be killed by system to free computer resources.
        internal const int ENDPOINT_TIMEOUT = 2000;

        // Product and vendor ID
        internal const ushort VENDOR_ID = 0x04B4;  // Default, initial ez-USB vendor ID
        /// <summary>
        /// The device is found by this vendor/product pair. Changing either value means the driver
        /// no longer matches the hardware.
        /// </summary>
        internal const ushort PRODUCT_ID = 0x1002;

        // Maximum number of USB packets per endpoint packet/buffer 
        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_100ms = 70;
        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_50ms = 35;
        /// <summary>
        /// 25 ms would be 17.5 packets at the 100 ms rate of 70 per 100 ms, so this value rounds up
        /// to 18.
        /// </summary>
        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_25ms = 18;
        /// <summary>
        /// 10 ms would be 7 packets at 70 per 100 ms. A shorter period takes fewer packets per
        /// buffer and a longer queue.
        /// </summary>
        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_10ms = 7;

        // Queue lengths to use respectively for 100, 50, 25 and 10 msec USB packets.
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_100ms = 100;
        /// <summary>
        /// Each period doubles or halves against the 100 ms row. Packets per buffer multiplied by
        /// queue length stays near 7000 (70*100, 35*200, 18*400, 7*1000).
        /// </summary>
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_50ms = 200;
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_25ms = 400;
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_10ms = 1000;

        // True byte size of a 8-EMG device packet. (Fixed by hardware)
        internal const int DEVICE_PACKET_SIZE_BYTE = 178;

        // First two bytes of each packet (16bit sync marker)
        internal const ushort DEVICE_PACKET_SYNC_WORD = 0x0000;

        // Size of a device packet in words (2 bytes)
        public const int DEVICE_PACKET_SIZE_WORD = 89; // FYI Can be dinamically calculated as DEVICE_PACKET_SIZE_BYTE / 2;

        // Max value for 16bit hw counter included in the device data packet (before packages counter wraps due to finite bits number)
        internal const ushort DEVICE_PACKET_HW_COUNTER_MAXVAL = 0xFFFF;

        // Size in byte of config commands buffer. This count also counts the '\n' and '\0' characters required by endpoints driver
        // to understand the intended communication end. The specification of the commands imposes this policy.
        internal const int COMMAND_BUFFER_BYTES_LEN = 38;

        // Number of bytes from command buffer to compare to accept an acknoledgement of the correct reading of command.
        // A sensor communication error can cause the detection of command error from device or the discarding of current
        // acquisition session.
        internal const int SENSOR_COMMAND_BUFFER_BYTES_TO_COMPARE = 20;

        // Logical limit for synchronization buffer containing sync data word as read from the device.
        internal const int SYNC_BUFFER_SIZE = 20000;

        // Values for possible device run-time mode
        internal const int DEVICE_MASTER_MASTERSLAVE_REQ = 0;
        /// <summary>
        /// These run-time request codes and the DEVICE_MODE_* values below are separate numberings.
        /// The same integer can stand for a different mode in each set, so a value must never be
        /// passed from one set to the other.
        /// </summary>
        internal const int DEVICE_SLAVE_MASTERSLAVE_REQ = 1;
        internal const int DEVICE_SLAVE_REQ = 2;
        internal const int DEVICE_NONE_REQ = 3;

        // Values for possible device internal working modes
        internal const int DEVICE_MODE_MASTER = 0;
        internal const int DEVICE_MODE_SLAVE = 1;
        internal const int DEVICE_MODE_MASTER_SLAVE = 2; // Default mode

        // V chain 
        internal const int DEVICE_MODE_MASTER_FROM_MICRO = 0;
        /// <summary>
        /// In this numbering, master-slave is 1 and slave is 2. That ordering is swapped against
        /// DEVICE_MODE_SLAVE and DEVICE_MODE_MASTER_SLAVE above.
        /// </summary>
        internal const int DEVICE_MODE_MASTER_SLAVE_FROM_MICRO = 1;
        internal const int DEVICE_MODE_SLAVE_FROM_MICRO = 2; // Default mode

        /// <summary>
        /// 0xFF lies outside every mode code above and marks a mode that has not been read yet or
        /// was not recognised.
        /// </summary>
        internal const int DEVICE_MODE_UNDEFINED = 0xFF;

        // Values of device IDs detectable in firmware
        internal const int DEVICE_TYPE_SOLBEVEL_8EMG_2FSW = 0;
        /// <summary>
        /// The device type codes are not contiguous (0, 1, 10). They have to match the firmware
        /// values exactly, so they must not be renumbered.
        /// </summary>
        internal const int DEVICE_TYPE_SOLBEVEL_16EMG_2FSW = 1;
        internal const int DEVICE_TYPE_SOLBEVELLIGHT_4EMG_OR_INERTIAL = 10;
        internal const int DEVICE_TYPE_UNDEFINED = 0xFF;

        // Maximum number of sensors that a device configureation can accept
        public const int MAX_DEVICE_SENSORS_NUM = 16;  // Including analog and FSW sensors
        /// <summary>
        /// The per-device limit is 16 sensors, and this wider limit is twice that.
        /// </summary>
        public const int MAX_SENSORS_NUM = 32;

        // Maximum number of FSW sensors always equals to number of allowed feet (one foot one sensor)
        public const int MAX_FSW_SENSORS_NUM = 2;

        // Number of Pressure transducers per FSW sensor
        public const int FSW_TRANSDUCERS_NUM = 4;

        // Number of threshold levels to use for any FSW transducer values
        public const int FSW_THRESHOLDS_NUM = 4;

        // Default FSW Transducer threshold levels in kgf unit.
        public const double FSW_DEFAULT_THRESHOLD_VALUE = 20; // 20Kg: this means maximum level

        // Value for a non-significant imu sample
        public const float IMU_NOT_SIGNIFICANT_RAW_SAMPLE = 100000;

        // Value for a non-significant sync sample
        public const float SYNC_NOT_SIGNIFICANT_SAMPLE = -1000000;

        // Conversion factors from ADC valure readings to respective physical units.
        // EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT => 0.10070800781(uV/bit): FPGA decode returns aready normalized values by /(11/12)
        internal const double EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 0.10070800781;
        /// <summary>
        /// The channel range is 3300 uV. At 0.10070800781 uV per bit this is about 32768 counts,
        /// which matches EMG_CHANNELS_OFFSET.
        /// </summary>
        public const float EMG_CHANNEL_MAX_VALUE_MICROVOLT = 3300f;

        /// <summary>
        /// This is the volt factor divided by 100.
        /// </summary>
        internal const double FSW_CHANNEL_ADC_UNIT_TO_HUNDREDTHVOLT = 0.0001831082627;
        internal const double FSW_CHANNEL_ADC_UNIT_TO_VOLT = 0.01831082627;

        /// <summary>
        /// 4.0 V corresponds to about 218 counts at 0.01831082627 V per count. The transducer ADC
        /// limit is 255.
        /// </summary>
        public const float FSW_CHANNEL_MAX_VALUE_VOLT = 4.0f;
        internal const int FSW_TRANSDUCER_ADC_MAX_VALUE = 0xFF;

        /// <summary>
        /// The factor is 1/512 g per count, so 512 counts equal 1 g.
        /// </summary>
        internal const double ACCELEROMETER_CHANNEL_ADC_UNIT_TO_G = 0.001953125; // 0.0019531 * 14 bit unit
        /// <summary>
        /// The factor is 1/32767, so a full-scale normalised sample of 32767 equals 1.0.
        /// </summary>
        internal const double IMU_ACCELEROMETER_CHANNEL_ADC_UNIT_TO_G = 0.00003051850947599; // FPGA-returned normalized raw sample
        /// <summary>
        /// This uses the same 1/32767 normalisation as the accelerometer factor.
        /// </summary>
        internal const double IMU_GYROSCOPE_CHANNEL_ADC_UNIT_TO_DPS = 0.00003051850947599;
        /// <summary>
        /// At 0.15 uT per count, the 4900 uT limit below is about 32667 counts.
        /// </summary>
        internal const double IMU_MAGNETOMETER_CHANNEL_ADC_UNIT_TO_MICROTESLA = 0.15;

        public const float IMU_MAGNETOMETER_CHANNEL_MAX_VALUE_MICROTESLA = 4900f;
        /// <summary>
        /// This value is slightly above the magnetometer maximum of 4900 uT.
        /// </summary>
        public const float IMU_MAGNETOMETER_3_CHANNELS_OVERFLOW_MICROTESLA = 4912f;
        public const float ANALOG_CHANNEL_MAX_VALUE_VOLT = 3.30f; // Max supported value in volt. It is chosen for deiplay scaling issues
        public const int ACC_GYRO_MAG_AXES = 3;
        /// <summary>
        /// Each IMU sample carries 4 values, the 3 axes plus one more, so it is one more than
        /// ACC_GYRO_MAG_AXES.
        /// </summary>
        public const int IMU_DATA_DIM = 4; //IMU is 3 axes and 1 MP_M20



        // Default volume level for analoguic speaker
        internal const int SPEAKER_DEFAULT_VOLUME_LEVEL_IN_PERCENT_VALUE = 50;

        // Value used to conforming trial array be always positive (added to force signed to unsigned too)
        internal const int EMG_CHANNELS_OFFSET = 32768;

        // Time that define starting transfer thread needed timeout
        internal const int TRANSFER_THREAD_STARTING_TIMEOUT_VALUE = 200;        // in ms

        // Time that define starting capturing sequence needed timeout
        internal const int CAPTURING_STARTING_TIMEOUT_VALUE = 400;             // in ms

        // Time that define stopping capturing sequence needed timeout
        internal const int CAPTURING_STOPPING_TIMEOUT_VALUE = 400;              // in ms

        // Maximum byte size of firmware file found at path FPGA_FW_FILE_PATH
        internal const int FIRMWARE_IMAGE_MAX_SIZE = 0xFFFF;

        // Time that define maximum timeout for firmware setting 
        internal const int FW_TRANSFER_ENDPOINT_TIMEOUT_VALUE = 10000;  // in ms

        // Fpga config name
        internal const string FPGA_CONFIGURATION_FILE = @"\Cometa\Solbevel\SolbevelFpga.hex";
        /// <summary>
        /// This extension pairs with the file name in FPGA_CONFIGURATION_FILE and must be kept
        /// consistent with it.
        /// </summary>
        internal const string FPGA_CONFIGURATION_FILE_EXT = @".hex";

        // Number of bytes for communication test at the beginning of every data acquisition
        internal const int COMMUNICATION_TEST_BYTES_NUM = 10;

        // Masks used to compose audio configuration commands
        internal const byte BIT_MASK_CH_TO_AUDIO_AMP = 0x0C;     // 0000 1100

        /// <summary>
        /// The channel 1 and channel 2 bits are the two halves of BIT_MASK_CH_TO_AUDIO_AMP: 0x04 |
        /// 0x08 = 0x0C.
        /// </summary>
        internal const byte BIT_MASK_CH1_TO_AUDIO_AMP = 0x04;     // 0000 x100
        internal const byte BIT_MASK_CH2_TO_AUDIO_AMP = 0x08;     // 0000 1x00
        internal const byte BIT_MASK_CH1_CH2_TO_AUDIO_AMP = BIT_MASK_CH_TO_AUDIO_AMP; // 0000 1100
        /// <summary>
        /// The speaker bit lies outside the channel mask, so it can be ORed in with the channel
        /// selection.
        /// </summary>
        internal const byte BIT_MASK_SPEAKER_ENABLED = 0x10;     // 000x 0000

        // Masks used to compose sampling rate command
        internal const byte BIT_MASK_SAMPLING_RATE = 0x03;       // 0000 0011
        /// <summary>
        /// The rates are values of the 2-bit field BIT_MASK_SAMPLING_RATE, not separate flags.
        /// Clear the field with that mask before setting a rate, because 4000 Hz (0x03) contains
        /// both of the other bits.
        /// </summary>
        internal const byte BIT_MASK_SAMPLING_RATE_500HZ = 0x00;  // 0000 0xx0
        internal const byte BIT_MASK_SAMPLING_RATE_1000HZ = 0x01;  // 0000 0xx1
        internal const byte BIT_MASK_SAMPLING_RATE_2000HZ = 0x02;  // 0000 0xx2
        internal const byte BIT_MASK_SAMPLING_RATE_4000HZ = 0x03;  // 0000 0xx3

        // Masks used to compose sensor commands
        internal const byte BIT_MASK_SENSOR_LED_CMD = 0x80;      // 1000 0000
        /// <summary>
        /// The sensor command masks reuse bit values (0x20, 0x40, 0x80, 0x01), so a mask only means
        /// something within its own command byte.
        /// </summary>
        internal const byte BIT_MASK_SENSOR_CHECK_CMD = 0x20;      // 0010 0000
        internal const byte BIT_MASK_SENSOR_OFFSET_CMD = 0x04;      // 0000 0x00
        internal const byte BIT_MASK_SENSOR_START_RECORDING_CMD = 0x40;  //x100 0000
        internal const byte BIT_MASK_SENSOR_STOP_RECORDING_CMD = 0x20;  //0x10 0000
        internal const byte BIT_MASK_SENSOR_CLEAR_MEMORY_CMD = 0x40;  //x100 0000
        internal const byte BIT_MASK_SENSOR_READ_MEMORY_CMD = 0x80;  //1000 0000
        internal const byte BIT_MASK_SENSOR_ENABLE_MEMORY_CMD = 0x10;  //000x 0000
        /// <summary>
        /// The *_DONE masks are status bits read back from the sensor, separate from the command
        /// bits above.
        /// </summary>
        internal const byte BIT_MASK_SENSOR_START_RECORDING_CMD_DONE = 0x01; // 0000 000X
        internal const byte BIT_MASK_SENSOR_STOP_RECORDING_CMD_DONE = 0x02; // 0000 00X0
        internal const byte BIT_MASK_SENSOR_ENABLE_MEMORY_CMD_DONE = 0x04; // 0000 0X00
        internal const byte BIT_MASK_SENSOR_FORMAT_MEMORY_CMD = 0x01;  // 0000 000x
        internal const byte BIT_MASK_SENSOR_CALIBRATE_IMU_CMD = 0x40;  // 0x00 0000
        internal const byte BIT_MASK_SENSOR_CALIBRATE_GYRO_CMD = 0x01;  // 0000 000x
        internal const byte BIT_MASK_SENSOR_SAVE_MP_STATUS_CMD = 0x02;  // 0000 00x0
        internal const byte BIT_MASK_SENSOR_IMU_DATA_TYPE_RAW = 0x10;  // 000x 0000

        /// <summary>
        /// 0x20 is also BIT_MASK_SENSOR_CHECK_CMD and BIT_MASK_SENSOR_STOP_RECORDING_CMD. Its
        /// meaning depends on which command byte carries it.
        /// </summary>
        internal const byte BIT_MASK_SENSOR_IMU_MAGNETOMETER_DISABLED = 0x20; // sens:  0010 0000
        /// <summary>
        /// The device and sensor RF change flags sit at different bit positions. The channel number
        /// goes into the low 3 bits.
        /// </summary>
        internal const byte BIT_MASK_DEVICE_CHANGE_RF_CHAN = 0x80;   // Device: 10xx xxxx
        internal const byte BIT_MASK_SENSOR_CHANGE_RF_CHAN = 0x08;   // Sensor: xxxx 1xxx
        /// <summary>
        /// The channel code is inverted: code = 7 - channel. For example, channel 2 is sent as
        /// 0x05.
        /// </summary>
        internal const byte BIT_MASK_RF_CHAN_7 = 0x00;   // Ch 0 to 7 => 0-Spec is wrong!
        internal const byte BIT_MASK_RF_CHAN_6 = 0x01;   // S is Channel 6 
        internal const byte BIT_MASK_RF_CHAN_5 = 0x02;   // S is Channel 5
        internal const byte BIT_MASK_RF_CHAN_4 = 0x03;   // S is Channel 4
        internal const byte BIT_MASK_RF_CHAN_3 = 0x04;   // S is Channel 3
        internal const byte BIT_MASK_RF_CHAN_2 = 0x05;   // S is Channel 2
        internal const byte BIT_MASK_RF_CHAN_1 = 0x06;   // S is Channel 1
        internal const byte BIT_MASK_RF_CHAN_0 = 0x07;   // S is Channel 0


        /// <summary>
        /// The acquisition type fills the upper nibble as a code value, not as single flags. 0x30
        /// overlaps the IMU raw and magnetometer-disabled bits.
        /// </summary>
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_RAW_DATA = 0x30;  // 210x xxxx = 0011x xxxx
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_FUSED_9X_DATA = 0x40;  // 210x xxxx = 0100x xxxx
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_FUSED_6X_DATA = 0x50;  // 210x xxxx = 0101x xxxx
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_FUSED_9X_DATA_LP = 0x60;  // 210x xxxx = 0110x xxxx
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_FUSED_6X_DATA_LP = 0x70;  // 210x xxxx = 0111x xxxx
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_MIXED_6X_DATA = 0x80;  // 210x xxxx = 1000x xxxx
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_NO_DATA = 0x90;  // 210x xxxx = 1001x xxxx
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_CALIBRATION_DATA = 0xC0;  // 210x xxxx = 1100x xxxx == 192


        // Period of time after which sensor memory status request command has to be issued
        internal const int SENSOR_MEMORY_CMD_REQ_PERIOD_ms = 1000; // 1 second


        // Constants for packet data memory format definition:

        // Header data marks: (Defined as ushort to be able to be managed as an array of ushorts)
        internal const ushort SENSOR_MEMORY_EMG_ANALOG_HEADER_DATA_BEGIN_MARKER = 0xFFFF; // 1111 1111 1111 1111
        /// <summary>
        /// The begin marker tells sensor kinds apart: all ones for EMG/analog and all zeros for
        /// inertial.
        /// </summary>
        internal const ushort SENSOR_MEMORY_INERTIAL_HEADER_DATA_BEGIN_MARKER = 0x0000; // 0000 0000 0000 0000
        /// <summary>
        /// The end and separator markers use only the low byte, so they cannot be confused with the
        /// all-ones or all-zeros begin markers.
        /// </summary>
        internal const ushort SENSOR_MEMORY_HEADER_DATA_END_MARKER = 0x00AA; // 0000 0000 1010 1010

        // Trial data marks: (Defined as ushort to be able to be managed as an array of ushorts)
        internal const ushort SENSOR_MEMORY_EMG_ANALOG_TRIAL_SEPARATOR_MARKER = 0xFFFF;  // 1111 1111 1111 1111
        /// <summary>
        /// The trial separators take the same values as the matching header begin markers for each
        /// sensor kind.
        /// </summary>
        internal const ushort SENSOR_MEMORY_INERTIAL_TRIAL_SEPARATOR_MARKER = 0x0000; // 0000 0000 0000 0000
        internal const ushort SENSOR_MEMORY_HEADER_DATA_SEPARATOR_MARKER = 0x00F0; // 0000 0000 1111 0000

        // Header data values specific markers: (Defined as ushort to be able to be managed as an array of ushorts)
        internal const ushort SENSOR_MEMORY_HEADER_INFO_DATA_NOT_AVAILABLE_MARKER1 = 0xFE; // 1111 1110 = 254
        /// <summary>
        /// The header bytes 0xFD, 0xFE and 0xFF each mean that a field carries no data.
        /// </summary>
        internal const ushort SENSOR_MEMORY_HEADER_INFO_DATA_NOT_AVAILABLE_MARKER2 = 0xFF; // 1111 1111
        internal const ushort SENSOR_MEMORY_HEADER_INFO_DATA_NOT_AVAILABLE_MARKER3 = 0xFD; // 1111 1101

        // Header data useful length and offset values:
        internal const int SENSOR_MEMORY_HEADER_USED_SIZE_BYTE = 0xE0;  // 224 meaningful data in header measured from the beginning (0-223 bytes) [0.. 223]
        /// <summary>
        /// 448 is twice the 224-byte used header size. Both sensor kinds skip the same amount.
        /// </summary>
        internal const int SENSOR_MEMORY_EMG_ANALOG_SKIPPED_BYTES_FROM_HEADER_BIGINNING = 0x01C0; // 448

        internal const int SENSOR_MEMORY_INERTIAL_SKIPPED_BYTES_FROM_HEADER_BIGINNING = 0x01C0; // 448

        // Header field offsets (The number of bytes to the left of datum)
        internal const int SENSOR_MEMORY_HEADER_DATA_END_OFFSET = 0x0A; // 10
        /// <summary>
        /// The offsets interleave: separators sit at even offsets 2-8, with page, sector, segment
        /// and trial count at 3, 5, 7 and 9 between them.
        /// </summary>
        internal const int SENSOR_MEMORY_HEADER_SAVED_TRIALS_NUMBER_OFFSET = 0x09; // 9
        internal const int SENSOR_MEMORY_HEADER_CURR_SEGMENT_OFFSET = 0x07; // 7
        internal const int SENSOR_MEMORY_HEADER_CURR_SECTOR_OFFSET = 0x05; // 5
        internal const int SENSOR_MEMORY_HEADER_CURR_PAGE_OFFSET = 0x03; // 3
        internal const int SENSOR_MEMORY_HEADER_DATA_SEPARATOR_1_OFFSET = 0x02; // 2
        internal const int SENSOR_MEMORY_HEADER_DATA_SEPARATOR_2_OFFSET = 0x04; // 4
        internal const int SENSOR_MEMORY_HEADER_DATA_SEPARATOR_3_OFFSET = 0x06; // 6
        internal const int SENSOR_MEMORY_HEADER_DATA_SEPARATOR_4_OFFSET = 0x08; // 8
        internal const int SENSOR_MEMORY_FIRST_INFO_DATA_OFFSET = 0x0C;  // 12

        /// <summary>
        /// The first trial address sits at a different offset for each sensor kind.
        /// </summary>
        internal const int SENSOR_MEMORY_EMG_ANALOG_FIRST_TRIAL_ADDRESS_OFFSET = 0x1C; // 28
        internal const int SENSOR_MEMORY_INERTIAL_FIRST_TRIAL_ADDRESS_OFFSET = 0x14; // 20



        // Sensor memory sizes: 
        internal const int SENSOR_MEMORY_BYTE_PER_SEGMENT = 0x1000000; // 16777216
        /// <summary>
        /// 1 segment = 256 sectors * 65536 bytes = 16 MiB.
        /// </summary>
        internal const int SENSOR_MEMORY_BYTE_PER_SECTOR = 0x10000; // 65536
        internal const int SENSOR_MEMORY_BYTE_PER_PAGE = 0x100; // 256
        /// <summary>
        /// The total of 128 MiB equals SENSOR_MEMORY_SEGMENT_NUM (8) * 16 MiB.
        /// </summary>
        internal const int SENSOR_MEMORY_TOTAL_BYTE = 0x08000000; // 134217728

        // Sensor memory header reading periodicity
        internal const int SENSOR_MEMORY_HEADER_READING_TIMEOUT = 20; // Every 20ms the sensor memory status is requested;

        // Extra time must cover the offset introduced by the sensor USB resources initialization. 
        internal const int SENSOR_MEMORY_REMOTE_RECORDING_TIMEOUT = 30;
        // Timeout delay between subsequent commands
        internal const int SENSOR_MEMORY_CMD_ATTEMPTS_DELAY_ms = 200; // 200 ms
        /// <summary>
        /// This delay is used for sensor commands that are not memory commands. It has the same
        /// value as the memory command delay.
        /// </summary>
        internal const int SENSOR_CMD_ATTEMPTS_DELAY_ms = 200; // 200 ms

        /// <summary>
        /// 32 bytes per 56 ms page time gives about 571 bytes/s. This rate is 8 times that.
        /// </summary>
        internal const double SENSOR_TRANSFER_RATE_BYTE_PER_SECOND = 4571.428;                              // (byte per second)
        /// <summary>
        /// Each 32-byte packet holds 14 scans, which matches SENSOR_PACKET_SAMPLES_NUMBER.
        /// </summary>
        internal const int SENSOR_MEMORY_BYTE_PER_PACKET = 32;
        internal const int SENSOR_MEMORY_SCAN_PER_PACKET = 14;

        // Sensor memory constants:
        internal const int SENSOR_MEMORY_FIRST_DATA_PAGE = 0x10; // 16
        internal const int SENSOR_MEMORY_FIRST_DATA_SECTORS = 0x00; // 0
        internal const int SENSOR_MEMORY_FIRST_DATA_SEGMENT = 0x00; // 0
        /// <summary>
        /// Trials are spaced 50 pages apart. 50 pages * 56 ms per page = 2.8 s.
        /// </summary>
        internal const int SENSOR_MEMORY_PAGES_BETWEEN_TRIALS = 0x32; // 50

        // Sensors testing with firmware 1.1
        // Trial N and N-1 distance
        internal const int SENSOR_MEMORY_SCAN_BETWEEN_SEQ_AND_SUCC_TRIAL = 5936;

        // Sensors testing with firmware 1.1: header and first trial
        internal const int SENSOR_MEMORY_SCAN_BETWEEN_HEADER_AND_FIRST_TRIAL_1_2 = 0;
        /// <summary>
        /// The _1_1 and _1_2 pairs hold per-firmware layout values, so the one chosen must match
        /// the sensor firmware.
        /// </summary>
        internal const int SENSOR_MEMORY_SCAN_BETWEEN_HEADER_AND_FIRST_TRIAL_1_1 = 2235;

        // Sensors testing with firmware 1.1: header meaningful len and first trial
        internal const int SENSOR_MEMORY_HEADER_SCAN_LEN_1_2 = 111;
        internal const int SENSOR_MEMORY_HEADER_SCAN_LEN_1_1 = 5;

        // Number of max attempts for sensor memory commands before an exception is risen
        internal const int SENSOR_MEMORY_COMMAND_MAX_ATTEMPTS = 5;

        // Maximum trials number allowed by firmware
        public const int SENSOR_MEMORY_MAX_TRIALS_NUMBER = 30;

        // Number of max attempts for sensor commands before an exception is risen
        internal const int SENSOR_COMMAND_MAX_ATTEMPTS = 5;

        // Packet contains 14 samples always counting those of the "status channel 16 - asynchronyous"
        // 8/16EMG + 2FSW have the FSW samples different but no in unipolar mode!
        internal const int SENSOR_PACKET_SAMPLES_NUMBER = 14;  // Immutable parameter.

        // Sensor memory sizes
        internal const int SENSOR_MEMORY_SEGMENT_NUM = 8;       // Immutable parameter
        /// <summary>
        /// 65536 pages of 256 bytes make one 16 MiB segment. That is 256 sectors * 256 pages.
        /// </summary>
        internal const int SENSOR_MEMORY_PAGES_PER_SEGMENT = 65536;   // Immutable parameter
        internal const int SENSOR_MEMORY_PAGES_PER_SECTOR = 256;     // Immutable parameter
        internal const int SENSOR_MEMORY_SECTORS_PER_SEGMENT = 256;     // Immutable parameter
        /// <summary>
        /// 56 ms per page is also 14 scans * 4 ms.
        /// </summary>
        internal const int SENSOR_MEMORY_TIME_msec_PER_PAGE = 56;

        /// <summary>
        /// These are maximum index values (0-255, 0-7), not counts. Each is the matching count
        /// minus one.
        /// </summary>
        internal const int SENSOR_MEMORY_MAX_PAGES_NUM = 0xFF; // Immutable parameter
        internal const int SENSOR_MEMORY_MAX_SECTORS_NUM = 0xFF; // Immutable parameter
        internal const int SENSOR_MEMORY_MAX_SEGMENT_NUM = 0x07; // 7 Immutable parameter

        // Number of bytes of sensor info data
        internal const int SENSOR_INFO_DATA_BYTES_NUM = 8;

        // Sensor id masks:
        internal const byte BIT_MASK_ALL_SENSORS_ADDRESS = 0xE0;// "1110 0000"
        /// <summary>
        /// The two address masks cover complementary bit sets: 0xE0 | 0x1F = 0xFF.
        /// </summary>
        internal const byte BIT_MASK_ALL_FOOT_SW_SENSORS_ADDRESS = 0x1F;// "0001 1111"

        // Custom data transfer mode masks:
        internal const byte BIT_MASK_ACCELEROMETER_FS_2G = 0;
        /// <summary>
        /// These are 2-bit full-scale codes, not flags. The values 0-3 select ranges that double
        /// each step.
        /// </summary>
        internal const byte BIT_MASK_ACCELEROMETER_FS_4G = 1;
        internal const byte BIT_MASK_ACCELEROMETER_FS_8G = 2;
        internal const byte BIT_MASK_ACCELEROMETER_FS_16G = 3;

        internal const byte BIT_MASK_GYROSCOPE_FS_250DPS = 0;
        internal const byte BIT_MASK_GYROSCOPE_FS_500DPS = 1;
        internal const byte BIT_MASK_GYROSCOPE_FS_1000DPS = 2;
        internal const byte BIT_MASK_GYROSCOPE_FS_2000DPS = 3;

        // Custom command communication frame masks (check spec version 2.x)
        internal const byte BIT_MASK_COM4_RESERVED_D1 = 0xFD;// "1111 1101"
        /// <summary>
        /// These masks are ANDed in to clear reserved bits. Each one has a single zero bit.
        /// </summary>
        internal const byte BIT_MASK_COM4_RESERVED_D3 = 0xF7;// "1111 0111"
        internal const byte BIT_MASK_COM15_RESERVED_D1 = 0xFD;// "1111 1101"
        internal const byte BIT_MASK_COM15_RESERVED_D2 = 0xFB;// "1111 1011"
        internal const byte BIT_MASK_COM15_RESERVED_D3 = 0xF7;// "1111 0111"

        // Data packet 'stop' trigger bits
        // SolbevelIoP defines first word bit 5 as internal stop and bits 7 as external stop 
        internal const byte BIT_MASK_DATA_PROTOCOL_INTERNAL_STOP_TRIGGER = 0x20;// (00)10 0000
        /// <summary>
        /// Both stop trigger bits lie in the first word of the packet, so they are tested there and
        /// not in the sample data.
        /// </summary>
        internal const byte BIT_MASK_DATA_PROTOCOL_EXTERNAL_STOP_TRIGGER = 0x80;// (10)00 0000

        // Data packet 'IMU sync bit marker'
        internal const ushort BIT_MASK_DATA_PROTOCOL_IMU_SYNC_BIT = 0x8000;// (Dec 32768)1000 0000 0000 0000

        //Filter from 34 to 28, we want to avoid the first byte from the sensor that is a command byte sent by the sensor and some garbage bytes
        internal const int TRIGGER_FILTER_SCAN_DELAY = 28;               //0 Byte In SD, 2 Byte of RF
        /// <summary>
        /// The trigger and sync scan delays must stay equal, so that the trigger and sync data stay
        /// aligned.
        /// </summary>
        internal const int SYNC_CHANNEL_DATA_SCAN_DELAY = 28;            //0 Byte In SD, 2 Byte of RF

    }
}
