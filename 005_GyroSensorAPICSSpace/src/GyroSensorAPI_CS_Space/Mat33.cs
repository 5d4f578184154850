/*
 * A 3x3 matrix of doubles for the orientation maths, with construction, copying, element access,
 * products, and conversion to and from row-ordered float arrays and text. GetRFrom2Vect builds an
 * orthonormal frame from two vectors, and ProdTrasposeMatPerMat multiplies by a transpose;
 * together they give the rotation between two such frames. The struct holds only a reference to
 * its array, so assigning one Mat33 to another shares storage. A default Mat33 has no array until
 * a constructor runs.
 */
using System;

namespace GyroSensorAPI_CS_Space
{
    internal struct Mat33
    {
        /// <summary>
        /// The argument is ignored; any value gives a zero matrix with its own array.
        /// </summary>
        public Mat33(int zero)
        {
            this.m_mat = new double[3, 3];
            this[0, 0] = 0.0;
            this[0, 1] = 0.0;
            this[0, 2] = 0.0;
            this[1, 0] = 0.0;
            this[1, 1] = 0.0;
            this[1, 2] = 0.0;
            this[2, 0] = 0.0;
            this[2, 1] = 0.0;
            this[2, 2] = 0.0;
        }

        /// <summary>
        /// The three vectors become the rows, not the columns.
        /// </summary>
        public Mat33(ref Vect3 x, ref Vect3 y, ref Vect3 z)
        {
            this.m_mat = new double[3, 3];
            this[0, 0] = x.m_x;
            this[0, 1] = x.m_y;
            this[0, 2] = x.m_z;

            this[1, 0] = y.m_x;
            this[1, 1] = y.m_y;
            this[1, 2] = y.m_z;

            this[2, 0] = z.m_x;
            this[2, 1] = z.m_y;
            this[2, 2] = z.m_z;
        }

        /// <summary>
        /// Copies the values into this matrix's own array, unlike assignment, which would share the
        /// other matrix's array.
        /// </summary>
        public void Copy(ref Mat33 otherMat)
        {
            this[0, 0] = otherMat[0, 0];
            this[0, 1] = otherMat[0, 1];
            this[0, 2] = otherMat[0, 2];

            this[1, 0] = otherMat[1, 0];
            this[1, 1] = otherMat[1, 1];
            this[1, 2] = otherMat[1, 2];

            this[2, 0] = otherMat[2, 0];
            this[2, 1] = otherMat[2, 1];
            this[2, 2] = otherMat[2, 2];
        }

        public void MakeIdentity()
        {
            this[0, 0] = this[1, 1] = this[2, 2] = 1.0;
            this[0, 1] = this[0, 2] = this[1, 2] = 0.0;
            this[1, 0] = this[2, 0] = this[2, 1] = 0.0;
        }

        public void MakeZero()
        {
            this[0, 0] = this[1, 1] = this[2, 2] = 0.0;
            this[0, 1] = this[0, 2] = this[1, 2] = 0.0;
            this[1, 0] = this[2, 0] = this[2, 1] = 0.0;
        }

        /// <summary>
        /// The nine values are in row order. On a parse failure it returns false before touching
        /// the matrix, so the old values stay.
        /// </summary>
        public bool ReadFromString(string str)
        {
            double[] valuesByRows = new double[9];
            if (!Misc.ReadDoublesFromString(str, 9, valuesByRows))
                return false;
            this[0, 0] = valuesByRows[0];
            this[0, 1] = valuesByRows[1];
            this[0, 2] = valuesByRows[2];
            this[1, 0] = valuesByRows[3];
            this[1, 1] = valuesByRows[4];
            this[1, 2] = valuesByRows[5];
            this[2, 0] = valuesByRows[6];
            this[2, 1] = valuesByRows[7];
            this[2, 2] = valuesByRows[8];
            return true;
        }

        /// <summary>
        /// Row and column run from 0 to 2; other indices throw from the underlying array.
        /// </summary>
        public double this[int row, int col]
        {
            get
            {
                return this.m_mat[row, col];
            }
            set
            {
                this.m_mat[row, col] = value;
            }
        }

        /// <summary>
        /// Uses exact comparison, so an off-diagonal rounding residue such as 1e-17 makes it false.
        /// </summary>
        public bool IsDiagonal()
        {
            if (this[0, 1] != 0.0)
                return false;
            if (this[0, 2] != 0.0)
                return false;
            if (this[1, 0] != 0.0)
                return false;
            if (this[1, 2] != 0.0)
                return false;
            if (this[2, 0] != 0.0)
                return false;
            if (this[2, 1] != 0.0)
                return false;
            return true;
        }

        /// <summary>
        /// valuesByRows needs at least nine entries, row after row.
        /// </summary>
        public void SetValuesByRows(float[] valuesByRows)
        {
            this[0, 0] = (double)valuesByRows[0];
            this[0, 1] = (double)valuesByRows[1];
            this[0, 2] = (double)valuesByRows[2];
            this[1, 0] = (double)valuesByRows[3];
            this[1, 1] = (double)valuesByRows[4];
            this[1, 2] = (double)valuesByRows[5];
            this[2, 0] = (double)valuesByRows[6];
            this[2, 1] = (double)valuesByRows[7];
            this[2, 2] = (double)valuesByRows[8];
        }

        public void GetDiagonal(float[] diag)
        {
            diag[0] = (float)this[0, 0];
            diag[1] = (float)this[1, 1];
            diag[2] = (float)this[2, 2];
        }

        /// <summary>
        /// Narrowing to float drops precision beyond about seven digits.
        /// </summary>
        public void GetValuesByRows(float[] valuesByRows)
        {
            valuesByRows[0] = (float)this[0, 0];
            valuesByRows[1] = (float)this[0, 1];
            valuesByRows[2] = (float)this[0, 2];
            valuesByRows[3] = (float)this[1, 0];
            valuesByRows[4] = (float)this[1, 1];
            valuesByRows[5] = (float)this[1, 2];
            valuesByRows[6] = (float)this[2, 0];
            valuesByRows[7] = (float)this[2, 1];
            valuesByRows[8] = (float)this[2, 2];
        }

        /// <summary>
        /// Also zeroes every off-diagonal entry, unlike a plain diagonal write.
        /// </summary>
        public void SetDiagonal(float[] diagonal)
        {
            this[0, 0] = (double)diagonal[0];
            this[0, 1] = 0.0;
            this[0, 2] = 0.0;
            this[1, 0] = 0.0;
            this[1, 1] = (double)diagonal[1];
            this[1, 2] = 0.0;
            this[2, 0] = 0.0;
            this[2, 1] = 0.0;
            this[2, 2] = (double)diagonal[2];
        }


        /// <summary>
        /// Row i of the result is row i of mat dotted with vect.
        /// </summary>
        public static Vect3 operator *(Mat33 mat, Vect3 vect)
        {
            Vect3 retval = new Vect3();
            retval.m_x = mat[0, 0] * vect.m_x + mat[0, 1] * vect.m_y + mat[0, 2] * vect.m_z;
            retval.m_y = mat[1, 0] * vect.m_x + mat[1, 1] * vect.m_y + mat[1, 2] * vect.m_z;
            retval.m_z = mat[2, 0] * vect.m_x + mat[2, 1] * vect.m_y + mat[2, 2] * vect.m_z;
            return retval;
        }

        /// <summary>
        /// Returns a new matrix, so a or b may be the same matrix that the result is assigned to.
        /// </summary>
        public static Mat33 operator *(Mat33 a, Mat33 b)
        {
            Mat33 retval = new Mat33(0);
            retval[0, 0] = a[0, 0] * b[0, 0] + a[0, 1] * b[1, 0] + a[0, 2] * b[2, 0];
            retval[0, 1] = a[0, 0] * b[0, 1] + a[0, 1] * b[1, 1] + a[0, 2] * b[2, 1];
            retval[0, 2] = a[0, 0] * b[0, 2] + a[0, 1] * b[1, 2] + a[0, 2] * b[2, 2];
            retval[1, 0] = a[1, 0] * b[0, 0] + a[1, 1] * b[1, 0] + a[1, 2] * b[2, 0];
            retval[1, 1] = a[1, 0] * b[0, 1] + a[1, 1] * b[1, 1] + a[1, 2] * b[2, 1];
            retval[1, 2] = a[1, 0] * b[0, 2] + a[1, 1] * b[1, 2] + a[1, 2] * b[2, 2];
            retval[2, 0] = a[2, 0] * b[0, 0] + a[2, 1] * b[1, 0] + a[2, 2] * b[2, 0];
            retval[2, 1] = a[2, 0] * b[0, 1] + a[2, 1] * b[1, 1] + a[2, 2] * b[2, 1];
            retval[2, 2] = a[2, 0] * b[0, 2] + a[2, 1] * b[1, 2] + a[2, 2] * b[2, 2];
            return retval;
        }

        /// <summary>
        /// Scales column j of mat by component j of vect, that is mat · diag(vect). For the
        /// identity and (2,3,4) it gives diag(2,3,4). Each entry reads only the same entry of mat,
        /// so mat may be this matrix.
        /// </summary>
        public void ProductColumn(ref Mat33 mat, ref Vect3 vect)
        {
            this[0, 0] = mat[0, 0] * vect.m_x;
            this[0, 1] = mat[0, 1] * vect.m_y;
            this[0, 2] = mat[0, 2] * vect.m_z;

            this[1, 0] = mat[1, 0] * vect.m_x;
            this[1, 1] = mat[1, 1] * vect.m_y;
            this[1, 2] = mat[1, 2] * vect.m_z;

            this[2, 0] = mat[2, 0] * vect.m_x;
            this[2, 1] = mat[2, 1] * vect.m_y;
            this[2, 2] = mat[2, 2] * vect.m_z;
        }

        /// <summary>
        /// Returns a new matrix with its own array; this matrix is unchanged.
        /// </summary>
        public Mat33 Transpose()
        {
            Mat33 answer = new Mat33(0);
            answer[0, 0] = this[0, 0];
            answer[0, 1] = this[1, 0];
            answer[0, 2] = this[2, 0];

            answer[1, 0] = this[0, 1];
            answer[1, 1] = this[1, 1];
            answer[1, 2] = this[2, 1];

            answer[2, 0] = this[0, 2];
            answer[2, 1] = this[1, 2];
            answer[2, 2] = this[2, 2];

            return answer;
        }

        /// <summary>
        /// Row 1 is u normalized, row 0 is v × row 1 normalized, and row 2 is row 0 × row 1. This
        /// gives a right-handed orthonormal frame in which only the part of v perpendicular to u
        /// counts. Example: u = (0,0,-1) and v = (1,0,0) give rows (0,1,0), (0,0,-1) and (-1,0,0).
        /// A zero u, or a v parallel to u, makes a denominator zero and fills the rows with NaN.
        /// </summary>
        public void GetRFrom2Vect(ref Vect3 u, ref Vect3 v)
        {
            double normu = u.Norm();
            this[1, 0] = u.m_x / normu;
            this[1, 1] = u.m_y / normu;
            this[1, 2] = u.m_z / normu;

            this[0, 0] = v.m_y * this[1, 2] - this[1, 1] * v.m_z;
            this[0, 1] = -v.m_x * this[1, 2] + this[1, 0] * v.m_z;
            this[0, 2] = v.m_x * this[1, 1] - this[1, 0] * v.m_y;

            double den = Math.Sqrt(this[0, 0] * this[0, 0] + this[0, 1] * this[0, 1] + this[0, 2] * this[0, 2]);

            this[0, 0] /= den;
            this[0, 1] /= den;
            this[0, 2] /= den;

            this[2, 0] = this[0, 1] * this[1, 2] - this[1, 1] * this[0, 2];
            this[2, 1] = -this[0, 0] * this[1, 2] + this[1, 0] * this[0, 2];
            this[2, 2] = this[0, 0] * this[1, 1] - this[1, 0] * this[0, 1];
            den = Math.Sqrt(this[2, 0] * this[2, 0] + this[2, 1] * this[2, 1] + this[2, 2] * this[2, 2]);
            this[2, 0] /= den;
            this[2, 1] /= den;
            this[2, 2] /= den;
        }

        /// <summary>
        /// Sets this to aᵀ · b. It overwrites entries while still reading a and b, so this must not
        /// share its array with either.
        /// </summary>
        public void ProdTrasposeMatPerMat(ref Mat33 a, ref Mat33 b)
        {
            this[0, 0] = a[0, 0] * b[0, 0] + a[1, 0] * b[1, 0] + a[2, 0] * b[2, 0];
            this[0, 1] = a[0, 0] * b[0, 1] + a[1, 0] * b[1, 1] + a[2, 0] * b[2, 1];
            this[0, 2] = a[0, 0] * b[0, 2] + a[1, 0] * b[1, 2] + a[2, 0] * b[2, 2];

            this[1, 0] = a[0, 1] * b[0, 0] + a[1, 1] * b[1, 0] + a[2, 1] * b[2, 0];
            this[1, 1] = a[0, 1] * b[0, 1] + a[1, 1] * b[1, 1] + a[2, 1] * b[2, 1];
            this[1, 2] = a[0, 1] * b[0, 2] + a[1, 1] * b[1, 2] + a[2, 1] * b[2, 2];

            this[2, 0] = a[0, 2] * b[0, 0] + a[1, 2] * b[1, 0] + a[2, 2] * b[2, 0];
            this[2, 1] = a[0, 2] * b[0, 1] + a[1, 2] * b[1, 1] + a[2, 2] * b[2, 1];
            this[2, 2] = a[0, 2] * b[0, 2] + a[1, 2] * b[1, 2] + a[2, 2] * b[2, 2];
        }


        /// <summary>
        /// Row-major storage created by each constructor; copies of the struct point at the same
        /// array.
        /// </summary>
        private double[,] m_mat;
    }
}
