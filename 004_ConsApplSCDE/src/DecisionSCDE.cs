/*
 * Sweeps the first-harmonic flux density amplitude B1 over 100 values and, for each one,
 * integrates nine ordinary differential equations from t = 0 to 1 with an adaptive six-stage
 * Runge-Kutta scheme, appending the final state to result.txt. The right-hand sides are implicit.
 * Each FCT evaluation builds a 9×9 linear system from Simpson integrals over half a 50 Hz period
 * and solves it by Gaussian elimination for the derivatives. These integrals use sine and cosine
 * tables, so SinCos must fill them before any integration. SCDE drives FCT stage by stage and
 * passes every accepted step to OUTP, which writes only the step at t = 1.
 */
using System;
using System.IO;

namespace ConsAppl_SCDE
{
    class DecisionSCDE
    {
        /// <summary>
        /// Seven harmonic tables of 61 samples each, filled by SinCos and read by FCT. Odd
        /// harmonics are stored as sines and even ones as cosines, and index i is the same phase in
        /// every table.
        /// </summary>
        double[] sin1 = new double[61];
        double[] sin3 = new double[61];
        double[] sin5 = new double[61];
        double[] sin7 = new double[61];
        double[] cos2 = new double[61];
        double[] cos4 = new double[61];
        double[] cos6 = new double[61];

        static void Main()
        {
            // Several methods index elements 0..8 directly, and FCT's system is fixed at 9×9, so
            // the code works only with n = 9.
            int n = 9;
            // SCDE reads p as start time, end time, initial (and largest) step, and the per-step
            // absolute error bound.
            double[] p = { 0, 1, 0.005, 0.0001 };
            double[] y = new double[n];
            DecisionSCDE decision = new DecisionSCDE();
            // The tables must be filled before the first SCDE call, because FCT reads them on
            // every evaluation.
            decision.SinCos();
            // F0a and F0i stay 0 for the whole sweep. They enter only the constant terms of FCT's
            // linear system and the output line.
            double B1 = 0, F0a = 0, F0i = 0;
            // B1 is raised by 0.1 before each run, giving about 0.1, 0.2, …, 10.0. Repeated
            // addition is inexact; after three passes B1 is 0.30000000000000004, which OUTP prints
            // as 0.30.
            for (int k = 0; k < 100; k++)
            {
                // SCDE leaves its final state in y, so y is cleared to give every run zero initial
                // conditions.
                for (int i = 0; i < n; i++) y[i] = 0;
                p[0] = 0;
                p[1] = 1;
                p[2] = 0.005;
                p[3] = 0.0001;
                B1 += 0.1;
                decision.SCDE(p, y, B1, F0a, F0i, n);
            }
        
            // Реузльтаты записываются в файл result.txt        

            Console.WriteLine("\n\tObject-oriented programming language C#\n");
            Console.WriteLine("\n\tМатематическая модель поперечной магнитной цепи устройства с вращающимся магнитным полем");
            Console.WriteLine("\tMathematical model of the transverse magnetic circuit of a device with a rotating magnetic field");  
            Console.WriteLine("\n\t--------------------------------------------------------");
            Console.WriteLine("\tРешение системы {0}-ти ОДУ методом Рунге-Кутты. Время решения на ПК автора ~1.", n);
            Console.WriteLine("\n\tШаг интегрирования определяется автоматически с целью");
            Console.WriteLine("\tдостижения заданной точности.");
            // The printed values are the settings restored into p before every run, so they apply
            // to all 100 runs.
            Console.WriteLine("\n\tНачало диапазона интегрирования               tn = {0} c.", p[0]);
            Console.WriteLine("\tОкончание диапазона интегрирования            tk = {0} c.", p[1]);
            Console.WriteLine("\tНачальное значение шага интегрирования     dt = {0} c.", p[2]);
            Console.WriteLine("\tВерхняя граница погрешностей                       e3 = {0}. ", p[3]);
            
            Console.WriteLine("\n\tРезультаты решения системы ОДУ и заданные величины (см. файл result.txt): ");
            Console.WriteLine("\tпараметр Lambda (=1); aмплитуда 1-й гармоники магнитной индукции B1, ");
            Console.WriteLine("\tзначения МДС F0a и F0i обмоток управления; aмплитуда 1-й гармоники МДС F1, ");
            Console.WriteLine("\tзначения индукции постоянного поля в ярмах B0a и B0i, амплитуды гармоник индукции B2, B3,.., B7.");
            Console.WriteLine("\t --------------------------------------------------------");
            Console.WriteLine("\n\tПрограмма работу закончила. Результаты работы - см. файл result.txt");
            Console.WriteLine("\tThe program has finished its work. Results of work - see file result.txt");
                   
            Console.ReadLine();
        }
        
        #region Массив значений sin и cos

        void           // Массив значений sin и cos
        SinCos()
        { 
            // Sample spacing is 10/60000 = 1/6000 s. At f = 50 Hz this is a phase step of
            // 2π·50/6000 = π/60 rad, the same step FCT uses for Simpson's rule.
            double d = 10.0 / 60000.0;
            double f = 50;
            // The 61 samples span 0.005..0.015 s, which is phases π/2 to 3π/2 of the fundamental:
            // sin1[0] = 1, sin1[30] ≈ 0, sin1[60] ≈ -1.
            double t = 0.005;
            for (int i = 0; i < 61; i += 1)
            {
                sin1[i] = Math.Sin(2 * Math.PI * f * t);
                sin3[i] = Math.Sin(3 * 2 * Math.PI * f * t);
                sin5[i] = Math.Sin(5 * 2 * Math.PI * f * t);
                sin7[i] = Math.Sin(7 * 2 * Math.PI * f * t);
                cos2[i] = Math.Cos(2 * 2 * Math.PI * f * t);
                cos4[i] = Math.Cos(4 * 2 * Math.PI * f * t);
                cos6[i] = Math.Cos(6 * 2 * Math.PI * f * t);
                t += d;
            }
        }

        #endregion

        /// <summary>
        /// Integrates dw/dt = FCT(w) from p[0] to p[1], adapting the step against the bound p[3]. w
        /// supplies the initial values and receives each accepted state, so on return it holds the
        /// solution at the end time.
        /// </summary>
        void                                // Решение системы ОДУ методом Рунге-Кутты
        SCDE(double[] p, double[] w,
            double B1, double F0a, double F0i, int n)
        {
           
            // Описание параметров и переменных:

            // deriv[] – производные dw/dt;
            // state[] - текущее приближение решения;
            // k1[] .. k6[] - приращения на этапах метода;
            // p[0] = t0 - начало интервала интегрирования;
            // p[1] = tn - конец интервала интегрирования;
            // p[2] - начальный и наибольший шаг интегрирования, шаг изменяется автоматически с учетом точности e3;
            // dv - текущий шаг интегрирования;
            // w[] – выход; к началу интегрирования w[] - Начальные условия;
            // time – текущее время, tEnd - конец интервала интегрирования;
            // n – число дифференциальных уравнений;
            // e3 – абсолютная погрешность решения;
            // в процессе выполнения программы w[] – текущее значение решения;

            double[] deriv = new double[n]; double[] state = new double[n]; double[] k6 = new double[n];
            double[] k1 = new double[n]; double[] k2 = new double[n]; double[] k3 = new double[n];
            double[] k4 = new double[n]; double[] k5 = new double[n];

            double time, tEnd, dv, e3, r, est, c1_9, c1_64, c25_60, c4_60, c1_144, c1_6, c8_360, c4_300, c2_300, c1_12, c1_432, c1_27;
            int i4, err;
            // Fl = 2 marks that the next step has been cut to end exactly at tEnd; a rejected step
            // resets it to 1.
            int Fl = 1;

            time = p[0]; tEnd = p[1]; dv = p[2];
            e3 = p[3];
            c1_9 = 1.0 / 9;
            c1_64 = 1.0 / 64;
            c25_60 = 25.0 / 60;
            c4_60 = 4.0 / 60;
            c1_144 = 1.0 / 144;
            c1_6 = 1.0 / 6;
            c8_360 = 8.0 / 360;
            c4_300 = 4.0 / 300;
            c2_300 = 2.0 / 300;
            c1_12 = 1.0 / 12;
            c1_432 = 1.0 / 432;
            c1_27 = 1.0 / 27;

            for (i4 = 0; i4 < n; i4++)
            {
                state[i4] = w[i4]; // Инициализация state[]
            }

            // At the start time OUTP writes nothing unless p[0] equals 1.
            OUTP(state, p, time, B1, F0a, F0i, n);

            while (true)
            {
                // err – признак превышения погрешности e3 на шаге,
                // ds – число уравнений, погрешность которых меньше 0.05 * e3.

                int ds = 0; 
                // Stage times advance by 2/9, 1/9, 5/12 and 1/4 of dv, then go back by 1/6, giving
                // nodes 2/9, 1/3, 3/4, 1 and 5/6 of the step. Each stage state is built from w,
                // the state at the step start.
                FCT(state, deriv, time, B1, F0a, F0i, n); 
                err = 0;         
                for (i4 = 0; i4 < n; i4++)
                {
                    k1[i4] = dv * deriv[i4]; state[i4] = w[i4] + 2 * k1[i4] * c1_9;
                }
                time = time + 2 * dv * c1_9;
                FCT(state, deriv, time, B1, F0a, F0i, n);
                for (i4 = 0; i4 < n; i4++)
                {
                    k2[i4] = dv * deriv[i4]; state[i4] = w[i4] + k1[i4] * c1_12 + k2[i4] * 0.25;
                }
                time = time + dv * c1_9;
                FCT(state, deriv, time, B1, F0a, F0i, n);
                for (i4 = 0; i4 < n; i4++)
                {
                    k3[i4] = deriv[i4] * dv; state[i4] = w[i4] + (34.5 * k1[i4] - 121.5 * k2[i4] + 135 * k3[i4]) * c1_64;
                }
                time = time + dv * c25_60;
                FCT(state, deriv, time, B1, F0a, F0i, n);
                for (i4 = 0; i4 < n; i4++)
                {
                    k4[i4] = deriv[i4] * dv; state[i4] = w[i4] - 17 * k1[i4] * c1_12 + 6.75 * k2[i4] - 5.4 * k3[i4] + 16 * k4[i4] * c4_60;
                }
                time = time + dv * 0.25;
                FCT(state, deriv, time, B1, F0a, F0i, n);
                for (i4 = 0; i4 < n; i4++)
                {
                    k5[i4] = deriv[i4] * dv; state[i4] = w[i4] + 65 * k1[i4] * c1_432 - 0.3125 * k2[i4] + 0.8125 * k3[i4] + 4 * k4[i4] * c1_27 + 5 * k5[i4] * c1_144;

                }
                // Stepping back places the sixth stage at 5/6 of dv; the later +dv/6 returns time
                // to the step end.
                time = time - dv * c1_6;
                FCT(state, deriv, time, B1, F0a, F0i, n);
                for (i4 = 0; i4 < n; i4++)
                {
                    // The accepted state weights k1, k3, k4 and k5 by 1/9, 0.45, 16/45 and 1/12,
                    // which sum to 1. The error term combines stages with coefficients 2/300 −
                    // 0.03 + 64/300 + 0.05 − 0.24 = 0, so it vanishes when all stages agree.
                    k6[i4] = dv * deriv[i4]; state[i4] = w[i4] + k1[i4] * c1_9 + 0.45 * k3[i4] + 16 * k4[i4] * c8_360 + k5[i4] * c1_12;
                    est = k1[i4] * c2_300 - 0.03 * k3[i4] + 16 * k4[i4] * c4_300 + k5[i4] * 0.05;
                    // One component above e3 rejects the whole step. The step may grow only if
                    // every component is below 0.05·e3; with e3 = 1e-4, all nine must be under
                    // 5e-6.
                    r = Math.Abs(est - 0.24 * k6[i4]); if (r > e3) err = 1; else if (r < e3 * 0.05) ds = ds + 1;
                }
                time = time + dv * c1_6;
                // On rejection, time returns to the step start and dv is halved. w is unchanged,
                // so the retry starts from the last accepted state. Fl is cleared because the
                // halved step no longer reaches tEnd.
                if (err == 1) { time = time - dv; for (i4 = 0; i4 < n; i4++) state[i4] = w[i4]; dv = 0.5 * dv; Fl = 1; }
                else
                {
                    // Doubling is capped at p[2], so p[2] is both the first and the largest step.
                    if (ds == n) dv = dv + dv;
                    if (dv > p[2]) dv = p[2];
                    // time built by repeated additions can miss tEnd by rounding, so the final
                    // step snaps it to tEnd and OUTP's exact t == 1 test can succeed.
                    if (Fl == 2) time = tEnd;
                    OUTP(state, p, time, B1, F0a, F0i, n);
                    for (i4 = 0; i4 < n; i4++) w[i4] = state[i4];
                    if (Fl == 2) break;
                    else
                    {
                        // When the remaining interval is no longer than the next step, that step
                        // is cut to the remainder and flagged as the last. For example, time 0.997
                        // with dv 0.005 gives dv = 0.003.
                        if (Math.Abs(time - tEnd) <= dv)
                        {
                            dv = Math.Abs(time - tEnd); Fl = 2;
                        }
                    }
                }
            }
        }

        #region Запись результатов в файл result.txt

        /// <summary>
        /// Reopens result.txt on every call. At t == 1 it writes t, B1, F0a, F0i, then y[0]..y[4]
        /// with two decimals and y[5]..y[8] with three.
        /// </summary>
        void          
       OUTP(double[] y, double[] p, double t,
            double B1, double F0a, double F0i, int n)
        {
            // FileMode.Append creates the file if it is absent and writes at its end, so lines
            // from earlier runs are kept.
            FileStream f3 = new FileStream("result.txt", FileMode.Append);
            StreamWriter f4 = new StreamWriter(f3);

            // Only the state at t == 1 is written, so one line per run is appended; SCDE sets the
            // time of the last step to tEnd = 1.
            if (t == 1)
            {
                f4.Write("\n\t{0} \t{1:F2}  \t{2}  \t{3}  \t{4:F2} \t{5:F2} \t{6:F2}  \t{7:F2} \t{8:F2}  \t{9:F3} \t{10:F3} \t{11:F3} \t{12:F3}",
                t, B1, F0a, F0i, y[0], y[1], y[2], y[3], y[4], y[5], y[6], y[7], y[8]);
            }

            f4.Flush();
            f4.Close();
            f3.Close();
        }

        #endregion

        #region Правые части системы ОДУ в методе Рунге-Кутты
      
        /// <summary>
        /// Computes the derivatives f at state y by solving A11·f = A00. The parameter t is not
        /// read, so the result depends only on y, B1, F0a and F0i.
        /// </summary>
        void          // Правые части системы ОДУ в методе Рунге-Кутты

        FCT(double[] y, double[] f, double t,
            double B1, double F0a, double F0i, int n)
        {

            // Подынтегральные функции для коэффициентов системы линейных
            // алгебраических уравнений, решаемой методом Гаусса

            double[,][] v = new double[9, 9][];
            // v[r, c] holds the 61 phase samples of the integrand for matrix entry (r, c). Entries
            // that are never assigned stay zero.
            for (int r = 0; r < 9; r++)
                for (int c = 0; c < 9; c++) v[r, c] = new double[61];
            double[][] rhs = new double[9][];
            for (int r = 0; r < 9; r++) rhs[r] = new double[61];
            double[,] A11 = new double[9, 9];
            double[] A00 = new double[9];
            double[] Yrezult = new double[9];
            // Rows 0..6 are weighted by harm[r]. Column c ≥ 3 pairs with harm[c − 2], so column 3
            // is cos2 and column 8 is sin7, matching the harmonic multiplying y[c] in w.
            double[][] harm = { sin1, cos2, sin3, cos4, sin5, cos6, sin7 };
            double kw = 0.805;
            // Шаг интегрирования по формуле Симпсона
            double step = 0.05235987755982988;
            // Dividing the π/60 phase step by 3 turns Simpson's weighted sum into the integral
            // over the half period of length 60·π/60 = π.
            double dr = step / 3;
            double w, ch1, ch2, mix, df, sh1, sh2, Y;
            int i;

            for (i = 0; i < 61; i++)
            {
                // w is the phase-dependent part of the argument at sample i; ch1 and ch2 add the
                // offsets y[1] and y[2].
                w = -B1 * sin1[i] + y[3] * cos2[i] - y[4] * sin3[i] + y[5] * cos4[i] - y[6] * sin5[i] + y[7] * cos6[i] - y[8] * sin7[i];
                ch1 = Math.Cosh(y[1] + w);
                ch2 = Math.Cosh(y[2] + w);
                mix = ch1 + kw * ch2;

                // Строки 0..6: гармоники sin1, cos2, sin3, cos4, sin5, cos6, sin7
                for (int r = 0; r < 7; r++)
                {
                    double b = harm[r][i];
                    v[r, 0][i] = sin1[i] * b;
                    v[r, 1][i] = ch1 * b;
                    v[r, 2][i] = ch2 * b;
                    df = mix * b;
                    for (int c = 3; c < 9; c++)
                    {
                        double sg = (c % 2 == 0) ? -1.0 : 1.0;
                        // Sign alternates with the column: even columns 4, 6, 8 (the sin3, sin5 and
                        // sin7 terms) take -1, odd columns take +1, matching the minus signs on y[4],
                        // y[6], y[8] in w.
                        v[r, c][i] = sg * df * harm[c - 2][i];
                    }
                }

                // Строки 7 и 8: обмотки управления
                v[7, 1][i] = ch1;
                // Rows 7 and 8 carry no harmonic weight. Row 7 couples only to y[1] and row 8 only
                // to y[2], so v[7,0], v[7,2], v[8,0] and v[8,1] stay zero.
                v[8, 2][i] = ch2;
                for (int c = 3; c < 9; c++)
                {
                    double sg = (c % 2 == 0) ? -1.0 : 1.0;
                    v[7, c][i] = sg * ch1 * harm[c - 2][i];
                    v[8, c][i] = sg * ch2 * harm[c - 2][i];
                }
            }

            for (int r = 0; r < 9; r++)
                for (int c = 0; c < 9; c++)
                {
                    // These four entries have all-zero integrands, so they are set without
                    // integrating.
                    if ((r == 7 && (c == 0 || c == 2)) || (r == 8 && c < 2)) { A11[r, c] = 0; continue; }
                    double S = Simpson(v[r, c]);
                    // For example, A11[0,0] = dr·Simpson(sin1²) ≈ π/2, the integral of sin² over
                    // half a period.
                    if (c == 0) A11[r, c] = dr * S;
                    else
                    {
                        // The signs of columns 4, 6 and 8 are already carried by sg in v; column
                        // 0 is handled above without the factor 2.
                        // Column 2 and row 8 belong to the second winding, so they carry the kw
                        // weighting in addition to the factor 2.
                        if (c == 2 || r == 8) A11[r, c] = dr * 2 * kw * S;
                        else A11[r, c] = dr * 2 * S;
                    }
                }

            // Правые части системы линейных уравнений
            for (i = 0; i < 61; i++)
            {
                w = -B1 * sin1[i] + y[3] * cos2[i] - y[4] * sin3[i] + y[5] * cos4[i] - y[6] * sin5[i] + y[7] * cos6[i] - y[8] * sin7[i];
                sh1 = Math.Sinh(y[1] + w);
                sh2 = Math.Sinh(y[2] + w);
                // Y combines the y[0]·sin1 term, the constant (F0a + F0i)/π and both windings'
                // sinh terms, using the same factor 2 and kw as the matrix.
                Y = y[0] * sin1[i] + F0a / Math.PI + F0i / Math.PI + (2 * sh1 + 2 * kw * sh2);
                for (int r = 0; r < 7; r++) rhs[r][i] = Y * harm[r][i];
                rhs[7][i] = sh1;
                rhs[8][i] = sh2;
            }

            // Right-hand sides are negated integrals. Rows 7 and 8 also subtract their own
            // winding's F0a or F0i directly.
            for (int r = 0; r < 7; r++) A00[r] = -dr * Simpson(rhs[r]);
            A00[7] = -F0a - 2 * dr * Simpson(rhs[7]);
            A00[8] = -F0i - 2 * dr * kw * Simpson(rhs[8]);

            // GAUS overwrites A11 and A00 during elimination; both are rebuilt on every call, so
            // nothing carries over.
            GAUS(A11, A00, Yrezult, n);
            for (i = 0; i < n; i++) f[i] = Yrezult[i];
        }

        #endregion

        #region Формула Симпсона

        /// <summary>
        /// Returns v0 + 4·(odd samples) + 2·(even interior samples) + v60 without the h/3 factor,
        /// which callers apply through dr. It reads indices 0..60, so v needs at least 61 elements.
        /// </summary>
        double          // Сумма по формуле Симпсона для 61 узла
            Simpson(double[] v)
        {
            double odd = 0, even = 0;
            for (int k = 1; k < 61; k += 2) odd += v[k];
            for (int k = 2; k < 60; k += 2) even += v[k];
            return v[0] + 4 * odd + 2 * even + v[60];
        }

        #endregion
      
        #region Метод Гауса    

        /// <summary>
        /// Solves A·X = B by elimination with partial pivoting, then back substitution. A and B are
        /// modified in place, and X is filled and returned. A zero pivot yields infinity or NaN
        /// from double division, not an exception.
        /// </summary>
        double[]         // Метод Гауса
            GAUS(double[,] A, double[] B, double[] X, int n)
        {
            double q, W, S; int i2, i3, i4; int m = n - 2; int i, j;
            for (i4 = 0; i4 <= m + 1; i4++)
            {
                i2 = i4 + 1; i = i4; j = i2;
                while (j <= n - 1)
                {
                    // The strict comparison keeps the earliest row among equal magnitudes, so ties
                    // cause no swap.
                    if (Math.Abs(A[j, i4]) - Math.Abs(A[i, i4]) > 0) i = j; j++;
                }
                if (i - i4 > 0)
                {
                    // Only columns i4..n−1 are swapped, because both rows are already zero to the
                    // left of i4.
                    int i5 = i4; while (i5 <= n - 1) { W = A[i4, i5]; A[i4, i5] = A[i, i5]; A[i, i5] = W; i5++; }
                    W = B[i4]; B[i4] = B[i]; B[i] = W;
                }
                j = i2; while (j <= n - 1)
                {
                    // The eliminated entry is set to 0 directly, and the row update starts at
                    // column i2.
                    q = A[j, i4] / A[i4, i4]; A[j, i4] = 0;
                    int i5 = i2; while (i5 <= n - 1) { A[j, i5] = A[j, i5] - q * A[i4, i5]; i5++; }
                    B[j] = B[j] - q * B[i4]; j++;
                }
            }
            // Back substitution starts from the last row, which elimination has reduced to a
            // single term.
            X[n - 1] = B[n - 1] / A[n - 1, n - 1];
            i4 = m;
            while (i4 >= 0)
            {
                i3 = i4 + 1;
                S = 0;
                for (int i5 = i3; i5 <= n - 1; i5++)
                {
                    S = S + A[i4, i5] * X[i5];
                }
                X[i4] = (B[i4] - S) / A[i4, i4];
                i4--;
            }
            return X;
        }

        #endregion
    }
}
