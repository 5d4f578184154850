using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.IO.Ports;

namespace GyroSensorAPI_CS_Space
{
	/// <summary>
	/// This class holds the specifics of the communication with an IRN device.
	/// </summary>
	internal class DeviceComms_IRN : DeviceComms_Base
	{
		/// <summary>
		/// Holds the result of the last command: whether it succeeded, and the payload that came
		/// after the echo.
		/// </summary>
		protected struct CommandStuff
		{
			public bool answerCommandSend;
			public int answerMessageLength;
			public Byte[] answerMessage;
		}

		protected enum CommandsID
		{
			IRN_STOP,
			IRN_GO,
			IRN_READ_FIRMWARE_VERSION,
			IRN_READ_SERIAL_VERSION,
			IRN_READ_USERDATA,
			IRN_WRITE_USERDATA,
			IRN_GET_GYRO_RANGE,
			IRN_GET_ACC_RANGE,
			IRN_SET_GYRO_RANGE_4G,
			IRN_SET_GYRO_RANGE_12G,
			IRN_SET_GYRO_RANGE_450Deg,
			IRN_SET_GYRO_RANGE_2000Deg,
			IRN_GET_MEMORY_BYTE,
			IRN_ENTER_CALIBRATION_MODE,
			IRN_SET_MEMORY_BYTE,
			IRN_GET_MEMORY_BYTE_BLOCK
		}



		protected CommandStuff m_commandStuff;
		protected Boolean m_alreadyHasEnteredCALMode;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type">The type of hardware communications to be used.</param>
		public DeviceComms_IRN(	HardwareComms_Base.HardwareCommsType type
								)
		: base(	type
				)
		{
			m_commandStuff.answerCommandSend = true;
			m_commandStuff.answerMessageLength = 0;
			// This is the same size as the 5120-byte answer scratch array, so copying an answer
			// into it cannot overflow.
			m_commandStuff.answerMessage = new byte[5120];
			m_alreadyHasEnteredCALMode = false;
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~DeviceComms_IRN()
		{
			m_commandStuff.answerMessage = null;
		}
		
		/// <summary>
		/// Returns the device type to find via Bluetooth.
		/// </summary>
		public override String GetBTDeviceName()
		{
			return "Serial Port";
		}

		/// <summary>
		/// Sends the stop command.
		/// </summary>
		public override Boolean SendStop()
		{
			Boolean retSendCommandWorked;

			retSendCommandWorked = SendCommandGetAnswer( CommandsID.IRN_STOP,
														null,
														0,
														-1);
			if (!retSendCommandWorked)
			{
				return false;
			}

			// After the stop command the device may still send data bytes. The wait and the flush
			// that follows keep that data from being read as the answer to the next command.
			Thread.Sleep(100);
			EmptyInputBuffer();
			// Stopping or starting the device is taken to leave calibration mode, so the next
			// WriteMemoryByte sends CAL again.
			m_alreadyHasEnteredCALMode = false;

			return true;
		}

		/// <summary>
		/// Returns the sensor state of the accelerometer.
		/// </summary>
		public override int GetAccelState()
		{
			return stateOK;
		}

		/// <summary>
		/// Returns the sensor state of the magnetometer.
		/// </summary>
		public override int GetMagState()
		{
			return stateOK;
		}

		/// <summary>
		/// Returns the sensor state of the gyrometer.
		/// </summary>
		public override int GetGyroState()
		{
			return stateOK;
		}

		/// <summary>
		/// Returns the initialization time of the device (in seconds).
		/// </summary>
		public override int GetInitializationTime()
		{
			return 0;
		}

		/// <summary>
		/// Sends the run command.
		/// </summary>
		/// <returns>True if OK, false otherwise.</returns>
		public override Boolean SendGoRaw()
		{
			Boolean retSendCommandWorked;
			
			retSendCommandWorked = SendCommandGetAnswer( CommandsID.IRN_GO,
														null,
														0,
														-1);
			m_alreadyHasEnteredCALMode = false;
			return retSendCommandWorked;
		}

		/// <summary>
		/// Sends the run command with processing.
		/// </summary>
		/// <returns>True if OK, false otherwise.</returns>
		public override Boolean SendGoProc()
		{
			return false;
		}

		/// <summary>
		/// Sends the run command with processing.
		/// </summary>
		/// <returns>True if OK, false otherwise.</returns>
		public override Boolean SendGoProcTimed()
		{
			return false;
		}

		
		/// <summary>
		/// Sends a command given by its ID, following the commands table
		/// of the ZIIRN module. On top of this it will write and read
		/// in the serial port stream.
		/// It is the higher-level function that deals with the sending of commands.
		/// overrideAnswerSize can be set to -1 if the answer has a well-defined size that can be found elsewhere
		/// (GetCommandInfo family of functions), and a positive value when this is not the case, such as
		/// the module user name that can have varying sizes.
		/// </summary>
		protected Boolean SendCommandGetAnswer(
												CommandsID commandID,
												Byte[] extraCommandInfo, // can be null
												Int32 extraCommandInfoSize, // can be zero
												Int32 overrideExpectedAnswerSize
												)
		{
			Boolean	retSendCommandWorked = true;

			/* command */
			Int32 commandLength = 0;
			Boolean commandHasEcho = false;
			Boolean commandHasAnswerOtherThanEcho = false;
			Byte[] mCommand = new Byte[5120];
			
			/* answer */
			Byte[] mAnswer = new Byte[5120];
			Int32 mAnswerIndex = 0;
			Int32 mCommandAnswerLength = -1;
			Int32 readCount; // number of bytes read in each individual (partial) read

			/* get all the necessary command info including the command */
			GetCommandInfo(commandID,
							mCommand,
							ref commandLength,
							ref mCommandAnswerLength,
							ref commandHasEcho,
							ref commandHasAnswerOtherThanEcho);
				
			// The override is used only when it is larger than the table length. Commands with -1
			// in the table therefore need a non-negative override, or they fail before anything is
			// written.
			if (overrideExpectedAnswerSize > mCommandAnswerLength) // case when we know a complete info about what to expect as answer from the device.
				// in this case, trying to read without having read enough is not a problem because there are guidelines as to when to stop reading ("blind" mode is not needed).
				// a special situation is for a memory block read. In this case the user must know the expected result size beforehand (factor of 11)
			{
				mCommandAnswerLength = overrideExpectedAnswerSize;
			}

			/* some commands won't ever have an answer */
			if (mCommandAnswerLength < 0) // this case may always happen in one special case: writing something to the user name.
			{
				// the use of this case should have been made so that overrideAnswerSize also had been passed along
				mCommand = null;
				mAnswer = null;
				// No command is written in this case. The call reports failure and sets
				// answerCommandSend to false.
				m_commandStuff.answerCommandSend = false;
				return false;
			}

			/* maybe we have to write in the user data, in which case extraCommandInfo must have already been written into the command */
			if (extraCommandInfo != null)
			{
				// The argument text follows the command prefix directly, for example "M " then
				// "041\r".
				Array.Copy(	extraCommandInfo, // source
							0, // sourceIndex
							mCommand, // destination
							commandLength, // destinationIndex
							extraCommandInfoSize); // count
				commandLength += extraCommandInfoSize;
			}


			/* send the command */
			Write(mCommand, commandLength);
				
			/* get the answer */
			if (commandHasEcho || commandHasAnswerOtherThanEcho)
			{
				Int32 nTrials = 0;
				for ( ; ; ) // keep trying to get info
				{
					readCount = Read(	mAnswer, // dataArray
										mAnswerIndex, // index
										5120-mAnswerIndex // maxSize
										);
	
					if (readCount > 0) // something was indeed found
					{
						mAnswerIndex += readCount;
						// The read stops once enough bytes have arrived. Otherwise it waits until
						// about 257 empty reads of 100 ms each have passed, which is roughly 25
						// seconds.
						if (mAnswerIndex >= mCommandAnswerLength)
							break; // we know the command was already answered finished, so no need to trying reading any more
						else
							continue;
					}
					// else
					{
						Thread.Sleep(100); // snooze 100 miliseconds
						nTrials++;
						// A command whose answer never reaches the expected length waits for this
						// full timeout before it is judged.
						if (nTrials > 256)
							break; // too long with nothing to read. by default is also the decision when a command is asked that has no answer associated with it.
					}
				}

				/* see if the answer corresponds to what was asked */
				if (commandHasEcho
					&& (!CompareEcho(mCommand, // command
								mAnswer, // mAnswer
								commandLength, // size
								0, // startCommand
								0))) // startEcho
				{
					retSendCommandWorked = false;
				}

				if (	retSendCommandWorked
						&& commandHasAnswerOtherThanEcho)
				{
					// The payload starts right after the echo. Two bytes are dropped from the end,
					// and the length is clamped to 0 when the answer is shorter than that.
					m_commandStuff.answerMessageLength = Math.Max(mAnswerIndex-commandLength-2, 0); // ignore the response ID
					Array.Copy(	mAnswer, // source
								commandLength, // starting point in source
								m_commandStuff.answerMessage, // dest
								0, // beginning
								m_commandStuff.answerMessageLength); // size
				}
				else
				{
					m_commandStuff.answerMessageLength = 0;
				}
			}
			else
			{
				m_commandStuff.answerMessageLength = 0;
			}

				
			mCommand = null;
			mAnswer = null;
			m_commandStuff.answerCommandSend = retSendCommandWorked;
			return retSendCommandWorked;
		}

		/// <summary>
		/// Compares both echo streams.
		/// </summary>
		/// <param name="command">Sent command.</param>
		/// <param name="echo">Answer sent back.</param>
		/// <param name="size">Size that should match.</param>
		/// <param name="startCommand">Starting point on the command for comparison.</param>
		/// <param name="startEcho">Starting point on the echo for comparison.</param>
		protected Boolean CompareEcho(	Byte[] command,
										Byte[] echo,
										Int32 size,
										Int32 startCommand,
										Int32 startEcho)
		{
			for (Int32 i=0 ; i<size ; i++)
			{
				if (command[startCommand+i] != echo[startEcho+i])
				{
					return false;
				}
			}

			return true;
		}


		/// <summary>
		/// Gets the stream information corresponding to a given command.
		/// This is a set of rules for each command in the ZIIRN module interface.
		/// </summary>
		/// <param name="commandID">Which command to get the information from.</param>
		/// <param name="command">Command to be filled up.</param>
		/// <param name="commandLength">Size of the command.</param>
		/// <param name="answerLength">Expected size of the device's answer.</param>
		/// <param name="hasEcho">True if there usually is an echo.</param>
		/// <param name="hasAnswerOtherThanEcho">True if there usually is any information after the echo, that the caller may get.</param>
		protected void GetCommandInfo(
										CommandsID commandID,
										Byte[] command,
										ref Int32 commandLength,
										ref Int32 answerLength,
										ref Boolean hasEcho,
										ref Boolean hasAnswerOtherThanEcho)
		{
			switch(commandID)
			{
				/* IRN_STOPs */
				case CommandsID.IRN_STOP:
				{
					// This command and IRN_GO read no answer, so they succeed as soon as they are
					// written.
					command[0] = 0x1B; // "esc" for stop command
					commandLength = 1;
					answerLength = 0;
					hasEcho = false;
					hasAnswerOtherThanEcho = false;
					break;
				}
				
				/* PUT SENSOR ON RUNNING MODE */
				case CommandsID.IRN_GO:
				{
					command[0] = 0x47; // "G"
					command[1] = 0x0D; // CR
					commandLength = 2;
					answerLength = 0;
					hasEcho = false;
					hasAnswerOtherThanEcho = false;
					break;
				}

				/* GET FIRMWARE VERSION */
				case CommandsID.IRN_READ_FIRMWARE_VERSION:
				{
					command[0] = 0x52; // "R"
					command[1] = 0x20; // space
					command[2] = 0x56; // "V"
					command[3] = 0x45; // "E"
					command[4] = 0x52; // "R"
					command[5] = 0x0D; // CR
					commandLength = 6;
					answerLength = 27;
					hasEcho = true;
					hasAnswerOtherThanEcho = true;
					break;
				}
				
				/* GET SERIAL VERSION */
				case CommandsID.IRN_READ_SERIAL_VERSION:
				{
					command[0] = 0x52; // "R"
					command[1] = 0x20; // space
					command[2] = 0x53; // "S"
					command[3] = 0x45; // "E"
					command[4] = 0x52; // "R"
					command[5] = 0x0D; // CR
					commandLength = 6;
					answerLength = 28;
					hasEcho = true;
					hasAnswerOtherThanEcho = true;
					break;
				}

				/* READ USER NAME */
				case CommandsID.IRN_READ_USERDATA:
				{
					command[0] = 0x52; // "R"
					command[1] = 0x20; // space
					command[2] = 0x55; // "U"
					command[3] = 0x44; // "D"
					command[4] = 0x31; // "1"
					command[5] = 0x0D; // CR
					commandLength = 6;

					/*
					 * this is the most complex case here.
					 * it has variable answer length,
					 * and has to actually get the size from the module
					 * (done after the answer is parsed though)
					 */
					answerLength = -1;
					hasEcho = true;
					hasAnswerOtherThanEcho = true;
					break;
				}

				/* WRITE USER NAME */
				case CommandsID.IRN_WRITE_USERDATA:
				{
					command[0] = 0x53; // "S"
					command[1] = 0x20; // space
					command[2] = 0x55; // "U"
					command[3] = 0x44; // "D"
					command[4] = 0x31; // "1"
					command[5] = 0x20; // space
					commandLength = 6;

					/*
					 * this is the most complex case here.
					 * it has variable answer length,
					 * and has to actually get the size from the module
					 * (done after the answer is parsed though)
					 */
					answerLength = -1;
					hasEcho = true;
					hasAnswerOtherThanEcho = true;
					break;
				}

				/* READ CURRENT GYRO UNITS CONFIGURATION */
				case CommandsID.IRN_GET_GYRO_RANGE:
				{
					command[0] = 0x52; // "R"
					command[1] = 0x20; // space
					command[2] = 0x47; // "G"
					command[3] = 0x52; // "R"
					command[4] = 0x47; // "G"
					command[5] = 0x0D; // CR
					commandLength = 6;
					answerLength = 15;
					hasEcho = true;
					hasAnswerOtherThanEcho = true;
					break;
				}

				/* READ CURRENT ACCELEROMETER UNITS CONFIGURATION */
				case CommandsID.IRN_GET_ACC_RANGE:
				{
					command[0] = 0x52; // "R"
					command[1] = 0x20; // space
					command[2] = 0x41; // "A"
					command[3] = 0x52; // "R"
					command[4] = 0x47; // "G"
					command[5] = 0x0D; // CR
					commandLength = 6;
					answerLength = 15;
					hasEcho = true;
					hasAnswerOtherThanEcho = true;
					break;
				}

				/* SET ACCELEROMETER UNITS CONFIGURATION TO 4G */
				case CommandsID.IRN_SET_GYRO_RANGE_4G:
				{
					command[0] = 0x53; // "S"
					command[1] = 0x20; // space
					command[2] = 0x41; // "A"
					command[3] = 0x52; // "R"
					command[4] = 0x47; // "G"
					command[5] = 0x20; // space
					command[6] = 0x30; // "0"
					command[7] = 0x0D; // CR
					commandLength = 8;
					// No payload is kept for this command. The answer is only read until 17 bytes
					// arrive or the timeout ends, and then the echo is checked.
					answerLength = 17;
					hasEcho = true;
					hasAnswerOtherThanEcho = false;
					break;
				}

				/* SET ACCELEROMETER UNITS CONFIGURATION TO 12G */
				case CommandsID.IRN_SET_GYRO_RANGE_12G:
				{
					command[0] = 0x53; // "S"
					command[1] = 0x20; // space
					command[2] = 0x41; // "A"
					command[3] = 0x52; // "R"
					command[4] = 0x47; // "G"
					command[5] = 0x20; // space
					command[6] = 0x31; // "1"
					command[7] = 0x0D; // CR
					commandLength = 8;
					answerLength = 17;
					hasEcho = true;
					hasAnswerOtherThanEcho = false;
					break;
				}

				/* SET GYROMETER UNITS CONFIGURATION TO 450 degrees/sec */
				case CommandsID.IRN_SET_GYRO_RANGE_450Deg:
				{
					command[0] = 0x53; // "S"
					command[1] = 0x20; // space
					command[2] = 0x47; // "G"
					command[3] = 0x52; // "R"
					command[4] = 0x47; // "G"
					command[5] = 0x20; // space
					command[6] = 0x30; // "0"
					command[7] = 0x0D; // CR
					commandLength = 8;
					answerLength = 17;
					hasEcho = true;
					hasAnswerOtherThanEcho = false;
					break;
				}

				/* SET GYROMETER UNITS CONFIGURATION TO 2,000 degrees/sec */
				case CommandsID.IRN_SET_GYRO_RANGE_2000Deg:
				{
					command[0] = 0x53; // "S"
					command[1] = 0x20; // space
					command[2] = 0x47; // "G"
					command[3] = 0x52; // "R"
					command[4] = 0x47; // "G"
					command[5] = 0x20; // space
					command[6] = 0x31; // "1"
					command[7] = 0x0D; // CR
					commandLength = 8;
					answerLength = 17;
					hasEcho = true;
					hasAnswerOtherThanEcho = false;
					break;
				}

				/* READ BYTE FROM MEMORY BLOCK */
				case CommandsID.IRN_GET_MEMORY_BYTE:
				{
					command[0] = 0x4D; // "M"
					command[1] = 0x20; // space
					commandLength = 2;
					answerLength = 17;
					hasEcho = true;
					hasAnswerOtherThanEcho = true;
					break;
				}
				
				/* ENTER CALIBRATION MODE */
				case CommandsID.IRN_ENTER_CALIBRATION_MODE:
				{
					command[0] = 0x43; // "C"
					command[1] = 0x41; // "A"
					command[2] = 0x4C; // "L"
					command[3] = 0x0D; // CR
					commandLength = 4;
					answerLength = 28;
					hasEcho = true;
					hasAnswerOtherThanEcho = true;
					break;
				}

				/* WRITE BYTE IN MEMORY BLOCK */
				case CommandsID.IRN_SET_MEMORY_BYTE:
				{
					command[0] = 0x57; // "W"
					command[1] = 0x20; // space
					commandLength = 2;
					answerLength = 23;
					// Without an echo the payload copy still begins after commandLength bytes,
					// which here includes the 10 argument bytes.
					hasEcho = false;
					hasAnswerOtherThanEcho = true;
					break;
				}

				/* READ BYTES FROM MEMORY BLOCK */
				case CommandsID.IRN_GET_MEMORY_BYTE_BLOCK:
				{
					command[0] = 0x4D; // "M"
					command[1] = 0x20; // space
					commandLength = 2;

					/*
					 * this is the most complex case here.
					 * it has variable answer length,
					 * and has to actually get the size from the module
					 * (done after the answer is parsed though)
					 */
					answerLength = -1;
					hasEcho = true;
					hasAnswerOtherThanEcho = true;
					break;
				}

				default:
				{
					break;
				}
			}
		}

		/// <summary>
		/// See description in parent class.
		/// </summary>
		public override Boolean ReadMemoryByte(int position, ref byte retval) // warning, external position value starts at 1, not 0.
		{
			// Positions are 1-based and go up to 250. They are sent as three ASCII digits, so 41
			// becomes "041".
			if ((position < 1) || (position >250))
			{
				return false;
			}
			
			// prepare the command
			Int32 extraSize = 4;
			byte[] extraCommandInfo = new byte[extraSize];
			Int32[] position3Digits = new Int32[3];
			Misc.FromIntegerTo3Digits(position, position3Digits);
			extraCommandInfo[0] = (byte)(48+position3Digits[0]);
			extraCommandInfo[1] = (byte)(48+position3Digits[1]);
			extraCommandInfo[2] = (byte)(48+position3Digits[2]);
			extraCommandInfo[3] = 0x0D; // CR

			SendCommandGetAnswer( CommandsID.IRN_GET_MEMORY_BYTE,
									extraCommandInfo,
									extraSize,
									-1);
			extraCommandInfo = null;

			// command failed
			if (!m_commandStuff.answerCommandSend)
			{
				return false;
			}

			// answer bad size
			if (m_commandStuff.answerMessageLength != 9)
			{
				return false;
			}

			// okay now, the position part of the answer doesn't matter.
			// convert the value part of the answer into a byte.
			retval = 0;
			// The value is rebuilt from its three digits. For example, "255" gives 200 + 50 + 5 =
			// 255. Each term is cast to byte on its own, so a value above 255 wraps around.
			retval += (byte)((m_commandStuff.answerMessage[6]-48)*100);
			retval += (byte)((m_commandStuff.answerMessage[7]-48)*10);
			retval += (byte)(m_commandStuff.answerMessage[8]-48);

			return true;
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override Boolean ReadMemoryBlock(int position, int length, byte[] dataBlock)
		{
			if (length == 0) // no request for data
			{
				return false;
			}

			// The last position requested is position+length-1, and it must not exceed 250.
			if ((position < 1) || ((position+length-1)>250)) // the position has to be relative to the total size of the memory
			{
				return false;
			}
			
			// prepare the command
			Int32 extraSize = 8;
			byte[] extraCommandInfo = new byte[extraSize];
			Int32[] position3Digits = new Int32[3];
			Misc.FromIntegerTo3Digits(position, position3Digits);
			Int32[] lastPosition3Digits = new Int32[3];
			Misc.FromIntegerTo3Digits(position+length-1, lastPosition3Digits);
			extraCommandInfo[0] = (byte)(48+position3Digits[0]);
			extraCommandInfo[1] = (byte)(48+position3Digits[1]);
			extraCommandInfo[2] = (byte)(48+position3Digits[2]);
			extraCommandInfo[3] = 0x2D; // "-"
			extraCommandInfo[4] = (byte)(48+lastPosition3Digits[0]);
			extraCommandInfo[5] = (byte)(48+lastPosition3Digits[1]);
			extraCommandInfo[6] = (byte)(48+lastPosition3Digits[2]);
			extraCommandInfo[7] = 0x0D; // CR

			// Each byte takes 11 answer characters. Adding 10 to 11*length makes the read wait for
			// the echo and the trailing bytes as well.
			int expectedAnswerSize = 11*length+10;
			SendCommandGetAnswer( CommandsID.IRN_GET_MEMORY_BYTE_BLOCK,
									extraCommandInfo,
									extraSize,
									expectedAnswerSize);
			extraCommandInfo = null;

			// command failed
			if (!m_commandStuff.answerCommandSend)
			{
				return false;
			}

			// answer bad size
			if (m_commandStuff.answerMessageLength != 11*length-2)
			{
				return false;
			}

			// okay now, the position part of the answer doesn't matter.
			// convert the value part of the answer into a byte.
			for (int i=0 ; i<length ; i++)
			{
				dataBlock[i] = 0;
				// Record i begins at 11*i, and its value digits sit at offsets 6 to 8, the same
				// layout as a single-byte read.
				dataBlock[i] += (byte)((m_commandStuff.answerMessage[11*i+6]-48)*100);
				dataBlock[i] += (byte)((m_commandStuff.answerMessage[11*i+7]-48)*10);
				dataBlock[i] += (byte)((m_commandStuff.answerMessage[11*i+8]-48));
			}

			return true;
		}

		/// <summary>
		/// See description of this function in the parent classes.
		/// </summary>
		public Boolean ReadMemoryFloat(int position, ref float retval) // warning, external position value starts at 1, not 0.
		{
			byte[] readBytes = new byte[4];
			// The four bytes are read with separate commands in increasing position order.
			// BitConverter then assembles them in host byte order.
			if (!ReadMemoryByte(position, ref readBytes[0]))
			{
				return false;
			}

			if (!ReadMemoryByte(position+1, ref readBytes[1]))
			{
				return false;
			}

			if (!ReadMemoryByte(position+2, ref readBytes[2]))
			{
				return false;
			}

			if (!ReadMemoryByte(position+3, ref readBytes[3]))
			{
				return false;
			}
			
			retval = BitConverter.ToSingle(readBytes, 0);
			return true;
		}

		/// <summary>
		/// See description in the parent class.
		/// </summary>
		public override Boolean WriteMemoryByte(int position, byte wbyte) // warning, external position value starts at 1, not 0.
		{
			// Calibration mode is entered only once. The flag is cleared again by SendStop and
			// SendGoRaw.
			if (!m_alreadyHasEnteredCALMode)
			{
				if (!SendCommandGetAnswer( CommandsID.IRN_ENTER_CALIBRATION_MODE,
										null,
										0,
										-1))
				{
					return false;
				}

				String expectedAnswer = "Ready for Calibration"; // ignore the initial CR , excepted because it is an echo
				// The first answer character is skipped. The rest must match the expected text
				// exactly, or the write is not attempted.
				String realAnswer = Misc.ConvertArrayToString(
																m_commandStuff.answerMessage,
																1,
																m_commandStuff.answerMessageLength-1);
				if (String.Compare(expectedAnswer,realAnswer) != 0)
				{
					return false;
				}

				m_alreadyHasEnteredCALMode = true;
			}

			// prepare the command
			Int32 extraSize = 10;
			byte[] extraCommandInfo = new byte[extraSize];
			Int32[] position3Digits = new Int32[3];
			Misc.FromIntegerTo3Digits(position, position3Digits);
			Int32[] byte3Digits = new Int32[3];
			Misc.FromIntegerTo3Digits(wbyte, byte3Digits);
			extraCommandInfo[0] = (byte)(48+position3Digits[0]);
			extraCommandInfo[1] = (byte)(48+position3Digits[1]);
			extraCommandInfo[2] = (byte)(48+position3Digits[2]);
			extraCommandInfo[3] = 0x20; // space
			extraCommandInfo[4] = 0x3D; // "="
			extraCommandInfo[5] = 0x20; // space
			extraCommandInfo[6] = (byte)(48+byte3Digits[0]);
			extraCommandInfo[7] = (byte)(48+byte3Digits[1]);
			extraCommandInfo[8] = (byte)(48+byte3Digits[2]);
			extraCommandInfo[9] = 0x0D; // CR

			SendCommandGetAnswer( CommandsID.IRN_SET_MEMORY_BYTE,
									extraCommandInfo,
									extraSize,
									-1);

			if (!m_commandStuff.answerCommandSend)
			{
				extraCommandInfo = null;
				return false;
			}

			if (m_commandStuff.answerMessageLength != 9)
			{
				extraCommandInfo = null;
				return false;
			}

			// The first 9 payload characters must repeat "PPP = VVV", the position and value that
			// were sent.
			if (!CompareEcho(m_commandStuff.answerMessage,
							extraCommandInfo,
							9,
							0,
							0))
			{
				extraCommandInfo = null;
				return false;
			}

			extraCommandInfo = null;
			return true; // the value in this module memory has been changed and device is now waiting for new inputs
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override String GetFirmwareVersion()
		{
			SendCommandGetAnswer(	CommandsID.IRN_READ_FIRMWARE_VERSION,
									null,0,-1);

			if (!m_commandStuff.answerCommandSend)
			{
				return null;
			}

			return Misc.ConvertArrayToString(	m_commandStuff.answerMessage,
												0,
												m_commandStuff.answerMessageLength);
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override String GetSerialVersion()
		{
			SendCommandGetAnswer(	CommandsID.IRN_READ_SERIAL_VERSION,
									null,0,-1);

			if (!m_commandStuff.answerCommandSend)
			{
				return null;
			}

			// The first 6 payload characters are dropped, and the remaining text is trimmed.
			return Misc.ConvertArrayToString(	m_commandStuff.answerMessage,
												6,
												m_commandStuff.answerMessageLength-6).Trim();
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override String GetUserData()
		{
			Byte param = 0;
			// The byte at position 41 gives the length of the stored user data.
			if (!ReadMemoryByte(41, ref param)) // find the maximum size of the stored string that can be read.
			{
				return null;
			}

			// For example, a stored length of 12 gives an expected answer of 20 bytes.
			Int32 answerSize = param+8; // add 8 characters to that size for the ID of the response.

			SendCommandGetAnswer(	CommandsID.IRN_READ_USERDATA,
									null,0,answerSize);

			if (!m_commandStuff.answerCommandSend)
			{
				return null;
			}

			return Misc.ConvertArrayToString(	m_commandStuff.answerMessage,
												0,
												m_commandStuff.answerMessageLength-1);
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override Boolean SetUserData(String userData)
		{
			// The 23-byte array leaves room for 20 characters plus the CR.
			if (userData.Length > 20) // cannot fit
			{
				return false;
			}
			
			Byte[] extraCommandInfo = new Byte[23];
			char[] chrArray = userData.ToCharArray();
			for (int i=0 ; i<userData.Length ; i++)
			{
				// The (byte) cast keeps only the low 8 bits of each UTF-16 character.
				extraCommandInfo[i] = (byte)(chrArray[i]);
			}
			extraCommandInfo[userData.Length] = 0x0D; // CR character

			Int32 expectedAnswerSize = 2*userData.Length+10; // no clue about the exact answer size, but it's usually twice as big as the command (at least based on what we've observed so far).

			SendCommandGetAnswer(	CommandsID.IRN_WRITE_USERDATA,
									extraCommandInfo,
									userData.Length+1, // adding the CR character
									expectedAnswerSize );
			
			extraCommandInfo = null;
			chrArray = null;

			if (!m_commandStuff.answerCommandSend)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override Boolean IsRange_4G()
		{
			SendCommandGetAnswer(	CommandsID.IRN_GET_ACC_RANGE,
									null,0,-1);

			// answer couldn't be obtained
			if (!m_commandStuff.answerCommandSend)
			{
				return false;
			}
			
			// The search covers the whole payload, so a '0' or '1' anywhere in it counts,
			// including one in the echoed label text.
			for (int i=0 ; i<m_commandStuff.answerMessageLength ; i++)
			{
				if (m_commandStuff.answerMessage[i] == 48) // ascii for "0"
				{
					return true; // found
				}
			}

			return false; // not found
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override Boolean IsRange_12G()
		{
			SendCommandGetAnswer(	CommandsID.IRN_GET_ACC_RANGE,
									null,0,-1);

			// answer couldn't be obtained
			if (!m_commandStuff.answerCommandSend)
			{
				return false;
			}
			
			for (int i=0 ; i<m_commandStuff.answerMessageLength ; i++)
			{
				if (m_commandStuff.answerMessage[i] == 49) // ascii for "1"
				{
					return true; // found
				}
			}

			return false; // not found
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override Boolean IsRange_450Deg()
		{
			SendCommandGetAnswer(	CommandsID.IRN_GET_GYRO_RANGE,
									null,0,-1);

			// answer couldn't be obtained
			if (!m_commandStuff.answerCommandSend)
			{
				return false;
			}
			
			for (int i=0 ; i<m_commandStuff.answerMessageLength ; i++)
			{
				if (m_commandStuff.answerMessage[i] == 48) // ascii for "0"
				{
					return true; // found
				}
			}

			return false; // not found
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override Boolean IsRange_2000Deg()
		{
			SendCommandGetAnswer(	CommandsID.IRN_GET_GYRO_RANGE,
									null,0,-1);

			// answer couldn't be obtained
			if (!m_commandStuff.answerCommandSend)
			{
				return false;
			}
			
			for (int i=0 ; i<m_commandStuff.answerMessageLength ; i++)
			{
				if (m_commandStuff.answerMessage[i] == 49) // ascii for "1"
				{
					return true; // found
				}
			}

			return false; // not found
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override Boolean SetRange_4G()
		{
			SendCommandGetAnswer(	CommandsID.IRN_SET_GYRO_RANGE_4G,
									null,0,-1);

			// answer couldn't be obtained
			if (!m_commandStuff.answerCommandSend)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override Boolean SetRange_12G()
		{
			SendCommandGetAnswer(	CommandsID.IRN_SET_GYRO_RANGE_12G,
									null,0,-1);

			// answer couldn't be obtained
			if (!m_commandStuff.answerCommandSend)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override Boolean SetRange_450Deg()
		{
			SendCommandGetAnswer(	CommandsID.IRN_SET_GYRO_RANGE_450Deg,
									null,0,-1);

			// answer couldn't be obtained
			if (!m_commandStuff.answerCommandSend)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override Boolean SetRange_2000Deg()
		{
			SendCommandGetAnswer(	CommandsID.IRN_SET_GYRO_RANGE_2000Deg,
									null,0,-1);

			// answer couldn't be obtained
			if (!m_commandStuff.answerCommandSend)
			{
				return false;
			}

			return true;
		}

		
		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override double GetHardwareFreq(Boolean calculusInDevice)
		{
			Byte firmwareLow = 0;
			Byte firmwareHigh = 0;
			Byte firmwareLoopCounter = 0;

			if (	ReadMemoryByte(42, ref firmwareLow)
					&& ReadMemoryByte(43, ref firmwareHigh)
					&& ReadMemoryByte(44, ref firmwareLoopCounter))
			{
				return GetFrequencyFromBytes(firmwareLow,
											firmwareHigh,
											firmwareLoopCounter);
			}
			else
			{
				return -1.0; // could not retreive data
			}
		}

		/// <summary>
		/// Gets the hardware frequency from the IRN board jitter parameters, as written
		/// on the board.
		/// </summary>
		public double GetFrequencyFromBytes(
								Byte low,
								Byte high,
								Byte loopCounter)
		{
			// The period is (loopCounter+1) × (256·high+low) clock ticks at 7,370,000 Hz. For
			// example, low 0x40, high 0x1F and loop 0 give 8000 ticks, about 1.085 ms, or about
			// 921 Hz.
			double timeDelay = ((loopCounter+1)
								*(256*high+low))
								/7370000.0;
			return ((double)1.0)/timeDelay;
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override double SetHardwareFreq(double newFreq,
												Boolean calculusInDevice)
		{			
			Int32 result = 1;

			// find the delay
			double delay = ((double)1.0)/newFreq*7370000.0;
			
			// find the value for loopcounter to be in range without divider.
			Int32 loopCounter = (Int32)Math.Floor( (double)(delay/65535.0) );

			// find the best low and high bytes from these to play with.
			byte[] lowHighBytes = BitConverter.GetBytes((ushort)(delay/(loopCounter+1)));

			// send them to the hardware itself.
			byte newJitterLow = lowHighBytes[0];
			byte newJitterHigh = lowHighBytes[1];
			byte newJitterLoopCounter = (byte)(loopCounter);
			if ((result == 1) && WriteMemoryByte(42, newJitterLow)
				&& WriteMemoryByte(43, newJitterHigh)
				&& WriteMemoryByte(44, newJitterLoopCounter))
			{
				// The returned frequency is recomputed from the bytes that were written, so it can
				// differ slightly from newFreq because of rounding.
				return GetFrequencyFromBytes(	newJitterLow,
												newJitterHigh,
												newJitterLoopCounter);
			}
			else
			{
				return -1.0; // could not retreive data
			}
		}

		/// <summary>
		/// See the description in the parent class.
		/// </summary>
		public override Int32 DiscoverDevices(	String parameter,
												System.Collections.ArrayList addressList)
		{
			return m_hardwareComms.DiscoverDevices(	GetBTDeviceName(),
													parameter,
													addressList);
		}
	}
}
