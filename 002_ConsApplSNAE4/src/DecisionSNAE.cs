/*
 * Solves four nonlinear equations by Newton's method and appends the run to result.txt. Main
 * starts from all-ones X. On each pass, Ffv fills the negated residuals and Ffd fills the
 * Jacobian. GAUS then solves for the correction that is added to X. GAUS overwrites the matrix and
 * vector it receives, so both are refilled before every solve.
 */
using System;
using System.IO;

namespace ConsAppl_SNAE_4
{
    class DecisionSNAE
    {
        // --- Метод Гаусса
        private double[] GAUS(double[,] A, double[] B, double[] X, int n)
        {
            // Gaussian elimination with partial pivoting reduces A to upper triangular form in
            // place, applying the same row operations to B. Back substitution then fills X, which
            // is also returned.
            double factor, temp;
            int next, pivot;
            int start = n - 2;
            int i, j;
            for (int k = 0; k <= (n - 1); k++)
            {
                next = k + 1;
                pivot = k;
                for (i = next; i < n; i++)
                {
                    // The strict comparison keeps the earlier row on ties; for example, column
                    // values 0.5 and -3 below the diagonal select the -3 row.
                    if ((Math.Abs(A[i, k]) - Math.Abs(A[pivot, k])) > 0) pivot = i;
                }
                if ((pivot - k) > 0)
                {
                    // Columns left of k are already zero in both rows, so only columns k onward
                    // need swapping.
                    for (int st = k; st < n; st++)
                    {
                        temp = A[k, st];
                        A[k, st] = A[pivot, st];
                        A[pivot, st] = temp;
                    }
                    temp = B[k];
                    B[k] = B[pivot];
                    B[pivot] = temp;
                }
                for (i = next; i < n; i++)
                {
                    // A zero pivot gives infinity or NaN in double arithmetic rather than an
                    // exception.
                    factor = A[i, k] / A[k, k];
                    A[i, k] = 0;
                    for (int st = next; st < n; st++)
                    {
                        A[i, st] = A[i, st] - factor * A[k, st];
                    }
                    B[i] = B[i] - factor * B[k];
                }
            }
            // Rows are solved from the last upward, each using the X values already found below
            // it.
            X[n - 1] = B[n - 1] / A[n - 1, n - 1];
            for (i = start; i >= 0; i--)
            {
                j = i + 1;
                temp = 0d;
                for (int k = j; k < n; k++)
                {
                    temp = temp + A[i, k] * X[k];
                }
                X[i] = (B[i] - temp) / A[i, i];
            }
            return X;
        }

        // --- Основная программа
        static void Main()
        {
            int n = 4;
            int itmax = 50;
            double eps = 0.0001d;
            double[] X = new double[] { 1.0d, 1.0d, 1.0d, 1.0d };
            double[] fv = new double[n];
            double[] d = new double[n];
            double[,] fd = new double[n, n];
            DecisionSNAE decision = new DecisionSNAE();
            // FileMode.Append keeps earlier runs in the file and creates it if absent.
            FileStream F11 = new FileStream("result.txt", FileMode.Append);
            StreamWriter F21 = new StreamWriter(F11);
            F21.WriteLine();
            F21.WriteLine("Решение системы {0}-x НАУ методом Ньютона.", n);
            F21.WriteLine();
            F21.WriteLine("Заданная точность решения            eps = {0}", eps);
            F21.WriteLine("Максимальное число итераций       itmax = {0}", itmax);
            F21.WriteLine("Начальные значения корней: ");
            for (int i = 0; i < n; i++) F21.Write("X({0})={1:#.##}\t", (i + 1), X[i]);
            F21.WriteLine();
            F21.WriteLine();
            F21.WriteLine("Результаты решения системы НАУ: ");
            for (int iter = 0; iter < itmax; iter++)
            {
                decision.Ffv(X, fv);
                decision.Ffd(X, fd);
                // When every residual is within eps, the solve, update and output line are skipped
                // for this pass.
                bool converged = true;
                int j = 0;
                while (j < n)
                {
                    if (Math.Abs(fv[j]) > eps)
                    {
                        converged = false;
                        break;
                    }
                    j++;
                }
                if (converged) continue;
                // Because fv holds -F(X), the solution d of J·d = -F is the Newton step added to
                // X.
                decision.GAUS(fd, fv, d, n);
                for (int q = 0; q < n; q++)
                {
                    X[q] = X[q] + d[q];
                }
                F21.Write("i ={0}  ", iter + 1);
                for (int q = 0; q < n; q++)
                    F21.Write("\tX({0})={1:#.####}", (q + 1), X[q]);
                F21.WriteLine();
            }
            F21.Flush();
            F21.Close();
            F11.Close();
        }
        /// <summary>
        /// Holds the partial derivatives of the equations whose negated values Ffv computes, one
        /// row per equation. Row 0 is linear, so its entries are constants.
        /// </summary>
        double[,] Ffd(double[] X, double[,] fd)
        {
            fd[0, 0] = 1.0d;
            fd[0, 1] = 2.0d;
            fd[0, 2] = 1.0d;
            fd[0, 3] = 4.0d;
            fd[1, 0] = 2 * (X[0] + X[1]);
            fd[1, 1] = 2 * X[0];
            fd[1, 2] = 0d;
            fd[1, 3] = 3 * X[3] * X[3];
            fd[2, 0] = 3 * X[0] * X[0];
            fd[2, 1] = 0d;
            fd[2, 2] = 2 * X[2];
            fd[2, 3] = 1.0d;
            fd[3, 0] = 0d;
            fd[3, 1] = 3.0d;
            fd[3, 2] = X[3];
            fd[3, 3] = X[2];
            return fd;
        }
        double[] Ffv(double[] X, double[] fv)
        {
            // At the start point (1,1,1,1) these give 12.7, 11.88, 18.218 and 17.1.
            fv[0] = -X[0] - 2 * X[1] - X[2] - 4 * X[3] + 20.7;
            fv[1] = -X[0] * X[0] - 2 * X[0] * X[1] - X[3] * X[3] * X[3] + 15.88;
            fv[2] = -X[0] * X[0] * X[0] - X[2] * X[2] - X[3] + 21.218;
            fv[3] = -3 * X[1] - X[2] * X[3] + 21.100;
            return fv;
        }
    }
}
