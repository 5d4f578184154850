using System;

namespace GyroSensorAPI_CS_Space
{
	// Summary:
	//     Class to convert data from binary format to the processed data format.
	class SerialConverter_11_INV_ProcTimed_bin : SerialConverter_Base
	{
		
		public const int FIRST_COUNT = 0;
		public const int LAST_COUNT = (1 << 13) - 1;

		/// <summary>
		/// Seven values: the count, four quaternion parts, and a 32-bit timestamp in the last 4
		/// bytes.
		/// </summary>
		public const int N_RAW_DATA_NUMBERS = 7;
		public const int SIZE_PER_RAW_DATA_NUMBER = 2;		// Bytes.
		public const int SIZE_OF_PACKET_SEPARATOR = 2;		// Bytes.
		public const int SIZE_PER_PACKET = N_RAW_DATA_NUMBERS * SIZE_PER_RAW_DATA_NUMBER;		// Bytes.
		public const int SIZE_PER_PACKET_WITH_PACKET_SEPARATOR = SIZE_PER_PACKET + SIZE_OF_PACKET_SEPARATOR;		// Bytes.

		protected int m_lastCount;
		protected int m_currentCycle;


		//  ********************* methods ********************* 
		// Summary:
		//     Constructor of class.
		public SerialConverter_11_INV_ProcTimed_bin(int nInitialPacketFramesToSkip) : base(SIZE_PER_PACKET, SIZE_OF_PACKET_SEPARATOR, nInitialPacketFramesToSkip, -1)
		{
			m_lastCount = FIRST_COUNT - 1;
			m_currentCycle = 0;
		}		// End of constructor

		
		// Summary:
		//     Destructor of class.
		~SerialConverter_11_INV_ProcTimed_bin()
		{
		}		// End of destructor


		public override int LookForPacketSeparator(int start)
		{
			for (int i = start; i < m_usedBuffer - SIZE_OF_PACKET_SEPARATOR; i++)
			{
				if ( (m_buffer[i] == 0xFF) && (m_buffer[i+1] == 0xFF) && (m_buffer[i+2] != 0xFF))
					return i + 2;
			}
			return -1;
		}		// End of method LookForPacketSeparator
		
		
		public override ulong PopFrameData(out System.Object retval)
		{
			retval = m_preparedData.Dequeue();
			return ((ProcessedFrameData)retval).m_uniqueID;
		}		// End of method PopFrameData
		
		
		//  ********************* protected methods ********************* 
		
		public override void ParseBuffer(byte[] buffer, int index)
		{
			ProcessedFrameData processedFrameData;
			processedFrameData = new ProcessedFrameData();
			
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
			// The timestamp bytes are reordered so that wire bytes 10,11,12,13 form a big-endian
			// uint32 that ToUInt32 reads little-endian.
			m_maskedPacket[10] = buffer[index+13];
			m_maskedPacket[11] = buffer[index+12];
			m_maskedPacket[12] = buffer[index+11];
			m_maskedPacket[13] = buffer[index+10];
	    	
			// Convert to unsigned numbers
			ushort tempCount = BitConverter.ToUInt16(m_maskedPacket, 0);
			processedFrameData.MakeZero();
			processedFrameData.m_quaternion.m_w = BitConverter.ToUInt16(m_maskedPacket, 1*SIZE_PER_RAW_DATA_NUMBER) / 65535.0 * 2 - 1;
			processedFrameData.m_quaternion.m_x = BitConverter.ToUInt16(m_maskedPacket, 2*SIZE_PER_RAW_DATA_NUMBER) / 65535.0 * 2 - 1;
			processedFrameData.m_quaternion.m_y = BitConverter.ToUInt16(m_maskedPacket, 3*SIZE_PER_RAW_DATA_NUMBER) / 65535.0 * 2 - 1;
			processedFrameData.m_quaternion.m_z = BitConverter.ToUInt16(m_maskedPacket, 4*SIZE_PER_RAW_DATA_NUMBER) / 65535.0 * 2 - 1;
			uint tempTime = BitConverter.ToUInt32(m_maskedPacket, 10);
			// The timestamp is divided by 10000, so one tick is 0.1 ms if the result is in
			// seconds. Example: 25000 gives 2.5.
			processedFrameData.m_time = tempTime / 10000.0;
			processedFrameData.m_quaternion.Normalize();
			
			// Note: no suffices are needed now. Rollovers can be as frequent as every 5 seconds in some magnetic conditions and thus we need a 'cycles' field.
			
			if (tempCount < m_lastCount)
			{
				m_currentCycle++;
			}
			m_lastCount = tempCount;
			
			// Updated the sensor's frame count.
			processedFrameData.m_uniqueID = (ulong)(m_currentCycle * (LAST_COUNT + 1) + tempCount);
			// Add the prepared data packet in the queue: it can be fetched with the function GetPreparedData.
			m_preparedData.Enqueue(processedFrameData);
		}		// End of method ParseBuffer
	}	// End of class SerialConverter_11_INV_ProcTimed_bin
}
