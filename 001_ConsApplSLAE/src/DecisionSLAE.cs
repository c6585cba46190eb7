/*
 * Solves a fixed four-equation linear system by Gaussian elimination with partial pivoting and
 * appends a report to result.txt. Main writes out the original matrix and right-hand side before
 * calling GAUS, because GAUS rewrites A and B in place into the upper-triangular system. It then
 * writes those transformed arrays and the roots that GAUS stored in X.
 */
using System;
using System.IO;

namespace ConsAppl_SLAE
{
	class DecisionSLAE
	{
		public DecisionSLAE()
		{

		}


	/// <summary>
	/// For each column k, the row at or below k with the largest absolute entry becomes the pivot,
	/// and it is swapped into row k together with its B entry. Multiples of that row are then
	/// subtracted to zero the column below it, and back substitution fills X from the last row
	/// upward.
	/// </summary>
	private double[] GAUS(double[,] A, double[] B, double[] X, int n)
	{
		int i, j, k, m, s;
		double R, S, C;
		// With n = 4, m = 2, so elimination covers k = 0 to 3 and back substitution starts at row
		// 2.
		m = n - 2;
		for (k = 0; k <= m + 1; k++)
		{
			j = k + 1;
			s = k;
			for (i = j; i < n; i++)
			{
				if (Math.Abs(A[i, k]) - Math.Abs(A[s, k]) > 0) 
					s = i;
			}
			if (s - k > 0)
			{
				// Columns left of k are already zero in both rows, so the swap can start at column
				// k.
				for (int l = k; l < n; l++)
				{
					R = A[k, l];
					A[k, l] = A[s, l];
					A[s, l] = R;
				}
				R = B[k]; B[k] = B[s]; B[s] = R;
			}
			for (i = j; i < n; i++)
			{
				R = A[i, k] / A[k, k]; A[i, k] = 0;
				for (int l = j; l < n; l++)
				{
					A[i, l] = A[i, l] - R * A[k, l];
				}
				B[i] = B[i] - R * B[k];
			}
		}
		// After elimination the last row holds a single unknown.
		X[n - 1] = B[n - 1] / A[n - 1, n - 1];
		for (i = m; i >= 0; i--)
		{
			j = i + 1;
			S = 0;
			for (int l = j; l < n; l++) S = S + A[i, l] * X[l];
			C = B[i] - S;
			X[i] = C / A[i, i];
		}
		return X;
	}


	static void Main()
	{
		int n = 4;
		double[] X = new double[n];
		double[] B = new double[] { 2, 0, 9, 7 };
		double[,] A = new double[,] {
			{1, 1, 1, -1},
			{1, -1, -1, 1},
			{2, 1, -1, 2},
			{3, 1, 2, -1}
		};

		DecisionSLAE decision = new DecisionSLAE();
		FileStream fs = new FileStream("result.txt", FileMode.Append);
		StreamWriter sw = new StreamWriter(fs);

		sw.WriteLine("\n\tРешение системы {0}-x ЛАУ методом Гаусса.", n);
		sw.WriteLine("\tИсходная система ЛАУ: ");

		sw.WriteLine("1. Исходная матрица коэффициентов системы ЛАУ: ");
		for (int i = 0; i < n; i++)
		{
			for (int j = 0; j < n; j++)
				sw.Write("\tA({0 },{1})={2:F2}", i + 1, j + 1, A[i, j]);
			sw.WriteLine();
		}

		sw.WriteLine("2. Исходный вектор-столбец свободных членов системы ЛАУ: ");
		for (int i = 0; i < n; i++)
			sw.Write("\tB({0})={1:F3}", i + 1, B[i]);
		sw.WriteLine();

		// The returned array is X itself, so the return value can be ignored here.
		decision.GAUS(A, B, X, n);

		sw.WriteLine("\tРезультаты преобразования и решения системы {0}-x ЛАУ.", n);
		sw.WriteLine("1. Преобразованная к треугольному виду матрица коэффициентов: ");
		for (int i = 0; i < n; i++)
		{
			for (int j = 0; j < n; j++)
				sw.Write("\tA({0 },{1})={2:F3}", i + 1, j + 1, A[i, j]);
			sw.WriteLine();
		}
		sw.WriteLine("2. Преобразованный вектор-столбец свободных членов: ");
		for (int i = 0; i < n; i++)
			sw.Write("\tB({0})={1:F3}", i + 1, B[i]);
		sw.WriteLine();
		sw.WriteLine("3. Искомые корни системы ЛАУ: ");
		for (int i = 0; i < n; i++)
			sw.Write("\tX({0})={1:F3}", i + 1, X[i]);
		sw.WriteLine();
		sw.Flush();
		sw.Close();
		fs.Close();
	}
}
}
