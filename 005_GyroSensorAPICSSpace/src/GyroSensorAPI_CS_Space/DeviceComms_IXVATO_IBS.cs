using System;
using System.Threading;

namespace GyroSensorAPI_CS_Space
{
	/// <summary>
	/// IXVATO_IBS comms class
	/// </summary>
	class DeviceComms_IXVATO_IBS : DeviceComms_Base
	{
		/// <summary>
		/// This is one shared scratch area for every exchange. The object can therefore handle only
		/// one command at a time, and each call overwrites the previous answer.
		/// </summary>
		protected struct CommandStuff
		{
			public byte[] command;
			// Command length
			public int commandLength;
			public byte[] fullAnswer;
			// Actual length of the full answer
			public int fullAnswerLength;
			// Expected length of the full answer
			public int expectedFullAnswerLength;
			public byte[] dataAnswer;
			// Expected length of the data answer
			public int expectedDataAnswerLength;
		};

		protected enum IXVATO_IBS_CommandsID
		{
			IXVATO_IBS_SEND_GO_RAW,
			IXVATO_IBS_SEND_GO_PROC,
			IXVATO_IBS_SEND_GO_PROC_TIMED,
			IXVATO_IBS_SEND_STOP,

			IXVATO_IBS_READ_FIRMWARE_INFO,
			IXVATO_IBS_READ_SERIAL_INFO,

			IXVATO_IBS_READ_FREQ_COUNTER,
			IXVATO_IBS_READ_SENDING_PROC_FREQ_COUNTER,
			IXVATO_IBS_WRITE_FREQ_COUNTER,
			IXVATO_IBS_WRITE_SENDING_PROC_FREQ_COUNTER,

			IXVATO_IBS_WRITE_MEMORY_BYTE,
			IXVATO_IBS_READ_MEMORY_BLOCK,

			IXVATO_IBS_GET_ACCEL_STATE,
			IXVATO_IBS_GET_MAG_STATE,
			IXVATO_IBS_GET_GYRO_STATE,
			IXVATO_IBS_GET_INIT_TIME
		};

		protected CommandStuff m_commandStuff;

		/// <summary>
		/// These base rates divide the device counter to give the frequency in Hz. For example, a
		/// raw counter of 4 gives 1000 / 4 = 250 Hz.
		/// </summary>
		protected const double IXVATO_IBS_RAW_BASE_FREQ = 1000.0;
		protected const double IXVATO_IBS_PROC_BASE_FREQ = 200.0;

		/// <summary>
		/// IXVATO_IBS constructor
		/// </summary>
		public DeviceComms_IXVATO_IBS(HardwareComms_Base.HardwareCommsType type) : base(type)
		{
			m_commandStuff.command = new byte[5 * 1024];
			m_commandStuff.commandLength = 0;

			m_commandStuff.fullAnswer = new byte[5 * 1024];
			m_commandStuff.fullAnswerLength = 0;

			m_commandStuff.dataAnswer = new byte[5 * 1024];
		}

		~DeviceComms_IXVATO_IBS()
		{
			m_commandStuff.command = null;
			m_commandStuff.fullAnswer = null;
			m_commandStuff.dataAnswer = null;
		}

		public override string GetBTDeviceName()
		{
			return ("SPP-B");
		}

		public bool SendCommandGetAnswer()
		{
			int bytesRead, emptyMessages = 0;
			// This offset must match commandEchoOffset in PrepareCommandStruct. The copy below
			// uses it minus one as the start of the data.
			int commandEchoOffset = 5; // we should discard the first five bytes in the answer

			// Sends the command data
			Write(m_commandStuff.command, m_commandStuff.commandLength);

			// At least the echo size is read
			while (true)
			{
				// The answer is read
				bytesRead = Read(m_commandStuff.fullAnswer, m_commandStuff.fullAnswerLength, (5 * 1024) - m_commandStuff.fullAnswerLength);
				// A short read keeps appending until the expected total has arrived. The loop
				// stops after two empty reads, so a slow or silent device ends the wait instead of
				// blocking forever.
				if (bytesRead > 0)
				{
					// The read bytes are added
					m_commandStuff.fullAnswerLength += bytesRead;
					if (m_commandStuff.fullAnswerLength >= m_commandStuff.expectedFullAnswerLength) break; // All the expected bytes are read
				}
				else
				{
					emptyMessages++;

					// Giving up here fails the call, since the answer is incomplete.
					if (emptyMessages > 1) return (false);
				}
			}

			// Comparing
			if (!this.CompareEcho()) return (false); // The answer is invalid (the echo differs)

			// Preparing the data answer.
			Array.Copy(m_commandStuff.fullAnswer, m_commandStuff.commandLength + commandEchoOffset - 1, m_commandStuff.dataAnswer, 0, m_commandStuff.expectedDataAnswerLength);
			// This adds a zero terminator after the data. It requires expectedDataAnswerLength to
			// stay below the 5 * 1024 buffer size.
			m_commandStuff.dataAnswer[m_commandStuff.expectedDataAnswerLength] = (byte)0;

			return (true);
		}

		/// <summary>
		/// This compares the command bytes between '$' and '%' with the echo, which starts at
		/// fullAnswer[5]. The framing characters themselves are not checked.
		/// </summary>
		public bool CompareEcho()
		{
			// The command only has one byte
			if (m_commandStuff.commandLength < 2) return (false);

			// Comparing...
			for (int i = 0; i < m_commandStuff.commandLength - 2; i++)
				if (m_commandStuff.command[i + 1] != m_commandStuff.fullAnswer[i + 5])
					return (false);

			return (true);
		}

		/// <summary>
		/// Sends a stop command
		/// </summary>
		public override bool SendStop()
		{
			this.PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_SEND_STOP);
			this.SendCommandGetAnswer();
			// The stop reply is not checked. The pause lets the bytes still streaming arrive so
			// that EmptyInputBuffer can discard them before the next command.
			Thread.Sleep(100);

			// Clean up
			EmptyInputBuffer();
			return(true);
		}

		/// <summary>
		/// Sends a go command
		/// </summary>
		public override bool SendGoRaw()
		{
			this.PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_SEND_GO_RAW);
			return(this.SendCommandGetAnswer());
		}

		/// <summary>
		/// Sends a go command
		/// </summary>
		public override bool SendGoProc()
		{
			this.PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_SEND_GO_PROC);
			return(this.SendCommandGetAnswer());
		}

		/// <summary>
		/// Sends a go command
		/// </summary>
		public override bool SendGoProcTimed()
		{
			this.PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_SEND_GO_PROC_TIMED);
			return (this.SendCommandGetAnswer());
		}

		/// <summary>
		/// Reads a single memory byte
		/// </summary>
		public override bool ReadMemoryByte(int position, ref byte retval)
		{
			// Checking the index range
			if ((position < 1) || (position > 2048)) return(false);

			// Preparing vars
			byte[] readData = new byte[1];

			// Actual reading
			bool result = ReadMemoryBlock(position, 1, readData);

			// readData[0] is assigned even when the read fails, so retval is 0 in that case.
			retval = readData[0];
			readData = null;

			return(result);	
		}

		/// <summary>
		/// Reads a block of memory
		/// </summary>
		public override bool ReadMemoryBlock(int position, int length, byte[] dataBlock)
		{
			// 0 byte read
			if (length == 0) return(false);
			// Checking the index range; the position and the length are sent as three digits each
			if ((position < 1) || (position > 999) || (length > 999) || ((position + length - 1) > 2048)) return(false);

			// Preparing the command
			this.PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_READ_MEMORY_BLOCK);
			// Translating some values to characters
			int[] aux = new int[3];
			Misc.FromIntegerTo3Digits(position, aux);
			m_commandStuff.command[5] = (byte)(48 + aux[0]);
			m_commandStuff.command[6] = (byte)(48 + aux[1]);
			m_commandStuff.command[7] = (byte)(48 + aux[2]);
			Misc.FromIntegerTo3Digits(length, aux);
			m_commandStuff.command[9] = (byte)(48 + aux[0]);
			m_commandStuff.command[10] = (byte)(48 + aux[1]);
			m_commandStuff.command[11] = (byte)(48 + aux[2]);
			aux = null;

			// Extending the defaull command struct
			m_commandStuff.expectedFullAnswerLength += length + 2;
			m_commandStuff.expectedDataAnswerLength += length;

			// Sending the command and getting the answer
			if (!this.SendCommandGetAnswer()) return(false);

			// Now reading the byte
			for (int i = 0; i < length; i++) dataBlock[i] = m_commandStuff.dataAnswer[i];

			return(true);
		}

		/// <summary>
		/// Writes a single memory byte
		/// </summary>
		public override bool WriteMemoryByte(int position, byte wbyte)
		{
			// Preparing the command
			this.PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_WRITE_MEMORY_BYTE);
			// Translating some values to characters
			int[] aux = new int[3];
			Misc.FromIntegerTo3Digits(position, aux);
			m_commandStuff.command[5] = (byte)(48 + aux[0]);
			m_commandStuff.command[6] = (byte)(48 + aux[1]);
			m_commandStuff.command[7] = (byte)(48 + aux[2]);
			Misc.FromIntegerTo3Digits(wbyte, aux);
			m_commandStuff.command[13] = (byte)(48 + aux[0]);
			m_commandStuff.command[14] = (byte)(48 + aux[1]);
			m_commandStuff.command[15] = (byte)(48 + aux[2]);
			aux = null;
		
			// Sending the command and getting the answer
			if (!this.SendCommandGetAnswer()) return(false);

			return(true);
		}

		/// <summary>
		/// Returns a boolean indicating whether the driver recognized the received firmware string or not
		/// </summary>
		public bool IsValidFirmware(String str)
		{
			// The firmware string is accepted only if it contains letters, digits, '#', space and
			// '.'. Any other character rejects it.
			foreach(char c in str)
				if(!(Char.IsLetterOrDigit(c) || (c == '#') || (c == ' ') || (c == '.'))) return(false);
			return(true);
		}

		/// <summary>
		/// Gets the accel sensor state
		/// </summary>
		public override int GetAccelState()
		{
			// Preparing the command and sending it
			PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_GET_ACCEL_STATE);
			if(!this.SendCommandGetAnswer()) return(-1);

			// Processing the answer
			String retval = Misc.ConvertArrayToString(m_commandStuff.dataAnswer, 0, (int)m_commandStuff.expectedDataAnswerLength);
			// The state methods return 1 for "OK", -2 for "NO", -3 for any other reply and -1 when
			// the exchange fails.
			if(retval == "OK") return(1);
			else if(retval == "NO") return(-2);
			else return(-3);
		}

		/// <summary>
		/// Gets the magnetometer sensor state
		/// </summary>
		public override int GetMagState()
		{
			// Preparing the command and sending it
			PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_GET_MAG_STATE);
			if(!this.SendCommandGetAnswer()) return(-1);

			// Processing the answer
			String retval = Misc.ConvertArrayToString(m_commandStuff.dataAnswer, 0, (int)m_commandStuff.expectedDataAnswerLength);
			if(retval == "OK") return(1);
			else if(retval == "NO") return(-2);
			else return(-3);
		}

		/// <summary>
		/// Gets the gyroscope sensor state
		/// </summary>
		public override int GetGyroState()
		{
			// Preparing the command and sending it
			PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_GET_GYRO_STATE);
			if(!this.SendCommandGetAnswer()) return(-1);

			// Processing the answer
			String retval = Misc.ConvertArrayToString(m_commandStuff.dataAnswer, 0, (int)m_commandStuff.expectedDataAnswerLength);
			if(retval == "OK") return(1);
			else if(retval == "NO") return(-2);
			else return(-3);
		}

		/// <summary>
		/// Gets the sensor initialization time
		/// </summary>
		public override int GetInitializationTime()
		{
			// Preparing the command and sending it
			PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_GET_INIT_TIME);
			if(!this.SendCommandGetAnswer()) return(-1);

			// Processing the answer
			String retval = Misc.ConvertArrayToString(m_commandStuff.dataAnswer, 0, (int)m_commandStuff.expectedDataAnswerLength);
			// The result is taken from the first two data bytes.
			return(Misc.ConvertArrayToInt(m_commandStuff.dataAnswer, 0, 2));
		}

		/// <summary>
		/// Fetches the firmware version
		/// </summary>
		/// <returns>The firmware version if everything went well</returns>
		public override String GetFirmwareVersion()
		{
			// Sending the request and getting the answer
			this.PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_READ_FIRMWARE_INFO);
			if (!this.SendCommandGetAnswer()) return(null);
			// Processing the answer
			String retval = Misc.ConvertArrayToString(m_commandStuff.dataAnswer, 0, (int)m_commandStuff.expectedDataAnswerLength);

			// Testing the answer. This sometimes may fail
			if (!this.IsValidFirmware(retval)) return (null); // Not valid
			// All seems to be okay
			return(Misc.ConvertArrayToString(m_commandStuff.dataAnswer, 0, (int)m_commandStuff.expectedDataAnswerLength));
		}

		/// <summary>
		/// Returns a boolean indicating whether the driver recognized the received serial string or not
		/// </summary>
		public bool IsValidSerial(String str)
		{
			// If a character is not a letter the string is no valid
			foreach(char c in str)
				if (!Char.IsLetter(c))	return (false);
			// Character string with no numbers or symbols
			return(true);
		}

		/// <summary>
		/// Fetches the serial version
		/// </summary>
		/// <returns>The serial version if everything went well</returns>
		public override String GetSerialVersion()
		{
			// Sending the request and getting the answer
			this.PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_READ_SERIAL_INFO);
			if (!this.SendCommandGetAnswer()) return(null);
			// Processing the answer
			String retval = Misc.ConvertArrayToString(m_commandStuff.dataAnswer, 0, (int)m_commandStuff.expectedDataAnswerLength);
			// Fix answer (extra space) 
			retval = retval.Trim();


			// Testing the answer
			if (!this.IsValidSerial(retval)) return (null); // Not valid
			return (retval); // All seems to be okay
		}

		/// <summary>
		/// Reads user defined data from the sensor
		/// </summary>
		public override String GetUserData()
		{
			// Getting the User defined zone (30 + 20 bytes)
			byte[] data = new byte[20];
			// The user area covers addresses 30 to 49.
			if(ReadMemoryBlock(30, 20, data)) return(Misc.ConvertArrayToString(data, 0, 20));
			else return(null);
		}

		/// <summary>
		/// Writes user defined data to the sensor
		/// </summary>
		public override bool SetUserData(String userData)
		{
			// No more than 20 characters
			if(userData.Length > 20) return(false);

			// Preparing the information
			byte[] data = new byte[20];
			for(int i = 0; i < 20; i++) data[i] = (byte)0;
			char[] chararray = userData.ToCharArray();
			// Each char is cut down to one byte, so characters above 255 lose their high bits.
			for(int i = 0; i < userData.Length; i++) data[i] = (byte)chararray[i];

			bool result = true;
			// Writing (typically one byte at a time)
			for(int i = 0; i < 20; i++)
			{
				// Writing stops at the first failed byte, which can leave the area partly updated.
				if(!WriteMemoryByte(30 + i, data[i]))
				{
					result = false;
					break;
				}
			}

			data = null;
			chararray = null;
			return(result);
		}

		/// <summary>
		/// Is the sensor set to range 4G
		/// </summary>
		public override bool IsRange_4G()
		{
			return(false);
		}

		/// <summary>
		/// Is the sensor set to range 12G
		/// </summary>
		public override bool IsRange_12G()
		{
			return(false);
		}

		/// <summary>
		/// Is the sensor set to range 450 deg/s
		/// </summary>
		public override bool IsRange_450Deg()
		{
			return(false);
		}

		/// <summary>
		/// Is the sensor set to range 2000 deg/s
		/// </summary>
		public override bool IsRange_2000Deg()
		{
			return(false);
		}

		/// <summary>
		/// Sets the sensor to range 4G (accel)
		/// </summary>
		public override bool SetRange_4G()
		{
			return(false);
		}

		/// <summary>
		/// Sets the sensor to range 12G (accel)
		/// </summary>
		public override bool SetRange_12G()
		{
			return(false);
		}

		/// <summary>
		/// Sets the sensor to range 450 deg/s (gyro)
		/// </summary>
		public override bool SetRange_450Deg()
		{
			return(false);
		}

		/// <summary>
		/// Sets the sensor to range 2000 deg/s (gyro)
		/// </summary>
		public override bool SetRange_2000Deg()
		{
			return(false);
		}

		/// <summary>
		/// Gets the hardware sampling frequency
		/// </summary>
		public override double GetHardwareFreq(bool calculusInDevice)
		{
			// Sends the command without calculus in device
			if (!calculusInDevice)
			{
				// Preparing the command and sending it
				PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_READ_FREQ_COUNTER);
				if (!SendCommandGetAnswer()) return(-1.0);

				// Processing the answer
				short counter = Convert.ToInt16(Misc.ConvertArrayToString(m_commandStuff.dataAnswer, 0, (int)m_commandStuff.expectedDataAnswerLength));

				// Calculating the frequency
				return (double)(IXVATO_IBS_RAW_BASE_FREQ / counter);
			}
				// Sends the command with calculus in device
			else
			{
				// Preparing the command and sending it
				PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_READ_SENDING_PROC_FREQ_COUNTER);
				if (!SendCommandGetAnswer()) return(-1.0);

				// Processing the answer
				short counter = Convert.ToInt16(Misc.ConvertArrayToString(m_commandStuff.dataAnswer, 0, (int)m_commandStuff.expectedDataAnswerLength));

				// Calculating the frequency
				return (double)(IXVATO_IBS_PROC_BASE_FREQ / counter);
			}
		}

		/// <summary>
		/// Sets the hardware sampling frequency
		/// </summary>
		public override double SetHardwareFreq(double newFreq, bool calculusInDevice)
		{
			// The closest (INTEGER) frequency is calculated

			// Sends the command without calculus in device
			int minCounter, maxCounter;
			double baseFreq;

			if (!calculusInDevice)
			{
				// Raw counters 4 to 40 give 250 Hz down to 25 Hz. Processed counters 1 to 8 give
				// 200 Hz down to 25 Hz.
				minCounter = 4;
				maxCounter = 40;
				baseFreq = IXVATO_IBS_RAW_BASE_FREQ;
			}
				// Sends the command with calculus in device
			else
			{
				minCounter = 1;
				maxCounter = 8;
				baseFreq = IXVATO_IBS_PROC_BASE_FREQ;
			}

			// Calculations
			int counter = 0;
			double minDifference = 99999.0;

			// This picks the counter whose frequency is closest to the one requested. A tie keeps
			// the smaller counter, which is the higher frequency. For example, asking for 60 Hz in
			// raw mode chooses 17, giving 58.8 Hz.
			for (int i = minCounter; i <= maxCounter; i++)
			{
				double counterFreq = baseFreq / i;
				double currentDifference = Math.Abs(newFreq - counterFreq);

				if (currentDifference < minDifference)
				{
					counter = i;
					minDifference = currentDifference;
				}
			}

			// Sends the command without calculus in device
			if (!calculusInDevice)
			{
				// Preparing the command and sending it
				PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_WRITE_FREQ_COUNTER);
				// Translating some values to characters
				int[] aux = new int[3];
				// The counter is sent as three ASCII digits in the placeholder field at indices
				// 5-7.
				Misc.FromIntegerTo3Digits((int)counter, aux);
				m_commandStuff.command[5] = (byte)(48 + aux[0]);
				m_commandStuff.command[6] = (byte)(48 + aux[1]);
				m_commandStuff.command[7] = (byte)(48 + aux[2]);
				aux = null;
				// Sending
				if (!SendCommandGetAnswer()) return(-1.0);

				// The closest frequency
				return ((double)(IXVATO_IBS_RAW_BASE_FREQ / counter));
			}
				// Sends the command with calculus in device
			else
			{
				// Preparing the command and sending it
				PrepareCommandStruct(IXVATO_IBS_CommandsID.IXVATO_IBS_WRITE_SENDING_PROC_FREQ_COUNTER);
				// Translating some values to characters
				int[] aux = new int[3];
				Misc.FromIntegerTo3Digits((int)counter, aux);
				m_commandStuff.command[5] = (byte)(48 + aux[0]);
				m_commandStuff.command[6] = (byte)(48 + aux[1]);
				m_commandStuff.command[7] = (byte)(48 + aux[2]);
				aux = null;
				// Sending
				if (!SendCommandGetAnswer()) return(-1.0);

				// The closest frequency
				return ((double)(IXVATO_IBS_PROC_BASE_FREQ / counter));
			}
		}

		/// <summary>
		/// Discovers the sensors connected to this system
		/// </summary>
		public override int DiscoverDevices(String parameter, System.Collections.ArrayList addressList)
		{
			return(this.m_hardwareComms.DiscoverDevices(GetBTDeviceName(), parameter, addressList));
		}

		/// <summary>
		/// Prepares the command argument based on the specified command
		/// </summary>
		private void PrepareCommandStruct(IXVATO_IBS_CommandsID command)
		{
			byte commandEchoOffset = 5; // In all the commands we should discard the first five bytes in the answer

			// It depends on the actual command
			m_commandStuff.dataAnswer[0] = (byte)'0'; // So the answer is not NULL even when the command fails
			m_commandStuff.fullAnswer[0] = (byte)'0'; // So the answer is not NULL even when the command fails

			// The read loop appends at fullAnswerLength, so this must be reset before every
			// command. Otherwise the new reply would be placed after the old one.
			m_commandStuff.fullAnswerLength = 0;

			switch (command)
			{
				case IXVATO_IBS_CommandsID.IXVATO_IBS_SEND_GO_RAW:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'g'; // Second character
					m_commandStuff.command[2] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 3;
					// Commands with no data payload expect only the echo: 3 + 5 = 8 bytes in
					// total.
					m_commandStuff.expectedFullAnswerLength = m_commandStuff.commandLength + commandEchoOffset;
					m_commandStuff.expectedDataAnswerLength = 0;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_SEND_GO_PROC:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'p'; // Second character
					m_commandStuff.command[2] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 3;
					m_commandStuff.expectedFullAnswerLength = m_commandStuff.commandLength + commandEchoOffset;
					m_commandStuff.expectedDataAnswerLength = 0;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_SEND_GO_PROC_TIMED:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'t'; // Second character
					m_commandStuff.command[2] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 3;
					m_commandStuff.expectedFullAnswerLength = m_commandStuff.commandLength + commandEchoOffset;
					m_commandStuff.expectedDataAnswerLength = 0;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_SEND_STOP:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'~'; // Second character
					m_commandStuff.command[2] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 3;
					m_commandStuff.expectedFullAnswerLength = m_commandStuff.commandLength + commandEchoOffset + 15;
					m_commandStuff.expectedDataAnswerLength = 15;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_READ_FIRMWARE_INFO:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'i'; // Second character
					m_commandStuff.command[2] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 3;
					m_commandStuff.expectedFullAnswerLength = m_commandStuff.commandLength + commandEchoOffset + 128;
					m_commandStuff.expectedDataAnswerLength = 128;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_READ_SERIAL_INFO:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'s'; // Second character
					m_commandStuff.command[2] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 3;
					m_commandStuff.expectedFullAnswerLength = m_commandStuff.commandLength + commandEchoOffset + 16;
					m_commandStuff.expectedDataAnswerLength = 16;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_READ_FREQ_COUNTER:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'r'; // Second character
					m_commandStuff.command[2] = (byte)'f'; // Third character
					m_commandStuff.command[3] = (byte)'c'; // Fourth character
					m_commandStuff.command[4] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 5;
					m_commandStuff.expectedFullAnswerLength = m_commandStuff.commandLength + commandEchoOffset + 3;
					m_commandStuff.expectedDataAnswerLength = 3;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_READ_SENDING_PROC_FREQ_COUNTER:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'r'; // Second character
					m_commandStuff.command[2] = (byte)'f'; // Third character
					m_commandStuff.command[3] = (byte)'s'; // Fourth character
					m_commandStuff.command[4] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 5;
					m_commandStuff.expectedFullAnswerLength = m_commandStuff.commandLength + commandEchoOffset + 3;
					m_commandStuff.expectedDataAnswerLength = 3;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_WRITE_FREQ_COUNTER:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'w'; // Second character
					m_commandStuff.command[2] = (byte)'f'; // Third character
					m_commandStuff.command[3] = (byte)'c'; // Fourth character
					m_commandStuff.command[4] = (byte)' '; // Fifth character
					// Callers overwrite indices 5-7 with the chosen counter, so the '004' here is
					// only a default frame.
					m_commandStuff.command[5] = (byte)'0'; // Sixth character
					m_commandStuff.command[6] = (byte)'0'; // Seventh character
					m_commandStuff.command[7] = (byte)'4'; // Eighth character
					m_commandStuff.command[8] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 9;
					// This is the echo length plus 3, but unlike the other cases it does not use
					// commandLength + commandEchoOffset. If the command layout changes, update
					// this constant by hand.
					m_commandStuff.expectedFullAnswerLength = 12;
					m_commandStuff.expectedDataAnswerLength = 0;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_WRITE_SENDING_PROC_FREQ_COUNTER:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'w'; // Second character
					m_commandStuff.command[2] = (byte)'f'; // Third character
					m_commandStuff.command[3] = (byte)'s'; // Fourth character
					m_commandStuff.command[4] = (byte)' '; // Fifth character
					m_commandStuff.command[5] = (byte)'0'; // Sixth character
					m_commandStuff.command[6] = (byte)'0'; // Seventh character
					m_commandStuff.command[7] = (byte)'4'; // Eighth character
					m_commandStuff.command[8] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 9;
					m_commandStuff.expectedFullAnswerLength = 12;
					m_commandStuff.expectedDataAnswerLength = 0;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_WRITE_MEMORY_BYTE:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'w'; // Second character
					m_commandStuff.command[2] = (byte)'m'; // Third character
					m_commandStuff.command[3] = (byte)'r'; // Fourth character
					m_commandStuff.command[4] = (byte)' '; // Fifth character
					m_commandStuff.command[5] = (byte)'0'; // Sixth character
					m_commandStuff.command[6] = (byte)'0'; // Seventh character
					m_commandStuff.command[7] = (byte)'0'; // Eighth character
					m_commandStuff.command[8] = (byte)' '; // 9th character
					m_commandStuff.command[9] = (byte)'0'; // 10th character
					m_commandStuff.command[10] = (byte)'0'; // 11th character
					m_commandStuff.command[11] = (byte)'1'; // 12th character
					m_commandStuff.command[12] = (byte)' '; // 13th character
					// WriteMemoryByte overwrites 5-7 with the address and 13-15 with the value.
					// Indices 9-11 stay '001', a fixed one-byte count.
					m_commandStuff.command[13] = (byte)'0'; // 14th character
					m_commandStuff.command[14] = (byte)'0'; // 15th character
					m_commandStuff.command[15] = (byte)'0'; // 16th character
					m_commandStuff.command[16] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 17;
					m_commandStuff.expectedFullAnswerLength = 20;
					m_commandStuff.expectedDataAnswerLength = 0;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_READ_MEMORY_BLOCK:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'r'; // Second character
					m_commandStuff.command[2] = (byte)'m'; // Third character
					m_commandStuff.command[3] = (byte)'r'; // Fourth character
					m_commandStuff.command[4] = (byte)' '; // Fifth character
					// These digit fields are placeholders. ReadMemoryBlock overwrites indices 5-7
					// with the position and 9-11 with the length as three ASCII digits.
					m_commandStuff.command[5] = (byte)'0'; // Sixth character
					m_commandStuff.command[6] = (byte)'0'; // Seventh character
					m_commandStuff.command[7] = (byte)'0'; // Eighth character
					m_commandStuff.command[8] = (byte)' '; // 9th character
					m_commandStuff.command[9] = (byte)'0'; // 10th character
					m_commandStuff.command[10] = (byte)'0'; // 11th character
					m_commandStuff.command[11] = (byte)'0'; // 12th character
					m_commandStuff.command[12] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 13;
					// This is the base length for a zero-byte read. ReadMemoryBlock adds length +
					// 2 after this call, so reading 20 bytes expects 16 + 22 = 38 bytes.
					m_commandStuff.expectedFullAnswerLength = 16;
					m_commandStuff.expectedDataAnswerLength = 0;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_GET_ACCEL_STATE:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'a'; // Second character
					m_commandStuff.command[2] = (byte)'c'; // Third character
					m_commandStuff.command[3] = (byte)'c'; // Fourth character
					m_commandStuff.command[4] = (byte)'e'; // Fifth character
					m_commandStuff.command[5] = (byte)'l'; // Sixth character
					m_commandStuff.command[6] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 7;
					m_commandStuff.expectedFullAnswerLength = m_commandStuff.commandLength + commandEchoOffset + 2;
					m_commandStuff.expectedDataAnswerLength = 2;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_GET_GYRO_STATE:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'g'; // Second character
					m_commandStuff.command[2] = (byte)'y'; // Third character
					m_commandStuff.command[3] = (byte)'r'; // Fourth character
					m_commandStuff.command[4] = (byte)'o'; // Fifth character
					m_commandStuff.command[5] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 6;
					m_commandStuff.expectedFullAnswerLength = m_commandStuff.commandLength + commandEchoOffset + 2;
					m_commandStuff.expectedDataAnswerLength = 2;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_GET_MAG_STATE:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'m'; // Second character
					m_commandStuff.command[2] = (byte)'a'; // Third character
					m_commandStuff.command[3] = (byte)'g'; // Fourth character
					m_commandStuff.command[4] = (byte)'n'; // Fifth character
					m_commandStuff.command[5] = (byte)'e'; // Sixth character
					m_commandStuff.command[6] = (byte)'t'; // Seventh character
					m_commandStuff.command[7] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 8;
					m_commandStuff.expectedFullAnswerLength = m_commandStuff.commandLength + commandEchoOffset + 2;
					m_commandStuff.expectedDataAnswerLength = 2;
					break;
				case IXVATO_IBS_CommandsID.IXVATO_IBS_GET_INIT_TIME:
					m_commandStuff.command[0] = (byte)'$'; // First character
					m_commandStuff.command[1] = (byte)'t'; // Second character
					m_commandStuff.command[2] = (byte)'i'; // Third character
					m_commandStuff.command[3] = (byte)'m'; // Fourth character
					m_commandStuff.command[4] = (byte)'e'; // Fifth character
					m_commandStuff.command[5] = (byte)'%'; // Last character
					m_commandStuff.commandLength = 6;
					m_commandStuff.expectedFullAnswerLength = m_commandStuff.commandLength + commandEchoOffset + 2;
					m_commandStuff.expectedDataAnswerLength = 2;
					break;
			}

			return;
		}
	}
}
