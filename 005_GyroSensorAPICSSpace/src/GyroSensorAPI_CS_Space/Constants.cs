namespace GyroSensorAPI_CS_Space   
{
    //! Class containing some math constants
    class Constants
    {
        //! Value of Pi
        public const double PI = 3.14159265358979323846;
        //! Conversion from rad to degree
        public const double RAD2DEG = 57.29577951308232;
        //! Conversion from degree to rad
        public const double DEG2RAD = 0.01745329251994329576923690768489; // = 1.0/RAD2DEG = PI/180.0;
        //! Gravity
        public const double GRAVITY = 9.81;
        //! Angle between magnetic north-gravity vector(Rad)
        public const double ANGLE_MAG_GRAV_RAD = 0.529707427980279;
        //! Time to wait to calculate reference
        public const int N_DATA_TO_COMPUTE_MAG_GRAV_REF = 50;


		//! Constant that reflects the sample rate frequency on the sensor.
		public const double DEFAULT_HARDWARE_FREQ = 250.0; // Used when the clock frequency is not calibrated.
        //! The period associated to the DEFAULT_HARDWARE_FREQ
        public const double DEFAULT_HARDWARE_PERIOD = 0.004;
        //! Frequency system constant.
        public const double FREQ_FILTER_CTE = 0.999;

        //! Assigned Baud Rate.
		public const int    BAUD_RATE = 115200;
		//! Wireless momory buffer size
		public const int    SERIAL_BUFFER_SIZE = 1024;
		//! Parser memory buffer size
		public const int	SERIAL_PARSER_BUFFER_SIZE = 2048;
		//! Write commands memory buffer size.
		public const int	MAX_READ_WRITE_COMMANDS_SIZE = 5120;
		//! Default size for the elements ring buffer. The size corresponds to the amount of seconds the ring can store without overriding.
		public const int	DEFAULT_RING_BUFFER_LENGTH_IN_SECONDS = 600;
		//! Extra command called when performing a calibration.
        public const string EXTRA_ANSWER_TO_CAL_COMMAND = "Ready for Calibration";
	}

    /// <summary>
    /// Memory layout constants for one device family. Positions must stay within
    /// MIN/MAX_EEPROM_MEMORY_POS.
    /// </summary>
    class Constants_IRN
    {
        //! IRN frequency clock
        public const double CLOCK_FREQUENCY = 7370000.00; // 7.37 MHz device operating frequency (XTAL frequency)


        /// <summary>
        /// Positions 41-44 are fixed slots, so user data must not overlap them.
        /// </summary>
        public const int	EEPROM_USER_DATA_LENGTH = 41;
        public const int	EEPROM_HARDWARE_FREQ_LOW = 42;
        public const int	EEPROM_HARDWARE_FREQ_HIGH = 43;
        public const int	EEPROM_HARDWARE_FREQ_LOOP_COUNTER = 44;

        /// <summary>
        /// The inline comment does not match the value: 41 - 21 = 20.
        /// </summary>
        public const int	MAX_USER_DATA_SIZE = 20; // EEPROM_USER_DATA_LENGTH - 21

    	public const int	MIN_EEPROM_MEMORY_POS = 1;
        public const int	MAX_EEPROM_MEMORY_POS = 250;
    }
    /// <summary>
    /// The same role as Constants_IRN for another device family, with a larger address range.
    /// </summary>
    class Constants_IXVATO_IBS
        {
        /// <summary>
        /// The user data occupies 20 bytes starting at this position.
        /// </summary>
        public const int USER_DATA_POSITION = 30;
        public const int	MAX_USER_DATA_SIZE = 20;

    	public const int	MIN_EEPROM_MEMORY_POS = 1;
        public const int MAX_EEPROM_MEMORY_POS = 2048;

        }
}
