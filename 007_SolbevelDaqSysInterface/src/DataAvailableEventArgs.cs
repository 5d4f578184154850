/*
 * Carries one batch of live capture data to DataAvailable handlers of ICapture and IDaqSystem:
 * sample, IMU, sync and foot-switch arrays, sensor states, start and stop trigger flags, each
 * paired with its scan field, and USB and per-sensor RF lost-packet counts.
 */
using System;

namespace Solbevel.DaqSysInterface
{
	public class DataAvailableEventArgs : EventArgs
	{
		public int ScanNumber { get; set; }
		public float[,] Samples;
		public float[,,] ImuSamples;
		public float[,,] AccelerometerSamples;
		public float[,,] GyroscopeSamples;
		public float[,,] MagnetometerSamples;
		public float[] SyncSamples;
		public short[,] SensorStates;
		public float[,] FootSwSamples;
		public float[,,] FootSwRawSamples;
		public short[,] FootSwSensorStates; 
		public int USBLostPackets { get; set; }
		public bool StartTriggerDetected;
		public bool StopTriggerDetected;
		public int StartTriggerScan;
		public int StopTriggerScan;
		public int DataTransferRate;
		public int[] SensorRFLostPackets;
	}
}
