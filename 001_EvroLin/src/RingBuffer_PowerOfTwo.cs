/*
 * Ring buffer whose length must be a power of two. It maps the running counter to a slot with a
 * bit mask instead of modulo, and otherwise locks and copies the same way as the modulo variant.
 */
using System;

namespace EvroLin
{
    internal class RingBuffer_PowerOfTwo : RingBuffer_Base
    {
        /// <summary>
        /// The slot count minus one, used as a bit mask. For 1024 slots it is 1023 (binary ten
        /// ones).
        /// </summary>
        protected int m_bufferSize_1;

        public RingBuffer_PowerOfTwo(Type type,int bufferLength)
        {
            ResetBuffer(type,bufferLength);
        }

        public override void ResetBuffer(Type type,int bufferLength)
        {
            base.ResetBuffer(type,bufferLength);
            // The mask only covers every slot when bufferLength is a power of two, which is how
            // DataStorage.AddBuffer creates this class.
            m_bufferSize_1 = bufferLength - 1;
        }
        public override int AddData(SensorData data)
        {
            int retval;
            lock (m_buffer)
            {
                // For example, counter 1030 & 1023 gives slot 6, the same result as 1030 % 1024,
                // because the length is a power of two.
                m_buffer[m_counter & m_bufferSize_1].Copy(data);
                retval = m_counter;
                m_counter++;
            }
            return retval;
        }

        public override void GetData(int index, SensorData retval)
        {
            lock (m_buffer)
            {
                // Masking always yields a slot from 0 to length minus one, even for a negative
                // index.
                retval.Copy(m_buffer[index & m_bufferSize_1]);
            }
        }

        public override decimal GetDataTime(int index)
        {
            decimal t;
            lock (m_buffer)
            {
                t = m_buffer[index & m_bufferSize_1].time;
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
                    // The newest sample is at counter minus one, masked onto the slots.
                    retval.Copy(m_buffer[index & m_bufferSize_1]);
                }
            }
            return index;
        }
    }
}
