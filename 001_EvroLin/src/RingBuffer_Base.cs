/*
 * Shared state and locking for ring buffers: a list of preallocated sample objects of one type,
 * the slot count, and a counter of all samples ever added. Subclasses supply the mapping from
 * counter to slot. The list itself is the lock object, so ResetBuffer must run before any locking
 * method is called.
 */
using System;
using System.Collections.Generic;

namespace EvroLin
{
    //====================================================================================================
    //====================================================================================================
    internal abstract class RingBuffer_Base
    {
        /// <summary>
        /// Counts every sample added and is never wrapped. The newest sample has counter minus one,
        /// and 0 means empty.
        /// </summary>
        protected int m_counter=0;
        protected int m_bufferSize;
        protected List<SensorData> m_buffer;

        public RingBuffer_Base()
        {
            
        }

        /// <summary>
        /// Makes the buffer look empty while the slots keep their old contents.
        /// </summary>
        public void ResetCounter()
        {
            lock (m_buffer)
            {
                m_counter = 0;
            }
        }

        public int GetCounter()
        {
            int cnt;
            lock (m_buffer)
            {
                cnt = m_counter;
            }
            return cnt;
        }

        /// <summary>
        /// Also replaces the list that serves as the lock, so it should not run while other threads
        /// are using the buffer.
        /// </summary>
        public virtual void ResetBuffer(Type type,int bufferLength)
        {
            m_bufferSize = bufferLength;
            m_buffer = new List<SensorData>();
            for (int i = 0; i < m_bufferSize; ++i)
            {
                // Each slot is created through reflection, so the type needs a public
                // parameterless constructor and must derive from SensorData.
                m_buffer.Add(SensorData.CreateNewObjectOfType(type));
            }
        }

        public abstract int AddData(SensorData data);

        public abstract void GetData(int index, SensorData retval);
        public abstract decimal GetDataTime(int index);
        public abstract int GetLastData(SensorData retval);
        public int GetLastDataIndex()
        {
            int index = -1;
            lock (m_buffer)
            {
                // Gives -1 when nothing has been added yet, which callers treat as having no data.
                index = m_counter - 1;
            }
            return index;
        }
    }

    
}
