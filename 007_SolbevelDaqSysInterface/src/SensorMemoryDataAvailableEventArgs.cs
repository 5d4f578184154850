/*
 * Carries one block of sensor-memory readback to SensorMemoryDataAvailable handlers: the same
 * kinds of sample and state arrays as live capture, plus trial and transfer progress, a TrialEnd
 * flag and an ErrorCode. Unlike DataAvailableEventArgs it has no sync samples or trigger fields.
 */
using System;

namespace Solbevel.DaqSysInterface
{
	public class SensorMemoryDataAvailableEventArgs : EventArgs
	{
		public int SamplesNumber { get; set; }
		public float[,] Samples;
		public float[,,] ImuSamples;
		public float[,,] AccelerometerSamples;
		public float[,,] GyroscopeSamples;
		public float[,,] MagnetometerSamples;
		public short[,] SensorStates;
		public int LostPackets { get; set; }
		public float[,] FootSwSamples;
		public float[,,] FootSwRawSamples;
		public short[,] FootSwSensorStates;
		public bool TrialEnd;
		public int SavedTrialsNumber;
		public int TransferredSamplesInPercent;
		public int CurrentTrialTransferredSamplesInPercent;
		public int CurrentTrial;
		public int DataTransferRate;
		public int[] SensorLostPackets;
		public DeviceError ErrorCode;
	}
}
