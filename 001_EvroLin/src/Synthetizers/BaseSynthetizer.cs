/*
 * Produces synthetic sensor samples for a given time, one generator class per data type.
 * BaseSynthetizer.create picks the generator from the requested data Type, and callers then call
 * Produce with each sample time. Quaternion, accelerometer and EMG output depend on the producer
 * mode returned by IXVATOSyntheticConfigData.GetDataProducer, which is read on every call; the
 * other generators return constants or zeros.
 */
namespace EvroLin.Synthetizers
{
    using System;

    /// <summary>
    /// Every generator returns a new SensorData object per call, stamped with the requested time
    /// converted to decimal.
    /// </summary>
    abstract class BaseSynthetizer
    {
        public abstract SensorData Produce(double time);

        //-------------------------------------------------------------------
        public static BaseSynthetizer create(Type type)
        {
            // Matches the exact Type only; a subclass or any unlisted type gets null, so callers
            // must handle a missing generator.
            if (type == typeof(QuaternionData))
                return new QuaternionSynthetizer();
            else if (type == typeof(LocalAccelerometerData))
                return new LocalAccelerometerSynthetizer();
            else if (type == typeof(LocalGyroscopeData))
                return new LocalGyroscopeDataSynthetizer();
            else if (type == typeof(LocalMagnetometerData))
                return new LocalMagnetometerDataSynthetizer();
            else if (type == typeof(TemperatureData))
                return new TemperatureDataSynthetizer();
            else if (type == typeof(HumidityData))
                return new HumidityDataSynthetizer();
            else if (type == typeof(BarometerData))
                return new BarometerDataSynthetizer();
            else if (type == typeof(BatteryData))
                return new BatteryDataSynthetizer();
            else if (type == typeof(EMGData))
                return new EMGDataSynthetizer();
            else return null;
        }
    }

    /// <summary>
    /// Rotates at a constant rate about an axis chosen by the producer mode, returning a unit
    /// quaternion for each time.
    /// </summary>
    class QuaternionSynthetizer : BaseSynthetizer
    {
        //
        // Overrides
        //
        public override SensorData Produce(double time)
        {
            QuaternionData quaternionData = new QuaternionData();

            IXVATOSyntheticConfigData.DataProducer producer = IXVATOSyntheticConfigData.GetDataProducer();

            // The angle grows by a quarter turn per unit of time: at time 1 it is pi/2, at time 2
            // it is pi.
            double alfa = time * Math.PI / 2.0;

            // Half-angle form: w is cos(angle/2) and the vector part is the unit axis times
            // sin(angle/2), so w² plus the vector's squared length is always 1. Both values are
            // rounded to float precision here.
            double quatW = (float)Math.Cos(alfa / 2.0);
            double quatSin = (float)Math.Sin(alfa / 2.0);
            if (producer == IXVATOSyntheticConfigData.DataProducer.Smooth)
            {
                // The axis (0, 1, 0.25) is divided by its length sqrt(1.0625), about 1.0308. At
                // time 1, w and the sine are both about 0.7071, giving y about 0.686 and z about
                // 0.1715.
                double module2 = Math.Sqrt(1.0 + 0.25 * 0.25);

                quaternionData.SetTWXYZ((decimal)time, (float)quatW, (float)(0.0 * quatSin / module2), (float)(1.0 * quatSin / module2), (float)(0.25 * quatSin / module2));
            }
            else if (producer == IXVATOSyntheticConfigData.DataProducer.RotX)
            {
                // Single-axis modes need no normalisation, so the divisor is 1. At time 2 in RotX
                // the result is w = 0 and x = 1, a half turn about X.
                double module2 = Math.Sqrt(1.0);

                quaternionData.SetTWXYZ((decimal)time, (float)quatW, (float)(1.0 * quatSin / module2), (float)(0.0 * quatSin / module2), (float)(0.0 * quatSin / module2));
            }
            else if (producer == IXVATOSyntheticConfigData.DataProducer.RotY)
            {
                double module2 = Math.Sqrt(1.0);

                quaternionData.SetTWXYZ((decimal)time, (float)quatW, (float)(0.0 * quatSin / module2), (float)(1.0 * quatSin / module2), (float)(0.0 * quatSin / module2));
            }
            else if (producer == IXVATOSyntheticConfigData.DataProducer.RotZ)
            {
                double module2 = Math.Sqrt(1.0);

                quaternionData.SetTWXYZ((decimal)time, (float)quatW, (float)(0.0 * quatSin / module2), (float)(0.0 * quatSin / module2), (float)(1.0 * quatSin / module2));
            }
            else
                quaternionData.SetTWXYZ((decimal)time, 1.0F, 0.0F, 0.0F, 0.0F);


            return quaternionData;
        }
    }
    /// <summary>
    /// In Smooth mode only the Y axis moves, as a sine of amplitude 9.8 with period 4: time 1 gives
    /// 9.8, time 2 gives about 0, time 3 gives -9.8.
    /// </summary>
    class LocalAccelerometerSynthetizer : BaseSynthetizer
    {
        //
        // Overrides
        //
        public override SensorData Produce(double time)
        {
            LocalAccelerometerData localAccelerometerData = new LocalAccelerometerData();

            IXVATOSyntheticConfigData.DataProducer producer = 
            IXVATOSyntheticConfigData.GetDataProducer();

            if (producer == IXVATOSyntheticConfigData.DataProducer.Smooth)
            {
                float sinValue = (float)Math.Sin(time * Math.PI / 2.0);
                localAccelerometerData.SetTXYZ((decimal)time, 0.0F, 9.8F * sinValue, 0.0F);
            }
            else
                localAccelerometerData.SetTXYZ((decimal)time, 0.0F, 0.0F, 0.0F);

            return localAccelerometerData;
        }
    }
    /// <summary>
    /// Always returns zero angular rate, whatever the mode.
    /// </summary>
    class LocalGyroscopeDataSynthetizer : BaseSynthetizer
    {
        //
        // Overrides
        //
        public override SensorData Produce(double time)
        {
            LocalGyroscopeData localGyroscopeData = new LocalGyroscopeData();

            localGyroscopeData.SetTXYZ((decimal)time, 0.0F, 0.0F, 0.0F);

            return localGyroscopeData;
        }
    }
    /// <summary>
    /// Always returns a zero field, whatever the mode.
    /// </summary>
    class LocalMagnetometerDataSynthetizer : BaseSynthetizer
    {
        //
        // Overrides
        //
        public override SensorData Produce(double time)
        {
            LocalMagnetometerData localMagnetometerData = new LocalMagnetometerData();

            localMagnetometerData.SetTXYZ((decimal)time, 0.0F, 0.0F, 0.0F);

            return localMagnetometerData;
        }
    }
    /// <summary>
    /// Always returns 30, whatever the time or mode; the humidity, barometer and battery generators
    /// below also return constants (90, 1000 and 90).
    /// </summary>
    class TemperatureDataSynthetizer : BaseSynthetizer
    {
        //
        // Overrides
        //
        public override SensorData Produce(double time)
        {
            TemperatureData temperatureData = new TemperatureData();

            temperatureData.SetTV((decimal)time, 30.0F);

            return temperatureData;
        }
    }

    class HumidityDataSynthetizer : BaseSynthetizer
    {
        //
        // Overrides
        //
        public override SensorData Produce(double time)
        {
            HumidityData humidityData = new HumidityData();

            humidityData.SetTV((decimal)time, 90.0F);

            return humidityData;
        }
    }

    class BarometerDataSynthetizer : BaseSynthetizer
    {
        //
        // Overrides
        //
        public override SensorData Produce(double time)
        {
            BarometerData barometerData = new BarometerData();

            barometerData.SetTV((decimal)time, 1000.0F);

            return barometerData;
        }
    }

    class BatteryDataSynthetizer : BaseSynthetizer
    {
        //
        // Overrides
        //
        public override SensorData Produce(double time)
        {
            BatteryData batteryData = new BatteryData();

            batteryData.SetTV((decimal)time, 90.0F);

            return batteryData;
        }
    }

    /// <summary>
    /// In Smooth mode each sample is uniform random noise; in any other mode it is a constant 10.
    /// </summary>
    class EMGDataSynthetizer : BaseSynthetizer
    {
        /// <summary>
        /// Each generator has its own Random, so separate instances produce separate sequences.
        /// </summary>
        private Random m_random = new Random();

        //
        // Overrides
        //
        public override SensorData Produce(double time)
        {
            EMGData emgData = new EMGData();

            IXVATOSyntheticConfigData.DataProducer producer = IXVATOSyntheticConfigData.GetDataProducer();

            if (producer == IXVATOSyntheticConfigData.DataProducer.Smooth)
            {

                // NextDouble lies in [0, 1), so 4000 times it minus 2000 lies in [-2000, 2000):
                // 0.25 gives -1000 and 0.75 gives 1000.
                emgData.SetTV((decimal)time, 4000 * (float)m_random.NextDouble() - 2000);
            }
            else
                emgData.SetTV((decimal)time, 10.0F);

            return emgData;
        }
    }
}
