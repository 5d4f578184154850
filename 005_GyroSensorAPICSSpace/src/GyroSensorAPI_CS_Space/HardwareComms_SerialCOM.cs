using System;
using System.Collections;
using System.IO.Ports;				// for System.IO.Ports.  After that import, class references are 'short' (no 'System.').

using GyroSensorAPI_CS_Space;

namespace GyroSensorAPI_CS_Space
{
	/// <summary>
	/// Holds the communications parameters and methods common to a COM-port bus-based hardware sensor.
	/// </summary>
	/// <remarks>
	///  Part of the domain framework for PC-based applications that interact with inertial sensors.
	/// </remarks>
	internal class HardwareComms_SerialCOM	: HardwareComms_Base 
	{
		
		#region Members and Methods

		//
		// Data members.
		//
		protected string m_parameter;
		protected SerialPort m_serialPort;
		protected int
			m_baudRate;

		//
		// Methods.
		//
		/// <summary>
		///  Constructor.
		/// </summary>
		public HardwareComms_SerialCOM()
		{
		}
		/// <summary>
		/// Destructor-like.
		/// </summary>
		~HardwareComms_SerialCOM()
		{
			CloseConnection();

			// These resets run during finalization, after the port is already closed.
			m_serialPort = null;
			m_parameter = null;
			m_baudRate = 115200;
		}

		/// <summary>
		/// Sets connection parameters - COM port name and baud rate into serial COM class.
		/// </summary>
		/// <remarks>
		///  Per-device IO hardware link - uses physical COM port.
		/// </remarks>
		public override void SetConnectionParameters(string parameter, int baudRate)
		{
			// The COM port name relates only to the computer itself.
			m_parameter = parameter;
			// Nothing is applied to a port until OpenConnection, so changing parameters needs a
			// reopen to take effect.
			m_baudRate = baudRate;
		}

		/// <summary>
		/// Opens a basic serial COM interface (we hope a bluetooth-emulating one - the simplest to use).
		/// </summary>
		/// <param name="timeOutInMs"></param>
		/// <param name="btDeviceName">Ignored in COM-Port solution.</param>
		/// <remarks>
		///  Per-device IO hardware link - uses physical COM port.
		/// </remarks>
		public override bool OpenConnection(int timeOutInMs, string btDeviceName)
		{
			// If we already have an open connection, close it first.
			CloseConnection();

			// Create a port object.
			m_serialPort = new SerialPort();

			// Set the port name and baud rate.
			m_serialPort.PortName = m_parameter;
			m_serialPort.BaudRate = m_baudRate;

			// These are the factory-set defaults of the current hardware - keep all the serial COM port parameters well-defined.
			m_serialPort.Parity = Parity.None; 
			m_serialPort.StopBits = StopBits.One;
			m_serialPort.DataBits = 8;
			// DTR and RTS are held low; changing them can reset or signal some attached serial
			// devices.
			m_serialPort.DtrEnable = false;    // Alternative is true
			m_serialPort.RtsEnable = false;    // Alternative is true
				
			// Set the port read time-out - any request, read or write, that takes longer than this will throw a time-out
			//  exception.
			m_serialPort.ReadTimeout = timeOutInMs;
			// Both timeouts use the caller's value only while opening; they are replaced by one
			// second once the port is open.
			m_serialPort.WriteTimeout = timeOutInMs;
				
			// Attempt to open the port.
			try
			{
				m_serialPort.Open();
			}
			catch
			{
				// Clean up and exit - and don't retry this open for this IO link.
				m_serialPort.Dispose();
				// Nulling the port keeps IsConnected false after a failed open.
				m_serialPort = null;
				return false;
			}

			// If opening the port fails to get it open...
			if (m_serialPort.IsOpen == false)
			{
				// Clean up and exit - and don't retry this open for this IO link.
				m_serialPort.Dispose();
				m_serialPort = null;
				return false;
			}


			// Read-away any rubbish in the read buffer - if we can.
			m_serialPort.ReadTimeout = 1000;
			// From here on every read or write waits at most one second, whatever timeOutInMs was.
			m_serialPort.WriteTimeout = 1000;
			byte[] dummyBuffer = new byte[1024];
			try
			{
				// Drains up to 1024 stale bytes left from earlier traffic; with no data this waits
				// for the one-second timeout, so opening can take about a second longer.
				m_serialPort.Read(dummyBuffer, 0, 1024);	// Will exit on timeout...
			}
			catch
			{
				// Time-out - do nothing; expected.
			}
			dummyBuffer = null;
		
			return true;
		}

		/// <summary>
		///  Closes any open port.
		/// </summary>
		public override void CloseConnection()
		{
			if (m_serialPort == null)
				return;

			// Safe to call repeatedly, since the port is nulled after disposal.
			m_serialPort.Close();
			m_serialPort.Dispose();
			m_serialPort = null;
		}

		/// <summary>
		/// Indicates if a current connection to a port has been opened.
		/// </summary>
		/// <returns>True for open, false otherwise.</returns>
	    public override bool IsConnected()
		{
			// True once opening succeeded; the physical link is not checked.
			if (m_serialPort == null)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Reads a buffer of bytes from the the currently open COM port.
		/// </summary>
		/// <param name="bufferArray">Byte buffer/array.</param>
		/// <param name="offset">Offset to apply to data read in (in bytes, of course).</param>
		/// <param name="bufferSize">Maximum/recommended size of data coming in (in bytes, of course).</param>
		/// <returns>Number of bytes read.</returns>
		public override int Read(byte[] bufferArray, int offset, int bufferSize)
		{
			int
				numberOfBytes = 0;

			// Read back some of the response.
			try
			{
				numberOfBytes = m_serialPort.Read(bufferArray, offset, bufferSize);
			}
			catch
			{
				// Any exception, including an invalid buffer or a closed port, is reported as -2.
				numberOfBytes = -2;     // Indicate timeout.
			}
			return numberOfBytes;
		}
		
		/// <summary>
		/// Reads any available port bytes - must respect timeouts or will wait for all to arrive...
		/// </summary>
		/// <param name="bufferArray">Buffer to use.</param>
		/// <param name="offset">Preferred start offset for transfer.</param>
		/// <param name="bufferSize">Number of bytes desired.</param>
		/// <returns>Number of bytes actually received.</returns>
		public override int ReadForEmptyInputBuffer(byte[] bufferArray, int offset, int bufferSize)
		{
			// Unlike the Bluetooth link, this waits up to the read timeout instead of returning -2
			// at once when no bytes are waiting.
			return Read(bufferArray, offset, bufferSize);
		}


		/// <summary>
		/// Sends bytes to the currently-open device.
		/// </summary>
		/// <param name="bufferArray">Byte buffer.</param>
		/// <param name="bufferSize">Number of bytes to send.</param>
	    public override void Write(byte[] bufferArray, int bufferSize)
		{
			// Exceptions are not caught here, so a timeout or closed port propagates to the
			// caller.
			m_serialPort.Write(bufferArray, 0, bufferSize);
		}

		/// <summary>
		/// Discards the current input buffer.
		/// </summary>
	    public override void DiscardInputBuffer()
		{
			// Throws if called before a successful open, because m_serialPort is then null.
			m_serialPort.DiscardInBuffer();
		}

		/// <summary>
		/// Gets the parameters used in the connection.
		/// </summary>
		/// <returns>COM port name.</returns>
	    public override string GetParameter()
		{
			return m_parameter;
		}

		/// <summary>
		/// Discovers any available devices of the specified name.
		/// </summary>
		/// <param name="btDeviceName">Ignored for the serial route.</param>
		/// <param name="parameter">Ignored for the serial route.</param>
		/// <param name="addressList">Cleared for the serial route.</param>
		/// <returns>0 (always for the serial COM route).</returns>
		public override int DiscoverDevices(String btDeviceName, String parameter, ArrayList addressList)
		{
			// No method here to discover devices using the serial COM route...
			// ...so clear the address list and return zero 'found', always.
			addressList.Clear();
			return 0;
		}

		#endregion
	}
}
