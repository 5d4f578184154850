using System;

// Custom Naming Convention:
// Private member variable : m_VariableName, s_PrivateStaticMemberName
// Public member variable : PublicVariableName
// Protected : M_VariableName, S_ProtectedStaticMemberName
// Local variable : aVariableName, tLocalStatic
// Functions / Methods : FunctionName()
namespace EvroLin
{
    //! @brief 
    //! Management of dorlatra sensors
    //!
    //! (Dorlatra Core and NG-IMU)
    class Sensor_DORLATRA : Sensor_Base
    { //class
		private ConnectionInfo_DORLATRA m_connectionInfoDORLATRA;                    //!< information about connection.
		/// <summary>
		/// This is the offset into the next packet where the decimated IMU sample is taken. It
		/// stays in the range from 0 to sampleStep - 1 after each packet, and is reset to 0 when
		/// acquisition starts.
		/// </summary>
		private int m_nextDecimationSample;                                  //!< Counter for decimation sample

        /// <summary>
        /// This is the time up to which placeholder samples have been written for the streams this
        /// sensor does not produce. It starts at 0 in StartAcquisition and is advanced in steps of
        /// 1 by the data handlers.
        /// </summary>
        private double m_dummyDataTime;

        //! static counter on how many sensors use this manager
        //!
        //! If 0, it means that there no more need for the class, and it can be destroyed
        private static int s_dorlatraManagerCounter = 0;

        //! class responsible for Dorlatra management
        //! Dorlatra sensors refers to Dorlatra Core and NG-IMU when the NGIMU has been hooked to a Dorlatra Core.
        //!
        //! All Dorlatra sensors di use the same instance of the class.
        private static DorlatraManager s_dorlatraManager = null;

        /// <summary>
        /// Live IMU collectors. StartAcquisition picks either the real collector or a no-op for
        /// each stream, depending on the acquisition type and the stream frequencies.
        /// </summary>
        protected Action<CollectDataDelegate.ActionArguments> m_actionQuat;
        protected Action<CollectDataDelegate.ActionArguments> m_actionAcc;
        protected Action<CollectDataDelegate.ActionArguments> m_actionMag;
        protected Action<CollectDataDelegate.ActionArguments> m_actionGyro;

        /// <summary>
        /// Memory-readout counterparts of the live collectors, chosen together with them in
        /// StartAcquisition.
        /// </summary>
        protected Action<CollectDataDelegate.ActionArguments> m_actionQuatMemory;
        protected Action<CollectDataDelegate.ActionArguments> m_actionAccMemory;
        protected Action<CollectDataDelegate.ActionArguments> m_actionMagMemory;
        protected Action<CollectDataDelegate.ActionArguments> m_actionGyroMemory;

        /// <summary>
        /// Placeholder writers. Each is a no-op unless its stream has a positive frequency.
        /// </summary>
        protected Action<CollectDataDelegate.ActionDummyArguments> m_actionAccDummy;

        protected Action<CollectDataDelegate.ActionDummyArguments> m_actionMagDummy;

        protected Action<CollectDataDelegate.ActionDummyArguments> m_actionGyroDummy;

        //! Class used to fill the dorlatra sensors from data provided by the dll
        protected CollectDataDelegate m_collectDataDelegate = new CollectDataDelegate();

        //! hook function to collect data
        //!
        //! Normally the Dorlatra API is providing data with an arbitrary rhythm.
        /// It is processed by the function NewDorlatraData_XXX().
        //!
        //! This hook is used to store data on the proper \b DataStorage instance
        protected EventHandler<DorlatraTimedDataArrivedEventArgs> m_hookFunction;

        //! hook function to collect data from sensor memory
        /// It is processed by the function NewDorlatraSensorMemoryData_XXX().
        //!
        //! This hook is used to store data on the proper \b DataStorage instance
        protected EventHandler<DorlatraTimedDataArrivedSensorMemoryEventArgs> m_hookSensorMemoryFunction;
        
    /// <summary>
    /// Writes one placeholder IMU sample at dummyTime. The quaternion is always written.
    /// Accelerometer, magnetometer and gyro placeholders go through delegates that StartAcquisition
    /// sets to no-ops unless that stream has a positive frequency. StartAcquisition must therefore
    /// run before this is called, or the delegates are still null.
    /// </summary>
    private void InsertIMUDummyData(double dummyTime)
    {
        ///
        /// Dummy Data Insertion
        ///
        CollectDataDelegate.ActionDummyArguments dummyArgs;
        dummyArgs.dataStorage = m_dataStorage;
        
        var datQuatDummy = new QuaternionData();
        datQuatDummy.time = (decimal)dummyTime;
        // This fixed quaternion marks a padded sample. It is not derived from any measurement.
        datQuatDummy.SetWXYZ(-0.5f, -0.5f, -0.5f, -0.5f);
        m_dataStorage.AddData(datQuatDummy);

        dummyArgs.time = dummyTime;
        m_actionAccDummy(dummyArgs) ;
        m_actionMagDummy(dummyArgs) ;
        m_actionGyroDummy(dummyArgs); 

    }
    
        /// <summary>
        /// Placeholder EMG sample with value 0 at dummyTime.
        /// </summary>
        private void InsertEMGDummyData(double dummyTime)
        {
            var datEMG = new EMGData();
            datEMG.time = (decimal)dummyTime;
            datEMG.value = 0f;
            m_dataStorage.AddData(datEMG);
        }

        /// <summary>
        /// Placeholder foot-switch sample with value 0 at dummyTime.
        /// </summary>
        private void InsertFSWDummyData(double dummyTime)
        {
            var datFSW = new FSWData();
            datFSW.time = (decimal)dummyTime;
            datFSW.value = 0f;
            m_dataStorage.AddData(datFSW);
        }

        //! @brief 
        //! First event handler for Dorlatra sensors.
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This event handler handles the Nxu sensors.
        //! - It handles IMU, EMG and FSW data depending on the sensor type.
        //! - This event handler could be the same as NewData_XXX().
        //! \par 
        //! @param sender : object from which the event has arisen.
        //! @param e : event information (retrieved and unboxed data).
        private void NewDorlatraDataEventHandler_IMU(object sender, EventArgs e)
        { //function
            DorlatraTimedDataArrivedEventArgs tArgsDorlatra = e as DorlatraTimedDataArrivedEventArgs;

            //Here it's better to look for index to avoid searching for dorlatra sensor
            //everytime new data is arrived, but looking for the index
            //requires to get the list of dorlatra sensor, which is kind of unsafe,
            //in multithread environment
            int tSensorIndex = m_connectionInfoDORLATRA.GetChannel() - 1;

            // The same argument set is passed to all four IMU collectors, so they share one
            // decimation offset and step for this packet.
            CollectDataDelegate.ActionArguments argQuat;
            argQuat.dataStorage = m_dataStorage;
            argQuat.e = e;
            argQuat.nextDecimationSample = m_nextDecimationSample;
            argQuat.sampleStep = tArgsDorlatra.m_acquisitionVars.m_sampleStep;
            argQuat.sensorIndex = tSensorIndex;

            // The quaternion collector is chosen in StartAcquisition from the acquisition type.
            // Any of the other three may be a no-op.
            m_actionQuat(argQuat);
            m_actionAcc(argQuat);
            m_actionMag(argQuat);
            m_actionGyro(argQuat);

            // Pads the EMG and foot-switch streams up to the time of this IMU packet, in steps of
            // 1, so every stream holds a sample at each whole time unit. For example, with
            // m_dummyDataTime at 0 and a first packet time of 2.5, placeholders go in at 0, 1 and
            // 2, and the counter stops at 3.
            while (m_dummyDataTime < tArgsDorlatra.m_timeOfFirstPacket)
            {
                InsertEMGDummyData(m_dummyDataTime);
                InsertFSWDummyData(m_dummyDataTime);

                m_dummyDataTime += 1;
            }

            // Carries the decimation phase over to the next packet. Steps are added until the
            // index passes the packet's sample count, and the overshoot becomes the start offset
            // for the next packet. For example, with a step of 3, a start of 0 and 10 scans, the
            // index goes 0, 3, 6, 9, 12, so the next packet starts at offset 2. This keeps the
            // spacing at 3 across packet boundaries.
            int tNextDecimationSample = m_nextDecimationSample;
            while (tNextDecimationSample < tArgsDorlatra.m_dorlatraData.ScanNumber)
            {
                tNextDecimationSample += tArgsDorlatra.m_acquisitionVars.m_sampleStep;
            }
            // This is never negative, because the loop only exits once tNextDecimationSample is at
            // least ScanNumber. With 0 scans it keeps the previous offset.
            m_nextDecimationSample = (tNextDecimationSample - tArgsDorlatra.m_dorlatraData.ScanNumber);

        }

        private void NewDorlatraDataEventHandler_EMG(object sender, EventArgs e)
        { //function
            DorlatraTimedDataArrivedEventArgs tArgsDorlatra = e as DorlatraTimedDataArrivedEventArgs;

            //Here it's better to look for index to avoid searching for dorlatra sensor
            //everytime new data is arrived, but looking for the index
            //requires to get the list of dorlatra sensor, which is kind of unsafe,
            //in multithread environment
            int tSensorIndex = m_connectionInfoDORLATRA.GetChannel() - 1;

            for (int p = 0; p < tArgsDorlatra.m_dorlatraData.ScanNumber; p++)
            {                
                EMGData tNewData = new EMGData();
                // Each sample is timed by its position in the packet. For example, with a first
                // packet time of 10 and a period of 0.0005, sample 3 gets 10.0015. The double
                // result is cast to decimal to fit the storage time field.
                tNewData.time = (Decimal)(tArgsDorlatra.m_timeOfFirstPacket + p * tArgsDorlatra.m_acquisitionVars.m_samplePeriod);
                tNewData.value = tArgsDorlatra.m_dorlatraData.Samples[tSensorIndex, p];
                m_dataStorage.AddData(tNewData);

            }

            // An EMG sensor pads the IMU and FSW streams, so the buffers that StartAcquisition
            // added for the types this sensor does not produce still advance in time.
            while (m_dummyDataTime < tArgsDorlatra.m_timeOfFirstPacket)
            {
                InsertIMUDummyData(m_dummyDataTime);
                InsertFSWDummyData(m_dummyDataTime);

                m_dummyDataTime += 1;
            }
        }

        private void NewDorlatraDataEventHandler_FSW(object sender, EventArgs e)
        { //function
            DorlatraTimedDataArrivedEventArgs tArgsDorlatra = e as DorlatraTimedDataArrivedEventArgs;

            //Here it's better to look for index to avoid searching for dorlatra sensor
            //everytime new data is arrived, but looking for the index
            //requires to get the list of dorlatra sensor, which is kind of unsafe,
            //in multithread environment
            int tSensorIndex = m_connectionInfoDORLATRA.GetChannel() - 65;// lettre A = 65


            for (int p = 0; p < tArgsDorlatra.m_dorlatraData.ScanNumber; p++)
            {                
                FSWData tNewData = new FSWData();
                tNewData.time = (Decimal)(tArgsDorlatra.m_timeOfFirstPacket + p * tArgsDorlatra.m_acquisitionVars.m_samplePeriod);
                tNewData.value = tArgsDorlatra.m_dorlatraData.FootSwSamples[tSensorIndex, p];
                m_dataStorage.AddData(tNewData);

            }

            // A foot-switch sensor pads the IMU and EMG streams up to this packet's start time.
            while (m_dummyDataTime < tArgsDorlatra.m_timeOfFirstPacket)
            {
                InsertIMUDummyData(m_dummyDataTime);
                InsertEMGDummyData(m_dummyDataTime);

                m_dummyDataTime += 1;
            }
        }

        private void NewDorlatraSensorMemoryDataEventHandler_IMU(object sender, EventArgs e)
        { //function
            DorlatraTimedDataArrivedSensorMemoryEventArgs tArgsDorlatra = e as DorlatraTimedDataArrivedSensorMemoryEventArgs;

            //Here it's better to look for index to avoid searching for dorlatra sensor
            //everytime new data is arrived, but looking for the index
            //requires to get the list of dorlatra sensor, which is kind of unsafe,
            //in multithread environment
            int tSensorIndex = m_connectionInfoDORLATRA.GetChannel() - 1;

            CollectDataDelegate.ActionArguments argQuat;
            argQuat.dataStorage = m_dataStorage;
            argQuat.e = e;
            argQuat.nextDecimationSample = m_nextDecimationSample;
            argQuat.sampleStep = tArgsDorlatra.m_acquisitionVars.m_sampleStep;
            argQuat.sensorIndex = tSensorIndex;

            m_actionQuatMemory(argQuat);
            m_actionAccMemory(argQuat);
            m_actionMagMemory(argQuat);
            m_actionGyroMemory(argQuat);

            // Pads the EMG and FSW streams up to the start of the memory packet, in steps of 1.
            while (m_dummyDataTime < tArgsDorlatra.m_timeOfFirstPacket)
            {
                InsertEMGDummyData(m_dummyDataTime);
                InsertFSWDummyData(m_dummyDataTime);

                m_dummyDataTime += 1;
            }

            // Same decimation carry-over as the live handler, measured against the sample count of
            // the memory packet instead of the scan count.
            int tNextDecimationSample = m_nextDecimationSample;
            while (tNextDecimationSample < tArgsDorlatra.m_dorlatraSensorMemoryData.SamplesNumber)
            {
                tNextDecimationSample += tArgsDorlatra.m_acquisitionVars.m_sampleStep;
            }
            m_nextDecimationSample = (tNextDecimationSample - tArgsDorlatra.m_dorlatraSensorMemoryData.SamplesNumber);

        }

        private void NewDorlatraSensorMemoryDataEventHandler_EMG(object sender, EventArgs e)
        { //function
            DorlatraTimedDataArrivedSensorMemoryEventArgs tArgsDorlatra = e as DorlatraTimedDataArrivedSensorMemoryEventArgs;

            //Here it's better to look for index to avoid searching for dorlatra sensor
            //everytime new data is arrived, but looking for the index
            //requires to get the list of dorlatra sensor, which is kind of unsafe,
            //in multithread environment
            int tSensorIndex = m_connectionInfoDORLATRA.GetChannel() - 1;

            // Memory packets use SamplesNumber where live packets use ScanNumber. The timing rule
            // is the same.
            for (int p = 0; p < tArgsDorlatra.m_dorlatraSensorMemoryData.SamplesNumber; p++)
            {                
                EMGData tNewData = new EMGData();
                tNewData.time = (Decimal)(tArgsDorlatra.m_timeOfFirstPacket + p * tArgsDorlatra.m_acquisitionVars.m_samplePeriod);
                tNewData.value = tArgsDorlatra.m_dorlatraSensorMemoryData.Samples[tSensorIndex, p];
                m_dataStorage.AddData(tNewData);

            }

            // Pads the IMU and FSW streams up to the start of the memory packet.
            while (m_dummyDataTime < tArgsDorlatra.m_timeOfFirstPacket)
            {
                InsertIMUDummyData(m_dummyDataTime);
                InsertFSWDummyData(m_dummyDataTime);

                m_dummyDataTime += 1;
            }
        }

        private void NewDorlatraSensorMemoryDataEventHandler_FSW(object sender, EventArgs e)
        { //function
            DorlatraTimedDataArrivedSensorMemoryEventArgs tArgsDorlatra = e as DorlatraTimedDataArrivedSensorMemoryEventArgs;

            //Here it's better to look for index to avoid searching for dorlatra sensor
            //everytime new data is arrived, but looking for the index
            //requires to get the list of dorlatra sensor, which is kind of unsafe,
            //in multithread environment
            int tSensorIndex = m_connectionInfoDORLATRA.GetChannel() - 65;// lettre A = 65


            for (int p = 0; p < tArgsDorlatra.m_dorlatraSensorMemoryData.SamplesNumber; p++)
            {                
                FSWData tNewData = new FSWData();
                tNewData.time = (Decimal)(tArgsDorlatra.m_timeOfFirstPacket + p * tArgsDorlatra.m_acquisitionVars.m_samplePeriod);
                tNewData.value = tArgsDorlatra.m_dorlatraSensorMemoryData.FootSwSamples[tSensorIndex, p];
                m_dataStorage.AddData(tNewData);

            }

            // Pads the IMU and EMG streams up to the start of the memory packet.
            while (m_dummyDataTime < tArgsDorlatra.m_timeOfFirstPacket)
            {
                InsertIMUDummyData(m_dummyDataTime);
                InsertEMGDummyData(m_dummyDataTime);

                m_dummyDataTime += 1;
            }
        }

        //! @brief 
        //! Registers to the event handler to Dorlatra sensors.
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This registration handles the Nxu sensors.
        //! \par 
        //! @param eh : event handler
        public override void RegisterEventHandler(EventHandler<SensorEventArgs> eh)
        {// function
            // Handlers are attached to the shared manager, so they receive events for every Dorlatra
            // sensor, not only this one. The manager must already exist, meaning Connect has run.
            s_dorlatraManager.EventHandlers += eh;
        }//function
        //! @brief 
        //! Unregisters to the event handler to Nxu sensors.
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This unregisterring handles the Nxu sensors.
        //! \par 
        //! @param eh : event handler
        public override void UnregisterEventHandler(EventHandler<SensorEventArgs> eh)
        { // function
            s_dorlatraManager.EventHandlers -= eh;
        }//function

        //! @brief 
        //! Constructor, only for factory
        //!
        //! @attention
        //!	Sensor_DORLATRA object must first be connected to Dorlatra sensor.
        public Sensor_DORLATRA() { }//constructor

        //! @brief 
        //! Disposes the instance
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function disposes the instance.
        //! - Disconnects from the Dorlatra sensor.
        public void Dispose()
        { //function
            Disconnect();
        }//function

        public override SensorModel GetSensorModel()
        {
            return (SensorModel.DORLATRA);
        }
		

        //! @brief 
        //! Checks if manager is correctly configured and increases the counter of sensor user
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks whether a dorlatra sensor manager instance has been created yet.
        //! - If not, it instantiates one.
        //! - Then it increments the counter of dorlatra sensors using the instance.
        //! \par 
        //! @attention
        //! From now on, we need to have registered to all Dorlatra sensors before starting the acquisition.
        protected void RetainDorlatraManager()
        { //function
            // All instances share one manager. Only the first caller creates it, and every caller
            // adds one to the count.
            if (s_dorlatraManager == null)
            { //if
                s_dorlatraManager = new DorlatraManager();
            }//if
            s_dorlatraManagerCounter++;
        }//function

        //! @brief 
        //! Decreases the counter of dorlatra sensor user and disposes dorlatra manager if needed
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function decreases the dorlatra sensor counter.
        //! - Then it checks if counter has become null.
        //! - If so, it destroy the static instance and deletes its reference.
        //! \par 
        //! @attention
        //! At this point, all connections must have been released in order for this function
        //! to work properly. If not, some Dorlatra sensors may stay disconnected although referenced.
        protected void ReleaseDorlatraManager()
        { //function
            // At zero the counter is left alone, so extra releases cannot drive it negative or
            // dispose the manager twice.
            if (s_dorlatraManagerCounter == 0)
            {
                return;
            }
            s_dorlatraManagerCounter--;
            // The last user disposes the manager and clears the reference, so the next
            // RetainDorlatraManager builds a fresh one.
            if (s_dorlatraManagerCounter == 0)
            {
                s_dorlatraManager.Dispose();
                s_dorlatraManager = null;
            }
        }//function

        //! @brief 
        //! Starts the acquisition.
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function attaches the \b DataStorage instance for future acquisition.
        //! - Then it resets this \b DataStorage.
        //! - It adds the buffers needed for each type of data measured may the sensor enable it.
        //! - When this step has been done, it calls the proper Dorlatra management function to start the acquisition from the Dorlatra Sensor.
        //!
        //! @attention
        //!	All buffers MUST have been added before calling this function, as well as the sensor registered to the proper \b DataStorage instance.
        //! \par
        //!
        //! @param dataStorage : the \b DataStorage instance which will receive the acquired data.
        //!
        //! @return 
        //! - true     : sensor is connected and has started acquiring.
        //! - false    : sensor is NOT connected.
        public override bool StartAcquisition(DataStorage dataStorage)
        { //function

            // Connected ?
            if (!IsConnected())
            {
                return (false);
            } //if

            // Stop acquisition before starting
            if (!StopAcquisition())
            {
                return (false);
            }

            //Get the datastorage where to store the data
            m_dataStorage = dataStorage;

            // Reset before insert buffer or not buffer will appear in storage;
            m_dataStorage.ResetStorage();

            //When starting the acquisition, need to get existing bufer
            //from dataStorage
            double tFreq = GetAcquisitionFreq(typeof(QuaternionData));
            if (tFreq > 0.0)
            {
                m_dataStorage.AddBuffer(typeof(QuaternionData), tFreq);
            }
            // EMG and FSW report frequency 1 when this sensor is not of that type, so their
            // buffers are still added here. The padding handlers fill them with placeholders.
            tFreq = GetAcquisitionFreq(typeof(EMGData));
            if (tFreq > 0.0)
            {
                m_dataStorage.AddBuffer(typeof(EMGData), tFreq);
            }
            tFreq = GetAcquisitionFreq(typeof(FSWData));
            if (tFreq > 0.0)
            {
                m_dataStorage.AddBuffer(typeof(FSWData), tFreq);
            }
            tFreq = GetAcquisitionFreq(typeof(LocalAccelerometerData));
            if (tFreq > 0.0)
            {
                m_dataStorage.AddBuffer(typeof(LocalAccelerometerData), tFreq);
            }
            tFreq = GetAcquisitionFreq(typeof(LocalMagnetometerData));
            if (tFreq > 0.0)
            {
                m_dataStorage.AddBuffer(typeof(LocalMagnetometerData), tFreq);
            }
            tFreq = GetAcquisitionFreq(typeof(LocalGyroscopeData));
            if (tFreq > 0.0)
            {
                m_dataStorage.AddBuffer(typeof(LocalGyroscopeData), tFreq);
            }

            // The fused-output mode needs the conversion collector. All other modes take the
            // quaternions as delivered.
            if (s_dorlatraManager.GetAcquisitionType() == Solbevel.DaqSysInterface.ImuAcqType.RawData) // MFusion Output converted
            {//if
                m_actionQuat = m_collectDataDelegate.Collect_Quaternions_FromRawFusion;
                m_actionQuatMemory = m_collectDataDelegate.CollectMemory_Quaternions_FromRawFusion;
            }//if
            else
            {//else
                m_actionQuat = m_collectDataDelegate.Collect_Quaternions_RightOutFromSolbeVel;
                m_actionQuatMemory = m_collectDataDelegate.CollectMemory_Quaternions_RightOutFromSolbeVel;
            }//else

            // Defaults to no-ops, so any stream left without a positive frequency below is skipped
            // in the live, memory and placeholder paths.
            m_actionAcc = m_collectDataDelegate.Do_Nothing;
            m_actionMag = m_collectDataDelegate.Do_Nothing;
            m_actionGyro = m_collectDataDelegate.Do_Nothing;

            m_actionAccDummy = m_collectDataDelegate.Do_NothingDummy;
            m_actionMagDummy = m_collectDataDelegate.Do_NothingDummy;
            m_actionGyroDummy = m_collectDataDelegate.Do_NothingDummy;

            m_actionAccMemory = m_collectDataDelegate.Do_Nothing;
            m_actionMagMemory = m_collectDataDelegate.Do_Nothing;
            m_actionGyroMemory = m_collectDataDelegate.Do_Nothing;

            tFreq = GetAcquisitionFreq(typeof(LocalAccelerometerData));
            if (tFreq > 0.0)
            {
                m_actionAcc = m_collectDataDelegate.Collect_Accel;
                m_actionAccMemory = m_collectDataDelegate.CollectMemory_Accel;

                m_actionAccDummy = m_collectDataDelegate.Collect_Acc_Dummy;
            }
            tFreq = GetAcquisitionFreq(typeof(LocalMagnetometerData));
            if (tFreq > 0.0)
            {
                m_actionMag = m_collectDataDelegate.Collect_Magnet;
                m_actionMagMemory = m_collectDataDelegate.CollectMemory_Magnet;

                m_actionMagDummy = m_collectDataDelegate.Collect_Magnet_Dummy;
            }
            tFreq = GetAcquisitionFreq(typeof(LocalGyroscopeData));
            if (tFreq > 0.0)
            {
                m_actionGyro = m_collectDataDelegate.Collect_Gyro;
                m_actionGyroMemory = m_collectDataDelegate.CollectMemory_Gyro;

                m_actionGyroDummy = m_collectDataDelegate.Collect_Gyro_Dummy;

            }

            //Reset the counter of decimation samples
            m_nextDecimationSample = 0;

            // Placeholder time restarts at 0, so the padding covers every time unit from 0 up to
            // the first real packet.
            m_dummyDataTime = 0.0;
            //Start acquisition, both the manager in one time !
            //ATTENTION startAcqusition must not take a timestamp reset as parameter as it will ruin the synchronization with more than one dorlatra device
            s_dorlatraManager.StartAcquisition(m_connectionInfoDORLATRA.GetChannel()); 
            return (true);
        }//function

        //! @brief 
        //! Stops the acquisition.
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks that the sensor is connected :
        //! -- If not, it returns false.
        //! - Then it fetches the channel of the Nxu device hooked to the Dorlatra. 
        //! - It calls the proper Dorlatra management function to stop the acquisition.
        //! @return 
        //! - true     : sensor is connected and has stopped acquiring.
        //! - false    : sensor is NOT connected.
        public override bool StopAcquisition()
        { //function
            // A sensor that is not connected reports false, and StartAcquisition then fails as
            // well.
            if (!IsConnected())
            {
                return (false);
            }
            //ATTENTION !!! Stopping acquisition on the manager and that's it for
            //all connected Dorlatra sensors
            s_dorlatraManager.StopAcquisition(m_connectionInfoDORLATRA.GetChannel());
            return (true);
        }//function

        public override bool HasAcquisitionAutoStopped()
        { //function
            return s_dorlatraManager.HasAcquisitionAutoStopped();
        } //function

        public override bool RequiresCalibration()
        {
            return true;
        }//function


        public override bool Calibrate(CalibrationType type)
        {
            if (!IsConnected())
            {
                return (false);
            }
            switch (type)
            {
                case CalibrationType.AlignmentCalibration:
                    // Alignment calibration passes 0 to the manager. The other two calibration
                    // types feed raw data for all registered sensors, not only this one.
                    return (s_dorlatraManager.AutoCalibrateAlignment(0));
                case CalibrationType.MagnetometerCalibration :
                    return (s_dorlatraManager.FeedMFusionWithCalibRawDataForRegisterredSensors(CalibrationType.MagnetometerCalibration));
                case CalibrationType.GyroOffsetCompensation:
                    return (s_dorlatraManager.FeedMFusionWithCalibRawDataForRegisterredSensors(CalibrationType.GyroOffsetCompensation));
                default:
                    return (false);
            }
        }//function

        public override bool HasBeenCalibrated()
        {
            return s_dorlatraManager.HasBeenCalibrated();
        }//function

        public override bool CanAcquire(Type type)
        {
            if (type == typeof(QuaternionData))
            { //if
                return(true);
            }//if
            if (type == typeof(LocalAccelerometerData))
            { //if
                return (true);
            }//if
            if (type == typeof(LocalGyroscopeData))
            { //if
                return (true);
            }//if
            if (type == typeof(LocalMagnetometerData))
            { //if
                return (true);
            }//if
            if (type == typeof(TemperatureData))
            {//if
                return (false);
            }//if
            if (type == typeof(BarometerData))
            {//if
                return (false);
            }//if
            if (type == typeof(HumidityData))
            {//if
                return (false);
            }//if
            if (type == typeof(BatteryData))
            {//if
                return (false);
            }//if
            if (type == typeof(RssiData))
            {//if
                return(false);
            }//if
            if (type == typeof(EMGData))
            {//if
                return (true);
            }//if
            if (type == typeof(FSWData))
            {//if
                return (true);
            }//if

            return(false);
        }

		//! @brief 
        //! Table of different supported value of accquisition freq
        private static double[] s_freqs = {71.0,142.0,284.0};


        public override double SetAcquisitionFreq(Type type, double freq )
        { //function
	        if (!IsConnected())
            {
                return (-1);
            }

	        // For quaternions the requested freq is ignored. The rate follows the manager's
	        // acquisition type, and unlisted types give 0.
	        if (type == typeof(QuaternionData))
	        {
				Solbevel.DaqSysInterface.ImuAcqType imuAcqType = s_dorlatraManager.GetAcquisitionType();
		        switch(imuAcqType)
                {
			        case Solbevel.DaqSysInterface.ImuAcqType.Fused9xData_71Hz:
				        // Same mode-to-rate table as GetAcquisitionFreq, and the two must be kept
				        // in step.
				        return 71;//7/100 with 71 Hz
			        case Solbevel.DaqSysInterface.ImuAcqType.Fused9xData_142Hz:
				        return 142;// 142 Hz with 10^7/142
			        case Solbevel.DaqSysInterface.ImuAcqType.Fused6xData_142Hz:
				        return 142;
			        case Solbevel.DaqSysInterface.ImuAcqType.Fused6xData_284Hz:
				        return 284;
			        case Solbevel.DaqSysInterface.ImuAcqType.Mixed6xData_142Hz:
				        return 142;
			        case Solbevel.DaqSysInterface.ImuAcqType.RawData:
				        return 284;
			        default:
				        break;
			    }
                return (0) ;
	        }
            if (type == typeof(LocalAccelerometerData) || type == typeof(LocalGyroscopeData) || type == typeof(LocalMagnetometerData))
            { //if
                // Asking for 0 turns the inertial stream off and skips the mode lookup.
                if (freq == 0 )
                {
                    return(0) ;
                }
                Solbevel.DaqSysInterface.ImuAcqType imuAcqType = s_dorlatraManager.GetAcquisitionType();
                // The inertial streams are only available in the two modes listed. Every other
                // mode returns 0, so no buffer or collector is set up for them.
                switch(imuAcqType)
                { // switch on imu Acq type
                    case Solbevel.DaqSysInterface.ImuAcqType.RawData:
                        return (284);
                    case Solbevel.DaqSysInterface.ImuAcqType.Mixed6xData_142Hz:
                        return(142);
                    default:
                        return(0);
                }// switch on imu Acq type
            } //if
            // EMG and FSW rates are fixed at 2000 for a matching sensor and at 1 otherwise,
            // whatever freq is asked for.
            if (type == typeof(EMGData))
            {//if
                if (IsEMG())
                {
                    return 2000;
                }//if
                else
                {
                    return 1;
                }
            }//if
            if (type == typeof(FSWData))
            {//if
                if (IsFSW())
                {
                    return 2000;
                }//if       
                else
                {
                    return 1;
                }
            }//if
            // Types not handled above return the requested freq unchanged.
            return(freq) ;
        }//function


		public override double GetAcquisitionFreq(Type type)
        { //function
	        if (!IsConnected())
            {
                return (-1);
            }

	        if (type == typeof(QuaternionData))
	        {
				// Unlisted acquisition types break out of the switch and reach the final return of
				// -1, because no other branch matches quaternions.
				Solbevel.DaqSysInterface.ImuAcqType imuAcqType = s_dorlatraManager.GetAcquisitionType();
		        switch(imuAcqType)
                {
			        case Solbevel.DaqSysInterface.ImuAcqType.Fused9xData_71Hz:
				        return 71;//7/100 with 71 Hz
			        case Solbevel.DaqSysInterface.ImuAcqType.Fused9xData_142Hz:
				        return 142;// 142 Hz with 10^7/142
			        case Solbevel.DaqSysInterface.ImuAcqType.Fused6xData_142Hz:
				        return 142;
			        case Solbevel.DaqSysInterface.ImuAcqType.Fused6xData_284Hz:
				        return 284;
			        case Solbevel.DaqSysInterface.ImuAcqType.Mixed6xData_142Hz:
				        return 142;
			        case Solbevel.DaqSysInterface.ImuAcqType.RawData:
				        return 284;
			        default:
				        break;
			    }
	        }
            if (type == typeof(LocalAccelerometerData) || type == typeof(LocalGyroscopeData) || type == typeof(LocalMagnetometerData))
            { //if
                // Must match SetAcquisitionFreq. A result of 0 here leaves the inertial buffers
                // and collectors out of StartAcquisition.
                Solbevel.DaqSysInterface.ImuAcqType imuAcqType = s_dorlatraManager.GetAcquisitionType();
		        switch(imuAcqType)
                { // switch on imu Acq type
			        case Solbevel.DaqSysInterface.ImuAcqType.RawData:
				        return (284);
			        case Solbevel.DaqSysInterface.ImuAcqType.Mixed6xData_142Hz:
				        return(142);
			        default:
				        return(0);
		        }// switch on imu Acq type
            } //if
            if (type == typeof(EMGData))
            {//if
                // The value 1 for a sensor of another type is what makes StartAcquisition create
                // the EMG placeholder buffer.
                if (IsEMG())
                {
                    return 2000;
                }//if
                else
                {
                    return 1;
                }
            }//if
            if (type == typeof(FSWData))
            {//if
                if (IsFSW())
                {
                    return 2000;
                }//if       
                else
                {
                    return 1;
                }
            }//if
            // -1 marks both an unknown type and a sensor that is not connected. StartAcquisition
            // treats it the same as 0 and adds no buffer.
            return (-1);
        }//function

        public override bool Connect(ConnectionInfo connectionInfo)
        {
            // The cast yields null for any other ConnectionInfo type, and the next call on it then
            // throws.
            ConnectionInfo_DORLATRA connectionInfoDORLATRA = connectionInfo as ConnectionInfo_DORLATRA;

            // Make sure that the manager instance exists
            RetainDorlatraManager();

            // The handler set is chosen from the sensor type. For any type other than IMU, EMG or
            // FSW the hooks keep their earlier values.
            if (connectionInfoDORLATRA.GetDorlatraSensorType() == IxviRo.Shared.Definitions.SensorType.INERTIAL_SENSOR)
            { //if
                m_hookFunction =
                    new EventHandler<DorlatraTimedDataArrivedEventArgs>(NewDorlatraDataEventHandler_IMU);
                m_hookSensorMemoryFunction =
                    new EventHandler<DorlatraTimedDataArrivedSensorMemoryEventArgs>(NewDorlatraSensorMemoryDataEventHandler_IMU);
            }//if
            else if (connectionInfoDORLATRA.GetDorlatraSensorType() == IxviRo.Shared.Definitions.SensorType.EMG_SENSOR)
            { //if
                m_hookFunction =
                    new EventHandler<DorlatraTimedDataArrivedEventArgs>(NewDorlatraDataEventHandler_EMG);
                m_hookSensorMemoryFunction =
                    new EventHandler<DorlatraTimedDataArrivedSensorMemoryEventArgs>(NewDorlatraSensorMemoryDataEventHandler_EMG);
            }//if
            else if (connectionInfoDORLATRA.GetDorlatraSensorType() == IxviRo.Shared.Definitions.SensorType.FSW_SENSOR)
            { //if
                m_hookFunction =
                    new EventHandler<DorlatraTimedDataArrivedEventArgs>(NewDorlatraDataEventHandler_FSW);
                m_hookSensorMemoryFunction =
                    new EventHandler<DorlatraTimedDataArrivedSensorMemoryEventArgs>(NewDorlatraSensorMemoryDataEventHandler_FSW);
            }//if
            
            // The channel and both hooks are handed to the manager. Disconnect must pass the same
            // delegate instances so they can be detached.
            if (s_dorlatraManager.Connect(connectionInfoDORLATRA.GetChannel(), m_hookFunction, m_hookSensorMemoryFunction) == false)
            {
                ReleaseDorlatraManager();
                return (false);
            }
            // Storing the copy is what makes IsConnected true, so it only happens after the
            // manager accepted the channel.
            m_connectionInfoDORLATRA = connectionInfoDORLATRA.GetCopy() as ConnectionInfo_DORLATRA;
			m_connectionInfo = connectionInfo.GetCopy();

            // Let the the knowledge of this sensor to the user of it
            s_dorlatraManager.RegisterSensor(this);
            return(true) ;
        }//function

        
        //! @brief 
        //! Does nothing, as we dont connect serially to Dorlatra sensors.
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function contains nothing, as we dont connect serially to Dorlatra sensors.
        //!
        //! @return 
        //! - false    : Not possible to connect serially.
        public override bool ConnectSerial(string portName)
        { return(false) ;}

        public override bool Disconnect()
        {
            // A sensor that is not connected holds no channel, registration or manager reference.
            if (!IsConnected())
            {
                return (true);
            }
            // This must run before m_connectionInfoDORLATRA and the hooks are cleared, because it
            // needs the channel and the exact hook instances.
            s_dorlatraManager.Disconnect(m_connectionInfoDORLATRA.GetChannel(), m_hookFunction, m_hookSensorMemoryFunction);

            m_connectionInfoDORLATRA = null;
            m_hookFunction = null;
            m_hookSensorMemoryFunction = null;
            //Don t need the stored sensor in Manager anymore
            s_dorlatraManager.UnregisterSensor(this);
            ReleaseDorlatraManager();
            return(true) ;
        }

        public override bool IsConnected()
        {
            // Connection state rests only on whether connection info is stored. Connect sets it
            // and Disconnect clears it.
            if (m_connectionInfoDORLATRA == null)
            {
                return (false);
            }
            return (true);
        }//function

        public override bool CheckConnection()
        {
            if (!IsConnected())
            {
                return (false);
            }

            return (true);
        }//function

        

        //! @brief 
        //! IMU information sensor accessor
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks whether connection information is correct.
        //!
        //! @return
        //! - true      : sensor is an IMU.
        //! - false     : sensor is not an IMU.
        public bool IsIMU()
        { //function
            if (m_connectionInfoDORLATRA == null)
            {
                return (false);
            } //if
            // A null check comes first, so these accessors are usable before Connect and after
            // Disconnect.
            return (m_connectionInfoDORLATRA.CheckSensorType(ConnectionInfo.SensorType.IMU));
        }//function

        //! @brief 
        //! EMG information sensor accessor
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks whether connection information is correct.
        //!
        //! @return
        //! - true      : sensor is an EMG.
        //! - false     : sensor is not an EMG.
        public bool IsEMG()
        { //function
            if (m_connectionInfoDORLATRA == null)
            {
                return (false);
            } //if
            return (m_connectionInfoDORLATRA.CheckSensorType(ConnectionInfo.SensorType.EMG));
        }//function

        //! @brief 
        //! FSW information sensor accessor
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks whether connection information is correct.
        //!
        //! @return
        //! - true      : sensor is an FSW.
        //! - false     : sensor is not an FSW.
        public bool IsFSW()
        { //function
            if (m_connectionInfoDORLATRA == null)
            {
                return (false);
            } //if
            return (m_connectionInfoDORLATRA.CheckSensorType(ConnectionInfo.SensorType.FSW));
        }//function

        //! @brief 
        //! Get Frequencly list length
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks the length of the frequency table.
        //!
        //! @return
        //! - number of index of the frequency table
        public static int GetNumberOfFrequencies()
        { // function
            return(s_freqs.Length) ;
        }//function

        //! @brief 
        //! Get a specific of the frequency list
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks the length of the frequency table and compares it with the entry
        //! - If the frequency is available, it is returned.
        //!
        //! @param index : frequency index in the list
        //!
        //! @return 
        //! - the frequency at the given index.
        //! - -1 : index is out of range.
        public static double GetFrequency(int index)
        {// function
            // The index is checked against the table of 71, 142 and 284, and values outside it
            // return -1.
            if ((index < 0) || (index >= GetNumberOfFrequencies()))
            {
                return (-1);
            }
            return s_freqs[index];
        }//function

        //! @brief 
        //! Return a sensor property
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks whether the sensor is connected
        //! - and select the asked property to return its value.
        //! - IMU to know if it has an IMU
        //! - EMG to know if it is an EMG sensor 
        //! - FSW to know if it is an FSW sensor 
        //! - Sync to know if it can be a sensorof the hub
        //! - Event to know if it has an event
        //! - Timestamp to know if it has the synchro of all Dorlatra sensors
        //!
        //! @param property : enumeration of the wanted property
        //! @param propertyValue :  pointer to the variable to be filled
        //!
        //! @return 
        //! - true      : property has been found (and variable filled).
        //! - false     : property has NOT been found.
        public override bool GetProperty(SensorProperties property, out bool propertyValue)
        { //function
            if (!IsConnected())
            { //if
                propertyValue = false;
                return(false) ;
            }//if
            switch(property)
            { // switch property
                // All Dorlatra sensors share the manager's timestamp, so this always reports true.
                case SensorProperties.IsTimestampSync :
                    propertyValue = true;
                    return(true);
                case SensorProperties.IsIMU :
                    propertyValue = IsIMU(); 
                    return(true) ;
                case SensorProperties.IsEMG:
                    propertyValue = IsEMG();
                    return (true);
                case SensorProperties.IsFSW:
                    propertyValue = IsFSW();
                    return (true);
                // A Dorlatra sensor never acts as sync master.
                case SensorProperties.SyncMaster :
                    propertyValue = false;
                    return(true) ;
                case SensorProperties.CanHandleEvents:
                    propertyValue = true;
                    return(true);
                default :
                    propertyValue = false ;
                    return (false);
            }//switch
        }//function
        //! @brief 
        //! Return a sensor property
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks whether the sensor is connected
        //! - and select the asked property to return its value.
        //! - Memories to have the memory number (current one ?)
        //! - Acquisition type to know if we acquire from memory
        //! 
        //! @param property : enumeration of the wanted property
        //! @param propertyValue : pointer to the variable to be filled
        //!
        //! @return 
        //! - true      : property has been found (and variable filled).
        //! - false     : property has NOT been found.
        public override bool GetProperty(SensorProperties property, out int propertyValue)
        { //function
            if (!IsConnected())
            { //if
                propertyValue = 0;
                return(false) ;
            }//if
            switch(property)
            { // switch property
                case SensorProperties.NumberOfAcquisitionInMemory :
                    propertyValue = s_dorlatraManager.GetNumberOfAcquisitionsInMemory();
                    return (true);
                case SensorProperties.PerformAcquisitionFromMemory :
                    propertyValue = s_dorlatraManager.GetPerformAcquisitionFromMemory();
                    return(true) ;
                case SensorProperties.DorlatraChannel:
                    // This returns the raw channel value, which for FSW sensors is a character
                    // code.
                    propertyValue = m_connectionInfoDORLATRA.GetChannel() ;
                    return(true) ;
	            // This maps the acquisition type to the index that SetProperty(Mode) accepts. It
	            // runs 0 to 5 in the same order, and -1 for any other type.
	            case SensorProperties.Mode:
		            if (s_dorlatraManager.GetAcquisitionType() == Solbevel.DaqSysInterface.ImuAcqType.Fused9xData_71Hz)
		            { //if
			            propertyValue = 0;
		            }//if
		            else if (s_dorlatraManager.GetAcquisitionType() == Solbevel.DaqSysInterface.ImuAcqType.Fused9xData_142Hz)
		            { //if
			            propertyValue = 1;
		            }//if
		            else if (s_dorlatraManager.GetAcquisitionType() == Solbevel.DaqSysInterface.ImuAcqType.Fused6xData_142Hz)
		            { //if
			            propertyValue = 2;
		            }//if
		            else if (s_dorlatraManager.GetAcquisitionType() == Solbevel.DaqSysInterface.ImuAcqType.Fused6xData_284Hz)
		            { //if
			            propertyValue = 3;
		            }//if
		            else if (s_dorlatraManager.GetAcquisitionType() == Solbevel.DaqSysInterface.ImuAcqType.Mixed6xData_142Hz)
		            { //if
			            propertyValue = 4;
		            }//if
		            else if (s_dorlatraManager.GetAcquisitionType() == Solbevel.DaqSysInterface.ImuAcqType.RawData)
		            { //if
			            propertyValue = 5;
		            }//if
		            else
		            { //if
			            propertyValue = (-1);				
		            }//if
		            return(true);
            }//switch
            propertyValue = 0;
            return(false) ;
        }//function

        //! @brief 
        //! Return a sensor property
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks whether the sensor is connected
        //!
        //! @param property : enumeration of the wanted property
        //! @param propertyValue : pointer to the variable to be filled
        //!
        //! @return 
        //! - false      : never true
        public override bool GetProperty(SensorProperties property,out double propertyValue)
        { //function
            if (IsConnected())
            { //if
            }//if
            propertyValue  = 0;
            return(false) ;
        }//function
        //! @brief 
        //! Return a sensor property
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks whether the sensor is connected
        //! -  and select something to return.
        //! - Nom to know its friendly name
        //! - Fmw is not relevant
        //! - Add not relevant but could be in the future versions
        //!
        //! @param property : enumeration of the wanted property
        //! @param propertyValue : pointer to the variable to be filled
        //!
        //! @return 
        //! - true      : property has been found (and variable filled).
        //! - false     : property has NOT been found.
        public override bool GetProperty(SensorProperties property, out string propertyValue)
        { //function
            if (!IsConnected())
            { //if
                propertyValue = null;
                return(false) ;
            }//if
            switch(property)
            { // switch property
                case SensorProperties.FriendlyName :
                    // The name is looked up by channel in the shared configuration.
                    propertyValue = DorlatraConfigData.GetDorlatraSensorFriendlyName(m_connectionInfoDORLATRA.GetChannel());
                    return(true);
                case SensorProperties.SerialNumber:
                    propertyValue = "TODO SN on channel #" + m_connectionInfoDORLATRA.GetChannel().ToString("D2");
                    return(true);
                case SensorProperties.FirmwareVersion:
                    propertyValue = "TODO SN version on channel #" + m_connectionInfoDORLATRA.GetChannel().ToString("D2");
                    return(true);
                default :
                    // Unknown properties return an empty string, whereas a sensor that is not
                    // connected returns null.
                    propertyValue = "" ;
                    return(false);
            }//switch
        }//function

        public override bool SetProperty(SensorProperties property, bool propertyValue)
        {
            //No writable properties
            if (IsConnected())
            {

            }
            return(false) ;
        }

        //! @brief 
        //! Set a property value
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks whether the sensor is connected
        //! - and select the desired property to configure with the right value.
        //! - Memory indicates that we switch acquisition mode
        //! - Mode indicates that we change acquisition type (freq...) with in the manager
        //!
        //! @param property : enumeration of the wanted property
        //! @param propertyValue : new value to be applied
        //!
        //! @return 
        //! - true      : property has been reached and new value applied.
        //! - false     : property has NOT been found.
        public override bool SetProperty(SensorProperties property, int propertyValue)
        { //function
            if (!IsConnected())
            { //if
                return (false);
            }//if
            int tPreviousIntVal = 0;
            switch(property)
            { // switch property
                // Memory commands go to the shared manager and affect every Dorlatra sensor on it.
                case SensorProperties.PerformAcquisitionFromMemory :
                    s_dorlatraManager.PerformAcquisitionFromMemory(propertyValue);
                    break;
                case SensorProperties.CleanAcquisitionFromMemory:
                    s_dorlatraManager.CleanAcquisitionFromMemory(propertyValue);
                   break;
                case SensorProperties.FormatMemory:
                    s_dorlatraManager.FormatMemory(propertyValue);
                    break;
                case SensorProperties.Mode :
                    {
                    // Reads the current mode index first, so an unchanged value returns true
                    // without reconfiguring the manager.
                    this.GetProperty(property, out tPreviousIntVal);
                    if (tPreviousIntVal != propertyValue)
                    { //if
                        // The index order must match the mapping in GetProperty(Mode), from 0 for
                        // 71 Hz fusion up to 5 for the converted fusion output.
                        if (propertyValue == 0)
                        {
                            s_dorlatraManager.ChangeAcquisitionType(Solbevel.DaqSysInterface.ImuAcqType.Fused9xData_71Hz);
                        }
                        else if (propertyValue == 1)
                        {
                            s_dorlatraManager.ChangeAcquisitionType(Solbevel.DaqSysInterface.ImuAcqType.Fused9xData_142Hz);
                        }
                        else if (propertyValue == 2)
                        {
                            s_dorlatraManager.ChangeAcquisitionType(Solbevel.DaqSysInterface.ImuAcqType.Fused6xData_142Hz);
                        }
                        else if (propertyValue == 3)
                        {
                            s_dorlatraManager.ChangeAcquisitionType(Solbevel.DaqSysInterface.ImuAcqType.Fused6xData_284Hz);
                        }
                        else if (propertyValue == 4)
                        {
                            s_dorlatraManager.ChangeAcquisitionType(Solbevel.DaqSysInterface.ImuAcqType.Mixed6xData_142Hz);
                        }
                        else if (propertyValue == 5)
                        {
                            s_dorlatraManager.ChangeAcquisitionType(Solbevel.DaqSysInterface.ImuAcqType.RawData);
                        }
                        else
                        {// new type which is not available
                            // An out-of-range index leaves the current mode untouched.
                            return (false);
                        }//else
                    }//if
                    // The new type only affects GetAcquisitionFreq and the collector choice when
                    // StartAcquisition runs next.
                    return(true);
				    }
                default :
                    // Properties not listed are reported as not handled.
                    return (false);
            }//switch
            return (true) ;
        }//function

        //! @brief 
        //! Set a property
        //!
        //! @function
        //!	Data model :
        //! \par 
        //! - This function checks whether the sensor is connected 
        //! - if yes, it does NOTHING as the Dorlatra is read only !
        //!
        //! @param property : enumeration of the wanted property
        //! @param propertyValue : new value to be applied
        //!
        //! @return 
        //! - false      : Always
        public override bool SetProperty(SensorProperties property, double propertyValue)
        { //function
            if (IsConnected())
            { //if
            }//if
            return(false) ;
        }//function
        public override bool SetProperty(SensorProperties property, string propertyValue)
        { //function
            if (!IsConnected())
            { //if
                return(false) ;
            }//if
            if (IsConnected())
            { //if
            }//if
            return(false) ;
        }//function
        

    }//class
}
