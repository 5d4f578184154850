// Stands in for Accord.NET (Accord, Accord.Math, Accord.Math.Decompositions, Accord.Statistics):
// only the members that MadgwickFusion calls, with the matrix work done by MathNet.Numerics.
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;
using MathNet.Numerics.Statistics;

namespace Accord.Math
{
	public static class Matrix
	{
		static Matrix<double> M(double[,] a) => Matrix<double>.Build.DenseOfArray(a);

		// LU factors of a square matrix; a pivot at rounding level of the largest one means the
		// matrix is singular.
		static LU<double> NonSingularLU(Matrix<double> a)
		{
			if (a.RowCount != a.ColumnCount)
				throw new ArgumentException("Matrix must be square.");
			LU<double> lu = a.LU();
			Vector<double> pivots = lu.U.Diagonal().PointwiseAbs();
			double tolerance = pivots.Maximum() * pivots.Count * MathNet.Numerics.Precision.DoublePrecision;
			if (pivots.Exists(p => !(p > tolerance)))
				throw new InvalidOperationException("Matrix is singular.");
			return lu;
		}

		public static double[] GetColumn(double[,] m, int index) => M(m).Column(index).ToArray();

		public static double[,] Transpose(double[,] m) => M(m).Transpose().ToArray();

		public static double[,] Dot(double[,] a, double[,] b) => (M(a) * M(b)).ToArray();

		public static double[] Dot(double[,] a, double[] columnVector) => (M(a) * Vector<double>.Build.DenseOfArray(columnVector)).ToArray();

		// Solves matrix * x = rightSide for a square matrix through LU; throws when it is singular.
		// MadgwickFusion passes leastSquares = false only, so no least squares solution is stood in.
		public static double[] Solve(double[,] matrix, double[] rightSide, bool leastSquares = false)
			=> NonSingularLU(M(matrix)).Solve(Vector<double>.Build.DenseOfArray(rightSide)).ToArray();

		// a / b, that is a * inverse(b); MadgwickFusion passes leftSide = false only.
		public static double[,] Divide(double[,] a, double[,] b, bool leftSide = false)
			=> NonSingularLU(M(b).Transpose()).Solve(M(a).Transpose()).Transpose().ToArray();

		public static double[,] Get(double[,] m, int[] rowIndexes, int[] columnIndexes)
		{
			double[,] r = new double[rowIndexes.Length, columnIndexes.Length];
			for (int i = 0; i < rowIndexes.Length; i++)
				for (int j = 0; j < columnIndexes.Length; j++)
					r[i, j] = m[rowIndexes[i], columnIndexes[j]];
			return r;
		}

		public static double[] Get(double[] v, int[] indexes, bool inPlace = false)
		{
			double[] r = new double[indexes.Length];
			for (int i = 0; i < indexes.Length; i++)
				r[i] = v[indexes[i]];
			return r;
		}

		public static double[,] Identity(int size) => Matrix<double>.Build.DenseIdentity(size).ToArray();

		public static double[,] Zeros(int rows, int columns) => new double[rows, columns];

		public static double[] Diagonal(double[,] m) => M(m).Diagonal().ToArray();
	}

	public static class Elementwise
	{
		public static double[,] Abs(double[,] m) => Matrix<double>.Build.DenseOfArray(m).PointwiseAbs().ToArray();

		public static double[] Sign(double[] v)
		{
			double[] r = new double[v.Length];
			for (int i = 0; i < v.Length; i++)
				r[i] = System.Math.Sign(v[i]);
			return r;
		}
	}
}

namespace Accord.Math.Decompositions
{
	public class EigenvalueDecomposition
	{
		// MadgwickFusion passes assumeSymmetric = false only, so the general decomposition is used.
		public EigenvalueDecomposition(double[,] value, bool assumeSymmetric = false)
		{
			Evd<double> evd = Matrix<double>.Build.DenseOfArray(value).Evd(Symmetricity.Asymmetric);
			Eigenvectors = evd.EigenVectors.ToArray();
			// Real block diagonal form: a complex pair shows as a 2x2 block.
			DiagonalMatrix = evd.D.ToArray();
		}

		public double[,] Eigenvectors { get; }

		public double[,] DiagonalMatrix { get; }
	}
}

namespace Accord.Statistics
{
	public static class Measures
	{
		public static double Mean(double[] values) => ArrayStatistics.Mean(values);

		// Sample standard deviation (N - 1).
		public static double StandardDeviation(double[] values) => ArrayStatistics.StandardDeviation(values);
	}
}
