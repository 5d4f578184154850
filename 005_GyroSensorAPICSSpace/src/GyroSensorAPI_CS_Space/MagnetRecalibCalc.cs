using System;
using System.IO;
using System.Collections;
using System.Globalization;

namespace GyroSensorAPI_CS_Space
{
	// Summary:
	//     Calculates a new hardware offset correction based on a recording made on the Turntable, with the 
	//    source sensor being steady during the whole process.
	class MagnetRecalibCalc
	{
		//*************************************
		//	Protected member variables and methods
		//*************************************
		protected ArrayList m_inputRawData;
		protected CalibrationData m_originalCalData;
		protected CalibrationData m_newCalData;

		
		//*************************************
		//	Public member variables and methods
		//*************************************
		public MagnetRecalibCalc()
		{
			m_inputRawData = new ArrayList();
			m_originalCalData = null;
			m_newCalData = null;
		}		// End of constructor
		
		
		~MagnetRecalibCalc()
		{
		}

		/// <summary>
		/// Returns false and leaves GetNewCalibration unchanged if the file can't be read, the fit
		/// does not lower the objective, or the offset moves more than 120 in norm.
		/// </summary>
		public bool CalculateRecalibration(string rawFileName, ref CalibrationData calibData)
		{			
			if (!ReadRawData(rawFileName))
				return false;
			
			m_originalCalData = calibData;

			// Get the magnet hard iron shift.
			Vect3 xInit = m_originalCalData.Get_bm();

			// Get initial value of objective fn.
			double objFn_pre = EvalObjFn(ref xInit);
			
			// Calc the best fit offset, using simplex optim based on Nelder-Mead method
			Vect3 xSol = SolveBySimplex(ref xInit);
			
			// Double-check that it has optimized the original objective fn.
			if (EvalObjFn(ref xSol) >= objFn_pre)	//Control if the result is worse.
				return false;
			
			//Double-check that the offset hasn't moved too much.
			if ((xInit - xSol).Norm() > 120)	//Control if it has moved too much.
				return false;

			// Correct offset with temperature 
			Vect3 sol = CorrectNewOffsetWithTemp(ref xSol);
				
			
			// Create a new calibration data, for thread-safe storage. 
			//     The calibData parameter is under no circumstance to be modified.
			m_newCalData = new CalibrationData(m_originalCalData);
			// Only the copy is changed; the caller's calibData keeps the original bias.
			m_newCalData.Set_HardIronMagnetBias(ref sol);

			return true;
		}		// End of method CalculateRecalibration
		
		
		public CalibrationData GetNewCalibration()
		{
			return m_newCalData;
		}		// End of method GetNewCalibrationData
		
		
		// Read the magnet and temperature values of the raw recording.
		protected bool ReadRawData(string rawFileName)
		{
			StreamReader sr;

			try
			{
				sr = new StreamReader(rawFileName);
			}
			catch
			{
				return false;
			}

			if(sr == null)
				return false;

			string line;

			m_inputRawData.Clear();
			
			// Read the data
			try
			{
			while ((line = sr.ReadLine()) != null)
			{
				// Each line is ';'-separated: fields 4 to 6 are magnet X/Y/Z and field 10 is
				// temperature, parsed with the invariant culture so '.' is the decimal point. A
				// short line or a bad number makes the read fail.
				string[] input = line.Split(';');
				double	mX = Double.Parse(input[4], CultureInfo.InvariantCulture);
				double	mY = Double.Parse(input[5], CultureInfo.InvariantCulture);
				double	mZ = Double.Parse(input[6], CultureInfo.InvariantCulture);
				double	temp = Double.Parse(input[10], CultureInfo.InvariantCulture);

				// Raw Data per sensor and time step
				RawFrameData rawFrameData;
				rawFrameData.m_accX = 0;
				rawFrameData.m_accY = 0;
				rawFrameData.m_accZ = 0;
				rawFrameData.m_gyroX = 0;
				rawFrameData.m_gyroY = 0;
				rawFrameData.m_gyroZ = 0;
				// Casting a double to ushort drops the fraction, and negative values do not
				// survive the cast.
				rawFrameData.m_magX = (ushort)mX;
				rawFrameData.m_magY = (ushort)mY;
				rawFrameData.m_magZ = (ushort)mZ;
				rawFrameData.m_temp = (ushort)temp;
				rawFrameData.m_count = 0;
				rawFrameData.m_cycle = 0;
				rawFrameData.m_uniqueID = 0;
				m_inputRawData.Add(rawFrameData);
			}
			
			}
			catch
			{
				return false;
			}
			finally
			{
				sr.Close();
			}
			return true;
		}		// End of method ReadRawData.
		
		
		/// <summary>
		/// The objective is the variance-like sum of squared differences between each corrected
		/// field norm and their mean. It is 0 when all norms are equal, as a steady sensor on a
		/// turntable should give. An empty recording gives NaN.
		/// </summary>
		protected double EvalObjFn(ref Vect3 x)
		{
			double result = 0.0;
			int nData = m_inputRawData.Count;
			Vect3 tempVect, digitVect;
			Mat33 sensorCorrMatrix = m_originalCalData.Get_RmKm();
			double[] currentNorms = new double[nData];
			double avgNorms;
			double tempDiff;
			double sumNorms = 0;
			
			// Calc the average scaled norm.
			for (int i = 0; i < nData; i++)
			{
				RawFrameData rawFrameData = (RawFrameData)m_inputRawData[i];
				
				digitVect.m_x = rawFrameData.m_magX - x.m_x;
				digitVect.m_y = rawFrameData.m_magY - x.m_y;
				digitVect.m_z = rawFrameData.m_magZ - x.m_z;
				
				tempVect = sensorCorrMatrix * digitVect;
				currentNorms[i] = tempVect.Norm();
				sumNorms += currentNorms[i];
			}
			
			avgNorms = sumNorms/nData;
			
			// Add-up the squared distances from the average.
			for (int i = 0; i < nData; i++)
			{
				tempDiff = currentNorms[i] - avgNorms;
				result += tempDiff * tempDiff;
			}
			
			return result;
		}		// End of method EvalObjFn
		
		
		protected Vect3 SolveBySimplex(ref Vect3 xInit)
		{
			Vect3 minSolution;
			
			// Constant values
			double simplexRadius = 60;
			double tolerance = 0.000001;
			// Candidates lie on the line from the worst vertex through the midpoint of the two
			// best. Scale 2 is the plain reflection, 3 expands it, 0.5 contracts inside it, and
			// the negative values go away from it.
			double[] scales = { -3, -2, -0.5, 0.5, 2, 3 };
			double contractionRatio = 0.5;
			
			int nTries = scales.Length;
			
			// Create initial 0 value
			Vect3[]	simplex = new Vect3[4];
			Vect3[] temporalSols = new Vect3[nTries];
			double[] objFnEvals = new double[4];
			double[] temporalSolsObjFn = new double[nTries];

			Vect3 avgMinusWorstPt;
			Vect3 worstSol;
			double worstObjFnEval;

			// Create initial simplex
			for (int i = 0; i < 4; i++)
			{
				// The start is xInit plus one vertex shifted 60 along each axis.
				simplex[i] = xInit;	//#simplex solutions
			}
			
			// Set the simplex
			simplex[1].m_x += simplexRadius;
			simplex[2].m_y += simplexRadius;
			simplex[3].m_z += simplexRadius;

			// Compute the objective function at the vertices of the simplex
			for (int i = 0; i<4; i++)
			{
				objFnEvals[i] = EvalObjFn(ref simplex[i]);
			}

			// Main optim loop:
			while (true)
			{
				// Arrange ascendingly.
				Array.Sort(objFnEvals, simplex);
				
				// Get the best solution
				minSolution = simplex[0];
				
				// Keep worst point
				worstSol = simplex[3];
				worstObjFnEval = objFnEvals[3];
				
				//  Control if simplex is sufficiently small to quit calculation (criteria: sum of the simplex edge lengths)
				double sum = (simplex[0] - simplex[1]).Norm() + (simplex[1] - simplex[2]).Norm() + (simplex[2] - simplex[3]).Norm() + (simplex[3] - simplex[0]).Norm();

				// Stops when the closed path 0-1-2-3-0 is shorter than 1e-6. There is no iteration
				// limit, so a non-finite objective can keep the loop going.
				if (sum < tolerance)
					break;

				// Generate new solutions
				avgMinusWorstPt = (0.5*(simplex[0]+simplex[1])) - worstSol;

				for (int i = 0; i < scales.Length; i++)
				{
					temporalSols[i] = worstSol + scales[i] * avgMinusWorstPt;	//   Candidate points
					temporalSolsObjFn[i] = EvalObjFn(ref temporalSols[i]);
				}
				
				// Find the minimum out of candidate solutions
				int minSolutionIndex = 0;
				double minSolutionFnEval = temporalSolsObjFn[0];
				
				for (int i = 1; i < nTries; i++)
				{
					if (temporalSolsObjFn[i] < minSolutionFnEval)
					{
						minSolutionFnEval = temporalSolsObjFn[i];
						minSolutionIndex = i;
					}
				}
				
				// Control if the minimum of the candidate solution values is smaller than the simplex's worst point
				if (minSolutionFnEval < worstObjFnEval)
				{
					// Update simplex.
					simplex[3] = temporalSols[minSolutionIndex];
					objFnEvals[3] = minSolutionFnEval;
				}
				else
				{
					// Shrink simplex
					for (int i = 1; i < 4; i++)
					{
						// The simplex is halved toward the best vertex whenever no candidate beats
						// the worst vertex.
						simplex[i] = simplex[0] + contractionRatio * (simplex[i] - simplex[0]);
						objFnEvals[i] = EvalObjFn(ref simplex[i]);
					}
				}
				
			}

			return minSolution;
		}		// End of method SolveBySimplex
		
		
		// Correct the result to match the Tw defined temp by using the slope.
		private Vect3 CorrectNewOffsetWithTemp(ref Vect3 xSol)
		{
			//  Calibration offset correction - subtract avg temperature times magnet's slope
			double avgTemp = 0;
			double refTemp;

			Vect3 bm;
			Vect3 tempDelta_mag;
			Vect3 result;

			for (int i = 0; i < m_inputRawData.Count; i++)
			{
				RawFrameData rawFrameData = (RawFrameData)m_inputRawData[i];
				avgTemp += rawFrameData.m_temp;
			}
			
			// Divides by zero for an empty recording.
			avgTemp /= m_inputRawData.Count;
			
			bm = m_originalCalData.Get_bm();
			tempDelta_mag = m_originalCalData.Get_TempDeltas_Mag();
			refTemp = m_originalCalData.Get_TempReference();
			
			// Example: with xSol = (10,0,0), bm = 0, slope (1,0,0), refTemp 30 and average temp
			// 25, the result is (10 - 5) * -1 = -5 in X.
			result = (xSol - bm - tempDelta_mag * (refTemp - avgTemp)) * (-1);
			return result;
		}	// End of method CorrectNewOffsetWithTemp
	}	// End of class MagnetRecalibCalc
}
