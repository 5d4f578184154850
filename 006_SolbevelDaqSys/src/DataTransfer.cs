/*
 * Runs one streaming session from the device's data endpoint. Start accepts a request only while
 * State is Idle, stores the trigger, memory-reading and IMU options, computes per-sensor scale
 * factors and hands over to callStart. callStart sizes and reallocates every sample buffer from
 * the endpoint's packet size and the event period, creates a new DataProcessing, resets all
 * counters, sets the endpoint transfer size and launches XferThread on a high-priority background
 * thread. Stop and Dispose clear TransferInProgress, halt the endpoint, send a stop command, end
 * the thread and return State to Idle. Flags used by both threads go through lock-guarded
 * properties.
 */
using System;
using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Exceptions;
using Solbevel.DaqSys.Helpers;
using CyUSB;
using System.IO.Ports;
using System.Threading;

using IxviRo.Shared.Definitions;

#pragma warning disable 618   // to remove warning on obsolete symbols

namespace Solbevel.DaqSys
{
	internal partial class DataTransfer : IDisposable
	{
		private readonly Device _device;
		private DataProcessing _dataProcessing;
		private readonly DataFifo _syncChannelDataFifo;

		/// <summary>
		/// Bytes per endpoint transfer, set by callStart to MaxPktSize × level indicator and also
		/// written to XferSize.
		/// </summary>
		private int _dataEndPointBufferSize;
		/// <summary>
		/// Circular buffer of 16-bit words, MaxPktSize × level indicator × 10 long; its two indices
		/// are long and are zeroed by callStart.
		/// </summary>
		private UInt16[] _circularBuffer;
		private int _circularBufferSize;
		private long _circularBufferIndex;
		private long _monintoringBufferIndex;

		#region raw sample buffers
		/// <summary>
		/// All sample buffers below are replaced with new arrays on every callStart, so a reference
		/// kept from an earlier session points at old data.
		/// </summary>
		private float[,] _samples;
		private float[,] _footSwSamples;
		private float[,,] _footSwRawSamples;
		private float[,,] _accelerometerSamples;
		private float[,,] _gyroscopeSamples;
		private float[,,] _magnetometerSamples;
		private Int16[,] _sensorStates;
		private Int16[,] _footSwSensorStates;
		private Int16[] _imuCurrSensorStates;
		private float[,,] _imuSamples;
		private float[,] _imuSampleCheck;
		private float[] _syncSamples;
		#endregion

		#region imu quaternion buffers
		private int[,] _imuCurrSample;
		private int[,] _imuNewSample1;
		private int[,] _imuNewSample2;
		#endregion

		#region imu inertial buffers
		private Int16[,] _imuNewAccSample;
		private Int16[,] _imuNewGyroSample;
		private Int16[,] _imuNewMagSample;
		private Int16[,] _imuCurrAccSample;
		private Int16[,] _imuCurrGyroSample;
		private Int16[,] _imuCurrMagSample;
		private Int16[] _imuMagData_6;
		private Int16[] _imuMagData_7;
		private Int16[] _imuMagData_14;
		private Int16[] _imuMagData_15;
		private UInt16[] _imuAccX;
		private UInt16[] _imuAccY;
		private UInt16[] _imuAccZ;
		private UInt16[] _imuStatus;
		#endregion

		#region imu mixed buffers
		private Int16[] _imuMixedData_0;
		private Int16[] _imuMixedData_1;
		private Int16[] _imuMixedData_2;
		private Int16[] _imuMixedData_3;
		private Int16[] _imuMixedData_4;
		private Int16[] _imuMixedData_5;
		private Int16[] _imuMixedData_6;
		private Int16[] _imuMixedData_7;
		private Int16[] _imuMixedData_8;
		private Int16[] _imuMixedData_9;
		private Int16[] _imuMixedData_10;
		private Int16[] _imuMixedData_11;
		private Int16[] _imuMixedData_12;
		private Int16[] _imuMixedData_13;
		private Int16[] _imuMixedData_14;
		private Int16[] _imuMixedData_15;
		#endregion

		// advanced information
		private int[] _sensorRFLostSamples;
		private int[] _sensorRFLostPackets;

		private int _samplesNumber;

		/// <summary>
		/// Per-sensor factors that convert raw units to g and to degrees per second; Start rebuilds
		/// them for each session.
		/// </summary>
		private double[] _accelerometerADCunitToG;
		private double[] _imuAccelerometerADCunitToG;
		private double[] _imuGyroscopeADCunitToDPS;

		private long _packetIndex;
		private long _newSamples;
		private long _packetLengthCounter;
		private int _hwCounter;
		private int _hwCounterRef;
		private int _USBlostPackets;

		private int _imuDataPacketIndex;
		private int[] _consecutiveIMUValidDataCounterR0;
		private int[] _consecutiveIMUValidDataCounterR7;
		private int[] _consecutiveQuatValidDataCounter;
		private int[] _consecutiveImuValidDataCounter;
		private int[] _consecutiveImuMixedMagValidDataCounter;
		private int[] _imuCalibrationStep;

		private int _imuSyncBitPrec;
		private bool _isFirstTimeImuSyncBit;

		/// <summary>
		/// Each shared flag has its own lock object. The properties near the end take the lock only
		/// for a single read or a single write, so a read followed by a write is not atomic.
		/// </summary>
		private readonly object _externalTriggerEnabledLocker = new object();
		private bool _isExternalTriggerEnabled;

		private readonly object _triggerActiveLevelLocker = new object();
		private int _externalTriggerActiveLevel;

		private int _internalTriggerONFilterCount;
		private int _internalTriggerOFFFilterCount;

		private int _externalTriggerONFilterCount;
		private int _externalTriggerOFFFilterCount;

		private bool _isFirstTimeStart;
		private bool _isFirstTimeStop;

		/// <summary>
		/// Static, so one value is shared by every DataTransfer instance; callStart sets it false
		/// on each start.
		/// </summary>
		private static bool _isStartCalled = false;

		#region threading
		private DataTransferState _state;
		private readonly object _stateLocker = new object();
		private bool _isTransferInProgress;
		private readonly object _isTransferInProgresLocker = new object();
		private Thread tListen;
		/// <summary>
		/// Volatile rather than locked, because callStart polls it from the starting thread while
		/// the listener thread runs.
		/// </summary>
		private volatile bool _istListenInProgress;
		#endregion

		#region debug
		// debug
		private DateTime _time1;
		private DateTime _time2;
		private TimeSpan _elapsedTime;
		private double _transferredBytes;
		private int _dataTransferRate;
		#endregion

		private Boolean _disposed;

		private bool _isMemoryReading;
		private readonly object _isMemoryReadingLocker = new object();

		private bool _isFirstDataAvailableEvent;

		internal SensorType[] _sensorType;

		private ImuAcqType _imuAcqType;

		private double _timeFromStartTriggerCounter;
		private bool _timeFromStartTriggerCounterEnabled;

		private double _scanRatePeriod;

		private bool _absoluteSyncValue;

		/// <summary>
		/// XferThread reads this to size its buffer queues, so callStart must set it before
		/// creating the thread.
		/// </summary>
		private int _endPointBufferQueueLen;

		private bool _executeSleep;

		private bool _magInterpolationInImuMixedAcq;

		internal event EventHandler<DataAvailableEventArgs> DataAvailable;

		/// <summary>
		/// Only sets defaults. No sample buffer exists until Start succeeds, so State begins at
		/// Idle and nothing streams.
		/// </summary>
		internal DataTransfer(Device device)
		{
			_disposed = false;

			TransferInProgress = false;
			_istListenInProgress = false;

			State = DataTransferState.Idle;

			_device = device;

			_imuAcqType = ImuAcqType.Fused6xData_142Hz;
			_scanRatePeriod = 1.0;

			_absoluteSyncValue = false;

			// The sync FIFO is created once here and only cleared on later starts, so
			// SyncDataWrite can queue values before any Start.
			_syncChannelDataFifo = new DataFifo(28);

			// end point buffer queue length
			_endPointBufferQueueLen = 100;

			_executeSleep = true;

			_magInterpolationInImuMixedAcq = true;
		}

		/// <summary>
		/// Returns ActionNotAllowedInTheCurrentDataTransferState unless State is Idle; otherwise it
		/// returns whatever callStart reports. The scan period is the reciprocal of the rate
		/// helper's result: for example, a result of 2000 gives 1/2000 = 0.0005 s. Both full-scale
		/// arrays need at least MAX_N_OF_SENSOR entries, or the loop below throws
		/// IndexOutOfRangeException.
		/// </summary>
		internal DeviceError Start(bool isExternalTriggerEnabled,
									int externalTriggerActiveLevel,
										SamplingRate sampleRate,
											AccelerometerFullScale[] accelerometerFullScale,
												GyroscopeFullScale[] gyroscopeFullScale,
														bool isMemoryReading,
															ImuAcqType imuAcqType,
																DataAvailableEventPeriod dataAvailableEventPeriod)
		{
			if (State == DataTransferState.Idle)
			{
				IsMemoryReading = isMemoryReading;

				_imuAcqType = imuAcqType;

				// Magnetometer interpolation for mixed IMU acquisition stays on only for the
				// ms_50 and ms_100 periods and is switched off for the two shortest ones.
				if ((dataAvailableEventPeriod == DataAvailableEventPeriod.ms_25) || (dataAvailableEventPeriod == DataAvailableEventPeriod.ms_10))
				{
					_magInterpolationInImuMixedAcq = false;
				}
				else
				{
					_magInterpolationInImuMixedAcq = true;
				}
				
				// configure external trigger
				IsExternalTriggerEnabled = isExternalTriggerEnabled;
				// Any level other than TriggerDown, including an undefined value, is stored as
				// TriggerUp.
				if (externalTriggerActiveLevel == (int)DaqSysInterface.ExternalTriggerActiveLevel.TriggerDown)
				{
					ExternalTriggerActiveLevel = (int)DaqSysInterface.ExternalTriggerActiveLevel.TriggerDown;
				}
				else
				{
					ExternalTriggerActiveLevel = (int)DaqSysInterface.ExternalTriggerActiveLevel.TriggerUp;
				}

				// get samples scan rate period
				_scanRatePeriod = 1.0/SamplingRateHelper.ConvertEnumToUShort(sampleRate);

				// accelerometer, gyroscope data conversion
				_accelerometerADCunitToG = new double[SolbevelDefs.MAX_N_OF_SENSOR];
				_imuAccelerometerADCunitToG = new double[SolbevelDefs.MAX_N_OF_SENSOR];
				_imuGyroscopeADCunitToDPS = new double[SolbevelDefs.MAX_N_OF_SENSOR];
				// The accelerometer factor is full scale × 0.001953125 (1/512), so 2 g gives
				// 0.00390625 g per unit. The IMU factors use 0.0000305185094760 (about 1/32767),
				// so 16 g gives about 0.000488 g per unit. An unsupported accelerometer enum
				// throws DaqDeviceException from its helper.
				for (int i = 0; i < SolbevelDefs.MAX_N_OF_SENSOR; i++)
				{
					UInt16 accScaleInt16 = AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerometerFullScale[i]);
					_accelerometerADCunitToG[i] = accScaleInt16 * 0.001953125;
					_imuAccelerometerADCunitToG[i] = accScaleInt16 * 0.0000305185094760;
					UInt16 gyrScaleInt16 = GyroscopeFullScaleHelper.ConvertEnumToUShort(gyroscopeFullScale[i]);
					_imuGyroscopeADCunitToDPS[i] = gyrScaleInt16 * 0.0000305185094760;
				}

				// data transfer rate computing
				_dataTransferRate = 178 * SamplingRateHelper.ConvertEnumToUShort(sampleRate) / 1000;

				// call start main routine
				DeviceError err;
				// _dataTransferRate above uses integer arithmetic: for example, 178 × 2000 / 1000
				// = 356. Any non-success result from callStart is returned unchanged.
				if ((err = callStart(dataAvailableEventPeriod)) != DeviceError.Success)
				{
					return err;
				}
			}
			else
			{
				return DeviceError.ActionNotAllowedInTheCurrentDataTransferState;
			}
			return DeviceError.Success;
		}

		/// <summary>
		/// Allocates a fresh buffer set for one session and starts the listener; it runs only from
		/// Start, after the Idle check.
		/// </summary>
		private DeviceError callStart(DataAvailableEventPeriod dataAvailableEventPeriod)
		{
			// allocate buffers
			int _circularBufferLevelIndicator = 70;
			// These defaults equal the ms_100 case, so an event period not matched below behaves
			// like ms_100. Shorter periods use a smaller level indicator, and so smaller transfers,
			// with a longer queue and no sleep.
			_endPointBufferQueueLen = 100;
			_executeSleep = true;

			switch (dataAvailableEventPeriod)
			{
				case DataAvailableEventPeriod.ms_100:
										_circularBufferLevelIndicator = 70;
										_endPointBufferQueueLen = 100;
										_executeSleep = true;
					break;
				case DataAvailableEventPeriod.ms_50:
										_circularBufferLevelIndicator = 35;
										_endPointBufferQueueLen = 200;
										_executeSleep = false;
					break;
				case DataAvailableEventPeriod.ms_25:
										_circularBufferLevelIndicator = 18;
										_endPointBufferQueueLen = 400;
										_executeSleep = false;
					break;
				case DataAvailableEventPeriod.ms_10:
										_circularBufferLevelIndicator = 7;
										_endPointBufferQueueLen = 1000;
										_executeSleep = false;
					break;
			}

			// Example with a MaxPktSize of 512 and the ms_100 indicator 70: bufferSamplesSize =
			// (int)(512 × 70 / 178) + 1 = 201 + 1 = 202 samples per channel, and the circular
			// buffer holds 512 × 70 × 10 = 358400 words.
			int bufferSamplesSize = (int)(((double)_device.DataEndpoint.MaxPktSize
											* (double)_circularBufferLevelIndicator) / 178.0) + 1;		// 178 = maxPktSize at 250 Hz
																										// 178 = 89 halfwords (16bits) * 2 bytes
			_circularBufferSize = _device.DataEndpoint.MaxPktSize
									* _circularBufferLevelIndicator * 10;

			_circularBuffer = new ushort[_circularBufferSize];

			// Shapes are [sensor, sample], [sensor, 4 components, sample] and [sensor, 3 axes,
			// sample]. All of them use bufferSamplesSize as the last dimension, and DataProcessing
			// receives the same size.
			_samples = new float[SolbevelDefs.MAX_N_OF_SENSOR,
														bufferSamplesSize];
			_imuSamples = new float[SolbevelDefs.MAX_N_OF_SENSOR,
														4,
															bufferSamplesSize];
			_imuSampleCheck = new float[SolbevelDefs.MAX_N_OF_SENSOR,
																		4];
			_imuCurrSample = new Int32[SolbevelDefs.MAX_N_OF_SENSOR,
																	4];
			_imuNewSample1 = new Int32[SolbevelDefs.MAX_N_OF_SENSOR,
																	4];
			_imuNewSample2 = new Int32[SolbevelDefs.MAX_N_OF_SENSOR,
																	4];
			_imuNewAccSample = new Int16[SolbevelDefs.MAX_N_OF_SENSOR,
																	3];
			_imuNewGyroSample = new Int16[SolbevelDefs.MAX_N_OF_SENSOR,
																	3];
			_imuNewMagSample = new Int16[SolbevelDefs.MAX_N_OF_SENSOR,
																	3];
			_imuCurrAccSample = new Int16[SolbevelDefs.MAX_N_OF_SENSOR,
																	3];
			_imuCurrGyroSample = new Int16[SolbevelDefs.MAX_N_OF_SENSOR,
																	3];
			_imuCurrMagSample = new Int16[SolbevelDefs.MAX_N_OF_SENSOR,
																	3];
			_imuMagData_6 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuMagData_7 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuMagData_14 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuMagData_15 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuMixedData_0 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuMixedData_1 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuMixedData_2 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];	
			_imuMixedData_3 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];	
			_imuMixedData_4 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];	
			_imuMixedData_5 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];	
			_imuMixedData_6 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];	
			_imuMixedData_7 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuMixedData_8 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuMixedData_9 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];	
			_imuMixedData_10 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];	
			_imuMixedData_11 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];	
			_imuMixedData_12 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];	
			_imuMixedData_13 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];	
			_imuMixedData_14 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];	
			_imuMixedData_15 = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];
			
			_accelerometerSamples = new float[SolbevelDefs.MAX_N_OF_SENSOR,
																		  3,
																			bufferSamplesSize];
			_gyroscopeSamples = new float[SolbevelDefs.MAX_N_OF_SENSOR,
																		  3,
																			bufferSamplesSize];
			_magnetometerSamples = new float[SolbevelDefs.MAX_N_OF_SENSOR,
																		  3,
																			bufferSamplesSize];
			_syncSamples = new float[bufferSamplesSize];
			_sensorStates = new Int16[SolbevelDefs.MAX_N_OF_SENSOR,
																bufferSamplesSize];
			_imuCurrSensorStates = new Int16[SolbevelDefs.MAX_N_OF_SENSOR];
			
			_sensorRFLostSamples = new int[SolbevelDefs.MAX_N_OF_SENSOR];
			_sensorRFLostPackets = new int[SolbevelDefs.MAX_N_OF_SENSOR];
			
			// Foot-switch buffers use NUM_FOOT_SW rows instead of MAX_N_OF_SENSOR, with 4 raw
			// values per sample.
			_footSwSamples = new float[SolbevelDefs.NUM_FOOT_SW,
																bufferSamplesSize];
			_footSwRawSamples = new float[SolbevelDefs.NUM_FOOT_SW,
																		4,
																			bufferSamplesSize];
			_footSwSensorStates = new Int16[SolbevelDefs.NUM_FOOT_SW,
																bufferSamplesSize];
			_consecutiveIMUValidDataCounterR0 = new int[SolbevelDefs.MAX_N_OF_SENSOR];
			_consecutiveIMUValidDataCounterR7 = new int[SolbevelDefs.MAX_N_OF_SENSOR];
			_consecutiveQuatValidDataCounter = new int[SolbevelDefs.MAX_N_OF_SENSOR];
			_consecutiveImuValidDataCounter = new int[SolbevelDefs.MAX_N_OF_SENSOR];
			_consecutiveImuMixedMagValidDataCounter = new int[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuAccX = new UInt16[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuAccY = new UInt16[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuAccZ = new UInt16[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuStatus = new UInt16[SolbevelDefs.MAX_N_OF_SENSOR];

			_sensorType = new SensorType[SolbevelDefs.MAX_N_OF_SENSOR];
			_imuCalibrationStep = new int[SolbevelDefs.MAX_N_OF_SENSOR];

			// init data processing
			_dataProcessing = new DataProcessing(this, bufferSamplesSize, _device);
				
			// clear sync channel fifo
			_syncChannelDataFifo.Clear();

			// get sensor type
			_device._sensor.GetSensorType(_sensorType);

			// initialize circular buffer index
			_circularBufferIndex = 0;
			_monintoringBufferIndex = 0;

			// initialization
			_packetIndex = 0;
			_newSamples = 0;
			_USBlostPackets = 0;
			for (int i = 0; i < SolbevelDefs.MAX_N_OF_SENSOR; i++)
			{
				_sensorRFLostSamples[i] = 0;
				_sensorRFLostPackets[i] = 0;
				_consecutiveIMUValidDataCounterR0[i] = 0;
				_consecutiveQuatValidDataCounter[i] = 0;
				_consecutiveImuValidDataCounter[i] = 0;
				_consecutiveImuMixedMagValidDataCounter[i] = 0;
				_imuCalibrationStep[i] = 0;
				_imuSampleCheck[i, 0] = 1; _imuSampleCheck[i, 1] = 0; _imuSampleCheck[i, 2] = 0; _imuSampleCheck[i, 3] = 0;
			}

			_packetLengthCounter = 0;
			_hwCounter = 0;
			_hwCounterRef = 0;

			_imuDataPacketIndex = 0;

			_imuSyncBitPrec = (0);
			_isFirstTimeImuSyncBit = true;

			// Clears the static start flag, which other instances share, and sets all four trigger
			// filter counters to the same start value.
			_isStartCalled = false;
			_internalTriggerONFilterCount = 28;
			_internalTriggerOFFFilterCount = 28;
			_externalTriggerONFilterCount = 28;
			_externalTriggerOFFFilterCount = 28;

			_isFirstTimeStart = true;
			_isFirstTimeStop = true;
			_timeFromStartTriggerCounter = 0;
			_timeFromStartTriggerCounterEnabled = false;

			_isFirstDataAvailableEvent = true;

			// buffer pool allocation
			_dataEndPointBufferSize = _device.DataEndpoint.MaxPktSize
									* _circularBufferLevelIndicator;
			// The transfer size equals MaxPktSize × indicator, for example 512 × 70 = 35840 bytes
			// for ms_100. It is set before Abort and Reset, so the endpoint is aborted and reset
			// before the listener thread is created.
			_device.DataEndpoint.XferSize = _dataEndPointBufferSize;

			// endpoint abort
			_device.DataEndpoint.Abort();
			_device.DataEndpoint.Reset();

			// listen thread creation and start
			TransferInProgress = true;
			// TransferInProgress is set true and the ready flag false before the thread starts, so
			// a true value left from an earlier session cannot end the wait early.
			_istListenInProgress = false;
          	tListen = new Thread(new ThreadStart(this.XferThread));
			// A background thread does not keep the process alive on exit.
			tListen.IsBackground = true;
			tListen.Priority = ThreadPriority.Highest;
			tListen.Start();

			// listen thread started - monitor actions
			int count = 0;
			// Polls every 10 ms, up to 200 times, which is about 2 s in total.
			while ((_istListenInProgress == false) && (count < 200))
			{
				Thread.Sleep(10);
				count++;
			}
			// On timeout, DataTransferThreadStartingTimeout is returned and State stays Idle.
			if (count >= 200)
			{
			    return DeviceError.DataTransferThreadStartingTimeout;
			}

			State = DataTransferState.Transfering;
			return DeviceError.Success;

		}

		/// <summary>
		/// Listener thread body: allocates three arrays of _endPointBufferQueueLen byte-array slots
		/// and passes them, with a slot index, to LockNLoad. Any exception leaving LockNLoad,
		/// including the abort raised by callStop, ends the thread quietly.
		/// </summary>
		private void XferThread()
		{
			// data buffer (even number of bytes)
			byte[][] insata = new byte[_endPointBufferQueueLen][];
			byte[][] ovldta = new byte[_endPointBufferQueueLen][];
			byte[][] contxt = new byte[_endPointBufferQueueLen][];
			int i = 0;
			
			try
			{
				LockNLoad(ref i, insata, ovldta, contxt);
			}
			catch { ; }
		}

		/// <summary>
		/// Queues one value in the sync FIFO. The absolute flag is a single field, so the last call
		/// sets it for every value still queued.
		/// </summary>
		internal void SyncDataWrite(double data, bool absoluteValue)
		{
			_syncChannelDataFifo.WriteData(data);
			_absoluteSyncValue = absoluteValue;
		}

		/// <summary>
		/// Clears TransferInProgress before callStop, so the flag is already false while the
		/// endpoint is aborted and the thread is ended.
		/// </summary>
		internal void Stop()
		{
			TransferInProgress = false;

			callStop();
		}

		/// <summary>
		/// Every step sits in a try whose catch swallows all exceptions; if one step throws, the
		/// remaining steps, including setting State to Idle, are skipped.
		/// </summary>
		private void callStop()
		{
			try
			{
				// stop capturing command
				if (_device.State != DeviceState.Idle)
				{
					// Only a device that is not Idle gets the endpoint abort, the reset and the
					// stop command, which is sent with a null buffer.
					_device.DataEndpoint.Abort();
                	_device.DataEndpoint.Reset();

                	//Send Stop Capturing.
                	byte[] buf = null;
                	_device.SendCommand(213, ref buf);
				}

				// Abort raises ThreadAbortException in the listener, and Join waits until it has
				// exited. The reference is then dropped, so a later Stop skips this block.
				if ((tListen != null) && tListen.IsAlive)
				{
					// Abort the thread
					tListen.Abort();

					//Waits the thread to terminate.
					if (tListen != null)
					{
						tListen.Join();
					}
					//The thread started by the Start method exits.
                    tListen = null;
				}

				State = DataTransferState.Idle;
			}
			catch { ; }
		}

		#region states methods and accessors

		/// <summary>
		/// Each property below wraps one field in its own lock, so reads and writes from the
		/// listener thread and the caller thread see current values.
		/// </summary>
		private bool TransferInProgress
		{
			get
			{
				lock (_isTransferInProgresLocker)
				{
					return _isTransferInProgress;
				}
			}
			set
			{
				lock (_isTransferInProgresLocker)
				{
					_isTransferInProgress = value;
				}
			}
		}

		internal DataTransferState State
		{
			get
			{
				lock (_stateLocker)
				{
					return _state;
				}
			}
			set
			{
				lock (_stateLocker)
				{
					_state = value;
				}
			}
		}

		internal bool IsExternalTriggerEnabled
		{
			get
			{
				lock (_externalTriggerEnabledLocker)
				{
					return _isExternalTriggerEnabled;
				}
			}
			set
			{
				lock (_externalTriggerEnabledLocker)
				{
					_isExternalTriggerEnabled = value;
				}
			}
		}

		internal int ExternalTriggerActiveLevel
		{
			get
			{
				lock (_triggerActiveLevelLocker)
				{
					return _externalTriggerActiveLevel;
				}
			}
			set
			{
				lock (_triggerActiveLevelLocker)
				{
					_externalTriggerActiveLevel = value;
				}
			}
		}

		private bool IsMemoryReading
		{
			get
			{
				lock (_isMemoryReadingLocker)
				{
					return _isMemoryReading;
				}
			}
			set
			{
				lock (_isMemoryReadingLocker)
				{
					_isMemoryReading = value;
				}
			}
		}
		#endregion

		

		/// <summary>
		/// The finalizer path only clears TransferInProgress; it does not touch the device or the
		/// thread, and it does not set _disposed.
		/// </summary>
		~DataTransfer()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Explicit disposal also runs callStop and marks the instance disposed, so a second
		/// Dispose does nothing.
		/// </summary>
		protected virtual void Dispose(Boolean disposing)
		{
			if (!this._disposed)
			{
				TransferInProgress = false;
				if (disposing)
				{
					callStop();
					this._disposed = true;
				}
			}
		}
	}
}
