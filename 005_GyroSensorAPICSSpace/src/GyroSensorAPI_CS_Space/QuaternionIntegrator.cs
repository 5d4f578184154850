/*
 * Advances an orientation quaternion one sample at a time from gyro rates, using a fourth-order
 * Runge-Kutta step. SetStep seeds the current frame and quaternion. After each SetStep or
 * IntegrationStep the caller runs UpdateHistoric, which moves them into the previous slots that
 * the next step starts from; without it, the next step would start again from the older
 * quaternion. The t_ fields are scratch values reused on each step.
 */
namespace GyroSensorAPI_CS_Space {
internal class QuaternionIntegrator{

	protected ConvertedFrameData	m_prevConvFrameData;
	protected ConvertedFrameData	m_currentConvFrameData;
	protected Quaternion	m_calculatedQ;
	protected Quaternion	m_prevQ;
	protected Vect3	t_tempVect;
	protected Quaternion	t_tmpQ;
	protected Quaternion	t_rotQuat;
	protected Quaternion	t_k1;
	protected Quaternion	t_k2;
	protected Quaternion	t_k3;
	protected Quaternion	t_k4;
	protected Quaternion	t_derivCorrection;

	public QuaternionIntegrator()
	{
        m_prevQ = new Quaternion(1.0, 0.0, 0.0, 0.0);
		m_calculatedQ = new Quaternion(1.0, 0.0, 0.0, 0.0);
		m_prevConvFrameData = new ConvertedFrameData();
		m_currentConvFrameData = new ConvertedFrameData();
		m_prevConvFrameData.m_freq = -1.0;

		t_tempVect = new Vect3();
		t_tmpQ = new Quaternion();
		
		t_k1 = new Quaternion();
		t_k2 = new Quaternion();
		t_k3 = new Quaternion();
		t_k4 = new Quaternion();
		
		t_rotQuat = new Quaternion();
		t_derivCorrection = new Quaternion();
	
	
	
	}
	
	~QuaternionIntegrator()
	{}
	
	public void SetStep(ref ConvertedFrameData newFrameData, ref Quaternion quat)
	{
		m_currentConvFrameData = newFrameData;
		m_calculatedQ = quat;
	}
	
	public void UpdateHistoric()
	{

		m_prevConvFrameData = m_currentConvFrameData;
		m_prevQ = m_calculatedQ;
		
		
	}
	
	/// <summary>
	/// delta blends the previous and current gyro rates: -1 gives the previous rate, 0 the current
	/// rate and -0.5 the midpoint. With 10 and 20 deg/s, -0.5 gives 0.5·20 + 0.5·10 = 15. The
	/// result is a pure quaternion with w = 0.
	/// </summary>
	protected Quaternion EvalRotationSpeedAsQuat(double delta)
	{
		Vect3 tmp = (1.0+delta)*m_currentConvFrameData.m_gyro +(-delta)*m_prevConvFrameData.m_gyro;
        Quaternion retval =  new Quaternion() { m_w = 0, m_x = tmp.m_x,  m_y = tmp.m_y, m_z = tmp.m_z };
		
		return retval;
	}
	
	protected Quaternion EvalRotationSpeedAsQuat(double delta, ref Quaternion retval)
	{

		t_tempVect.WeightedSum(1.0+delta, ref m_currentConvFrameData.m_gyro, -delta, ref m_prevConvFrameData.m_gyro);
		
		retval.m_w = 0;
		retval.m_x = t_tempVect.m_x;
		retval.m_y = t_tempVect.m_y;
		retval.m_z = t_tempVect.m_z;
		return retval;
	}

	public void IntegrationStep (double deltaT, ref ConvertedFrameData newFrameData, 
	                                      ref Quaternion extDerivCorrection,
										  ref Quaternion calculatedQ, bool hasExtCorrection)
    {
		// Runge-Kutta on dq/dt = 1/2 q * w, w being the gyro rate (degree/s to rad/s) taken
		// between the previous and the new frame, plus the external correction if any.
		m_currentConvFrameData = newFrameData;
		// One factor converts degree/s to rad/s and applies the one half of the quaternion rate
		// equation.
		double halfRad = 0.5*Constants.DEG2RAD;

		EvalRotationSpeedAsQuat(-1.0, ref t_rotQuat);
		t_k1.Prod(ref m_prevQ, ref t_rotQuat);
		t_k1.Prod(halfRad);

		// k2 and k3 both use the midpoint rate, so t_rotQuat must not be refreshed until k3 is
		// done.
		EvalRotationSpeedAsQuat(-0.5, ref t_rotQuat);
		t_tmpQ.AddPreFactor(ref m_prevQ, 0.5*deltaT, ref t_k1);
		t_k2.Prod(ref t_tmpQ, ref t_rotQuat);
		t_k2.Prod(halfRad);
		t_tmpQ.AddPreFactor(ref m_prevQ, 0.5*deltaT, ref t_k2);
		t_k3.Prod(ref t_tmpQ, ref t_rotQuat);
		t_k3.Prod(halfRad);

		EvalRotationSpeedAsQuat(0.0, ref t_rotQuat);
		t_tmpQ.AddPreFactor(ref m_prevQ, deltaT, ref t_k3);
		t_k4.Prod(ref t_tmpQ, ref t_rotQuat);
		t_k4.Prod(halfRad);

		// The same correction is added to all four slopes, so it acts as a constant extra rate
		// across the step.
		if (hasExtCorrection)
		{
			t_derivCorrection.Copy(ref extDerivCorrection);
			t_k1.Add(ref t_derivCorrection);
			t_k2.Add(ref t_derivCorrection);
			t_k3.Add(ref t_derivCorrection);
			t_k4.Add(ref t_derivCorrection);
		}

		calculatedQ.Operation_Integ(ref m_prevQ, deltaT, ref t_k1, ref t_k2, ref t_k3, ref t_k4);
		calculatedQ.Normalize();
		m_calculatedQ = calculatedQ;
    }
}
}
