/*
 * Abstract base for talking to a sensor device. The constructor picks a transport object by
 * connection type, and the connection, read, write and buffer methods all forward to that
 * transport. Subclasses supply the device protocol through the abstract members, and
 * OpenConnection passes the subclass's device name to the transport. Multi-byte memory writes are
 * split into single-byte writes, and EmptyInputBuffer drains incoming data up to a byte limit.
 */
using System;
using System.Collections;

namespace GyroSensorAPI_CS_Space {
internal abstract class DeviceComms_Base
{
	public DeviceComms_Base (HardwareComms_Base.HardwareCommsType type)
	{
		// A type that matches none of the three checks leaves m_hardwareComms null. Every
		// forwarding method except CloseConnection would then throw NullReferenceException.
		if (type == HardwareComms_Base.HardwareCommsType.Serial_COM)
			this.m_hardwareComms = new HardwareComms_SerialCOM ();
if (type == HardwareComms_Base.HardwareCommsType.ThirtyTwoFeet)
			this.m_hardwareComms = new HardwareComms_32Feet ();
if (type == HardwareComms_Base.HardwareCommsType.iSenHub)
			this.m_hardwareComms = new HardwareComms_TcpUdp ();
	}
	~DeviceComms_Base()
	{
		this.m_hardwareComms = null;
	}

	public void SetConnectionParameters(string parameter, int baudRate)
	{
		this.m_hardwareComms.SetConnectionParameters(parameter, baudRate);
	}

	public bool OpenConnection(int timeOutInMs)
	{
		return this.m_hardwareComms.OpenConnection(timeOutInMs, this.GetBTDeviceName());
	}
	
	public void CloseConnection()
	{
		if (this.m_hardwareComms != null)
			this.m_hardwareComms.CloseConnection();
	}

	public int Read (byte[] bufferArray, int offset, int bufferSize)
	{
		return this.m_hardwareComms.Read(bufferArray, offset, bufferSize);
	}

	public int ReadForEmptyInputBuffer(byte[] bufferArray, int offset, int bufferSize)
	{
		return this.m_hardwareComms.ReadForEmptyInputBuffer(bufferArray, offset, bufferSize);
	}

	public void Write (byte[] bufferArray, int bufferSize)
	{
		this.m_hardwareComms.Write(bufferArray, bufferSize);
	}

	public void DiscardInputBuffer()
	{
		this.m_hardwareComms.DiscardInputBuffer();
	}

	public bool IsConnected()
	{
		return this.m_hardwareComms.IsConnected();
	}

	/// <summary>
	/// Writes the four bytes of the float, in the byte order BitConverter gives on this machine, to
	/// position through position+3. It stops at the first failed byte, and any earlier bytes stay
	/// written.
	/// </summary>
	public bool WriteMemoryFloat (int position, float number)
	{
		// Destination buffer
		byte[] destbuff = BitConverter.GetBytes(number);
		
		if(false == this.WriteMemoryByte(position, destbuff[0]))
			return false;

		if(false == this.WriteMemoryByte(position+1, destbuff[1]))
			return false;

		if(false == this.WriteMemoryByte(position+2, destbuff[2]))
			return false;

		if(false == this.WriteMemoryByte(position+3, destbuff[3]))
			return false;

		return true;
	}

	/// <summary>
	/// Uses the same scheme as WriteMemoryFloat, for two bytes at position and position+1.
	/// </summary>
	public bool WriteMemoryInt16 (int position, short number)
	{
		// Destination buffer
		byte[] destbuff = BitConverter.GetBytes(number);
		
		if(false == this.WriteMemoryByte(position, destbuff[0]))
			return false;

		if(false == this.WriteMemoryByte(position+1, destbuff[1]))
			return false;
		
		return true;
	}
	
	/// <summary>
	/// Reads 5120-byte chunks until the transport reports -2, then returns true. If more than
	/// 24*250*5 = 30000 bytes arrive first, it gives up and returns false.
	/// </summary>
	public bool EmptyInputBuffer ()
	{
		int nCheckCycles = 5;
	int limit = (int)(24 * 250 * ((double)nCheckCycles));
	bool retval = true;
	int nBytes = 0;
	int nb = 0;
	byte[] buff = new byte[5120];
	do
	{

        nb = this.ReadForEmptyInputBuffer(buff,0,5120);
        if (nb == -2)
        {
            buff = null;
            return retval;
        }
        nBytes += nb;
	} while(nBytes <= limit);
	buff = null;
	retval = false;
	buff=null;
	
	return retval;

	}

	/// <summary>
	/// Return codes. stateNoOk has the same value, -2, that EmptyInputBuffer tests for.
	/// </summary>
	public const int communicationError = -1;
	public const int stateOK = 1;
	public const int stateNoOk = -2;
	public const int stateTrash = -3;
	protected HardwareComms_Base	m_hardwareComms;

	/// <summary>
	/// This name is passed to the transport by OpenConnection.
	/// </summary>
	public abstract string GetBTDeviceName();
	public abstract bool SendStop();
	public abstract bool SendGoRaw();
	public abstract bool SendGoProc();
	public abstract bool SendGoProcTimed();
	public abstract bool ReadMemoryByte(int position, ref byte retval);
	public abstract bool ReadMemoryBlock(int position, int length, byte[] dataBlock);
	public abstract bool WriteMemoryByte(int position, byte wbyte);
	public abstract string GetFirmwareVersion();
	public abstract string GetSerialVersion();
	public abstract string GetUserData();
	public abstract bool SetUserData(string userData);
	public abstract bool IsRange_4G();
	public abstract bool IsRange_12G();
	public abstract bool IsRange_450Deg();
	public abstract bool IsRange_2000Deg();
	public abstract bool SetRange_4G();
	public abstract bool SetRange_12G();
	public abstract bool SetRange_450Deg();
	public abstract bool SetRange_2000Deg();
	public abstract double GetHardwareFreq(bool calculusInDevice);
	public abstract double SetHardwareFreq(double newFreq, bool calculusInDevice);
	public abstract int GetAccelState();
	public abstract int GetMagState();
	public abstract int GetGyroState();
	public abstract int GetInitializationTime();
	public abstract int DiscoverDevices(string parameter, ArrayList addressList);
	
	}
}
