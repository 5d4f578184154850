/*
 * Delays a stream of values by a fixed number of reads. WriteData only records a pending value.
 * Each ReadData returns the last buffer element, shifts the rest up one place and puts the pending
 * value at index 0, or INVALID_DATA if none came. Both methods use the same lock.
 */
using System;

namespace Solbevel.DaqSys
{
    class DataFifo
    {
        const double INVALID_DATA = -1000000.0;

        readonly double[] _buffer;
        readonly int _bufferSize;

        /// <summary>
        /// Only one value is pending at a time, so repeated writes between reads keep just the
        /// last.
        /// </summary>
        double _newData;
        bool _newDataAvailable;

        readonly Object _bufferAccessCodeLocher = new Object();
        
        internal DataFifo(int bufferSize)
        {
            _bufferSize = bufferSize;
            _buffer = new double[_bufferSize];

            // init
            for (int i = 0; i < _bufferSize; ++i)
            {
                _buffer[i] =  INVALID_DATA;
            }

            _newData = 0.0;
            // True so the first read feeds in 0.0: with bufferSize 3, reads one to three return
            // INVALID_DATA and read four returns 0.0.
            _newDataAvailable = true;
        }

        internal void WriteData(double newData)
        {
            lock (_bufferAccessCodeLocher)
            {
                _newData = newData;
                _newDataAvailable = true;
            }
        }

        internal double ReadData()
        {
            double outData;

            lock (_bufferAccessCodeLocher)
            {
                outData = _buffer[_bufferSize - 1];


                for (int i = _bufferSize - 1; i > 0; --i)
                {
                    _buffer[i] = _buffer[i - 1];
                }

                if (_newDataAvailable)
                {
                    _buffer[0] = _newData;
                    _newDataAvailable = false;
                }
                else
                {
                    _buffer[0] = INVALID_DATA;
                }
            }

            return outData;
        }

        internal void Clear()
        {
            // init
            for (int i = 0; i <_bufferSize; ++i)
            {
                _buffer[i] = INVALID_DATA;
            }
            _newData = 0.0;
            _newDataAvailable = true;
        }
    }
}
