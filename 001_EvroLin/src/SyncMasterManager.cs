/*
 * For IXVATO_IWS sensors only, keeps a lock-guarded list of IP addresses with the last time each
 * sent a single time-tag /sync message. It uses this list to count sync masters and to hand the
 * role to a single sensor. The listener callback refreshes or adds entries, and stale entries are
 * pruned on each message and on each count. No count is given until 10 seconds after construction.
 * TryToSetupUniqueSyncMaster first turns off every detected master, through either a listed sensor
 * or a temporarily connected one, then clears the flag on all listed sensors and sets it on the
 * first.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Rug.Osc;

namespace EvroLin
{
   /// <summary>
   /// This class tracks which hosts have sent a /sync OSC message on port 9000 in the last 5
   /// seconds, and treats each one as an active sync master. It does nothing unless the model is
   /// IXVATO_IWS.
   /// </summary>
   public class SyncMasterManager
   {
      /// <summary>
      /// For any other model the constructor returns early, leaving the remaining fields unset.
      /// </summary>
      protected Sensor.SensorModel m_sensorModel;
      protected OscListener m_oscListener;
      /// <summary>
      /// Pairs of sender address and the time of its last /sync message, with at most one entry per
      /// address.
      /// </summary>
      protected List<KeyValuePair<IPAddress, DateTime>> m_list;
      /// <summary>
      /// Counts are withheld until 10 seconds after this time, giving masters time to be heard.
      /// </summary>
      protected DateTime m_firstChecktime;
      protected ConnectionInfo.CommunicationSystem m_connection;
      protected object m_lock;

      public SyncMasterManager( Sensor.SensorModel sensorModel, ConnectionInfo.CommunicationSystem comms )
      {
         m_sensorModel = sensorModel;
         if ( m_sensorModel != Sensor.SensorModel.IXVATO_IWS )
         {
            return;
         }
         m_connection = comms;

         m_oscListener = new OscListener( 9000 );
         m_oscListener.Attach( "/sync", OnSyncMessage );
         m_oscListener.Connect();
         m_list = new List<KeyValuePair<IPAddress, DateTime>>( );
         m_lock = new object( );

         m_firstChecktime = DateTime.Now;
      }

      public void Release( )
      {
         if ( m_sensorModel != Sensor.SensorModel.IXVATO_IWS )
         {
            return;
         }
         m_oscListener.Dispose( );
         m_oscListener = null;
      }

      private void OnSyncMessage( OscMessage message )
      {
         // Only messages with exactly one OscTimeTag argument are counted. Anything else is
         // ignored without touching the list.
         if ( message.Count != 1 ) { return; }
         if ( !( message[ 0 ] is OscTimeTag ) ) return;

         var now = DateTime.Now;

         // Stale entries are pruned before this sender is refreshed or added.
         RuleOutOldIPAddresses( now );

         lock ( m_lock )
         {
            var from = message.Origin.Address;
            bool found = false;
            // A known sender has its time refreshed in place rather than being added again.
            for ( int i = 0; i < m_list.Count; ++i )
            {
               if ( m_list[ i ].Key.Equals( from ) )
               {
                  found = true;
                  m_list[ i ] = new KeyValuePair<IPAddress, DateTime>( from, now );
                  break;
               }
            }
            if ( !found )
            {
               m_list.Add( new KeyValuePair<IPAddress, DateTime>( from, now ) );
            }
         }
      }

      public void RuleOutOldIPAddresses( DateTime now )
      {
         lock ( m_lock )
         {
            // rule out old ip addresses
            var min_date = now.AddSeconds( -5 );
            // The loop runs backwards so that RemoveAt does not shift entries not yet checked.
            // With now at 12:00:10, entries last seen before 12:00:05 are removed.
            for ( int i = m_list.Count - 1; i >= 0; --i )
            {
               if ( m_list[ i ].Value < min_date )
               {
                  m_list.RemoveAt( i );
               }
            }
         }
      }

      public bool NeedSyncMaster( )
      {
         if ( m_sensorModel == Sensor.SensorModel.IXVATO_IWS )
         {
            return true;
         }
         return false;
      }

      public int GetNumberOfDetectedSyncMasters( )
      {
         if ( m_sensorModel != Sensor.SensorModel.IXVATO_IWS ) { return -1; }

         var now = DateTime.Now;

         var min_date = now.AddSeconds( -10 );
         // Trace: constructed at t0, a call at t0+7 s gives min_date t0−3 s, which is earlier than
         // m_firstChecktime, so -1 is returned. From t0+10 s onward the real count is returned.
         if ( m_firstChecktime > min_date )
         {
            return -1; // insufficient data
         }
         RuleOutOldIPAddresses( DateTime.Now );

         int out_val;
         lock ( m_lock )
         {
            out_val = m_list.Count;
         }

         return out_val;
      }

      public bool IsThereAUniqueSyncMaster( )
      {
         // False while the count is unavailable (-1), zero, or greater than one.
         return GetNumberOfDetectedSyncMasters() == 1;
      }

      public bool TryToDisableAllSyncMasters( List<Sensor> sensorList )
      {
         if ( m_sensorModel != Sensor.SensorModel.IXVATO_IWS )
         {
            return true;
         }
         // Only an actual count of zero skips the work. The -1 "insufficient data" result still
         // goes on to disable masters.
         if ( GetNumberOfDetectedSyncMasters( ) == 0 )
         {
            return true;
         }

         // deactivate to pause the reception of messages
         m_oscListener.Detach( "/sync", OnSyncMessage );

         // Discovery for this model runs for about one second before being stopped, and only
         // devices found in that window are checked against the tracked addresses.
         SensorDiscoverer sensor_discoverer = new SensorDiscoverer( );
         sensor_discoverer.LookForDevices( m_sensorModel, m_connection, 2000, null );
         System.Threading.Thread.Sleep( 1000 );
         sensor_discoverer.QuitSearch( ); // Stop looking for sensors

         bool success = true;
         
         // Holding the lock keeps found_index pointing at the right entry while entries are
         // removed below. found_index is searched again for each discovered device, so an earlier
         // removal does not invalidate it.
         lock ( m_lock )
         {
            // verify if we find any of these in the sensor list
            int n_discovered_device = sensor_discoverer.GetNumberOfDiscoveredDevices( );
            for ( int index = 0; index < n_discovered_device; index++ )
            {
               var connection_info = sensor_discoverer.GetConnectionInfo( index );

               // Each discovered connection info is cast to the IWS type with a UDP IMU connection
               // to read its send address.
               var imu_api_connect_info = (connection_info as ConnectionInfo_IWS).ImuApiConnectionInfo.ConnectionInfo as NgimuApi.UdpConnectionInfo;

               int found_index = -1;
               for ( int i = 0; i < m_list.Count; ++i )
               {
                  if ( imu_api_connect_info.SendIPAddress.Equals( m_list[ i ].Key ) )
                  {
                     found_index = i;
                     break;
                  }
               }
               if ( found_index >= 0 ) // if the sync master is in the sensor list
               {

                  Sensor sensor = null;
                  int found_sensor_index = -1;
                  for ( int i = 0; i < sensorList.Count; ++i )
                  {
                     // A listed sensor whose send address matches the tracked master is reused.
                     // Otherwise a temporary sensor is created, connected and later disconnected.
                     if ( ( ( sensorList[ i ] as Sensor_IWS ).m_imuConnection.ConnectionInfo as NgimuApi.UdpConnectionInfo ).SendIPAddress.Equals( m_list[ found_index ].Key ) )
                     {
                        found_sensor_index = i;
                        sensor = sensorList[ found_sensor_index ];
                        break;
                     }
                  }

                  if ( found_sensor_index < 0 ) // if not found then need to construct Sensor
                  {
                     sensor = Sensor.CreateSensor( Sensor.SensorModel.IXVATO_IWS );
                     if ( !sensor.Connect( connection_info ) )
                     {
                        success = false;
                        // A device that cannot be connected is skipped and marks the whole attempt
                        // as failed.
                        continue;
                     }
                  }
               
                  // Does it think it is a Sync Master?
                  bool u_found = false;
                  // The return value is ignored. If the query fails, u_found stays false and the
                  // device is treated as not being a master.
                  sensor.GetProperty( Sensor.SensorProperties.SyncMaster, out u_found );

                  if ( u_found ) // try to disable it
                  {
                     // Disable it
                     u_found = sensor.SetProperty( Sensor.SensorProperties.SyncMaster, false);
                     string friendlyName;
                     sensor.GetProperty( Sensor.SensorProperties.FriendlyName, out friendlyName );

                     if ( u_found )
                     {
                        // The entry is removed at once so the tracked count drops without waiting
                        // for the 5 second expiry.
                        m_list.RemoveAt( found_index );
                        Console.WriteLine( "Sync disabled for {0}", friendlyName );
                     }
                     else
                     {
                        Console.WriteLine( "Failed to disable sync on {0}", friendlyName );
                        success = false;
                     }
                  }

                  if ( found_sensor_index < 0 ) // if not found then need to Disconnect Sensor
                  {
                     sensor.Disconnect( );
                  }
               }
               
            }
         }

         // Listening resumes here. /sync messages sent while detached were not received.
         m_oscListener.Attach( "/sync", OnSyncMessage );

         return success;
      }

      public bool TryToSetupUniqueSyncMaster( List<Sensor> sensorList )
      {
         if ( m_sensorModel != Sensor.SensorModel.IXVATO_IWS )
         {
            return false;
         }

         // Make sure only one is a sync master
         if ( !TryToDisableAllSyncMasters( sensorList ) )
         {
            return false;
         }

         // With an empty list the masters are still disabled, but no new master is set and false
         // is returned.
         if ( sensorList.Count == 0 ) { return false; }

         bool success = true;
         // ensure that all the sensors are disabled, this should not need to take place
         foreach ( var sensor in sensorList )
         {
            // Stops at the first sensor whose flag cannot be cleared, and no master is then set.
            if ( !sensor.SetProperty( Sensor.SensorProperties.SyncMaster, false ) )
            {
               success = false;
               break;
            }
         }

         // Get the first sensor and set to true
         if ( success )
         {
            string friendlyName;
            sensorList[ 0 ].GetProperty( Sensor.SensorProperties.FriendlyName, out friendlyName );

            Console.WriteLine( "Setting '{0}' as master ...", friendlyName );
            // The call's result is that of setting the first listed sensor as master.
            success = sensorList[ 0 ].SetProperty( Sensor.SensorProperties.SyncMaster, true );
            if ( success )
            {
               Console.WriteLine( "Done: {0}", friendlyName );
            }
            else
            {
               Console.WriteLine( "FAILED: {0}", friendlyName );
            }            
         }
         return success;
      }


   }
}
