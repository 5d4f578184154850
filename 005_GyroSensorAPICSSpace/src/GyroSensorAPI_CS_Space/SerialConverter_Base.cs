using System;


namespace GyroSensorAPI_CS_Space
{

	/// <summary>
	/// This class takes care of extracting the packets of data from the device.
	/// </summary>
	internal abstract class SerialConverter_Base
	{
		/// <summary>
		/// The queue of data frames that have already been converted and can be used.
		/// </summary>
		protected System.Collections.Queue	m_preparedData;
		
		/// <summary>
		/// A buffer used mostly for debugging purposes.
		/// </summary>
		protected byte[]	m_maskedPacket;

		/// <summary>
		/// Buffers used for parsing.
		/// </summary>
		protected byte[] m_bufferA;
		protected byte[] m_bufferB;
		protected byte[] m_buffer; // switches between m_bufferA and m_bufferB to optimize operations
		protected int m_usedBuffer; // up to what point m_buffer is used.

		/// <summary>
		/// The buffer operations here count both sizes in bytes.
		/// </summary>
		protected int m_sizePerPacket; // size (in "usable units") of the main data packet
		protected int m_sizeSeparator; // size (in "usable units") of the separator that comes right before each packet. (In some cases there are 2 such separators, we do not show the other one here).
		protected int m_sizePerPacketWithPacketSeparator; // size of the packet, including the separator that comes just before it.

		protected int m_nInitialPacketsToSkip; // some processors decide to start sending some packets which are incomplete and everything. We need to ignore the initial packets .
		protected int m_nAlreadyInitialPacketsSkipped; // number of packets that we have already ignored.

		protected double m_nominalHardwarePeriod; // nominal value of the period that the processor runs at.

		/// <summary>
		/// Function to look in the stream for an indication that a new data packet is coming afterwards.
		/// start is the position where to start looking in the buffer.
		/// returns the index of where the actual module data comes after the separator, or -1 if it wasn't found.
		/// </summary>
		public abstract int LookForPacketSeparator(int start);


		/// <summary>
		/// Determines how to treat a module packet and put it into the queue of information that is usable by the API.
		/// </summary>
		/// <param name="buffer">The buffer where data resides.</param>
		/// <param name="index">The index at which this function should start reading in the buffer.</param>
		public abstract void ParseBuffer(byte[] buffer, int index);

		/// <summary>
		/// Takes usable data out of the queue.
		/// </summary>
		/// <param name="retval">The object that the function places data into.</param>
		/// <returns>The unique ID of the data being popped.</returns>
		public abstract ulong PopFrameData(out object retval);

		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="sizePerPacket">Size of the main data packet (the part of the stream of data that is not related to the packet separator, which is itself extra to the packet size itself).</param>
		/// <param name="sizeSeparator">Size of the packet separator.</param>
		/// <param name="nInitialPacketsToSkip">Number of packets at the start of the stream to be ignored.</param>
		/// <param name="nominalHardwareFreq">Nominal value of the hardware frequency - used for the initial start-up phase that other processings need.</param>
		public SerialConverter_Base(	int sizePerPacket,
										int sizeSeparator,
										int nInitialPacketsToSkip,
										double nominalHardwareFreq)
		{
			m_sizePerPacket = sizePerPacket;
			m_sizeSeparator = sizeSeparator;
			// PushPacket parses a packet only when two consecutive separator matches are exactly
			// this distance apart.
			m_sizePerPacketWithPacketSeparator = m_sizePerPacket+m_sizeSeparator;
			m_preparedData = new System.Collections.Queue();
			m_bufferA = new byte[2048];
			m_bufferB = new byte[2048];

			// ParseBuffer reorders one packet body into this array, so its size must be at least
			// the number of bytes ParseBuffer reads.
			m_maskedPacket = new byte[m_sizePerPacket];

				
			m_buffer = m_bufferA;
			m_usedBuffer = 0;

			m_nInitialPacketsToSkip = nInitialPacketsToSkip;
			m_nAlreadyInitialPacketsSkipped = 0;

			// The 9-bin-v2 converter passes -1 here, which gives a period of -1.0.
			m_nominalHardwarePeriod = 1.0/nominalHardwareFreq;
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~SerialConverter_Base()
		{
			m_bufferA = null;
			m_bufferB = null;
		}


		/// <summary>
		/// Used to get a different buffer for processings.
		/// </summary>
		public byte[] GetUnusedBuffer()
		{
			if (m_buffer == m_bufferA)
				return m_bufferB;
			else
				return m_bufferA;
		}

		/// <summary>
		/// Puts a piece of serial information into the parsing buffers.
		/// </summary>
		/// <param name="serialPacket">The stream of information from serial communications.</param>
		/// <param name="packetSize">Size of the packet being placed into the buffer.</param>
		public void IncorporateNewPacket(	byte[] serialPacket,
											int packetSize)
		{
			// A positive value is how many of the oldest bytes must be dropped to fit the new
			// chunk.
			int over = m_usedBuffer+packetSize-m_buffer.Length;

			if (over > 0) // cannot fit in current buffer
			{
				byte[] unusedBuffer = GetUnusedBuffer(); // another buffer than the one we are currently using
				
				// The kept bytes are moved to the front of the other buffer, so the data starts at
				// index 0 again. A packetSize larger than the buffer length leaves a negative
				// count here, and Array.Copy throws.
				System.Array.Copy(	m_buffer, // source
									over, // drop the oldest bytes to make room
									unusedBuffer, // destination
									0, // beginning
									m_usedBuffer-over); // count
									
				m_buffer = unusedBuffer; // switch buffers
				m_usedBuffer -= over;

				// retry now that free space is available now that we don't need over as "room".
				IncorporateNewPacket(serialPacket, packetSize); 
			}
			else // can fit in current packet
			{
				System.Array.Copy(	serialPacket, // source
									0, // start
									m_buffer, // destination
									m_usedBuffer, // index
									packetSize); // size
									
				m_usedBuffer += packetSize;
			}
		}


		/// <summary>
		/// Used to determine if we should modify the progress bar for instance.
		/// </summary>
		public bool HasAtLeastOneCompleteFrame()
		{
			if (m_preparedData.Count > 0)
				return true;
			else
				return false;
		}


		/// <summary>
		/// This function takes a packet as caught from the serial port, makes room
		/// in the buffer, tries to look for known frames, and stores them in the
		/// list after preparing them for use.
		/// </summary>
		/// <param name="serialPacket">Data found on the serial port.</param>
		/// <param name="packetSize">Size of the packet.</param>
		public void PushPacket(byte[] serialPacket,
								int packetSize)
		{
			IncorporateNewPacket(serialPacket, packetSize);
			
			// now look for frames in the current buffer
			int start = LookForPacketSeparator(0);
			if (start < 0)
				return;

			for ( ; ; )
			{
				// The separator search starts at the current data start, so the match it finds is
				// the next one and not the current separator again.
				int end = LookForPacketSeparator(start); // found the next one!
				if (end < 0) // cannot find it, must be containing only a partial packet.
				{
					// Get the other buffer. This is necessary as past the last start some unfinished packet may remain that started already but is not complete yet.
					byte[] unusedBuffer = GetUnusedBuffer();

					// cleanup space , so that the above-started packets can actually fit in the new buffer .
					int realStart = start-m_sizeSeparator; // point where the separator of start is actually located.
					// Everything from the last separator onward is kept, separator included, so
					// that the next PushPacket can find the start of this unfinished packet again.
					m_usedBuffer -= realStart;

					// copy the contents.
					System.Array.Copy(	m_buffer, // source
										realStart, // starting point on source
										unusedBuffer, // destination
										0, // starting point in dest
										m_usedBuffer); // size

					m_buffer = unusedBuffer; // now is the current buffer.
					
					break;
				}
				// else if we get here, we found another header after "start"
				if ((end-start) == m_sizePerPacketWithPacketSeparator) // the above if is to ensure we at least have a full packet after the header
				{
					// The first m_nInitialPacketsToSkip complete packets are counted but not
					// parsed.
					if (m_nAlreadyInitialPacketsSkipped >= m_nInitialPacketsToSkip)
					{
						ParseBuffer(m_buffer,
									start);
					}
					else
					{
						m_nAlreadyInitialPacketsSkipped ++;
					}
				}
				// go through the next packet from the start.

				start = end;
			}
		}

	}
}
