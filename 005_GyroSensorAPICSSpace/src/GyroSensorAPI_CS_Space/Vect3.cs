using System;

namespace GyroSensorAPI_CS_Space
{

    //! %Vect3 struct implementation.
    /*! A structure implementation of a 3 dimensional vector.
     * Provides with some methods to extract some information from 
     * the vector and also some methods to facilitate its manipulation.
     */
    internal struct Vect3
    {

        #region Variables

        //! Components of the vector.
        public double m_x, m_y, m_z;

        #endregion

        //! Initialites a new instance of the Vect3 class
        /*! Initializes a new Vect3 instance.
         * 
         *  This constructor initializes the vector components with given input values.
         * 
         *  @param    x               x component of the Vect3.
         *  @param    y               y component of the Vect3.
         *  @param    z               z component of the Vect3.
         */
        public Vect3(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }
        //! Initialites a new instance of the Vect3 class
        /*! Initializes a new Vect3 instance cloning the given input. 
         * 
         *  This constructor initializes the vector with the input's values.
         * 
         *  @param    otherVect               Already existing Vect3 variable.
         */
        public Vect3(ref Vect3 otherVect)
        {
            m_x = otherVect.m_x;
            m_y = otherVect.m_y;
            m_z = otherVect.m_z;
        }

        //! Copies the given vector.
        /*! 
         * Copies the given vector values over the current vector.
         * 
         * @param   otherVect   %Vect3 to be copied over the current vector. The input vector is not altered.
         */
        public void Copy(ref Vect3 otherVect)
        {
            m_x = otherVect.m_x;
            m_y = otherVect.m_y;
            m_z = otherVect.m_z;
        }

        //! Sets all the vector components to zero.
        /*!  Sets all vector componentes to 0
         */
        public void MakeZero()
        {
            m_x = m_y = m_z = 0.0;
        }

        //! Sets the components using the given values.
        /*! Sets the vector components with the values given as a float array. Fast operation.
         * 
         *  @param  values  %Vector array containing the values to set as this vector components.
         */
        public void SetValues(float[] values)
        {
            // Needs at least three elements. A shorter array throws IndexOutOfRangeException, and
            // a null array throws a null reference exception.
            m_x = values[0];
            m_y = values[1];
            m_z = values[2];
        }
        //! Retrieves the vector's components values.
        /*! Retrieves the vector's components and sets these values in the provided array.
         * 
         *  @param  values  %Vector array in which to set the vector's components values.
         */
        public void GetValues(float[] values)
        {
            // Narrowing to float loses precision beyond about seven significant digits.
            values[0] = (float)m_x;
            values[1] = (float)m_y;
            values[2] = (float)m_z;
        }
        //! Sets the vector componentes using the specified values.
        /*! Given three double as input sets them over the this vector components.
         *  @param  x   Double value to set as this vector x component.
         *  @param  y   Double value to set as this vector y component.
         *  @param  z   Double value to set as this vector z component.
         */
        public void SetValues(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        //! Adds 2 vectors pre assigned. Fast operation.
        /*! Sets in the current vector the result of the addition of two 
         * given vectors. 
         *  @param  a   First vector
         *  @param  b   Second vector
         */
        public void Add(ref Vect3 a, ref Vect3 b)
        {
            m_x = a.m_x + b.m_x;
            m_y = a.m_y + b.m_y;
            m_z = a.m_z + b.m_z;
        }

        //! Adition overloading
        /*! Overloading of the operator + for the vector. Given two vectors performs the additions.
         * This operation is slower than the pre assigned vector addition.
         * @param   a   First vector
         * @param   b   Second vector
         */
        public static Vect3 operator +(Vect3 a, Vect3 b)
        {
            Vect3 v = new Vect3();
            v.m_x = a.m_x + b.m_x;
            v.m_y = a.m_y + b.m_y;
            v.m_z = a.m_z + b.m_z;
            return v;
        }

        //! Addition by a scalar. Fast operation.
        /*! Given a vector and a double performs the addition directly over an existing vector.
         * @param   a   The given %Vect3 to sum the scalar with.
         * @param   b   The scalar quantity to sum to the vector's components.
         */
        public void Add(ref Vect3 a, double b)
        {
            // The same scalar is added to every component, for example (1,2,3) + 0.5 =
            // (1.5,2.5,3.5).
            m_x = a.m_x + b;
            m_y = a.m_y + b;
            m_z = a.m_z + b;
        }

        //! Addition by a scalar operator
        /*! Operation overloading of + between a scalar and a vector.
         * This operation is slower than the pre assigned vector addition.
         * 
         * @param   a   The given %Vect3 to sum the scalar to.
         * @param   b   The scalar to be added to each component of the %Vect3.
         */
        public static Vect3 operator +(Vect3 a, double b)
        {
            Vect3 v = new Vect3();
            v.m_x = a.m_x + b;
            v.m_y = a.m_y + b;
            v.m_z = a.m_z + b;
            return v;
        }

        //! Addition by a scalar. Fast operation.
        /*! Given a vector and a double performs the addition directly over an existing vector.
         * @param   a   The scalar to be added.
         * @param   b   The given %Vect3 to sum the scalar to.
         */
        public void Add(double a, ref Vect3 b)
        {
            m_x = a + b.m_x;
            m_y = a + b.m_y;
            m_z = a + b.m_z;
        }

        //! Addition by a scalar operator
        /*! Operation overloading of + between a scalar and a vector.
         * This operation is slower than the pre assigned vector addition.
         * 
         * @param    a  The scalar to be added to each component of the %Vect3.
         * @param   b   The given %Vect3 to sum the scalar to.
         */
        public static Vect3 operator +(double a, Vect3 b)
        {
            Vect3 v = new Vect3();
            v.m_x = a + b.m_x;
            v.m_y = a + b.m_y;
            v.m_z = a + b.m_z;
            return v;
        }
        //! Substraction of two existing vectors. Fast operation.
        /*!
         * @param   a   The first %Vect3, to perform the substraciton operator for.
         * @param   b   The second %Vect3, used to substract from the first %Vect3.
         */
        public void Sub(ref Vect3 a, ref Vect3 b)
        {
            m_x = a.m_x - b.m_x;
            m_y = a.m_y - b.m_y;
            m_z = a.m_z - b.m_z;
        }

        //! Substraction of a vector from the current vector. Fast operation.
        /*!
         * @param   a   The first %Vect3, to perform the substraciton operator for.
         */
        public void Sub(ref Vect3 a)
        {
            m_x -= a.m_x;
            m_y -= a.m_y;
            m_z -= a.m_z;
        }

        //! Substraction of two existing vectors.
        /*! Given two vectors subtracts the second vector from the first.
         * This operation is slower than the pre assigned vector subtraction.
         * 
         * @param   a   The first %Vect3, to perform the substraciton operator for.
         * @param   b   The second %Vect3, used to substract from the first %Vect3.
         * 
         * @return  Returns the result of the subtraction.
         */
        public static Vect3 operator -(Vect3 a, Vect3 b)
        {
            Vect3 v = new Vect3();
            v.m_x = a.m_x - b.m_x;
            v.m_y = a.m_y - b.m_y;
            v.m_z = a.m_z - b.m_z;
            return v;
        }

        //! Substraction of a vector by a scalar. Fast operation.
        /*!
         * @param   a   The %Vect3 to substract the scalar from.
         * @param   b   The value to be substracted to the vector's components.
         */
        public void Sub(ref Vect3 a, double b)
        {
            m_x = a.m_x - b;
            m_y = a.m_y - b;
            m_z = a.m_z - b;
        }
        //! Substraction by a scalar.
        /*! Operator overloading to perform the subtraction of a scalar from an existing vector.
         * This operation is slower than the pre assigned vector substraction.
         * 
         * @param   a   The %Vect3 to substract the scalar from.               
         * @param   b   The scalar that is substracted.
         * 
         * @return  Returns the result of the subtraction.
         */
        public static Vect3 operator -(Vect3 a, double b)
        {
            Vect3 v = new Vect3();
            v.m_x = a.m_x - b;
            v.m_y = a.m_y - b;
            v.m_z = a.m_z - b;
            return v;
        }

        //! Substraction of a vector by a scalar. Fast operation.
        /*!
         * 
         * @param   a   The value to substract the vector from.
         * @param   b   The vector to be subtracted.
         */
        public void Sub(double a, ref Vect3 b)
        {
            // Each component becomes a - b_i, so the result is not -(b - a).
            m_x = a - b.m_x;
            m_y = a - b.m_y;
            m_z = a - b.m_z;
        }
        //! Substraction of a vector by a scalar.
        /*!  Operator overloading to perform the subtraction of a scalar from an existing vector.
         * This operation is slower than the pre assigned vector substraction.
         * 
         * @param   a   The value to substract the vector from.
         * @param   b   The vector to be subtracted.
         * 
         * @return  Returns the result of the subtraction.
         */
        public static Vect3 operator -(double a, Vect3 b)
        {
            Vect3 v = new Vect3();
            v.m_x = a - b.m_x;
            v.m_y = a - b.m_y;
            v.m_z = a - b.m_z;
            return v;
        }

        //! Dot product operation.
        /*! Given two vectors performs the dot product operation.
         * 
         * @param   a   First vector to perform the dot product operation.
         * @param   b   Second vector to perform the dot product operation.
         * 
         * @return  Returns the result of the dot product operation.
         */
        public static double DotProd(ref Vect3 a, ref Vect3 b)
        {
            return a.m_x * b.m_x + a.m_y * b.m_y + a.m_z * b.m_z;
        }
        //! Dot product operation.
        /*! Operator overloading for the dot product operation.
         * This operation is slower than the pre assigned product. Thus the usage of 
         * the DotProd method is recommended in this case.
         * 
         * @param   a   First vector to perform the dot product operation.
         * @param   b   Second vector to perform the dot product operation.
         * 
         * @return  Returns the result of the dot product operation.
         */
        public static double operator *(Vect3 a, Vect3 b)
        {
            // The * operator between two vectors returns the scalar dot product, not a vector. Use
            // CrossVector for the vector product.
            return a.m_x * b.m_x + a.m_y * b.m_y + a.m_z * b.m_z;
        }

        //! Product of a vector by a scalar. Fast operation.
        /*! Given a vector and a scalar multiplies each element of the vector with the scalar.
         * @param   a   The value to be used as factor over the vector's components.
         * @param   b   The vector to be multiplied.
         */
        public void Prod(double a, ref Vect3 b)
        {
            m_x = a * b.m_x;
            m_y = a * b.m_y;
            m_z = a * b.m_z;
        }

        //! Product of a vector by a scalar. 
        /*! Given a vector and a scalar multiplies each element of the vector with the scalar.
         * This operation is slower than the pre assigned product. Thus the usage of the Prod
         * method is recommended.
         * 
         * @param   a   The value to be used as factor over the vector's components.
         * @param   b   The vector to be multiplied.
         */
        public static Vect3 operator *(double a, Vect3 b)
        {
            Vect3 v = new Vect3();
            v.m_x = a * b.m_x;
            v.m_y = a * b.m_y;
            v.m_z = a * b.m_z;
            return v;
        }

        //! Product of a vector by a scalar. Fast operation.
        /*! Given a vector and a scalar multiplies each element of the vector with the scalar
         * and retrieves the result over the current vector.
         * @param   a   The vector to be multiplied.
         * @param   b   The value to be used as factor over the vector's components.
         * 
         */
        public void Prod(ref Vect3 a, double b)
        {
            m_x = a.m_x * b;
            m_y = a.m_y * b;
            m_z = a.m_z * b;
        }
        //! Product of a vector by a scalar.
        /*! Given a vector and a scalar multiplies each element of the vector with the scalar. 
         * This operation is slower than the pre assigned product. Thus the usage of the 
         * Prod method is recommended.
         * 
         * @param   a   The vector to be multiplied.
         * @param   b   The value to be used as factor over the vector's components.
         */
        public static Vect3 operator *(Vect3 a, double b)
        {
            Vect3 v = new Vect3();
            v.m_x = a.m_x * b;
            v.m_y = a.m_y * b;
            v.m_z = a.m_z * b;
            return v;
        }

        //! Division of a vector by a scalar. Fast operation.
        /*! Given a vector and a scalar performs the sclar division of the given vector
         * and retrieves the result over the current vector.
         * 
         * @param   a   The vector to be divided.
         * @param   b   The scalar to divide the vector by.
         */
        public void Div(ref Vect3 a, double b)
        {
            // When b is zero, the division gives Infinity or NaN components and does not throw.
            m_x = a.m_x / b;
            m_y = a.m_y / b;
            m_z = a.m_z / b;
        }

        //! Division of a vector by a scalar. 
        /*! Performs a scalar division operation. This operation is slower than the pre 
         * assigned product. Thus the usage of the Div method is recommended.
         * 
         * @param   a   The vector to be divided.
         * @param   b   The scalar to divide the vector by.
         * 
         * @return  Returns the result of the scalar division
         */
        public static Vect3 operator /(Vect3 a, double b)
        {
            Vect3 v = new Vect3();
            v.m_x = a.m_x / b;
            v.m_y = a.m_y / b;
            v.m_z = a.m_z / b;
            return v;
        }

        //! Computes the result of the vector product between two provided vectors and writes the result in the current vector. Fast operation.
        /*! Performs the cross product operation between two given 3 dimensional vectors.
         * Writes the result in this instance of the Vect3 class.
         * @param   u   First vector to perform the cross product from.
         * @param   v   Second vector to perform the cross product from.
         * 
         * @remarks Remind that the cross product operation is not commutative, that is a x b != b x a
         */
        public void CrossVector(ref Vect3 u, ref Vect3 v)
        {
            // u × v. If this instance is passed as u or v by ref, later lines read components
            // already overwritten. In that case use CrossVectorStatic.
            m_x = u.m_y * v.m_z - v.m_y * u.m_z;
            m_y = -u.m_x * v.m_z + v.m_x * u.m_z;
            m_z = u.m_x * v.m_y - v.m_x * u.m_y;
        }
        //! Cross vector operation.
        /*! Performs the cross product operation between two given 3 dimensional vectors.
         * This operation is slower than the pre assigned product. Thus the usage of the 
         * CrossVector method is recommended.
         * 
         * @param   u   First vector to perform the cross product from.
         * @param   v   Second vector to perform the cross product from.
         * 
         * @return  Returns the result of the cross product operation.
         * @remarks Remind that the cross product operation is not commutative, that is a x b != b x a
         */
        public static Vect3 CrossVectorStatic(ref Vect3 u, ref Vect3 v)
        {
            Vect3 retVect = new Vect3();
            retVect.m_x = u.m_y * v.m_z - v.m_y * u.m_z;
            retVect.m_y = -u.m_x * v.m_z + v.m_x * u.m_z;
            retVect.m_z = u.m_x * v.m_y - v.m_x * u.m_y;

            return retVect;
        }

        //! Retrieves the vector's components from a string. Write the results in this %Vect3 instance.
        /*! Given a string with values reads 3 values, corresponding to the respective x, y, z components 
         * of the vector and sets them in the current vector instance.
         * The values should be space separated.
         * 
         * @param   str String containing the vector values.
         * 
         * @return  Returns true is the reading was possible, false otherwise.
         */
        public bool ReadFromString(string str)
        {
            double[] values = new double[3];
            // The components are assigned even when the read fails. On failure they may be zeros
            // or a partial parse, so check the return value.
            bool res = Misc.ReadDoublesFromString(str, 3, values);

            m_x = values[0];
            m_y = values[1];
            m_z = values[2];

            values = null;

            return res;
        }

        //! Computes the norm from this vector.
        /*! Retrieves the norm from this vector instance in which the method is called.
         * 
         * @return  Returns the norm from this instance of Vect3.
         */
        public double Norm()
        {
            return Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z);
        }

        //! Normalizes the vector.
        /*! Normalizes the vector so as to have a norm equal to 1.
         * 
         * @return  Returns the norm before normalizing.
         */
        public double Normalize()
        {
            double norm = Norm();

            // A zero vector gives norm 0 and NaN components.
            m_x /= norm;
            m_y /= norm;
            m_z /= norm;

            return norm;
        }
        //! Product of a %Mat33 by a given vector. Fast operation.
        /*! Given a 3x3 matrix A and a vector x, prcomputes the product of Ax. 
         * Retrieves the result over the current vector.
         * 
         * @param   a   3x3 matrix A.
         * @param   b   vector x.
         * 
         */
        public void Prod(ref Mat33 a, ref Vect3 b)
        {
            // Row-major A·x with the indexer as [row, column]. The result overwrites this vector,
            // so b must not be this vector.
            m_x = a[0, 0] * b.m_x + a[0, 1] * b.m_y + a[0, 2] * b.m_z;
            m_y = a[1, 0] * b.m_x + a[1, 1] * b.m_y + a[1, 2] * b.m_z;
            m_z = a[2, 0] * b.m_x + a[2, 1] * b.m_y + a[2, 2] * b.m_z;
        }

        //! Computes the weighted sum of two vectors. Fast operation.
        /*! Computes the result of the forward substitution product .
         * 
         * The retrieved result is of the kind:
         * 
         * a * A + b * B, 
         * 
         * where 'a' is a factor applied to A and 'b' is a factor applied to B.
         * 
         *  This operation is used, for example, in the calculation of the Runge kutta algorithm.
         *  
         *  @param  factorA     %Factor to apply to vector A.
         *  @param  a           %Vector A.
         *  @param  factorB     %Factor to apply to vector B.
         *  @param  b           %Vector B.
         *  
         */
        public void WeightedSum(double factorA, ref Vect3 a, double factorB, ref Vect3 b)
        {
            // With factorA = 1 and factorB = dt this gives an Euler step, a + dt*b.
            m_x = factorA * a.m_x + factorB * b.m_x;
            m_y = factorA * a.m_y + factorB * b.m_y;
            m_z = factorA * a.m_z + factorB * b.m_z;
        }
    }
}
