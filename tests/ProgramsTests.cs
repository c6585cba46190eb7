/*
 * Runs console programs inside the test process, either through their entry points or through
 * reflection on a nonpublic SCDE method, and checks the text each one writes to result.txt in its
 * working folder. The Run overloads set shared process state (current culture, console input,
 * current directory) before the program starts. They restore only the directory, then read the
 * file. Near, Roots and Fields turn printed lines into values that the tests compare.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace ConsAppl_Tests
{
    // One class, so the tests run one after another: each changes the working folder.
    public class ProgramsTests
    {
        // Starts the program's Main in the folder, with empty standard input, and returns result.txt.
        static string Run(string assembly, string folder)
        {
            // The null argument array fits only a parameterless Main.
            return Run(() => Assembly.Load(assembly).EntryPoint.Invoke(null, null), folder);
        }

        static string Run(Action program, string folder)
        {
            string before = Directory.GetCurrentDirectory();
            // With the invariant culture, decimals print with a '.', which the exact strings such
            // as "0.10" and the parsing in Near rely on.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // With an empty reader, any console read sees end of input at once and never waits for
            // a keyboard.
            Console.SetIn(new StringReader(""));
            Directory.SetCurrentDirectory(folder);
            try
            {
                program();
            }
            finally
            {
                // This is restored in finally, so a program that throws does not leave later tests
                // running in its folder.
                Directory.SetCurrentDirectory(before);
            }
            // The path is built from the folder because the current directory has already been
            // switched back.
            return File.ReadAllText(Path.Combine(folder, "result.txt"));
        }

        static string Run(string assembly)
        {
            // A fresh folder keeps output from other runs out of result.txt, which a second run
            // appends to.
            return Run(assembly, Directory.CreateTempSubdirectory().FullName);
        }

        // Calls SCDE of the program's DecisionSCDE with other settings than Main's, after SinCos where it has one.
        static string Scde(string assembly, string type, params object[] args)
        {
            return Run(() =>
            {
                Type t = Assembly.Load(assembly).GetType(type, true);
                // Passing true lets a nonpublic parameterless constructor be used.
                object d = Activator.CreateInstance(t, true);
                const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                // The ?. skips types that have no SinCos, while SCDE on the next line must exist.
                t.GetMethod("SinCos", flags)?.Invoke(d, null);
                t.GetMethod("SCDE", flags).Invoke(d, args);
            }, Directory.CreateTempSubdirectory().FullName);
        }

        static void Near(double expected, string printed, double tolerance)
        {
            Assert.InRange(double.Parse(printed, CultureInfo.InvariantCulture), expected - tolerance, expected + tolerance);
        }

        static string[] Roots(string line)
        {
            // Each capture is the text after a one-digit index, so "X(1)=0.998 X(2)=2.001" gives
            // "0.998" and "2.001".
            return Regex.Matches(line, @"X\(\d\)=(\S+)").Select(m => m.Groups[1].Value).ToArray();
        }

        static string[] Fields(string line)
        {
            // Runs of tabs yield no empty fields, so indexes count only the printed values.
            return line.Split('\t', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void SlaeFindsRoots()
        {
            string[] lines = Run("ConsApplSLAE").Split('\n');
            // The last line with roots holds the final iteration.
            string[] x = Roots(lines.Last(l => l.Contains("X(")));
            Assert.Equal(4, x.Length);
            for (int i = 0; i < 4; i++) Near(i + 1, x[i], 0.003);
        }

        [Fact]
        public void SnaeConvergesOnRoots()
        {
            string[] lines = Run("ConsApplSNAE4").Split('\n');
            string[] x = Roots(lines.Last(l => l.StartsWith("i =")));
            Assert.Equal(4, x.Length);
            double[] expected = { 1.2, 5.6, 4.3, 1 };
            for (int i = 0; i < 4; i++) Near(expected[i], x[i], 0.0003);
        }

        [Fact]
        public void OscillatorEndsAtOneSecond()
        {
            // TrimEnd drops the trailing newline, so ^1 is the closing message, ^2 the dashed rule
            // and ^3 the last data row.
            string[] lines = Run("ConsApplSCDE2").TrimEnd().Split('\n');
            Assert.StartsWith(" -----", lines[^2]);
            Assert.Equal("Программа работу закончила", lines[^1].Trim());
            string[] row = Fields(lines[^3]);
            Assert.Equal("1", row[0]);
            Near(-0.0088, row[1], 0.0003);
            Near(0.0139, row[2], 0.0003);
        }

        [Fact]
        public void OscillatorEndsAtOneSecondAfterRejectedLastStep()
        {
            // With these settings the shortened last step is rejected once.
            string[] lines = Scde("ConsApplSCDE2", "ConsAppl_SCDE_2.DecisionSCDE",
                new double[] { 0, 1, 0.089, 1e-5 }, new double[] { 10, 0 }, 2).Split('\n');
            // The last line holding a tab is the final data row.
            string[] row = Fields(lines.Last(l => l.Contains('\t')));
            Assert.Equal("1", row[0]);
            Near(0.0139, row[2], 0.0003);
        }

        [Fact]
        public void MagneticCircuitSweepsB1()
        {
            // Blank lines are dropped. The 100 rows fit B1 going from 0.10 up to 0.10 + 99 × 0.1 =
            // 10.00.
            string[][] rows = Run("ConsApplSCDE").Split('\n').Where(l => l.Trim() != "").Select(Fields).ToArray();
            Assert.Equal(100, rows.Length);
            Assert.Equal("0.10", rows[0][1]);
            string[] last = rows[99];
            Assert.Equal("10.00", last[1]);
            Near(2509.90, last[4], 0.03);
            Near(1.57, last[8], 0.03);
            Near(1.058, last[10], 0.003);
            Near(0.376, last[12], 0.003);
        }

        [Fact]
        public void MagneticCircuitWritesTheEndOfARun()
        {
            // Steps of 0.1 sum to 1 only up to rounding.
            Near(2.57, Fields(Scde("ConsApplSCDE", "ConsAppl_SCDE.DecisionSCDE",
                new double[] { 0, 1, 0.1, 1e-4 }, new double[9], 1.0, 0.0, 0.0, 9))[4], 0.005);
        }

        [Fact]
        public void SecondRunAppendsToResult()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string first = Run("ConsApplSLAE", folder);
            // Both runs share a folder, so the second file holds the first output twice.
            Assert.Equal(first + first, Run("ConsApplSLAE", folder));
        }
    }
}
