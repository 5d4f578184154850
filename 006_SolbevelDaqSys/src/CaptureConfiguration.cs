/*
 * Holds one set of capture settings: sampling rate, external trigger options, per-transducer
 * enable flags and thresholds for two foot switches, the foot switch protocol and the IMU
 * acquisition type. The constructor creates the four transducer objects, and Copy writes values
 * into those existing objects member by member instead of replacing them. After Copy, this
 * instance does not take over any of the source's transducer objects, so later changes to the
 * source's transducer objects do not reach this one. FootSwChannelsEncoder reads the protocol,
 * flags and thresholds from such a configuration.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    public class CaptureConfiguration : ICaptureConfiguration
    {
        #region Constructor
        /// <summary>
        /// The four transducer properties have to be non-null before Copy runs, because Copy
        /// assigns into their members. If one of them is set to null through its public setter,
        /// Copy throws NullReferenceException.
        /// </summary>
        public CaptureConfiguration()
        {
            FootSwATransducerEnabled = new FootSwTransducerEnabled();
            FootSwBTransducerEnabled = new FootSwTransducerEnabled();

            FootSwATransducerThreshold = new FootSwTransducerThreshold();
            FootSwBTransducerThreshold = new FootSwTransducerThreshold();
        }
        #endregion

        #region Public members
        #region ICaptureConfiguration interface implementation
        public SamplingRate SamplingRate { get; set; }
        public bool ExternalTriggerEnabled { get; set; }
        public int ExternalTriggerActiveLevel { get; set; }
        public IFootSwTransducerEnabled FootSwATransducerEnabled { get; set; }
        public IFootSwTransducerEnabled FootSwBTransducerEnabled { get; set; }
        public IFootSwTransducerThreshold FootSwATransducerThreshold { get; set; }
        public IFootSwTransducerThreshold FootSwBTransducerThreshold { get; set; }
        public FootSwProtocol FootSwProtocol { get; set; }
        public ImuAcqType IMU_AcqType { get; set; }
        #endregion

        #region Public methods
        /// <summary>
        /// source and its four transducer objects must be non-null. Scalar properties are assigned
        /// directly. For each transducer group, T_1, T_5, T_A and T_T are copied one by one into
        /// this instance's own objects.
        /// </summary>
        public void Copy(ICaptureConfiguration source)
        {
            SamplingRate = source.SamplingRate;
            ExternalTriggerEnabled = source.ExternalTriggerEnabled;
            ExternalTriggerActiveLevel = source.ExternalTriggerActiveLevel;
            FootSwATransducerEnabled.T_1 = source.FootSwATransducerEnabled.T_1;
            FootSwATransducerEnabled.T_5 = source.FootSwATransducerEnabled.T_5;
            FootSwATransducerEnabled.T_A = source.FootSwATransducerEnabled.T_A;
            FootSwATransducerEnabled.T_T = source.FootSwATransducerEnabled.T_T;
            FootSwBTransducerEnabled.T_1 = source.FootSwBTransducerEnabled.T_1;
            FootSwBTransducerEnabled.T_5 = source.FootSwBTransducerEnabled.T_5;
            FootSwBTransducerEnabled.T_A = source.FootSwBTransducerEnabled.T_A;
            FootSwBTransducerEnabled.T_T = source.FootSwBTransducerEnabled.T_T;
            FootSwATransducerThreshold.T_1 = source.FootSwATransducerThreshold.T_1;
            FootSwATransducerThreshold.T_5 = source.FootSwATransducerThreshold.T_5;
            FootSwATransducerThreshold.T_A = source.FootSwATransducerThreshold.T_A;
            FootSwATransducerThreshold.T_T = source.FootSwATransducerThreshold.T_T;
            FootSwBTransducerThreshold.T_1 = source.FootSwBTransducerThreshold.T_1;
            FootSwBTransducerThreshold.T_5 = source.FootSwBTransducerThreshold.T_5;
            FootSwBTransducerThreshold.T_A = source.FootSwBTransducerThreshold.T_A;
            FootSwBTransducerThreshold.T_T = source.FootSwBTransducerThreshold.T_T;
            FootSwProtocol = source.FootSwProtocol;
            IMU_AcqType = source.IMU_AcqType;
        }
        #endregion

        #endregion
    }
}
