/*
 * Turns four raw samples from each of two foot switches into one short code per switch. Each
 * sample is first inverted against 255. Each enabled transducer whose inverted value is strictly
 * above its threshold then adds to the code in a way chosen by FootSwProtocol: FullFoot sets one
 * full-scale value, HalfFoot combines two parts, and QuarterFoot sums four distinct weights.
 * Switches A and B are handled by identical, independent blocks. The class keeps no state and
 * returns its results only through the out parameters.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    public static class FootSwChannelsEncoder
    {
        /// <summary>
        /// Every raw sample is subtracted from this value. A sample of 40 becomes 215 and a sample
        /// of 255 becomes 0, so a larger result means a smaller raw reading.
        /// </summary>
        private const short SENSOR_VREF = 255;

        /// <summary>
        /// FullFoot writes this value when any enabled transducer fires. HalfFoot and QuarterFoot
        /// reach the same total only when all of their parts fire.
        /// </summary>
        private const short PODO_ACTIVE_VALUE = 21845;

        /// <summary>
        /// Summands for QuarterFoot. Each active sensor adds its own value. With all four active
        /// the total is 11649 + 5827 + 2911 + 1458 = 21845, which equals PODO_ACTIVE_VALUE, so it
        /// stays inside short.
        /// </summary>
        private enum footSodyPodoValues : short
        {
            /// <summary>
            /// Each weight is larger than the sum of all smaller ones: 1458 + 2911 + 5827 = 10196
            /// &lt; 11649. Every combination of firing sensors therefore gives a different total,
            /// and the set of sensors can be recovered from the sum.
            /// </summary>
            BLTR = 11649,
            BRTR = 5827,
            BRTL = 2911,
            BLTL = 1458
        }

        /// <summary>
        /// In HalfFoot, 14582 + 7263 = 21845, so PODO and BAR together also reach the full-scale
        /// value.
        /// </summary>
        private enum footSodyPodoBarValues : short
        {
            PODO = 14582,
            BAR = 7263
        }

        /// <summary>
        /// Both arrays need at least four elements, read as index 0 for T_A, 1 for T_1, 2 for T_5
        /// and 3 for T_T. Shorter arrays throw IndexOutOfRangeException. captureConfiguration and
        /// its four transducer objects must be non-null. A switch with no enabled transducer above
        /// its threshold yields 0.
        /// </summary>
        public static void Encode(short[] footSwASamples, short[] footSwBSamples,
            out short footSwAEncodedData, out short footSwBEncodedData, ICaptureConfiguration captureConfiguration)
        {
            // The subtraction is done in int and cast back to short. With samples in 0..255 the
            // result is also 0..255; for example, raw 100 gives 155.
            short valueAT_A = (short)(SENSOR_VREF - footSwASamples[0]);
            short valueAT_1 = (short)(SENSOR_VREF - footSwASamples[1]);
            short valueAT_5 = (short)(SENSOR_VREF - footSwASamples[2]);
            short valueAT_T = (short)(SENSOR_VREF - footSwASamples[3]);

            // Switch B uses the same index order as switch A.
            short valueBT_A = (short)(SENSOR_VREF - footSwBSamples[0]);
            short valueBT_1 = (short)(SENSOR_VREF - footSwBSamples[1]);
            short valueBT_5 = (short)(SENSOR_VREF - footSwBSamples[2]);
            short valueBT_T = (short)(SENSOR_VREF - footSwBSamples[3]);

            // Out parameters must be assigned on every path. 0 is also the result when nothing
            // fires.
            footSwAEncodedData = 0;
            footSwBEncodedData = 0;

            // There is no default case, so any other FootSwProtocol value leaves both codes at 0.
            switch (captureConfiguration.FootSwProtocol)
            {
                // FullFoot is a plain OR: any enabled sensor above its threshold sets the whole value.
                // Repeated hits assign the same constant, so check order does not matter.
                case FootSwProtocol.FullFoot:
                    {
                        // The comparison is strict. An inverted value of 155 against a threshold
                        // of 155 does not fire, but 156 does.
                        if(captureConfiguration.FootSwATransducerEnabled.T_A)
                        {
                            if(valueAT_A > captureConfiguration.FootSwATransducerThreshold.T_A)
                            {
                                footSwAEncodedData = PODO_ACTIVE_VALUE;
                            }
                        }

                        if(captureConfiguration.FootSwATransducerEnabled.T_1)
                        {
                            if(valueAT_1 > captureConfiguration.FootSwATransducerThreshold.T_1)
                            {
                                footSwAEncodedData = PODO_ACTIVE_VALUE;
                            }
                        }

                        if(captureConfiguration.FootSwATransducerEnabled.T_5)
                        {
                            if(valueAT_5 > captureConfiguration.FootSwATransducerThreshold.T_5)
                            {
                                footSwAEncodedData = PODO_ACTIVE_VALUE;
                            }
                        }

                        if(captureConfiguration.FootSwATransducerEnabled.T_T)
                        {
                            if(valueAT_T > captureConfiguration.FootSwATransducerThreshold.T_T)
                            {
                                footSwAEncodedData = PODO_ACTIVE_VALUE;
                            }
                        }

                        // Mirrors the switch A block, but reads the B flags and thresholds and
                        // writes only footSwBEncodedData.
                        if (captureConfiguration.FootSwBTransducerEnabled.T_A)
                        {
                            if (valueBT_A > captureConfiguration.FootSwBTransducerThreshold.T_A)
                            {
                                footSwBEncodedData = PODO_ACTIVE_VALUE;
                            }
                        }

                        if (captureConfiguration.FootSwBTransducerEnabled.T_1)
                        {
                            if (valueBT_1 > captureConfiguration.FootSwBTransducerThreshold.T_1)
                            {
                                footSwBEncodedData = PODO_ACTIVE_VALUE;
                            }
                        }

                        if (captureConfiguration.FootSwBTransducerEnabled.T_5)
                        {
                            if (valueBT_5 > captureConfiguration.FootSwBTransducerThreshold.T_5)
                            {
                                footSwBEncodedData = PODO_ACTIVE_VALUE;
                            }
                        }

                        if (captureConfiguration.FootSwBTransducerEnabled.T_T)
                        {
                            if (valueBT_T > captureConfiguration.FootSwBTransducerThreshold.T_T)
                            {
                                footSwBEncodedData = PODO_ACTIVE_VALUE;
                            }
                        }
                        break;
                    }
                // T_A, T_1 and T_5 each assign PODO, so any number of them firing gives 14582. T_T
                // adds BAR to whatever is already there. T_T alone gives 7263, and T_T with any of
                // the others gives 21845.
                case FootSwProtocol.HalfFoot:
                    {
                        if(captureConfiguration.FootSwATransducerEnabled.T_A)
                        {
                            if(valueAT_A > captureConfiguration.FootSwATransducerThreshold.T_A)
                            {
                                footSwAEncodedData = (short) footSodyPodoBarValues.PODO;
                            }
                        }
                        
                        if(captureConfiguration.FootSwATransducerEnabled.T_1)
                        {
                            if(valueAT_1 > captureConfiguration.FootSwATransducerThreshold.T_1)
                            {
                                footSwAEncodedData = (short) footSodyPodoBarValues.PODO;
                            }
                        }
                        
                        if(captureConfiguration.FootSwATransducerEnabled.T_5)
                        {
                            if(valueAT_5 > captureConfiguration.FootSwATransducerThreshold.T_5)
                            {
                                footSwAEncodedData = (short) footSodyPodoBarValues.PODO;
                            }
                        }
                        
                        // This check must stay after the three PODO checks. It adds to the current
                        // value, and a PODO assignment made after it would overwrite the BAR
                        // share.
                        if(captureConfiguration.FootSwATransducerEnabled.T_T)
                        {
                            if(valueAT_T > captureConfiguration.FootSwATransducerThreshold.T_T)
                            {
                                footSwAEncodedData = (short) (footSwAEncodedData + (short) footSodyPodoBarValues.BAR);
                            }
                        }

                        // Same HalfFoot scheme for switch B.
                        if (captureConfiguration.FootSwBTransducerEnabled.T_A)
                        {
                            if (valueBT_A > captureConfiguration.FootSwBTransducerThreshold.T_A)
                            {
                                footSwBEncodedData = (short)footSodyPodoBarValues.PODO;
                            }
                        }

                        if (captureConfiguration.FootSwBTransducerEnabled.T_1)
                        {
                            if (valueBT_1 > captureConfiguration.FootSwBTransducerThreshold.T_1)
                            {
                                footSwBEncodedData = (short)footSodyPodoBarValues.PODO;
                            }
                        }

                        if (captureConfiguration.FootSwBTransducerEnabled.T_5)
                        {
                            if (valueBT_5 > captureConfiguration.FootSwBTransducerThreshold.T_5)
                            {
                                footSwBEncodedData = (short)footSodyPodoBarValues.PODO;
                            }
                        }

                        if (captureConfiguration.FootSwBTransducerEnabled.T_T)
                        {
                            if (valueBT_T > captureConfiguration.FootSwBTransducerThreshold.T_T)
                            {
                                footSwBEncodedData = (short)(footSwBEncodedData + (short)footSodyPodoBarValues.BAR);
                            }
                        }
                        break;
                    }
                // Each enabled transducer that fires adds its own weight, so the order of the
                // checks does not matter. For example, T_A and T_5 firing give 11649 + 2911 =
                // 14560.
                case FootSwProtocol.QuarterFoot:
                    {
                        if(captureConfiguration.FootSwATransducerEnabled.T_A)
                        {
                            if(valueAT_A > captureConfiguration.FootSwATransducerThreshold.T_A)
                            {
                                footSwAEncodedData = (short) (footSwAEncodedData + (short) footSodyPodoValues.BLTR);
                            }
                        }

                        if(captureConfiguration.FootSwATransducerEnabled.T_1)
                        {
                            if(valueAT_1 > captureConfiguration.FootSwATransducerThreshold.T_1)
                            {
                                footSwAEncodedData = (short) (footSwAEncodedData + (short) footSodyPodoValues.BRTR);
                            }
                        }

                        if(captureConfiguration.FootSwATransducerEnabled.T_5)
                        {
                            if(valueAT_5 > captureConfiguration.FootSwATransducerThreshold.T_5)
                            {
                                footSwAEncodedData = (short) (footSwAEncodedData + (short) footSodyPodoValues.BRTL);
                            }
                        }

                        if(captureConfiguration.FootSwATransducerEnabled.T_T)
                        {
                            if(valueAT_T > captureConfiguration.FootSwATransducerThreshold.T_T)
                            {
                                footSwAEncodedData = (short) (footSwAEncodedData + (short) footSodyPodoValues.BLTL);
                            }
                        }

                        // Switch B adds the same weight per index as switch A.
                        if (captureConfiguration.FootSwBTransducerEnabled.T_A)
                        {
                            if (valueBT_A > captureConfiguration.FootSwBTransducerThreshold.T_A)
                            {
                                footSwBEncodedData = (short)(footSwBEncodedData + (short)footSodyPodoValues.BLTR);
                            }
                        }

                        if (captureConfiguration.FootSwBTransducerEnabled.T_1)
                        {
                            if (valueBT_1 > captureConfiguration.FootSwBTransducerThreshold.T_1)
                            {
                                footSwBEncodedData = (short)(footSwBEncodedData + (short)footSodyPodoValues.BRTR);
                            }
                        }

                        if (captureConfiguration.FootSwBTransducerEnabled.T_5)
                        {
                            if (valueBT_5 > captureConfiguration.FootSwBTransducerThreshold.T_5)
                            {
                                footSwBEncodedData = (short)(footSwBEncodedData + (short)footSodyPodoValues.BRTL);
                            }
                        }

                        if (captureConfiguration.FootSwBTransducerEnabled.T_T)
                        {
                            if (valueBT_T > captureConfiguration.FootSwBTransducerThreshold.T_T)
                            {
                                footSwBEncodedData = (short)(footSwBEncodedData + (short)footSodyPodoValues.BLTL);
                            }
                        }
                        break;
                    }
            }
        }
    }
}
