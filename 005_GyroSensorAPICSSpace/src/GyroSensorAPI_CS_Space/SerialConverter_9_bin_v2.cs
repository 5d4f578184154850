using System;

namespace GyroSensorAPI_CS_Space
{
	/// <summary>
	/// Interprets binary packets from the 9-bin-v2 module.
	/// </summary>
	internal class SerialConverter_9_bin_v2 : SerialConverter_Base
	{
		public const int N_RAW_DATA_NUMBERS = 9;
		public const int SIZE_PER_RAW_DATA_NUMBER = 2;
		public const int SIZE_OF_PACKET_SEPARATOR = 5;

		/// <summary>
		/// Each of the 9 readings is 2 bytes, so a packet body is 18 bytes; with the 5-byte
		/// separator a full packet takes 23 bytes in the stream.
		/// </summary>
		public const int SIZE_PER_PACKET = SIZE_PER_RAW_DATA_NUMBER * N_RAW_DATA_NUMBERS;
		public const int SIZE_PER_PACKET_WITH_PACKET_SEPARATOR = SIZE_PER_PACKET
																+SIZE_OF_PACKET_SEPARATOR;

		/// <summary>
		/// Running number of frames that have already been parsed.
		/// </summary>
		protected ulong m_dataCount;


		/// <summary>
		/// Constructor.
		/// </summary>
		public SerialConverter_9_bin_v2() // no initial packets to skip, as we are in binary mode
		: base(
			SIZE_PER_PACKET/*sizePerPacket*/,
			SIZE_OF_PACKET_SEPARATOR/*sizeSeparator*/,
			0/*nInitialPacketsToSkip*/,
			-1/*nominalHardwareFreq*/
		)
		{
			m_dataCount = 0;
		}
		~SerialConverter_9_bin_v2()
		{
		}


		/// <summary>
		/// Returns the index within the current buffer where the packet containing measurement data starts (that is
		/// right after the end of the packet separator).
		/// Or -1 if it wasn't found.
		/// </summary>
		public override int LookForPacketSeparator(int start)
		{
			// Note: if the firmware changes, this pattern will possibly change as well!!
			for (int k=start ; k<(m_usedBuffer-4) ; k++)
			{
				// The returned index points at the first data byte, just past the separator. The
				// loop bound k < m_usedBuffer-4 keeps k+4 inside the used part of the buffer.
				if (m_buffer[k+0] == 0x00
					&& m_buffer[k+1] == 0x0A
					&& m_buffer[k+2] == 0x0D
					&& m_buffer[k+3] == 0x24
					&& m_buffer[k+4] == 0x02)
					return k+SIZE_OF_PACKET_SEPARATOR;
			}
			return -1;
		}

		public override ulong PopFrameData(out object retval)
		{
			// Queue.Dequeue throws when the queue is empty, so callers should check
			// HasAtLeastOneCompleteFrame first.
			retval = m_preparedData.Dequeue();
			return ((RawFrameData)retval).m_uniqueID;
		}

		/// <summary>
		/// This function converts a raw frame from a serial form to a usable
		/// form.
		/// </summary>
		public override void ParseBuffer(byte[] buffer, int index)
		{
			RawFrameData newFrame;
			newFrame = new RawFrameData();

			// Each stream value arrives high byte first. Swapping the two bytes of every pair lets
			// BitConverter read them as little-endian Int16 on the usual little-endian hosts.
			m_maskedPacket[1] = buffer[0+index];
			m_maskedPacket[0] = buffer[1+index];

			m_maskedPacket[3] = buffer[2+index];
			m_maskedPacket[2] = buffer[3+index];

			m_maskedPacket[5] = buffer[4+index];
			m_maskedPacket[4] = buffer[5+index];

			m_maskedPacket[7] = buffer[6+index];
			m_maskedPacket[6] = buffer[7+index];

			m_maskedPacket[9] = buffer[8+index];
			m_maskedPacket[8] = buffer[9+index];

			m_maskedPacket[11] = buffer[10+index];
			m_maskedPacket[10] = buffer[11+index];

			m_maskedPacket[13] = buffer[12+index];
			m_maskedPacket[12] = buffer[13+index];

			m_maskedPacket[15] = buffer[14+index];
			m_maskedPacket[14] = buffer[15+index];

			m_maskedPacket[17] = buffer[16+index];
			m_maskedPacket[16] = buffer[17+index];


			// COUNTER
			newFrame.m_count = (ushort)0;

			// GYRO
			newFrame.m_gyroX = (ushort)( BitConverter.ToInt16(m_maskedPacket, 0) - 32768 );
			// The result wraps through the ushort cast. For example, a raw 0 gives -32768, which
			// is stored as 32768, and a raw 1 gives 32769.
			newFrame.m_gyroY = (ushort)( BitConverter.ToInt16(m_maskedPacket, 2) - 32768 );
			newFrame.m_gyroZ = (ushort)( BitConverter.ToInt16(m_maskedPacket, 4) - 32768 );

			// ACCELEROMETER
			newFrame.m_accX = (ushort)( BitConverter.ToInt16(m_maskedPacket, 6)/16 - 32768 );
			// Integer division by 16 truncates toward zero before the offset is applied. For
			// example, a raw 160 gives 10, which is stored as 32778.
			newFrame.m_accY = (ushort)( BitConverter.ToInt16(m_maskedPacket, 8)/16 - 32768 );
			newFrame.m_accZ = (ushort)( BitConverter.ToInt16(m_maskedPacket, 10)/16 - 32768 );

			// MAGNETOMETER
			newFrame.m_magY = (ushort)( BitConverter.ToInt16(m_maskedPacket, 12) - 32768 );
			newFrame.m_magX = (ushort)( BitConverter.ToInt16(m_maskedPacket, 14) - 32768 );
			newFrame.m_magZ = (ushort)( BitConverter.ToInt16(m_maskedPacket, 16) - 32768 );

			// TEMPERATURE
			newFrame.m_temp = 0;

			// GIVE A UNIQUE ID
			newFrame.m_uniqueID = m_dataCount;

			// PREPARE FOR USE
			m_preparedData.Enqueue(newFrame);
			// m_dataCount is a ulong that is never reset, so frame IDs only increase as long as
			// this converter lives.
			m_dataCount++;
		}
	}
}
