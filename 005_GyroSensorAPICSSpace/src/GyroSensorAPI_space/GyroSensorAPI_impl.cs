using System;
using System.Text;
using System.Threading;
using System.Collections;
using System.IO;
using System.Globalization;
using InTheHand.Net;

namespace GyroSensorAPI_space
{
	/// <summary>
	/// The API runs one acquisition thread that fills a queue and one processing thread that drains
	/// it into two ring buffers of m_ringDataBufferSizeInFrames slots. Readers lock a buffer's
	/// SyncRoot while copying a slot.
	/// </summary>
	internal class GyroSensorAPI_Impl : GyroSensorAPI
	{
#region My Variables
		/// * Raw File Name that I want to acquire (only for the raw file type acquisition)
		protected string m_rawInputFile;

		/// * Raw File Acquisition period in milliseconds
		protected int m_rawInputFilePeriodInMs;

		/// * Connection Port Name
		protected string m_portName;

		/// * Baud rate of the connection
		protected int m_baudRate;

		/// * Queue containing raw data, before being processed in the correct data structure
		protected Queue m_serialDataNonProcQueue;

		//* List containing processed raw data. It is synchronized, to avoid data corruption while copying.
		protected ArrayList m_serialDataProcList;

		/// * List containing processed data. It is synchronized, to avoid data corruption while copying.
		protected ArrayList m_procDataList;

		/// * Parameter to set the buffer size in the ArrayList
		protected int m_ringDataBufferSizeInFrames;

		/// Calculation mode (shortcut for calculation type)
		protected CalculationMode m_calculationMode;

		/// * How many frames I processed
		protected int m_nProcessedFrames;

		/// * How many frames have arrived
		protected int m_nArrivedPackets;

		/// * Approximate frequency of the arriving packets
		protected double m_freqArrivingPackets;

		/// * How many packets I skipped, and therefore lost
		protected int m_missingPackets;

		/// * Manual Reset event to stop the acquisition both for raw and processing loop
		protected ManualResetEvent m_stopAcquisition;

		/// * The name of the last packet ID processed (not in any chronological meaning, but in the "packet" that
		/// is chronological actually)

		protected int m_lastPacketUniqueID;

		/// * True == Use the starting position a zero frame of reference for the integration

		protected bool m_useInitPosAsZeroRef;
	
		/// * Hardware frequency
		protected double m_nominalHardwareFreq;

		/// * Bias of magnetometers
		protected GyroSensorAPI_CS_Space.CalibrationData m_calibData;

		/// * Initialization Time, in ms
		protected int m_initializationTime;

		/// * Computation that should be done if someone wants processed data. I.e., bias removal for gyroscope and magnetometer.
		protected GyroSensorAPI_CS_Space.GyroCalculator_Base m_gyroCalculator;

		/// * Thread to read serial port and process it
		protected Thread m_rawAcquisitionThread;

		/// * Thread to read raw and convert it
		protected Thread m_rawProcessingThread;

		/// * Manual Reset Event to wake up processing thread whenever a fresh data comes in
		protected ManualResetEvent m_messageForProcessingThread;

		/// <summary>
		/// m_commsType must be set before Connect and before acquisition start, because both read
		/// it to pick protocol and converter classes.
		/// </summary>
		protected CommsType m_commsType;

		/// * Physical hardware connections and communications
		protected GyroSensorAPI_CS_Space.DeviceComms_Base m_deviceComms;

		/// * Serial ID of the GTD connected
		protected string m_serialID;

		/// * Firmware Information String
		protected string m_firmwareInfo;

		/// <summary>
		/// This caches the calibration format byte read from device memory address 50. Disconnect
		/// sets it to -1.
		/// </summary>
		protected int m_memoryCalibrationFormat;

		/// * Temporary buffer so that it doesn't have to be initialized every time there is a new sample
		GyroSensorAPI_CS_Space.ProcessedFrameData t_processedFrameData;

		/// * Magnet realtime recalibration calculator
		GyroSensorAPI_CS_Space.MagnetRecalibCalc m_magnetRecalibCalc;
#endregion




#region Magnet Rebias
/// <summary>
/// This computes new magnetometer calibration from a recorded raw file but writes nothing.
/// WriteBiasOfMagnetometer consumes the result later.
/// </summary>
public override bool CalibrateBiasOfMagnetometer(string fileWithRawDataAcq, string originalCalFile = null)
{
	// The previous result is cleared first, so a failed recalibration leaves nothing for
	// WriteBiasOfMagnetometer to write.
	m_magnetRecalibCalc = null;

	GyroSensorAPI_CS_Space.MagnetRecalibCalc t_magnetRecalibCalc = new GyroSensorAPI_CS_Space.MagnetRecalibCalc();
	GyroSensorAPI_CS_Space.CalibrationData t_calibData = new GyroSensorAPI_CS_Space.CalibrationData();

	// With no file given, the base calibration is read from the connected device, which therefore
	// must be connected.
	if (originalCalFile != null)
	{
		if (!t_calibData.LoadFromFile(originalCalFile))
			return false;
	}
	else
	{
		if (!ReadCalibrationParametersFromSensor(t_calibData))
			return false;
	}

	if (!t_magnetRecalibCalc.CalculateRecalibration(fileWithRawDataAcq, ref t_calibData))
		return false;

	// The result is stored only after every step succeeded.
	m_magnetRecalibCalc = t_magnetRecalibCalc;

	return true;
}

/// <summary>
/// This requires a prior successful CalibrateBiasOfMagnetometer; otherwise it returns false without
/// touching the file or the device.
/// </summary>
public override bool WriteBiasOfMagnetometer(string calFileName = null)
{
	if (m_magnetRecalibCalc == null)
		return false;

	GyroSensorAPI_CS_Space.CalibrationData t_calibData = new GyroSensorAPI_CS_Space.CalibrationData(m_magnetRecalibCalc.GetNewCalibration());

	// With a file name, the new calibration goes to that file only and the device is not written.
	if (calFileName != null)
		return t_calibData.SaveToFile(calFileName);

	// The hard iron bias is written only when the device's current memory format can hold it.
	if (!GyroSensorAPI_CS_Space.CalibrationData.CouldHaveHardIronParameters((int)CalibrationDataFormatInMemory()))
		return false;

	// The chained && stops at the first failed write, so a failure can leave only some axes
	// written.
	bool ret = true;
	GyroSensorAPI_CS_Space.Vect3 t_vec;
	t_vec = t_calibData.Get_HardIronMagnetBias();
	// These three consecutive 4-byte floats sit at device addresses 253, 257 and 261. In the
	// format 6 layout these are the addresses of buffer offsets 203..211 relative to address 50.
	ret = ret && m_deviceComms.WriteMemoryFloat(253, (float)(t_vec.m_x));
	ret = ret && m_deviceComms.WriteMemoryFloat(257, (float)(t_vec.m_y));
	ret = ret && m_deviceComms.WriteMemoryFloat(261, (float)(t_vec.m_z));

	return ret;

}

/// <summary>
/// This writes zero to the same three float addresses WriteBiasOfMagnetometer uses.
/// </summary>
public override bool ResetMagnetometerBias()
{
	if (!GyroSensorAPI_CS_Space.CalibrationData.CouldHaveHardIronParameters((int)CalibrationDataFormatInMemory()))
		return false;

	bool ret = true;
	ret = ret && m_deviceComms.WriteMemoryFloat(253, 0.0f);
	ret = ret && m_deviceComms.WriteMemoryFloat(257, 0.0f);
	ret = ret && m_deviceComms.WriteMemoryFloat(261, 0.0f);

	return ret;
}
#endregion

#region Raw and Processed Data Manipulation
		/// <summary>
		/// Converts a raw data into a calibrated raw data. Uses bias for gyroscope, accelerometer, and magnetometer as well, and
		/// New magnetometer calibration
		/// </summary>
		/// <param name="newRawData">New raw data</param>
		/// <param name="convData">1 packet of converted data that gets updated</param>
		private void ProcessRawData(ref GyroSensorAPI_CS_Space.RawFrameData newRawData, ref GyroSensorAPI_CS_Space.ConvertedFrameData convData)
		{
			// The conversion uses m_nominalHardwareFreq, so it must be current. Connect and
			// SetHardwareFreq update it.
			m_calibData.Convert(ref newRawData, ref convData, m_nominalHardwareFreq);
		}

		/// <summary>
		/// Save raw data into a .txt file.
		/// </summary>
		/// <param name="rawFileName">name of the output raw file</param>
		/// <param name="useComma">True for comma as separator, false for semicolon</param>
		/// <returns>true if nothing wrong happened with file operations, false otherwise.</returns>
		public override bool SaveRawData(string rawFileName, bool useComma)
		{
			try
			{
				// A new StreamWriter truncates any existing file with this name.
				System.IO.StreamWriter rawOutputFile = new System.IO.StreamWriter(rawFileName);
				int lastIdx = GetNumberOfProcessedData();
				// Only the last ring-length frames still exist. With a 150000-frame ring and
				// 160000 processed frames, rows 10000..159999 are written, at slot i % 150000.
				int firstIdx = Math.Max(0, GetNumberOfProcessedData() - m_ringDataBufferSizeInFrames);

				// Eleven fields are written per row. The count comes first and the cycle and
				// unique ID are left out, matching the 11 columns FileAcquisitionLoop reads back.
				string lineFormat = null;
				if (useComma)
					lineFormat = "{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10},";
				else
					lineFormat = "{0}; {1}; {2}; {3}; {4}; {5}; {6}; {7}; {8}; {9}; {10};";

				GyroSensorAPI_CS_Space.RawFrameData rawFrame;
				for (int i=firstIdx; i<lastIdx; i++)
				{
					// The slot is read without locking m_serialDataProcList, so saving while
					// acquiring can read a slot as it is overwritten.
					rawFrame = (GyroSensorAPI_CS_Space.RawFrameData)m_serialDataProcList[i % m_ringDataBufferSizeInFrames];
					rawOutputFile.WriteLine(lineFormat, rawFrame.m_count,
						rawFrame.m_accX, rawFrame.m_accY, rawFrame.m_accZ,
						rawFrame.m_magX, rawFrame.m_magY, rawFrame.m_magZ,
						rawFrame.m_gyroX, rawFrame.m_gyroY, rawFrame.m_gyroZ,
						rawFrame.m_temp);
				}

				rawOutputFile.Close();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Saves all the converted data into a .csv file. Requires that calculation mode is not Calculation_Off. The first column indicates the frequency.
		/// </summary>
		/// <param name="convFileName">Output CSV filename </param>
		/// <param name="useComma">True for comma as separator, false for semicolon</param>
		/// <returns>true if successful</returns>
		public override bool SaveConvertedData(string convFileName, bool useComma)
		{
			if (m_calculationMode == CalculationMode.Calculation_Off)
				return false;

			try
			{
				// A fixed "." decimal separator keeps numbers from clashing with a comma field
				// separator under cultures that use a decimal comma.
				NumberFormatInfo numberFormat = new NumberFormatInfo();
				numberFormat.NumberDecimalSeparator = ".";

				System.IO.StreamWriter convOutputFile = new System.IO.StreamWriter(convFileName);
				ConvertedData convData = new ConvertedData();

				int lastIdx = GetNumberOfProcessedData();
				int firstIdx = Math.Max(0, GetNumberOfProcessedData() - m_ringDataBufferSizeInFrames);

				string lineFormat = null;
				if (useComma)
					lineFormat = "{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10},";
				else
					lineFormat = "{0}; {1}; {2}; {3}; {4}; {5}; {6}; {7}; {8}; {9}; {10};";

				for (int i=firstIdx; i<lastIdx; i++)
				{
					// GetConvertedData applies its own modulo, so passing i % ring gives the same
					// slot.
					GetConvertedData(i % m_ringDataBufferSizeInFrames, ref convData);
					// freq comes first, then acc, mag, gyro as X,Y,Z triples, then temperature.
					string line = string.Format(numberFormat, lineFormat, convData.m_freq,
						convData.m_accX, convData.m_accY, convData.m_accZ,
						convData.m_magX, convData.m_magY, convData.m_magZ,
						convData.m_gyroX, convData.m_gyroY, convData.m_gyroZ,
						convData.m_temp);
					convOutputFile.WriteLine(line);
				}

				convOutputFile.Close();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Saves all the processed data into a .csv file. Which is floating-point processed information. Also, requires that calculation mode is not Calculation_Off.
		/// </summary>
		/// <param name="procFileName">Output CSV filename </param>
		/// <param name="useComma">True for comma as separator, false for semicolon</param>
		/// <returns>True if successful</returns>
		public override bool SaveProcessedData(string procFileName, bool useComma)
		{
			if (m_calculationMode == CalculationMode.Calculation_Off)
				return false;

			try
			{
				// A fixed "." decimal separator keeps numbers from clashing with a comma field
				// separator under cultures that use a decimal comma.
				NumberFormatInfo numberFormat = new NumberFormatInfo();
				numberFormat.NumberDecimalSeparator = ".";

				System.IO.StreamWriter procOutputFile = new System.IO.StreamWriter(procFileName);
				GyroSensorAPI_CS_Space.ProcessedFrameData procFrame;

				int lastIdx = GetNumberOfProcessedData();
				int firstIdx = Math.Max(0, GetNumberOfProcessedData() - m_ringDataBufferSizeInFrames);

				string lineFormat = null;
				if (useComma)
					lineFormat = "{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16}, {17}, {18}, {19}, {20},";
				else
					lineFormat = "{0}; {1}; {2}; {3}; {4}; {5}; {6}; {7}; {8}; {9}; {10}; {11}; {12}; {13}; {14}; {15}; {16}; {17}; {18}; {19}; {20};";

				for (int i=firstIdx; i<lastIdx; i++)
				{
					procFrame = (GyroSensorAPI_CS_Space.ProcessedFrameData)m_procDataList[i % m_ringDataBufferSizeInFrames];
					// The column order differs from ProcessedData. It runs time, quaternion, the
					// _AM quaternion, gyro-converted acceleration, position, velocity, then global
					// acceleration, 21 fields in all.
					string line = string.Format(numberFormat, lineFormat, procFrame.m_time,
						procFrame.m_quaternion.m_w, procFrame.m_quaternion.m_x, procFrame.m_quaternion.m_y, procFrame.m_quaternion.m_z,
						procFrame.m_quaternion_AM.m_w, procFrame.m_quaternion_AM.m_x, procFrame.m_quaternion_AM.m_y, procFrame.m_quaternion_AM.m_z,
						procFrame.m_gyroAccConv.m_x, procFrame.m_gyroAccConv.m_y, procFrame.m_gyroAccConv.m_z,
						procFrame.m_globalPos.m_x, procFrame.m_globalPos.m_y, procFrame.m_globalPos.m_z,
						procFrame.m_globalVel.m_x, procFrame.m_globalVel.m_y, procFrame.m_globalVel.m_z,
						procFrame.m_globalAcc.m_x, procFrame.m_globalAcc.m_y, procFrame.m_globalAcc.m_z);
					procOutputFile.WriteLine(line);
				}

				procOutputFile.Close();
				return true;
			}
			catch
			{
				return false;
			}
		}

		public override int GetNumberOfMissingPackets()
		{
			return m_missingPackets;
		}

		/// <summary>
		/// Gets the total number of packets processed. This number is never reset unless you call
		/// GyroSensorAPI.StartAcquisition().
		/// </summary>
		/// <returns>Total number of packets processed</returns>
		public override int GetNumberOfProcessedData()
		{
			// This counts only frames stored in the ring. It keeps growing past the ring length,
			// so callers index modulo the ring size.
			return m_nProcessedFrames;
		}

		/// <summary>
		/// Returns the total number of arrived packets minus the total number of processed packets, less a margin of 49. Negative values are overwritten as zero
		/// </summary>
		/// <returns>Total number of arrived packets minus the total number of processed packets and the margin. Or 0.</returns>
		public override int GetNumberOfUnprocessedData()
		{
			// 49 frames of lag are tolerated before reporting. For example, 200 arrived and 100
			// processed gives 51.
			int unprocessed = m_nArrivedPackets - m_nProcessedFrames - 49;
			if (unprocessed < 0)
				return 0;

			return unprocessed;
		}

		/// <summary>
		/// Gets how many packets arrived so far, regardless of the amount processed. To check the number of packets processed, GetNumberOfProcessedData().
		/// This number resets after every call to GyroSensorAPI.StartAcquisition().
		/// </summary>
		/// <returns>Total number of packets that arrived so</returns>
		public override int GetNumberOfArrivedPackets()
		{
			return m_nArrivedPackets;
		}

		/// <summary>
		/// This is updated every 2 seconds' worth of packets by the serial loop and stays 0 during
		/// file replay.
		/// </summary>
		public override double GetFreqArrivingPackets()
		{
			return m_freqArrivingPackets;
		}

		/// <summary>
		/// Gets the converted data of the specified packet ID
		/// </summary>
		/// <param name="index">Packet ID. Negative for the latest packet digested. Otherwise, must be from 0 -> GyroSensorAPI.GetNumberOfProcessedData() - 1</param>
		/// <param name="freq">Current frequency sampling</param>
		/// <param name="acc">Converted Acceleration in X, Y, Z axes. Unit is g = 9.8 m/s2</param>
		/// <param name="mag">Converted Magnet in X, Y, Z axes. Unit is Gauss</param>
		/// <param name="gyro">Converted Angular Rate in X, Y, Z axes. Unit is Deg/Sec</param>
		/// <param name="temp">Temperature in Celsicus</param>
		/// <returns>true if there are no errors in the acquisition, and index is within range. False if calculation mode is Off, index is out of range or no arrived data</returns>
		public bool GetConvertedFrameData(int index, ref double freq, double[] acc, double[] mag, double[] gyro, ref double temp)
		{
			if (m_calculationMode == CalculationMode.Calculation_Off)
				return false;

			// A negative index means the newest frame.
			if (index < 0)
				index = GetNumberOfProcessedData() - 1;

			// A negative index with no frames still resolves below zero and fails here.
			if (index < 0)
				return false;

			// Indices below the ring start are not rejected. They map to slots already overwritten
			// by newer frames.
			if (index >= GetNumberOfProcessedData())
				return false;

			// We need to protect the list from accessing while writing
			lock(m_serialDataProcList.SyncRoot)
			{
				GyroSensorAPI_CS_Space.RawFrameData rawFrame = (GyroSensorAPI_CS_Space.RawFrameData)m_serialDataProcList[index % m_ringDataBufferSizeInFrames];
				GyroSensorAPI_CS_Space.ConvertedFrameData convFrame = new GyroSensorAPI_CS_Space.ConvertedFrameData();

				m_calibData.Convert(ref rawFrame, ref convFrame, m_nominalHardwareFreq);

				acc[0] = convFrame.m_acc.m_x;
				acc[1] = convFrame.m_acc.m_y;
				acc[2] = convFrame.m_acc.m_z;

				mag[0] = convFrame.m_mag.m_x;
				mag[1] = convFrame.m_mag.m_y;
				mag[2] = convFrame.m_mag.m_z;

				gyro[0] = convFrame.m_gyro.m_x;
				gyro[1] = convFrame.m_gyro.m_y;
				gyro[2] = convFrame.m_gyro.m_z;

				temp = convFrame.m_temp;
				freq = convFrame.m_freq;
			}

			return true;
		}

		public override bool GetRawData(int index, ref RawData rawData)
		{
			if (index < 0)
				index = GetNumberOfProcessedData() - 1;

			if (index < 0)
				index = 0;

			if (index >= GetNumberOfProcessedData())
				return false;

			GyroSensorAPI_CS_Space.RawFrameData rawFrame = (GyroSensorAPI_CS_Space.RawFrameData)m_serialDataProcList[index % m_ringDataBufferSizeInFrames];

			rawData.m_cycle		= rawFrame.m_cycle;
			rawData.m_count		= rawFrame.m_count;
			rawData.m_accX		= rawFrame.m_accX;
			rawData.m_accY		= rawFrame.m_accY;
			rawData.m_accZ		= rawFrame.m_accZ;
			rawData.m_magX		= rawFrame.m_magX;
			rawData.m_magY		= rawFrame.m_magY;
			rawData.m_magZ		= rawFrame.m_magZ;
			rawData.m_gyroX		= rawFrame.m_gyroX;
			rawData.m_gyroY		= rawFrame.m_gyroY;
			rawData.m_gyroZ		= rawFrame.m_gyroZ;
			rawData.m_temp		= rawFrame.m_temp;
			rawData.m_uniqueID	= rawFrame.m_uniqueID;

			return true;
		}

		/// <summary>
		/// Unlike the interface text, converted data is only available in Calculation_On_Client;
		/// on-sensor mode stores no raw frames to convert.
		/// </summary>
		public override bool GetConvertedData(int index, ref ConvertedData convData)
		{
			if (m_calculationMode != CalculationMode.Calculation_On_Client)
				return false;

			double[] acc = new double[3];
			double[] mag = new double[3];
			double[] gyro = new double[3];

			if (!GetConvertedFrameData(index, ref convData.m_freq, acc, mag, gyro, ref convData.m_temp))
				return false;

			convData.m_accX = acc[0];
			convData.m_accY = acc[1];
			convData.m_accZ = acc[2];

			convData.m_magX = mag[0];
			convData.m_magY = mag[1];
			convData.m_magZ = mag[2];

			convData.m_gyroX = gyro[0];
			convData.m_gyroY = gyro[1];
			convData.m_gyroZ = gyro[2];

			acc = null;
			mag = null;
			gyro = null;

			return true;
		}

		/// <summary>
		/// Gets the processed data of the specified packet. GetNumberOfProcessedData gives the total number of elements in the ring buffer. If the index specified
		/// is out of bounds, the data is not copied.
		/// </summary>
		/// <param name="index">Packet ID, or negative to get the latest packet</param>
		/// <param name="procData">Processed data structure where to copy data. Modified by the function.</param>
		/// <returns>true if there are no errors or index is within range, false otherwise.</returns>
		public override bool GetProcessedData(int index, ref ProcessedData procData)
		{
			// Like the other getters, this accepts a negative index for the newest frame and fails
			// on an empty buffer.
			if (m_calculationMode == CalculationMode.Calculation_Off)
				return false;

			if (index < 0)
				index = GetNumberOfProcessedData() - 1;

			if (index < 0)
				return false;

			if (index >= GetNumberOfProcessedData())
				return false;

			lock(m_procDataList.SyncRoot)
			{
				GyroSensorAPI_CS_Space.ProcessedFrameData procFrame = (GyroSensorAPI_CS_Space.ProcessedFrameData)m_procDataList[index % m_ringDataBufferSizeInFrames];
				// The rotation matrix is derived from the stored quaternion on every call instead
				// of being kept in the ring.
				GyroSensorAPI_CS_Space.Mat33 rotMat = GyroSensorAPI_CS_Space.MathTypeConversion.QuaternionToMat33(ref procFrame.m_quaternion);

				procData.m_time = procFrame.m_time;

				procData.m_quatW = procFrame.m_quaternion.m_w;
				procData.m_quatX = procFrame.m_quaternion.m_x;
				procData.m_quatY = procFrame.m_quaternion.m_y;
				procData.m_quatZ = procFrame.m_quaternion.m_z;

				procData.m_rotMat00 = rotMat[0, 0];
				procData.m_rotMat01 = rotMat[0, 1];
				procData.m_rotMat02 = rotMat[0, 2];
				procData.m_rotMat10 = rotMat[1, 0];
				procData.m_rotMat11 = rotMat[1, 1];
				procData.m_rotMat12 = rotMat[1, 2];
				procData.m_rotMat20 = rotMat[2, 0];
				procData.m_rotMat21 = rotMat[2, 1];
				procData.m_rotMat22 = rotMat[2, 2];

				procData.m_gyroConvAccX = procFrame.m_gyroAccConv.m_x;
				procData.m_gyroConvAccY = procFrame.m_gyroAccConv.m_y;
				procData.m_gyroConvAccZ = procFrame.m_gyroAccConv.m_z;

				procData.m_globalAccX = procFrame.m_globalAcc.m_x;
				procData.m_globalAccY = procFrame.m_globalAcc.m_y;
				procData.m_globalAccZ = procFrame.m_globalAcc.m_z;

				procData.m_globalVelX = procFrame.m_globalVel.m_x;
				procData.m_globalVelY = procFrame.m_globalVel.m_y;
				procData.m_globalVelZ = procFrame.m_globalVel.m_z;

				procData.m_globalPosX = procFrame.m_globalPos.m_x;
				procData.m_globalPosY = procFrame.m_globalPos.m_y;
				procData.m_globalPosZ = procFrame.m_globalPos.m_z;
			}

			return true;
		}

		public override int GetInitializationTime()
		{
			return m_initializationTime;
		}

		/// <summary>
		/// Gets all the data at once
		/// </summary>
		/// <param name="index">Packet ID or -1 to get the latest packet</param>
		/// <param name="allData">Array with all the information to copy</param>
		/// <returns>true if everything was fine, false otherwise</returns>
		public override bool GetAllData(int index, ref AllData allData)
		{
			if (m_calculationMode == CalculationMode.Calculation_Off)
				return false;

			if (index < 0)
				index = GetNumberOfProcessedData() - 1;

			if (index < 0)
				return false;

			if (index >= GetNumberOfProcessedData())
				return false;

			RawData rawData = new RawData();
			ConvertedData convData = new ConvertedData();
			ProcessedData procData = new ProcessedData();

			if (!GetRawData(index, ref rawData))
				return false;

			if (!GetConvertedData(index, ref convData))
				return false;

			if (!GetProcessedData(index, ref procData))
				return false;

			allData.m_raw_count		= rawData.m_count;
			allData.m_raw_cycle		= rawData.m_cycle;
			allData.m_raw_accX		= rawData.m_accX;
			allData.m_raw_accY		= rawData.m_accY;
			allData.m_raw_accZ		= rawData.m_accZ;
			allData.m_raw_magX		= rawData.m_magX;
			allData.m_raw_magY		= rawData.m_magY;
			allData.m_raw_magZ		= rawData.m_magZ;
			allData.m_raw_gyroX		= rawData.m_gyroX;
			allData.m_raw_gyroY		= rawData.m_gyroY;
			allData.m_raw_gyroZ		= rawData.m_gyroZ;
			allData.m_raw_temp		= rawData.m_temp;
			allData.m_raw_uniqueID	= rawData.m_uniqueID;

			allData.m_conv_freq		= convData.m_freq;
			allData.m_conv_accX		= convData.m_accX;
			allData.m_conv_accY		= convData.m_accY;
			allData.m_conv_accZ		= convData.m_accZ;
			allData.m_conv_magX		= convData.m_magX;
			allData.m_conv_magY		= convData.m_magY;
			allData.m_conv_magZ		= convData.m_magZ;
			allData.m_conv_gyroX	= convData.m_gyroX;
			allData.m_conv_gyroY	= convData.m_gyroY;
			allData.m_conv_gyroZ	= convData.m_gyroZ;
			allData.m_conv_temp		= convData.m_temp;

			allData.m_proc_time		= procData.m_time;
			allData.m_proc_quatW	= procData.m_quatW;
			allData.m_proc_quatX	= procData.m_quatX;
			allData.m_proc_quatY	= procData.m_quatY;
			allData.m_proc_quatZ	= procData.m_quatZ;

			allData.m_proc_rotMat00	= procData.m_rotMat00;
			allData.m_proc_rotMat01	= procData.m_rotMat01;
			allData.m_proc_rotMat02	= procData.m_rotMat02;
			allData.m_proc_rotMat10	= procData.m_rotMat10;
			allData.m_proc_rotMat11	= procData.m_rotMat11;
			allData.m_proc_rotMat12	= procData.m_rotMat12;
			allData.m_proc_rotMat20	= procData.m_rotMat20;
			allData.m_proc_rotMat21	= procData.m_rotMat21;
			allData.m_proc_rotMat22	= procData.m_rotMat22;

			allData.m_proc_gyroConvAccX	= procData.m_gyroConvAccX;
			allData.m_proc_gyroConvAccY	= procData.m_gyroConvAccY;
			allData.m_proc_gyroConvAccZ	= procData.m_gyroConvAccZ;

			allData.m_proc_globalVelX	= procData.m_globalVelX;
			allData.m_proc_globalVelY	= procData.m_globalVelY;
			allData.m_proc_globalVelZ	= procData.m_globalVelZ;

			allData.m_proc_globalPosX	= procData.m_globalPosX;
			allData.m_proc_globalPosY	= procData.m_globalPosY;
			allData.m_proc_globalPosZ	= procData.m_globalPosZ;

			allData.m_proc_globalAccX	= procData.m_globalAccX;
			allData.m_proc_globalAccY	= procData.m_globalAccY;
			allData.m_proc_globalAccZ	= procData.m_globalAccZ;

			return true;
		}
#endregion


#region Constructor - Destructor
		/// <summary>
		/// Initialize data structures, as well as semaphores
		/// </summary>
		public GyroSensorAPI_Impl()
		{
			m_rawInputFile = null;
			m_rawInputFilePeriodInMs = 0;

			m_serialDataNonProcQueue = null;
			m_serialDataProcList = null;
			m_procDataList = null;

			m_rawAcquisitionThread = null;
			m_rawProcessingThread = null;
			m_stopAcquisition = new ManualResetEvent(false);
			m_messageForProcessingThread = new ManualResetEvent(false);

			m_nProcessedFrames = 0;
			m_nArrivedPackets = 0;

			m_nominalHardwareFreq = 250.0;
			// 600 s at 250 Hz plus 0.5 rounds to 150000 slots, matching the documented defaults.
			m_ringDataBufferSizeInFrames = (int)(600.0 * m_nominalHardwareFreq + 0.5);

			m_missingPackets = 0;
			// -1 means no packet seen yet, so the first packet adds no missing count.
			m_lastPacketUniqueID = -1;

			m_calculationMode = CalculationMode.Calculation_On_Client;
			m_useInitPosAsZeroRef = false;

			m_calibData = new GyroSensorAPI_CS_Space.CalibrationData();

			m_deviceComms = null;
			m_commsType = CommsType.Serial_COM;

			m_baudRate = 115200;

			t_processedFrameData = new GyroSensorAPI_CS_Space.ProcessedFrameData();

			m_magnetRecalibCalc = null;
			// -1 means the initial orientation has not been fixed yet.
			m_initializationTime = -1;
		}

		/// <summary>
		/// Destroy the thread and semaphores created in constructor
		/// </summary>
		~GyroSensorAPI_Impl()
		{
			this.Destroy();
		}

		/// <summary>
		/// Destroy all created threads, acquisitions, files, comports, etc. 
		/// It should be identical to deleting the GyroSensorAPI class.
		/// </summary>
		public override void Destroy()
		{
			// Threads are stopped before the port closes so the acquisition loop is not reading a
			// closed connection.
			StopAcquisition();
			Disconnect();

			// After this the events are null, so the instance cannot start a new acquisition.
			m_stopAcquisition			= null;				
			m_messageForProcessingThread= null;	

			m_serialDataNonProcQueue	= null;
			m_serialDataProcList		= null;
			m_procDataList				= null;

			m_rawInputFile				= null;
		}
#endregion

#region Calculation mode and calibration
		public override bool IsCalculationModeAvailable(CalculationMode calculationMode, CommsType commsType)
		{
			if (calculationMode == CalculationMode.Calculation_On_Sensor)
				if (commsType == CommsType.Serial_COM || commsType == CommsType.ThirtyTwoFeet || commsType == CommsType.iSenHub)
					return false;
				else
					return true;

			return calculationMode == CalculationMode.Calculation_On_Client;
		}

		public override void SetCalculationMode(CalculationMode calculationMode)
		{
			m_calculationMode = calculationMode;
		}

		public override bool SetCalibrationFile(string fileName)
		{
			// Always generate a new one, regardless of what th user is doing
			m_calibData = null;
			// The old calibration is replaced even if loading fails, leaving a fresh, unloaded
			// CalibrationData in place.
			m_calibData = new GyroSensorAPI_CS_Space.CalibrationData();
			return m_calibData.LoadFromFile(fileName);
		}

		public override void SetUseFirstPositionAsZeroRef(bool yesOrNot)
		{
			m_useInitPosAsZeroRef = yesOrNot;
		}
#endregion

#region Device
		public override void SetCommsType(CommsType commsType)
		{
			m_commsType = commsType;
		}

		public override void SetBaudRate(int baudRate)
		{
			m_baudRate = baudRate;
		}

		public override void SetRingDataBufferLength(int lengthInSecs)
		{
			// Lengths below 1 s are raised to 1. At 250 Hz, 10 s gives 2500 frames. The new size
			// takes effect at the next acquisition start, when the lists are reallocated.
			lengthInSecs = Math.Max(lengthInSecs, 1);
			m_ringDataBufferSizeInFrames = (int)(lengthInSecs * m_nominalHardwareFreq + 0.5);
		}

		/// <summary>
		/// Set Port Name used for GTD/Eclipse connection
		/// </summary>
		/// <param name="portName">Name of port, i.e., \\COM3</param>
		public override void SetConnectionPort(string portName)
		{
			m_portName = portName;
		}

		public override string GetConnectionPort()
		{
			return m_portName;
		}

		/// <summary>
		/// Connects to COM port to get data and read input.
		/// </summary>
		/// <param name="timeOutInMs">Time out to establish connection and wait for handshake</param>
		/// <returns> +1 connection ok, -1 if cannot talk to device, -2 if device not responding, -9 if no serial version, -10 if no firmware information</returns>
		public override int Connect(int timeOutInMs)
		{
			// OpenDeviceComms closes any earlier connection first, so Connect can be called
			// repeatedly.
			if (OpenDeviceComms(timeOutInMs) == false)
				return -1;

			try
			{
				// Streaming is stopped before any query so replies are not mixed with data frames.
				if (m_deviceComms.SendStop() == false) 
				{
					CloseDeviceComms();
					return -2;
				}
			}
			catch 
			{
				CloseDeviceComms();
				return -1;
			}

			if (this.GetSerialVersion()==null)
			{
				CloseDeviceComms();
				return -9;
			}

			if (this.GetFirmwareInfo()==null)
			{
				CloseDeviceComms();
				return -10;
			}

			// The call caches the memory calibration format used by CanSendProcTimed and the hard
			// iron checks.
			this.CalibrationDataFormatInMemory();

			// A negative frequency means the query failed; 250 Hz is used instead. The ring size
			// is not recomputed here.
			m_nominalHardwareFreq = m_deviceComms.GetHardwareFreq(false);
			if (m_nominalHardwareFreq < 0.0)
				m_nominalHardwareFreq = 250.0;

			return 1;
		}

		public override void Disconnect()
		{
			CloseDeviceComms();
			m_serialID = "";
			m_firmwareInfo = "";
			m_memoryCalibrationFormat = -1;
		}

		/// <summary>
		/// This needs m_firmwareInfo to hold at least five space-separated words, the fifth
		/// parsable by Version. Otherwise it throws.
		/// </summary>
		public bool CanSendProcTimed()
		{
			string s = m_firmwareInfo;
			s.ToLower();
			string[] subItems = s.Split(" ".ToCharArray());
			Version tVer = new Version(subItems[4]);

			Version fwVer = new Version("0.0.7");

			// Timed processed frames need firmware 0.0.7 or later and memory format 4 or higher.
			if (tVer >= fwVer && m_memoryCalibrationFormat >= 4)
				return true;

			return false;
		}

		public override string GetFirmwareInfo()
		{
			if (m_deviceComms == null)
				return null;

			m_firmwareInfo = m_deviceComms.GetFirmwareVersion();
			return m_firmwareInfo;
		}

		public override string GetSerialVersion()
		{
			if (m_deviceComms == null)
				return null;

			m_serialID = m_deviceComms.GetSerialVersion();
			return m_serialID;
		}

		/// * Gets user data, 256 chars available for writing and readout
		public override string GetUserData()
		{
			if (m_deviceComms == null)
				return null;

			return m_deviceComms.GetUserData();
		}

		/// * Sets user data
		public override bool SetUserData(string userData)
		{
			if (m_deviceComms == null)
				return false;

			return m_deviceComms.SetUserData(userData);
		}
#endregion

#region Calibration Data Format
		/// <summary>
		/// Formats 1 through 6 are the only layouts ReadCalibrationParametersFromSensor can parse.
		/// </summary>
		bool IsReadableCalibrationFormat(byte value)
		{
			if (value == 1 || value == 2 || value == 3 || 
				value == 4 || value == 5 || value == 6)
				return true;

			return false;
		}

		/// <summary>
		/// 0 means no connection or a failed read, and is not a readable format.
		/// </summary>
		public override byte CalibrationDataFormatInMemory()
		{
			if (m_deviceComms == null)
				return 0;

			byte by = 0;
			// Address 50 holds the format byte. The calibration block follows it, so each block
			// read starts here and floats begin at buffer offset 1.
			if (!m_deviceComms.ReadMemoryByte(50, ref by))
				return 0;

			m_memoryCalibrationFormat = by;

			return by;
		}

		/// <summary>
		/// Reads the calibration parameters stored in the sensor memory, if their format is readable, and loads them into the supplied calibration data.
		/// </summary>
		/// <param name="calibData">Calibration data that receives the parameters</param>
		/// <returns>true if the memory could be read and the calibration parameters were loaded, false otherwise.</returns>
		public bool ReadCalibrationParametersFromSensor(GyroSensorAPI_CS_Space.CalibrationData calibData)
		{
			if (m_deviceComms == null)
				return false;

			bool b = true;
			byte fmt = CalibrationDataFormatInMemory();

			if (!IsReadableCalibrationFormat(fmt))
				return false;

			float[] beta_AccGyro					= new float[9];
			float[] shift_AccGyro					= new float[3];
			float[] beta_Mag						= new float[9];
			float[] shift_Mag						= new float[3];

			float[] beta_Acc						= new float[9];
			float[] shift_Acc						= new float[3];

			float tempRef							= 0.0f;
			float temperatureSlope					= 0.0f;

			// New stuff for relative alignment axes
			float[] alignment						= new float[9];
			float conversionGyroToHardIron			= 0.0f;

			// Magnet bias
			float[] magnetBias_HardIron				=new float[2];				
			magnetBias_HardIron[0] = 0.0f;
			// The defaults are used when the format holds no hard iron data.
			magnetBias_HardIron[1] = 1.0f;

			// Accelerometer bias
			float[] accBias_HardIron				= new float[4];

			// Reference vector
			float[] gravityReference				= new float[3];

			if (fmt == 1)
			{
				byte[] fullUserEEPROM = new byte[5192];
				// Format 1 is 81 bytes: the format byte plus 20 floats.
				if (!m_deviceComms.ReadMemoryBlock(50, 81, fullUserEEPROM))
				{
					fullUserEEPROM = null;
					return false;
				}

				// Accelerometer Gain-Cross Coupling
				beta_AccGyro[0]=BitConverter.ToSingle(fullUserEEPROM, 1);
				beta_AccGyro[1]=BitConverter.ToSingle(fullUserEEPROM, 5);
				beta_AccGyro[2]=BitConverter.ToSingle(fullUserEEPROM, 9);

				// Accelerometer Bias
				shift_AccGyro[0]=BitConverter.ToSingle(fullUserEEPROM, 13);
				shift_AccGyro[1]=BitConverter.ToSingle(fullUserEEPROM, 17);
				shift_AccGyro[2]=BitConverter.ToSingle(fullUserEEPROM, 21);

				// Magnetometer Gain-Cross Coupling
				beta_Mag[0]=BitConverter.ToSingle(fullUserEEPROM, 25);
				beta_Mag[1]=BitConverter.ToSingle(fullUserEEPROM, 29);
				beta_Mag[2]=BitConverter.ToSingle(fullUserEEPROM, 33);

				// Magnetometer Bias
				shift_Mag[0]=BitConverter.ToSingle(fullUserEEPROM, 37);
				shift_Mag[1]=BitConverter.ToSingle(fullUserEEPROM, 41);
				shift_Mag[2]=BitConverter.ToSingle(fullUserEEPROM, 45);

				// Accelerometer Only Matrix
				beta_Acc[0]=BitConverter.ToSingle(fullUserEEPROM, 49);
				beta_Acc[1]=BitConverter.ToSingle(fullUserEEPROM, 53);
				beta_Acc[2]=BitConverter.ToSingle(fullUserEEPROM, 57);

				// Accelerometer Only Bias
				shift_Acc[0]=BitConverter.ToSingle(fullUserEEPROM, 61);
				shift_Acc[1]=BitConverter.ToSingle(fullUserEEPROM, 65);
				shift_Acc[2]=BitConverter.ToSingle(fullUserEEPROM, 69);

				// Gyro Temperature Info
				tempRef				=BitConverter.ToSingle(fullUserEEPROM, 73);
				temperatureSlope	=BitConverter.ToSingle(fullUserEEPROM, 77);

				fullUserEEPROM = null;

				b = calibData.LoadFromMemory(
					beta_AccGyro, shift_AccGyro,
					beta_Mag, shift_Mag,
					beta_Acc, shift_Acc,
					tempRef, temperatureSlope,
					false, false, alignment, conversionGyroToHardIron,
					false, magnetBias_HardIron,
					false, accBias_HardIron,
					false, gravityReference,
					fmt-1);
			}
			else if  (fmt == 2 || fmt == 3 || fmt == 4 ||
						fmt == 5 || fmt == 6)
			{
				byte[] fullUserEEPROM2 = new byte[5192];
				int address = 0;
				// Each format extends the one before it. 141 = 1 + 35 floats; +38 is 9 alignment
				// floats plus an Int16; +8 is 2 floats; +16 is 4 floats; +12 is 3 floats. That
				// gives reads of 141, 179, 187, 203 and 215 bytes.
				if (fmt == 2)
					address = 141;
				else if (fmt == 3)
					address = 141+38;
				else if (fmt == 4)
					address = 141+38+8;
				else if (fmt == 5)
					address = 141+38+8 + 16;
				else if (fmt == 6)
					address = 141+38+8 + 16 + 12;

				if (!m_deviceComms.ReadMemoryBlock(50, address, fullUserEEPROM2))
				{
					fullUserEEPROM2 = null;
					return false;
				}

				// Accelerometer and Gyro Gain-Cross Coupling
				beta_AccGyro[0]=BitConverter.ToSingle(fullUserEEPROM2, 1);
				beta_AccGyro[1]=BitConverter.ToSingle(fullUserEEPROM2, 5);
				beta_AccGyro[2]=BitConverter.ToSingle(fullUserEEPROM2, 9);
				// Only the six values at indices 0,1,2,4,5,8 are stored. The others are fixed at
				// 0, and the writer saves only those six.
				beta_AccGyro[3]=0.0f;
				beta_AccGyro[4]=BitConverter.ToSingle(fullUserEEPROM2, 13);
				beta_AccGyro[5]=BitConverter.ToSingle(fullUserEEPROM2, 17);
				beta_AccGyro[6]=0.0f;
				beta_AccGyro[7]=0.0f;
				beta_AccGyro[8]=BitConverter.ToSingle(fullUserEEPROM2, 21);

				// Accelerometer and Gyro Bias
				shift_AccGyro[0]=BitConverter.ToSingle(fullUserEEPROM2, 25);
				shift_AccGyro[1]=BitConverter.ToSingle(fullUserEEPROM2, 29);
				shift_AccGyro[2]=BitConverter.ToSingle(fullUserEEPROM2, 33);

				// Magnetometer Gain-Cross Coupling
				beta_Mag[0]=BitConverter.ToSingle(fullUserEEPROM2, 37);
				beta_Mag[1]=BitConverter.ToSingle(fullUserEEPROM2, 41);
				beta_Mag[2]=BitConverter.ToSingle(fullUserEEPROM2, 45);
				beta_Mag[3]=BitConverter.ToSingle(fullUserEEPROM2, 49);
				beta_Mag[4]=BitConverter.ToSingle(fullUserEEPROM2, 53);
				beta_Mag[5]=BitConverter.ToSingle(fullUserEEPROM2, 57);
				beta_Mag[6]=BitConverter.ToSingle(fullUserEEPROM2, 61);
				beta_Mag[7]=BitConverter.ToSingle(fullUserEEPROM2, 65);
				beta_Mag[8]=BitConverter.ToSingle(fullUserEEPROM2, 69);

				// Magnetometer Bias
				shift_Mag[0]=BitConverter.ToSingle(fullUserEEPROM2, 73);
				shift_Mag[1]=BitConverter.ToSingle(fullUserEEPROM2, 77);
				shift_Mag[2]=BitConverter.ToSingle(fullUserEEPROM2, 81);

				// Accelerometer Only Matrix
				beta_Acc[0]=BitConverter.ToSingle(fullUserEEPROM2, 85);
				beta_Acc[1]=BitConverter.ToSingle(fullUserEEPROM2, 89);
				beta_Acc[2]=BitConverter.ToSingle(fullUserEEPROM2, 93);
				beta_Acc[3]=BitConverter.ToSingle(fullUserEEPROM2, 97);
				beta_Acc[4]=BitConverter.ToSingle(fullUserEEPROM2, 101);
				beta_Acc[5]=BitConverter.ToSingle(fullUserEEPROM2, 105);
				beta_Acc[6]=BitConverter.ToSingle(fullUserEEPROM2, 109);
				beta_Acc[7]=BitConverter.ToSingle(fullUserEEPROM2, 113);
				beta_Acc[8]=BitConverter.ToSingle(fullUserEEPROM2, 117);

				// Accelerometer Only Bias
				shift_Acc[0]=BitConverter.ToSingle(fullUserEEPROM2, 121);
				shift_Acc[1]=BitConverter.ToSingle(fullUserEEPROM2, 125);
				shift_Acc[2]=BitConverter.ToSingle(fullUserEEPROM2, 129);

				// Gyro Temperature Info
				tempRef				=BitConverter.ToSingle(fullUserEEPROM2, 133);
				temperatureSlope	=BitConverter.ToSingle(fullUserEEPROM2, 137);

				if (fmt == 2)
				{
					b = calibData.LoadFromMemory(
					beta_AccGyro, shift_AccGyro,
					beta_Mag, shift_Mag,
					beta_Acc, shift_Acc,
					tempRef, temperatureSlope,
					true, false, alignment, conversionGyroToHardIron,
					false, magnetBias_HardIron,
					false, accBias_HardIron,
					false, gravityReference,
					fmt-1);
				}
				else if (fmt == 3|| fmt == 4 || fmt == 5 ||  fmt == 6)
				{
					// Alignment Conversion
					alignment[0]=BitConverter.ToSingle(fullUserEEPROM2, 141);
					alignment[1]=BitConverter.ToSingle(fullUserEEPROM2, 145);
					alignment[2]=BitConverter.ToSingle(fullUserEEPROM2, 149);
					alignment[3]=BitConverter.ToSingle(fullUserEEPROM2, 153);
					alignment[4]=BitConverter.ToSingle(fullUserEEPROM2, 157);
					alignment[5]=BitConverter.ToSingle(fullUserEEPROM2, 161);
					alignment[6]=BitConverter.ToSingle(fullUserEEPROM2, 165);
					alignment[7]=BitConverter.ToSingle(fullUserEEPROM2, 169);
					alignment[8]=BitConverter.ToSingle(fullUserEEPROM2, 173);
					// This 2-byte integer ends at offset 179, which is why the format 4 fields
					// start there.
					conversionGyroToHardIron = BitConverter.ToInt16(fullUserEEPROM2, 177);

					if (fmt == 3)
					{
						b = calibData.LoadFromMemory(
							beta_AccGyro, shift_AccGyro,
							beta_Mag, shift_Mag,
							beta_Acc, shift_Acc,
							tempRef, temperatureSlope,
							true, true, alignment, conversionGyroToHardIron,
							false, magnetBias_HardIron,
							false, accBias_HardIron,
							false, gravityReference,
							fmt-1);
					}
					else if (fmt == 4 || fmt == 5 || fmt == 6)
					{
						magnetBias_HardIron[0]=BitConverter.ToSingle(fullUserEEPROM2, 179);
						magnetBias_HardIron[1]=BitConverter.ToSingle(fullUserEEPROM2, 183);

						if (fmt == 4)
						{
							b = calibData.LoadFromMemory(
							beta_AccGyro, shift_AccGyro,
							beta_Mag, shift_Mag,
							beta_Acc, shift_Acc,
							tempRef, temperatureSlope,
							true, true, alignment, conversionGyroToHardIron,
							true, magnetBias_HardIron,
							false, accBias_HardIron,
							false, gravityReference,
							fmt-1);
						}
						else if (fmt == 5 || fmt == 6)
						{
							accBias_HardIron[0]=BitConverter.ToSingle(fullUserEEPROM2, 187);
							accBias_HardIron[1]=BitConverter.ToSingle(fullUserEEPROM2, 191);
							accBias_HardIron[2]=BitConverter.ToSingle(fullUserEEPROM2, 195);
							accBias_HardIron[3]=BitConverter.ToSingle(fullUserEEPROM2, 199);

							if (fmt == 5)
							{
								b = calibData.LoadFromMemory(
									beta_AccGyro, shift_AccGyro,
									beta_Mag, shift_Mag,
									beta_Acc, shift_Acc,
									tempRef, temperatureSlope,
									true, true, alignment, conversionGyroToHardIron,
									true, magnetBias_HardIron,
									true, accBias_HardIron,
									false, gravityReference,
									fmt-1);
							}
							else
							{
								gravityReference[0]=BitConverter.ToSingle(fullUserEEPROM2, 203);
								gravityReference[1]=BitConverter.ToSingle(fullUserEEPROM2, 207);
								gravityReference[2]=BitConverter.ToSingle(fullUserEEPROM2, 211);

								b = calibData.LoadFromMemory(
									beta_AccGyro, shift_AccGyro,
									beta_Mag, shift_Mag,
									beta_Acc, shift_Acc,
									tempRef, temperatureSlope,
									true, true, alignment, conversionGyroToHardIron,
									true, magnetBias_HardIron,
									true, accBias_HardIron,
									true, gravityReference,
									fmt-1);
							}
						}
					}
				}

				fullUserEEPROM2 = null;
			}

			return b;
		}
#endregion




#region Getters or readers from de
		/// <summary>
		/// Query the IMU if it contains a readable calibration data format
		/// </summary>
		/// <returns>true if the calibration data format in memory is readable</returns>
		public override bool IsCalibrationDataAvailableInMemory()
		{
			byte ch = CalibrationDataFormatInMemory();

			return IsReadableCalibrationFormat(ch);
		}

		/// <summary>
		/// Load sensor calibration information. This will reload only if sensor has a compatible format. Otherwise do nothing.
		/// </summary>
		/// <returns>true if reload (compatible) or no error reading memory, false otherwise</returns>
		public override bool ReadCalibrationParametersFromSensor()
		{
			// Always generate a new one, regardless of what th user is doing 

			GyroSensorAPI_CS_Space.CalibrationData newCalData = new GyroSensorAPI_CS_Space.CalibrationData();

			if (ReadCalibrationParametersFromSensor(newCalData) == false)
			{
				newCalData = null;
				return false;
			}

			m_calibData = null;
			m_calibData = newCalData;

			return true;
		}

		/// <summary>
		/// Save user data in sensor into a file, without overwriting API's current calibration data.
		/// </summary>
		/// <param name="outCalFileName">path of the file name to store the information</param>
		/// <returns>true if file was successfully saved, false otherwise</returns>
		public override bool SaveSensorCalibrationParameters(string outCalFileName)
		{
			GyroSensorAPI_CS_Space.CalibrationData newCalData = new GyroSensorAPI_CS_Space.CalibrationData();

			if (ReadCalibrationParametersFromSensor(newCalData) == false)
			{
				newCalData = null;
				return false;
			}

			bool ret = newCalData.SaveToFile(outCalFileName);
			newCalData = null;

			return ret;
		}

		public override bool WriteCalibrationParametersToSensor(string inCalFileName)
		{
			if (m_deviceComms == null)
				return false;

			GyroSensorAPI_CS_Space.CalibrationData t_calData = new GyroSensorAPI_CS_Space.CalibrationData();
			if (!t_calData.LoadFromFile(inCalFileName))
				return false;

			float[]				beta_AccGyro				=new float[9];
			float[]				shift_AccGyro				=new float[3];
			float[]				beta_Mag					=new float[9];
			float[]				shift_Mag					=new float[3];
			float[]				beta_Acc					=new float[9];
			float[]				shift_Acc					=new float[3];

			float				tempRef						= 0.0f;
			float				temperatureSlope			= 0.0f;

			// New stuff for relative alignment axes
			float[]				alignment					=new float[9];
			float				conversionGyroToHardIron	= 0.0f;
			bool				isGyroToHardIronDefined		= false;

			bool				isHardIronDefined			=false;
			float[]				magnetBias_HardIron			=new float[2];

			bool				isAccOnlyHardIronDefined	=false;
			float[]				accOnlyBias_HardIron		=new float[4];

			bool				isGravityReferenceDefined	=false;
			float[]				gravityReference			=new float[3];

			if (!t_calData.GetFromMemory(
				beta_AccGyro, shift_AccGyro,
				beta_Mag, shift_Mag,
				beta_Acc, shift_Acc,
				ref tempRef, ref temperatureSlope,
				ref isGyroToHardIronDefined, alignment, ref conversionGyroToHardIron,
				ref isHardIronDefined, magnetBias_HardIron,
				ref isAccOnlyHardIronDefined, accOnlyBias_HardIron,
				ref isGravityReferenceDefined, gravityReference))
				return false;

			bool ret = true;
			// Files without alignment parameters are written in the format 1 layout. Its format
			// byte goes first, so the floats follow at address 51.
			if (!t_calData.HasAlignmentParameters())
			{
				// The format byte is written before the data in this branch, so a failed later
				// write leaves format 1 declared over partial data.
				ret = ret && m_deviceComms.WriteMemoryByte		(50, 1);

				ret = ret && m_deviceComms.WriteMemoryFloat		( 51, beta_AccGyro[0]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 55, beta_AccGyro[1]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 59, beta_AccGyro[2]);

				ret = ret && m_deviceComms.WriteMemoryFloat		( 63, shift_AccGyro[0]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 67, shift_AccGyro[1]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 71, shift_AccGyro[2]);

				ret = ret && m_deviceComms.WriteMemoryFloat		( 75, beta_Mag[0]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 79, beta_Mag[1]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 83, beta_Mag[2]);

				ret = ret && m_deviceComms.WriteMemoryFloat		( 87, shift_Mag[0]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 91, shift_Mag[1]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 95, shift_Mag[2]);

				ret = ret && m_deviceComms.WriteMemoryFloat		( 99, beta_Acc[0]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(103, beta_Acc[1]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(107, beta_Acc[2]);

				ret = ret && m_deviceComms.WriteMemoryFloat		(111, shift_Acc[0]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(115, shift_Acc[1]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(119, shift_Acc[2]);

				ret = ret && m_deviceComms.WriteMemoryFloat		(123, tempRef);
				ret = ret && m_deviceComms.WriteMemoryFloat		(127, temperatureSlope);
			}
			else
			{
				// The alignment layout writes the format byte last, chosen by how many optional
				// sections are defined. The byte names the deepest section that was written.
				ret = ret && m_deviceComms.WriteMemoryFloat		( 51, beta_AccGyro[0]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 55, beta_AccGyro[1]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 59, beta_AccGyro[2]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 63, beta_AccGyro[4]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 67, beta_AccGyro[5]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 71, beta_AccGyro[8]);

				ret = ret && m_deviceComms.WriteMemoryFloat		( 75, shift_AccGyro[0]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 79, shift_AccGyro[1]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 83, shift_AccGyro[2]);

				ret = ret && m_deviceComms.WriteMemoryFloat		( 87, beta_Mag[0]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 91, beta_Mag[1]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 95, beta_Mag[2]);
				ret = ret && m_deviceComms.WriteMemoryFloat		( 99, beta_Mag[3]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(103, beta_Mag[4]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(107, beta_Mag[5]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(111, beta_Mag[6]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(115, beta_Mag[7]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(119, beta_Mag[8]);

				ret = ret && m_deviceComms.WriteMemoryFloat		(123, shift_Mag[0]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(127, shift_Mag[1]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(131, shift_Mag[2]);

				ret = ret && m_deviceComms.WriteMemoryFloat		(135, beta_Acc[0]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(139, beta_Acc[1]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(143, beta_Acc[2]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(147, beta_Acc[3]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(151, beta_Acc[4]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(155, beta_Acc[5]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(159, beta_Acc[6]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(163, beta_Acc[7]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(167, beta_Acc[8]);

				ret = ret && m_deviceComms.WriteMemoryFloat		(171, shift_Acc[0]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(175, shift_Acc[1]);
				ret = ret && m_deviceComms.WriteMemoryFloat		(179, shift_Acc[2]);

				ret = ret && m_deviceComms.WriteMemoryFloat		(183, tempRef);
				ret = ret && m_deviceComms.WriteMemoryFloat		(187, temperatureSlope);

				if (isGyroToHardIronDefined)
				{
					ret = ret && m_deviceComms.WriteMemoryFloat	(191, alignment[0]);
					ret = ret && m_deviceComms.WriteMemoryFloat	(195, alignment[1]);
					ret = ret && m_deviceComms.WriteMemoryFloat	(199, alignment[2]);
					ret = ret && m_deviceComms.WriteMemoryFloat	(203, alignment[3]);
					ret = ret && m_deviceComms.WriteMemoryFloat	(207, alignment[4]);
					ret = ret && m_deviceComms.WriteMemoryFloat	(211, alignment[5]);
					ret = ret && m_deviceComms.WriteMemoryFloat	(215, alignment[6]);
					ret = ret && m_deviceComms.WriteMemoryFloat	(219, alignment[7]);
					ret = ret && m_deviceComms.WriteMemoryFloat	(223, alignment[8]);

					// This is written as 2 bytes, which is why the next field starts at 229.
					ret = ret && m_deviceComms.WriteMemoryInt16	(227, (Int16)conversionGyroToHardIron);

					if (isHardIronDefined)
					{
						ret = ret && m_deviceComms.WriteMemoryFloat(229, magnetBias_HardIron[0]);
						ret = ret && m_deviceComms.WriteMemoryFloat(233, magnetBias_HardIron[1]);

						if (isAccOnlyHardIronDefined)
						{
							ret = ret && m_deviceComms.WriteMemoryFloat(237, accOnlyBias_HardIron[0]);
							ret = ret && m_deviceComms.WriteMemoryFloat(241, accOnlyBias_HardIron[1]);
							ret = ret && m_deviceComms.WriteMemoryFloat(245, accOnlyBias_HardIron[2]);
							ret = ret && m_deviceComms.WriteMemoryFloat(249, accOnlyBias_HardIron[3]);

							if (isGravityReferenceDefined)
							{
								// Gravity reference uses addresses 253..261, the same ones
								// WriteBiasOfMagnetometer and ResetMagnetometerBias write.
								ret = ret && m_deviceComms.WriteMemoryFloat(253, gravityReference[0]);
								ret = ret && m_deviceComms.WriteMemoryFloat(257, gravityReference[1]);
								ret = ret && m_deviceComms.WriteMemoryFloat(261, gravityReference[2]);
								ret = ret && m_deviceComms.WriteMemoryByte	(50, 6);
							}
							else
							{
								ret = ret && m_deviceComms.WriteMemoryByte	(50, 5);
							}
						}
						else
						{
							ret = ret && m_deviceComms.WriteMemoryByte	(50, 4);
						}
					}
					else
					{
						ret = ret && m_deviceComms.WriteMemoryByte	(50, 3);
					}
				}
				else
				{
					ret = ret && m_deviceComms.WriteMemoryByte	(50, 2);
				}
			}

			if (!ret)
				return false;

			return true;
		}
		
		/// <summary>
		/// The device must be connected, since m_deviceComms is used without a null check. The same
		/// holds for the other range and frequency calls.
		/// </summary>
		public override Ranges GetAccRange()
		{
			if (m_deviceComms.IsRange_12G())
				return Ranges.Range_12_G;

			if (m_deviceComms.IsRange_4G())
				return Ranges.Range_4_G;

			return Ranges.Range_None;
		}

		public override Ranges GetGyroRange()
		{
			if (m_deviceComms.IsRange_2000Deg())
				return Ranges.Range_2000_D;

			if (m_deviceComms.IsRange_450Deg())
				return Ranges.Range_450_D;

			return Ranges.Range_None;
		}

		public override bool SetAccRange(Ranges range)
		{
			if (range == GyroSensorAPI_space.Ranges.Range_12_G)
			{
				return m_deviceComms.SetRange_12G();
			}
			else if (range == GyroSensorAPI_space.Ranges.Range_4_G)
			{
				return m_deviceComms.SetRange_4G();
			}

			return false;
		}

		public override bool SetGyroRange(Ranges range)
		{
			if (range == GyroSensorAPI_space.Ranges.Range_2000_D)
			{
				return m_deviceComms.SetRange_2000Deg();
			}
			else if (range == GyroSensorAPI_space.Ranges.Range_450_D)
			{
				return m_deviceComms.SetRange_450Deg();
			}

			return false;
		}

		/// <summary>
		/// Calculates the frequency from the bytes of the attributes report received
		/// </summary>
		/// <param name="low">lowest byte of the IMU reports</param>
		/// <param name="high">highest byte of the IMU reports</param>
		/// <param name="loopCounter"> number </param>
		public double GetFrequencyFromBytes(byte low, byte high, byte loopCounter)
		{
			//7.37 MHz clock for the processor of the IMU
			double numberBits = (loopCounter+1)*(high*256+low);
			double period = (double)numberBits/7.37e6;
			double frequency = 1.0/period;

			return frequency;
		}

		public override double SetHardwareFreq(double newFreq)
		{
			newFreq = m_deviceComms.SetHardwareFreq(newFreq, m_calculationMode == CalculationMode.Calculation_On_Sensor);

			// A negative value means communication failed; the frequency and ring size stay
			// unchanged.
			if (newFreq < 0.0)
				return newFreq;

			// Save old buffer length in case sample rate changed and now the ring buffer length doesn't make sense anymore
			int lenBuffInSecs = (int)(m_ringDataBufferSizeInFrames / m_nominalHardwareFreq	+ 0.5);
			m_nominalHardwareFreq = newFreq;
			m_ringDataBufferSizeInFrames = (int)(lenBuffInSecs * m_nominalHardwareFreq + 0.5);

			return m_nominalHardwareFreq;
		}

		public override double GetHardwareFreq()
		{
			// In on-sensor mode the device reports its processed frame rate; otherwise the raw
			// rate.
			return m_deviceComms.GetHardwareFreq(m_calculationMode == CalculationMode.Calculation_On_Sensor);
		}

#endregion

#region Loops
		/// <summary>
		/// Loop that reads and parses RAW data from a raw data file
		/// </summary>
		public void FileAcquisitionLoop()
		{
			// This replays a file written by SaveRawData, one frame per line, sleeping the
			// configured period before each frame.
			string rawDataStr = null;
			System.IO.StreamReader acqInputFile = new System.IO.StreamReader(m_rawInputFile);

			GyroSensorAPI_CS_Space.RawFrameData rawFrame = new GyroSensorAPI_CS_Space.RawFrameData();

			// Read the 11 columns in the file
			double[] maxColsSupported = new double[11];
			// Starting above any count means the first frame does not raise the cycle.
			int lastColumnIdx = 1000;
			int cycle = 0;

			while ((rawDataStr=acqInputFile.ReadLine()) != null)
			{
				if (m_stopAcquisition.WaitOne(0,false)) 
					break;

				System.Threading.Thread.Sleep(m_rawInputFilePeriodInMs);

				// Semicolons are stripped so both separator styles parse. Commas are left for
				// ReadDoublesFromString.
				rawDataStr = rawDataStr.Replace(";","");

				GyroSensorAPI_CS_Space.Misc.ReadDoublesFromString(rawDataStr, 11, maxColsSupported);

				// A count lower than the previous one means the counter wrapped, so the cycle goes
				// up by one.
				if (maxColsSupported[0] < lastColumnIdx)
					cycle ++;
				lastColumnIdx = (int)maxColsSupported[0];

				rawFrame.m_count	=(UInt16)maxColsSupported[0];
				rawFrame.m_accX		=(UInt16)maxColsSupported[1];
				rawFrame.m_accY		=(UInt16)maxColsSupported[2];
				rawFrame.m_accZ		=(UInt16)maxColsSupported[3];
				rawFrame.m_magX		=(UInt16)maxColsSupported[4];
				rawFrame.m_magY		=(UInt16)maxColsSupported[5];
				rawFrame.m_magZ		=(UInt16)maxColsSupported[6];
				rawFrame.m_gyroX	=(UInt16)maxColsSupported[7];
				rawFrame.m_gyroY	=(UInt16)maxColsSupported[8];
				rawFrame.m_gyroZ	=(UInt16)maxColsSupported[9];
				rawFrame.m_temp		=(UInt16)maxColsSupported[10];
				rawFrame.m_cycle	=(UInt16)cycle;
				rawFrame.m_uniqueID	=(UInt64)(rawFrame.m_cycle*15000 + rawFrame.m_count - 1001);

				// The queue is shared with the processing thread, so enqueueing must hold the same
				// SyncRoot it dequeues under.
				lock(m_serialDataNonProcQueue.SyncRoot)
				{
					m_serialDataNonProcQueue.Enqueue(rawFrame);
					m_nArrivedPackets ++;
				} // unlock
				// Setting the event wakes the processing thread at once instead of waiting for its
				// 20 ms timeout.
				m_messageForProcessingThread.Set();

			}

			acqInputFile.Close();
		}

		public bool OpenDeviceComms(int timeOutInMs)
		{
			// Ensure IO connection is closed
			CloseDeviceComms();

			if (m_commsType == CommsType.Serial_COM)
				m_deviceComms = new GyroSensorAPI_CS_Space.DeviceComms_IRN(GyroSensorAPI_CS_Space.HardwareComms_Base.HardwareCommsType.Serial_COM);
			else if (m_commsType == CommsType.ThirtyTwoFeet)
				m_deviceComms = new GyroSensorAPI_CS_Space.DeviceComms_IRN(GyroSensorAPI_CS_Space.HardwareComms_Base.HardwareCommsType.ThirtyTwoFeet);
			else if (m_commsType == CommsType.ISerial_COM)
				m_deviceComms = new GyroSensorAPI_CS_Space.DeviceComms_IXVATO_IBS(GyroSensorAPI_CS_Space.HardwareComms_Base.HardwareCommsType.Serial_COM);
			else if (m_commsType == CommsType.IThirtyTwoFeet)
				m_deviceComms = new GyroSensorAPI_CS_Space.DeviceComms_IXVATO_IBS(GyroSensorAPI_CS_Space.HardwareComms_Base.HardwareCommsType.ThirtyTwoFeet);
			else if (m_commsType == CommsType.iSenHub)
				m_deviceComms = new GyroSensorAPI_CS_Space.DeviceComms_IRN(GyroSensorAPI_CS_Space.HardwareComms_Base.HardwareCommsType.iSenHub);
			else if (m_commsType == CommsType.IiSenHub)
				m_deviceComms = new GyroSensorAPI_CS_Space.DeviceComms_IXVATO_IBS(GyroSensorAPI_CS_Space.HardwareComms_Base.HardwareCommsType.iSenHub);
			else
				return false;

			m_deviceComms.SetConnectionParameters(m_portName, m_baudRate);

			if (m_deviceComms.OpenConnection(timeOutInMs) == false)
			{
				// On failure m_deviceComms is left null, which Connect and the other calls treat
				// as not connected.
				m_deviceComms = null;
				return false;
			}

			return true;
		}

		public void CloseDeviceComms()
		{
			if (m_deviceComms == null)
				return;

			m_deviceComms.CloseConnection();
			m_deviceComms = null;
		}

		/// <summary>
		/// Loop that reads and parses RAW data from serial device
		/// </summary>
		private void SerialAcquisitionLoop()
		{
			if (m_deviceComms == null)
				return;

			int bytesRead;

			double prevTime = Environment.TickCount;
			double nextTime = 0.0;
			// Frequency is measured every 2 seconds' worth of packets: 500 at 250 Hz.
			int nbrPktsToStat = (int)(2.0 * m_nominalHardwareFreq);

			UInt64 pUniqueId;
			GyroSensorAPI_CS_Space.SerialConverter_Base converter = null;

			// The converter must match both the protocol and the calculation mode. In on-sensor
			// mode frames are processed records, not raw ones, and ProcessingProcLoop casts to
			// that type.
			if (m_commsType == CommsType.Serial_COM)
			{
				converter = new GyroSensorAPI_CS_Space.SerialConverter_11_bin_v2();
			}
			else if (m_commsType == CommsType.ThirtyTwoFeet || m_commsType == CommsType.iSenHub)
			{
				converter = new GyroSensorAPI_CS_Space.SerialConverter_11_bin_v2();
			}
			else if (m_commsType == CommsType.ISerial_COM)
			{
				if (m_calculationMode == CalculationMode.Calculation_On_Client || m_calculationMode == CalculationMode.Calculation_Off)
					converter = new GyroSensorAPI_CS_Space.SerialConverter_11_INV_bin();
				else if (m_calculationMode == CalculationMode.Calculation_On_Sensor)
				{
					if (CanSendProcTimed())
						converter = new GyroSensorAPI_CS_Space.SerialConverter_11_INV_ProcTimed_bin((int)(2.0 * m_nominalHardwareFreq));
					else
						converter = new GyroSensorAPI_CS_Space.SerialConverter_11_INV_Proc_bin((int)(2.0 * m_nominalHardwareFreq), m_nominalHardwareFreq);
				}
			}
			else if (m_commsType == CommsType.IThirtyTwoFeet || m_commsType == CommsType.IiSenHub)
			{
				if (m_calculationMode == CalculationMode.Calculation_On_Client || m_calculationMode == CalculationMode.Calculation_Off)
					converter = new GyroSensorAPI_CS_Space.SerialConverter_11_INV_bin();
				else if (m_calculationMode == CalculationMode.Calculation_On_Sensor)
				{
					if (CanSendProcTimed())
						converter = new GyroSensorAPI_CS_Space.SerialConverter_11_INV_ProcTimed_bin((int)(2.0 * m_nominalHardwareFreq));
					else
						converter = new GyroSensorAPI_CS_Space.SerialConverter_11_INV_Proc_bin((int)(2.0 * m_nominalHardwareFreq), m_nominalHardwareFreq);
				}
			}

			byte[] rawData = new byte[1024];

			// Stop thread if requested
			while ( m_stopAcquisition.WaitOne(0,false) == false)
			{
				// Reads return partial data. The converter buffers bytes across reads until a
				// complete frame exists.
				bytesRead = m_deviceComms.Read(rawData, 0, 1024);

				if (bytesRead>0)
				{
					converter.PushPacket(rawData, bytesRead);

					while (converter.HasAtLeastOneCompleteFrame())
					{
						Object t_data;
						pUniqueId = converter.PopFrameData(out t_data);

						lock(m_serialDataNonProcQueue.SyncRoot)
						{
							m_serialDataNonProcQueue.Enqueue(t_data);

							// The count is raised under the queue lock so it never runs ahead of
							// the queued frames seen by readers.
							m_nArrivedPackets ++;
							// Calculate every nbrPktsToStat arrived packets
							if (m_nArrivedPackets % nbrPktsToStat == 0)
							{
								// Calculate approx arrived freq
								nextTime = Environment.TickCount;
								// Packets divided by elapsed seconds: 500 packets over 2000 ms
								// gives 250 Hz.
								m_freqArrivingPackets = nbrPktsToStat/((nextTime-prevTime)/1000.0);
								prevTime = nextTime;
							}
						} // unlock the needed variables

						m_messageForProcessingThread.Set();
						if (m_lastPacketUniqueID >= 0)
							m_missingPackets += ((int)pUniqueId-(m_lastPacketUniqueID+1));
						m_lastPacketUniqueID = (int)pUniqueId;
					}
				}
			}

			rawData = null;
		}

		/// <summary>
		/// Loop that reads RAW data structure, parses it, and converts it to apropriate sensing data,
		/// and then pushes it into a processed data structure.
		/// </summary>
		public void ProcessingRawLoop()
		{
			// The raw loop converts each queued raw frame and stores raw and processed results at
			// the same slot.
			GyroSensorAPI_CS_Space.RawFrameData rawFrame = new GyroSensorAPI_CS_Space.RawFrameData();
			GyroSensorAPI_CS_Space.ConvertedFrameData convData = new GyroSensorAPI_CS_Space.ConvertedFrameData();

			// We should run this loop always, even if m_calculationMode is set to off
			// because we want to digest the acq data.
			do
			{
				// Just making sure, we wait for serial thread. But it will continue processing no matter what.
				m_messageForProcessingThread.WaitOne(20,false);
				// Reset follows the wait so a Set that happens while draining is not lost: the
				// queue is drained fully afterwards.
				m_messageForProcessingThread.Reset(); // restart the Manual Reset

				// Empty the whole queue, ring buffer will take care of spare data
				while (true)
				{
					lock(m_serialDataNonProcQueue.SyncRoot)
					{	// lock us there, in case there is a ResetProcess() running in parallel
						// so that we never have to enter there unless we're out of work to do
						if (m_serialDataNonProcQueue.Count == 0)
							break;
	
						rawFrame = (GyroSensorAPI_CS_Space.RawFrameData)m_serialDataNonProcQueue.Dequeue();
					} // unlock so others can queue data
				
					// If count was different than zero, there is something to process
					// Process that info and push it to the list, so the External Threads
					// can acquire it

					// Process the raw data
					ProcessRawData(ref rawFrame, ref convData);

					// Do some further computations, like coning, sculling, and Position calculation
					if (m_gyroCalculator.ComputeRefGravityAndMagnet(ref convData))
					{
						// Calculations don't start until Reference Gravity and Magnet vector are defined
						m_gyroCalculator.ProcessConvData(ref convData, ref t_processedFrameData);

						// Copy the raw data to another array
						lock(m_serialDataProcList.SyncRoot) // Threads who query, also lock this list.
						{
							// Both slots are written before the counter rises. A reader bounded by
							// m_nProcessedFrames therefore never sees a slot whose writes have not
							// started.
							m_serialDataProcList[m_nProcessedFrames % m_ringDataBufferSizeInFrames] = rawFrame;
						}

						// Copy results into the calculation list
						lock(m_procDataList.SyncRoot)
						{
							m_procDataList[m_nProcessedFrames % m_ringDataBufferSizeInFrames] = t_processedFrameData;
						}

						m_nProcessedFrames ++;

					} // if Compute succeeded
					
				}// while -- end process all queue
			} while (m_stopAcquisition.WaitOne(0,false) == false);
		}

		/// <summary>
		/// This is the on-sensor loop. The queue holds processed frames decoded by the device
		/// protocol, not raw ones.
		/// </summary>
		public void ProcessingProcLoop()
		{
			// We should run this loop always, even if m_calculationMode is set to off
			// because we want to digest the acq data.
			do
			{
				// Just making sure, we wait for serial thread. But it will continue processing no matter what.
				m_messageForProcessingThread.WaitOne(20,false);
				m_messageForProcessingThread.Reset(); // restart the Manual Reset

				// Empty the whole queue, ring buffer will take care of spare data
				while (true)
				{
					GyroSensorAPI_CS_Space.ProcessedFrameData localProcData;
					lock(m_serialDataNonProcQueue.SyncRoot)
					{	// lock us there, in case there is a ResetProcess() running in parallel
						// so that we never have to enter there unless we're out of work to do
						if (m_serialDataNonProcQueue.Count == 0)
							break;
	
						localProcData = (GyroSensorAPI_CS_Space.ProcessedFrameData)m_serialDataNonProcQueue.Dequeue();
					} // unlock so others can queue data
				
					// If count was different than zero, there is something to process
					// Process that info and push it to the list, so the External Threads
					// can acquire it

					// No raw frame is available in this mode, store an empty one
					lock(m_serialDataProcList.SyncRoot) // Threads who query, also lock this list.
					{
						// An empty raw frame keeps both rings aligned by index, since no raw data
						// exists in this mode.
						m_serialDataProcList[m_nProcessedFrames % m_ringDataBufferSizeInFrames]	
							= new GyroSensorAPI_CS_Space.RawFrameData();
					}

					// Copy results into the calculation list
					lock(m_procDataList.SyncRoot)
					{
						m_procDataList[m_nProcessedFrames % m_ringDataBufferSizeInFrames] = localProcData;
					}

					m_nProcessedFrames ++;
					
				}// while -- end process all queue
			} while (m_stopAcquisition.WaitOne(0,false) == false);
		}
#endregion

#region Acquisition position handle
		/// <summary>
		/// Acquisition threads must be stopped before this runs. It replaces the lists and counters
		/// they use.
		/// </summary>
		void StartAcquisition_Common()
		{
			// Reset counters/flags to starting positions
			m_nProcessedFrames = 0;
			m_nArrivedPackets = 0;
			m_freqArrivingPackets = 0.0;

			// Destroy memory
			m_procDataList = null;
			m_procDataList = new ArrayList();

			m_serialDataNonProcQueue = null;
			m_serialDataProcList = null;

			m_serialDataNonProcQueue = new Queue();
			m_serialDataProcList = new ArrayList();

			m_missingPackets = 0;
			m_lastPacketUniqueID = -1;

			// Initialize space for the list
			for (int i=0; i<m_ringDataBufferSizeInFrames;i++)
			{
				m_serialDataProcList.Add(new GyroSensorAPI_CS_Space.RawFrameData());
				m_procDataList.Add(new GyroSensorAPI_CS_Space.ProcessedFrameData());
			}

			// Create calculation object
			m_gyroCalculator = null;

			// No calculator is created for on-sensor mode, since ProcessingProcLoop does not use
			// it.
			if (m_calculationMode == CalculationMode.Calculation_Off)
				m_gyroCalculator = new GyroSensorAPI_CS_Space.GyroCalculator_NoCalculation();
			else if (m_calculationMode == CalculationMode.Calculation_On_Client)
				m_gyroCalculator = new GyroSensorAPI_CS_Space.GyroCalculator_Basic();

			if (m_gyroCalculator != null)
				m_gyroCalculator.SetUseFirstPositionAsZeroRef(m_useInitPosAsZeroRef);

			// Both events are cleared here so the new threads do not see a stop or wake signal
			// from the previous run.
			m_stopAcquisition.Reset();
			m_messageForProcessingThread.Reset();
		}

		public override bool StartSerialAcquisition()
		{
			// Any running acquisition is stopped first, since the buffers are about to be
			// reallocated.
			this.StopAcquisition();

			if (m_deviceComms == null)
				return false;

			StartAcquisition_Common();

			// Start a thread to acquire data from serial port
			m_rawAcquisitionThread = new Thread(new ThreadStart(this.SerialAcquisitionLoop));

			// Start a thread to process information
			if (m_calculationMode == CalculationMode.Calculation_On_Sensor)
			{
				m_rawProcessingThread = new Thread(new ThreadStart(this.ProcessingProcLoop));
			}
			else
			{ 
				m_rawProcessingThread = new Thread(new ThreadStart(this.ProcessingRawLoop));
			}

			// IMPORTANT:: 
			// Rasing the thread ready and only start it AFTER the communication
			// is started successfully. This way we don't have it wait when
			// no communication has started.
			bool ret = false;
			if (m_calculationMode == CalculationMode.Calculation_On_Sensor)
			{
				if (CanSendProcTimed())
					ret = m_deviceComms.SendGoProcTimed();
				else
					ret = m_deviceComms.SendGoProc();
			}
			else
			{
				ret = m_deviceComms.SendGoRaw();
			}

			// Neither thread was started, so StopAcquisition and IsRecording must not find them.
			if (ret == false)
			{
				m_rawProcessingThread = null;
				m_rawAcquisitionThread = null;
				return false;
			}

			// The processing thread starts first so it is waiting before data arrives. Bytes
			// received before the input buffer is cleared are discarded, and only then does the
			// reader start.
			m_rawProcessingThread.Start();
			m_deviceComms.DiscardInputBuffer();
			m_rawAcquisitionThread.Start();

			return true;
		}

		public override bool StartFileAcquisition(string rawFileName, int periodInMs)
		{
			// Be sure to stop a current thread
			this.StopAcquisition();

			// Only start if file exists
			if (!System.IO.File.Exists(rawFileName))
				return false;

			m_rawInputFile = null;
			m_rawInputFile = rawFileName;
			// The period must be at least 1 ms. Zero makes replay run without pauses.
			m_rawInputFilePeriodInMs = periodInMs;

			StartAcquisition_Common();

			// Start a thread to acquire data from the file
			m_rawAcquisitionThread = new Thread(new ThreadStart(this.FileAcquisitionLoop));

			// Start a thread to process information
			m_rawProcessingThread = new Thread(new ThreadStart(this.ProcessingRawLoop));

			// Start running
			m_rawProcessingThread.Start();
			m_rawAcquisitionThread.Start();

			return true;
		}

		public override bool IsRecording(int timeOutInMs)
		{
			// before something was started, otherwise wait x millisec, return true if thread is not dead
			if (m_rawAcquisitionThread == null)
				return false;

			// Join returns true once the thread ends, so true here means it was still running when
			// the timeout expired.
			return !m_rawAcquisitionThread.Join(timeOutInMs);
		}

		/// <summary>
		/// This does nothing unless an acquisition was started. Otherwise it blocks until both
		/// threads exit.
		/// </summary>
		public override void StopAcquisition()
		{
			// Make sure it wasn't already called without a previous StartAcquisition
			// so we can't crash
			if (m_rawProcessingThread == null)
				return;


			// Signal thread to stop
			m_stopAcquisition.Set();
			// The processing thread is woken so it sees the stop flag without waiting out its
			// timeout.
			m_messageForProcessingThread.Set();

			// Wait for the threads to return
			m_rawProcessingThread.Join();
			m_rawProcessingThread = null;

			m_rawAcquisitionThread.Join();
			m_rawAcquisitionThread = null;

			// The device is told to stop streaming only after the reader has exited, so no thread
			// is left reading the port.
			if (m_deviceComms!=null)
				m_deviceComms.SendStop();
		}
#endregion
	}
}
