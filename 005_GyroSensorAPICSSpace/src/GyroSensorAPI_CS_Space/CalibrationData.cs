/*
 * Turns raw accelerometer, magnetometer and gyroscope frames into calibrated values, and loads,
 * exports and saves the calibration that drives that conversion. LoadFromFile (XML) and
 * LoadFromMemory (float arrays) fill the per-sensor alignment matrices, gain vectors and biases,
 * then rebuild the three combined matrices that Convert multiplies by. GetFromMemory and
 * SaveToFile write the same state back out. m_calVersion decides which optional blocks
 * (temperature, frequency, casing, hard iron) are read, written or reported: every CouldHave check
 * compares m_calVersion + 1 against a fixed threshold. Convert writes through three scratch
 * vectors held in fields, so concurrent Convert calls on one instance would overwrite each other's
 * intermediate values.
 */
using System;
using System.Linq;
using System.Xml;

namespace GyroSensorAPI_CS_Space
{
    /// <summary>
    /// Calibration state for one sensor unit, plus the code that applies it to frames and moves it
    /// to and from XML files and flat float arrays.
    /// </summary>
    class CalibrationData
    {
        // freq_cal coefficences (K*f/f+b)
        protected double m_freq_m;
        /// <summary>
        /// Convert multiplies the frequency by (m_freq_m * raw temperature + m_freq_b), so the
        /// neutral pair 0 and 1 leaves the frequency unchanged.
        /// </summary>
        protected double m_freq_b;

        // case calibration data
        protected Quaternion m_caseRotation;

        // new magnetic hard iron biases
        protected Vect3 m_hardIronMagnetBias;
        /// <summary>
        /// Alignment matrices start as identity, while gains, biases and the combined matrices
        /// start at zero. Convert therefore yields zero acc, mag and gyro vectors until a load
        /// rebuilds the combined matrices.
        /// </summary>
        public CalibrationData()
        {
            m_Ra = new Mat33(0);
            m_Ra.MakeIdentity();
            m_Ka = new Vect3();
            m_Ka.MakeZero();
            m_ba = new Vect3();
            m_ba.MakeZero();

            m_Rg = new Mat33(0);
            m_Rg.MakeIdentity();
            m_Kg = new Vect3();
            m_Kg.MakeZero();
            m_bg = new Vect3();
            m_bg.MakeZero();

            m_Rm = new Mat33(0);
            m_Rm.MakeIdentity();
            m_Km = new Vect3();
            m_Km.MakeZero();
            m_bm = new Vect3();
            m_bm.MakeZero();

            // These are filled by ProductColumn in both loaders and must be rebuilt whenever an
            // alignment matrix or gain vector changes.
            m_RaKa = new Mat33(0);
            m_RaKa.MakeZero();
            m_RmKm = new Mat33(0);
            m_RmKm.MakeZero();
            m_RgKg = new Mat33(0);
            m_RgKg.MakeZero();

            // With gain 1 and offset 0, the converted temperature equals the raw temperature until
            // a load replaces them.
            m_Kt = 1.0;
            m_bt = 0.0;
            m_temperatureDeltas_acc = new Vect3();
            m_temperatureDeltas_mag = new Vect3();
            m_temperatureDeltas_gyro = new Vect3();

            // Allocated once and reused by every Convert call to hold bias-corrected values before
            // the matrix product.
            t_tmpAcc = new Vect3();
            t_tmpMag = new Vect3();
            t_tmpGyro = new Vect3();

            m_calVersion = 0; // rev numbers are different from the symbolic version numbers in %.MAT

            // With version 0, every CouldHave check compares 1 against thresholds of 2 or more and
            // returns false. The Void calls then give the optional blocks the neutral values that
            // the Has checks read as absent.
            VoidTemperatureParameters();
            VoidFrequencyParameters();
            VoidCaseRotation();
            VoidHardIronMagnetBias();
        }

        /// <summary>
        /// Runs the default constructor first, so the scratch vectors exist before Copy assigns the
        /// calibration fields.
        /// </summary>
        public CalibrationData(CalibrationData other)
            : this()
        {
            Copy(other);
        }

        /// <summary>
        /// With all deltas zero, the temperature term in Convert adds nothing whatever the raw
        /// temperature, and HasTemperatureParameters returns false.
        /// </summary>
        public void VoidTemperatureParameters()
        {
            m_temperatureDeltas_acc.MakeZero();
            m_temperatureDeltas_mag.MakeZero();
            m_temperatureDeltas_gyro.MakeZero();
            m_temperatureReference = 0.0;
        }
        /// <summary>
        /// Factor 0 * temp + 1 = 1, so Convert passes the frequency through unchanged and
        /// HasFreqCalParameters returns false.
        /// </summary>
        public void VoidFrequencyParameters()
        {
            m_freq_m = 0.0;
            m_freq_b = 1.0;
        }
        /// <summary>
        /// w = 1 with a zero vector part is exactly the value HasCasingCalParameters treats as no
        /// casing calibration.
        /// </summary>
        public void VoidCaseRotation()
        {
            m_caseRotation = new Quaternion(1.0, 0.0, 0.0, 0.0);
        }
        /// <summary>
        /// Convert subtracts (m_bm - hard iron bias), so a zero vector leaves m_bm as the whole
        /// magnetic offset.
        /// </summary>
        public void VoidHardIronMagnetBias()
        {
            m_hardIronMagnetBias = new Vect3();
            m_hardIronMagnetBias.MakeZero();
        }
        ~CalibrationData()
        {
        }

        /// <summary>
        /// Only meaningful after a load, because the constructor leaves this matrix at zero.
        /// </summary>
        public Mat33 Get_RmKm()
        {
            return m_RmKm;
        }

        public Vect3 Get_bm()
        {
            return m_bm;
        }

        public Vect3 Get_TempDeltas_Mag()
        {
            return m_temperatureDeltas_mag;
        }

        public double Get_TempReference()
        {
            return m_temperatureReference;
        }

        /// <summary>
        /// Convert applies this bias as an offset and not through a matrix, so no combined matrix
        /// has to be rebuilt after setting it.
        /// </summary>
        public void Set_HardIronMagnetBias(ref Vect3 hardIronMagnetBias)
        {
            m_hardIronMagnetBias = hardIronMagnetBias;
        }

        public Vect3 Get_HardIronMagnetBias()
        {
            return m_hardIronMagnetBias;
        }

        /// <summary>
        /// The combined matrices are taken from other as they are, not recomputed, so they match
        /// the copied R and K only if they matched in other.
        /// </summary>
        public void Copy(CalibrationData other)
        {
            m_calVersion = other.m_calVersion;

            m_Ra = other.m_Ra;
            m_Ka = other.m_Ka;
            m_ba = other.m_ba;

            m_Rg = other.m_Rg;
            m_Kg = other.m_Kg;
            m_bg = other.m_bg;

            m_Rm = other.m_Rm;
            m_Km = other.m_Km;
            m_bm = other.m_bm;

            m_RaKa = other.m_RaKa;
            m_RmKm = other.m_RmKm;
            m_RgKg = other.m_RgKg;

            m_temperatureDeltas_acc = other.m_temperatureDeltas_acc;
            m_temperatureDeltas_mag = other.m_temperatureDeltas_mag;
            m_temperatureDeltas_gyro = other.m_temperatureDeltas_gyro;
            m_temperatureDeltas_acc = other.m_temperatureDeltas_acc;
            m_temperatureDeltas_mag = other.m_temperatureDeltas_mag;
            m_temperatureDeltas_gyro = other.m_temperatureDeltas_gyro;
            m_temperatureReference = other.m_temperatureReference;

            m_freq_m = other.m_freq_m;
            m_freq_b = other.m_freq_b;

            m_caseRotation = other.m_caseRotation;
            m_hardIronMagnetBias = other.m_hardIronMagnetBias;
        }

        /// <summary>
        /// The format number is one above m_calVersion. For example, m_calVersion 3 gives 4, which
        /// allows alignment, temperature and frequency blocks but not casing (5) or hard iron (6).
        /// </summary>
        public static bool CouldHaveAlignementParameters(int memoryCalFormat)
        {
            return memoryCalFormat >= 2;
        }

        public bool CouldHaveAlignementParameters()
        {
            // Adds one so that the stored calibration version maps onto the memory format
            // numbering these static thresholds use.
            return CouldHaveAlignementParameters(m_calVersion + 1);
        }

        /// <summary>
        /// Judged from content, not from version: any of the three alignment matrices failing
        /// IsDiagonal counts as alignment data.
        /// </summary>
        public bool HasAlignmentParameters()
        {
            if (!m_Ra.IsDiagonal()) return true;
            if (!m_Rg.IsDiagonal()) return true;
            if (!m_Rm.IsDiagonal()) return true;
            return false;
        }

        public static bool CouldHaveTemperatureParameters(int memoryCalFormat)
        {
            return memoryCalFormat >= 3;
        }
        public bool CouldHaveTemperatureParameters()
        {
            return CouldHaveTemperatureParameters(m_calVersion + 1);
        }
        /// <summary>
        /// True as soon as any delta vector has a non-zero norm or the reference temperature is
        /// non-zero.
        /// </summary>
        public bool HasTemperatureParameters()
        {
            if (m_temperatureDeltas_acc.Norm() != 0.0) return true;
            if (m_temperatureDeltas_mag.Norm() != 0.0) return true;
            if (m_temperatureDeltas_gyro.Norm() != 0.0) return true;
            if (m_temperatureReference != 0.0) return true;
            return false;
        }

        public static bool CouldHaveFreqCalParameters(int memoryCalFormat)
        {
            return memoryCalFormat >= 4;
        }
        public bool CouldHaveFreqCalParameters()
        {
            return CouldHaveFreqCalParameters(m_calVersion + 1);
        }
        public bool HasFreqCalParameters()
        {
            // True when either coefficient differs from the neutral pair (0, 1) set by
            // VoidFrequencyParameters.
            if (m_freq_m != 0.0 || m_freq_b != 1.0) return true;
            return false;
        }
        public static bool CouldHaveCasingCalParameters(int memoryCalFormat)
        {
            return memoryCalFormat >= 5;
        }
        public bool CouldHaveCasingCalParameters()
        {
            return CouldHaveCasingCalParameters(m_calVersion + 1);
        }
        public bool HasCasingCalParameters()
        {
            // Exact comparison against the identity quaternion that VoidCaseRotation writes.
            if (m_caseRotation.m_w != 1 || m_caseRotation.m_x != 0 || m_caseRotation.m_y != 0 || m_caseRotation.m_z != 0) return true;
            return false;
        }

        public static bool CouldHaveHardIronParameters(int memoryCalFormat)
        {
            return memoryCalFormat >= 6;
        }
        public bool CouldHaveHardIronParameters()
        {
            return CouldHaveHardIronParameters(m_calVersion + 1);
        }
        public bool HasHardIronMagCalParameters()
        {
            // True if any component is non-zero, compared exactly.
            if (m_hardIronMagnetBias.m_x != 0 || m_hardIronMagnetBias.m_y != 0 || m_hardIronMagnetBias.m_z != 0) return true;
            return false;
        }

        public Quaternion GetCasingQuaterion()
        {
            return m_caseRotation;
        }

        /// <summary>
        /// For each axis the steps are: subtract the temperature slope times (raw temp - reference)
        /// and the bias, multiply by the combined matrix, then rotate by the case quaternion. For
        /// example, reference 25, raw temp 35, acc x slope 0.2, ba x 10 and raw acc x 1000 give
        /// 1000 - 0.2 * 10 - 10 = 988 before the matrix. The frequency factor and temperature use
        /// the raw temperature, not the difference.
        /// </summary>
        public void Convert(ref RawFrameData rawData, ref ConvertedFrameData convertedData, double freq)
        {
            double tempDelta = rawData.m_temp - m_temperatureReference;

            t_tmpAcc.SetValues(rawData.m_accX - m_temperatureDeltas_acc.m_x * tempDelta - m_ba.m_x, rawData.m_accY - m_temperatureDeltas_acc.m_y * tempDelta - m_ba.m_y, rawData.m_accZ - m_temperatureDeltas_acc.m_z * tempDelta - m_ba.m_z);
            // The magnetometer offset is m_bm minus the hard iron bias. With bm x 50 and a hard
            // iron x of 5, 45 is subtracted.
            t_tmpMag.SetValues(rawData.m_magX - m_temperatureDeltas_mag.m_x * tempDelta - (m_bm.m_x - m_hardIronMagnetBias.m_x), rawData.m_magY - m_temperatureDeltas_mag.m_y * tempDelta - (m_bm.m_y - m_hardIronMagnetBias.m_y), rawData.m_magZ - m_temperatureDeltas_mag.m_z * tempDelta - (m_bm.m_z - m_hardIronMagnetBias.m_z));
            t_tmpGyro.SetValues(rawData.m_gyroX - m_temperatureDeltas_gyro.m_x * tempDelta - m_bg.m_x, rawData.m_gyroY - m_temperatureDeltas_gyro.m_y * tempDelta - m_bg.m_y, rawData.m_gyroZ - m_temperatureDeltas_gyro.m_z * tempDelta - m_bg.m_z);

            // Results go straight into convertedData, and the following rotation reads them back
            // from there.
            convertedData.m_acc.Prod(ref m_RaKa, ref t_tmpAcc);
            convertedData.m_mag.Prod(ref m_RmKm, ref t_tmpMag);
            convertedData.m_gyro.Prod(ref m_RgKg, ref t_tmpGyro);

            // The same vector is passed as both input and output, so each rotation overwrites the
            // product in place.
            MathTypeConversion.MultVect3ByQuaternion(ref convertedData.m_acc, ref m_caseRotation, ref convertedData.m_acc);
            MathTypeConversion.MultVect3ByQuaternion(ref convertedData.m_mag, ref m_caseRotation, ref convertedData.m_mag);
            MathTypeConversion.MultVect3ByQuaternion(ref convertedData.m_gyro, ref m_caseRotation, ref convertedData.m_gyro);

            // Example: Kt 0.5, bt 10 and raw 60 give 0.5 * (60 - 10) = 25.
            convertedData.m_temp = m_Kt*(rawData.m_temp - m_bt);

            // Example: m 0.001, b 1 and raw temp 20 give a factor of 1.02, so a frequency of 100
            // becomes 102.
            freq *= (m_freq_m * rawData.m_temp + m_freq_b);
            convertedData.m_freq = freq;
            convertedData.m_uniqueID = rawData.m_uniqueID;
        }

        /// <summary>
        /// Returns false on any exception, including a missing element, where indexing the empty
        /// node list or reading InnerText throws. Fields read before the failure keep their new
        /// values, and the combined matrices are not rebuilt on that path.
        /// </summary>
        public bool LoadFromFile(String fileName)
        {
            try
            {
                // parse the xml calibration data
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch external resources referenced from the
                // document.
                doc.XmlResolver = null;
                doc.Load(fileName);

                // Every value is looked up under the first SensorData element only.
                XmlNodeList sensorDataLst = doc.GetElementsByTagName("SensorData");

                // Four slots cover the largest single read, the case quaternion.
                double[] buffer = new double[4];
                buffer[0] = 0;

                if (!Misc.ReadDoublesFromString(((XmlElement)sensorDataLst[0]).GetElementsByTagName("Version")[0].InnerText, 1, buffer)) return false;
                // SaveToFile writes the version as "N.0". It is read as a double and truncated
                // here, and it must be set before the CouldHave checks below.
                m_calVersion = (int)buffer[0];

                XmlNodeList RaLst = ((XmlElement)sensorDataLst[0]).GetElementsByTagName("Ra");
                if (!m_Ra.ReadFromString(RaLst[0].InnerText)) return false;
                XmlNodeList KaLst = ((XmlElement)sensorDataLst[0]).GetElementsByTagName("Ka");
                if (!m_Ka.ReadFromString(KaLst[0].InnerText)) return false;
                XmlNodeList baLst = ((XmlElement)sensorDataLst[0]).GetElementsByTagName("ba");
                if (!m_ba.ReadFromString(baLst[0].InnerText)) return false;

                XmlNodeList RgLst = ((XmlElement)sensorDataLst[0]).GetElementsByTagName("Rg");
                if (!m_Rg.ReadFromString(RgLst[0].InnerText)) return false;
                XmlNodeList KgLst = ((XmlElement)sensorDataLst[0]).GetElementsByTagName("Kg");
                if (!m_Kg.ReadFromString(KgLst[0].InnerText)) return false;
                XmlNodeList bgLst = ((XmlElement)sensorDataLst[0]).GetElementsByTagName("bg");
                if (!m_bg.ReadFromString(bgLst[0].InnerText)) return false;

                XmlNodeList RmLst = ((XmlElement)sensorDataLst[0]).GetElementsByTagName("Rm");
                if (!m_Rm.ReadFromString(RmLst[0].InnerText)) return false;
                XmlNodeList KmLst = ((XmlElement)sensorDataLst[0]).GetElementsByTagName("Km");
                if (!m_Km.ReadFromString(KmLst[0].InnerText)) return false;
                XmlNodeList bmLst = ((XmlElement)sensorDataLst[0]).GetElementsByTagName("bm");
                if (!m_bm.ReadFromString(bmLst[0].InnerText)) return false;

                if (!Misc.ReadDoublesFromString(((XmlElement)sensorDataLst[0]).GetElementsByTagName("Kt")[0].InnerText, 1, buffer)) return false;
                m_Kt = buffer[0];
                if (!Misc.ReadDoublesFromString(((XmlElement)sensorDataLst[0]).GetElementsByTagName("bt")[0].InnerText, 1, buffer)) return false;
                m_bt = buffer[0];

                // Optional blocks are read only when the version allows them; otherwise they are
                // reset to neutral values, so stale data from an earlier load does not remain.
                if (CouldHaveTemperatureParameters())
                {
                    XmlNodeList temperatureDeltas_acc_lst = ((XmlElement)sensorDataLst[0]).GetElementsByTagName("Acc_Temperature_Deltas");
                    if (!m_temperatureDeltas_acc.ReadFromString(temperatureDeltas_acc_lst[0].InnerText)) return false;

                    XmlNodeList temperatureDeltas_mag_lst = ((XmlElement)sensorDataLst[0]).GetElementsByTagName("Mag_Temperature_Deltas");
                    if (!m_temperatureDeltas_mag.ReadFromString(temperatureDeltas_mag_lst[0].InnerText)) return false;

                    XmlNodeList temperatureDeltas_gyro_lst = ((XmlElement)sensorDataLst[0]).GetElementsByTagName("Gyro_Temperature_Deltas");
                    if (!m_temperatureDeltas_gyro.ReadFromString(temperatureDeltas_gyro_lst[0].InnerText)) return false;

                    if (!Misc.ReadDoublesFromString(((XmlElement)sensorDataLst[0]).GetElementsByTagName("Reference_Temperature")[0].InnerText, 1, buffer)) return false;
                    m_temperatureReference = buffer[0];
                }
                else VoidTemperatureParameters();

                if (CouldHaveFreqCalParameters())
                {
                    // Two numbers in one element: the temperature slope first, then the offset.
                    if (!Misc.ReadDoublesFromString(((XmlElement)sensorDataLst[0]).GetElementsByTagName("Freq_temp_cal_data")[0].InnerText, 2, buffer)) return false;
                    m_freq_m = buffer[0];
                    m_freq_b = buffer[1];
                }
                else VoidFrequencyParameters();

                if (CouldHaveCasingCalParameters())
                {
                    // Order in the file is w, x, y, z, the same order SaveToFile writes.
                    if (!Misc.ReadDoublesFromString(((XmlElement)sensorDataLst[0]).GetElementsByTagName("Case_Quaternion")[0].InnerText, 4, buffer)) return false;
                    m_caseRotation.m_w = buffer[0];
                    m_caseRotation.m_x = buffer[1];
                    m_caseRotation.m_y = buffer[2];
                    m_caseRotation.m_z = buffer[3];
                }
                else VoidCaseRotation();

                if (CouldHaveHardIronParameters())
                {
                    if (!Misc.ReadDoublesFromString(((XmlElement)sensorDataLst[0]).GetElementsByTagName("Correction_Bm")[0].InnerText, 3, buffer)) return false;
                    m_hardIronMagnetBias.m_x = buffer[0];
                    m_hardIronMagnetBias.m_y = buffer[1];
                    m_hardIronMagnetBias.m_z = buffer[2];
                }
                else VoidHardIronMagnetBias();
            }
            catch
            {
                return false;
            }
            // Runs only after the whole try block succeeds. It combines each alignment matrix with
            // its gain vector into the single matrix Convert applies.
            m_RaKa.ProductColumn(ref m_Ra, ref m_Ka);
            m_RmKm.ProductColumn(ref m_Rm, ref m_Km);
            m_RgKg.ProductColumn(ref m_Rg, ref m_Kg);
            return true;
        }

        /// <summary>
        /// calFormat is stored as m_calVersion directly, and the CouldHave checks still add one to
        /// it. Always returns true; array lengths are not checked, so a short array throws here
        /// rather than returning false.
        /// </summary>
        public bool LoadFromMemory(float[] ka, float[] ba, float[] km, float[] bm, float[] kg, float[] bg, float kt, float bt, bool withAlignmentParameters, bool withTemperatureCalibration, float[] deltaTemperatures, float refTemperature, bool withFreqCal, float[] freqCalMB, bool withCasingCal, float[] quat, bool withNewMagBias, float[] magBias, int calFormat)
        {
            m_calVersion = calFormat;
            // Without alignment, ka, km and kg hold three gains each and the matrices are
            // identity. With alignment, they hold nine row-major entries each and the gains become
            // 1, so the matrix carries the whole scale.
            if (!withAlignmentParameters)
            {
                m_Ra.MakeIdentity();
                m_Rm.MakeIdentity();
                m_Rg.MakeIdentity();
                m_Ka.SetValues(ka);
                m_Km.SetValues(km);
                m_Kg.SetValues(kg);
            }
            else
            {
                m_Ra.SetValuesByRows(ka);
                m_Rm.SetValuesByRows(km);
                m_Rg.SetValuesByRows(kg);

                m_Ka.SetValues(1.0, 1.0, 1.0);
                m_Km.SetValues(1.0, 1.0, 1.0);
                m_Kg.SetValues(1.0, 1.0, 1.0);
            }

            m_ba.SetValues(ba);
            m_bm.SetValues(bm);
            m_bg.SetValues(bg);
            m_Kt = kt;
            m_bt = bt;
            // Done before the optional blocks because the products depend only on R and K.
            m_RaKa.ProductColumn(ref m_Ra, ref m_Ka);
            m_RmKm.ProductColumn(ref m_Rm, ref m_Km);
            m_RgKg.ProductColumn(ref m_Rg, ref m_Kg);

            if (withTemperatureCalibration)
            {
                // Layout of the nine deltas: 0 to 2 accelerometer, 3 to 5 magnetometer, 6 to 8
                // gyroscope, each as x, y, z.
                m_temperatureDeltas_acc.SetValues((double)deltaTemperatures[0], (double)deltaTemperatures[1], (double)deltaTemperatures[2]);
                m_temperatureDeltas_mag.SetValues((double)deltaTemperatures[3], (double)deltaTemperatures[4], (double)deltaTemperatures[5]);
                m_temperatureDeltas_gyro.SetValues((double)deltaTemperatures[6], (double)deltaTemperatures[7], (double)deltaTemperatures[8]);
                m_temperatureReference = refTemperature;
            }
            else VoidTemperatureParameters();

            // freqCalMB holds the slope at index 0 and the offset at index 1, as Convert uses
            // them.
            if (withFreqCal)
            {
                m_freq_m = freqCalMB[0];
                m_freq_b = freqCalMB[1];
            }
            else VoidFrequencyParameters();

            if (withCasingCal)
            {
                // Index order w, x, y, z, matching the order GetFromMemory returns.
                m_caseRotation.m_w = quat[0];
                m_caseRotation.m_x = quat[1];
                m_caseRotation.m_y = quat[2];
                m_caseRotation.m_z = quat[3];
            }
            else m_caseRotation.MakeZero();

            if (withNewMagBias)
            {
                m_hardIronMagnetBias.m_x = magBias[0];
                m_hardIronMagnetBias.m_y = magBias[1];
                m_hardIronMagnetBias.m_z = magBias[2];
            }
            else m_hardIronMagnetBias.MakeZero();

            return true;
        }

        /// <summary>
        /// The alignment layout is chosen from the matrix contents, but every has-flag comes from
        /// the version through CouldHave. A block the format allows is therefore reported as
        /// present even when its values are neutral. The output arrays need 9 temperature deltas, 2
        /// frequency values, 4 quaternion values and 3 bias values.
        /// </summary>
        public bool GetFromMemory(float[] ka, float[] ba, float[] km, float[] bm, float[] kg, float[] bg, ref float kt, ref float bt, ref Boolean hasTemperatureCalibration, float[] deltaTemperatures, ref float refTemperature, ref Boolean hasFreqCalibration, float[] freqCalMB, ref Boolean hasCasingCalibration, float[] casingQuat, ref Boolean hasNewMagBias, float[] difMagBias)
        {
            // The choice between 9 and 3 values mirrors LoadFromMemory, so the output arrays must
            // be large enough for whichever layout applies. LoadFromMemory takes them as the whole
            // scale (identity matrices, or gains of 1), so the products are given here.
            if (!HasAlignmentParameters())
            {
                // Diagonal of the combined matrix, that is, alignment diagonal times gain, which
                // LoadFromMemory accepts as plain gains.
                m_RaKa.GetDiagonal(ka);
                m_RmKm.GetDiagonal(km);
                m_RgKg.GetDiagonal(kg);
            }
            else
            {
                // Nine row-major values. LoadFromMemory reads these into R and sets K to 1, which
                // reproduces the same product.
                m_RaKa.GetValuesByRows(ka);
                m_RmKm.GetValuesByRows(km);
                m_RgKg.GetValuesByRows(kg);
            }

            m_ba.GetValues(ba);
            m_bm.GetValues(bm);
            m_bg.GetValues(bg);
            
            kt = (float)m_Kt; // gtt
            bt = (float)m_bt;

            // When the format has no temperature block, deltaTemperatures and refTemperature are
            // left untouched.
            if (CouldHaveTemperatureParameters())
            {

                deltaTemperatures[0] = (float)m_temperatureDeltas_acc.m_x; // g_delta_temp
                deltaTemperatures[1] = (float)m_temperatureDeltas_acc.m_y;
                deltaTemperatures[2] = (float)m_temperatureDeltas_acc.m_z;
                deltaTemperatures[3] = (float)m_temperatureDeltas_mag.m_x;
                deltaTemperatures[4] = (float)m_temperatureDeltas_mag.m_y;
                deltaTemperatures[5] = (float)m_temperatureDeltas_mag.m_z;
                deltaTemperatures[6] = (float)m_temperatureDeltas_gyro.m_x;
                deltaTemperatures[7] = (float)m_temperatureDeltas_gyro.m_y;
                deltaTemperatures[8] = (float)m_temperatureDeltas_gyro.m_z;
                refTemperature = (float)m_temperatureReference;
                hasTemperatureCalibration = true;
            }
            else
            {
                hasTemperatureCalibration = false; // global docked temperature calibration
            }

            if (CouldHaveFreqCalParameters())
            {
                hasFreqCalibration = true;
                freqCalMB[0] = (float)m_freq_m; // g_freq_cal coefficients (K*f/f+b)
                freqCalMB[1] = (float)m_freq_b;
            }
            else hasFreqCalibration = false;

            if (CouldHaveCasingCalParameters())
            {
                hasCasingCalibration = true;
                // Written in w, x, y, z order to match the quat array LoadFromMemory reads.
                casingQuat[0] = (float)m_caseRotation.m_w;
                casingQuat[1] = (float)m_caseRotation.m_x;
                casingQuat[2] = (float)m_caseRotation.m_y;
                casingQuat[3] = (float)m_caseRotation.m_z;
            }
            else hasCasingCalibration = false;

            if (CouldHaveHardIronParameters())
            {
                hasNewMagBias = true; // is casing quaternion and delta magnetic bias defined in memory
                difMagBias[0] = (float)m_hardIronMagnetBias.m_x;
                difMagBias[1] = (float)m_hardIronMagnetBias.m_y;
                difMagBias[2] = (float)m_hardIronMagnetBias.m_z;
            }
            else hasNewMagBias = false;

            return true;
        }

        /// <summary>
        /// Writes R, K and b separately, not the combined matrices; LoadFromFile recomputes those
        /// after reading. Returns false on any exception during writing.
        /// </summary>
        public bool SaveToFile(String fileName)
        {
            try
            {
                // The decimal point is fixed to "." so the file reads back the same whatever the
                // culture of the machine that writes it.
                System.Globalization.NumberFormatInfo numberFormat = new System.Globalization.NumberFormatInfo();
                numberFormat.NumberDecimalSeparator = ".";

                System.IO.StreamWriter fs = new System.IO.StreamWriter(fileName);
                string str = null;
                str = string.Format(numberFormat, "<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                fs.WriteLine(str);
                str = string.Format(numberFormat, "<SensorData>");
                fs.WriteLine(str);
                fs.WriteLine("");
                // Written with a ".0" suffix. LoadFromFile reads it as a double and truncates it
                // to the integer version.
                str = string.Format(numberFormat, "  <Version> {0}.0 </Version>", m_calVersion);
                fs.WriteLine(str);
                fs.WriteLine("");
                // Nine entries in row-major order, [0,0] through [2,2].
                str = string.Format(numberFormat, "  <Ra>{0} {1} {2} {3} {4} {5} {6} {7} {8}</Ra>", m_Ra[0, 0], m_Ra[0, 1], m_Ra[0, 2], m_Ra[1, 0], m_Ra[1, 1], m_Ra[1, 2], m_Ra[2, 0], m_Ra[2, 1], m_Ra[2, 2]);
                fs.WriteLine(str);
                str = string.Format(numberFormat, "  <Ka>{0} {1} {2}</Ka>", m_Ka.m_x, m_Ka.m_y, m_Ka.m_z);
                fs.WriteLine(str);
                str = string.Format(numberFormat, "  <ba>{0} {1} {2}</ba>", m_ba.m_x, m_ba.m_y, m_ba.m_z);
                fs.WriteLine(str);

                str = string.Format(numberFormat, "");
                fs.WriteLine(str);

                str = string.Format(numberFormat, "  <Rg>{0} {1} {2} {3} {4} {5} {6} {7} {8}</Rg>", m_Rg[0, 0], m_Rg[0, 1], m_Rg[0, 2], m_Rg[1, 0], m_Rg[1, 1], m_Rg[1, 2], m_Rg[2, 0], m_Rg[2, 1], m_Rg[2, 2]);
                fs.WriteLine(str);
                str = string.Format(numberFormat, "  <Kg>{0} {1} {2}</Kg>", m_Kg.m_x, m_Kg.m_y, m_Kg.m_z);
                fs.WriteLine(str);
                str = string.Format(numberFormat, "  <bg>{0} {1} {2}</bg>", m_bg.m_x, m_bg.m_y, m_bg.m_z);
                fs.WriteLine(str);
                // Always written as nine zeros. LoadFromFile does not read this element.
                str = string.Format(numberFormat, "  <Kga>0 0 0 0 0 0 0 0 0</Kga>");
                fs.WriteLine(str);


                str = string.Format(numberFormat, "");
                fs.WriteLine(str);

                str = string.Format(numberFormat, "  <Rm>{0} {1} {2} {3} {4} {5} {6} {7} {8}</Rm>", m_Rm[0, 0], m_Rm[0, 1], m_Rm[0, 2], m_Rm[1, 0], m_Rm[1, 1], m_Rm[1, 2], m_Rm[2, 0], m_Rm[2, 1], m_Rm[2, 2]);
                fs.WriteLine(str);
                str = string.Format(numberFormat, "  <Km>{0} {1} {2}</Km>", m_Km.m_x, m_Km.m_y, m_Km.m_z);
                fs.WriteLine(str);
                str = string.Format(numberFormat, "  <bm>{0} {1} {2}</bm>", m_bm.m_x, m_bm.m_y, m_bm.m_z);
                fs.WriteLine(str);

                str = string.Format(numberFormat, "");
                fs.WriteLine(str);

                str = string.Format(numberFormat, "  <Kt> {0} </Kt>", m_Kt);
                fs.WriteLine(str);
                str = string.Format(numberFormat, "  <bt> {0} </bt>", m_bt);
                fs.WriteLine(str);

                fs.WriteLine("");

                // Each optional block uses the same CouldHave gate as LoadFromFile, so a file
                // saved here carries exactly the elements that a load of the same version expects.
                if (CouldHaveTemperatureParameters())
                {
                    str = string.Format(numberFormat, "  <Acc_Temperature_Deltas>{0} {1} {2}</Acc_Temperature_Deltas>", m_temperatureDeltas_acc.m_x, m_temperatureDeltas_acc.m_y, m_temperatureDeltas_acc.m_z);
                    fs.WriteLine(str);
                    str = string.Format(numberFormat, "  <Mag_Temperature_Deltas>{0} {1} {2}</Mag_Temperature_Deltas>", m_temperatureDeltas_mag.m_x, m_temperatureDeltas_mag.m_y, m_temperatureDeltas_mag.m_z);
                    fs.WriteLine(str);
                    str = string.Format(numberFormat, "  <Gyro_Temperature_Deltas>{0} {1} {2}</Gyro_Temperature_Deltas>", m_temperatureDeltas_gyro.m_x, m_temperatureDeltas_gyro.m_y, m_temperatureDeltas_gyro.m_z);
                    fs.WriteLine(str);
                    str = string.Format(numberFormat, "  <Reference_Temperature> {0} </Reference_Temperature>", m_temperatureReference);
                    fs.WriteLine(str);
                    str = string.Format(numberFormat, "");
                    fs.WriteLine(str);
                }

                if (CouldHaveFreqCalParameters())
                {
                    str = string.Format(numberFormat, "  <Freq_temp_cal_data> {0} {1} </Freq_temp_cal_data>", m_freq_m, m_freq_b);
                    fs.WriteLine(str);
                    fs.WriteLine("");
                }

                if (CouldHaveCasingCalParameters())
                {
                    str = string.Format(numberFormat, "  <Case_Quaternion> {0} {1} {2} {3} </Case_Quaternion>", m_caseRotation.m_w, m_caseRotation.m_x, m_caseRotation.m_y, m_caseRotation.m_z);
                    fs.WriteLine(str);
                    fs.WriteLine("");
                }

                if (CouldHaveHardIronParameters())
                {
                    str = string.Format(numberFormat, "  <Correction_Bm> {0} {1} {2} </Correction_Bm>", m_hardIronMagnetBias.m_x, m_hardIronMagnetBias.m_y, m_hardIronMagnetBias.m_z);
                    fs.WriteLine(str);
                    fs.WriteLine("");
                }

                str = string.Format(numberFormat, "</SensorData>");
                fs.WriteLine(str);

                // Closing flushes the buffered writer. Without it, the file could end before the
                // closing tag.
                fs.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accelerometer block: alignment matrix, per-axis gain and bias. The gyroscope and
        /// magnetometer blocks below follow the same pattern.
        /// </summary>
        protected Mat33 m_Ra;
        protected Vect3 m_Ka;
        protected Vect3 m_ba;

        protected Mat33 m_Rg;
        protected Vect3 m_Kg;
        protected Vect3 m_bg;

        protected Mat33 m_Rm;
        protected Vect3 m_Km;
        protected Vect3 m_bm;

        /// <summary>
        /// Cached products of each alignment matrix and its gain, used by Convert on every frame.
        /// </summary>
        protected Mat33 m_RaKa;
        protected Mat33 m_RmKm;
        protected Mat33 m_RgKg;


        /// <summary>
        /// Converted temperature = m_Kt * (raw - m_bt).
        /// </summary>
        protected double m_Kt;
        protected double m_bt;
       
        /// <summary>
        /// Per-axis slopes multiplied by (raw temperature - m_temperatureReference) and subtracted
        /// from each raw reading.
        /// </summary>
        protected Vect3 m_temperatureDeltas_acc;
        protected Vect3 m_temperatureDeltas_mag;
        protected Vect3 m_temperatureDeltas_gyro;
        protected double m_temperatureReference;

        // Local temporary vectors
        protected Vect3 t_tmpAcc;
        protected Vect3 t_tmpMag;
        protected Vect3 t_tmpGyro;

        /// <summary>
        /// Calibration format number. The CouldHave checks add one to it before comparing it with
        /// their thresholds of 2 to 6.
        /// </summary>
        protected int m_calVersion;
    }
}
