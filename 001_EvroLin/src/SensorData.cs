/*
 * Defines the sample types that ring buffers store: a base with a decimal timestamp, and
 * subclasses that add a scalar, an xyz triple, a quaternion or eight analogue values. Many
 * subclasses differ only in the label their ToString prints. Copy overwrites an existing object
 * field by field, so buffers can reuse preallocated instances. Each override copies the base
 * fields first, then casts the source to its own class with as. A source of an unrelated class
 * therefore yields null and throws NullReferenceException, after the time has already been copied.
 * CreateNewObjectOfType builds instances through reflection for that preallocation.
 */
using System;

namespace EvroLin
{
    //====================================================================================================
    //====================================================================================================
    public class SensorData
    {
        /// <summary>
        /// Decimal timestamp that DataStorage compares across buffers to find the latest starting
        /// time.
        /// </summary>
        public decimal time;

        public virtual void Copy(SensorData other)
        {
            time = other.time;
        }

        public static SensorData CreateNewObjectOfType(Type type)
        {
            // Activator needs a public parameterless constructor. The cast throws
            // InvalidCastException when the type does not derive from SensorData.
            return (SensorData)Activator.CreateInstance(type);
        }

    }

    //====================================================================================================
    //====================================================================================================
    public class SensorDataValue : SensorData
    {
        public float value;

        public override void Copy(SensorData other)
        {
            base.Copy(other);
            // The source must be a SensorDataValue or a subclass of it, otherwise as gives null
            // and the field read throws.
            value = (other as SensorDataValue).value;
        }

        /// <summary>
        /// Sets both the timestamp and the scalar in one call, for filling a sample before it is
        /// stored.
        /// </summary>
        public void SetTV(decimal t, float val)
        {
            time = t;
            value = val;
        }
    }

    //====================================================================================================
    //====================================================================================================
    public class SensorDataXYZ : SensorData
    {
        public float x;
        public float y;
        public float z;

        public override void Copy(SensorData other)
        {
            base.Copy(other);
            // The source must be a SensorDataXYZ or a subclass of it; each component is read
            // through its own as cast.
            x = (other as SensorDataXYZ).x;
            y = (other as SensorDataXYZ).y;
            z = (other as SensorDataXYZ).z;
        }

        /// <summary>
        /// Leaves the timestamp unchanged, unlike SetTXYZ.
        /// </summary>
        public void SetXYZ(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public void SetTXYZ(decimal t, float _x, float _y, float _z)
        {
            time = t;
            x = _x;
            y = _y;
            z = _z;
        }
    }

    //====================================================================================================
    //====================================================================================================
    public class QuaternionData : SensorDataXYZ
    {
        /// <summary>
        /// Scalar part of the quaternion, while x, y and z inherited from SensorDataXYZ hold the
        /// vector part.
        /// </summary>
        public float w;

        public override void Copy(SensorData other)
        {
            base.Copy(other);
            // The base Copy has already copied time, x, y and z, so only w remains.
            w = (other as QuaternionData).w;
        }

        /// <summary>
        /// Leaves the timestamp unchanged, unlike SetTWXYZ.
        /// </summary>
        public void SetWXYZ(float _w, float _x, float _y, float _z)
        {
            w = _w;
            x = _x;
            y = _y;
            z = _z;
        }

        public void SetTWXYZ(decimal t, float _w, float _x, float _y, float _z)
        {
            time = t;
            w = _w;
            x = _x;
            y = _y;
            z = _z;
        }

        public override string ToString()
        {
            return string.Format("t= {0}, w={1}, x={2}, y={3}, z={4}", time, w, x, y, z);
        }

        //  return:   previous length (should be close to 1.0)
        public float Normalize()
        {
            // For (2,0,0,0) the length is 2, the quaternion becomes (1,0,0,0), and 2 is returned.
            // A zero quaternion divides 0 by 0, so every component becomes NaN.
            float len = (float)Math.Sqrt(w * w + x * x + y * y + z * z);

            w /= len;
            x /= len;
            y /= len;
            z /= len;

            return len;
        }


        public void GetRotMat(double[,] mat)
        {
            // Each product is computed in float and only then widened to double, so the matrix has
            // float precision.
            double xx = (double)(x * x);
            double xy = (double)(x * y);
            double xz = (double)(x * z);
            double xw = (double)(x * w);

            double yy = (double)(y * y);
            double yz = (double)(y * z);
            double yw = (double)(y * w);

            double zz = (double)(z * z);
            double zw = (double)(z * w);

            double ww = (double)(w * w);

            // Fills a 3x3 rotation matrix from the quaternion with w as the scalar part, and mat
            // must be at least 3x3. The identity quaternion (w=1) gives the identity matrix. The
            // quaternion (x=1) gives a diagonal of 1, -1, -1, which is a half turn about x. A
            // non-unit quaternion scales every entry by its squared length, so call Normalize
            // first.
            mat[0, 0] = ww + xx - yy - zz;
            mat[0, 1] = 2 * (xy - zw);
            mat[0, 2] = 2 * (xz + yw);

            mat[1, 0] = 2 * (xy + zw);
            mat[1, 1] = ww + yy - xx - zz;
            mat[1, 2] = 2 * (yz - xw);

            mat[2, 0] = 2 * (xz - yw);
            mat[2, 1] = 2 * (yz + xw);
            mat[2, 2] = ww + zz - yy - xx;
        }

    }

    //====================================================================================================
    //====================================================================================================
    public class LocalRawAccelerometerData : SensorDataXYZ
    {
        /// <summary>
        /// Uses ax, ay and az labels for the inherited x, y and z components.
        /// </summary>
        public override string ToString()
        {
            return string.Format("t= {0}, ax={1}, ay={2}, az={3}", time, x, y, z);
        }
    }

    //====================================================================================================
    //====================================================================================================
    public class LocalRawGyroscopeData : SensorDataXYZ
    {
        public override string ToString()
        {
            return string.Format("t= {0}, gx={1}, gy={2}, gz={3}", time, x, y, z);
        }
    }

    //====================================================================================================
    //====================================================================================================
    public class LocalRawMagnetometerData : SensorDataXYZ
    {
        public override string ToString()
        {
            return string.Format("t= {0}, mx={1}, my={2}, mz={3}", time, x, y, z);
        }
    }

    //====================================================================================================
    //====================================================================================================
    public class RawTemperatureData : SensorDataValue
    {
        /// <summary>
        /// Prints the inherited scalar value with a temperature label.
        /// </summary>
        public override string ToString()
        {
            return string.Format("t= {0}, temp={1}", time, value);
        }
    }
                                
    //====================================================================================================
    //====================================================================================================
    public class LocalAccelerometerData : SensorDataXYZ
    {
        public override string ToString()
        {
            return string.Format("t= {0}, ax={1}, ay={2}, az={3}", time, x, y, z);
        }
    }

    //====================================================================================================
    //====================================================================================================
    public class LocalGyroscopeData : SensorDataXYZ
    {
        public override string ToString()
        {
            return string.Format("t= {0}, gx={1}, gy={2}, gz={3}", time, x, y, z);
        }
    }

    //====================================================================================================
    //====================================================================================================
    public class LocalMagnetometerData : SensorDataXYZ
    {
        public override string ToString()
        {
            return string.Format("t= {0}, mx={1}, my={2}, mz={3}", time, x, y, z);
        }
    }


    //====================================================================================================
    //====================================================================================================
    public class GPSData : SensorDataXYZ
    {
        /// <summary>
        /// Stores the GPS components in the inherited x, y and z fields.
        /// DataStorage.HasDataFromEachType does not require this type to have samples.
        /// </summary>
        public override string ToString()
        {
            return string.Format("t= {0}, gpsx={1}, gpsy={2}, gpsz={3}", time, x, y, z);
        }
    }

    //====================================================================================================
    //====================================================================================================
    public class TemperatureData : SensorDataValue
    {
        public override string ToString()
        {
            return string.Format("t= {0}, temp={1}", time, value);
        }
    }
            
    //====================================================================================================
    //====================================================================================================
    public class BarometerData : SensorDataValue
    {
        public override string ToString()
        {
            // Prints the inherited scalar value with a barometer label.
            return string.Format("t= {0}, barom={1}", time, value);
        }
    }
                
    //====================================================================================================
    //====================================================================================================
    public class HumidityData : SensorDataValue
    {
        public override string ToString()
        {
            return string.Format("t= {0}, humidity={1}", time, value);
        }
    }
    
    //====================================================================================================
    //====================================================================================================
    public class BatteryData : SensorDataValue
    {
        public override string ToString()
        {
            // Prints the inherited scalar value with a battery label.
            return string.Format("t= {0}, battery={1}", time, value);
        }
    }

    //====================================================================================================
    //====================================================================================================
    public class RssiData : SensorDataValue
    {
        public override string ToString()
        {
            return string.Format("t= {0}, Rssi={1}", time, value);
        }
    }
                
    //====================================================================================================
    //====================================================================================================
    public class EMGData : SensorDataValue
    {
        public override string ToString()
        {
            // Prints the inherited scalar value with an EMG label.
            return string.Format("t= {0}, EMG={1}", time, value);
        }
    }

    //====================================================================================================
    //====================================================================================================
    public class FSWData : SensorDataValue
    {
        public override string ToString()
        {
            return string.Format("t= {0}, FSW={1}", time, value);
        }
    }

    //====================================================================================================
    //====================================================================================================
    public class AnalogueInput8Data : SensorData
    {
        /// <summary>
        /// Always holds exactly 8 entries, and both Copy and SetTValues copy exactly these 8.
        /// </summary>
        public float[] values = new float[8];

        public override void Copy(SensorData other)
        {
            base.Copy(other);
            AnalogueInput8Data otherAnalogueInput8Data = other as AnalogueInput8Data;

            // Copies the elements into this object's own array instead of sharing the reference,
            // so a buffer slot never aliases the source array.
            values[0] = otherAnalogueInput8Data.values[0];
            values[1] = otherAnalogueInput8Data.values[1];
            values[2] = otherAnalogueInput8Data.values[2];
            values[3] = otherAnalogueInput8Data.values[3];
            values[4] = otherAnalogueInput8Data.values[4];
            values[5] = otherAnalogueInput8Data.values[5];
            values[6] = otherAnalogueInput8Data.values[6];
            values[7] = otherAnalogueInput8Data.values[7];
        }

        /// <summary>
        /// val must have at least 8 elements, otherwise IndexOutOfRangeException is thrown partway
        /// through. Any elements beyond the eighth are ignored.
        /// </summary>
        public void SetTValues(decimal t,float[] val)
        {
            time = t;
            values[0] = val[0];
            values[1] = val[1];
            values[2] = val[2];
            values[3] = val[3];
            values[4] = val[4];
            values[5] = val[5];
            values[6] = val[6];
            values[7] = val[7];
        }
    }

    
    
}
