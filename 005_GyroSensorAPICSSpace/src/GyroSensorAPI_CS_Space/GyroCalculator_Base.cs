/*
 * Estimates orientation, velocity and position from converted accelerometer, magnetometer and gyro
 * frames. EvalRotationFrom_ACC_MAG builds an orientation from gravity and the magnetic field.
 * ComputeRefGravityAndMagnet averages the first 50 frames into a reference, and it must have
 * returned true before ProcessConvData_GyroPart runs, since the first processed frame starts from
 * m_quatAMRef. Each later frame integrates the gyro, pulled by Oracle toward the acc/mag
 * orientation. ResetIntegration sets the frequency back to -1 so the next frame restarts
 * integration, and the t_ fields are scratch values reused on every call.
 */
using System;

namespace GyroSensorAPI_CS_Space {
internal abstract class GyroCalculator_Base {

	protected bool	m_useInitPosAsZeroRef;
	protected bool	m_hasRef;
	protected int	m_nQuatAMRef;
	protected Vect3	m_refAcc;
	protected Vect3	m_refMag;
	protected Vect3	m_absRefAcc;
	protected Vect3	m_absRefMag;
	protected Quaternion	m_quatAMRef;
	protected Quaternion	m_lastCalculatedQ;
	protected QuaternionIntegrator m_integrator;
	protected Derivator	m_derivator;
	protected VectorIntegrator	m_velIntegrator;
	protected VectorIntegrator	m_posIntegrator;
	protected Quaternion	t_correctedQ;
	protected Quaternion	t_quatInt;
	protected Quaternion	t_deltaQ;
	protected Mat33	t_constR;
	protected Mat33	t_currentR;
	protected Mat33	t_rotMat;

	protected double	m_time;
	protected double	m_filteredFreq;

	public GyroCalculator_Base()
{

	m_useInitPosAsZeroRef = false;
	m_hasRef = false;
	m_nQuatAMRef = 0;
	m_quatAMRef = new Quaternion();
	m_refAcc = new Vect3();
	m_refMag = new Vect3();
	// A fixed unit vector in the x-z plane with negative z, used as the magnetic reference when
	// the first position is not the zero reference. m_absRefAcc below points along -z.
	m_absRefMag = new Vect3(Math.Sin(0.529707427980279), 0.0, - Math.Cos(0.529707427980279));
	m_absRefAcc = new Vect3(0,0,-1);
	m_integrator = new QuaternionIntegrator();
	m_derivator = new Derivator();
	t_correctedQ = new Quaternion();
	t_quatInt = new Quaternion();
	t_deltaQ = new Quaternion();
	t_constR = new Mat33(0);
	t_currentR = new Mat33(0);
	t_rotMat = new Mat33(0);
	
	m_refAcc.MakeZero();
	m_refMag.MakeZero();
	m_quatAMRef.MakeFullZero();
	m_lastCalculatedQ = new Quaternion();
	m_time = 0;
	m_filteredFreq = -1.0;
	
}
	~GyroCalculator_Base()
	{
		m_integrator = null;
		m_derivator = null;
	}
	
	public void SetUseFirstPositionAsZeroRef(bool yesOrNot)
	{
		m_useInitPosAsZeroRef = yesOrNot;
	}

	/// <summary>
	/// Does not clear m_hasRef, so the averaged reference is kept.
	/// </summary>
	public void ResetIntegration()
	{
		m_time = 0;
		m_filteredFreq = -1;
	}
	
	public abstract void ProcessConvData (ref ConvertedFrameData convData, ref ProcessedFrameData newProcessedFrameData);
	
	/// <summary>
	/// Gives the correction, as a quaternion derivative, that pulls the gyro quaternion toward the
	/// acc/mag one. The pull weakens while the acceleration is away from 1 g or changes fast, since
	/// the acc/mag quaternion is then not to be trusted.
	/// </summary>
	public void Oracle (ref Quaternion quatInt, ref Quaternion quatAM, ref ConvertedFrameData convData, ref Quaternion deltaQ)
	{
		Vect3 accDeriv = new Vect3();
		// ProcessConvData_GyroPart has already advanced m_time by deltaT for this frame, so each
		// derivator sample carries a later time than the stored ones.
		m_derivator.SetNewData(ref convData.m_acc, m_time, ref accDeriv);

		// Example: at rest, |acc| = 1 g with no change gives a gain of 0.5. |acc| = 1.2 g with no
		// change gives 0.5/3 ≈ 0.17.
		double gain = 0.5/(1.0 + 10.0*Math.Abs(convData.m_acc.Norm() - 1.0) + accDeriv.Norm());

		t_correctedQ.Copy(ref quatAM);
		t_correctedQ.AdaptSens(ref quatInt);
		deltaQ = gain*(t_correctedQ - quatInt);
	}

	public void EvalRotationFrom_ACC_MAG ( ref Vect3 currentACC,  ref Vect3 currentMAG,  ref Quaternion answer)
{

	// With the flag set, m_refAcc and m_refMag are only meaningful once ComputeRefGravityAndMagnet
	// has returned true. Before that they are zero.
	if (m_useInitPosAsZeroRef)
		t_constR.GetRFrom2Vect(ref m_refAcc, ref m_refMag);
	else
		t_constR.GetRFrom2Vect(ref m_absRefAcc, ref m_absRefMag);

	t_currentR.GetRFrom2Vect(ref currentACC, ref currentMAG);
	// constRᵀ · currentR maps the current sensor frame into the reference frame. When the readings
	// equal the reference, the result is the identity.
	t_rotMat.ProdTrasposeMatPerMat(ref t_constR, ref t_currentR);
	MathTypeConversion.Mat33ToQuaternion(ref t_rotMat, ref answer);
}

public bool ComputeRefGravityAndMagnet(ref ConvertedFrameData convData)
{

	if (m_hasRef)
		return true;
	
	// Each sample is normalized first, so every frame has equal weight in the averaged direction.
	Vect3 normAcc = convData.m_acc;
	Vect3 normMag = convData.m_mag;
	normAcc.Normalize();
	normMag.Normalize();
	
	m_refAcc = m_refAcc+normAcc;
	m_refMag = m_refMag+normMag;
	m_nQuatAMRef = m_nQuatAMRef+1;
	
	// Frames 1 to 49 return false. The 50th normalizes the sums and computes m_quatAMRef from that
	// frame's own readings.
	if (m_nQuatAMRef < 50)
		return false;
	
	m_refAcc.Normalize();	
	m_refMag.Normalize();
	EvalRotationFrom_ACC_MAG(ref convData.m_acc, ref convData.m_mag,ref m_quatAMRef);
	m_hasRef = true;
	return true;

}

	/// <summary>
	/// Integrates the gyro from the reference orientation, corrected by the Oracle, then rotates
	/// the acceleration into the global frame and integrates it into velocity and position.
	/// </summary>
	public void ProcessConvData_GyroPart(ref ConvertedFrameData convData, ref ProcessedFrameData newProcessedFrameData)
	{
		Quaternion quatAM = new Quaternion();
		EvalRotationFrom_ACC_MAG(ref convData.m_acc, ref convData.m_mag, ref quatAM);

		if (m_filteredFreq < 0.0)
		{
			// The first frame starts at the reference orientation, at rest.
			m_filteredFreq = convData.m_freq;
			m_time = 0;
			t_quatInt.Copy(ref m_quatAMRef);
			m_integrator.SetStep(ref convData, ref t_quatInt);
			m_velIntegrator = new VectorIntegrator(1.0/m_filteredFreq);
			m_posIntegrator = new VectorIntegrator(1.0/m_filteredFreq);
		}
		else
		{
			// Smooths the reported rate. Example: with a filtered 100 Hz and a new 110 Hz frame it
			// becomes 101 Hz, so deltaT ≈ 0.0099 s.
			m_filteredFreq = 0.9*m_filteredFreq + 0.1*convData.m_freq;
			double deltaT = 1.0/m_filteredFreq;
			m_time += deltaT;

			Oracle(ref m_lastCalculatedQ, ref quatAM, ref convData, ref t_deltaQ);
			m_integrator.IntegrationStep(deltaT, ref convData, ref t_deltaQ, ref t_quatInt, true);
		}
		// Makes this frame and quaternion the starting point of the next IntegrationStep.
		m_integrator.UpdateHistoric();
		m_lastCalculatedQ.Copy(ref t_quatInt);

		// With the gyro orientation the acceleration readout has its Z along gravity; taking away
		// the gravity reference (1 g) leaves the motion, in m/s2.
		t_rotMat = MathTypeConversion.QuaternionToMat33(ref t_quatInt);
		Vect3 gyroAccConv = t_rotMat*convData.m_acc;
		Vect3 gravity = m_useInitPosAsZeroRef ? m_refAcc : m_absRefAcc;
		Vect3 globalAcc = Constants.GRAVITY*(gyroAccConv - gravity);

		// Velocity is stepped first because position integrates the velocity of this same frame.
		Vect3 globalVel = m_velIntegrator.IntegrationStep(m_time, ref globalAcc);
		m_velIntegrator.UpdateHistoric();
		Vect3 globalPos = m_posIntegrator.IntegrationStep(m_time, ref globalVel);
		m_posIntegrator.UpdateHistoric();

		newProcessedFrameData.m_time = m_time;
		newProcessedFrameData.m_quaternion = t_quatInt;
		newProcessedFrameData.m_quaternion_AM = quatAM;
		newProcessedFrameData.m_gyroAccConv = gyroAccConv;
		newProcessedFrameData.m_globalAcc = globalAcc;
		newProcessedFrameData.m_globalVel = globalVel;
		newProcessedFrameData.m_globalPos = globalPos;
		newProcessedFrameData.m_uniqueID = convData.m_uniqueID;
	}
}
}
