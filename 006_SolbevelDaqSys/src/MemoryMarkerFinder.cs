/*
 * Watches a stream of 16-bit words for a fixed five-word marker. InsertNewValue keeps the last
 * five words in one static window shared by all callers and reports when it equals the key. Clear
 * empties that window before a new stream is scanned.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    static internal class MemoryMarkerFinder
    {
        const int SEQUENCE_LEN = 5;

        static readonly ushort[] _sequenceKey;
        static readonly ushort[] _sequence;

        static MemoryMarkerFinder()
        {
            _sequence = new ushort[SEQUENCE_LEN];
            _sequenceKey = new ushort[SEQUENCE_LEN];

            for (int i = 0; i < SEQUENCE_LEN; ++i)
            {
                _sequence[i] = 0;
                _sequenceKey[i] = 0;
            }

            _sequenceKey[0] = 0xFFFF;
            _sequenceKey[1] = 0xce31;
            _sequenceKey[2] = 0xde21;
            _sequenceKey[3] = 0xee11;
            _sequenceKey[4] = 0xfe01;
        }

        static internal void Clear()
        {
            for (int i = 0; i < SEQUENCE_LEN; ++i)
            {
                _sequence[i] = 0;
            }
        }
            
        /// <summary>
        /// Index 0 holds the newest word, so it returns true on the word that completes the stream
        /// order 0xfe01, 0xee11, 0xde21, 0xce31, 0xFFFF; no key word is zero, so a match needs five
        /// inserts after Clear.
        /// </summary>
        static internal bool InsertNewValue(ushort value)
        {
            bool isEqu = true;

            _sequence[4] = _sequence[3];
            _sequence[3] = _sequence[2];
            _sequence[2] = _sequence[1];
            _sequence[1] = _sequence[0];
            _sequence[0] = value;


            for (int n = 0; n < SEQUENCE_LEN; ++n)
            {
                if (_sequence[n] != _sequenceKey[n])
                {
                    isEqu = false;
                }
            }

            return isEqu;
        }
    }
}
