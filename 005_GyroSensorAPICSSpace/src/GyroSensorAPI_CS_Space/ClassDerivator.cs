/*
 * Estimates the time derivative of a 3-D signal by averaging the finite differences between each
 * new sample and a short history. Samples live in ten recycled HistValue objects that move between
 * a free queue and a history queue, so SetNewData allocates nothing after construction.
 */
using System.Collections;

namespace GyroSensorAPI_CS_Space {
internal class HistValue{
	public double m_x = 0;
	public double m_y = 0;
	public double m_z = 0;
	public double m_time = 0;
}
	
	
	
internal class Derivator {

	protected const int			m_nMaxValues = 10;
	protected Queue m_histValues;
	protected Queue m_unusedValues;

	public Derivator() 
	{

		m_histValues = new Queue();
		m_unusedValues = new Queue();
		for (int i = 0; i<m_nMaxValues; i++)

			m_unusedValues.Enqueue(new HistValue());
	
	}
	
	~Derivator(){
		while(m_histValues.Count > 0){
			 HistValue val = (HistValue)(m_histValues.Dequeue());
		}
		m_histValues = null;
		
		while(m_unusedValues.Count > 0){
			 HistValue val = (HistValue)(m_unusedValues.Dequeue());
		}
		m_unusedValues = null;
		
	}

	protected void EvalDerivate ( ref Vect3 value, double time,  ref Vect3 deriv)
	{
		deriv.MakeZero();
		if (m_histValues.Count == 0)
			return;
	
		// Time must differ from every stored time, or the division gives an infinite or NaN
		// component.
		foreach(HistValue hist in m_histValues){

			deriv.m_x += (value.m_x - hist.m_x)/(time - hist.m_time);
			deriv.m_y += (value.m_y - hist.m_y)/(time - hist.m_time);
			deriv.m_z += (value.m_z - hist.m_z)/(time - hist.m_time);
		}
		
	
		deriv.m_x /= m_histValues.Count;
		deriv.m_y /= m_histValues.Count;
		deriv.m_z /= m_histValues.Count;
		
	}
	
	public void SetNewData( ref Vect3 value, double time,  ref Vect3 deriv)
	{
		// Once all ten objects are in the history, the oldest one is recycled, so after warm-up
		// each derivative averages over the nine newest earlier samples.
		if (m_unusedValues.Count == 0)
			m_unusedValues.Enqueue(m_histValues.Dequeue());

		
		HistValue dat =  (HistValue)m_unusedValues.Dequeue();
	
		
		dat.m_x = value.m_x;
		dat.m_y = value.m_y;
		dat.m_z = value.m_z;
		dat.m_time = time;
	

		// The derivative is evaluated before the new sample is queued, so the sample is never
		// compared with itself.
		EvalDerivate(ref value, time, ref deriv);
		m_histValues.Enqueue(dat);
		
	}
	
	
}

}
