using System;

using Solbevel.DaqSysInterface;

namespace EvroLin
{
    //
    // AcquisitionVars class
    //
    internal class AcquisitionVars
    {
        /// <summary>
        /// Resets the sample step and sample period.
        /// </summary>
        public AcquisitionVars()
        {
            // Se reinician los valores
            m_sampleStep = 0;
            m_samplePeriod = 0.0;
        }

        //
        // members
        //
        public int m_sampleStep;
        public double m_samplePeriod;
    }
    //
    // DorlatraTimedDataArrivedEventArgsBase class
    //
    internal class DorlatraTimedDataArrivedEventArgsBase : EventArgs
    {
        /// <summary>
        /// Time of the first packet; set when online capture starts.
        /// </summary>
        public double               m_timeOfFirstPacket;
        //time 0.0 //to be initialized when start online capture
        // Preiodo de timpo de muestreo del senserr
        public AcquisitionVars      m_acquisitionVars; 
    }
    internal class DorlatraTimedDataArrivedEventArgs : DorlatraTimedDataArrivedEventArgsBase
    {
        public DataAvailableEventArgs m_dorlatraData;
    }
    internal class DorlatraTimedDataArrivedSensorMemoryEventArgs : DorlatraTimedDataArrivedEventArgsBase
    {
        public Solbevel.DaqSysInterface.SensorMemoryDataAvailableEventArgs m_dorlatraSensorMemoryData;
    }

    //
    // DorlatraEventHandlerCaller
    //
    internal class DorlatraEventHandlerCaller
    {
        //
        // public event and method
        //
        public event EventHandler<DorlatraTimedDataArrivedEventArgs> NewDorlatraDataArrived;
        //
        // DorlatraTimedDataArrivedEventArgs << EventArgs
        //
        public void CallEventHandler(DorlatraTimedDataArrivedEventArgs eventArgs)
        {
            // Throws if no handler is subscribed, because the event is invoked without a null
            // check.
            NewDorlatraDataArrived(this, eventArgs);
        }
    }
    internal class DorlatraSensorMemoryEventHandlerCaller
    {
        //
        // public event and method
        //
        public event EventHandler<DorlatraTimedDataArrivedSensorMemoryEventArgs> NewDorlatraDataArrived;
        //
        // DorlatraTimedDataArrivedSensorMemoryEventArgs << EventArgs
        //
        public void CallEventHandler(DorlatraTimedDataArrivedSensorMemoryEventArgs eventArgs)
        {
            // Same as DorlatraEventHandlerCaller: throws when there are no subscribers.
            NewDorlatraDataArrived(this, eventArgs);
        }
    }
}
