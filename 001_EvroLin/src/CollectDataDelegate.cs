/*
 * Turns batches of sensor samples into timestamped quaternion, accelerometer, magnetometer and
 * gyroscope records and appends them to a DataStorage. Each collector takes an ActionArguments
 * bundle and casts its event to either the live-stream or the sensor-memory event type. It then
 * walks sample indices from nextDecimationSample by a fixed stride up to the batch size. For each
 * index it reads the sensorIndex row, sets the time to the first-packet time plus index times
 * sample period, and calls AddData. The quaternion collectors either take the four ImuSamples
 * components directly or first run accelerometer, magnetometer and gyroscope through Madgwick
 * fusion, then normalize. The dummy collectors take ActionDummyArguments and store one all-zero
 * record at a given time.
 */
using System;

namespace EvroLin
{
    /// <summary>
    /// Holds no fields. Its methods share two signatures, ActionArguments and ActionDummyArguments,
    /// so a caller can swap one collector for another of the same signature.
    /// </summary>
    public class CollectDataDelegate
    {

        /// <summary>
        /// Matches the collector signature and leaves dataStorage untouched.
        /// </summary>
        public void Do_Nothing(ActionArguments args)
        {
            
    }
        public void Collect_Quaternions_RightOutFromSolbeVel(ActionArguments args)
        {
            // args.e must be a DorlatraTimedDataArrivedEventArgs. For any other type, or for null,
            // the as-cast yields null and the first member access below throws
            // NullReferenceException.
            DorlatraTimedDataArrivedEventArgs DorlatraData = args.e as DorlatraTimedDataArrivedEventArgs;

            // Starts at nextDecimationSample, not 0. With offset 2, stride 4 and ScanNumber 10,
            // the loop reads indices 2 and 6 and then stops because 10 is not below 10. If the
            // offset is already at or past the batch size, nothing is stored.
            int step = args.nextDecimationSample;
            while (step < DorlatraData.m_dorlatraData.ScanNumber)
            {
                // For each stored sample
                QuaternionData sample = new QuaternionData();

                // The time is the first packet's time plus index times sample period, converted to
                // decimal. For example, a first packet at 5.0 with period 0.01 gives 5.06 at index
                // 6.
                sample.time = (decimal)(DorlatraData.m_timeOfFirstPacket + step * DorlatraData.m_acquisitionVars.m_samplePeriod);
                // ImuSamples is indexed [sensor, component, sample]. Components 0 to 3 go in as W,
                // X, Y, Z in that order.
                sample.SetWXYZ(
                    DorlatraData.m_dorlatraData.ImuSamples[args.sensorIndex, 0, step],
                    DorlatraData.m_dorlatraData.ImuSamples[args.sensorIndex, 1, step],
                    DorlatraData.m_dorlatraData.ImuSamples[args.sensorIndex, 2, step],
                    DorlatraData.m_dorlatraData.ImuSamples[args.sensorIndex, 3, step]
                );

                sample.Normalize();
                args.dataStorage.AddData(sample);

                // This collector strides by the event's m_acquisitionVars.m_sampleStep, whereas
                // the accelerometer, magnetometer and gyroscope collectors use args.sampleStep.
                // The stride must be positive or the loop does not end.
                step += DorlatraData.m_acquisitionVars.m_sampleStep;



            }
        }
        
        /// <summary>
        /// Builds quaternions by feeding each selected sample's accelerometer, magnetometer and
        /// gyroscope vectors through the Madgwick fusion step and reading back q_raw, instead of
        /// reading ImuSamples.
        /// </summary>
        public void Collect_Quaternions_FromRawFusion(ActionArguments args)
        {
            DorlatraTimedDataArrivedEventArgs DorlatraData = args.e as DorlatraTimedDataArrivedEventArgs;


            // One frame buffer is reused across indices. acc, mag and gyro are all overwritten
            // before each fusion step, and q_raw is read after it.
            MFusion_DLL.MadgwickFusion.SingleSensorFrameData frameData = new MFusion_DLL.MadgwickFusion.SingleSensorFrameData(0);
            // The fusion object comes from DorlatraManager and is called with sensorIndex. Any
            // state it keeps for that sensor therefore advances once per selected sample, in
            // increasing index order.
            MFusion_DLL.MadgwickFusion madgwickFusion = DorlatraManager.GetMadgwickFusion();
            int step = args.nextDecimationSample;
            while (step < DorlatraData.m_dorlatraData.ScanNumber)
            {

                frameData.acc[0] = DorlatraData.m_dorlatraData.AccelerometerSamples[args.sensorIndex, 0, step];
                frameData.acc[1] = DorlatraData.m_dorlatraData.AccelerometerSamples[args.sensorIndex, 1, step];
                frameData.acc[2] = DorlatraData.m_dorlatraData.AccelerometerSamples[args.sensorIndex, 2, step];

                frameData.mag[0] = DorlatraData.m_dorlatraData.MagnetometerSamples[args.sensorIndex, 0, step];
                frameData.mag[1] = DorlatraData.m_dorlatraData.MagnetometerSamples[args.sensorIndex, 1, step];
                frameData.mag[2] = DorlatraData.m_dorlatraData.MagnetometerSamples[args.sensorIndex, 2, step];

                frameData.gyro[0] = DorlatraData.m_dorlatraData.GyroscopeSamples[args.sensorIndex, 0, step];
                frameData.gyro[1] = DorlatraData.m_dorlatraData.GyroscopeSamples[args.sensorIndex, 1, step];
                frameData.gyro[2] = DorlatraData.m_dorlatraData.GyroscopeSamples[args.sensorIndex, 2, step];


                // Passed by ref so the step can write its result into frameData. The q_raw values
                // read below depend on this call coming after the nine input assignments above.
                madgwickFusion.madgwickFusionStep(args.sensorIndex, ref frameData);

                QuaternionData sample = new QuaternionData();

                sample.time = (decimal)(DorlatraData.m_timeOfFirstPacket + step * DorlatraData.m_acquisitionVars.m_samplePeriod);
                sample.SetWXYZ(
                    frameData.q_raw[0],
                    frameData.q_raw[1],
                    frameData.q_raw[2],
                    frameData.q_raw[3]
                );

                sample.Normalize();
                args.dataStorage.AddData(sample);

                // Uses the same event-side stride as the direct quaternion collector.
                step += DorlatraData.m_acquisitionVars.m_sampleStep;

            }
        }
        
        /// <summary>
        /// Builds accelerometer records from AccelerometerSamples for one sensor, scaling each axis
        /// before storage.
        /// </summary>
        public void Collect_Accel(ActionArguments args)
        {
            DorlatraTimedDataArrivedEventArgs DorlatraData = args.e as DorlatraTimedDataArrivedEventArgs;

            int step = args.nextDecimationSample;
            while (step < DorlatraData.m_dorlatraData.ScanNumber)
            {
                LocalAccelerometerData sample = new LocalAccelerometerData();

                sample.time = (decimal)(DorlatraData.m_timeOfFirstPacket + step * DorlatraData.m_acquisitionVars.m_samplePeriod);
                // Each axis is multiplied by 9.81f, so a stored 0.5 becomes 4.905 and -1.0 becomes
                // -9.81.
                sample.SetXYZ(
                    DorlatraData.m_dorlatraData.AccelerometerSamples[args.sensorIndex, 0, step] * 9.81f,
                    DorlatraData.m_dorlatraData.AccelerometerSamples[args.sensorIndex, 1, step] * 9.81f,
                    DorlatraData.m_dorlatraData.AccelerometerSamples[args.sensorIndex, 2, step] * 9.81f
                );

                args.dataStorage.AddData(sample);

                // Strides by args.sampleStep, not the event's m_sampleStep. With args.sampleStep
                // 3, starting at index 1 with 8 samples, indices 1, 4 and 7 are stored.
                step += args.sampleStep;


            }
        }
        
        /// <summary>
        /// Same walk as Collect_Accel, but over MagnetometerSamples, storing the three axes
        /// unscaled.
        /// </summary>
        public void Collect_Magnet(ActionArguments args)
        {
            DorlatraTimedDataArrivedEventArgs DorlatraData = args.e as DorlatraTimedDataArrivedEventArgs;

            int step = args.nextDecimationSample;
            while (step < DorlatraData.m_dorlatraData.ScanNumber)
            {
                LocalMagnetometerData sample = new LocalMagnetometerData();

                sample.time = (decimal)(DorlatraData.m_timeOfFirstPacket + step * DorlatraData.m_acquisitionVars.m_samplePeriod);
                sample.SetXYZ(
                    DorlatraData.m_dorlatraData.MagnetometerSamples[args.sensorIndex, 0, step],
                    DorlatraData.m_dorlatraData.MagnetometerSamples[args.sensorIndex, 1, step],
                    DorlatraData.m_dorlatraData.MagnetometerSamples[args.sensorIndex, 2, step]
                );

                args.dataStorage.AddData(sample);

                step += args.sampleStep;


            }
        }
        
        /// <summary>
        /// Same walk over GyroscopeSamples, storing the three axes unscaled.
        /// </summary>
        public void Collect_Gyro(ActionArguments args)
        {
            DorlatraTimedDataArrivedEventArgs DorlatraData = args.e as DorlatraTimedDataArrivedEventArgs;

            int step = args.nextDecimationSample;

            while (step < DorlatraData.m_dorlatraData.ScanNumber)
            {
                LocalGyroscopeData sample = new LocalGyroscopeData();

                sample.time = (decimal)(DorlatraData.m_timeOfFirstPacket + step * DorlatraData.m_acquisitionVars.m_samplePeriod);
                sample.SetXYZ(
                    DorlatraData.m_dorlatraData.GyroscopeSamples[args.sensorIndex, 0, step],
                    DorlatraData.m_dorlatraData.GyroscopeSamples[args.sensorIndex, 1, step],
                    DorlatraData.m_dorlatraData.GyroscopeSamples[args.sensorIndex, 2, step]
                );

                args.dataStorage.AddData(sample);

                step += args.sampleStep;


            }
        }
        
        /// <summary>
        /// Counterpart of Collect_Quaternions_RightOutFromSolbeVel for sensor-memory batches. The
        /// event must be a DorlatraTimedDataArrivedSensorMemoryEventArgs, samples come from
        /// m_dorlatraSensorMemoryData, and the bound is SamplesNumber instead of ScanNumber.
        /// </summary>
        public void CollectMemory_Quaternions_RightOutFromSolbeVel(ActionArguments args)
        {
            // A live-stream event here makes the cast null, and the loop condition then throws.
            DorlatraTimedDataArrivedSensorMemoryEventArgs DorlatraData = args.e as DorlatraTimedDataArrivedSensorMemoryEventArgs;

            int step = args.nextDecimationSample;
            while (step < DorlatraData.m_dorlatraSensorMemoryData.SamplesNumber)
            {
                // For each stored sample
                QuaternionData sample = new QuaternionData();

                sample.time = (decimal)(DorlatraData.m_timeOfFirstPacket + step * DorlatraData.m_acquisitionVars.m_samplePeriod);
                sample.SetWXYZ(
                    DorlatraData.m_dorlatraSensorMemoryData.ImuSamples[args.sensorIndex, 0, step],
                    DorlatraData.m_dorlatraSensorMemoryData.ImuSamples[args.sensorIndex, 1, step],
                    DorlatraData.m_dorlatraSensorMemoryData.ImuSamples[args.sensorIndex, 2, step],
                    DorlatraData.m_dorlatraSensorMemoryData.ImuSamples[args.sensorIndex, 3, step]
                );

                sample.Normalize();

                args.dataStorage.AddData(sample);

                step += DorlatraData.m_acquisitionVars.m_sampleStep;



            }
        }
        
        /// <summary>
        /// Memory-batch version of the fusion collector. It obtains its fusion object from
        /// DorlatraManager in the same way as the live collector and calls it with the same
        /// sensorIndex.
        /// </summary>
        public void CollectMemory_Quaternions_FromRawFusion(ActionArguments args)
        {
            DorlatraTimedDataArrivedSensorMemoryEventArgs DorlatraData = args.e as DorlatraTimedDataArrivedSensorMemoryEventArgs;


            MFusion_DLL.MadgwickFusion.SingleSensorFrameData frameData = new MFusion_DLL.MadgwickFusion.SingleSensorFrameData(0);
            MFusion_DLL.MadgwickFusion madgwickFusion = DorlatraManager.GetMadgwickFusion();
            int step = args.nextDecimationSample;
            while (step < DorlatraData.m_dorlatraSensorMemoryData.SamplesNumber)
            {

                frameData.acc[0] = DorlatraData.m_dorlatraSensorMemoryData.AccelerometerSamples[args.sensorIndex, 0, step];
                frameData.acc[1] = DorlatraData.m_dorlatraSensorMemoryData.AccelerometerSamples[args.sensorIndex, 1, step];
                frameData.acc[2] = DorlatraData.m_dorlatraSensorMemoryData.AccelerometerSamples[args.sensorIndex, 2, step];

                frameData.mag[0] = DorlatraData.m_dorlatraSensorMemoryData.MagnetometerSamples[args.sensorIndex, 0, step];
                frameData.mag[1] = DorlatraData.m_dorlatraSensorMemoryData.MagnetometerSamples[args.sensorIndex, 1, step];
                frameData.mag[2] = DorlatraData.m_dorlatraSensorMemoryData.MagnetometerSamples[args.sensorIndex, 2, step];

                frameData.gyro[0] = DorlatraData.m_dorlatraSensorMemoryData.GyroscopeSamples[args.sensorIndex, 0, step];
                frameData.gyro[1] = DorlatraData.m_dorlatraSensorMemoryData.GyroscopeSamples[args.sensorIndex, 1, step];
                frameData.gyro[2] = DorlatraData.m_dorlatraSensorMemoryData.GyroscopeSamples[args.sensorIndex, 2, step];


                // As in the live version, this ref call must follow the nine input assignments
                // above, and q_raw is read only after it.
                madgwickFusion.madgwickFusionStep(args.sensorIndex, ref frameData);

                QuaternionData sample = new QuaternionData();

                sample.time = (decimal)(DorlatraData.m_timeOfFirstPacket + step * DorlatraData.m_acquisitionVars.m_samplePeriod);
                sample.SetWXYZ(
                    frameData.q_raw[0],
                    frameData.q_raw[1],
                    frameData.q_raw[2],
                    frameData.q_raw[3]
                );

                sample.Normalize();

                args.dataStorage.AddData(sample);

                step += DorlatraData.m_acquisitionVars.m_sampleStep;

            }
        }
        
        /// <summary>
        /// Memory-batch accelerometer collector, with the same 9.81f scaling and args.sampleStep
        /// stride as Collect_Accel.
        /// </summary>
        public void CollectMemory_Accel(ActionArguments args)
        {
            DorlatraTimedDataArrivedSensorMemoryEventArgs DorlatraData = args.e as DorlatraTimedDataArrivedSensorMemoryEventArgs;

            int step = args.nextDecimationSample;
            while (step < DorlatraData.m_dorlatraSensorMemoryData.SamplesNumber)
            {
                LocalAccelerometerData sample = new LocalAccelerometerData();

                sample.time = (decimal)(DorlatraData.m_timeOfFirstPacket + step * DorlatraData.m_acquisitionVars.m_samplePeriod);
                sample.SetXYZ(
                    DorlatraData.m_dorlatraSensorMemoryData.AccelerometerSamples[args.sensorIndex, 0, step] * 9.81f,
                    DorlatraData.m_dorlatraSensorMemoryData.AccelerometerSamples[args.sensorIndex, 1, step] * 9.81f,
                    DorlatraData.m_dorlatraSensorMemoryData.AccelerometerSamples[args.sensorIndex, 2, step] * 9.81f
                );

                args.dataStorage.AddData(sample);

                step += args.sampleStep;


            }
        }
        /// <summary>
        /// Memory-batch magnetometer collector: unscaled axes and an args.sampleStep stride.
        /// </summary>
        public void CollectMemory_Magnet(ActionArguments args)
        {
            DorlatraTimedDataArrivedSensorMemoryEventArgs DorlatraData = args.e as DorlatraTimedDataArrivedSensorMemoryEventArgs;

            int step = args.nextDecimationSample;
            while (step < DorlatraData.m_dorlatraSensorMemoryData.SamplesNumber)
            {
                LocalMagnetometerData sample = new LocalMagnetometerData();

                sample.time = (decimal)(DorlatraData.m_timeOfFirstPacket + step * DorlatraData.m_acquisitionVars.m_samplePeriod);
                sample.SetXYZ(
                    DorlatraData.m_dorlatraSensorMemoryData.MagnetometerSamples[args.sensorIndex, 0, step],
                    DorlatraData.m_dorlatraSensorMemoryData.MagnetometerSamples[args.sensorIndex, 1, step],
                    DorlatraData.m_dorlatraSensorMemoryData.MagnetometerSamples[args.sensorIndex, 2, step]
                );

                args.dataStorage.AddData(sample);

                step += args.sampleStep;


            }
        }
        /// <summary>
        /// Memory-batch gyroscope collector: unscaled axes and an args.sampleStep stride.
        /// </summary>
        public void CollectMemory_Gyro(ActionArguments args)
        {
            DorlatraTimedDataArrivedSensorMemoryEventArgs DorlatraData = args.e as DorlatraTimedDataArrivedSensorMemoryEventArgs;

            int step = args.nextDecimationSample;
            while (step < DorlatraData.m_dorlatraSensorMemoryData.SamplesNumber)
            {
                LocalGyroscopeData sample = new LocalGyroscopeData();

                sample.time = (decimal)(DorlatraData.m_timeOfFirstPacket + step * DorlatraData.m_acquisitionVars.m_samplePeriod);
                sample.SetXYZ(
                    DorlatraData.m_dorlatraSensorMemoryData.GyroscopeSamples[args.sensorIndex, 0, step],
                    DorlatraData.m_dorlatraSensorMemoryData.GyroscopeSamples[args.sensorIndex, 1, step],
                    DorlatraData.m_dorlatraSensorMemoryData.GyroscopeSamples[args.sensorIndex, 2, step]
                );

                args.dataStorage.AddData(sample);

                step += args.sampleStep;


            }
        }
        
        /// <summary>
        /// No-op with the ActionDummyArguments signature.
        /// </summary>
        public void Do_NothingDummy(ActionDummyArguments args) 
        {
            
        }

        /// <summary>
        /// Stores one accelerometer record with all three axes set to 0 at args.time, without
        /// reading any sensor data.
        /// </summary>
        public void Collect_Acc_Dummy(ActionDummyArguments args)
        {
            LocalAccelerometerData sample = new LocalAccelerometerData();

            // The double time is cast to decimal; a NaN or out-of-range value throws
            // OverflowException here.
            sample.time = (decimal)args.time;
            sample.SetXYZ(
                0.0f,
                0.0f,
                0.0f
            );

            args.dataStorage.AddData(sample);

        }
        

        /// <summary>
        /// Stores a zero magnetometer record at args.time, as in Collect_Acc_Dummy.
        /// </summary>
        public void Collect_Magnet_Dummy(ActionDummyArguments args)
        {
            LocalMagnetometerData sample = new LocalMagnetometerData();

            sample.time = (decimal)args.time;
            sample.SetXYZ(
                0.0f,
                0.0f,
                0.0f
            );

            args.dataStorage.AddData(sample);
        }
        

        /// <summary>
        /// Stores a zero GPSData record at args.time; SetXYZ is given three zeros, like the other
        /// dummies.
        /// </summary>
        public void Collect_GPS_Dummy(ActionDummyArguments args)
        {
            GPSData sample = new GPSData();

            sample.time = (decimal)args.time;
            sample.SetXYZ(
                0.0f,
                0.0f,
                0.0f
            );

            args.dataStorage.AddData(sample);
        }
        

        /// <summary>
        /// Stores a zero gyroscope record at args.time.
        /// </summary>
        public void Collect_Gyro_Dummy(ActionDummyArguments args)
        {
            LocalGyroscopeData sample = new LocalGyroscopeData();

            sample.time = (decimal)args.time;
            sample.SetXYZ(
                0.0f,
                0.0f,
                0.0f
            );

            args.dataStorage.AddData(sample);
        }
    

        /// <summary>
        /// Argument bundle for the sample collectors. Being a struct, it is passed to each
        /// collector by value.
        /// </summary>
        public struct ActionArguments
        {
            /// <summary>
            /// The batch event. Its runtime type decides which collector family can read it: live
            /// stream or sensor memory.
            /// </summary>
            public EventArgs e;
            /// <summary>
            /// First index into the [sensor, component, sample] arrays.
            /// </summary>
            public int sensorIndex;
            /// <summary>
            /// Index of the first sample to store in this batch.
            /// </summary>
            public int nextDecimationSample;
            /// <summary>
            /// Stride used only by the accelerometer, magnetometer and gyroscope collectors; the
            /// quaternion collectors take theirs from the event instead.
            /// </summary>
            public int sampleStep;
            /// <summary>
            /// Receives each record through AddData, in increasing index order within one call.
            /// </summary>
            public DataStorage dataStorage;

        }

        /// <summary>
        /// Arguments for the dummy collectors: a timestamp and the destination storage, nothing
        /// else.
        /// </summary>
        public struct ActionDummyArguments
        {

            /// <summary>
            /// Copied, as decimal, into the zero record's time.
            /// </summary>
            public double time;
            
            public DataStorage dataStorage;
        }
    }
}
