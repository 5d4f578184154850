/*
 * Simulated sensor that produces data from synthesizers rather than hardware, behind the same
 * Sensor_Base interface as real devices. Connect stores a copy of the connection info, and while
 * it is null every getter, setter and acquisition call fails. A frequency must be set per data
 * type with SetAcquisitionFreq before StartAcquisition. That call creates one thread per type with
 * a positive frequency and registers a buffer for it in the given DataStorage. Each thread then
 * pushes synthesized samples at its rate until StopAcquisition signals the shared ManualResetEvent
 * and joins them. Most property getters and all setters report the property as unsupported.
 */
using EvroLin.Synthetizers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace EvroLin
{
   internal class Sensor_Synthetic : Sensor_Base
   {
      public Sensor_Synthetic()
      {

      }

      /// <summary>
      /// Keyed by data type, with at most one thread per type. Filled by CreateAcquisitonThread and
      /// emptied by StopAcquisition.
      /// </summary>
      private Dictionary<Type, Thread> m_acquisitionThreads = new Dictionary<Type, Thread>( );
      /// <summary>
      /// Shared stop signal for all acquisition loops. It is null when no acquisition has been
      /// started or after a stop.
      /// </summary>
      private ManualResetEvent m_stopAcquisition;
      /// <summary>
      /// Per-type rates in Hz set by SetAcquisitionFreq. Disconnect does not clear them, so a later
      /// connection reuses them.
      /// </summary>
      private Dictionary<Type, double> m_frequencies = new Dictionary<Type, double>( );
      /// <summary>
      /// The single advertised rate, reported by GetFrequency(0).
      /// </summary>
      private static double[] m_quaternionFrequencies = { 75d };

      // --------------------- Informations -----------------------------------
      public override Sensor.SensorModel GetSensorModel( ) { return Sensor.SensorModel.IXVATO_Synthetic; }
      /// <summary>
      /// A type counts as acquirable exactly when BaseSynthetizer.create returns a synthesizer for
      /// it. A new one is created on each call just for this check.
      /// </summary>
      public override bool CanAcquire( Type type )
      {
         return BaseSynthetizer.create( type ) != null;
      }
      public static int GetNumberOfFrequencies( )
      {
         return m_quaternionFrequencies.Length;
      }
      public static double GetFrequency( int index )
      {
         // Out-of-range indexes give -1. With the one-entry table, index 1 returns -1.
         if ( index < 0 || index >= GetNumberOfFrequencies( ) )
         {
            return -1;
         }
         return m_quaternionFrequencies[ index ];
      }

      // --------------------- Acquisition Property -----------------------------
      public override double GetAcquisitionFreq( Type type )
      {
         if ( !IsConnected( ) ) { return -1; }
         double out_freq = -1;
         // Types never given a frequency report -1, which CreateAcquisitonThread treats as "do not
         // acquire".
         if ( !m_frequencies.TryGetValue( type, out out_freq ) ) { return -1; }
         return out_freq;
      }

      public override double SetAcquisitionFreq( Type type, double freq )
      {
         if ( !IsConnected( ) ) { return -1; }
         if ( !CanAcquire( type ) ) { return -1; }
         // The value is not range-checked. Zero or negative rates are stored and echoed back, but
         // no thread is created for them.
         m_frequencies[ type ] = freq;

         return freq;
      }

      // ------------------ Sensor property functions -------------------------

      // ===============>  GET    <===============

      public override bool GetProperty( Sensor.SensorProperties property, out bool propertyValue )
      {
         if ( !IsConnected( ) )
         {
            propertyValue = false;
            return false;
         }

         switch ( property )
         {
            case Sensor.SensorProperties.CanPerformCalculationOnClient:
               {
                  propertyValue = false;
                  return true;
               }
            case Sensor.SensorProperties.PerformCalculationOnClient:
               {
                  propertyValue = false;
                  return true;
               }
            case Sensor.SensorProperties.IsTimestampSync:
               {
                  propertyValue = true;
                  return true;
               }
            case Sensor.SensorProperties.IsIMU:
               {
                  // Both flags come from the connection info's sensor type, so a channel can
                  // report both IMU and EMG.
                  propertyValue = m_connectionInfo.CheckSensorType( ConnectionInfo.SensorType.IMU );
                  return true;
               }
            case Sensor.SensorProperties.IsEMG:
               {
                  propertyValue = m_connectionInfo.CheckSensorType( ConnectionInfo.SensorType.EMG );
                  return true;
               }
            default:
               break;
         }
         propertyValue = false;
         return false;
      }

      public override bool GetProperty( Sensor.SensorProperties property, out int propertyValue )
      {
         if ( !IsConnected( ) )
         {
            propertyValue = 0;
            return false;
         }

         switch ( property )
         {
            default:
               break;
         }
         propertyValue = 0;
         return false;
      }

      public override bool GetProperty( Sensor.SensorProperties property, out double propertyValue )
      {
         if ( !IsConnected( ) )
         {
            propertyValue = 0;
            return false;
         }

         switch ( property )
         {
            default:
               break;
         }
         propertyValue = 0;
         return false;
      }

      public override bool GetProperty( Sensor.SensorProperties property, out string propertyValue )
      {
         if ( !IsConnected( ) )
         {
            propertyValue = null;
            return false;
         }

         switch ( property )
         {
            case Sensor.SensorProperties.FriendlyName:
               {
                  propertyValue = m_connectionInfo.GetFriendlyNameOfDevice( );
                  return true;
               }
            case Sensor.SensorProperties.SerialNumber:
               {
                  // The serial number query answers with the same friendly name.
                  propertyValue = m_connectionInfo.GetFriendlyNameOfDevice( );
                  return true;
               }
            case Sensor.SensorProperties.FirmwareVersion:
               {
                  propertyValue = "1.0";
                  return true;
               }
            default:
               break;
         }
         propertyValue = "";
         return false;
      }

      // ===============>  CONNECTION   <================

      public override bool IsConnected( ) { return m_connectionInfo != null; }
      public override bool Connect( ConnectionInfo connectionInfo )
      {
         // Connection info for any other model is rejected. Connecting again without Disconnect
         // simply replaces the stored copy.
         if ( connectionInfo.GetSensorModelType( ) != Sensor.SensorModel.IXVATO_Synthetic ) { return false; }
         m_connectionInfo = connectionInfo.GetCopy( );
         return true;
      }
      public override bool Disconnect( )
      {
         // Clearing the connection makes every getter and setter fail afterwards. Any running
         // threads are stopped and joined first.
         StopAcquisition( );
         m_connectionInfo = null;
         return true;
      }
      public override bool CheckConnection( )
      {
         return IsConnected( );
      }
      public override bool ConnectSerial( string portName ) { return false; }

      //// ==============>  SET  <================
      public override bool SetProperty( Sensor.SensorProperties property, bool propertyValue )
      {
         if ( !IsConnected( ) ) { return false; }


         switch ( property )
         {
            default:
               break;
         }
         return false;
      }

      public override bool SetProperty( Sensor.SensorProperties property, int propertyValue )
      {
         if ( !IsConnected( ) ) { return false; }

         switch ( property )
         {
            default:
               break;
         }
         return false;
      }

      public override bool SetProperty( Sensor.SensorProperties property, double propertyValue )
      {
         if ( !IsConnected( ) ) { return false; }

         switch ( property )
         {
            default:
               break;
         }

         return false;
      }

      public override bool SetProperty( Sensor.SensorProperties property, string propertyValue )
      {
         if ( !IsConnected( ) ) { return false; }

         switch ( property )
         {
            default:
               break;
         }

         return false;
      }

      // ==============> ACQUISITION <==============
      private void CreateAcquisitonThread( Type type )
      {
         // A type without a positive frequency gets neither a buffer nor a thread. At 75 Hz, a 75
         // Hz buffer is added and a loop is prepared.
         double freq = GetAcquisitionFreq( type );
         if ( freq > 0 )
         {
            m_dataStorage.AddBuffer( type, freq );
            // The thread is only created here. StartAcquisition starts all of them after every
            // type is registered. The lambda captures this call's type and freq.
            m_acquisitionThreads.Add( type, new Thread( ( ) => AcquisitionLoop( type, freq ) ) );
         }
      }
      public override bool StartAcquisition( DataStorage dataStorage )
      {
         if ( !IsConnected( ) ) { return false; }
         // A running acquisition is stopped and joined first. Otherwise Dictionary.Add would throw
         // on the type keys still held in m_acquisitionThreads.
         if ( !StopAcquisition( ) ) { return false; }

         // A fresh unsignalled event per run, which all threads of this run wait on.
         m_stopAcquisition = new ManualResetEvent( false );

         m_dataStorage = dataStorage;
         // Storage is reset before the buffers are added, so it holds only this run's buffers.
         m_dataStorage.ResetStorage( );

         CreateAcquisitonThread( typeof( QuaternionData ) );
         CreateAcquisitonThread( typeof( LocalAccelerometerData ) );
         CreateAcquisitonThread( typeof( LocalGyroscopeData ) );
         CreateAcquisitonThread( typeof( LocalMagnetometerData ) );
         CreateAcquisitonThread( typeof( BarometerData ) );
         CreateAcquisitonThread( typeof( TemperatureData ) );
         CreateAcquisitonThread( typeof( HumidityData ) );
         CreateAcquisitonThread( typeof( BatteryData ) );
         CreateAcquisitonThread( typeof( EMGData ) );

         foreach ( var val in m_acquisitionThreads )
         {
            val.Value.Start( );
         }

         return true;
      }

      public override bool StopAcquisition( )
      {
         if ( !IsConnected( ) ) { return false; }

         // Returns true when nothing is running. This includes a run where no type had a
         // frequency, which leaves the event in place but creates no threads.
         if ( m_stopAcquisition == null || m_acquisitionThreads.Keys.Count == 0 )
         {
            return true; // nothing to stop, nothing to construct or to destroy
         }

         // Stop whatever is running
         m_stopAcquisition.Set( );
         // The event is set before joining so each loop sees it on its next WaitOne and exits.
         // Otherwise the joins would block forever.
         foreach ( var val in m_acquisitionThreads )
         {
            val.Value.Join( );
         }

         m_acquisitionThreads.Clear( );
         // Clearing the event makes later StopAcquisition calls treat the sensor as idle.
         m_stopAcquisition = null;

         return true;

      }

      private void AcquisitionLoop( Type type, double freq )
      {
         // Sample period in milliseconds. At 75 Hz it is 1000 / 75 ≈ 13.333 ms.
         double delta_ts = 1000 / freq;
         var synthetizer = BaseSynthetizer.create( type );
         if ( synthetizer == null ) { return; }
         Stopwatch sw = Stopwatch.StartNew( );
         double old_ts = 0; // all in milliseconds

         while ( true )
         {
            // exit this thread if the acquisition has been stopped
            if ( m_stopAcquisition.WaitOne( 20 ) )
            {
               // WaitOne(20) also serves as a roughly 20 ms sleep, so samples are produced in
               // bursts of all those due since the last wake-up.
               break;
            }

            long ts_ms = sw.ElapsedMilliseconds; // all in millisecond

            // Trace at 75 Hz with old_ts 0 and a wake at 41 ms: samples at 13.33, 26.67 and 40.0
            // ms are produced, and old_ts becomes floor(41/13.333)·13.333 = 40. At 61 ms only
            // 53.33 is produced, and old_ts becomes 53.33.
            if ( ts_ms - old_ts > delta_ts )
            {
               double next_data_ts = old_ts + delta_ts;
               while ( next_data_ts <= ts_ms )
               {
                  // Timestamps are passed in seconds and measured from this thread's own
                  // Stopwatch, not from wall-clock time. Each one sits exactly on the sample grid.
                  m_dataStorage.AddData( synthetizer.Produce( next_data_ts / 1000 ) );
                  next_data_ts += delta_ts;
               }

               // Snapping old_ts to the last grid point below ts_ms keeps every timestamp an exact
               // multiple of delta_ts, so the rate does not drift with wake-up jitter.
               old_ts = Math.Floor( ts_ms / delta_ts ) * delta_ts;
            }
         }
      }

      /// <summary>
      /// The simulated sensor never stops by itself and needs no calibration.
      /// </summary>
      public override bool HasAcquisitionAutoStopped( ) { return false; }
      public override bool RequiresCalibration( ) { return false; }
      public override bool Calibrate( Sensor.CalibrationType type ) { return false; }
      public override bool HasBeenCalibrated( ) { return false; }

   }
}
