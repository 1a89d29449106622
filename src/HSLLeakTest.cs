/*
 * Measures the flow drawn through the heated sample line twice and passes when the two readings
 * differ by no more than c_LeakFlowTolerance. The first reading is taken in NONE gas mode with the
 * line open, the second in ZERO mode after the user blocks its end. The work runs on a background
 * worker, and each measurement starts a .dme log, reads the sample-flow average through
 * measureDilLeakFlow, stops logging and reports the log path. Start saves the first-dilution
 * settings and the completion handler resets them, because the test sets the primary dilution to 0
 * lpm.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;

namespace DmsDiagnostic
{
    public class HSLLeakTest : Test
    {
        #region Member Variables

        public override event TestCompletedEvent TestCompleted;
        public override event UpdateLogPathEvent UpdateLogPath;
        public override event UpdateProgressEvent UpdateProgress;

        #endregion Member Variables

        #region Constructors
        public HSLLeakTest(DMS500 dms_500)
        {
            r_DMS500 = dms_500;
            m_Name = "Heated sample line leak test";
            m_BackgroundWorker = new BackgroundWorker();
            m_BackgroundWorker.WorkerSupportsCancellation = true;
            m_BackgroundWorker.DoWork += BackgroundWorker_DoWork;
            m_BackgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// The worker starts only if the instrument is online after the optional SetToRemote;
        /// otherwise TestCompleted is not raised for this call.
        /// </summary>
        public override void Start()
        {
            Globals.postMessage("Starting: " + Name, 1, true);
            if (r_DMS500.IsOffline) r_DMS500.SetToRemote();
            if (r_DMS500.IsOnline)
            {
                r_DMS500.RememberFirstDilutionParameters();
                m_BackgroundWorker.RunWorkerAsync();
            }
        }

        public override void Stop()
        {
            Globals.postMessage("Aborting test.");
            m_BackgroundWorker.CancelAsync();
        }

        #endregion Methds

        #region Event Handlers

        /// <summary>
        /// Exceptions, including the thrown cancellations, are caught and posted, leaving e.Result
        /// false. This worker never sets e.Cancel, so every failure reaches the completion handler
        /// as a false result.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = false;
            float hsl_flow = 0f;
            float dilflow_average = 0f;
            float total_flow_none, total_flow_zero;
            float leak = 0f;

            try
            {
                if (r_DMS500.AkQueryDeviceState.mode != AkDeviceState.eMode.On)
                {
                    Globals.postMessage("Turning DMS ON");
                    r_DMS500.SetToOn();
                }

                if (!canStartTest(r_DMS500)) // Perform other tests specific to sample test
                {
                    Globals.postMessage("Unable to start this test");
                    return;
                }

                if (m_BackgroundWorker.CancellationPending)
                {
                    throw new Exception("Aborting test.");
                }

                r_DMS500.SetPrimaryDilution(0f, 1, 1); // Set 0 lpm and auxiliary 1:1
                System.Threading.Thread.Sleep(2000);

                r_DMS500.SampleGasNone(); // Ensure sample is set to NONE mode

                Globals.postMessage("Measuring HSL flow in none mode");
                // The sample-flow average is written into hsl_flow by reference and copied to
                // total_flow_none before the second measurement overwrites it.
                Measure_Hsl_Flow(r_DMS500.TestFolder, ref hsl_flow, ref dilflow_average);

                if (m_BackgroundWorker.CancellationPending)
                {
                    throw new Exception("Aborting test.");
                }

                total_flow_none = hsl_flow;


                Globals.postMessage("Gas Flow in NONE mode = " + total_flow_none.ToString("F2"));

                // Seal the end of the sample line
                Globals.postMessage("Test paused pending user confirmation");
                Globals.PopupParams.PopupMessageText = "Please block end of heated line.\nPress OK when ready to continue.";
                Globals.PopupParams.PopupButton1Text = "OK";
                // Only one button is set up here. If PopupOkClicked is false after the mutex wait,
                // the worker returns with e.Result still false.
                Globals.PopupParams.PopupButton2Text = null;
                Globals.PopupParams.PopupPicture = null;
                Globals.PopupParams.PopupShow = true;
                Globals.PopupMutex.WaitOne();
                Globals.PopupMutex.ReleaseMutex();
                if (!Globals.PopupParams.PopupOkClicked)
                {
                    return;
                }
                Globals.postMessage("Test resumed");

                r_DMS500.SampleGasZero();
                Globals.postMessage("Measuring HSL flow in ZERO mode");
                Measure_Hsl_Flow(r_DMS500.TestFolder, ref hsl_flow, ref dilflow_average);

                if (m_BackgroundWorker.CancellationPending)
                {
                    throw new Exception("Aborting test.");
                }

                total_flow_zero = hsl_flow;

                Globals.postMessage("Gas Flow in ZERO mode = " + total_flow_zero.ToString("F2"));

                // For example, 1.20 lpm in NONE mode and 1.25 lpm in ZERO mode give a leak of 0.05
                // lpm. The test fails if that value exceeds c_LeakFlowTolerance in either
                // direction, so a drop is judged the same as a rise.
                leak = total_flow_zero - total_flow_none;


                if ((leak > c_LeakFlowTolerance) || (leak < -c_LeakFlowTolerance))
                {
                    e.Result = false;
                    Globals.postMessage("HSL leak test failed");
                }
                else
                {
                    e.Result = true;
                    Globals.postMessage("HSL leak test passed");
                }
                Globals.postMessage("Leak flow = " + leak.ToString("F3") + " lpm");
            }
            catch (Exception ex)
            {
                Globals.postMessage(ex.Message);
            }
        }

        /// <summary>
        /// DoWork never cancels and never lets an exception escape, so res here comes from
        /// e.Result. Both measurements have already stopped their own logging, yet logging is
        /// stopped once more here when a log-path listener is attached.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            r_DMS500.ResetFirstDilutionParamaters(); 
            bool res = false;
            try
            {
                if (e != null)
                {
                    if (e.Error != null) { res = false; }
                    else if (e.Cancelled) { res = false; }
                    else if (e.Result != null) { res = (bool)e.Result; }
                }

                if (res)
                {
                    Globals.postMessage("Test completed successfully.");
                }
                else
                {
                    Globals.postMessage("Test aborted.");
                }

                // Get the result of logging
                if (UpdateLogPath != null)
                {
                    string log_path = r_DMS500.StopLoggingAndReturnLogFilePath().Trim();
                    Globals.postMessage("DME File = " + Path.GetFileName(log_path));
                    UpdateLogPath(log_path);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "HSL-LeakTest.BackgroundWorker_RunWorkerCompleted",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            if (TestCompleted != null)
            {
                TestCompleted(res);
            }
        }

        #endregion Event Handlers

        #region Private Methds

        /// <summary>
        /// Takes the .dme list first, starts logging, locates the new log, then lets
        /// measureDilLeakFlow fill both averages by reference. Logging is stopped before returning,
        /// and the path is passed to UpdateLogPath only when a listener exists. Cancellation is
        /// checked after each stage and thrown to the caller's catch.
        /// </summary>
        private void Measure_Hsl_Flow(string test_folder, ref float sample_flow_average, ref float dilflow_average)
        {
            // Now run the test
            List<string> file_list = GetFileList(test_folder, ".dme");
            r_DMS500.StartLogging();
            
            if (m_BackgroundWorker.CancellationPending) { throw new Exception("Aborting test."); }

            string log_path = getQualifiedLogName(test_folder, file_list, ".dme");

            measureDilLeakFlow(log_path, ref sample_flow_average, ref dilflow_average);

            if (m_BackgroundWorker.CancellationPending) { throw new Exception("Aborting test."); }

            // Stop logging
            string log_file_path = r_DMS500.StopLoggingAndReturnLogFilePath();

            if (m_BackgroundWorker.CancellationPending) { throw new Exception("Aborting test."); }

            // Close out test
            if (UpdateLogPath != null) { 
                // Get the result of logging
                Globals.postMessage("DME File = " + Path.GetFileName(log_file_path));
                UpdateLogPath(log_file_path); 
            }
        }
        #endregion Private Methods
    }
}
