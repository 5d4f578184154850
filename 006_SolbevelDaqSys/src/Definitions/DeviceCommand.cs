/*
 * Byte opcodes for device commands, each a distinct value between 0xD0 and 0xE0. As const fields,
 * their values are copied into every place in the assembly that uses them.
 */
namespace Solbevel.DaqSys.Definitions
{
    internal static class DeviceCommand
    {
        #region Constants

	    internal const byte CMD_GET_DEVICE_INFO             = 0xD0;
	    internal const byte CMD_SET_DEVICE_INFO             = 0xD1;
	    internal const byte CMD_CONFIGURE_SENSOR            = 0xD2;
	    internal const byte CMD_SET_SAMPLING_RATE           = 0xD3;

        /// <summary>
        /// From here the values run one per constant from 0xD5 up to 0xE0, so no two constants
        /// share an opcode.
        /// </summary>
        internal const byte CMD_EXT_FIFO_RESET_EN           = 0xD5;
        internal const byte CMD_EXT_FIFO_RESET_DI           = 0xD6;
        internal const byte CMD_INT_TRIGGER_ON              = 0xD7;
	    internal const byte CMD_INT_TRIGGER_OFF             = 0xD8;
	    internal const byte CMD_COMMUNICATION_TEST          = 0xD9;
	    internal const byte CMD_EXT_TRIGGER_OUT_EN          = 0xDA;
	    internal const byte CMD_EXT_TRIGGER_IN_EN           = 0xDB;
	    internal const byte CMD_INT_SYNC_OUT_EN             = 0xDC;
	    internal const byte CMD_EXT_SYNC_IN_EN              = 0xDD;
        internal const byte CMD_CONFIGURE_FPGA              = 0xDE;
        internal const byte CMD_GET_FPGA_CONFIGURED_FLAG    = 0xDF;
        internal const byte CMD_GET_SENSOR_CMD_REPORT       = 0xE0;

        #endregion
    }
}
