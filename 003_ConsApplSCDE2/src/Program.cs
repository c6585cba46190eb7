/*
 * Integrates a two-equation system of ordinary differential equations from p[0] to p[1] using an
 * embedded Runge-Kutta scheme whose step size adapts to a per-component error bound, and appends
 * each accepted point to result.txt. Main builds the parameters and the initial state and passes
 * them to SCDE. SCDE calls FCT for every stage derivative and calls OUTP after each accepted step.
 * The arrays w (last accepted state) and Yi (stage input, then candidate state) are shared across
 * the loop, and w is overwritten in place. OUTP writes its header only when t equals 0 and its
 * footer only when t equals p[1] exactly, which SCDE arranges on the final step.
 */
using System;
using System.IO;

namespace ConsAppl_SCDE_2
{
    class DecisionSCDE
    {
        public DecisionSCDE() { }

        static void	Main()
        {
            int	n = 2;
            // p[2] is both the first step and the largest step SCDE will ever use; p[3] is the
            // bound each component's error estimate is checked against.
            double[]  p = { 0.0, 1.0, 0.02, 1e-4 };     // tN, tK, h, EPS
            // Initial state y = 10 and dy/dt = 0; SCDE overwrites this array with each accepted
            // state.
            double[] w = { 10.0, 0.0 };

            DecisionSCDE decision = new DecisionSCDE();

            decision.SCDE(p, w, n);
        }// Main

        private void	SCDE(double[] p, double[] w, int n)
        {
            double[] Yi = new double[n];
            double[] Ysi = new double[n];
            double[] K1 = new double[n];
            double[] K2 = new double[n];
            double[] K3 = new double[n];
            double[] K4 = new double[n];
            double[] K5 = new double[n];
            double[] K6 = new double[n];
            int i;
            double t, t1, h, fai;
            double C2, C3, C4, C5, C6, A21, A31, A32;
            double A51, A52, A53;
            double A61, A64;
            double B4;
            int ITEST;
            double d, W;
            int NH;

            // ITEST 1 marks an ordinary step; 2 marks the step that was shortened to land exactly
            // on t1.
            ITEST = 1;
            t = p[0];
            t1 = p[1];
            h = p[2];
            fai = p[3];

            // Коэффициенты метода
            C2 = (double)1 / 9;
            C3 = (double)1 / 64;
            C4 = (double)5 / 12;
            C5 = (double)1 / 15;
            C6 = (double)1 / 144;
            A21 = (double)1 / 6;
            A31 = (double)1 / 12;
            A32 = (double)1 / 4;
            A51 = (double)1 / 150;
            A52 = (double)1 / 45;
            A53 = (double)1 / 75;
            A61 = (double)1 / 432;
            A64 = (double)1 / 27;
            B4 = 0.05;
            //++++++++++++++++++++++++++++++++++++++++++++
            for (i = 0; i < n; i++) Yi[i] = w[i];

            OUTP(Yi, p, t, n);
            // Each pass tries one step of size h from state w at time t; stage times advance by
            // 2h/9, h/9, 5h/12 and h/4 to reach t+h, step back h/6 for the last stage, and return
            // to t+h.
            while (true)
            {
                int IERR = 0;

                // K1 is a scratch buffer that FCT overwrites at every stage; each loop stores h
                // times it in the stage array.
                FCT(Yi, K1, t);

                NH = 0;
                for (i = 0; i < n; i++)
                {
                    K2[i] = K1[i] * h;
                    Yi[i] = w[i] + 2 * K2[i] * C2;
                }
                t += 2 * h * C2;

                FCT(Yi, K1, t);
                for (i = 0; i < n; i++)
                {
                    K3[i] = h * K1[i];
                    Yi[i] = w[i] + K2[i] * A31 + K3[i] * A32;
                }
                t += h * C2;
                FCT(Yi, K1, t);
                for (i = 0; i < n; i++)
                {
                    K4[i] = K1[i] * h;
                    Yi[i] = w[i] + (34.5 * K2[i] - 121.5 * K3[i] + 135 * K4[i]) * C3;
                }
                t += h * C4;
                FCT(Yi, K1, t);
                for (i = 0; i < n; i++)
                {
                    K5[i] = K1[i] * h;
                    W = w[i] - 17 * K2[i] * A31 + 6.75 * K3[i];
                    Yi[i] = W - 5.4 * K4[i] + 16 * K5[i] * C5;
                }
                t += h * A32;
                FCT(Yi, K1, t);
                for (i = 0; i < n; i++)
                {
                    K6[i] = K1[i] * h;
                    W = w[i] + 65 * K2[i] * A61 - 0.3125 * K3[i];
                    Yi[i] = W + 0.8125 * K4[i] + 4 * K5[i] * A64 + 5 * K6[i] * C6;
                }
                t -= h * A21;
                FCT(Yi, K1, t);
                for (i = 0; i < n; i++)
                {
                    // K3 is no longer needed for the solution, so it is reused for the last stage,
                    // which only feeds the error estimate.
                    K3[i] = h * K1[i];
                    Yi[i] = w[i] + K2[i] * C2 + 0.45 * K4[i] + 16 * K5[i] * A52 + K6[i] * A31;
                    W = K2[i] * A51 - 0.03 * K4[i] + 16 * K5[i] * A53 + K6[i] * B4;
                    // d estimates this component's local error: any component above fai rejects
                    // the step, and h grows only if every component is below fai*0.05, which NH
                    // counts; with fai = 1e-4, d = 3e-6 counts toward NH and d = 2e-4 forces a
                    // retry.
                    d = Math.Abs(W - 0.24 * K3[i]);
                    if (d > fai)
                        IERR = 1;
                    else if (d < fai * B4)
                        NH++;
                }
                t += h * A21;
                if (IERR == 1)
                {
                    // t has moved forward by the full old h, so subtracting it before halving
                    // restores the step start; resetting ITEST to 1 means a shortened final step
                    // must be detected again.
                    t -= h;
                    for (i = 0; i < n; i++) Yi[i] = w[i];
                    h = h * 0.5;
                    ITEST = 1;
                }
                else
                {
                    if (NH == n)
                        h = h + h;
                    // Growth is capped at the initial step, e.g. 0.02 doubled to 0.04 is cut back
                    // to 0.02.
                    if (h > p[2]) h = p[2];
                    // On the final step t is set to t1 so that OUTP's exact comparison with p[1]
                    // holds despite rounding.
                    if (ITEST == 2) t = t1;
                    OUTP(Yi, p, t, n);
                    for (i = 0; i < n; i++) w[i] = Yi[i];
                    if (ITEST == 2) break;
                    // When the remaining interval is no larger than h, the next step is sized to
                    // end at t1 and flagged as last; e.g. t = 0.99, h = 0.02 gives h = 0.01.
                    if (Math.Abs(t - t1) <= h)
                    {
                        h = Math.Abs(t - t1);
                        ITEST = 2;
                    }
                }
            }
        }// SCDE

        private void OUTP(double[] y, double[] p, double t, int n)
        {
            // The file is reopened in append mode on every call, so output from repeated runs
            // accumulates; it is flushed and closed before returning.
            FileStream F1 = new FileStream("result.txt", FileMode.Append);
            StreamWriter sW = new StreamWriter(F1);

            if (t == 0)
            {
                sW.WriteLine();
                sW.WriteLine(
                 "Решение системы {0}-x ОДУ методом Рунге-Кутта.",
                 n);
                sW.WriteLine();
                sW.WriteLine(
                  "Шаг интегрирования определяется автоматически с целью");
                sW.WriteLine(
                  "достижения заданной точности.");
                sW.WriteLine();

                sW.WriteLine(
                 "Начало диапазона интегрирования                  tn = {0} c.",
                 p[0]);
                sW.WriteLine(
                 "Окончание диапазона интегрирования           tk = {0} c.",
                 p[1]);
                sW.WriteLine(
                "Начальное значение шага интегрирования    dt = {0} c.",
                p[2]);
                sW.WriteLine(
               "Верхняя граница погрешностей                              = {0} . ",
               p[3]);
                sW.WriteLine();
                sW.WriteLine(
               "    Результаты решения системы ОДУ: ");
                sW.WriteLine(
              " --------------------------------------------------------");
                sW.WriteLine(
             "Время t, c \tПуть y, см \tСкорость dy/dt, см/с");
                sW.WriteLine(
            " --------------------------------------------------------");
            }
            sW.WriteLine(
                "{0:#.######}  \t{1:#.####}  \t{2:#.####}",
                t, y[0], y[1]);
            // The footer follows the last step, whose t is set to the end time p[1].
            if (t == p[1])
            {
                sW.WriteLine(
             " --------------------------------------------------------");
                sW.WriteLine(
            "    Программа работу закончила ");
            }
            sW.Flush();
                sW.Close();
                F1.Close();
        }// OUTP

        /// <summary>
        /// Right-hand side with y[0] as position and y[1] as velocity: f[0] = y[1] and f[1] =
        /// 100*(-0.15*y[1] - 2*y[0] - 0.2*y[0]^3), a damped oscillator with a cubic restoring term.
        /// It fills f in place and returns the same array; t does not enter the formulas.
        /// </summary>
        private double[] FCT(double[] y, double[] f, double t)
        {
            double m = 100;
            double g = 0.15;
            double k = 2.0;
            double d = 0.2;

            f[0] = y[1];
            f[1] = m * (-g * f[0] - k * y[0] - d * Math.Pow(y[0], 3));

            return f;
        }
    }// класс DecisionSCDE
}
