/*
 * Keeps one ring buffer per sensor data type, each sized to hold a fixed number of seconds of
 * samples at that type's rate, and raises NewDataArrived after each stored sample. AddBuffer must
 * register a type before AddData, GetData or GetLastData use it, because every lookup goes through
 * a Type-to-index dictionary and the exact runtime type of the sample selects the buffer. AddData
 * copies the sample into a preallocated slot and reports the running sample counter, not the slot
 * position. Readers pass that counter back to GetData, which wraps it onto the buffer.
 * ResetStorage drops every buffer and registration at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvroLin
{
    //====================================================================================================
    public class DataArrivedEventArgs : EventArgs
    {
        /// <summary>
        /// Runtime type of the stored sample, which is the key that selects its buffer in
        /// DataStorage.
        /// </summary>
        public Type type { get; private set; }
        /// <summary>
        /// Running counter value that AddData returned for this sample; pass it to
        /// DataStorage.GetData to read the sample back.
        /// </summary>
        public int index { get; private set; }

        public DataArrivedEventArgs(Type _type, int _index)
        {
            type = _type;
            index = _index;
        }
    }

    //====================================================================================================
    public class DataStorage
    {
        /// <summary>
        /// Seconds of history that each buffer created by AddBuffer must hold; it is set only in
        /// the constructor.
        /// </summary>
        public long m_nSecondsToStore { get; private set; }

        /// <summary>
        /// Buffers in the order they were registered; a buffer's position in this list is the value
        /// stored for its type in m_typeIndexDictionary.
        /// </summary>
        private List<RingBuffer_Base> m_allBuffers;
        /// <summary>
        /// Maps each registered sample type to its buffer's position in m_allBuffers;
        /// Dictionary.Add throws ArgumentException if the same type is registered twice.
        /// </summary>
        private Dictionary<Type, int> m_typeIndexDictionary;

        //====================================================================================================================== 
        //====================================================================================================================== 
        public event EventHandler<DataArrivedEventArgs> NewDataArrived = null;

        //====================================================================================================================== 
        //====================================================================================================================== 
        public DataStorage(int nSecondsToStore)
        {
            m_nSecondsToStore = nSecondsToStore;

            // Creates the empty list and dictionary; without this call AddBuffer would dereference
            // null containers.
            ResetStorage();
        }
        //====================================================================================================================== 
        //====================================================================================================================== 
        public void ResetStorage()
        {
            // Replaces both containers, so previously stored samples are dropped and every type
            // must be registered again with AddBuffer.
            m_allBuffers = new List<RingBuffer_Base>();
            m_typeIndexDictionary = new Dictionary<Type, int>();
        }
        //====================================================================================================================== 
        //====================================================================================================================== 
        public void AddBuffer(Type type,double freq)
        {

            // The sample count is truncated, plus one slot. For example, 10 s at 100 Hz gives 1001
            // slots, and a frequency of 0 gives 1 slot.
            int size = ((int)(m_nSecondsToStore * freq)) + 1;
            // Rounds the size up to a power of two. For 1001 slots, log2 is about 9.97 and the
            // ceiling is 10, so a 1024-slot masked buffer is used. Once the exponent reaches 18
            // (sizes above about 131072), an exact-size buffer that uses modulo indexing is
            // created instead.
            double log2 = Math.Log((double)size) / Math.Log(2);
            int power = System.Convert.ToInt32(Math.Ceiling(log2));
            
            if (power < 18)
                m_allBuffers.Add(new RingBuffer_PowerOfTwo(type, 1 << power));
            else
                m_allBuffers.Add(new RingBuffer(type, size));

            // The type maps to the buffer that was just appended, which is the last entry in the
            // list.
            m_typeIndexDictionary.Add(type, m_allBuffers.Count - 1);
        }

        //====================================================================================================================== 
        //====================================================================================================================== 
        public void AddData(SensorData data)
        {
            // store data
            int new_data_index;
            // The buffer is chosen by data.GetType(), so a subclass instance does not fall back to
            // its base type's buffer. An unregistered type throws KeyNotFoundException before
            // anything is stored.
            new_data_index = RingBufferOfData(data).AddData(data);

            // send event
            if (NewDataArrived != null)
            {
                // Carries the sample's runtime type and the counter value that AddData returned,
                // which a handler can pass to GetData.
                DataArrivedEventArgs eventArgs = new DataArrivedEventArgs(data.GetType(), new_data_index);
                // Handlers run synchronously on the thread that called AddData, after the buffer
                // lock has been released.
                NewDataArrived(this, eventArgs);
            }
        }

        //====================================================================================================================== 
        //====================================================================================================================== 
        int IndexBufferOfType(Type type)
        {
            // Throws KeyNotFoundException for a type that was never passed to AddBuffer.
            return m_typeIndexDictionary[type];
        }
        //====================================================================================================================== 
        //====================================================================================================================== 
        int IndexBufferOfData(SensorData data)
        {
            // Uses the exact runtime type, so the buffer is matched to the concrete sample class.
            return IndexBufferOfType(data.GetType());
        }
        //====================================================================================================================== 
        //====================================================================================================================== 
        RingBuffer_Base RingBufferOfType(Type type)
        {
            return m_allBuffers[IndexBufferOfType(type)];
        }
        //====================================================================================================================== 
        //====================================================================================================================== 
        RingBuffer_Base RingBufferOfData(SensorData data)
        {
            return m_allBuffers[IndexBufferOfData(data)];
        }

        //====================================================================================================================== 
        //====================================================================================================================== 
        public bool HasType(Type type)
        {
            // True as soon as the type is registered, even before any sample has arrived.
            return m_typeIndexDictionary.ContainsKey(type);
        }
        //====================================================================================================================== 
        //====================================================================================================================== 
        public bool HasData(Type type)
        {
            // A buffer that has never received a sample reports -1. An unregistered type throws
            // rather than returning false.
            return GetLastDataIndex(type) >= 0;
        }

        //====================================================================================================================== 
        //====================================================================================================================== 
        public bool HasDataFromEachType()
        {
            // The GPSData buffer is exempt from the check below. When GPSData is not registered,
            // gpsIndex becomes -1 and no buffer is exempt.
            int gpsIndex;
            if (!m_typeIndexDictionary.TryGetValue(typeof(GPSData), out gpsIndex))
            {
                gpsIndex = -1;
            }
            for (int i = 0; i < m_allBuffers.Count; ++i)
            {
                // A buffer with no samples reports -1 and fails the check unless it is the GPS
                // buffer. With no buffers registered the method returns true.
                if (m_allBuffers[i].GetLastDataIndex() < 0 && gpsIndex != i)
                    return false;
            }
            return true;
        }

        //====================================================================================================================== 
        //====================================================================================================================== 
        public decimal GetMaxStartingTimeForAllTypes()
        {
            // Starting at decimal.MinValue lets any buffer's time win. With no buffers,
            // decimal.MinValue itself is returned. Slot 0 holds the first sample only until its
            // buffer wraps, and before any sample it holds the default time of 0.
            decimal maxTime = decimal.MinValue;
            for (int i = 0; i < m_allBuffers.Count; ++i)
                maxTime = Math.Max(m_allBuffers[i].GetDataTime(0), maxTime);

            return maxTime;
        }

        //====================================================================================================================== 
        //====================================================================================================================== 
        public int GetLastDataIndex(Type type)
        {
            // Returns the counter of the newest sample, or -1 when the type's buffer is still
            // empty.
            return RingBufferOfType(type).GetLastDataIndex();
        }
        //====================================================================================================================== 
        //====================================================================================================================== 
        public int GetLastData(SensorData data)
        {
            // Copies the newest sample into the caller's object and returns its counter. When the
            // buffer is empty it returns -1 and leaves the object untouched.
            return RingBufferOfData(data).GetLastData(data);
        }
        //====================================================================================================================== 
        //====================================================================================================================== 
        public void GetData(int index, SensorData data)
        {
            // The index is a counter value from AddData or the event. If more samples than the
            // buffer length have arrived since then, the slot already holds a newer sample.
            RingBufferOfData(data).GetData(index, data);
        }
    }
}
