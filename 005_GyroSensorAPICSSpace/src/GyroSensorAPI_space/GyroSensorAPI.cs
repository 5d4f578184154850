using System;

namespace GyroSensorAPI_space {

	/// <summary>
	/// Supported hardware ranges
	/// </summary>
	public enum Ranges {
		/// <summary>
		/// Range_None is what the range getters return when the device reports neither supported
		/// range.
		/// </summary>
		Range_None,
		/// <summary>
		/// Each line pairs an acceleration range (G) with a gyro range (D); only these values are
		/// accepted by the matching setter.
		/// </summary>
		Range_4_G,	Range_450_D,
		Range_12_G,	Range_2000_D		
	}

	/// <summary>
	/// Where to perform data conversions and calculations
	/// </summary>
	public enum CalculationMode {
		/// <summary>
		/// The calculation mode picks the frame decoder and the processing loop used when
		/// acquisition starts.
		/// </summary>
		Calculation_Off,				// Only use when reading from a file, or for debugging
		Calculation_On_Client,			// Suitable for every hardware
		Calculation_On_Sensor			// Only for hardware with IS-Engine
	}

	/// <summary>
	/// Communication types
	/// </summary>
	public enum CommsType {
		/// <summary>
		/// The comms type decides which device protocol class and which serial frame converter are
		/// built on connect and on acquisition start.
		/// </summary>
		Serial_COM,						// Serial communication with ring protocol
		ThirtyTwoFeet,					// Old GyroTrace serial communication
		ISerial_COM,					// Serial communication with SOLDAVIO secret protocol
		IThirtyTwoFeet,					// Old GyroTrace with SOLDAVIO secret protocol
		iSenHub,						// Serial communication with ring protocol and custom baud rate command
		IiSenHub						// Serial communication with SOLDAVIO secret protocol and custom baud rate command
	}

	/// <summary>
	/// Raw data structure for GyroTrace. It is used to retrieve data from the Processing thread.
	/// </summary>
	public struct RawData {
		/// <summary>
		/// The cycle increments each time the frame counter wraps, so cycle and count together give
		/// a frame ID that keeps growing.
		/// </summary>
		public ushort m_cycle;			// Acquisition cycle. It will rollover to 0 eventually
		/// <summary>
		/// With count in [1000, 15999] there are 15000 frames per cycle. The unique ID is
		/// cycle*15000 + count - 1001, so cycle 0 count 1001 gives 0 and cycle 1 count 1000 gives
		/// 14999.
		/// </summary>
		public ushort m_count;			// Frame counter [1000, 15999]. It rolls over at same time as cycle
		/// <summary>
		/// Values are unconverted ADC counts. They only become physical units through the
		/// calibration data.
		/// </summary>
		public ushort m_accX, m_accY, m_accZ;		// Raw acceleration integers
		public ushort m_magX, m_magY, m_magZ;		// Raw magnetic field integers
		public ushort m_gyroX, m_gyroY, m_gyroZ;	// Raw angular rate integers

		public ushort m_temp;			// Raw temperature. Only valid for hardware with temperature sensor.
		/// <summary>
		/// This is derived from cycle and count, not sent as a separate field.
		/// </summary>
		public ulong m_uniqueID;		// Unique ID
	}

	/// <summary>
	/// Converted data structure for GyroTrace. It is used to retrieve data from the Processing thread.<br />
	/// X Y Z directions follow the left-positive handedness<br />
	///	Acceleration: X forward, Y left, Z up with respect to the ground. Unit is g = 9.8 m/s2<br />
	///	Magnetic field: X toward magnetic North. In the Northern Hemisphere, the Y is pointing down. Unit is Gauss<br />
	///	Angular Rate: Right hand rule rotation with thumb pointing up. Unit is Degree/second<br />
	/// </summary>
	public struct ConvertedData {
		/// <summary>
		/// This is the sampling frequency used during conversion, not a measured value.
		/// </summary>
		public double m_freq;			// Frequency
		public double m_accX, m_accY, m_accZ;	// Acceleration x y z. Unit is g = 9.8 m/s2
		public double m_magX, m_magY, m_magZ;	// Magnetic field x y z. Unit is Gauss 
		public double m_gyroX, m_gyroY, m_gyroZ;// Angular Rate x y z. Unit is Degree/second

		public double m_temp;			// Temperature. Unit is Celsius degree. Only valid for hardware with temperature sensor
	}

	/// <summary>
	/// Processed data structure for GyroTrace. It is used to retrieve data from the Processing thread.<br />
	/// X Y Z directions follow the left-positive handedness<br />
	///	\see ConvertedData for X Y Z definition<br />
	/// <ul>
	/// <li>Quaternion and RotationMatrix: Global frame is East (X) North (Y) and Up (Z). Sensor frame (e.g., Acceleration Z) is Forwards (X) Right (Y) and Down (Z).
	///			The first letter represents the global frame (default). The second letter represents the sensor frame. For example, xy means x positive follows EAST.</li>
	/// <li>Position, Velocity, and Acceleration: positive X is EAST, and positive Z is UP</li>
	/// </ul>
	/// </summary>
	public struct ProcessedData {
		/// <summary>
		/// Time is in seconds, not milliseconds, unlike GetInitializationTime.
		/// </summary>
		public double m_time;			// Time since GyroTrace started, measured in second

		/// <summary>
		/// The quaternion and the rotation matrix describe the same orientation. The matrix is
		/// rebuilt from the quaternion on each read rather than stored.
		/// </summary>
		public double m_quatW, m_quatX, m_quatY, m_quatZ;							// Orientation estimated from the gyro, in quaternion
		public double m_rotMat00, m_rotMat01, m_rotMat02, m_rotMat10, m_rotMat11, m_rotMat12, m_rotMat20, m_rotMat21, m_rotMat22;	// Rotation matrix equal to quaternion

		/// <summary>
		/// This is acceleration in the sensor frame after levelling, before rotation into the
		/// global frame.
		/// </summary>
		public double m_gyroConvAccX, m_gyroConvAccY, m_gyroConvAccZ;	// The readout of the Acceleration after converting the local Z to be precisely parallel with the local gravity
		public double m_globalAccX, m_globalAccY, m_globalAccZ;				// The readout of the Acceleration after rotating into the global frame
		/// <summary>
		/// Velocity and position come from integrating acceleration, so their error grows with
		/// acquisition time.
		/// </summary>
		public double m_globalVelX, m_globalVelY, m_globalVelZ;				// Integration and estimated velocity in GLOBAL frame
		public double m_globalPosX, m_globalPosY, m_globalPosZ;				// Integration and estimated position in GLOBAL frame
	}

	/// <summary>
	/// This data structure is a combination of RawData, ConvertedData, and ProcessedData
	/// </summary>
	public struct AllData {
		/// <summary>
		/// This holds the same fields as RawData, ConvertedData and ProcessedData, prefixed by
		/// source. It is filled only when all three reads succeed for the same index.
		/// </summary>
		public ushort m_raw_cycle;
		public ushort m_raw_count;
		public ushort m_raw_accX, m_raw_accY, m_raw_accZ;
		public ushort m_raw_magX, m_raw_magY, m_raw_magZ;
		public ushort m_raw_gyroX, m_raw_gyroY, m_raw_gyroZ;
		public ushort m_raw_temp;
		public ulong m_raw_uniqueID;

		public double m_conv_freq;
		public double m_conv_accX, m_conv_accY, m_conv_accZ;
		public double m_conv_magX, m_conv_magY, m_conv_magZ;
		public double m_conv_gyroX, m_conv_gyroY, m_conv_gyroZ;
		public double m_conv_temp;

		public double m_proc_time;

		public double m_proc_quatW, m_proc_quatX, m_proc_quatY, m_proc_quatZ;
		public double m_proc_rotMat00, m_proc_rotMat01, m_proc_rotMat02, m_proc_rotMat10, m_proc_rotMat11, m_proc_rotMat12, m_proc_rotMat20, m_proc_rotMat21, m_proc_rotMat22;

		public double m_proc_gyroConvAccX, m_proc_gyroConvAccY, m_proc_gyroConvAccZ;
		public double m_proc_globalAccX, m_proc_globalAccY, m_proc_globalAccZ;
		public double m_proc_globalVelX, m_proc_globalVelY, m_proc_globalVelZ;
		public double m_proc_globalPosX, m_proc_globalPosY, m_proc_globalPosZ;
	}

	/// <summary>
	/// This interface class contains all the API functions
	/// </summary>
	abstract public partial class GyroSensorAPI {

#region Destructor
		/// <summary>
		/// Destroy GyroSensor API instance
		/// </summary>
		abstract public void Destroy();
#endregion




#region Calculation mode and parameters
#region Calibration file
		/// <summary>
		/// Set device calibration file. If no calibration file was given, the program displays some debugging data. They are un-calibrated data points. See IRN document.
		/// </summary>
		/// <param name="fileName">A valid filename that contains the device calibration parameters (e.g., GTD-000-0109.cal)</param>
		/// <returns>true if sucessful</returns>
		abstract public bool SetCalibrationFile(string fileName);
#endregion

#region Initial Floating Position
		/// <summary>
		/// Set which initial sensor position to use as the zero reference for position calculation. The zero reference only applies to the client side.
		/// </summary>
		/// <param name="yesOrNot">If true, the sensor's initial position will be used as the zero reference.<br />
		///						   If false, the first target position in the Target file will be used as the zero reference. This is the default operation.
		/// </param>
		abstract public void SetUseFirstPositionAsZeroRef(bool yesOrNot);
#endregion
#endregion




#region Serial device and connectivity parameters
		/// <summary>
		/// Set the type of communications of the connected device. See enum CommsType.
		/// </summary>
		/// <param name="commsType">Communications type of the device. Default is CommsType.Serial_COM.</param>
		abstract public void SetCommsType(CommsType commsType);

		/// <summary>
		/// Set the serial port baud rate. Default is 115200.
		/// </summary>
		/// <param name="baudRate">A valid baud rate. Default is 115200.</param>
		abstract public void SetBaudRate(int baudRate);

		/// <summary>
		/// Set length of ring data buffer, measured in seconds. This buffer is used to store converted data <br />
		/// in case you want to query data stored in the past. The acceptable length is [1, &infin;] (in seconds). <br />
		/// Default value is 600 seconds. Currently no protection is implemented to prevent stack over-flow.
		/// </summary>
		/// <param name="lengthInSecs">A valid ring buffer length in seconds. Default is 600 seconds. Min value is 1. Max value is dependent on your PC memory</param>
		abstract public void SetRingDataBufferLength(int lengthInSecs);

		/// <summary>
		/// Checks whether the supplied calculation mode is available for the supplied CommsType
		/// </summary>
		/// <param name="calculationMode">The supplied calculation mode, either Calculation_Off, Calculation_On_Client or Calculation_On_Sensor</param>
		/// <param name="commsType">The communications type, either Serial_COM, ThirtyTwoFeet, ISerial_COM or IThirtyTwoFeet</param>
		/// <returns>True if the calculation mode is available for the supplied communications type</returns>
		abstract public bool IsCalculationModeAvailable(CalculationMode calculationMode, CommsType commsType);

		/// <summary>
		/// Set calculation mode, either Calculation_Off, Calculation_On_Client or Calculation_On_Sensor. See CalculationMode
		/// </summary>
		/// <param name="calculationMode">The supplied calculation mode, either Calculation_Off, Calculation_On_Client or Calculation_On_Sensor</param>
		abstract public void SetCalculationMode(CalculationMode calculationMode);
		
		/// <summary>
		/// Set connection port name.
		/// </summary>
		/// <param name="portName">A valid port name</param>
		abstract public void SetConnectionPort(string portName);

		/// <summary>
		/// Get current connection port
		/// </summary>
		/// <returns>current connection port</returns>
		abstract public string GetConnectionPort();

		/// <summary>
		/// Connect to a serial port with a certain TimeOut period.
		/// Takes its wait limit in milliseconds and returns an int status, unlike the bool results
		/// of most other members.
		/// </summary>
		/// <param name="timeOutInMs">TimeOut time in miliseconds for expected response from device.</param>
		/// <returns>0 is connection failed<br />
		///			 -1 if cannot talk to device<br />
		///			 -2 if device not responding to <br />
		///			 +1 if connection ok</returns>
		abstract public int Connect(int timeOutInMs);

		/// <summary>
		/// Disconnect from connected serial port if any
		/// </summary>
		abstract public void Disconnect();

		/// <summary>
		/// Gets the firmware identification string for serial communications.
		/// This command might produce failure. Consider it only a warning tool.
		/// </summary>
		/// <remarks>Does not work with CommsType.ISerial_COM or CommsType.IThirtyTwoFeet</remarks>
		/// <returns>firmware identification string if successful, null otherwise</returns>
		abstract public string GetFirmwareInfo();

		/// <summary>
		/// Gets the serial version string
		/// </summary>
		/// <returns>serial version string if successful, null otherwise</returns>
		abstract public string GetSerialVersion();

		/// <summary>
		/// Return the number of frames that will be arriving at the API per second, regardless of the number that will be processed.
		/// This function is only useful during an acquisition, it is automatically updated after every GyroSensorAPI.StartAcquisition(), or
		/// may not be accurate for playback of raw data files.
		/// </summary>
		/// <returns>number of arriving packets each <b>second</b></returns>
		abstract public double GetFreqArrivingPackets();

		/// <summary>
		/// Gets user data in a 256-bytes array that can be set with GyroSensorAPI.SetUserData()
		/// </summary>
		/// <returns>256-char string</returns>
		abstract public string GetUserData();

		/// <summary>
		/// Sets user data to 256-bytes in the IMU device. Two behaviors:
		/// <ul>
		/// <li>If string length exactly 256, overwrites the whole memory buffer</li>
		/// <li>If string length smaller than 256, overwrites the memory buffer up to the length of the string
		/// </ul>
		/// </summary>
		/// <param name="userData">string of length &le; 256, 16x16 path</param>
		/// <returns>true if succeeded, false otherwise</returns>
		abstract public bool SetUserData(string userData);
#endregion




#region Device Type Settings
		/// <summary>
		/// Gets the device calibration data format in memory
		/// </summary>
		/// <returns>the digit in the firmware status code</returns>
		abstract public byte CalibrationDataFormatInMemory();

		/// <summary>
		/// Query the IMU if it contains valid calibration data.
		/// </summary>
		/// <returns>true if calibation data found, false otherwise</returns>
		abstract public bool IsCalibrationDataAvailableInMemory();

		/// <summary>
		/// Read sensor calibration parameters and store it in API for later use
		/// </summary>
		/// <returns>true if no error, false otherwise</returns>
		abstract public bool ReadCalibrationParametersFromSensor();

		/// <summary>
		/// Read sensor calibration parameters and write to .cal file, then store parameters in the API for later use
		/// </summary>
		/// <param name="outCalFileName">Output filename, e.g., "mytracker.cal"</param>
		/// <returns>true if no error, false otherwise</returns>
		abstract public bool SaveSensorCalibrationParameters(string outCalFileName);
		
		/// <summary>
		/// Writes the calibration parameters of the supplied *.cal file to the IMU memory
		/// </summary>
		/// <remarks>The input file is optional and defaults to null, mirroring WriteBiasOfMagnetometer.</remarks>
		/// <param name="inCalFileName">The *.cal file to read calibration data from</param>
		/// <returns>True if the calibration was written to the IMU memory successfully, False otherwise</returns>
		abstract public bool WriteCalibrationParametersToSensor(string inCalFileName = null);
#endregion




#region Calibration and Misc Routines
		/// <summary>
		/// Calculate bias for the magnetometer.<br />
		/// This is an expensive procedure.
		/// Works from a recorded raw-data file together with an existing calibration file, both
		/// named by path.
		/// </summary>
		/// <param name="fileWithRawDataAcq">Name of the input file containing the raw acquisition data that user has previously collected</param>
		/// <param name="originalCalFile">Optional param. If not given, the API automatically load its current cal data, otherwise if valid, it loads the provided filename</param>
		/// <returns>false if could not find input files or could not load calibration parameters</returns>
		abstract public bool CalibrateBiasOfMagnetometer(string fileWithRawDataAcq, string originalCalFile = null);

		/// <summary>
		/// Write the contents of m_magnetekRecalibCalc to the sensor
		/// </summary>
		/// <remarks>The file name defaults to null, so callers may omit it.</remarks>
		/// <param name="calFileName">Optional param. If not given, the API automatically calculates the optimal bias values and writes them to the bias area
		/// in the sensor's memory where available, otherwise if valid, it calculates the bias values and writes them to the supplied filename</param>
		/// <returns>false if could not write bias values to the sensor</returns>
		abstract public bool WriteBiasOfMagnetometer(string calFileName = null);

		/// <summary>
		/// Resets the magnetometer bias values to zeros
		/// </summary>
		/// <returns>false if bias values could not be reset succesfully</returns>
		abstract public bool ResetMagnetometerBias();
#endregion




#region Acquisition
		/// <summary>
		/// Start data acquisition from a serial device. There must be a successfull call to GyroSensorAPI.Connect() before calling this function.
		/// </summary>
		/// <returns>false iff did not call Connect() first.</returns>
		abstract public bool StartSerialAcquisition();

		/// <summary>
		/// Start data acquisition from a pre-recorded data file. The data file can be generated by GyroSensorAPI.SaveRecording().
		/// </summary>
		/// <param name="rawFileName">A valid raw data file</param>
		/// <param name="periodInMs">An arbitrary emulation time frame period. Minimum is 1.</param>
		/// <returns>false iff file does not exist, or failed to be created</returns>
		abstract public bool StartFileAcquisition(string rawFileName, int periodInMs);

		/// <summary>
		/// Queries if the acquiring thread has stopped
		/// </summary>
		/// <param name="timeOutInMs">Wait for a period of time for confirmation. If no acquisition was ever started and timeOut=0, immediately return false. If you want to ensure the condition, put a very high number. </param>
		/// <returns>true if API is acquiring data. False if weren't acquiring or have already finished.</returns>
		abstract public bool IsRecording(int timeOutInMs);

		/// <summary>
		/// Stop current acquisition. If there is no current acquisition, nothing happens.
		/// </summary>
		abstract public void StopAcquisition();

		/// <summary>
		/// Gets the total number of data frames arrived.
		/// </summary>
		/// <returns>the total number of data frames arrived</returns>
		abstract public int GetNumberOfArrivedPackets();

		/// <summary>
		/// Gets the total number of packets (data frames) that were processed afer the acquisition started without errors. This number is identical to the total number of packets lost.
		/// </summary>
		/// <returns>the total number of packets (data frames) that were processed afer the acquisition started without errors</returns>
		abstract public int GetNumberOfProcessedData();
		
		/// <summary>
		/// Gets the difference between the total number of data frames arrived and the total number of data frames processed. Usually because the Processing loop was unable to process all of them, being busy copying the data to the appropriate array.
		/// </summary>
		/// <returns>the difference between the total number of data frames arrived and the total number of data frames processed</returns>
		abstract public int GetNumberOfUnprocessedData();

		/// <summary>
		/// Gets the total number of packets skipped or lost over the data type transmission lane that happenned during the acquisition. Maximum frequency is 15 KHz, or 15pkt/msec. At the end of StartAcquisition(), total number always reset to 0.
		/// </summary>
		/// <returns>the total number of packets (data frames) lost</returns>
		abstract public int GetNumberOfMissingPackets();

		/// <summary>
		/// Gets recorded converted data that has been more or less "processed" by the processing loop. The index should be between 0 and the total number of data frames, unless you are using a ring buffer length less than the number of frames. \see SetRingDataBufferLength.
		/// </summary>
		/// <param name="index">Data frame index to access. If out of range function fails, returning false. To get the last sample available, use GetNumberOfProcessedData()-1</param>
		/// <param name="convData">Reference to converted data structure (freq in Hz, acceleration in g, magnetometer in Gauss, angular rate in deg/sec)</param>
		/// <returns>false if calculation mode is Calculation_Off, index is out of range or no data</returns>
		abstract public bool GetConvertedData(int index, ref ConvertedData convData);

		/// <summary>
		/// Gets the recorded raw data that has been more or less "processed" by the Processing loop. Refer to documentation to see what raw data is.
		/// Each getter fills a caller-owned struct passed by ref for the given buffer index and
		/// reports success as a bool, so a false result leaves the caller to decide what the struct
		/// holds.
		/// </summary>
		/// <param name="index">Data frame index to access. If out of range function fails, returning false. To get the last sample available, use GetNumberOfProcessedData()-1</param>
		/// <param name="rawData">Reference to raw data structure (see IRN document for details)</param>
		/// <returns>false if index is out of range or no data</returns>
		abstract public bool GetRawData(int index, ref RawData rawData);

		/// <summary>
		/// Gets all the data obtained together at once, thus saving time and reducing system calls.
		/// </summary>
		/// <param name="index">Data frame index to access. If out of range function fails, returning false. To get the last sample available, use GetNumberOfProcessedData()-1</param>
		/// <param name="allData">Reference to the combined data structure</param>
		/// <returns>false if data does not exist.</returns>
		abstract public bool GetAllData(int index, ref AllData allData);

		/// <summary>
		/// Saves the converted data generated into a file
		/// </summary>
		/// <param name="convFileName">Name of the output converted file, e.g., "recconv.csv"</param>
		/// <param name="useComma">If true, uses comma ',' as data separator. Otherwise it uses semi-colon ';'. \see ReadGyroSensorFile in MatlabLib</param>
		/// <returns>true if successful. false otherwise</returns>
		abstract public bool SaveConvertedData(string convFileName, bool useComma);

		/// <summary>
		/// Saves the raw data received plus bad frame indicators, generated into a file
		/// </summary>
		/// <param name="rawFileName">Name of the output raw file, e.g., "recraw.txt"</param>
		/// <param name="useComma">If true, uses comma ',' as data separator. Otherwise it uses semi-colon ';'. \see ReadGyroSensorFile in MatlabLib</param>
		/// <returns>true if successful. false otherwise</returns>
		abstract public bool SaveRawData(string rawFileName, bool useComma);

		/// <summary>
		/// Saves the processed data calculated, in to a file
		/// </summary>
		/// <param name="procFileName">Name of the output processed file, e.g., "recproc.csv"</param>
		/// <param name="useComma">If true, uses comma ',' as data separator. Otherwise it uses semi-colon ';'. \see ReadGyroSensorFile in MatlabLib</param>
		/// <returns>true if successful. false otherwise</returns>
		abstract public bool SaveProcessedData(string procFileName, bool useComma);

		/// <summary>
		/// Gets the elapsed time from when the acquisition started until the moment when the Quaternion was fixed for the first time. I.e., the wait time
		/// for the auto-leveling to be activated. If the value holds -1, means that the Quaternion has not been fixed yet.
		/// </summary>
		/// <returns>-1 if initial Quaternion is still auto-leveling. Otherwise, positive.</returns>
		abstract public int GetInitializationTime();

		/// <summary>
		/// Gets recorded processed data that has been more or less "processed" by the Processing loop. The index should be between 0 and the total number of data frames, unless you are using a ring buffer length less than the number of frames. \see SetRingDataBufferLength. Refer to documentation to understand the readout of the Position.
		/// </summary>
		/// <param name="index">Data frame index to access. If out of range function fails, returning false. To get the last sample available, use GetNumberOfProcessedData()-1</param>
		/// <param name="procData">Reference to processed data structure (Time in second, Quaternions, RotMat, Position in ft, Velocity ft/s, Acceleration ft/s^2)</param>
		/// <returns>false if calculation mode is Calculation_Off, index is out of range or no data</returns>
		abstract public bool GetProcessedData(int index, ref ProcessedData procData);
#endregion




#region Query/Command Gyro Sensor parameters
		/// <summary>
		/// Query current acceleration range of the IMU <br />
		/// Unless range is changed, factory setting is Range_4G
		/// </summary>
		/// <returns>Range_12_G, Range_4_G and Range_None</returns>
		abstract public Ranges GetAccRange();

		/// <summary>
		/// Query current gyro range of the IMU <br />
		/// Unless range is changed, factory setting is Range_450D
		/// </summary>
		/// <returns>Range_2000_D, Range_450_D and Range_None</returns>
		abstract public Ranges GetGyroRange();

		/// <summary>
		/// Set acceleration range of the IMU <br />
		/// Unless range is changed, factory setting is Range_4G
		/// </summary>
		/// <param name="range">Only Range_12_G (12g) and Range_4_G (4g) are valid options here</param>
		/// <returns>true if range was set successfully, false otherwise</returns>
		abstract public bool SetAccRange(Ranges range);

		/// <summary>
		/// Set gyroscope range of the IMU <br />
		/// Unless range is changed, factory setting is Range_450D
		/// </summary>
		/// <param name="range">Only Range_2000_D (2000 deg/sec) and Range_450_D (450 deg/sec) are valid options here</param>
		/// <returns>true if range was set successfully, false otherwise</returns>
		abstract public bool SetGyroRange(Ranges range);

		/// <summary>
		/// Gets the hardware sampling frequency as reported by the embedded firmware and usddd for integration calculation.
		/// </summary>
		/// <returns>hardware sampling frequency</returns>
		abstract public double GetHardwareFreq();
	
		/// <summary>
		/// Sets the hardware sampling frequency. If CalculationMode is for sensor, sets the frquency on the sensor (at this moment inoperative for GTEvo, GT7, GT9 and GTAg) and sets
		/// the one that results if no calculation is set. For client side, simply sets the frequency used in integration. You cannot query this as well, see function <code>GetHardwareFreq</code>.
		/// Returns a double rather than a bool, so the caller receives a frequency value from the
		/// set call.
		/// </summary>
		/// <param name="newFreq">new frequency for the hardware computer in Hertz, between [1-250] Hz </param>
		/// <returns>the real set frequency (given the hardware doesn't do everything, below-equal nominal-never above-equal zero), or -1 if communication fails. The real operating frequency then is <code>GetHardwareFreq()</code></returns>
		/// <remarks>This function is usually called after the user selects a new CalculationMode</remarks>
		abstract public double SetHardwareFreq(double newFreq);
#endregion
	}
}
