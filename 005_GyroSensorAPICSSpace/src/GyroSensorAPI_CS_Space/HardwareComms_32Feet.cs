using System;
using System.Collections;
using System.Net.Sockets;
using System.Linq;

using InTheHand.Net;						// 'BluetoothAddress' type.
using InTheHand.Net.Bluetooth;				// 'BluetoothSecurity', 'BluetoothService' and many others.
using InTheHand.Net.Sockets;				// 'BluetoothClient' and 'BluetoothDeviceInfo' types.
using InTheHand.Net.Bluetooth.AttributeIds;

// Include namespaces to allow the program to use all of the features in the library.
using GyroSensorAPI_CS_Space;

namespace GyroSensorAPI_CS_Space
{
	/// <summary>
	/// Holds the communications parameters and methods common to a 32Feet Bluetooth connection.
	/// </summary>
	internal class HardwareComms_32Feet	: HardwareComms_Base  
	{
		//
		// Data members.
		//
		protected string
			m_addressToUse;

		protected BluetoothClient
			m_cli;
		protected NetworkStream
			m_stream;

		//
		// Methods.
		//
		/// <summary>
		///  Constructor.
		/// </summary>
		public HardwareComms_32Feet()
		{
			m_cli = null;
			m_stream = null;
			m_addressToUse = null;
		}

		/// <summary>
		/// Destructor-like.
		/// </summary>
		~HardwareComms_32Feet()
		{
			CloseConnection();
		}

		/// <summary>
		/// Sets connection parameters - Bluetooth MAC address.
		/// </summary>
		/// <param name="parameter">String.</param>
		/// <param name="baudRate">Ignored.</param>
		/// <remarks>
		///	 For 32Feet-based Bluetooth functionality, we use MAC addresses (not Virtual COM ports); these are passed in as
		///  string objects (as 12-character hex-coded strings, and not as decimal numbers)
		/// </remarks>
	    public override void SetConnectionParameters(string parameter, int baudRate)
		{
			m_addressToUse = parameter;
		}

		/// <summary>
		/// Opens the Bluetooth port at the given MAC address.
		/// </summary>
		/// <param name="timeOutInMs">Ignored.</param>
		/// <param name="btDeviceName">String.</param>
		/// <remarks>
		///	 For 32Feet-based Bluetooth functionality, we use MAC addresses (not Virtual COM ports); these are passed in as
		///  string objects (as 12-character hex-coded strings, and not as decimal numbers)
		/// </remarks>
		public override bool OpenConnection(int timeOutInMs, string btDeviceName)
		{
			// If we already have an open connection, close it first.
			CloseConnection();

			//
			// Need to discover the required device - but with UNKNOWN address.
			//
			ArrayList
				foundList = new ArrayList();
			int
				numberFound;
			// Only devices whose name contains btDeviceName, that are not already connected, and
			// that did not throw while their PIN was set are counted here.
			numberFound = DiscoverDevices(foundList, btDeviceName);
			if (numberFound == 0)
				return false;	// No devices found at all.

			// Now, find the one with the correct MAC address.
			BluetoothDeviceInfo
				currentInfo = null;
			bool
				successful = false;
			// If several entries share the address, the first one in discovery order is used.
			for (int i = 0; i < numberFound; i++)
			{
				currentInfo = (BluetoothDeviceInfo)foundList[i];
				// Match is by exact string comparison with the address text produced by
				// BluetoothAddress.ToString(), so m_addressToUse must be given in that same form;
				// a null address never matches.
				if (currentInfo.DeviceAddress.ToString() == m_addressToUse)
				{
					successful = true;
					break;
				}
			}
			if (successful == false)
				return false;	// No devices of the required address found.

			//
			// Connect if the device was found.
			//
			try
			{
				m_cli = new BluetoothClient();
			}
			catch
			{
				// Couldn't create a client, try again next time:
				return false;
			}

			// Accept pairing with no user involvement, using a known PIN.
			Guid
				service = BluetoothService.SerialPort;
			// Pairing with the PIN before Connect lets the connect complete without prompting the
			// user.
			BluetoothSecurity.PairRequest(currentInfo.DeviceAddress, "0000");

			// We need to use the wide-scale exception catch here, since Bluetooth calls can throw many kinds of exceptions.
			try
			{
				// Do the actual connect.
				m_cli.Connect(currentInfo.DeviceAddress, service);

				// Get the stream.
				m_stream = m_cli.GetStream();
				// The timeouts are fixed at one second here; the timeOutInMs argument has no
				// effect on this link.
				if (m_stream.CanTimeout == true)
				{
					// Read and write timeouts are in milliseconds.
					m_stream.ReadTimeout = 1000;
					m_stream.WriteTimeout = 1000;
				}

				// Must call Flush() after any buffering writes - doesn't apply here but let's do it anyway.
				m_stream.Flush();
			}

			// Couldn't connect - catch all exceptions at this 'safety net' level.
			catch (Exception)
			{
				// Releases any half-made client or stream so IsConnected reports false after a
				// failed connect.
				CloseConnection();
				return false;
			}
			// A true result means m_stream is non-null, which is what IsConnected tests.
			return true;
		}

		/// <summary>
		/// Closes any open port.
		/// </summary>
		public override void CloseConnection()
		{
			// Clean up chain:
			// Stream, then client.
			// (So, in reverse order of creation.)
			if (m_stream != null)
			{
				// The stream is released before the client because the stream belongs to the
				// client's connection.
				m_stream.Close();
				m_stream.Dispose();
				m_stream = null;
			}

			// Safe to call repeatedly: each member is nulled after disposal, so a second call does
			// nothing.
			if (m_cli != null)
			{
				m_cli.Close();
				m_cli.Dispose();
				m_cli = null;
			}
		}

		/// <summary>
		/// Indicates if a current connection to a port has been opened.
		/// </summary>
		/// <returns>True for open, false otherwise.</returns>
		/// <remarks>
		///	 Some of the vagaries of Bluetooth can mean that a client can be open while no actual connection between the PC's
		///  client and the device has been made.  We will call that state "unopened" rather than "open" for practical purposes.
		/// </remarks>
	    public override bool IsConnected()
		{
			// Only the presence of a stream counts as connected; a client without a stream is
			// treated as unopened.
			if (m_stream == null)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Discovers one or more known Bluetooth devices currently within range.
		/// </summary>
		/// <param name="list">List of devices, each as 'BluetoothDeviceInfo' objects.</param>
		/// <param name="btDeviceName">Device names to search for (need not be exclusive).</param>
		/// <returns>Number of devices found.</returns>
		/// <remarks>
		///  Each device is recorded as a 'BluetoothDeviceInfo' object, which holds its device name and MAC address.
		/// </remarks>
		public int DiscoverDevices(ArrayList list, String btDeviceName)
		{
			bool
				authenticated = true;
			bool
				remembered = true;
			bool
				knownDevices = false;

			// We need a blank client for everything to do with discovery:
			BluetoothClient
				cliDD = null;
			try
			{
				cliDD = new BluetoothClient();
			}
			catch
			{
				// Returning zero here leaves the caller's list unchanged.
				return 0;
			}

			BluetoothDeviceInfo[]
				btDev = cliDD.DiscoverDevices(255).ToArray();
			int
				iLen = btDev.Count();
			for (int i = 0; i < iLen; i++)
			{
				// Add each device to the device 'list', but only if the name contains the 'btDeviceName' string.
				// (This stops a number of random devices that might be in range from being polled.)
				if (btDev[i].Connected == false)
				{
					// Name match is a case-sensitive substring test, so an empty btDeviceName
					// matches every device.
					if (btDev[i].DeviceName.Contains(btDeviceName))
					{
						BluetoothClient
							cliConnect = null;
						try
						{
							cliConnect = new BluetoothClient();
							// Pairing with the PIN during discovery lets a later OpenConnection
							// connect to this device without user input.
							BluetoothSecurity.PairRequest(btDev[i].DeviceAddress, "0000");

							// The device is added only if no exception was thrown before this
							// point, so a device that fails is skipped without stopping the loop.
							list.Add(btDev[i]);
						}
						catch
						{
							// This device caused a problem - most commonly seen as a time-out exception.
							// (Doesn't impact the next device...)
						}
						finally
						{
							if (cliConnect != null)
							{
								cliConnect.Close();
								cliConnect.Dispose();
							}
						}
					}
				}
			}

			cliDD.Close();
			cliDD.Dispose();
			cliDD = null;
			// Returns the total list count, so entries already present in the caller's list are
			// included.
			return list.Count;
		}

		/// <summary>
		/// Reads a buffer of bytes from the the currently open COM port (in 32Feet, the stream).
		/// </summary>
		/// <param name="bufferArray">Byte buffer/array.</param>
		/// <param name="offset">Offset to apply to data read in (in bytes, of course).</param>
		/// <param name="bufferSize">Maximum/recommended size of data coming in (in bytes, of course).</param>
		/// <returns>Number of bytes read.</returns>
		/// <remarks>
		///	 The underlying NetworkStream 'Read()' call blocks when it hits the end of its data.  Must use this method with
		///  a number of bytes guaranteed to be present at time of execution - otherwise call 'ReadForEmptyInputBuffer() instead.
		/// </remarks>
	    public override int Read(byte[] bufferArray, int offset, int bufferSize)
		{
			// Read returns numberOfBytes.  InputBuffer remains allocated (capacity does not change).
			try
			{
				return m_stream.Read(bufferArray, offset, bufferSize);
			}
			catch
			{
				// Any failure, not just a timeout, is reported as -2; callers must test for
				// negative values before using the count.
				return -2;     // Indicate timeout.
			}
		}

		/// <summary>
		/// Reads the specified number of bytes into a data buffer.
		/// </summary>
		/// <param name="bufferArray">Data buffer.</param>
		/// <param name="offset">Zero-index offset into the buffer that will be applied.</param>
		/// <param name="bufferSize">Number of bytes to read.</param>
		/// <returns>Non-negative: Number of bytes read; Negative: Error.  -2 indicates a timeout.</returns>
		/// <remarks>
		///	 Returns -2 immediately if no data was available.
		/// </remarks>
		public override int ReadForEmptyInputBuffer(byte[] bufferArray, int offset, int bufferSize)
		{
			try
			{
				// Checking DataAvailable first keeps this call from blocking when nothing has
				// arrived yet.
				if (m_stream.DataAvailable == false)
					return -2;	// Use '-2' as timeout indicator...explicitly.

				return m_stream.Read(bufferArray, offset, bufferSize);
			}
			catch
			{
				return -2;
			}
		}

		/// <summary>
		/// Sends bytes to the currently-open device.
		/// </summary>
		/// <param name="bufferArray">Byte buffer.</param>
		/// <param name="bufferSize">Number of bytes to send.</param>
	    public override void Write(byte[] bufferArray, int bufferSize)
		{
			try
			{
				// Write errors are swallowed, so callers get no signal that bytes were not sent.
				m_stream.Write(bufferArray, 0, bufferSize);
			}
			catch
			{
				return;
			}
		}

		/// <summary>
		/// Discards the current input buffer.
		/// </summary>
	    public override void DiscardInputBuffer()
		{
			// Not used in the 32Feet case.
		}

		/// <summary>
		/// Gets the parameters used in the connection.
		/// </summary>
		/// <returns>Always an empty string.</returns>
	    public override string GetParameter()
		{
			// Not relevant in the 32Feet case - the MAC address is not an input-type parameter here.
			return "";
		}

		public override int DiscoverDevices(String btDeviceName, String parameter, ArrayList addressList)
		{
			// The list is cleared first so the returned count matches exactly the addresses added
			// by this call.
			addressList.Clear();

			ArrayList
				list = new ArrayList();
			int
				count = 0;

			// Each address string has the same form that OpenConnection compares against
			// m_addressToUse.
			count = DiscoverDevices(list, btDeviceName);
			for (int i = 0; i < count; i++)
			{
				// Get the MAC address for each device.
				string
					myStr = ((BluetoothDeviceInfo)list[i]).DeviceAddress.ToString();
				addressList.Add(myStr);
			}

			return addressList.Count;
		}
	}
}
