/*
 * Runs a per-sensor orientation filter for up to 32 inertial sensors and manages the calibration
 * data it depends on. Each frame passed to madgwickFusionStep advances that sensor's
 * FusionParamsSingleSensor (quaternion, gyro bias, reference field) by one gradient-descent step,
 * and writes the axis-swapped result into the frame's q_raw. The magnetometer joins a step only
 * when the sensor is mag-calibrated, not excluded, and turning slower than a threshold.
 * Calibration runs as StartOfAlignmentAcquisition, repeated SetAlignmentAcquisitionFrame, then
 * EndOfAlignmentAcquisition, which either averages gyro readings into offsets or fits an ellipsoid
 * to magnetometer readings. Settings and calibrations live in one binary and two XML files in the
 * config folder. Initialize and PrepareForNewAcquisition reset all per-sensor state and reload
 * them, and only PrepareForNewAcquisition sets the step time, which is 0 until then, so
 * integration terms are multiplied by 0.
 */
using System;
using System.Collections.Generic;

// Use System.Diagnostics for debug prints
using System.Diagnostics; // Include debug library

using System.Globalization;		// for the convert function


using System.IO;				// for the 'Binary Format'


using System.Xml;				// for the xml reader


using System.Windows.Forms;
using System.IO.Ports;


using Accord;

using Accord.Math;
using Accord.Statistics;

using Accord.Math.Decompositions;


namespace MFusion_DLL
{
    /// <summary>
    /// Holds all per-sensor state in arrays of 32 entries indexed from 0;
    /// SetAlignmentAcquisitionFrame takes a 1-based sensor number, while madgwickFusionStep indexes
    /// the arrays directly with its argument.
    /// </summary>
    public class MadgwickFusion
    {

        /// <summary>
        /// Filter state for one sensor, carried from frame to frame. Its array fields are
        /// references, so a copy of the struct, such as the one passed by value to madgwick_mf_on,
        /// writes into the same arrays as the original.
        /// </summary>
        public struct FusionParamsSingleSensor
        {
            /// <summary>
            /// Estimated gyro bias in radians per second, grown each step by the bias-correction
            /// term and subtracted from the converted gyro rate.
            /// </summary>
            public double[] wbias;
            /// <summary>
            /// Reference earth field for the magnetometer objective: [0] is the horizontal and [2]
            /// the vertical component, recomputed from each new orientation in madgwick_mf_on; [1]
            /// is only set by Reset.
            /// </summary>
            public double[] v_mag;
            /// <summary>
            /// Current orientation quaternion, scalar first, normalised after every step and read
            /// back as the starting point of the next one.
            /// </summary>
            public double[] previous_next_quat;
            /// <summary>
            /// Set by Reset; the next frame only reinitialises the state and produces no
            /// orientation.
            /// </summary>
            public bool firstFrame;
            /// <summary>
            /// Gyro offset in the units of the raw gyro readings, subtracted from each frame before
            /// the filter; filled by calcOffsetCalibration, compensateOffsets_calculation or the
            /// gyr_of_* XML attributes.
            /// </summary>
            public double[] gyro_offset;
            /// <summary>
            /// Span from the lowest to the highest gyro sample per axis, set by
            /// calcOffsetCalibration.
            /// </summary>
            public double[] gyro_noisePeak2Peak;
            public double[] acc_offset;
            public double[] acc_noisePeak2Peak;
            public bool perform_fusion;
            /// <summary>
            /// Frame count that decides align mode through IsInAlignMode.
            /// </summary>
            public uint nProcessedFrames;
            /// <summary>
            /// True when the XML file marks the channel with use_mag="no"; such a sensor is fused
            /// without the magnetometer in every step.
            /// </summary>
            public bool exclude_mag_fusion;
            public double reference_dip_angle;
            public double reference_total_mag_value;

            /// <summary>
            /// Replaces every array with a fresh zeroed one, so values held before are dropped from
            /// this struct.
            /// </summary>
            public void Allocate()
            {
                wbias = new double[3];
                v_mag = new double[3];
                previous_next_quat = new double[4];

                gyro_offset = new double[3];
                gyro_noisePeak2Peak = new double[3];

                acc_offset = new double[3];
                acc_noisePeak2Peak = new double[3];
            }

            /// <summary>
            /// Starts the sensor at the identity quaternion with zero bias and a reference field
            /// along x.
            /// </summary>
            public void Reset()
            {
                Allocate();

                v_mag[0] = 1.0;
                v_mag[1] = 0.0;
                v_mag[2] = 0.0;
                wbias[0] = 0.0;
                wbias[1] = 0.0;
                wbias[2] = 0.0;

                gyro_offset[0] = 0.0;
                gyro_offset[1] = 0.0;
                gyro_offset[2] = 0.0;
                
                previous_next_quat[0] = 1.0;
                previous_next_quat[1] = 0.0;
                previous_next_quat[2] = 0.0;
                previous_next_quat[3] = 0.0;

                // The first frame calls Reset after incrementing, so this puts the count back to 0
                // and align mode is timed from the second frame.
                nProcessedFrames = 0;

                firstFrame = true;
                perform_fusion = true;
            }
        }

        /// <summary>
        /// One sample: gyro in degrees per second (the steps multiply by π/180), acc in any units
        /// since the filter normalises it, mag in the units the calibration was fitted in, and
        /// q_raw as the output quaternion.
        /// </summary>
        public struct SingleSensorFrameData
        {
            public double[] gyro;
            public double[] acc;
            public double[] mag;
            public float[] q_raw;

            /// <summary>
            /// The argument is not read. Unlike new SingleSensorFrameData(), which leaves every
            /// array null, this allocates zeroed vectors and an identity q_raw.
            /// </summary>
            public SingleSensorFrameData(int zero)
			{
				gyro = new double[3];
				acc = new double[3];
				mag = new double[3];

				q_raw = new float[4];

				gyro[0] = gyro[1] = gyro[2] = 0;
				acc[0] = acc[1] = acc[2] = 0;
				mag[0] = mag[1] = mag[2] = 0;

				q_raw[0] = 1;
				q_raw[1] = q_raw[2] = q_raw[3] = 0;
			}
        }

        /// <summary>
        /// Magnetometer correction from final_ellipsoid_fit: a reading m is corrected as (m −
        /// mag_T) multiplied by mag_X; outliners is the fraction, 0 to 1, of samples dropped before
        /// the fit.
        /// </summary>
        public struct CalibMagSensor
        {
            public double[,] mag_X;
            public double[] mag_T;  
            /// <summary>
            /// Gates magnetometer use in fusion; stored in the binary file as the double 1.0 or
            /// 0.0.
            /// </summary>
            public bool is_mag_calibrated;
            public double outliners;
        }

        /// <summary>
        /// Selects what EndOfAlignmentAcquisition computes from the collected frames.
        /// </summary>
        public enum CalibrationType
        {
            None,
            GyroOffset,
            MagnetometerCalibration
        }

        /// <summary>
        /// Set by StartOfAlignmentAcquisition and returned to None by EndOfAlignmentAcquisition.
        /// </summary>
        CalibrationType m_calibrationType = CalibrationType.None;
        /// <summary>
        /// Counts frames passed to SetAlignmentAcquisitionFrame across all sensors since the last
        /// start.
        /// </summary>
        int m_counter=0;

        /// <summary>
        /// Collected calibration frames, one list per sensor indexed by sensor number minus 1; only
        /// StartOfAlignmentAcquisition creates the lists, so they are null before it runs for mag
        /// or gyro calibration.
        /// </summary>
        System.Collections.Generic.List<SingleSensorFrameData>[] pointer_data_all_sensor = new System.Collections.Generic.List<SingleSensorFrameData>[32];

        /// <summary>
        /// Seconds per frame, 1/frequency from PrepareForNewAcquisition.
        /// </summary>
        double m_deltaT=0;

        /// <summary>
        /// Per-sensor magnetometer correction loaded by PopulateCalibMagSensor; a new fit from
        /// calcMagCalibration goes only to the file and reaches this array when the file is loaded
        /// again.
        /// </summary>
        CalibMagSensor[] m_calibMagSensor=null;

		/// <summary>
		/// Per-sensor filter state, rebuilt by ResetSingleSensorFusionsParams.
		/// </summary>
		FusionParamsSingleSensor[] m_fusionParamsSingleSensor=null;

        /// <summary>
        /// Filter settings shared by all sensors, set to defaults in Initialize and then
        /// overwritten from GeneralMFusionParameters.xml.
        /// </summary>
        public struct GeneralFusionParams
        {
            /// <summary>
            /// Angular-rate threshold in the gyro's units; at or above it the magnetometer is left
            /// out of the step.
            /// </summary>
            public double omega_use_mag;
            /// <summary>
            /// Gain in degrees used while in align mode; converted to radians and scaled by √(3/4)
            /// it becomes beta.
            /// </summary>
            public double gyroMeasError_align;
            public double gyroMeasError_normal;
			/// <summary>
			/// Bias-learning rate in degrees, turned into zeta the same way.
			/// </summary>
			public double gyroMeasDrift;

            /// <summary>
            /// Length of align mode, measured as processed frames times m_deltaT.
            /// </summary>
            public double alignFramesModeDurationInSecs;
        }
        GeneralFusionParams m_generalFusionParams;

        /// <summary>
        /// Several loops use the literal 32 instead of this field, so both must stay equal.
        /// </summary>
        int m_maxNumberOfSensors = 32;

        public struct SingleSensorData
        {
            //below a dynamic length parameter struct will store frames till move to period is finished
            public SingleSensorFrameData[] allFrames;
        }

        /// <summary>
        /// Folder holding MFusionCalib.bin and the two XML files; paths are built with a backslash
        /// separator.
        /// </summary>
        string m_configFolder;

        public bool IsNewAlignmentProcessAdvisable()
        {
            return false;
        }

        /// <summary>
        /// Tells the caller to stop collecting: in mag mode once any sensor holds more than 20000
        /// frames, in gyro mode once more than 2500 frames in total have arrived. Mag mode reads
        /// every list, so StartOfAlignmentAcquisition must have run first.
        /// </summary>
        public bool CancelAlignmentAcquisition()
        {
            switch (m_calibrationType)
            {
                case CalibrationType.MagnetometerCalibration:
                    for (int nS = 0; nS < 32; nS++)
                    {
                        if (pointer_data_all_sensor[nS].Count > 20000)
                        {
                            return true;
                        }
                    }
                    break;
                case CalibrationType.GyroOffset:
                    // m_counter is summed over all sensors, so with 10 sensors streaming equally
                    // this trips after about 250 frames each.
                    if (m_counter > 2500)
                    {
                        return true;
                    }
                    break;
                
            }
            return false;
        }

        /// <summary>
        /// Records the calibration kind and gives every sensor an empty list, dropping frames from
        /// an earlier run. For None no lists are created and any old ones stay. Returns true in
        /// every case.
        /// </summary>
        public bool StartOfAlignmentAcquisition(CalibrationType calibrationType)
        {
            m_calibrationType = calibrationType;

            switch (m_calibrationType)
            {
                case CalibrationType.MagnetometerCalibration:
                    {
                        for (int nS = 0; nS < m_maxNumberOfSensors; nS++)
                        {
                            pointer_data_all_sensor[nS] = new System.Collections.Generic.List<SingleSensorFrameData>();
                        }
                    }
                    break;
                case CalibrationType.GyroOffset:
                    {
                        for (int nS = 0; nS < m_maxNumberOfSensors; nS++)
                        {
                            pointer_data_all_sensor[nS] = new System.Collections.Generic.List<SingleSensorFrameData>();
                        }
                        m_counter = 0;
                    }
                    break;
                case CalibrationType.None:
                    m_counter = 0;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Stores a copy of the frame's gyro, acc and mag vectors, so later changes to the caller's
        /// arrays do not alter the buffer; q_raw is not copied and stays null in the stored frame.
        /// m_counter rises on every call, whichever sensor it is for.
        /// </summary>
        public void SetAlignmentAcquisitionFrame(int sensorNumber, ref SingleSensorFrameData newFrame)
        {
            m_counter++;

            SingleSensorFrameData tmpFrame = new SingleSensorFrameData();

            tmpFrame.acc = new double[3];
            tmpFrame.gyro = new double[3];
            tmpFrame.mag = new double[3];
            for (int i = 0; i < 3; i++)
            {
                tmpFrame.acc[i] = newFrame.acc[i];
                tmpFrame.gyro[i] = newFrame.gyro[i];
                tmpFrame.mag[i] = newFrame.mag[i];
            }
            // sensorNumber is 1-based here: sensor 1 goes to list 0.
            pointer_data_all_sensor[sensorNumber - 1].Add(tmpFrame);

        }


        /// <summary>
        /// Fits each sensor's collected magnetometer samples, writes all 32 results to
        /// MFusionCalib.bin and shows a per-sensor summary in a message box.
        /// </summary>
        private void calcMagCalibration()
        {
            int nSensors = m_maxNumberOfSensors;
            CalibMagSensor[] allSensorsCalib = new CalibMagSensor[nSensors];

            string statString = "";
            for (int nS = 0; nS < nSensors; nS++)
            {
                // Can be 0 for a sensor that sent no frames.
                int nSamples = pointer_data_all_sensor[nS].Count;

                double[,] allMagValues = new double[nSamples, 3];
                double checkSum = 0;

                for (int n = 0; n < nSamples; n++)
                {
                    allMagValues[n, 0] = pointer_data_all_sensor[nS][n].mag[0];
                    allMagValues[n, 1] = pointer_data_all_sensor[nS][n].mag[1];
                    allMagValues[n, 2] = pointer_data_all_sensor[nS][n].mag[2];
                    // A zero sum of all components, as with no samples or only zero readings,
                    // skips the fit and marks the sensor uncalibrated.
                    checkSum += allMagValues[n, 0] + allMagValues[n, 1] + allMagValues[n, 2];
                }
                CalibMagSensor calibMagSensor=new CalibMagSensor();
                if (checkSum != 0)
                {
                    // If the fit returns early because all samples are identical, calibMagSensor
                    // keeps its defaults: not calibrated, with null arrays, which
                    // write_magCalibrationParameters does not read since it writes zeros for
                    // uncalibrated sensors.
                    final_ellipsoid_fit(ref calibMagSensor, allMagValues);
                }
                else
                {
                    calibMagSensor.is_mag_calibrated = false;
                }

				// Increment our struct in the array

				ref CalibMagSensor s = ref allSensorsCalib[nS];
				s = calibMagSensor;

				// Add to string
                statString += "Sensor " + (nS + 1).ToString("00") + " Outliners: " + calibMagSensor.outliners.ToString("0.00%") + "    Calibration ok: " + calibMagSensor.is_mag_calibrated.ToString() + "\n";
	
            }
            /* Write it out normally ...*/
            string calibFile = m_configFolder + "\\MFusionCalib.bin";
            // The return value is not checked, and m_calibMagSensor is not updated here, so the
            // new fit is used only after PopulateCalibMagSensor runs again through Initialize or
            // PrepareForNewAcquisition. The status lines show outliners with the "0.00%" format,
            // so 0.0125 appears as 1.25%.
            write_magCalibrationParameters(calibFile, ref allSensorsCalib);

            /* Display feedback to user [ comment out if causing any GUI issues] */
            string headerString = "MAG Calibration values";
            // MessageBox.Show is modal, so EndOfAlignmentAcquisition does not return until the box
            // is closed.
            MessageBox.Show(statString, headerString, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

        }

        /// <summary>
        /// Sets each sensor's gyro_offset to the mean gyro reading per axis and gyro_noisePeak2Peak
        /// to the spread, in memory only; EndOfAlignmentAcquisition then writes the offsets to XML.
        /// Needs m_fusionParamsSingleSensor from Initialize.
        /// </summary>
        private void calcOffsetCalibration()
        {
            int nSensors = m_maxNumberOfSensors;

            double[] sumDiff = new double[3];
            double[] oppBound = new double[3];
            double[] oppIc = new double[3];
            double[] avgTot = new double[3];


            for (int nS = 0; nS < nSensors; nS++)
            {               
                int nSamples = pointer_data_all_sensor[nS].Count;

                int i, j;
                // The accumulators are shared across sensors, so they are zeroed for each one.
                for (i = 0; i < 3; i++)
                {
                    sumDiff[i] = 0;
                    oppBound[i] = 0;
                    oppIc[i] = 0;
                    avgTot[i] = 0;
                }
                //Calcolo lo spannometro
                for (j = 0; j < nSamples; j++)
                {

                    for (i = 0; i < 3; i++)
                    {
                        sumDiff[i] = sumDiff[i] + pointer_data_all_sensor[nS][j].gyro[i];
                        // Max and min start at 0 rather than at the first sample, so the range
                        // always includes 0: samples 0.2 and 0.5 give a max of 0.5, a min of 0 and
                        // a span of 0.5.
                        if (pointer_data_all_sensor[nS][j].gyro[i] > oppIc[i])
                        {
                            oppIc[i] = pointer_data_all_sensor[nS][j].gyro[i];
                        }
                        if (pointer_data_all_sensor[nS][j].gyro[i] < oppBound[i])
                        {
                            oppBound[i] = pointer_data_all_sensor[nS][j].gyro[i];
                        }
                    }

                }
                for (i = 0; i < 3; i++)
                {
                    avgTot[i] = oppIc[i] - oppBound[i];
                    m_fusionParamsSingleSensor[nS].gyro_noisePeak2Peak[i]=avgTot[i];
                }



                for (int n = 0; n < 3; n++)
                {
                    // With no samples this is 0/0, giving NaN; WriteSingleSensorFusionParameters
                    // then replaces NaN offsets with 0.
                    m_fusionParamsSingleSensor[nS].gyro_offset[n] = sumDiff[n] / nSamples;
                }

            }

        }

        /// <summary>
        /// Runs the computation for the kind chosen at start and returns to None; returns true in
        /// every case.
        /// </summary>
        public bool EndOfAlignmentAcquisition()
        {

            switch (m_calibrationType)
            {
                case CalibrationType.MagnetometerCalibration:
                    {
                        calcMagCalibration();
                    }
                    break;
                case CalibrationType.GyroOffset:
                    {
                        // Offsets are computed into memory first and then saved.
                        calcOffsetCalibration();
                        
                        // Rewrites the whole file for all 32 sensors from memory, including each
                        // sensor's use_mag flag.
                        string singleSensorFile=m_configFolder + "\\SingleSensorMFusionParameters.xml";
                        WriteSingleSensorFusionParameters(singleSensorFile);
						m_counter = 0;
                    }
                    break;
                case CalibrationType.None:
                    m_counter = 0;
                    break;
            }

            m_calibrationType = CalibrationType.None;

            return true;
        }


		// ------------------------------------------------------------------
        #region CONFIG - FILE - INITIALISE

        protected bool LoadConfigFiles()
        {
            /* Load MAG CalibrationFile first */
			string macCalFile = m_configFolder + "\\MFusionCalib.bin";
			// Loads in order mag calibration, general settings, then per-sensor settings; a
			// failure returns false at that point and leaves the later files unread. A missing
			// calibration file is not a failure: every sensor is then uncalibrated.
			if (!PopulateCalibMagSensor(macCalFile))
				return false;

            /* General Fusion Parameters */
            string generalFile = m_configFolder + "\\GeneralMFusionParameters.xml";
            // A missing file is created from the values already in m_generalFusionParams, which is
            // why Initialize sets the defaults before loading.
            if(!File.Exists(generalFile))
                WriteDefaultGeneralFusionParameters(generalFile);
			
            // A default file that could not be written is still missing, and the in-memory
            // defaults stay.
            if(!File.Exists(generalFile) || !ReadGeneralFusionParameters(generalFile))
                return false;


            /* Single Sensor Fusion Parameters */
            string singleSensorFile = m_configFolder + "\\SingleSensorMFusionParameters.xml";
            // The default per-sensor file has use_mag="yes" and no gyr_of_* attributes, so reading
            // it gives zero offsets.
            if (!File.Exists(singleSensorFile))
                WriteDefaultSingleSensorFusionParameters(singleSensorFile);

            if(!File.Exists(singleSensorFile) || !ReadSingleSensorFusionParameters(singleSensorFile))
                return false;

            return true;
        }

        /// <summary>
        /// Writes the current general settings with the invariant culture, matching the parsing in
        /// ReadGeneralFusionParameters. Write errors are swallowed; LoadConfigFiles detects them by
        /// checking again whether the file exists.
        /// </summary>
        protected void WriteDefaultGeneralFusionParameters(string generalFusionParametersFile)
        {
            try
            {
                StreamWriter writer = new StreamWriter(generalFusionParametersFile);

                writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                writer.WriteLine("");

                writer.WriteLine("<GeneralFusionParameters>");
                writer.WriteLine("  <gyroMeasDrift Value=\"" + m_generalFusionParams.gyroMeasDrift.ToString(CultureInfo.InvariantCulture) + "\"/>)");

                writer.WriteLine("  <gyroMeasError_align Value=\"" + m_generalFusionParams.gyroMeasError_align.ToString(CultureInfo.InvariantCulture) + "\"/>");
                writer.WriteLine("  <gyroMeasError_normal Value=\"" + m_generalFusionParams.gyroMeasError_normal.ToString(CultureInfo.InvariantCulture) + "\"/>");

                writer.WriteLine("  <omega_use_mag Value=\"" + m_generalFusionParams.omega_use_mag.ToString(CultureInfo.InvariantCulture) + "\"/>");

                writer.WriteLine("  <alignFramesModeDurationInSecs Value=\"" + m_generalFusionParams.alignFramesModeDurationInSecs.ToString(CultureInfo.InvariantCulture) + "\"/>");
                writer.WriteLine("</GeneralFusionParameters>");
                writer.WriteLine("");
                writer.Close();
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Finds the GeneralFusionParameters element and reads the Value attribute of each known
        /// child; unknown elements are ignored and missing ones keep their current value. A parse
        /// error returns false, but settings read before it stay applied.
        /// </summary>
        protected bool ReadGeneralFusionParameters(string generalFusionParametersFile)
        {
            XmlReader reader = XmlReader.Create(generalFusionParametersFile);

            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;

                    if (reader.Name == "GeneralFusionParameters")
                    {
                        // ReadSubtree confines the inner loop to this element's descendants.
                        XmlReader GeneralFusionParametersReader = reader.ReadSubtree();

                        while (GeneralFusionParametersReader.Read())
                        {
                            if (GeneralFusionParametersReader.NodeType != XmlNodeType.Element)
                                continue;

                            string paramValue;

                            if ((GeneralFusionParametersReader.Name == "gyroMeasDrift") && GeneralFusionParametersReader.HasAttributes)
                            {
                                paramValue = GeneralFusionParametersReader.GetAttribute("Value");
								// Invariant culture means "0.01" parses as one hundredth whatever
								// the system locale's decimal separator is.
								m_generalFusionParams.gyroMeasDrift = Convert.ToDouble(paramValue, CultureInfo.InvariantCulture);
                            }

                            if ((GeneralFusionParametersReader.Name == "gyroMeasError_align") && GeneralFusionParametersReader.HasAttributes)
                            {
                                paramValue = GeneralFusionParametersReader.GetAttribute("Value");
								m_generalFusionParams.gyroMeasError_align = Convert.ToDouble(paramValue, CultureInfo.InvariantCulture);
                            }

                            if ((GeneralFusionParametersReader.Name == "gyroMeasError_normal") && GeneralFusionParametersReader.HasAttributes)
                            {
                                paramValue = GeneralFusionParametersReader.GetAttribute("Value");
								m_generalFusionParams.gyroMeasError_normal = Convert.ToDouble(paramValue, CultureInfo.InvariantCulture);
							}

                            if ((GeneralFusionParametersReader.Name == "omega_use_mag") && GeneralFusionParametersReader.HasAttributes)
                            {
                                paramValue = GeneralFusionParametersReader.GetAttribute("Value");
								m_generalFusionParams.omega_use_mag = Convert.ToDouble(paramValue, CultureInfo.InvariantCulture);
							}

                            if ((GeneralFusionParametersReader.Name == "alignFramesModeDurationInSecs") && GeneralFusionParametersReader.HasAttributes)
                            {
                                paramValue = GeneralFusionParametersReader.GetAttribute("Value");
								m_generalFusionParams.alignFramesModeDurationInSecs = Convert.ToDouble(paramValue, CultureInfo.InvariantCulture);
							}
                        }

                    }
                }
            }
            catch (Exception)
            {
                reader.Close();
                return false;
            }

            reader.Close();
            return true;

        }

        /// <summary>
        /// Writes one IMUUnit element for each channel 1 to 32, all with use_mag="yes" and no gyro
        /// offsets; errors are swallowed as in WriteDefaultGeneralFusionParameters.
        /// </summary>
        protected void WriteDefaultSingleSensorFusionParameters(string singleSensorFusionParametersFile)
        {
            try
            {
                StreamWriter writer = new StreamWriter(singleSensorFusionParametersFile);

                writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                writer.WriteLine("");

                writer.WriteLine("<SingleSensorFusionParameters>");

                for (int sensorIndex = 0; sensorIndex < 32; sensorIndex++)
                    writer.WriteLine("  <IMUUnit channel=\"" + (sensorIndex + 1).ToString() + "\" use_mag=\"yes\"/>"); // default: sensor use mag

                writer.WriteLine("</SingleSensorFusionParameters>");
                writer.WriteLine("");
                writer.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Saves use_mag and the three gyro offsets of every sensor from memory. Offsets are
        /// written with ToString() in the current culture and parsed back with the current culture
        /// too, unlike the general settings, which use the invariant culture.
        /// </summary>
        protected void WriteSingleSensorFusionParameters(string singleSensorFusionParametersFile)
        {
            try
            {
                StreamWriter writer = new StreamWriter(singleSensorFusionParametersFile);

                writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                writer.WriteLine("");

                writer.WriteLine("<SingleSensorFusionParameters>");

                for (int sensorIndex = 0; sensorIndex < m_maxNumberOfSensors; sensorIndex++)
                {
                    writer.Write("  <IMUUnit");
                    writer.Write(" channel=\"" + (sensorIndex + 1).ToString() + "\"");
					// "no" and "yes" are the values ReadSingleSensorFusionParameters
					// distinguishes.
					if (m_fusionParamsSingleSensor[sensorIndex].exclude_mag_fusion)
                        writer.Write(" use_mag=\"no\"");		// write only "channels without mag"
					else
						writer.Write(" use_mag=\"yes\"");

                    for (int k = 0; k < 3; k++)
                    {
                        // NaN offsets, such as the mean of an empty sample list, become 0 in
                        // memory as well as in the file.
                        if (Double.IsNaN(m_fusionParamsSingleSensor[sensorIndex].gyro_offset[k]))
                        {
                            m_fusionParamsSingleSensor[sensorIndex].gyro_offset[k] = 0;
                        }
                    }
                    writer.Write(" gyr_of_x=\"" + m_fusionParamsSingleSensor[sensorIndex].gyro_offset[0].ToString() + "\"");
                    writer.Write(" gyr_of_y=\"" + m_fusionParamsSingleSensor[sensorIndex].gyro_offset[1].ToString() + "\"");
                    writer.Write(" gyr_of_z=\"" + m_fusionParamsSingleSensor[sensorIndex].gyro_offset[2].ToString() + "\"");

                    writer.WriteLine("/>");
                }
                writer.WriteLine("</SingleSensorFusionParameters>");
                writer.WriteLine("");
                writer.Close();
            }
            catch (Exception)
            {
            }
        }

		protected bool ReadSingleSensorFusionParameters(string singleSensorFusionParametersFile)
        {
            XmlReader reader = XmlReader.Create(singleSensorFusionParametersFile);

            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;

                    if (reader.Name == "SingleSensorFusionParameters")
                    {
                        XmlReader singleSensorFusionParametersReader = reader.ReadSubtree();

                        while (singleSensorFusionParametersReader.Read())
                        {
                            if (singleSensorFusionParametersReader.NodeType != XmlNodeType.Element)
                                continue;

                            if ((singleSensorFusionParametersReader.Name == "IMUUnit") && singleSensorFusionParametersReader.HasAttributes)
                            {
                                string sensorNumber = singleSensorFusionParametersReader.GetAttribute("channel");

                                string useMag = singleSensorFusionParametersReader.GetAttribute("use_mag");

                                if (useMag == "no")
                                {
                                    m_fusionParamsSingleSensor[Convert.ToInt16(sensorNumber) - 1].exclude_mag_fusion = true;
                                }
                                else
                                {
                                    m_fusionParamsSingleSensor[Convert.ToInt16(sensorNumber) - 1].exclude_mag_fusion = false;
                                }
                                // Replaces the offset array instead of writing into it, so a copy
                                // of this struct made earlier keeps the old array.
                                m_fusionParamsSingleSensor[Convert.ToInt16(sensorNumber) - 1].gyro_offset = new double[] {
                                    Convert.ToDouble(singleSensorFusionParametersReader.GetAttribute("gyr_of_x")),
                                    Convert.ToDouble(singleSensorFusionParametersReader.GetAttribute("gyr_of_y")),
                                    Convert.ToDouble(singleSensorFusionParametersReader.GetAttribute("gyr_of_z")) };

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                reader.Close();
                return false;
            }

            reader.Close();
            return true;
        }


        #endregion


        #region CALIBRATION - MAG - HANDLING

        /// <summary>
        /// Replaces m_calibMagSensor with 32 entries read from the binary file, or with zeroed,
        /// uncalibrated entries when the file does not exist. Per sensor the file holds 13 doubles,
        /// the calibrated flag, mag_X row by row, then mag_T, so 3328 bytes for 32 sensors, the
        /// layout write_magCalibrationParameters produces.
        /// </summary>
        public bool PopulateCalibMagSensor(string MacCalFile)
        {
			// Initialise the array
			int nSensors = 32;
			// Entries the code below never reaches keep default values: not calibrated, null
			// arrays; fusion reads the arrays only of calibrated sensors.
			m_calibMagSensor = new CalibMagSensor[nSensors];

			if (File.Exists(MacCalFile))
			{
				BinaryReader reader;

				try
				{
					reader = new BinaryReader(new FileStream(MacCalFile, FileMode.Open));
				}
				catch (IOException e)
				{
					Console.WriteLine(e.Message + "\n Cannot open file.");
					// An open failure is shown to the user and makes LoadConfigFiles stop.
					MessageBox.Show(e.Message, "Missing MAG Calibration file ...", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

				try
				{
					for (int nS = 0; nS < nSensors; nS++)
					{
						m_calibMagSensor[nS].mag_T = new double[3];
						m_calibMagSensor[nS].mag_X = new double[3, 3];

						// Any nonzero stored value counts as calibrated.
						m_calibMagSensor[nS].is_mag_calibrated = Convert.ToBoolean(reader.ReadDouble());

						for (int n = 0; n < 3; n++)
							for (int p = 0; p < 3; p++)
								m_calibMagSensor[nS].mag_X[n, p] = reader.ReadDouble();

						for (int n = 0; n < 3; n++)
							m_calibMagSensor[nS].mag_T[n] = reader.ReadDouble();
					}
					
					reader.Close();
                    reader.Dispose();
				}
				catch (IOException e)
				{
					// A file shorter than 3328 bytes ends in EndOfStreamException, an IOException,
					// which lands here; entries read before it keep their values.
					Console.WriteLine(e.Message + "\n Cannot read from file.");
                    return false;
                }

				// Close Reader
				reader.Close();
			}
            else // If no file, just populate it with nulls
            {
                // No file: all sensors get zero correction and are marked uncalibrated, so fusion
                // uses the accelerometer-only step for them.
                for (int nS = 0; nS < nSensors; nS++)
                {
                    m_calibMagSensor[nS].mag_T = new double[3];
                    m_calibMagSensor[nS].mag_X = new double[3, 3];

                    for (int n = 0; n < 3; n++)
                    {
                        m_calibMagSensor[nS].mag_T[n] = 0;
                        for (int p = 0; p < 3; p++)
                            m_calibMagSensor[nS].mag_X[n, p] = 0;
                    }
                    m_calibMagSensor[nS].is_mag_calibrated = false;
                }

            }

            return true;

        } // end of: PopulateCalibMagSensor

        /// <summary>
        /// Writes the 13-double record per sensor that PopulateCalibMagSensor reads; uncalibrated
        /// sensors get zeros instead of mag_X and mag_T, so their arrays may be null.
        /// FileMode.Create overwrites an existing file.
        /// </summary>
        public bool write_magCalibrationParameters(string MacCalFile, ref CalibMagSensor[] sensorCalibArray)
        {
            BinaryWriter writer;
            try
            {
                writer = new BinaryWriter(new FileStream(MacCalFile, FileMode.Create));
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message + "\n Cannot create file.");
                return false;
            }
            int nSensors = m_maxNumberOfSensors;
            try
            {
                for (int nS = 0; nS < nSensors; nS++)
                {
                    writer.Write(Convert.ToDouble(sensorCalibArray[nS].is_mag_calibrated));
                    for (int n = 0; n < 3; n++)
                    {
                        for (int p = 0; p < 3; p++)
                        {
                            if(sensorCalibArray[nS].is_mag_calibrated)
                                writer.Write(sensorCalibArray[nS].mag_X[n, p]);
                            else
                                writer.Write(0.0);
                        }
                            
                    }
                    for (int n = 0; n < 3; n++)
                    {
                        if (sensorCalibArray[nS].is_mag_calibrated)
                            writer.Write(sensorCalibArray[nS].mag_T[n]);
                        else
                            writer.Write(0.0);
                    }
                        
                }
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message + "\n Cannot write to file.");
                return false;
            }

            // Close Writer
            writer.Close();

            return true;

        } // end of: write_magCalibrationParameters



        #endregion // end of: CALIBRATION - MAG - HANDLING




        #region CALIBRATION - MAG - ALGORITHM

        /// <summary>
        /// Fits an ellipsoid to the rows of X, one magnetometer sample each, and stores its centre
        /// in mag_T and in mag_X a 3×3 matrix that maps the centred ellipsoid onto the unit sphere.
        /// Samples far from the mean distance are dropped first, then a nine-parameter
        /// least-squares quadric is solved, its centre found, and its shape taken from an eigen
        /// decomposition.
        /// </summary>
        public void final_ellipsoid_fit(ref CalibMagSensor sensorCalib, double[,] X)
        {
            double[] m;
            double[] n;
            double[] p;
            int nSamples = X.GetLength(0);
            m = Matrix.GetColumn(X, 0);
            n = Matrix.GetColumn(X, 1);
            p = Matrix.GetColumn(X, 2);

            /* Adjustment to exclude outliners: remove all the samples that are outside the radius given by std.dev*cof */
            double mMean = Measures.Mean(m);
            double nMean = Measures.Mean(n);
            double pMean = Measures.Mean(p);

            double[] allDist = new double[nSamples];

            for (int i = 0; i < nSamples; i++)
            {
                // Euclidean distance of each sample from the centroid of all samples.
                allDist[i] = Math.Sqrt((m[i] - mMean) * (m[i] - mMean) + (n[i] - nMean) * (n[i] - nMean) + (p[i] - pMean) * (p[i] - pMean));

            }

            double distanceMean = Measures.Mean(allDist);
            double distanceStd = Measures.StandardDeviation(allDist);

            // Identical samples give a mean distance of 0; the method then returns without
            // touching sensorCalib.
            if (distanceMean == 0)
            {
                return;
            }

            List<double> mWithoutOut = new List<double>();
            List<double> nWithoutOut = new List<double>();
            List<double> pWithoutOut = new List<double>();
            int nOutliners=0;
            for (int i = 0; i < nSamples; i++)
            {
                // A sample is an outlier when its distance differs from the mean distance by more
                // than two standard deviations; with mean 40 and deviation 3, distances from 34 to
                // 46 are kept.
                if (Math.Abs(allDist[i] - distanceMean) > 2 * distanceStd)
                {
                    nOutliners++;
                }
                else
                {
                    mWithoutOut.Add(m[i]);
                    nWithoutOut.Add(n[i]);
                    pWithoutOut.Add(p[i]);
                }
            }
            m=mWithoutOut.ToArray();
            n=nWithoutOut.ToArray();
            p=pWithoutOut.ToArray();

            // Fraction dropped, from 0 to 1: 5 of 200 samples gives 0.025.
            double outlinerPercentage = Convert.ToDouble(nOutliners) / Convert.ToDouble(nSamples);

            System.Diagnostics.Debug.WriteLine("Outliners: " + Convert.ToString(outlinerPercentage));

            // Every later step sees only the kept samples.
            nSamples = m.Length;
			

            /* Estimation of quadric parameters acording to Least-Square Algorithm */
            double[,] A = new double[nSamples, 9];

            for (int count = 0; count < nSamples; count++)
            {
                // Each row models x² + y² + z² as a combination of these nine terms. Writing the
                // squared terms as differences builds the condition that the x², y² and z²
                // coefficients sum to −3 into the fit, so nine unknowns suffice.
                A[count, 0] = m[count] * m[count] + n[count] * n[count] - 2 * p[count] * p[count];
                A[count, 1] = m[count] * m[count] + p[count] * p[count] - 2 * n[count] * n[count];

                A[count, 2] = 2 * m[count] * n[count];
                A[count, 3] = 2 * m[count] * p[count];
                A[count, 4] = 2 * n[count] * p[count];

                A[count, 5] = 2 * m[count];
                A[count, 6] = 2 * n[count];
                A[count, 7] = 2 * p[count];

                A[count, 8] = 1;
            }

            double[] b = new double[nSamples];

            for (int count = 0; count < nSamples; count++)
            {
                b[count] = m[count] * m[count] + n[count] * n[count] + p[count] * p[count];
            }

            double[,] AtA = new double[9, 9];
            double[,] T = new double[nSamples, 9];
            double[,] At = new double[9, nSamples];

            double[] Atb = new double[9];
            double[] v = new double[9];

            /* Find my 9 quadric parameters */

            At = Matrix.Transpose(A);

            AtA = Matrix.Dot(At, A);
            Atb = Matrix.Dot(At, b);
            // Solves the normal equations (AᵀA)·v = Aᵀb for the nine coefficients.
            v = Matrix.Solve(AtA, Atb, false);

            /* Create 4 by 4 matrix */

            double[,] Q_comb = new double[4, 4];
            double[] temp_q_general = new double[10];
            // Recovers the x², y² and z² coefficients of the general quadric; their sum is
            // (v0+v1−1)+(v0−2v1−1)+(v1−2v0−1) = −3. The other seven coefficients come straight
            // from v[2] to v[8].
            temp_q_general[0] = v[0] + v[1] - 1;
            temp_q_general[1] = v[0] - 2 * v[1] - 1;
            temp_q_general[2] = v[1] - 2 * v[0] - 1;

            for (int count = 3; count < 10; count++)
            {
                temp_q_general[count] = v[count - 1];

            }

            // Symmetric 4×4 form of the quadric, so that [x y z 1]·Q_comb·[x y z 1]ᵀ = 0 on the
            // ellipsoid.
            Q_comb[0, 0] = temp_q_general[0];
            Q_comb[0, 1] = temp_q_general[3];
            Q_comb[0, 2] = temp_q_general[4];
            Q_comb[0, 3] = temp_q_general[6];

            Q_comb[1, 0] = temp_q_general[3];
            Q_comb[1, 1] = temp_q_general[1];
            Q_comb[1, 2] = temp_q_general[5];
            Q_comb[1, 3] = temp_q_general[7];

            Q_comb[2, 0] = temp_q_general[4];
            Q_comb[2, 1] = temp_q_general[5];
            Q_comb[2, 2] = temp_q_general[2];
            Q_comb[2, 3] = temp_q_general[8];

            Q_comb[3, 0] = temp_q_general[6];
            Q_comb[3, 1] = temp_q_general[7];
            Q_comb[3, 2] = temp_q_general[8];
            Q_comb[3, 3] = temp_q_general[9];

            double[,] mat_A = new double[3, 3];
            double[] mat_b = new double[3];
            double[] mat_bt = new double[3];

            int[] first3 = new int[3] { 0, 1, 2 };
            int[] last3 = new int[3] { 6, 7, 8 };

            mat_A = Matrix.Get(Q_comb, first3, first3);
            // last3 picks indices 6 to 8 of temp_q_general, the linear coefficients.
            mat_b = Matrix.Get(temp_q_general, last3, false);

            for (int count = 0; count < 3; count++)
            {
                for (int count2 = 0; count2 < 3; count2++)
                {
                    // Negating the 3×3 block turns the centre condition A·c + g = 0 into (−A)·c =
                    // g, solved next.
                    mat_A[count, count2] = mat_A[count, count2] * -1;
                }
            }

            mat_bt = Matrix.Solve(mat_A, mat_b, false);

            double[,] matBig = new double[4, 4];

            // Translation matrix with the centre in its last row; T·Q·Tᵀ gives the quadric in
            // coordinates relative to the centre.
            matBig = Matrix.Identity(4);
            matBig[3, 0] = mat_bt[0];
            matBig[3, 1] = mat_bt[1];
            matBig[3, 2] = mat_bt[2];

            double[,] matrix_Q_79_2 = new double[4, 4];
            double[,] zeroVar = new double[4, 4];

            zeroVar = Matrix.Dot(matBig, Q_comb);

            matrix_Q_79_2 = Matrix.Dot(zeroVar, Matrix.Transpose(matBig));

            double[,] mat_A_Translate = new double[3, 3];
            double[] mat_translate = new double[3];
            mat_translate = mat_bt;

            mat_A_Translate = Matrix.Get(matrix_Q_79_2, first3, first3);

            for (int count = 0; count < 3; count++)
            {
                for (int count2 = 0; count2 < 3; count2++)
                {
                    // Dividing the centred 3×3 block by −Q[3,3] rewrites the ellipsoid as xᵀMx =
                    // 1, so the eigenvalues of M are 1/r² for the semi-axes r.
                    mat_A_Translate[count, count2] = mat_A_Translate[count, count2] / matrix_Q_79_2[3, 3] * -1;
                }
            }


            /* Find eigen vectors and eigenvalues */
            EigenvalueDecomposition eig = new EigenvalueDecomposition(mat_A_Translate, false);
            double[,] eigDiagonalMat = new double[3, 3];
            double[] temp_MatDia = new double[3];
            double[] temp_MatDiaSign = new double[3];

            double[,] eigenVectors = new double[3, 3];

            // The decomposition is built with assumeSymmetric set to false, so the eigenvectors
            // are not taken as orthogonal, and the later Divide uses their inverse.
            eigenVectors = eig.Eigenvectors;
            eigDiagonalMat = eig.DiagonalMatrix;

            // Absolute values keep the square roots real; the signs are then taken of those
            // absolute values, so each is 1 for a nonzero eigenvalue.
            eigDiagonalMat = Elementwise.Abs(eigDiagonalMat);
            temp_MatDia = Matrix.Diagonal(eigDiagonalMat);
            temp_MatDiaSign = Elementwise.Sign(temp_MatDia);

            /* Assemble matrix of eigenvalues*/
            // 1/sqrt(eval)
            double[] temp_rad = new double[3];
            double[] temp_gain = new double[3];
            double[,] temp_magMatrix = new double[3, 3];
            double[,] mag_comb_x = new double[3, 3];
            temp_magMatrix = Matrix.Zeros(3, 3);


            for (int count = 0; count < 3; count++)
            {
                // Radius r = 1/√|λ| and gain 1/r: λ = 0.0004 gives r = 50 and gain 0.02.
                temp_rad[count] = Math.Sqrt(1 / temp_MatDia[count]) * temp_MatDiaSign[count];
                temp_gain[count] = 1 / temp_rad[count];
                temp_magMatrix[count, count] = temp_gain[count];
            }

            // The centre is subtracted from every raw reading in madgwick_mf_on before mag_X is
            // applied.
            sensorCalib.mag_T=mat_translate;

            mag_comb_x = Matrix.Dot(eigenVectors, temp_magMatrix);

            // Matrix.Divide multiplies by the inverse of the eigenvector matrix, so mag_X =
            // V·diag(gain)·V⁻¹: into the ellipsoid axes, scale each axis by its gain, and back.
            sensorCalib.mag_X=Matrix.Divide(mag_comb_x, eigenVectors, false);

            if (outlinerPercentage < 2)
            {
                sensorCalib.is_mag_calibrated = true;
            }
            else
            {
                sensorCalib.is_mag_calibrated = false;
            }

            // Shown as a percentage in the summary built by calcMagCalibration.
            sensorCalib.outliners = outlinerPercentage;
        }


        #endregion // end of: CALIBRATION - MAG - ALGORITHM



        #region OFFSET - CALIBRATION - ALGORITHM

        /// <summary>
        /// Sets gyro_offset to the mean gyro reading over frames startFrame up to but not including
        /// endFrame: 10 to 14 averages four frames with weight 0.25 each. With equal bounds the
        /// divider is infinite but the loop does not run, so the offsets become 0. Writes into the
        /// existing gyro_offset array, which must be allocated.
        /// </summary>
        public static void compensateOffsets_calculation(ref SingleSensorFrameData[] allFrames,ref FusionParamsSingleSensor fusionParams, int startFrame, int endFrame)
        {
            double[] temp0 = new double[3];
            temp0[0] = 0;
            temp0[1] = 0;
            temp0[2] = 0;

            double divider = 1.0 / (endFrame - startFrame);

            for (int a = startFrame; a < endFrame; a++)
            {
                temp0[0] += allFrames[a].gyro[0] * divider;
                temp0[1] += allFrames[a].gyro[1] * divider;
                temp0[2] += allFrames[a].gyro[2] * divider;
            }

            fusionParams.gyro_offset[0] = temp0[0];
            fusionParams.gyro_offset[1] = temp0[1];
            fusionParams.gyro_offset[2] = temp0[2];
        }




        #endregion // end of: OFFSET - CALIBRATION - ALGORITHM



        #region FUSION_ALGO - MANIPULATION - PARAMETERS

        /// <summary>
        /// One filter step with gyro, accelerometer and magnetometer. The magnetometer is corrected
        /// with sensorCalib, both field vectors are normalised, the gradient of the gravity and
        /// field errors corrects the quaternion and feeds the bias estimate, and the new
        /// orientation sets the reference field for the next step. The struct comes by value, but
        /// its arrays are shared with the caller's copy and are updated in place; the struct is
        /// also returned.
        /// </summary>
        protected static FusionParamsSingleSensor madgwick_mf_on(FusionParamsSingleSensor pointer_sensor, double[] acc, double[] mag, double[] gyro, double gyroMeasError, double gyroMeasDrift, double deltat, CalibMagSensor sensorCalib)
        {
            double sampleFreqMod_beta;
            double sampleFreqMod_zeta;
            double[] accTMP = new double[3], magTMP = new double[3], gyroTMP = new double[3];
            /* STEP 0 */

            sampleFreqMod_beta =Math.Sqrt(3.0 / 4.0) * gyroMeasError;
            // beta = √(3/4)·gyroMeasError and zeta = √(3/4)·gyroMeasDrift; with the defaults, 5°
            // gives beta ≈ 0.0756 and 0.01° gives zeta ≈ 0.000151.
            sampleFreqMod_zeta = Math.Sqrt(3.0 / 4.0) * gyroMeasDrift;

            for (int i = 0; i < 3; i++)
            {
                accTMP[i] = acc[i] ;
                magTMP[i] = mag[i] ;
                // Removes the fitted centre before the matrix correction.
                magTMP[i] = magTMP[i] - sensorCalib.mag_T[i];
                // Gyro input is in degrees per second; the filter works in radians.
                gyroTMP[i] = (gyro[i] / 180) * Math.PI;
            }
            double[] temp_RawMagTMP=new double[3];
            for (int i = 0; i < 3; i++)
            {
                // Row vector times mag_X: component i sums magTMP[k]·mag_X[k,i] over k.
                temp_RawMagTMP[i] = magTMP[0] * sensorCalib.mag_X[0, i] + magTMP[1] * sensorCalib.mag_X[1, i] + magTMP[2] * sensorCalib.mag_X[2, i];
            }
            for (int i = 0; i < 3; i++)
            {
                magTMP[i] = temp_RawMagTMP[i];
            }
            /*STEP 1*/
            double temp_q0 = pointer_sensor.previous_next_quat[0];
            double temp_q1 = pointer_sensor.previous_next_quat[1];
            double temp_q2 = pointer_sensor.previous_next_quat[2];
            double temp_q3 = pointer_sensor.previous_next_quat[3];

            // The reference field has no y component; only the horizontal x and vertical z parts
            // are carried.
            double temp_mag_x = pointer_sensor.v_mag[0];
            double temp_mag_z = pointer_sensor.v_mag[2];

            double temp_wx = pointer_sensor.wbias[0];
            double temp_wy = pointer_sensor.wbias[1];
            double temp_wz = pointer_sensor.wbias[2];

            double temp_ax = accTMP[0];
            double temp_ay = accTMP[1];
            double temp_az = accTMP[2];

            double temp_mx = magTMP[0];
            double temp_my = magTMP[1];
            double temp_mz = magTMP[2];

            double temp_gx = gyroTMP[0];
            double temp_gy = gyroTMP[1];
            double temp_gz = gyroTMP[2];

            // Normalise accelerometer measurement
            double accLength = Math.Sqrt(accTMP[0] * accTMP[0] + accTMP[1] * accTMP[1] + accTMP[2] * accTMP[2]);
            // A zero-length acc, or corrected mag below, divides by 0 and makes the components
            // NaN, which then spread into the stored state.
            temp_ax /= accLength;
            temp_ay /= accLength;
            temp_az /= accLength;


            // Normalise magnetometer measurement
            double temp_magLength = Math.Sqrt(magTMP[0] * magTMP[0] + magTMP[1] * magTMP[1] + magTMP[2] * magTMP[2]);
            temp_mx /= temp_magLength;
            temp_my /= temp_magLength;
            temp_mz /= temp_magLength;


            /*Step 2*/

            double temp_mag00 = 0.5 * temp_q0;
            double temp_mag01 = 0.5 * temp_q1;
            double temp_mag02 = 0.5 * temp_q2;
            double temp_mag03 = 0.5 * temp_q3;

            double temp_mag10 = 2 * temp_q0;
            double temp_mag11 = 2 * temp_q1;
            double temp_mag12 = 2 * temp_q2;
            double temp_mag13 = 2 * temp_q3;

            double temp_mag20 = 2 * temp_mag_x;
            double temp_mag21 = 2 * temp_mag_z;

            double temp_mag30 = 2 * temp_mag_x * temp_q0;
            double temp_mag31 = 2 * temp_mag_x * temp_q1;
            double temp_mag32 = 2 * temp_mag_x * temp_q2;
            double temp_mag33 = 2 * temp_mag_x * temp_q3;

            double temp_mag40 = 2 * temp_mag_z * temp_q0;
            double temp_mag41 = 2 * temp_mag_z * temp_q1;
            double temp_mag42 = 2 * temp_mag_z * temp_q2;
            double temp_mag43 = 2 * temp_mag_z * temp_q3;

            double temp_mag50 = temp_q0 * temp_q2;
            double temp_mag51 = temp_q1 * temp_q3;

            double temp_mag64 = 2 * temp_mx;
            double temp_mag65 = 2 * temp_my;
            double temp_mag66 = 2 * temp_mz;


            // Gradient decent algorithm corrective step
            double f10 = temp_mag11 * temp_q3 - temp_mag10 * temp_q2 - temp_ax;
            // f10 to f30 are gravity predicted by the quaternion minus the measured acc; f40 to
            // f60 are the reference field rotated into the sensor frame minus the measured mag.
            // With q = (1,0,0,0) and acc = (0,0,1), f10, f20 and f30 are all 0.
            double f20 = temp_mag10 * temp_q1 + temp_mag12 * temp_q3 - temp_ay;
            double f30 = 1 - temp_mag11 * temp_q1 - temp_mag12 * temp_q2 - temp_az;
            double f40 = temp_mag20 * (0.5 - temp_q2 * temp_q2 - temp_q3 * temp_q3) + temp_mag21 * (temp_mag51 - temp_mag50) - temp_mx;
            double f50 = temp_mag20 * (temp_q1 * temp_q2 - temp_q0 * temp_q3) + temp_mag21 * (temp_q0 * temp_q1 + temp_q2 * temp_q3) - temp_my;
            double f60 = temp_mag20 * (temp_mag50 + temp_mag51) + temp_mag21 * (0.5 - temp_q1 * temp_q1 - temp_q2 * temp_q2) - temp_mz;

            // J8 to J25 are the nonzero entries of the Jacobian of f, arranged so the four lines
            // below compute Jᵀ·f.
            double J8 = temp_mag12;
            double J9 = temp_mag13;
            double J10 = temp_mag10;
            double J11 = temp_mag11;
            double J12 = 2 * J11;
            double J13 = 2 * J8;

            double J14 = temp_mag42;
            double J15 = temp_mag43;
            double J16 = 2 * temp_mag32 + temp_mag40;
            double J17 = 2 * temp_mag33 - temp_mag41;
            double J18 = temp_mag33 - temp_mag41;
            double J19 = temp_mag32 + temp_mag40;
            double J20 = temp_mag31 + temp_mag43;
            double J21 = temp_mag30 - temp_mag42;
            double J22 = temp_mag32;
            double J23 = temp_mag33 - 2 * temp_mag41;
            double J24 = temp_mag30 - 2 * temp_mag42;
            double J25 = temp_mag31;

            // compute the gradient (matrix multiplication)
            double temp_a = J11 * f20 - J8 * f10 - J14 * f40 - J18 * f50 + J22 * f60;
            double temp_b = J9 * f10 + J10 * f20 - J12 * f30 + J15 * f40 + J19 * f50 + J23 * f60;
            double temp_c = J9 * f20 - J13 * f30 - J10 * f10 - J16 * f40 + J20 * f50 + J24 * f60;
            double temp_d = J11 * f10 + J8 * f20 - J17 * f40 - J21 * f50 + J25 * f60;

            // normalise the gradient
            double temp_hyp2 = Math.Sqrt(temp_a * temp_a + temp_b * temp_b + temp_c * temp_c + temp_d * temp_d);

            // Normalising leaves the size of the correction to beta alone. A zero gradient, as
            // when the estimate matches both fields exactly, divides 0 by 0 and gives NaN
            // components.
            temp_a /= temp_hyp2;
            temp_b /= temp_hyp2;
            temp_c /= temp_hyp2;
            temp_d /= temp_hyp2;

            // Compute final updates for the angles
            double temp_w_err_x = 2 * temp_q0 * temp_b - 2 * temp_q1 * temp_a - 2 * temp_q2 * temp_d + 2 * temp_q3 * temp_c;
            // Twice the product of the conjugate quaternion and the gradient: the angular-rate
            // error that the bias estimate integrates.
            double temp_w_err_y = 2 * temp_q0 * temp_c + 2 * temp_q1 * temp_d - 2 * temp_q2 * temp_a - 2 * temp_q3 * temp_b;
            double temp_w_err_z = 2 * temp_q0 * temp_d - 2 * temp_q1 * temp_c + 2 * temp_q2 * temp_b - 2 * temp_q3 * temp_a;

            // Compute and remove gyroscope offsets
            temp_wx += temp_w_err_x * deltat * sampleFreqMod_zeta;
            // The bias grows by error·deltat·zeta each step and is subtracted from the rate before
            // integration.
            temp_wy += temp_w_err_y * deltat * sampleFreqMod_zeta;
            temp_wz += temp_w_err_z * deltat * sampleFreqMod_zeta;

            temp_gx -= temp_wx;
            temp_gy -= temp_wy;
            temp_gz -= temp_wz;

            /* Step 9 */
            // Compute the quaternion rate measured by gyroscopes

            double C_7 = -0.5 * temp_q1 * temp_gx - 0.5 * temp_q2 * temp_gy - 0.5 * temp_q3 * temp_gz;
            // Quaternion derivative ½·q⊗(0, gx, gy, gz) from the bias-corrected rate.
            double C_7a = 0.5 * temp_q0 * temp_gx + 0.5 * temp_q2 * temp_gz - 0.5 * temp_q3 * temp_gy;
            double C_7b = 0.5 * temp_q0 * temp_gy - 0.5 * temp_q1 * temp_gz + 0.5 * temp_q3 * temp_gx;
            double C_7c = 0.5 * temp_q0 * temp_gz + 0.5 * temp_q1 * temp_gy - 0.5 * temp_q2 * temp_gx;

            /* Step 10 */
            // Compute then integrate estimated quaternion rate
            temp_q0 += (C_7 - sampleFreqMod_beta * temp_a) * deltat;
            // Integrates the gyro derivative minus beta times the gradient over one step; with
            // deltat 0 these terms vanish.
            temp_q1 += (C_7a - sampleFreqMod_beta * temp_b) * deltat;
            temp_q2 += (C_7b - sampleFreqMod_beta * temp_c) * deltat;
            temp_q3 += (C_7c - sampleFreqMod_beta * temp_d) * deltat;

            // Normalise quaternion
            double temp_quat_norm = Math.Sqrt(temp_q0 * temp_q0 + temp_q1 * temp_q1 + temp_q2 * temp_q2 + temp_q3 * temp_q3);
            // Renormalising keeps q a unit quaternion, which the gradient formulas assume.
            temp_q0 /= temp_quat_norm;
            temp_q1 /= temp_quat_norm;
            temp_q2 /= temp_quat_norm;
            temp_q3 /= temp_quat_norm;


            /* Step 11 */

            temp_mag00 = temp_q0 * temp_q1;
            // Rotates the measured field into the earth frame with the new quaternion; temp_mag64
            // to temp_mag66 hold 2·m, so WWW, WWW2 and WWW3 are the earth-frame components hx, hy
            // and hz.
            temp_mag01 = temp_q0 * temp_q2;
            temp_mag02 = temp_q0 * temp_q3;

            temp_mag03 = temp_q1 * temp_q2;
            double temp_mag04 = temp_q1 * temp_q3;

            double temp_mag05 = temp_q2 * temp_q3;

            double WWW = temp_mag64 * (0.5 - temp_q2 * temp_q2 - temp_q3 * temp_q3) + temp_mag65 * (temp_mag03 - temp_mag02) + temp_mag66 * (temp_mag04 + temp_mag01);
            double WWW2 = temp_mag64 * (temp_mag03 + temp_mag02) + temp_mag65 * (0.5 - temp_q1 * temp_q1 - temp_q3 * temp_q3) + temp_mag66 * (temp_mag05 - temp_mag00);
            double WWW3 = temp_mag64 * (temp_mag04 - temp_mag01) + temp_mag65 * (temp_mag05 + temp_mag00) + temp_mag66 * (0.5 - temp_q1 * temp_q1 - temp_q2 * temp_q2);

            /* store data computed ...*/
            /* store the new bias for next cycle data */
            pointer_sensor.wbias[0] = temp_wx;
            pointer_sensor.wbias[1] = temp_wy;
            pointer_sensor.wbias[2] = temp_wz;
            /* update next_cycle_data vector mag */
            pointer_sensor.v_mag[0] = Math.Sqrt(WWW * WWW + WWW2 * WWW2);
            // v_mag[0] = √(hx² + hy²) folds the horizontal field onto x, so the next step's
            // reference keeps only its horizontal strength and vertical part.
            pointer_sensor.v_mag[2] = WWW3;
            /* update next_cycle_data previous quat */
            pointer_sensor.previous_next_quat[0] = temp_q0;
            pointer_sensor.previous_next_quat[1] = temp_q1;
            pointer_sensor.previous_next_quat[2] = temp_q2;
            pointer_sensor.previous_next_quat[3] = temp_q3;
            return pointer_sensor;
        } // end of: madgwick_mf_on


        /// <summary>
        /// The same step with the accelerometer only: the objective has only the gravity terms, the
        /// mag argument is not read, and v_mag is left unchanged, so heading follows the gyro
        /// without correction.
        /// </summary>
        protected static FusionParamsSingleSensor madgwick_mf_off(FusionParamsSingleSensor pointer_sensor, double[] acc, double[] mag, double[] gyro, double gyroMeasError, double gyroMeasDrift, double deltat)
        {
            double sampleFreqMod_beta;
            double sampleFreqMod_zeta;
            double[] accTMP = new double[3], gyroTMP = new double[3];
            /* STEP 0 */

            sampleFreqMod_beta =Math.Sqrt(3.0 / 4.0) * gyroMeasError;
            sampleFreqMod_zeta = Math.Sqrt(3.0 / 4.0) * gyroMeasDrift;

            for (int i = 0; i < 3; i++)
            {
                accTMP[i] = acc[i];
                gyroTMP[i] = (gyro[i] / 180) * Math.PI;
            }
            /*STEP 1*/
            double temp_q0 = pointer_sensor.previous_next_quat[0];
            double temp_q1 = pointer_sensor.previous_next_quat[1];
            double temp_q2 = pointer_sensor.previous_next_quat[2];
            double temp_q3 = pointer_sensor.previous_next_quat[3];

            double temp_wx = pointer_sensor.wbias[0];
            double temp_wy = pointer_sensor.wbias[1];
            double temp_wz = pointer_sensor.wbias[2];

            double temp_ax = accTMP[0];
            double temp_ay = accTMP[1];
            double temp_az = accTMP[2];

            double temp_gx = gyroTMP[0];
            double temp_gy = gyroTMP[1];
            double temp_gz = gyroTMP[2];

            // Normalise accelerometer measurement
            double accLength = Math.Sqrt(accTMP[0] * accTMP[0] + accTMP[1] * accTMP[1] + accTMP[2] * accTMP[2]);
            // Same zero-length rule as in madgwick_mf_on: a zero acc yields NaN.
            temp_ax /= accLength;
            temp_ay /= accLength;
            temp_az /= accLength;




            /*Step 2*/

            double temp_mag00 = 0.5 * temp_q0;
            double temp_mag01 = 0.5 * temp_q1;
            double temp_mag02 = 0.5 * temp_q2;
            double temp_mag03 = 0.5 * temp_q3;

            double temp_mag10 = 2 * temp_q0;
            double temp_mag11 = 2 * temp_q1;
            double temp_mag12 = 2 * temp_q2;
            double temp_mag13 = 2 * temp_q3;


            // Gradient decent algorithm corrective step
            double f10 = temp_mag11 * temp_q3 - temp_mag10 * temp_q2 - temp_ax;
            double f20 = temp_mag10 * temp_q1 + temp_mag12 * temp_q3 - temp_ay;
            double f30 = 1 - temp_mag11 * temp_q1 - temp_mag12 * temp_q2 - temp_az;


            double J8 = temp_mag12;
            double J9 = temp_mag13;
            double J10 = temp_mag10;
            double J11 = temp_mag11;
            double J12 = 2 * J11;
            double J13 = 2 * J8;

            // compute the gradient (matrix multiplication)
            double temp_a = J11 * f20 - J8 * f10;
            // Jᵀ·f for the gravity objective alone.
            double temp_b = J9 * f10 + J10 * f20 - J12 * f30;
            double temp_c = J9 * f20 - J13 * f30 - J10 * f10;
            double temp_d = J11 * f10 + J8 * f20;

            // normalise the gradient
            double temp_hyp2 = Math.Sqrt(temp_a * temp_a + temp_b * temp_b + temp_c * temp_c + temp_d * temp_d);

            // With q = (1,0,0,0) and acc along +z every gradient component is 0, and this divides
            // 0 by 0.
            temp_a /= temp_hyp2;
            temp_b /= temp_hyp2;
            temp_c /= temp_hyp2;
            temp_d /= temp_hyp2;

            // Compute final updates for the angles
            double temp_w_err_x = 2 * temp_q0 * temp_b - 2 * temp_q1 * temp_a - 2 * temp_q2 * temp_d + 2 * temp_q3 * temp_c;
            double temp_w_err_y = 2 * temp_q0 * temp_c + 2 * temp_q1 * temp_d - 2 * temp_q2 * temp_a - 2 * temp_q3 * temp_b;
            double temp_w_err_z = 2 * temp_q0 * temp_d - 2 * temp_q1 * temp_c + 2 * temp_q2 * temp_b - 2 * temp_q3 * temp_a;

            // Compute and remove gyroscope offsets
            temp_wx += temp_w_err_x * deltat * sampleFreqMod_zeta;
            temp_wy += temp_w_err_y * deltat * sampleFreqMod_zeta;
            temp_wz += temp_w_err_z * deltat * sampleFreqMod_zeta;

            temp_gx -= temp_wx;
            temp_gy -= temp_wy;
            temp_gz -= temp_wz;

            /* Step 9 */
            // Compute the quaternion rate measured by gyroscopes

            double C_7 = -0.5 * temp_q1 * temp_gx - 0.5 * temp_q2 * temp_gy - 0.5 * temp_q3 * temp_gz;
            double C_7a = 0.5 * temp_q0 * temp_gx + 0.5 * temp_q2 * temp_gz - 0.5 * temp_q3 * temp_gy;
            double C_7b = 0.5 * temp_q0 * temp_gy - 0.5 * temp_q1 * temp_gz + 0.5 * temp_q3 * temp_gx;
            double C_7c = 0.5 * temp_q0 * temp_gz + 0.5 * temp_q1 * temp_gy - 0.5 * temp_q2 * temp_gx;

            /* Step 10 */
            // Compute then integrate estimated quaternion rate
            temp_q0 += (C_7 - sampleFreqMod_beta * temp_a) * deltat;
            temp_q1 += (C_7a - sampleFreqMod_beta * temp_b) * deltat;
            temp_q2 += (C_7b - sampleFreqMod_beta * temp_c) * deltat;
            temp_q3 += (C_7c - sampleFreqMod_beta * temp_d) * deltat;

            // Normalise quaternion
            double temp_quat_norm = Math.Sqrt(temp_q0 * temp_q0 + temp_q1 * temp_q1 + temp_q2 * temp_q2 + temp_q3 * temp_q3);
            temp_q0 /= temp_quat_norm;
            temp_q1 /= temp_quat_norm;
            temp_q2 /= temp_quat_norm;
            temp_q3 /= temp_quat_norm;




            /* store data computed ...*/
            /* store the new bias for next cycle data */
            pointer_sensor.wbias[0] = temp_wx;
            pointer_sensor.wbias[1] = temp_wy;
            pointer_sensor.wbias[2] = temp_wz;
            
            /* update next_cycle_data previous quat */
            pointer_sensor.previous_next_quat[0] = temp_q0;
            pointer_sensor.previous_next_quat[1] = temp_q1;
            pointer_sensor.previous_next_quat[2] = temp_q2;
            pointer_sensor.previous_next_quat[3] = temp_q3;
            return pointer_sensor;
        } // end of: madgwick_mf_off


        #endregion // end of: FUSION_ALGO - MANIPULATION - PARAMETERS

        #region FUSION
        /// <summary>
        /// Align mode lasts while processed frames × m_deltaT stays below
        /// alignFramesModeDurationInSecs: at 100 Hz and 8 s that is roughly the first 800 counted
        /// frames. With m_deltaT 0 the product stays 0 and align mode never ends.
        /// </summary>
        protected bool IsInAlignMode(ref FusionParamsSingleSensor fussionParamsSingleSensor)
        {
            bool isInAlign = (fussionParamsSingleSensor.nProcessedFrames * m_deltaT) < m_generalFusionParams.alignFramesModeDurationInSecs;
            return isInAlign;
        }

        /// <summary>
        /// Runs one step for the sensor at array index sensorNumber, 0 to 31, with no minus 1 as in
        /// SetAlignmentAcquisitionFrame; updates the stored state and writes the orientation into
        /// newFrame.q_raw.
        /// </summary>
        public void madgwickFusionStep(int sensorNumber, ref SingleSensorFrameData newFrame)
        {

            madgwickFusionCalculationSingleSensorSingleFrame(ref newFrame, ref m_fusionParamsSingleSensor[sensorNumber], ref m_calibMagSensor[sensorNumber]);
			
        }


        /// <summary>
        /// Advances one sensor by one frame. The first frame after a reset only reinitialises the
        /// state and leaves thisFrame.q_raw as it was; later frames remove the gyro offset, pick
        /// the gain by align mode, pick the step with or without magnetometer, and store the
        /// axis-swapped result.
        /// </summary>
        protected void madgwickFusionCalculationSingleSensorSingleFrame(ref SingleSensorFrameData thisFrame, ref FusionParamsSingleSensor fusionParams, ref CalibMagSensor calibMagSensor)
        {
            fusionParams.nProcessedFrames++;
            if (fusionParams.firstFrame)
            {
                // Reset reallocates every array, which clears acc_offset to zero and sets
                // perform_fusion; the calibrated gyro_offset is kept. It does not touch
                // exclude_mag_fusion or nProcessedFrames.
                double[] gyroOffset = fusionParams.gyro_offset;
                fusionParams.Reset();
                fusionParams.gyro_offset = gyroOffset;
                fusionParams.firstFrame = false;
            }
            else
            {

                double[] acc = new double[3], mag = new double[3], gyro = new double[3];

                acc[0] = thisFrame.acc[0];
                acc[1] = thisFrame.acc[1];
                acc[2] = thisFrame.acc[2];

                mag[0] = thisFrame.mag[0];
                mag[1] = thisFrame.mag[1];
                mag[2] = thisFrame.mag[2];

                // The offset is removed in raw gyro units, before the conversion to radians inside
                // the step.
                gyro[0] = thisFrame.gyro[0] - fusionParams.gyro_offset[0];
                gyro[1] = thisFrame.gyro[1] - fusionParams.gyro_offset[1];
                gyro[2] = thisFrame.gyro[2] - fusionParams.gyro_offset[2];
                
                /* switch between algo pairs*/
                double omega_length = Math.Sqrt(gyro[0] * gyro[0] + gyro[1] * gyro[1] + gyro[2] * gyro[2]);

                // omega_length is in the gyro's units; with the default 50, a rate of (30, 30, 30)
                // has length ≈ 52 and switches the magnetometer off for this frame.
                bool omega_smaller = omega_length < m_generalFusionParams.omega_use_mag;  

				
                double gyroMeasError;
                if (IsInAlignMode(ref fusionParams))
                {
                    // A larger gain weights the gradient correction more against gyro integration;
                    // the defaults are 80 in align mode and 5 afterwards.
                    gyroMeasError = m_generalFusionParams.gyroMeasError_align * Math.PI / 180;
                }
                else
                {
                    gyroMeasError = m_generalFusionParams.gyroMeasError_normal * Math.PI / 180; 
                    
                }
				// The drift rate uses the same setting in both modes.
				double gyroMeasDrift = m_generalFusionParams.gyroMeasDrift * Math.PI / 180;

                FusionParamsSingleSensor singleSensorFusionParams;

                // All three conditions must hold for the magnetometer step; otherwise
                // madgwick_mf_off runs.
                if (omega_smaller && calibMagSensor.is_mag_calibrated && !fusionParams.exclude_mag_fusion)
                    singleSensorFusionParams = madgwick_mf_on(fusionParams, acc, mag, gyro, gyroMeasError, gyroMeasDrift, m_deltaT, calibMagSensor);
                else
					singleSensorFusionParams = madgwick_mf_off(fusionParams, acc, mag, gyro, gyroMeasError, gyroMeasDrift, m_deltaT);

				// The returned copy holds the same array references, so fusionParams and
				// singleSensorFusionParams now point at the same arrays.
				fusionParams = singleSensorFusionParams;
				
				// 1. Store the quaternion in the frame
				thisFrame.q_raw[0] = (float)singleSensorFusionParams.previous_next_quat[0]; //q0_raw;
				thisFrame.q_raw[1] = (float)singleSensorFusionParams.previous_next_quat[1]; //q1_raw;
				thisFrame.q_raw[2] = (float)singleSensorFusionParams.previous_next_quat[2]; //q2_raw;
				thisFrame.q_raw[3] = (float)singleSensorFusionParams.previous_next_quat[3]; //q3_raw;

				// 2. Swap axis into the output coordinate system
				float[] temp_q = { thisFrame.q_raw[0], thisFrame.q_raw[2], -thisFrame.q_raw[1], thisFrame.q_raw[3] };
				// Maps (q0, q1, q2, q3) to (q0, q2, −q1, q3): (0.7, 0.1, 0.2, 0.3) becomes (0.7,
				// 0.2, −0.1, 0.3). Because thisFrame is passed by ref, the caller's frame receives
				// this new array, and an array the caller kept from before holds the unswapped
				// values.
				thisFrame.q_raw = temp_q;

				// 3. Store our updates fusionParams
				fusionParams.previous_next_quat[0] = singleSensorFusionParams.previous_next_quat[0];
				fusionParams.previous_next_quat[1] = singleSensorFusionParams.previous_next_quat[1];
				fusionParams.previous_next_quat[2] = singleSensorFusionParams.previous_next_quat[2];
				fusionParams.previous_next_quat[3] = singleSensorFusionParams.previous_next_quat[3];
            }
        } // end of: madgwickFusionCalculationSingleSensorSingleFrame

        #endregion // end of: FUSION

        #region INITIALIZATION-END

        /// <summary>
        /// Defaults must be in place before LoadConfigFiles, since a missing general settings file
        /// is written from them. The load result is not checked and true is returned, so a failed
        /// read leaves defaults or partly read values. The step time is still 0 until
        /// PrepareForNewAcquisition.
        /// </summary>
        public bool Initialize(string configFolder)
        {
            // Gains and drift are in degrees; the step code converts them to radians.
            m_generalFusionParams.gyroMeasDrift = 0.01;
            m_generalFusionParams.gyroMeasError_align = 80.0;
            m_generalFusionParams.gyroMeasError_normal = 5.0;
            m_generalFusionParams.omega_use_mag = 50;
            m_generalFusionParams.alignFramesModeDurationInSecs = 8;
            
			// All Sensors need initialisation, later we will turn them
			// on and off in single sensor struct	
            ResetSingleSensorFusionsParams();
            
            m_configFolder = configFolder;
            LoadConfigFiles();

            return true;
        }

        /// <summary>
        /// A new array of 32 default structs, each Reset, so every sensor starts at identity with
        /// firstFrame set and exclude_mag_fusion false; gyro offsets are 0 until the config is
        /// read.
        /// </summary>
        protected void ResetSingleSensorFusionsParams()
        {
            m_fusionParamsSingleSensor = null;
            m_fusionParamsSingleSensor = new FusionParamsSingleSensor[32];
            
            for (int i = 0; i < (m_fusionParamsSingleSensor.Length); i++)
                m_fusionParamsSingleSensor[i].Reset();
        }

        /// <summary>
        /// Call before a run: 100 Hz gives m_deltaT = 0.01 s. Resetting and reloading restore each
        /// sensor's first-frame state and pick up calibration files written since the last load,
        /// including a new magnetometer fit.
        /// </summary>
        public void PrepareForNewAcquisition(double frequency)
        {            
            
            m_deltaT = 1 / frequency;

            

            /* Read configuration files again */

			ResetSingleSensorFusionsParams();
            // The reset clears the gyro offsets in memory, and the reload reads them back.
            LoadConfigFiles();
        }

        public bool StartOfAquisition()
        {
            return true;
        }

        public bool EndOfAquisition()
        {
            return true;
        }


        #endregion

    }
}
