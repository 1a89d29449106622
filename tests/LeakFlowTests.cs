using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace DmsDiagnostic.Tests
{
    /// <summary>
    /// The leak and HSL tests' flow measurement on a log the test writes itself, the way the
    /// instrument writes it: while the measurement reads it.
    /// </summary>
    public class LeakFlowTests
    {
        private readonly string m_Log = Path.Combine(FormsHelper.NewFolder(), "flows.dme");

        private static void Append(string path, string text)
        {
            using (FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Rows with the sample flow (column 47) and 1st dilution flow (column 50) at 6.35 lpm.
        /// </summary>
        private static string Rows(int count)
        {
            string[] fields = new string[70];
            for (int i = 0; i < fields.Length; i++) fields[i] = "0";
            fields[47] = fields[50] = "6.350";
            StringBuilder rows = new StringBuilder();
            for (int row = 0; row < count; row++) rows.Append(string.Join("\t", fields)).Append("\r\n");
            return rows.ToString();
        }

        /// <summary>
        /// Test.measureDilLeakFlow of the HSL leak test, on its own thread; returns the sample
        /// and dilution flow averages, or the exception it threw.
        /// </summary>
        private Thread Measure(float[] averages, Exception[] error)
        {
            Test test = TestFactory.CreateTest(Constants.TestType_HslLeak, new DMS500());
            MethodInfo measure = typeof(Test).GetMethod("measureDilLeakFlow", BindingFlags.NonPublic | BindingFlags.Instance);
            Thread thread = new Thread(() =>
            {
                object[] args = { m_Log, 0f, 0f };
                try
                {
                    measure.Invoke(test, args);
                    averages[0] = (float)args[1];
                    averages[1] = (float)args[2];
                }
                catch (TargetInvocationException ex)
                {
                    error[0] = ex.InnerException;
                }
            });
            thread.Start();
            return thread;
        }

        [Fact]
        public void ALogStillEmptyWhenOpened_IsMeasuredFromItsRows_WaitingForTheLateOnes()
        {
            Append(m_Log, "");
            float[] averages = new float[2];
            Exception[] error = new Exception[1];
            Thread measuring = Measure(averages, error);

            Thread.Sleep(1500);
            Append(m_Log, "DMS500 log\r\n" + Rows(250));
            // The third set of 100 rows runs out part way; the rest comes while it waits.
            Assert.True(FormsHelper.WaitFor(() => FormsHelper.Posted("Waiting for more samples"), 60));
            Append(m_Log, Rows(100));
            measuring.Join();

            Assert.Null(error[0]);
            Assert.Equal(6.35f, averages[0], 3);
            Assert.Equal(6.35f, averages[1], 3);
        }

        [Fact]
        public void ALogThatStopsGrowing_FailsTheMeasurement()
        {
            Append(m_Log, "DMS500 log\r\n" + Rows(10));
            float[] averages = new float[2];
            Exception[] error = new Exception[1];

            Measure(averages, error).Join();

            Assert.NotNull(error[0]);
            Assert.Equal("DME file is empty - timed out waiting for samples", error[0].Message);
        }
    }
}
