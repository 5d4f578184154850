using System;
using System.Linq;
using EvroLin;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.EvroLinTests
{
	public class SensorTablesTests
	{
		[Theory]
		[InlineData(Sensor.SensorModel.IXVATO_IBS, new double[] { 25, 50, 66.67f, 100, 125, 200 })]
		[InlineData(Sensor.SensorModel.IXVATO_IWS, new double[] { 25, 50, 100, 200, 400 })]
		[InlineData(Sensor.SensorModel.DORLATRA, new double[] { 71, 142, 284 })]
		[InlineData(Sensor.SensorModel.IXVATO_Synthetic, new double[] { 75 })]
		[InlineData(Sensor.SensorModel.Delsys, new double[] { 74, 222, 148.148 })]
		[InlineData(Sensor.SensorModel.IXVATO_IWS2, new double[] { 50, 100, 200, 400 })]
		[InlineData(Sensor.SensorModel.DelsysAPI, new double[] { 74, 222, 148.148 })]
		[InlineData(Sensor.SensorModel.NONE, new double[0])]
		public void EachModelListsItsFrequencies(Sensor.SensorModel model, double[] expected)
		{
			Assert.Equal(expected.Length, Sensor.GetNumberOfFrequencies(model));
			Assert.Equal(expected, Enumerable.Range(0, expected.Length).Select(i => Sensor.GetFrequency(model, i)).ToArray());
			Assert.Equal(-1, Sensor.GetFrequency(model, -1));
			Assert.Equal(-1, Sensor.GetFrequency(model, expected.Length));
		}

		[Theory]
		[InlineData(Sensor.SensorModel.IXVATO_IBS, ConnectionInfo.CommunicationSystem.Bluetooth, ConnectionInfo.CommunicationSystem.ISenHub)]
		[InlineData(Sensor.SensorModel.IXVATO_IWS, ConnectionInfo.CommunicationSystem.WiFi, ConnectionInfo.CommunicationSystem.USB)]
		[InlineData(Sensor.SensorModel.DORLATRA, ConnectionInfo.CommunicationSystem.DORLATRA_AKTOS)]
		[InlineData(Sensor.SensorModel.IXVATO_Synthetic, ConnectionInfo.CommunicationSystem.Synthetic)]
		[InlineData(Sensor.SensorModel.Delsys, ConnectionInfo.CommunicationSystem.Delsys)]
		[InlineData(Sensor.SensorModel.IXVATO_IWS2, ConnectionInfo.CommunicationSystem.WiFi, ConnectionInfo.CommunicationSystem.USB)]
		[InlineData(Sensor.SensorModel.DelsysAPI, ConnectionInfo.CommunicationSystem.DelsysAPI)]
		[InlineData(Sensor.SensorModel.NONE)]
		public void EachModelIsReachedOnlyOverItsOwnSystems(Sensor.SensorModel model, params ConnectionInfo.CommunicationSystem[] supported)
		{
			foreach (ConnectionInfo.CommunicationSystem comms in Enum.GetValues(typeof(ConnectionInfo.CommunicationSystem)))
				Assert.Equal(supported.Contains(comms), SensorDiscoverer.IsCommunicationSupported(model, comms));
		}
	}
}
