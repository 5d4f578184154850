using System;
using System.Collections.Generic;
using EvroLin;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests.EvroLinIws
{
	// SyncMasterManager listens on UDP 9000, where the stand-ins send /sync while master.
	[Collection("Udp9000")]
	public class SyncMasterTests : IDisposable
	{
		readonly IwsStandIns m_standIns = new IwsStandIns();
		SyncMasterManager m_manager;

		// The manager trusts its count only 10 s after it starts; this one starts as if that long ago.
		class StartedEarlier : SyncMasterManager
		{
			public StartedEarlier() : base(Sensor.SensorModel.IXVATO_IWS, ConnectionInfo.CommunicationSystem.WiFi)
			{
				// Setting the first check time 10 s back skips the warm-up, so the count is used
				// from the first poll.
				m_firstChecktime = DateTime.Now.AddSeconds(-10);
			}
		}

		public void Dispose()
		{
			if (m_manager != null)
				m_manager.Release();
			m_standIns.Dispose();
		}

		[Fact]
		public void CountsNothingDuringWarmUpAndNothingForOtherModels()
		{
			SyncMasterManager other = new SyncMasterManager(Sensor.SensorModel.IXVATO_IWS2, ConnectionInfo.CommunicationSystem.WiFi);
			// Only IXVATO_IWS needs a sync master here. For IXVATO_IWS2 the count stays -1, and
			// setup on an empty list fails.
			Assert.False(other.NeedSyncMaster());
			Assert.Equal(-1, other.GetNumberOfDetectedSyncMasters());
			Assert.False(other.TryToSetupUniqueSyncMaster(new List<Sensor>()));

			m_manager = new SyncMasterManager(Sensor.SensorModel.IXVATO_IWS, ConnectionInfo.CommunicationSystem.WiFi);
			Assert.True(m_manager.NeedSyncMaster());
			Assert.Equal(-1, m_manager.GetNumberOfDetectedSyncMasters());
			Assert.False(m_manager.IsThereAUniqueSyncMaster());
		}

		[Fact]
		public void TwoMastersAreDisabledListedOrNotAndTheFirstListedSensorBecomesTheOnlyOne()
		{
			Sensor listedMaster = m_standIns.Connect(m_standIns.Start(27, 9207, "IWS-M1", true));
			// IWS-M2 is never connected, so it is not in the list handed to setup below.
			m_standIns.Start(28, 9208, "IWS-M2", true);
			Sensor plain = m_standIns.Connect(m_standIns.Start(29, 9209, "IWS-P"));
			m_manager = new StartedEarlier();
			Poll.Until(() => m_manager.GetNumberOfDetectedSyncMasters() == 2, 3000);
			Assert.Equal(2, m_manager.GetNumberOfDetectedSyncMasters());
			Assert.False(m_manager.IsThereAUniqueSyncMaster());

			// The list order matters: plain comes first, so plain becomes the master and the
			// listed master is switched off.
			Assert.True(m_manager.TryToSetupUniqueSyncMaster(new List<Sensor> { plain, listedMaster }));
			bool master;
			Assert.True(plain.GetProperty(Sensor.SensorProperties.SyncMaster, out master) && master);
			Assert.True(listedMaster.GetProperty(Sensor.SensorProperties.SyncMaster, out master) && !master);
			// A count of one means IWS-M2 also stopped announcing, even though it was not listed,
			// and plain is the only master left.
			Poll.Until(() => m_manager.GetNumberOfDetectedSyncMasters() == 1, 3000);
			Assert.True(m_manager.IsThereAUniqueSyncMaster());
		}
	}
}
