/*
 * Ring buffer of any length, mapping the running sample counter to a slot with modulo. Every
 * access locks the slot list, so a writer thread and reader threads never see a half-copied
 * sample.
 */
using System;

namespace EvroLin
{
    internal class RingBuffer : RingBuffer_Base
    {
        public RingBuffer(Type type,int bufferLength)
        {
            ResetBuffer(type,bufferLength);
        }

        public override int AddData(SensorData data)
        {
            int retval;
            lock (m_buffer)
            {
                // For example, with 1001 slots counter 1001 lands in slot 0 and overwrites the
                // oldest sample. The sample is copied into the preallocated object, so no
                // allocation happens per sample.
                m_buffer[m_counter % m_bufferSize].Copy(data);
                // Returns the counter value before the increment, which is the identifier that
                // callers later pass to GetData.
                retval = m_counter;
                m_counter++;
            }
            return retval;
        }

        public override void GetData(int index, SensorData retval)
        {
            lock (m_buffer)
            {
                // Any counter value maps onto a slot. If the sample has already been overwritten,
                // a newer sample is returned instead.
                retval.Copy(m_buffer[index % m_bufferSize]);
            }
        }

        public override decimal GetDataTime(int index)
        {
            decimal t;
            lock (m_buffer)
            {
                t = m_buffer[index % m_bufferSize].time;
            }
            return t;
        }

        public override int GetLastData(SensorData retval)
        {
            int index = -1;
            lock (m_buffer)
            {
                if (m_counter > 0)
                {
                    index = m_counter - 1;
                    // The newest sample is at counter minus one, wrapped onto the slots.
                    retval.Copy(m_buffer[index % m_bufferSize]);
                }
            }
            return index;
        }
    }
}
