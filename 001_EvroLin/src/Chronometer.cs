/*
 * Measures elapsed time: Tic restarts the stopwatch from zero, and Toc stops it and returns the
 * elapsed seconds.
 */
using System.Diagnostics;

namespace EvroLin
{
    class Chronometer
    {
        private Stopwatch m_stopWatch;

        public Chronometer()
        {
            // initializes a new instance for the class
            this.m_stopWatch = new Stopwatch();
        }

        public void Tic()
        {
            m_stopWatch.Reset();
            this.m_stopWatch.Start();
        }

        public double Toc()
        {
            this.m_stopWatch.Stop();
            // Whole milliseconds are divided by 1000, so 1534 ms gives 1.534 s.
            return (double)((m_stopWatch.ElapsedMilliseconds) / 1000.0);
        }
    }
}
