/*
 * Static conversions between the orientation types: quaternion to rotation matrix, rotation matrix
 * back to quaternion, and rotating a vector by a quaternion's conjugate.
 */
using System;

namespace GyroSensorAPI_CS_Space
	{
	internal class MathTypeConversion
	{
		/// <summary>
		/// Uses the standard quaternion-to-rotation formula. For a quaternion of norm n, the result
		/// is the rotation scaled by n².
		/// </summary>
		public static Mat33 QuaternionToMat33(ref Quaternion quat)
		{
			Mat33 retval = new Mat33(0);
			double x =  quat.m_x;
			double y = quat.m_y;
			double z = quat.m_z;
			double w = quat.m_w;
			
			double xx = x * x;
			double xy = x * y;
			double xz = x * z;
			double xw = x * w;
			
			double yy = y * y;
			double yz = y * z;
			double yw = y * w;
			
			double zz = z * z;
			double zw = z * w;
			
			double ww = w * w;
			
			retval[0,0] = ww+xx-yy-zz;
            retval[0, 1] = 2.0 * (xy - zw);
            retval[0, 2] = 2.0 * (xz + yw);
            retval[1, 0] = 2.0 * (xy + zw);
            retval[1, 1] = ww+yy-xx-zz;
            retval[1, 2] = 2.0 * (yz - xw);
            retval[2, 0] = 2.0 * (xz - yw);
            retval[2, 1] = 2.0 * (yz + xw);
            retval[2, 2] = ww+zz-yy-xx;
			return retval;
		}
		
		
		public static void Mat33ToQuaternion(ref Mat33 mat, ref Quaternion answer)
		{

			// 1 + trace equals 4w² for a rotation. When it is large enough, w is used as the
			// divisor; otherwise the largest diagonal entry picks which component to solve first,
			// which keeps s away from zero. Example: the identity gives trace 4, s = 4 and w = 1,
			// with x = y = z = 0.
			double trace = 1.0+mat[0,0]+mat[1,1]+mat[2,2];
			double s = 0.0;
			if (trace > 0.000001)
			{
                s = Math.Sqrt(trace) * 2.0;
                answer.m_x = (mat[2, 1] - mat[1, 2]) / s;
                answer.m_y = (mat[0, 2] - mat[2, 0]) / s;
                answer.m_z = (mat[1, 0] - mat[0, 1]) / s;
                answer.m_w = 0.25 * s;
			}
			else if (mat[0,0]>mat[1,1] && mat[0,0]>mat[2,2]){
                s = Math.Sqrt(1.0 + mat[0, 0] - mat[1, 1] - mat[2, 2]) * 2.0;
                answer.m_x = 0.25 * s;
                answer.m_y = (mat[1, 0] + mat[0, 1]) / s;
                answer.m_z = (mat[0, 2] + mat[2, 0]) / s;
                answer.m_w = (mat[2, 1] - mat[1, 2]) / s;
			}
			else if (mat[1,1]>mat[2,2]){
                s = Math.Sqrt(1.0 + mat[1, 1] - mat[0, 0] - mat[2, 2]) * 2.0;
                answer.m_x = (mat[1, 0] + mat[0, 1]) / s;
                answer.m_y = 0.25 * s;
                answer.m_z = (mat[2, 1] + mat[1, 2]) / s;
                answer.m_w = (mat[0, 2] - mat[2, 0]) / s;
			}
			else{
                s = Math.Sqrt(1.0 + mat[2, 2] - mat[0, 0] - mat[1, 1]) * 2.0;
                answer.m_x = (mat[0, 2] + mat[2, 0]) / s;
                answer.m_y = (mat[2, 1] + mat[1, 2]) / s;
                answer.m_z = 0.25 * s;
                answer.m_w = (mat[1, 0] - mat[0, 1]) / s;
			}
		}
		
		/// <summary>
		/// Uses the negated vector part of b, so for a unit b it rotates a by the inverse of b: t =
		/// 2 q × a, then a + w t + q × t.
		/// </summary>
		public static void MultVect3ByQuaternion(ref Vect3 a, ref Quaternion b, ref Vect3 answer)
		{
			
			Vect3 q = new Vect3(-b.m_x, -b.m_y, -b.m_z);
            Vect3 t = 2d * Vect3.CrossVectorStatic(ref q, ref a);
            answer = a + b.m_w * t + Vect3.CrossVectorStatic(ref q, ref t);
			
		}
	}
}
