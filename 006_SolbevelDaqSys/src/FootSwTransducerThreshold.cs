/*
 * Carries four threshold values for the IFootSwTransducerThreshold interface as plain settable
 * properties, with no range checks and 0.0 until set.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    public class FootSwTransducerThreshold : IFootSwTransducerThreshold
    {
        public double T_A
        {
            get;
            set;
        }

        public double T_1
        {
            get;
            set;
        }

        public double T_5
        {
            get;
            set;
        }

        public double T_T
        {
            get;
            set;
        }
    }
}
