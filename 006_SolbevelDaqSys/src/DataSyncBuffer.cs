/*
 * Plain container of public arrays and counters that carries one block of acquired samples, sensor
 * states and link-loss statistics; every field is null or zero until filled.
 */
namespace Solbevel.DaqSys
{
	public class DataSyncBuffer
	{
		// Raw samples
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

		// Advanced informations
		public int[] SensorRFLostPackets;
		public int[] imuCalibrationStep;
		public int SensorUSBLostPackets = 0;
		public int DataTransferRate = 0;
	}
}
