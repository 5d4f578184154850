using System;

namespace GyroSensorAPI_CS_Space
{
	// Summary:
	//     Class to convert data from binary format to the processed data format.
	class SerialConverter_11_INV_bin : SerialConverter_Base
	{
		
		public const int FIRST_COUNT = 0;
		/// <summary>
		/// The count is 13 bits, running 0 to 8191.
		/// </summary>
		public const int LAST_COUNT = (1 << 13) - 1;

		public const int N_RAW_DATA_NUMBERS = 11;
		public const int SIZE_PER_RAW_DATA_NUMBER = 2;		// Bytes.
		public const int SIZE_OF_PACKET_SEPARATOR = 2;		// Bytes.
		public const int SIZE_PER_PACKET = N_RAW_DATA_NUMBERS * SIZE_PER_RAW_DATA_NUMBER;		// Bytes.
		public const int SIZE_PER_PACKET_WITH_PACKET_SEPARATOR = SIZE_PER_PACKET + SIZE_OF_PACKET_SEPARATOR;		// Bytes.

		protected int m_lastCount;
		protected int m_currentCycle;


		//  ********************* methods ********************* 
		// Summary:
		//     Constructor of class.
		public SerialConverter_11_INV_bin() : base(SIZE_PER_PACKET, SIZE_OF_PACKET_SEPARATOR, 0,  -1 /* Must be negative if we don't know the output data rate */ )
		{
			m_lastCount = FIRST_COUNT - 1;
			m_currentCycle = 0;
		}		// End of constructor

		
		// Summary:
		//     Destructor of class.
		~SerialConverter_11_INV_bin()
		{
		}		// End of destructor


		public override int LookForPacketSeparator(int start)
		{
			for (int i = start; i < m_usedBuffer - SIZE_OF_PACKET_SEPARATOR; i++)
			{
				// Here a separator is FF FF followed by a byte other than FF.
				if ( (m_buffer[i] == 0xFF) && (m_buffer[i+1] == 0xFF) && (m_buffer[i+2] != 0xFF))
					return i + 2;
			}
			return -1;
		}		// End of method LookForPacketSeparator
		
		
		public override ulong PopFrameData(out System.Object retval)
		{
			retval = m_preparedData.Dequeue();
			return ((RawFrameData)retval).m_uniqueID;
		}		// End of method PopFrameData
		
		
		//  ********************* protected methods ********************* 
		
		public override void ParseBuffer(byte[] buffer, int index)
		{
			RawFrameData rawFrameData;
			rawFrameData = new RawFrameData();
			
			// Get output packet.
			m_maskedPacket[1] = buffer[index+0];
			m_maskedPacket[0] = buffer[index+1];
			m_maskedPacket[3] = buffer[index+2+1];
			m_maskedPacket[2] = buffer[index+2];
			m_maskedPacket[5] = buffer[index+4+1];
			m_maskedPacket[4] = buffer[index+4];
			m_maskedPacket[7] = buffer[index+6+1];
			m_maskedPacket[6] = buffer[index+6];
			m_maskedPacket[9] = buffer[index+8+1];
			m_maskedPacket[8] = buffer[index+8];
			m_maskedPacket[11] = buffer[index+10+1];
			m_maskedPacket[10] = buffer[index+10];
			m_maskedPacket[13] = buffer[index+12+1];
			m_maskedPacket[12] = buffer[index+12];
			m_maskedPacket[15] = buffer[index+14+1];
			m_maskedPacket[14] = buffer[index+14];
			m_maskedPacket[17] = buffer[index+16+1];
			m_maskedPacket[16] = buffer[index+16];
			m_maskedPacket[19] = buffer[index+18+1];
			m_maskedPacket[18] = buffer[index+18];
			m_maskedPacket[21] = buffer[index+20+1];
			m_maskedPacket[20] = buffer[index+20];
	    	
			// Convert to unsigned numbers
			rawFrameData.m_count = BitConverter.ToUInt16(m_maskedPacket, 0);
			// Subtracting Int16.MinValue moves signed values into unsigned range. Example: -1
			// becomes 32767 and 0 becomes 32768.
			rawFrameData.m_gyroX = (ushort)(BitConverter.ToInt16(m_maskedPacket, SIZE_PER_RAW_DATA_NUMBER) - Int16.MinValue );
			rawFrameData.m_gyroY = (ushort)(BitConverter.ToInt16(m_maskedPacket, 2*SIZE_PER_RAW_DATA_NUMBER) - Int16.MinValue);
			rawFrameData.m_gyroZ = (ushort)(BitConverter.ToInt16(m_maskedPacket, 3*SIZE_PER_RAW_DATA_NUMBER) - Int16.MinValue);
			// Dividing the accelerometer by 16 before the shift drops its low 4 bits.
			rawFrameData.m_accX = (ushort)(BitConverter.ToInt16(m_maskedPacket, 4*SIZE_PER_RAW_DATA_NUMBER) / 16 - Int16.MinValue);
			rawFrameData.m_accY = (ushort)(BitConverter.ToInt16(m_maskedPacket, 5*SIZE_PER_RAW_DATA_NUMBER) / 16 - Int16.MinValue);
			rawFrameData.m_accZ = (ushort)(BitConverter.ToInt16(m_maskedPacket, 6*SIZE_PER_RAW_DATA_NUMBER) / 16 - Int16.MinValue);
			// On the wire the magnet Y field comes before X, and the order is swapped here.
			rawFrameData.m_magY = (ushort)(BitConverter.ToInt16(m_maskedPacket, 7*SIZE_PER_RAW_DATA_NUMBER) - Int16.MinValue);
			rawFrameData.m_magX = (ushort)(BitConverter.ToInt16(m_maskedPacket, 8*SIZE_PER_RAW_DATA_NUMBER) - Int16.MinValue);
			rawFrameData.m_magZ = (ushort)(BitConverter.ToInt16(m_maskedPacket, 9*SIZE_PER_RAW_DATA_NUMBER) - Int16.MinValue);
			rawFrameData.m_temp = (ushort)(BitConverter.ToInt16(m_maskedPacket, 10*SIZE_PER_RAW_DATA_NUMBER) - Int16.MinValue);
			
			// Note: no suffices are needed now. Rollovers can be as frequent as every 5 seconds in some magnetic conditions and thus we need a 'cycles' field.
			
			if (rawFrameData.m_count < m_lastCount)
			{
				m_currentCycle++;
			}
			m_lastCount = rawFrameData.m_count;
			
			// Add the cycles
			rawFrameData.m_cycle = (ushort)m_currentCycle;
			// Updated the sensor's frame count.
			rawFrameData.m_uniqueID = (ulong)(rawFrameData.m_cycle * (LAST_COUNT + 1) + rawFrameData.m_count);
			// Add the prepared data packet in the queue: it can be fetched with the function GetPreparedData.
			m_preparedData.Enqueue(rawFrameData);
		}		// End of method ParseBuffer
	}	// End of class SerialConverter_11_INV_bin
}
