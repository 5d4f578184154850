internal partial class Module1
{
	/// <summary>
	/// Only OnModuleUnloading writes this flag, through Interlocked.Exchange, which moves it from 0
	/// to 1 once. ResetShutdownStarted sets it back to 0. FixedAddressValueType keeps each of these
	/// statics at one address for the life of the app domain, so native code may hold a pointer to
	/// it.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int ShutdownStarted;

	/// <summary>
	/// ResetAppDomainProgress sets this back to NotStarted.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static d.Progress AppDomainProgress;

	/// <summary>
	/// ResetUnloadProgress sets this back to NotStarted.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static d.Progress UnloadProgress;

	/// <summary>
	/// This is the gate for OnModuleUnloading: while it is 0, that handler does nothing.
	/// ResetUnloadCount therefore also turns off the unload cleanup.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int UnloadRegistrationCount;

	/// <summary>
	/// ResetInitialized clears this to false.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static bool IsInitialized;

	/// <summary>
	/// ResetThreadProgress sets this back to NotStarted.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static d.Progress ThreadProgress;

	/// <summary>
	/// ResetRegistrationProgress sets this back to NotStarted.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static d.Progress RegistrationProgress;

	/// <summary>
	/// _initatexit_app_domain sets this equal to __onexitbegin_app_domain, so both start out
	/// holding the same encoded address.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// GetValueHolder reads this raw address and treats null as "no value". SetValueHolder sets it
	/// to null before it hands the object to ako.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static unsafe void* ValueHolder;

	/// <summary>
	/// Counts the AcquireLockDepth calls not yet matched by ReleaseLockDepth. The release that
	/// brings it back to 0 is the one that calls akq.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int LockDepth;

	/// <summary>
	/// Holds 32, the number of 8-byte slots in the 256-byte block that _initatexit_app_domain
	/// allocates, since 32 × 8 = 256.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Holds the EncodePointer form of the 256-byte block from _initatexit_app_domain. It must go
	/// through DecodePointer before anyone dereferences it.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	// forward signatures
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SecurityCritical]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* DecodePointer(void* _Ptr);

	/// <summary>
	/// EncodePointer and DecodePointer are inverse kernel32 calls. A value stored after
	/// EncodePointer can only be used as an address once DecodePointer has turned it back into its
	/// original form.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[System.Security.SecurityCritical]
	public static extern unsafe void* EncodePointer(void* _Ptr);

	// shims
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* p0, ulong p1);


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DeleteArray(void* p0, ulong p1);


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void __std_terminate();


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void RaiseNativeError(sbyte* p0);


	/// <summary>
	/// Returns raw storage of the requested byte count. The list and array allocators use it for
	/// non-zero requests under 4096 bytes, and the Create helpers use it for their fixed-size
	/// blocks.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* @new(ulong p0);


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();


	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _getFiberPtrId();


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);


    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void abort();


	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();


	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_wait(uint p0);


	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_notify();


	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_unlock();


	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_lock();

	// methods
	internal static unsafe int SensorDataXyzSize(PrilaRen.SensorDataXYZ* data)
	{
		// The size and count helpers return constants and never read their pointer, so a null
		// pointer gives the same answer. For SensorDataXYZ the size is 32 and the count is 3.
		return 32;
	}

	internal static unsafe int SensorDataXyzCount(PrilaRen.SensorDataXYZ* data)
	{
		return 3;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType QuaternionDataType(PrilaRen.QuaternionData* data)
	{
		// Each ...DataType helper ignores its pointer and returns the enum value fixed for that
		// native type. GetSensorDataClrType turns the same value into a managed type, for example
		// Quaternion into EvroLin.QuaternionData.
		return PrilaRen.SensorData.SensorDataType.Quaternion;
	}

	internal static unsafe int QuaternionDataSize(PrilaRen.QuaternionData* data)
	{
		// QuaternionData reports a size of 40 and a count of 4, neither taken from the instance.
		return 40;
	}

	internal static unsafe int QuaternionDataCount(PrilaRen.QuaternionData* data)
	{
		return 4;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType AnalogueInput8DataType(PrilaRen.AnalogueInput8Data* data)
	{
		return PrilaRen.SensorData.SensorDataType.AnalogueInput8;
	}

	internal static unsafe int AnalogueInput8DataCount(PrilaRen.AnalogueInput8Data* data)
	{
		// AnalogueInput8Data reports a count of 8, paired with a size of 36 in
		// AnalogueInput8DataSize.
		return 8;
	}

	internal static unsafe int AnalogueInput8DataSize(PrilaRen.AnalogueInput8Data* data)
	{
		return 36;
	}

	internal static unsafe PrilaRen.Sensor* SelectSensorPointer(PrilaRen.Sensor* self, PrilaRen.Sensor* other)
	{
		// Returns self unchanged and never reads other. The three Select helpers that follow
		// behave the same way.
		return self;
	}

	internal static unsafe PrilaRen.ConnectionInfo* SelectConnectionInfoPointer(PrilaRen.ConnectionInfo* self, PrilaRen.ConnectionInfo* other)
	{
		return self;
	}

	internal static unsafe PrilaRen.SyncMasterManager* SelectSyncMasterManagerPointer(PrilaRen.SyncMasterManager* self, PrilaRen.SyncMasterManager* other)
	{
		return self;
	}

	internal static unsafe PrilaRen.SyncMasterManager* SelectSyncMasterManagerCopy(PrilaRen.SyncMasterManager* self, PrilaRen.SyncMasterManager* other)
	{
		return self;
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe EvroLin.ConnectionInfo GetConnectionInfoFromHandle(ConnectionInfoHandle* handle)
	{
		// The first 8 bytes of every ...Handle struct hold a GCHandle as an integer, and the
		// explicit cast rebuilds the GCHandle from it. If the slot was zeroed by the Free helper,
		// this cast throws InvalidOperationException.
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// Target is null if nothing was stored after AllocConnectionInfoHandle. The cast throws
		// InvalidCastException if the target is an object of another type.
		return (EvroLin.ConnectionInfo)gcHandle.Target;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe ConnectionInfoHandle* SetConnectionInfoInHandle(ConnectionInfoHandle* handle, EvroLin.ConnectionInfo t)
	{
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// Only the target changes: the GCHandle and the integer in the slot stay the same, so any
		// other copy of that slot value sees the new object too.
		gcHandle.Target = t;
		return handle;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreeConnectionInfoHandle(ConnectionInfoHandle* thisRef)
	{
		nint handleValue = new System.IntPtr(*(long*)thisRef);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// After Free, the integer in the slot no longer names a live handle. The next line zeroes
		// the slot, so a later Get, Set or Free on it fails at the cast instead of reaching a
		// released handle.
		gcHandle.Free();
		*(long*)thisRef = 0L;
	}

	[System.Security.SecuritySafeCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe ConnectionInfoHandle* AllocConnectionInfoHandle(ConnectionInfoHandle* handle)
	{
		// GCHandle.Alloc(null) creates a normal handle with no target. The Set helper fills in the
		// target later, and the handle keeps that target alive until the matching Free helper
		// runs.
		System.IntPtr handlePointer = (nint)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(long*)handle = (long)handlePointer.ToPointer();
		return handle;
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe EvroLin.DataStorage GetDataStorageFromHandle(DataStorageHandle* handle)
	{
		// Uses the same slot layout and has the same failure cases as GetConnectionInfoFromHandle,
		// typed to DataStorage.
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		return (EvroLin.DataStorage)gcHandle.Target;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe DataStorageHandle* SetDataStorageInHandle(DataStorageHandle* handle, EvroLin.DataStorage t)
	{
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// Replaces the DataStorage the handle keeps alive. The previous target is no longer held
		// by this handle.
		gcHandle.Target = t;
		return handle;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreeDataStorageHandle(DataStorageHandle* thisRef)
	{
		nint handleValue = new System.IntPtr(*(long*)thisRef);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// Releases the handle made by AllocDataStorageHandle. Because the slot is then zeroed, a
		// second call throws at the cast rather than freeing twice.
		gcHandle.Free();
		*(long*)thisRef = 0L;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecuritySafeCritical]
	internal static unsafe DataStorageHandle* AllocDataStorageHandle(DataStorageHandle* handle)
	{
		System.IntPtr handlePointer = (nint)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(long*)handle = (long)handlePointer.ToPointer();
		return handle;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe void FreeTypeHandle(TypeHandle* thisRef)
	{
		nint handleValue = new System.IntPtr(*(long*)thisRef);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// FreeManagedTypeWrapper also ends up here, so a wrapper freed that way must not be freed
		// again through this method.
		gcHandle.Free();
		*(long*)thisRef = 0L;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecuritySafeCritical]
	internal static unsafe TypeHandle* AllocTypeHandle(TypeHandle* handle)
	{
		// This handle starts empty; SetTypeInHandle stores a System.Type in it, and
		// GetTypeFromHandle reads it back.
		System.IntPtr handlePointer = (nint)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(long*)handle = (long)handlePointer.ToPointer();
		return handle;
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe System.Type GetTypeFromHandle(TypeHandle* handle)
	{
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		return (System.Type)gcHandle.Target;
	}

	internal static unsafe System.Type GetSensorDataClrType(PrilaRen.SensorData.SensorDataType* type)
	{
		// The method dereferences type, so the pointer must be valid. Each known kind maps to the
		// EvroLin class of the same name.
		switch (*type)
		{
		case PrilaRen.SensorData.SensorDataType.RawTemperature:
			return typeof(EvroLin.RawTemperatureData);
		case PrilaRen.SensorData.SensorDataType.Temperature:
			return typeof(EvroLin.TemperatureData);
		case PrilaRen.SensorData.SensorDataType.Barometer:
			return typeof(EvroLin.BarometerData);
		case PrilaRen.SensorData.SensorDataType.Humidity:
			return typeof(EvroLin.HumidityData);
		case PrilaRen.SensorData.SensorDataType.Battery:
			return typeof(EvroLin.BatteryData);
		case PrilaRen.SensorData.SensorDataType.LocalRawAccelerometer:
			return typeof(EvroLin.LocalRawAccelerometerData);
		case PrilaRen.SensorData.SensorDataType.LocalRawMagnetometer:
			return typeof(EvroLin.LocalRawMagnetometerData);
		case PrilaRen.SensorData.SensorDataType.LocalRawGyroscope:
			return typeof(EvroLin.LocalRawGyroscopeData);
		case PrilaRen.SensorData.SensorDataType.LocalAccelerometer:
			return typeof(EvroLin.LocalAccelerometerData);
		case PrilaRen.SensorData.SensorDataType.LocalMagnetometer:
			return typeof(EvroLin.LocalMagnetometerData);
		case PrilaRen.SensorData.SensorDataType.LocalGyroscope:
			return typeof(EvroLin.LocalGyroscopeData);
		case PrilaRen.SensorData.SensorDataType.Quaternion:
			return typeof(EvroLin.QuaternionData);
		case PrilaRen.SensorData.SensorDataType.Rssi:
			return typeof(EvroLin.RssiData);
		case PrilaRen.SensorData.SensorDataType.EMG:
			return typeof(EvroLin.EMGData);
		case PrilaRen.SensorData.SensorDataType.AnalogueInput8:
			return typeof(EvroLin.AnalogueInput8Data);
		case PrilaRen.SensorData.SensorDataType.FSW:
			return typeof(EvroLin.FSWData);
		case PrilaRen.SensorData.SensorDataType.GPS:
			return typeof(EvroLin.GPSData);
		// Any value without a case yields null, so callers must check the result before calling
		// members on it.
		default:
			return null;
		}
	}

	internal static unsafe void FreeManagedTypeWrapper(ManagedTypeWrapper* wrapper)
	{
		// Reinterprets the wrapper as a TypeHandle, so the wrapper's first 8 bytes must be a
		// GCHandle slot. That slot ends up zeroed.
		FreeTypeHandle((TypeHandle*)wrapper);
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe TypeHandle* SetTypeInHandle(TypeHandle* handle, System.Type t)
	{
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		gcHandle.Target = t;
		return handle;
	}

	internal static unsafe void DeallocateNodeAllocator(NativeLayouts.ListAllocatorRef* allocator)
	{
		// Reads the allocator's first 8 bytes as a node pointer and frees that single node with
		// the 48-byte size that DeallocateListNode uses.
		DeallocateListNode((NativeLayouts.ListNodeAllocator*)allocator, (NativeLayouts.ListNode*)*(long*)allocator);
	}

	internal static unsafe NativeLayouts.ListIteratorState* InitListIterator(NativeLayouts.ListIteratorState* iterator, NativeLayouts.ListNode* _Pnode, NativeLayouts.ListHead* _Plist)
	{
		*(long*)iterator = (long)_Pnode;
		return iterator;
	}

	internal static unsafe NativeLayouts.ListNode* AllocateListNodes(NativeLayouts.ListNodeAllocator* allocator, ulong _Count)
	{
		// Each list node takes 48 bytes, so 10 nodes need 480 bytes and 100 nodes need 4800.
		ulong byteCount = _Count * 48ul;

		// 384307168202282325 is the largest count whose product with 48 fits in 64 bits, since 48
		// × 384307168202282325 = 18446744073709551600. Above it the multiplication would wrap
		// around, so the size is forced to ulong.MaxValue instead of a small wrapped value.
		if (384307168202282325ul < _Count)
		{
			byteCount = ulong.MaxValue;
		}
		void* memory;
		// Requests of 4096 bytes or more go to aaf, and smaller non-zero requests go to @new. For
		// example, 4800 bytes (100 nodes) takes the first branch and 480 bytes (10 nodes) takes
		// the second.
		if (byteCount >= 4096ul)
		{
			memory = aaf(byteCount);
		}
		else if (byteCount != 0ul)
		{
			memory = @new(byteCount);
		}
		else
		{
			// A count of 0 gives 0 bytes, and the method returns null without allocating anything.
			memory = null;
		}
		return (NativeLayouts.ListNode*)memory;
	}

	internal static unsafe void DeallocateListNode(NativeLayouts.ListNodeAllocator* _Al, NativeLayouts.ListNode* _Ptr)
	{
		// Always releases 48 bytes, which is the size of one node.
		ulong nodeSize = 48ul;
		delete(_Ptr, nodeSize);
	}

	internal static unsafe void DeallocateListNodeViaAllocator(NativeLayouts.ListAllocatorRef* allocator, NativeLayouts.ListNode* _Pnode)
	{
		DeallocateListNode((NativeLayouts.ListNodeAllocator*)allocator, _Pnode);
	}

	internal static unsafe void ReleaseListBase(NativeLayouts.ListBase* list)
	{
	}

	internal static unsafe void ReleaseListTraits(NativeLayouts.ac.ListTraits* traits)
	{
	}

	internal static unsafe ulong GetMaxSize(NativeLayouts.SizeTraits* traits)
	{
		// Returns long.MaxValue (2^63 − 1) and does not read the traits pointer.
		return 9223372036854775807ul;
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static unsafe bool CheckCommunicationSupported(PrilaRen.SensorDiscoverer_Impl* discoverer, PrilaRen.Sensor.SensorModel sensorModel, PrilaRen.ConnectionInfo.CommunicationSystem communicationSystem)
	{
		// The discoverer pointer is not read; the answer comes only from the static
		// SensorDiscoverer.IsCommunicationSupported. The U1 marshalling sends the bool as one
		// byte.
		return EvroLin.SensorDiscoverer.IsCommunicationSupported(sensorModel, communicationSystem);
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe EvroLin.SensorDiscoverer GetSensorDiscovererFromHandle(SensorDiscovererHandle* handle)
	{
		// Returns null for a handle that was allocated but never set, and throws at the cast for a
		// zeroed slot.
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		return (EvroLin.SensorDiscoverer)gcHandle.Target;
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe EvroLin.SensorDiscoverer ReadSensorDiscovererHandle(SensorDiscovererHandle* handle)
	{
		// Does exactly what GetSensorDiscovererFromHandle does with the same slot.
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		return (EvroLin.SensorDiscoverer)gcHandle.Target;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe SensorDiscovererHandle* SetSensorDiscovererInHandle(SensorDiscovererHandle* handle, EvroLin.SensorDiscoverer t)
	{
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// Stores the discoverer as the handle's target, which keeps it alive until
		// FreeSensorDiscovererHandle runs.
		gcHandle.Target = t;
		return handle;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreeSensorDiscovererHandle(SensorDiscovererHandle* handle)
	{
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// The slot is zeroed right after Free, so it cannot be used again without a new
		// AllocSensorDiscovererHandle.
		gcHandle.Free();
		*(long*)handle = 0L;
	}

	[System.Security.SecuritySafeCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe SensorDiscovererHandle* AllocSensorDiscovererHandle(SensorDiscovererHandle* handle)
	{
		// Writes the new handle's integer into the first 8 bytes of the slot. Whatever was there
		// before is overwritten, not freed.
		System.IntPtr handlePointer = (nint)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(long*)handle = (long)handlePointer.ToPointer();
		return handle;
	}

	internal static unsafe void ReleaseConnectionInfoList(NativeLayouts.NativeBlock24* list)
	{
		abr(list);
	}

	internal static unsafe void ResetConnectionInfoRange(NativeLayouts.NativeBlock24* list, PrilaRen.ConnectionInfo_Impl** _First, PrilaRen.ConnectionInfo_Impl** _Last)
	{
	}

	internal static unsafe PrilaRen.ConnectionInfo_Impl** AllocateConnectionInfoArray(NativeLayouts.ConnectionInfoArrayAllocator* allocator, ulong _Count)
	{
		// Each ConnectionInfo_Impl pointer takes 8 bytes. 2305843009213693951 (2^61 − 1) is the
		// largest count whose byte size fits in 64 bits; beyond it the size saturates to
		// ulong.MaxValue.
		ulong byteCount = _Count * 8ul;

		if (2305843009213693951ul < _Count)
		{
			byteCount = ulong.MaxValue;
		}
		void* memory;
		// Uses the same split as AllocateListNodes. For example, 600 pointers make 4800 bytes and
		// go to aaf, 10 pointers make 80 bytes and go to @new, and 0 pointers return null.
		if (byteCount >= 4096ul)
		{
			memory = aaf(byteCount);
		}
		else if (byteCount != 0ul)
		{
			memory = @new(byteCount);
		}
		else
		{
			memory = null;
		}
		return (PrilaRen.ConnectionInfo_Impl**)memory;
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe EvroLin.Sensor GetSensorFromHandle(SensorHandle* handle)
	{
		// Returns the Sensor target, or null for an empty handle. A slot zeroed by
		// FreeSensorHandle makes the cast throw.
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		return (EvroLin.Sensor)gcHandle.Target;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static unsafe SensorHandle* CopySensorHandle(SensorHandle* target, SensorHandle* source)
	{
		// Does not share the source's GCHandle: it allocates a second handle to the same Sensor.
		// Target and source must therefore each be freed with FreeSensorHandle, and freeing one
		// leaves the other valid.
		nint sourceValue = new System.IntPtr(*(long*)source);
		System.IntPtr copiedPointer;
		System.Runtime.InteropServices.GCHandle sourceHandle = (System.Runtime.InteropServices.GCHandle)sourceValue;
		// The target slot's earlier contents are overwritten, not freed, so target should not
		// already hold a live handle.
		copiedPointer = (nint)System.Runtime.InteropServices.GCHandle.Alloc(sourceHandle.Target);
		*(long*)target = (long)copiedPointer.ToPointer();
		return target;
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe EvroLin.Sensor ReadSensorHandle(SensorHandle* handle)
	{
		// Reads the same slot as GetSensorFromHandle and returns the same object.
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		return (EvroLin.Sensor)gcHandle.Target;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe void FreeSensorHandle(SensorHandle* thisRef)
	{
		nint handleValue = new System.IntPtr(*(long*)thisRef);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// Each copy made by CopySensorHandle needs its own call here, because every copy owns its
		// own GCHandle.
		gcHandle.Free();
		*(long*)thisRef = 0L;
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe EvroLin.SyncMasterManager GetSyncMasterManagerFromHandle(SyncMasterManagerHandle* handle)
	{
		// Returns the SyncMasterManager target, or null if SetSyncMasterManagerInHandle has not
		// run since allocation.
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		return (EvroLin.SyncMasterManager)gcHandle.Target;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe SyncMasterManagerHandle* SetSyncMasterManagerInHandle(SyncMasterManagerHandle* handle, EvroLin.SyncMasterManager t)
	{
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// The manager stays reachable through this handle until FreeSyncMasterManagerHandle is
		// called.
		gcHandle.Target = t;
		return handle;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreeSyncMasterManagerHandle(SyncMasterManagerHandle* handle)
	{
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// The slot is zeroed after Free, so a repeated free throws at the cast.
		gcHandle.Free();
		*(long*)handle = 0L;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecuritySafeCritical]
	internal static unsafe SyncMasterManagerHandle* AllocSyncMasterManagerHandle(SyncMasterManagerHandle* handle)
	{
		System.IntPtr handlePointer = (nint)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(long*)handle = (long)handlePointer.ToPointer();
		return handle;
	}

	internal static unsafe int SensorDataValueSize(PrilaRen.SensorDataValue* data)
	{
		// Single-value data reports a size of 16 and a count of 1, independent of the pointer.
		return 16;
	}

	internal static unsafe int SensorDataValueCount(PrilaRen.SensorDataValue* data)
	{
		return 1;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType RawTemperatureDataType(PrilaRen.RawTemperatureData* data)
	{
		// Like the other ...DataType helpers below, this returns a fixed enum value without
		// reading data. The values are the same keys that GetSensorDataClrType switches on.
		return PrilaRen.SensorData.SensorDataType.RawTemperature;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType TemperatureDataType(PrilaRen.TemperatureData* data)
	{
		return PrilaRen.SensorData.SensorDataType.Temperature;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType BarometerDataType(PrilaRen.BarometerData* data)
	{
		return PrilaRen.SensorData.SensorDataType.Barometer;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType HumidityDataType(PrilaRen.HumidityData* data)
	{
		return PrilaRen.SensorData.SensorDataType.Humidity;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType BatteryDataType(PrilaRen.BatteryData* data)
	{
		return PrilaRen.SensorData.SensorDataType.Battery;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType RssiDataType(PrilaRen.RssiData* data)
	{
		return PrilaRen.SensorData.SensorDataType.Rssi;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType EmgDataType(PrilaRen.EMGData* data)
	{
		return PrilaRen.SensorData.SensorDataType.EMG;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType FswDataType(PrilaRen.FSWData* data)
	{
		return PrilaRen.SensorData.SensorDataType.FSW;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType LocalRawAccelerometerDataType(PrilaRen.LocalRawAccelerometerData* data)
	{
		return PrilaRen.SensorData.SensorDataType.LocalRawAccelerometer;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType LocalRawGyroscopeDataType(PrilaRen.LocalRawGyroscopeData* data)
	{
		return PrilaRen.SensorData.SensorDataType.LocalRawGyroscope;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType LocalRawMagnetometerDataType(PrilaRen.LocalRawMagnetometerData* data)
	{
		return PrilaRen.SensorData.SensorDataType.LocalRawMagnetometer;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType LocalAccelerometerDataType(PrilaRen.LocalAccelerometerData* data)
	{
		return PrilaRen.SensorData.SensorDataType.LocalAccelerometer;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType LocalGyroscopeDataType(PrilaRen.LocalGyroscopeData* data)
	{
		return PrilaRen.SensorData.SensorDataType.LocalGyroscope;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType LocalMagnetometerDataType(PrilaRen.LocalMagnetometerData* data)
	{
		return PrilaRen.SensorData.SensorDataType.LocalMagnetometer;
	}

	internal static unsafe PrilaRen.SensorData.SensorDataType GpsDataType(PrilaRen.GPSData* data)
	{
		return PrilaRen.SensorData.SensorDataType.GPS;
	}

	internal static unsafe void ReleaseCwListAllocator(NativeLayouts.CwListAllocator* allocator)
	{
		// Frees the node whose address sits in the allocator's first 8 bytes, using
		// DeallocateCwNode's 72-byte node size.
		DeallocateCwNode((NativeLayouts.CwNodeAllocator*)allocator, (NativeLayouts.CwNode*)*(long*)allocator);
	}

	internal static unsafe void ReleaseDaListAllocator(NativeLayouts.DaListAllocator* allocator)
	{
		// Frees the node whose address sits in the allocator's first 8 bytes, with the same
		// 72-byte size as DeallocateDaNode.
		DeallocateDaNode((NativeLayouts.DaNodeAllocator*)allocator, (NativeLayouts.DaNode*)*(long*)allocator);
	}

	internal static unsafe NativeLayouts.CwListIterator* InitCwListIterator(NativeLayouts.CwListIterator* iterator, NativeLayouts.CwNode* _Pnode, NativeLayouts.CwListHead* _Plist)
	{
		*(long*)iterator = (long)_Pnode;
		return iterator;
	}

	internal static unsafe NativeLayouts.DaListIterator* InitDaListIterator(NativeLayouts.DaListIterator* iterator, NativeLayouts.DaNode* _Pnode, NativeLayouts.DaListHead* _Plist)
	{
		*(long*)iterator = (long)_Pnode;
		return iterator;
	}

	internal static unsafe NativeLayouts.CwNode* AllocateCwNodes(NativeLayouts.CwNodeAllocator* allocator, ulong _Count)
	{
		// Cw nodes are 72 bytes each. For example, 60 nodes need 4320 bytes and go to aaf, while
		// 50 nodes need 3600 bytes and go to @new.
		ulong byteCount = _Count * 72ul;

		// 256204778801521550 is the largest count whose product with 72 stays within 64 bits,
		// since 72 × it = 18446744073709551600. Larger counts saturate the size to ulong.MaxValue.
		if (256204778801521550ul < _Count)
		{
			byteCount = ulong.MaxValue;
		}
		void* memory;
		if (byteCount >= 4096ul)
		{
			memory = aaf(byteCount);
		}
		else if (byteCount != 0ul)
		{
			memory = @new(byteCount);
		}
		else
		{
			memory = null;
		}
		return (NativeLayouts.CwNode*)memory;
	}

	internal static unsafe NativeLayouts.DaNode* AllocateDaNodes(NativeLayouts.DaNodeAllocator* allocator, ulong _Count)
	{
		// Uses the same 72-byte arithmetic and thresholds as AllocateCwNodes; only the returned
		// pointer type differs.
		ulong byteCount = _Count * 72ul;

		if (256204778801521550ul < _Count)
		{
			byteCount = ulong.MaxValue;
		}
		void* memory;
		if (byteCount >= 4096ul)
		{
			memory = aaf(byteCount);
		}
		else if (byteCount != 0ul)
		{
			memory = @new(byteCount);
		}
		else
		{
			memory = null;
		}
		return (NativeLayouts.DaNode*)memory;
	}

	internal static unsafe void DeallocateCwNode(NativeLayouts.CwNodeAllocator* _Al, NativeLayouts.CwNode* _Ptr)
	{
		// Pass exactly one node; the fixed 72 covers a single node only.
		ulong nodeSize = 72ul;
		delete(_Ptr, nodeSize);
	}

	internal static unsafe void DeallocateDaNode(NativeLayouts.DaNodeAllocator* _Al, NativeLayouts.DaNode* _Ptr)
	{
		ulong nodeSize = 72ul;
		delete(_Ptr, nodeSize);
	}

	internal static unsafe void ReleaseCwNode(NativeLayouts.CwListAllocator* allocator, NativeLayouts.CwNode* _Pnode)
	{
		DeallocateCwNode((NativeLayouts.CwNodeAllocator*)allocator, _Pnode);
	}

	internal static unsafe void ReleaseDaNode(NativeLayouts.DaListAllocator* allocator, NativeLayouts.DaNode* _Pnode)
	{
		DeallocateDaNode((NativeLayouts.DaNodeAllocator*)allocator, _Pnode);
	}

	internal static unsafe PrilaRen.SensorDiscoverer* CreateSensorDiscoverer()
	{
		// Takes 40 bytes of raw storage and passes them to aaz. The bool below records whether
		// that call returned normally.
		PrilaRen.SensorDiscoverer_Impl* memory = (PrilaRen.SensorDiscoverer_Impl*)@new(40ul);
		PrilaRen.SensorDiscoverer_Impl* discoverer;
		bool constructed = false;

		// If aaz throws, constructed stays false, the finally block releases the 40 bytes with the
		// same size, and the exception continues to the caller. On success nothing is freed and
		// the block belongs to the caller.
		try
		{
			if (memory != null)
			{
				discoverer = aaz(memory);
			}
			else
			{
				// A null block from @new gives a null result, with nothing to free.
				discoverer = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory, 40ul);
			}
		}
		// The cast from the _Impl pointer to the public type keeps the address unchanged.
		return (PrilaRen.SensorDiscoverer*)discoverer;
	}

	internal static unsafe PrilaRen.DataStorage* CreateDataStorage(int nSecondsToStore)
	{
		// Takes 16 bytes and passes nSecondsToStore through unchanged to yp. If that call throws,
		// the 16 bytes are released before the exception propagates.
		PrilaRen.DataStorage_Impl* memory = (PrilaRen.DataStorage_Impl*)@new(16ul);
		PrilaRen.DataStorage_Impl* dataStorage;
		bool constructed = false;

		try
		{
			if (memory != null)
			{
				dataStorage = yp(memory, nSecondsToStore);
			}
			else
			{
				dataStorage = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory, 16ul);
			}
		}
		return (PrilaRen.DataStorage*)dataStorage;
	}

	internal static unsafe PrilaRen.Sensor* CreateSensor(PrilaRen.Sensor.SensorModel sensorModel)
	{
		// Takes 40 bytes and passes sensorModel to aib. A throw from aib frees the block with the
		// matching size of 40.
		PrilaRen.Sensor_Impl* memory = (PrilaRen.Sensor_Impl*)@new(40ul);
		PrilaRen.Sensor_Impl* sensor;
		bool constructed = false;

		try
		{
			if (memory != null)
			{
				sensor = aib(memory, sensorModel);
			}
			else
			{
				sensor = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory, 40ul);
			}
		}
		return (PrilaRen.Sensor*)sensor;
	}

	internal static unsafe PrilaRen.SyncMasterManager* CreateSyncMasterManager(PrilaRen.Sensor.SensorModel sensorModel, PrilaRen.ConnectionInfo.CommunicationSystem comms)
	{
		// Takes 16 bytes and passes both sensorModel and comms to acf. A failure there releases
		// the 16 bytes in the finally block.
		PrilaRen.SyncMasterManager_Impl* memory = (PrilaRen.SyncMasterManager_Impl*)@new(16ul);
		PrilaRen.SyncMasterManager_Impl* manager;
		bool constructed = false;

		try
		{
			if (memory != null)
			{
				manager = acf(memory, sensorModel, comms);
			}
			else
			{
				manager = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory, 16ul);
			}
		}
		return (PrilaRen.SyncMasterManager*)manager;
	}

	internal static unsafe void DeleteSyncMasterManager(PrilaRen.SyncMasterManager* pntr)
	{
		delete(pntr, 16ul);
	}

	internal static int GetSensorFrequencyCount(PrilaRen.Sensor.SensorModel sensorModel)
	{
		// Forwards to the static Sensor.GetNumberOfFrequencies, so native callers get the same
		// count that the managed API reports for the model.
		return EvroLin.Sensor.GetNumberOfFrequencies(sensorModel);
	}

	internal static double GetSensorFrequency(PrilaRen.Sensor.SensorModel sensorModel, int index)
	{
		// There is no range check on index here; Sensor.GetFrequency alone decides what happens
		// for an out-of-range index.
		return EvroLin.Sensor.GetFrequency(sensorModel, index);
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe EvroLin.DataStorage GetDataStorageManaged(DataStorageHandle* handle)
	{
		// Reads the slot exactly as GetDataStorageFromHandle does.
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		return (EvroLin.DataStorage)gcHandle.Target;
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe EvroLin.ConnectionInfo GetConnectionInfoManaged(ConnectionInfoHandle* handle)
	{
		// Reads the slot exactly as GetConnectionInfoFromHandle does.
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		return (EvroLin.ConnectionInfo)gcHandle.Target;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe SensorHandle* SetSensorInHandle(SensorHandle* handle, EvroLin.Sensor t)
	{
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// Stores the Sensor as the handle's target, which keeps it alive until FreeSensorHandle.
		gcHandle.Target = t;
		return handle;
	}

	[System.Security.SecuritySafeCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe SensorHandle* AllocSensorHandle(SensorHandle* handle)
	{
		// Starts an empty Sensor handle. CopySensorHandle is the other way to fill a SensorHandle
		// slot, and it sets the target at allocation time.
		System.IntPtr handlePointer = (nint)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(long*)handle = (long)handlePointer.ToPointer();
		return handle;
	}

	internal static void ThrowModuleLoadHandlerException(System.Exception innerException, System.Exception nestedException)
	{
		// Always throws. It wraps both the exception that made the load fail and the one raised
		// while cleaning up after it, so neither is lost.
		throw new d.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new d.ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException)
	{
		// Always throws. LoadCppModule calls this with the message it reads from the
		// language-support handle.
		throw new d.ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterModuleUninitializer(System.EventHandler handler)
	{
		// Hands the handler to ModuleUninitializer's AddHandler; ReportUnloadRegistrationFailure
		// registers OnModuleUnloading this way.
		d.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		int isSafe;
		// Returns true only when __scrt_native_dllmain_reason is above 1; a stored reason of 0 or
		// 1 makes it false.
		if (__scrt_native_dllmain_reason > 1u)
		{
			isSafe = 1;
		}
		else
		{
			isSafe = 0;
		}
		return (isSafe != 0);
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe int KeepAliveCookie(void* cookie)
	{
		// The cookie is never read, and the result is always 0.
		System.GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[System.Security.SecuritySafeCritical]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool ShouldRunNativeStartup()
	{
		int shouldRun;
		// Because && binds tighter than ||, this reads as (ajh() && !vb) || (aji() && !vh && state
		// == uninitialized). The startup-state check therefore applies only to the second
		// alternative.
		if (ajh() && !vb || aji() && !vh && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized)
		{
			shouldRun = 1;
		}
		else
		{
			shouldRun = 0;
		}
		return (shouldRun != 0);
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsInitializedFlagSet()
	{
		return uz;
	}

	internal static void ResetUnloadCount()
	{
		// Zeroing the count makes every later OnModuleUnloading call return without running the
		// exit callback.
		UnloadRegistrationCount = 0;
	}

	internal static void ResetShutdownStarted()
	{
		// With the flag back at 0, the next OnModuleUnloading call can win the
		// Interlocked.Exchange and run its cleanup again.
		ShutdownStarted = 0;
	}

	internal static void ResetInitialized()
	{
		IsInitialized = false;
	}

	internal static void ResetThreadProgress()
	{
		ThreadProgress = d.Progress.NotStarted;
	}

	internal static void ResetAppDomainProgress()
	{
		AppDomainProgress = d.Progress.NotStarted;
	}

	internal static void ResetRegistrationProgress()
	{
		RegistrationProgress = d.Progress.NotStarted;
	}

	internal static void ResetUnloadProgress()
	{
		UnloadProgress = d.Progress.NotStarted;
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe void ReportDefaultAppDomainFailure(d.LanguageSupport* languageSupport)
	{
		// Casts languageSupport to StringHandle*, so its first 8 bytes must hold the string
		// GCHandle from AllocLanguageSupportHandle. This text replaces the generic one that
		// LoadCppModule stores, and it is what LoadCppModule reports if a failure then reaches its
		// catch blocks.
		SetStringInHandle((StringHandle*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		ajl();
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe void ReportUnloadRegistrationFailure(d.LanguageSupport* languageSupport)
	{
		SetStringInHandle((StringHandle*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
		// The message is set before this call, so a failure inside RegisterModuleUninitializer
		// leaves this step's text in the handle.
		RegisterModuleUninitializer(new System.EventHandler(OnModuleUnloading));
	}

	[System.Security.SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	[System.Security.SecurityCritical]
	internal static unsafe int ExitCallbackCleanup(void* cookie)
	{
		// Runs _exit_callback first and then clears vb. The _cexit call and the reset of native
		// startup state run only when ve is set, and ve is then cleared so a second call skips
		// them.
		_exit_callback();
		vb = false;
		if (ve)
		{
			_cexit();
			// Putting the state back to uninitialized lets the last condition in
			// ShouldRunNativeStartup pass again.
			__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			ve = false;
		}
		vh = false;
		return 0;
	}

	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Runtime.ConstrainedExecution.PrePrepareMethod]
	[System.Security.SecurityCritical]
	internal static void OnModuleUnloading(object sender, System.EventArgs e)
	{
		// Interlocked.Exchange returns the old value, so only the first caller sees 0 and runs the
		// body; every later notification finds 1 and returns. If UnloadRegistrationCount is 0, &&
		// short-circuits, the exchange never runs and ShutdownStarted stays 0.
		if (UnloadRegistrationCount != 0 && System.Threading.Interlocked.Exchange(ref ShutdownStarted, 1) == 0)
		{
			// vc is decremented before the exit callback, and only the caller that brings vc to 0
			// goes on to akc. For example, with vc at 2 this call leaves 1 and akc is not called.
			bool isLastUser = System.Threading.Interlocked.Decrement(ref vc) == 0;
			RunAppExitCallback();
			if (isLastUser)
			{
				akc();
			}
		}
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SecurityCritical]
	internal static unsafe void ReleaseModuleLoadState(d.LanguageSupport* languageSupport, System.Exception innerException)
	{
		try
		{
			// Undoes the Increment made in LoadCppModule, in the same order as OnModuleUnloading:
			// decrement, exit callback, then akc only if vc reached 0.
			bool isLastUser = System.Threading.Interlocked.Decrement(ref vc) == 0;
			RunAppExitCallback();
			if (isLastUser)
			{
				akc();
			}
		}
		catch(System.Exception nestedException)
		{
			// An exception thrown during this cleanup is wrapped together with the load failure in
			// innerException, so the caller receives both.
			ThrowModuleLoadHandlerException(innerException, nestedException);
		}
		catch
		{
			// Covers throws that are not System.Exception; only the load failure is passed on,
			// with null as the nested exception.
			ThrowModuleLoadHandlerException(innerException, null);
		}
	}

	[System.Security.SecurityCritical]
	internal static unsafe d.LanguageSupport* AllocLanguageSupportHandle(d.LanguageSupport* languageSupport)
	{
		// The language-support block starts with a string handle slot. Allocating it here gives
		// SetStringInHandle somewhere to store the failure messages.
		AllocStringHandle((StringHandle*)languageSupport);
		return languageSupport;
	}

	[System.Security.SecurityCritical]
	internal static unsafe void FreeLanguageSupportHandle(d.LanguageSupport* languageSupport)
	{
		// Must run once per AllocLanguageSupportHandle; a second call hits the zeroed slot and the
		// cast throws.
		FreeStringHandle((StringHandle*)languageSupport);
	}

	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe void LoadCppModule(d.LanguageSupport* languageSupport)
	{
		// This flag becomes true only after vc has been incremented, so the catch blocks undo the
		// increment through ReleaseModuleLoadState only when it actually happened.
		bool registered = false;
		System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// Default failure text; later steps may replace it, and the catch blocks report
			// whatever the handle holds at that moment.
			SetStringInHandle((StringHandle*)languageSupport, "The C++ module failed to load.\n");
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			// The empty try with the work in finally keeps the increment and the flag together. A
			// finally block in a constrained region is not interrupted by a thread abort, so vc
			// and registered cannot disagree.
			try
			{
			}
			finally
			{
				System.Threading.Interlocked.Increment(ref vc);
				registered = true;
			}
			// This runs after the increment, so a failure here is undone through
			// ReleaseModuleLoadState before the load exception is thrown.
			ajz(languageSupport);
		}
		catch(System.Exception loadException)
		{
			if (registered)
			{
				ReleaseModuleLoadState(languageSupport, loadException);
			}
			// If ReleaseModuleLoadState throws its own wrapping exception, this line is never
			// reached. Otherwise the stored message and the original exception go out as a
			// ModuleLoadException.
			ThrowModuleLoadException(GetStringFromHandle((StringHandle*)languageSupport), loadException);
		}
		catch
		{
			if (registered)
			{
				ReleaseModuleLoadState(languageSupport, null);
			}
			ThrowModuleLoadException(GetStringFromHandle((StringHandle*)languageSupport), null);
		}
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe string GetStringFromHandle(StringHandle* handle)
	{
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// Returns null for a handle that was allocated but never set.
		return (string)gcHandle.Target;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe StringHandle* SetStringInHandle(StringHandle* handle, string t)
	{
		nint handleValue = new System.IntPtr(*(long*)handle);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		gcHandle.Target = t;
		return handle;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe void FreeStringHandle(StringHandle* thisRef)
	{
		nint handleValue = new System.IntPtr(*(long*)thisRef);
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handleValue;
		// Zeroes the slot after Free, so reading the message afterwards through
		// GetStringFromHandle throws at the cast.
		gcHandle.Free();
		*(long*)thisRef = 0L;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecuritySafeCritical]
	internal static unsafe StringHandle* AllocStringHandle(StringHandle* handle)
	{
		// Starts with no target, so GetStringFromHandle returns null until SetStringInHandle
		// stores a message.
		System.IntPtr handlePointer = (nint)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(long*)handle = (long)handlePointer.ToPointer();
		return handle;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe System.ValueType GetValueHolder()
	{
		// A null ValueHolder yields null. Otherwise the stored address is turned back into a
		// GCHandle and returned boxed as a ValueType.
		if (ValueHolder != null)
		{
			nint holderValue = new System.IntPtr(ValueHolder);
			return System.Runtime.InteropServices.GCHandle.FromIntPtr(holderValue);
		}
		return null;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe void SetValueHolder(object value)
	{
		// Clears ValueHolder before ako runs, so GetValueHolder returns null from here until
		// ValueHolder is written again.
		ValueHolder = null;
		ako(value);
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool HasManagedState()
	{
		int hasState;
		// State counts as present exactly when akp() returns a non-null object. EnterMonitor and
		// ExitMonitor lock on that same object.
		if (akp() == null)
		{
			hasState = 0;
		}
		else
		{
			hasState = 1;
		}
		return (hasState != 0);
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void AcquireLockDepth()
	{
		// With no state yet, a fresh object is installed and the depth restarts at 0, so the first
		// acquire after that leaves LockDepth at 1.
		if (!HasManagedState())
		{
			SetValueHolder(new object());
			LockDepth = 0;
		}
		LockDepth = LockDepth + 1;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void ReleaseLockDepth()
	{
		// For example, two acquires give 2; the first release leaves 1, and the second reaches 0
		// and calls akq.
		LockDepth = LockDepth + -1;
		if (LockDepth == 0)
		{
			akq();
		}
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void EnterMonitor()
	{
		// TryEnterMonitor calls this only after HasManagedState has confirmed that akp() is not
		// null. Monitor.Enter throws ArgumentNullException on null, and otherwise blocks until the
		// lock is free.
		System.Threading.Monitor.Enter(akp());
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void ExitMonitor()
	{
		// Monitor.Exit throws SynchronizationLockException if the current thread does not hold the
		// lock, so each exit must follow an enter on the same thread.
		System.Threading.Monitor.Exit(akp());
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool TryEnterMonitor()
	{
		// Returns whether the lock was taken. A false result means there was no object to lock on,
		// and the caller must not call ExitMonitor.
		bool entered = false;
		if (HasManagedState())
		{
			EnterMonitor();
			entered = true;
		}
		return entered;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool TryExitMonitor()
	{
		// Returns false without touching the monitor when there is no state, which mirrors
		// TryEnterMonitor.
		bool exited = false;
		if (HasManagedState())
		{
			ExitMonitor();
			exited = true;
		}
		return exited;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool InitLockState()
	{
		// The acquire comes first because it may install the state that HasManagedState then
		// reports. Every call raises LockDepth whatever its result, and needs a matching
		// ReleaseLockState.
		AcquireLockDepth();
		return HasManagedState();
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void ReleaseLockState()
	{
		ReleaseLockDepth();
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe int _initatexit_m()
	{
		bool expected = true;
		int result = 0;
		// The exit list is set up and 1 returned only when state exists. Otherwise nothing is
		// allocated and the result is 0.
		if (InitLockState() == expected)
		{
			// 256 bytes hold 32 entries of 8 bytes each, matching the 32 written to vu below.
			// AllocHGlobal throws OutOfMemoryException rather than returning zero.
			System.IntPtr exitList = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
			// The block's address is stored only in encoded form, and vx starts out equal to vt.
			vt = (delegate*<void>*)EncodePointer(exitList.ToPointer());
			vx = vt;
			vu = 32ul;
			result = 1;
		}
		return result;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe int _initatexit_app_domain()
	{
		bool expected = true;
		// Unlike _initatexit_m, this returns 1 even when no state exists and nothing was
		// allocated.
		if (InitLockState() == expected)
		{
			System.IntPtr exitList = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(exitList.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32ul;
		}
		return 1;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static System.ModuleHandle GetThisModuleHandle()
	{
		// ResolveMethodPointer resolves its tokens against the module that defines ThisModule.
		return typeof(d.ThisModule).Module.ModuleHandle;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		System.IntPtr functionPointer;
		System.RuntimeMethodHandle methodHandle;
		System.ModuleHandle moduleHandle = GetThisModuleHandle();
		// The pointer value is truncated to 32 bits and used as a method metadata token in this
		// module. ResolveMethodHandle throws if the token does not name a method there.
		methodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
		// GetFunctionPointer gives the method's entry address, which is returned as an unmanaged
		// function pointer.
		functionPointer = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
