/*
 * The data stream reader of DataTransfer: the read loop on the data endpoint (0x82).
 *
 * The receiver sends one packet of 89 16-bit words (178 bytes, low byte first) a scan, 2000 scans a
 * second, back to back; a transfer may end inside a packet, so the words go through the circular
 * buffer and are taken out a whole packet at a time.
 *   word 0       sync word 0x0000; bit 0x20 set while the internal trigger is off (internal stop),
 *                bit 0x80 set while the external trigger line is high
 *   word 1       packet counter, one up a packet, wrapping after 0xFFFF; a jump counts as lost packets
 *   word 2       IMU frame word: the IMU sync bit 0x8000 on the first packet of each IMU frame;
 *                bit 0x4000 marks a packet of sensor memory read-back (the others are live scans,
 *                and each kind is passed over while the other is read)
 *   words 3-18   sensors 1-16: EMG sample, (value - 32768) x 0.10070800781 uV; while the sensor
 *                memory is read, the sensor's next memory word as it is
 *   words 19-34  sensors 1-16: word n of the sensor's IMU frame, n = packets since the IMU sync bit
 *                (in memory packets too, for the scans read back)
 *   words 35-50  sensors 1-16: state; low byte as the sensor reports it, 0x0100 when no sample came
 *                over the radio for this scan (counted as a lost sample, 14 to a radio packet)
 *   words 51-52  foot switch A transducers, 0-255 each: T_A | T_1 << 8, T_5 | T_T << 8
 *   words 53-54  foot switch B, the same
 *   words 55-56  foot switch A and B states
 *   words 57-88  not used, 0
 * An IMU frame spans 14 packets (one radio packet, about 142 frames a second), one signed word a
 * packet; by acquisition type its words are
 *   RawData             0-2 accelerometer x y z, 3-5 gyroscope, 6-8 magnetometer
 *   Fused9x/Fused6x     0-3 quaternion w x y z, 16384 = 1.0 (142 Hz)
 *   Fused6xData_284Hz   0-3 quaternion, 7-10 the next quaternion, half a frame later
 *   Fused9xData_71Hz    0-3 quaternion in every other frame, 0 in the frames between
 *   Mixed6xData_142Hz   0-3 quaternion, 4-6 accelerometer, 7-9 gyroscope, 10-12 magnetometer,
 *                       13 bit 0 set when 10-12 hold a new magnetometer sample (every other frame)
 * Sensors that are not inertial carry their accelerometer in words 0-2. Accelerometer and gyroscope
 * counts take the per-sensor factors that Start sets, the magnetometer 0.15 uT a count. A quaternion
 * is delivered at the packet of its last word and then held; accelerometer, gyroscope and
 * magnetometer are delivered at the last packet of the frame. Between deliveries an inertial
 * sensor's raw scans carry 100000, which DataProcessing interpolates (the magnetometer of mixed
 * acquisition is held instead when the event period is short); other sensors hold their values.
 * A frame with a word missing (radio or USB loss) delivers nothing.
 */
using System;
using System.Threading;
using Solbevel.DaqSysInterface;
using Solbevel.DaqSys.Definitions;
using IxviRo.Shared.Definitions;

namespace Solbevel.DaqSys
{
	internal partial class DataTransfer
	{
		private const int ImuFrameWords = DeviceConstant.SENSOR_PACKET_SAMPLES_NUMBER;
		private const int EmgWord = 3;
		private const int ImuWord = 19;
		private const int StateWord = 35;
		private const int FootSwWord = 51;
		private const int FootSwStateWord = 55;
		private const UInt16 SampleLostBit = 0x0100;
		private const UInt16 MemoryPacketBit = 0x4000;
		private const double ImuQuaternionUnit = 16384.0;

		// Triggers seen in the block being decoded.
		private bool _blockStartTrigger;
		private bool _blockStopTrigger;
		private int _blockStartTriggerScan;
		private int _blockStopTriggerScan;

		/// <summary>
		/// Reads the data endpoint into slot j of xBufs while TransferInProgress holds, one transfer
		/// of _dataEndPointBufferSize bytes at a time, decodes the whole packets and raises
		/// DataAvailable once a transfer with the block DataProcessing hands back.
		/// </summary>
		private void LockNLoad(ref int j, byte[][] xBufs, byte[][] oLaps, byte[][] ovLaps)
		{
			for (int k = 0; k < _endPointBufferQueueLen; k++)
			{
				xBufs[k] = new byte[_dataEndPointBufferSize];
			}
			Int16[][] imuFrame = { _imuMixedData_0, _imuMixedData_1, _imuMixedData_2, _imuMixedData_3,
									_imuMixedData_4, _imuMixedData_5, _imuMixedData_6, _imuMixedData_7,
									_imuMixedData_8, _imuMixedData_9, _imuMixedData_10, _imuMixedData_11,
									_imuMixedData_12, _imuMixedData_13, _imuMixedData_14, _imuMixedData_15 };
			short[] footSwA = new short[DeviceConstant.FSW_TRANSDUCERS_NUM];
			short[] footSwB = new short[DeviceConstant.FSW_TRANSDUCERS_NUM];

			_istListenInProgress = true;

			while (TransferInProgress)
			{
				int len = _dataEndPointBufferSize;
				if (_device.DataEndpoint.XferData(ref xBufs[j], ref len) && len > 1)
				{
					if (_isFirstDataAvailableEvent)
					{
						_isFirstDataAvailableEvent = false;
						_time1 = DateTime.Now;
						_transferredBytes = 0;
					}
					for (int b = 0; b + 1 < len; b += 2)
					{
						_circularBuffer[_circularBufferIndex % _circularBufferSize] = (UInt16)(xBufs[j][b] | (xBufs[j][b + 1] << 8));
						_circularBufferIndex++;
					}
					// A reader that falls a whole buffer behind loses the oldest words.
					if (_circularBufferIndex - _monintoringBufferIndex > _circularBufferSize)
					{
						_monintoringBufferIndex = _circularBufferIndex - _circularBufferSize;
					}
					_transferredBytes += len;

					DecodePackets(imuFrame, footSwA, footSwB);
					RaiseDataAvailable();
				}
				j = (j + 1) % _endPointBufferQueueLen;
				if (_executeSleep)
				{
					Thread.Sleep(1);
				}
			}
		}

		// Acquisition types that send raw accelerometer and gyroscope values, which DataProcessing
		// interpolates between deliveries.
		private bool ImuRawMixedDataAcq
		{
			get { return (_imuAcqType == ImuAcqType.RawData) || (_imuAcqType == ImuAcqType.Mixed6xData_142Hz); }
		}

		private static bool IsSyncWord(UInt16 word)
		{
			return (word & ~(DeviceConstant.BIT_MASK_DATA_PROTOCOL_INTERNAL_STOP_TRIGGER | DeviceConstant.BIT_MASK_DATA_PROTOCOL_EXTERNAL_STOP_TRIGGER)) == DeviceConstant.DEVICE_PACKET_SYNC_WORD;
		}

		private UInt16 PacketWord(int index)
		{
			return _circularBuffer[(_monintoringBufferIndex + index) % _circularBufferSize];
		}

		/// <summary>
		/// Takes every whole packet out of the circular buffer, up to the block size. At the start
		/// and out of step (a packet that does not start with the sync word), words are dropped until
		/// a sync word is followed by another one a packet later with the next packet counter.
		/// </summary>
		private void DecodePackets(Int16[][] imuFrame, short[] footSwA, short[] footSwB)
		{
			int maxScans = _samples.GetLength(1);
			_newSamples = 0;
			_blockStartTrigger = false;
			_blockStopTrigger = false;
			while ((_circularBufferIndex - _monintoringBufferIndex >= DeviceConstant.DEVICE_PACKET_SIZE_WORD) && (_newSamples < maxScans))
			{
				UInt16 syncWord = PacketWord(0);
				bool inStep;
				if ((_packetLengthCounter > 0) || (_packetIndex == 0))
				{
					// At the start and out of step, a packet start is taken only where the next
					// packet follows it.
					if (_circularBufferIndex - _monintoringBufferIndex < 2 * DeviceConstant.DEVICE_PACKET_SIZE_WORD)
					{
						break;
					}
					inStep = IsSyncWord(syncWord) && IsSyncWord(PacketWord(DeviceConstant.DEVICE_PACKET_SIZE_WORD))
						&& (PacketWord(DeviceConstant.DEVICE_PACKET_SIZE_WORD + 1) == ((PacketWord(1) + 1) & DeviceConstant.DEVICE_PACKET_HW_COUNTER_MAXVAL));
				}
				else
				{
					inStep = IsSyncWord(syncWord);
				}
				if (!inStep)
				{
					_monintoringBufferIndex++;
					_packetLengthCounter++;
					continue;
				}
				_packetLengthCounter = 0;
				// USB packet counter: a jump means packets lost on the way, and the IMU frame under
				// way is given up until the next IMU sync bit.
				_hwCounter = PacketWord(1);
				if (_packetIndex > 0)
				{
					int lost = (_hwCounter - _hwCounterRef - 1) & DeviceConstant.DEVICE_PACKET_HW_COUNTER_MAXVAL;
					if (lost > 0)
					{
						_USBlostPackets += lost;
						_isFirstTimeImuSyncBit = true;
					}
				}
				_hwCounterRef = _hwCounter;
				_packetIndex++;

				if (((PacketWord(2) & MemoryPacketBit) != 0) == IsMemoryReading)
				{
					DecodePacket((int)_newSamples, syncWord, imuFrame, footSwA, footSwB);
					_newSamples++;
				}
				_monintoringBufferIndex += DeviceConstant.DEVICE_PACKET_SIZE_WORD;
			}
			_samplesNumber = (int)_newSamples;
		}

		private void DecodePacket(int s, UInt16 syncWord, Int16[][] imuFrame, short[] footSwA, short[] footSwB)
		{
			bool isMemoryReading = IsMemoryReading;
			if (!isMemoryReading)
			{
				DecodeTrigger(s, syncWord);
				DecodeSync(s);
			}

			int imuSyncBit = PacketWord(2) & DeviceConstant.BIT_MASK_DATA_PROTOCOL_IMU_SYNC_BIT;
			if ((imuSyncBit != 0) && (_imuSyncBitPrec == 0))
			{
				_imuDataPacketIndex = 0;
				_isFirstTimeImuSyncBit = false;
			}
			else
			{
				_imuDataPacketIndex++;
			}
			_imuSyncBitPrec = imuSyncBit;

			for (int i = 0; i < SolbevelDefs.MAX_N_OF_SENSOR; i++)
			{
				UInt16 state = PacketWord(StateWord + i);
				bool lost = (state & SampleLostBit) != 0;
				_sensorStates[i, s] = (Int16)(state & 0x7FFF);
				if (lost)
				{
					if (_sensorRFLostSamples[i] % DeviceConstant.SENSOR_PACKET_SAMPLES_NUMBER == 0)
					{
						_sensorRFLostPackets[i]++;
					}
					_sensorRFLostSamples[i]++;
				}
				if (isMemoryReading)
				{
					_samples[i, s] = PacketWord(EmgWord + i);
				}
				else
				{
					_samples[i, s] = (float)((PacketWord(EmgWord + i) - DeviceConstant.EMG_CHANNELS_OFFSET) * DeviceConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
				}
				DecodeImuWord(i, s, (Int16)PacketWord(ImuWord + i), lost, imuFrame);
			}

			if (!isMemoryReading)
			{
				for (int c = 0; c < DeviceConstant.FSW_TRANSDUCERS_NUM; c++)
				{
					footSwA[c] = (short)((PacketWord(FootSwWord + c / 2) >> (8 * (c % 2))) & DeviceConstant.FSW_TRANSDUCER_ADC_MAX_VALUE);
					footSwB[c] = (short)((PacketWord(FootSwWord + 2 + c / 2) >> (8 * (c % 2))) & DeviceConstant.FSW_TRANSDUCER_ADC_MAX_VALUE);
					_footSwRawSamples[0, c, s] = (float)(footSwA[c] * DeviceConstant.FSW_CHANNEL_ADC_UNIT_TO_VOLT);
					_footSwRawSamples[1, c, s] = (float)(footSwB[c] * DeviceConstant.FSW_CHANNEL_ADC_UNIT_TO_VOLT);
				}
				short footSwAEncoded, footSwBEncoded;
				FootSwChannelsEncoder.Encode(footSwA, footSwB, out footSwAEncoded, out footSwBEncoded, _device._capture._captureConfiguration);
				_footSwSamples[0, s] = footSwAEncoded;
				_footSwSamples[1, s] = footSwBEncoded;
				_footSwSensorStates[0, s] = (Int16)PacketWord(FootSwStateWord);
				_footSwSensorStates[1, s] = (Int16)PacketWord(FootSwStateWord + 1);
			}
		}

		/// <summary>
		/// The trigger in use (external when enabled, else internal) must hold a level for
		/// TRIGGER_FILTER_SCAN_DELAY scans before it counts; the first start and the first stop after
		/// it are reported, at the scan where the filter passes.
		/// </summary>
		private void DecodeTrigger(int s, UInt16 syncWord)
		{
			if (IsExternalTriggerEnabled)
			{
				bool high = (syncWord & DeviceConstant.BIT_MASK_DATA_PROTOCOL_EXTERNAL_STOP_TRIGGER) != 0;
				bool on = (ExternalTriggerActiveLevel == (int)DaqSysInterface.ExternalTriggerActiveLevel.TriggerUp) ? high : !high;
				FilterTrigger(s, on, ref _externalTriggerONFilterCount, ref _externalTriggerOFFFilterCount);
			}
			else
			{
				bool on = (syncWord & DeviceConstant.BIT_MASK_DATA_PROTOCOL_INTERNAL_STOP_TRIGGER) == 0;
				FilterTrigger(s, on, ref _internalTriggerONFilterCount, ref _internalTriggerOFFFilterCount);
			}
		}

		private void FilterTrigger(int s, bool on, ref int onFilterCount, ref int offFilterCount)
		{
			if (on)
			{
				offFilterCount = DeviceConstant.TRIGGER_FILTER_SCAN_DELAY;
				if ((onFilterCount > 0) && (--onFilterCount == 0) && _isFirstTimeStart)
				{
					_isFirstTimeStart = false;
					_isStartCalled = true;
					_timeFromStartTriggerCounterEnabled = true;
					_timeFromStartTriggerCounter = 0;
					_blockStartTrigger = true;
					_blockStartTriggerScan = s;
				}
			}
			else
			{
				onFilterCount = DeviceConstant.TRIGGER_FILTER_SCAN_DELAY;
				if ((offFilterCount > 0) && (--offFilterCount == 0) && _isStartCalled && !_isFirstTimeStart && _isFirstTimeStop)
				{
					_isFirstTimeStop = false;
					_blockStopTrigger = true;
					_blockStopTriggerScan = s;
				}
			}
		}

		/// <summary>
		/// One value a scan from the sync FIFO, SYNC_CHANNEL_DATA_SCAN_DELAY scans after it was
		/// written; a value not written as absolute is counted from the start trigger.
		/// </summary>
		private void DecodeSync(int s)
		{
			double value = _syncChannelDataFifo.ReadData();
			if (value == DeviceConstant.SYNC_NOT_SIGNIFICANT_SAMPLE)
			{
				_syncSamples[s] = DeviceConstant.SYNC_NOT_SIGNIFICANT_SAMPLE;
			}
			else
			{
				_syncSamples[s] = (float)(_absoluteSyncValue ? value : value + _timeFromStartTriggerCounter);
			}
			if (_timeFromStartTriggerCounterEnabled)
			{
				_timeFromStartTriggerCounter += _scanRatePeriod;
			}
		}

		/// <summary>
		/// Stores word n of sensor i's IMU frame and delivers what the word completes; see the table
		/// at the top of the file.
		/// </summary>
		private void DecodeImuWord(int i, int s, Int16 word, bool lost, Int16[][] imuFrame)
		{
			int n = _imuDataPacketIndex;
			bool inertial = _sensorType[i] == SensorType.INERTIAL_SENSOR;
			bool rawAcq = ImuRawMixedDataAcq;

			for (int c = 0; c < DeviceConstant.ACC_GYRO_MAG_AXES; c++)
			{
				if (!inertial)
				{
					_accelerometerSamples[i, c, s] = (float)(_imuCurrAccSample[i, c] * _accelerometerADCunitToG[i]);
					_gyroscopeSamples[i, c, s] = 0;
					_magnetometerSamples[i, c, s] = 0;
				}
				else if (rawAcq)
				{
					_accelerometerSamples[i, c, s] = DeviceConstant.IMU_NOT_SIGNIFICANT_RAW_SAMPLE;
					_gyroscopeSamples[i, c, s] = DeviceConstant.IMU_NOT_SIGNIFICANT_RAW_SAMPLE;
					_magnetometerSamples[i, c, s] = ((_imuAcqType == ImuAcqType.Mixed6xData_142Hz) && !_magInterpolationInImuMixedAcq)
														? (float)(_imuCurrMagSample[i, c] * DeviceConstant.IMU_MAGNETOMETER_CHANNEL_ADC_UNIT_TO_MICROTESLA)
														: DeviceConstant.IMU_NOT_SIGNIFICANT_RAW_SAMPLE;
				}
				else
				{
					_accelerometerSamples[i, c, s] = 0;
					_gyroscopeSamples[i, c, s] = 0;
					_magnetometerSamples[i, c, s] = 0;
				}
			}
			for (int c = 0; c < DeviceConstant.IMU_DATA_DIM; c++)
			{
				_imuSamples[i, c, s] = inertial ? _imuSampleCheck[i, c] : 0;
			}

			if (_isFirstTimeImuSyncBit || (n >= ImuFrameWords))
			{
				return;
			}
			if (n == 0)
			{
				_consecutiveImuValidDataCounter[i] = 0;
			}
			// Words count only while every earlier word of the frame came in.
			if (lost || (_consecutiveImuValidDataCounter[i] != n))
			{
				return;
			}
			_consecutiveImuValidDataCounter[i]++;
			imuFrame[n][i] = word;

			if (!inertial)
			{
				if (n == ImuFrameWords - 1)
				{
					DeliverRaw(i, s, imuFrame, 0, -1, -1);
				}
				return;
			}
			switch (_imuAcqType)
			{
				case ImuAcqType.RawData:
					if (n == ImuFrameWords - 1)
					{
						DeliverRaw(i, s, imuFrame, 0, 3, 6);
					}
					break;
				case ImuAcqType.Mixed6xData_142Hz:
					if (n == 3)
					{
						DeliverQuaternion(i, s, imuFrame, 0);
					}
					if (n == ImuFrameWords - 1)
					{
						DeliverRaw(i, s, imuFrame, 4, 7, ((imuFrame[13][i] & 1) != 0) ? 10 : -1);
					}
					break;
				default:
					if (n == 3)
					{
						DeliverQuaternion(i, s, imuFrame, 0);
					}
					if ((n == 10) && (_imuAcqType == ImuAcqType.Fused6xData_284Hz))
					{
						DeliverQuaternion(i, s, imuFrame, 7);
					}
					break;
			}
		}

		/// <summary>
		/// A quaternion of four zero words is no sample (the frames between two of Fused9xData_71Hz).
		/// </summary>
		private void DeliverQuaternion(int i, int s, Int16[][] imuFrame, int first)
		{
			if ((imuFrame[first][i] == 0) && (imuFrame[first + 1][i] == 0) && (imuFrame[first + 2][i] == 0) && (imuFrame[first + 3][i] == 0))
			{
				return;
			}
			for (int c = 0; c < DeviceConstant.IMU_DATA_DIM; c++)
			{
				_imuCurrSample[i, c] = imuFrame[first + c][i];
				_imuSampleCheck[i, c] = (float)(_imuCurrSample[i, c] / ImuQuaternionUnit);
				_imuSamples[i, c, s] = _imuSampleCheck[i, c];
			}
		}

		/// <summary>
		/// Delivers the accelerometer (and for inertial sensors gyroscope and magnetometer) words
		/// starting at the given frame words; -1 skips one.
		/// </summary>
		private void DeliverRaw(int i, int s, Int16[][] imuFrame, int acc, int gyro, int mag)
		{
			bool inertial = _sensorType[i] == SensorType.INERTIAL_SENSOR;
			for (int c = 0; c < DeviceConstant.ACC_GYRO_MAG_AXES; c++)
			{
				_imuCurrAccSample[i, c] = imuFrame[acc + c][i];
				_accelerometerSamples[i, c, s] = (float)(_imuCurrAccSample[i, c] * (inertial ? _imuAccelerometerADCunitToG[i] : _accelerometerADCunitToG[i]));
				if (gyro >= 0)
				{
					_imuCurrGyroSample[i, c] = imuFrame[gyro + c][i];
					_gyroscopeSamples[i, c, s] = (float)(_imuCurrGyroSample[i, c] * _imuGyroscopeADCunitToDPS[i]);
				}
				if (mag >= 0)
				{
					_imuCurrMagSample[i, c] = imuFrame[mag + c][i];
					_magnetometerSamples[i, c, s] = (float)(_imuCurrMagSample[i, c] * DeviceConstant.IMU_MAGNETOMETER_CHANNEL_ADC_UNIT_TO_MICROTESLA);
				}
			}
		}

		/// <summary>
		/// Hands the decoded block to DataProcessing and raises DataAvailable with the block it
		/// hands back (the one before, as its gaps can now be filled).
		/// </summary>
		private void RaiseDataAvailable()
		{
			_time2 = DateTime.Now;
			_elapsedTime = _time2 - _time1;
			if (_elapsedTime.TotalMilliseconds >= 1000)
			{
				// Bytes a millisecond, which is kilobytes a second.
				_dataTransferRate = (int)(_transferredBytes / _elapsedTime.TotalMilliseconds);
				_time1 = _time2;
				_transferredBytes = 0;
			}
			if (_newSamples == 0)
			{
				return;
			}
			DataAvailableEventArgs block = new DataAvailableEventArgs
			{
				ScanNumber = (int)_newSamples,
				Samples = _samples,
				ImuSamples = _imuSamples,
				AccelerometerSamples = _accelerometerSamples,
				GyroscopeSamples = _gyroscopeSamples,
				MagnetometerSamples = _magnetometerSamples,
				SyncSamples = _syncSamples,
				SensorStates = _sensorStates,
				FootSwSamples = _footSwSamples,
				FootSwRawSamples = _footSwRawSamples,
				FootSwSensorStates = _footSwSensorStates,
				USBLostPackets = _USBlostPackets,
				StartTriggerDetected = _blockStartTrigger,
				StopTriggerDetected = _blockStopTrigger,
				StartTriggerScan = _blockStartTriggerScan,
				StopTriggerScan = _blockStopTriggerScan,
				DataTransferRate = _dataTransferRate,
				SensorRFLostPackets = _sensorRFLostPackets,
			};
			bool isMemoryReading = IsMemoryReading;
			DataAvailableEventArgs processed = _dataProcessing.ProcessData(block, ImuRawMixedDataAcq, isMemoryReading);
			EventHandler<DataAvailableEventArgs> handler = DataAvailable;
			if ((processed != null) && (handler != null))
			{
				handler(this, processed);
			}
		}
	}
}
