using System;

namespace GyroSensorAPI_CS_Space
{
	// Summary:
	//     Class to convert data from binary format to the processed data format.
	class SerialConverter_11_bin_v2 : SerialConverter_Base
	{
		//  ********************* pubic (static) constants ********************* 
		public const int FIRST_COUNT = 1001;
		public const int LAST_COUNT = 16000;

		/// <summary>
		/// Only the low 6 bits of each high byte carry data, giving 14-bit values. The top bits are
		/// masked off.
		/// </summary>
		public const byte BIN_RAW_DATA_MASK_FIRST_BYTE = 0x3F;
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
		public SerialConverter_11_bin_v2() : base(SIZE_PER_PACKET, SIZE_OF_PACKET_SEPARATOR, 0, -1 /* Must be negative if we don't know the output data rate */ )
		{
			// Starting one below FIRST_COUNT means the first packet never counts as a rollover.
			m_lastCount = FIRST_COUNT - 1;
			m_currentCycle = 0;
		}		// End of constructor

		
		// Summary:
		//     Destructor of class.
		~SerialConverter_11_bin_v2()
		{
		}		// End of destructor


		public override int LookForPacketSeparator(int start)
		{
			// A separator is two zero bytes followed by a non-zero byte. The return value is the
			// index of the first packet byte, and the third byte must already be in the buffer.
			for (int i = start; i < m_usedBuffer - SIZE_OF_PACKET_SEPARATOR; i++)
			{
				if ( (m_buffer[i] == 0x00) && (m_buffer[i+1] == 0x00) && (m_buffer[i+2] != 0x00))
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
			
			// Convert to received packet.
			m_maskedPacket[1] = (byte)(buffer[index+0] & BIN_RAW_DATA_MASK_FIRST_BYTE);
			m_maskedPacket[0] = buffer[index+1];
			m_maskedPacket[3] = (byte)(buffer[index+2] & BIN_RAW_DATA_MASK_FIRST_BYTE);
			m_maskedPacket[2] = buffer[index+2+1];
			m_maskedPacket[5] = (byte)(buffer[index+4] & BIN_RAW_DATA_MASK_FIRST_BYTE);
			m_maskedPacket[4] = buffer[index+4+1];
			m_maskedPacket[7] = (byte)(buffer[index+6] & BIN_RAW_DATA_MASK_FIRST_BYTE);
			m_maskedPacket[6] = buffer[index+6+1];
			m_maskedPacket[9] = (byte)(buffer[index+8] & BIN_RAW_DATA_MASK_FIRST_BYTE);
			m_maskedPacket[8] = buffer[index+8+1];
			m_maskedPacket[11] = (byte)(buffer[index+10] & BIN_RAW_DATA_MASK_FIRST_BYTE);
			m_maskedPacket[10] = buffer[index+10+1];
			m_maskedPacket[13] = (byte)(buffer[index+12] & BIN_RAW_DATA_MASK_FIRST_BYTE);
			m_maskedPacket[12] = buffer[index+12+1];
			m_maskedPacket[15] = (byte)(buffer[index+14] & BIN_RAW_DATA_MASK_FIRST_BYTE);
			m_maskedPacket[14] = buffer[index+14+1];
			m_maskedPacket[17] = (byte)(buffer[index+16] & BIN_RAW_DATA_MASK_FIRST_BYTE);
			m_maskedPacket[16] = buffer[index+16+1];
			m_maskedPacket[19] = (byte)(buffer[index+18] & BIN_RAW_DATA_MASK_FIRST_BYTE);
			m_maskedPacket[18] = buffer[index+18+1];
			m_maskedPacket[21] = (byte)(buffer[index+20] & BIN_RAW_DATA_MASK_FIRST_BYTE);
			m_maskedPacket[20] = buffer[index+20+1];
	    	
			// Convert to unsigned numbers
			rawFrameData.m_count = BitConverter.ToUInt16(m_maskedPacket, 0);
			rawFrameData.m_accX = BitConverter.ToUInt16(m_maskedPacket, SIZE_PER_RAW_DATA_NUMBER);
			rawFrameData.m_accY = BitConverter.ToUInt16(m_maskedPacket, 2*SIZE_PER_RAW_DATA_NUMBER);
			rawFrameData.m_accZ = BitConverter.ToUInt16(m_maskedPacket, 3*SIZE_PER_RAW_DATA_NUMBER);
			rawFrameData.m_magX = BitConverter.ToUInt16(m_maskedPacket, 4*SIZE_PER_RAW_DATA_NUMBER);
			rawFrameData.m_magY = BitConverter.ToUInt16(m_maskedPacket, 5*SIZE_PER_RAW_DATA_NUMBER);
			rawFrameData.m_magZ = BitConverter.ToUInt16(m_maskedPacket, 6*SIZE_PER_RAW_DATA_NUMBER);
			rawFrameData.m_gyroX = BitConverter.ToUInt16(m_maskedPacket, 7*SIZE_PER_RAW_DATA_NUMBER);
			rawFrameData.m_gyroY = BitConverter.ToUInt16(m_maskedPacket, 8*SIZE_PER_RAW_DATA_NUMBER);
			rawFrameData.m_gyroZ = BitConverter.ToUInt16(m_maskedPacket, 9*SIZE_PER_RAW_DATA_NUMBER);
			rawFrameData.m_temp = BitConverter.ToUInt16(m_maskedPacket, 10*SIZE_PER_RAW_DATA_NUMBER);
			
			// Note: no suffices are needed now. Rollovers can be as frequent as every 5 seconds in some magnetic conditions and thus we need a 'cycles' field.
			
			if (rawFrameData.m_count < m_lastCount)
			{
				m_currentCycle++;
			}
			m_lastCount = rawFrameData.m_count;
			
			// Add the cycles
			rawFrameData.m_cycle = (ushort)m_currentCycle;
			// Updated the sensor's frame count.
			rawFrameData.m_uniqueID = (ulong)(rawFrameData.m_cycle * 15000 + rawFrameData.m_count - FIRST_COUNT);
			// Add the prepared data packet in the queue: it can be fetched with the function GetPreparedData.
			m_preparedData.Enqueue(rawFrameData);
		}		// End of method ParseBuffer
	}	// End of class SerialConverter_11_bin_v2
}
