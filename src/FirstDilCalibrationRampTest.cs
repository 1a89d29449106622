/*
 * Runs a timed ramp of the first-dilution flow on a background worker and fails as soon as the
 * logged dilution flow strays too far from its setpoint. Start switches the instrument to remote
 * if needed, saves the first-dilution settings and launches the worker only when the instrument is
 * online. DoWork turns the unit on, asks the user through the shared Globals popup to fit the
 * tube, and runs the leak check. It then sets zero gas, starts a new .dme log and steps the
 * setpoint from 1 to 10 lpm and back, reading the newest logged flows after each step.
 * RunWorkerCompleted resets the saved settings, turns the outcome into a bool, stops logging when
 * a log-path listener exists and raises TestCompleted.
 */
using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;

namespace DmsDiagnostic
{
    public class FirstDilCalibrationRampTest : Test
    {
        #region Member Variables

        public override event TestCompletedEvent TestCompleted;
        public override event UpdateLogPathEvent UpdateLogPath;
        public override event UpdateProgressEvent UpdateProgress;

        #endregion Member Variables

        #region Constructors
        /// <summary>
        /// Cancellation support must be enabled here, because CancelAsync in Stop throws
        /// InvalidOperationException on a worker that does not support it.
        /// </summary>
        public FirstDilCalibrationRampTest(DMS500 dms_500)
        {
            r_DMS500 = dms_500;
            m_Name = "1st Dilution calibration ramp test";
            m_BackgroundWorker = new System.ComponentModel.BackgroundWorker();
            m_BackgroundWorker.WorkerSupportsCancellation = true;
            m_BackgroundWorker.DoWork += BackgroundWorker_DoWork;
            m_BackgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// If the instrument is still not online after SetToRemote, the worker is never started, so
        /// this call is followed by neither RunWorkerCompleted nor TestCompleted. The
        /// first-dilution settings are saved before the ramp changes them, and the completion
        /// handler resets them.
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

        /// <summary>
        /// CancelAsync only sets CancellationPending. The worker acts on it at its next check,
        /// which inside the ramp comes after the current one-second wait and log read.
        /// </summary>
        public override void Stop()
        {
            Globals.postMessage("Aborting test.");
            m_BackgroundWorker.CancelAsync();
        }

        #endregion Methds

        #region Event Handlers

        /// <summary>
        /// e.Result starts false, so every early return reports failure. Exceptions are caught
        /// below and only posted, so the completion handler sees them as a false result rather than
        /// through e.Error.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = false;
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

                // The popup is driven through shared Globals fields. The worker fills them, sets
                // PopupShow, then blocks until it can acquire PopupMutex and releases it at once.
                // PopupOkClicked is read only after that wait, and anything but OK returns with a
                // false result.
                Globals.postMessage("Test paused pending user confirmation");
                Globals.PopupParams.PopupMessageText = "Please connect the 1st dilution tube as shown.";
                Globals.PopupParams.PopupButton1Text = "Proceed";
                Globals.PopupParams.PopupButton2Text = "Cancel";
                Globals.PopupParams.PopupPicture = DmsDiagnostic.Properties.Resources.dms_dil_to_sample;
                Globals.PopupParams.PopupShow = true;
                Globals.PopupMutex.WaitOne();
                Globals.PopupMutex.ReleaseMutex();
                if (!Globals.PopupParams.PopupOkClicked)
                {
                    return;
                }
                Globals.postMessage("Test resumed");
                // A failed leak check sets e.Cancel, so the completion handler sees Cancelled and
                // reports failure without reading e.Result.
                bool leak_check_failed = checkFor1stDilLeak(r_DMS500.TestFolder);
                if (leak_check_failed)
                {
                    Globals.postMessage("DIL leak check failed.");
                    e.Cancel = true;
                    return;
                }

                Globals.postMessage("Starting dilution flow ramp");

                // now set to DIL and do the ramp test
                r_DMS500.SampleGasZero();

                if (m_BackgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                // Now run the test
                List<string> file_list = GetFileList(r_DMS500.TestFolder, ".dme");  // Get existing DME file list

                // file_list was captured before this call so that getQualifiedLogName is handed
                // the .dme files that existed before logging began.
                r_DMS500.StartLogging(); // Start data logging

                // Once logging has started, cancellation is thrown rather than flagged. It lands
                // in the catch below and leaves e.Result false, and the completion handler still
                // stops logging when a listener is attached.
                if (m_BackgroundWorker.CancellationPending) { throw new Exception("Aborting test."); }

                string log_path = getQualifiedLogName(r_DMS500.TestFolder, file_list, ".dme");   // Get the most recent (and new) DME file

                if (log_path == null) { throw new Exception("DME log file error"); }

                UpdateLogPath(log_path); // Send log path back to progress form

                if (m_BackgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // Start logging and run the test
                e.Result = runDilutionValueTest(log_path);

                Globals.postMessage("Please send this DME file to support@analyser-vendor.example together with the file DMS.ini from the current user interface directory.");

            }
            catch (Exception ex)
            {
                Globals.postMessage(ex.Message);
            }
            
        }

        /// <summary>
        /// Runs after DoWork ends for any reason. The first-dilution settings are reset before
        /// anything here can throw. Cancelled is tested before Result because reading Result on a
        /// cancelled run throws, and a null Result leaves res false.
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
                    // Logging is stopped only when a log-path listener is subscribed. The returned
                    // path is trimmed before its file name is posted and passed on.
                    string log_path = r_DMS500.StopLoggingAndReturnLogFilePath().Trim();
                    Globals.postMessage("DME File = " + Path.GetFileName(log_path));
                    UpdateLogPath(log_path);
                }
            }
            catch (Exception ex)
            {
                // Errors here are shown in a message box, and TestCompleted below is still raised
                // with whatever res held at that point.
                System.Windows.Forms.MessageBox.Show(ex.Message, "FirstDilCalibrationRampTest.BackgroundWorker_RunWorkerCompleted",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            if (TestCompleted != null)
            {
                TestCompleted(res);
            }
        }
        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// Opens the live .dme log with FileShare.ReadWrite so it can be read while logging keeps
        /// writing to it, and discards the header. It then walks the setpoint up over 61 steps and
        /// back down over 61 steps, sampling the latest logged flows after each one-second wait.
        /// Any out-of-range reading or cancellation throws, and the exception is posted and
        /// rethrown, so the method returns true only after both ramps finish.
        /// </summary>
        private bool runDilutionValueTest(string log_path)
        {
            bool sample_pass_fail = true;
            StreamReader reader = null;
            const float TEST_FLOW_POINTS = 60;    // No of steps used to ramp the dilution flow set points
            float dilflow_average = 0f; // This is the average of the dilution flow reading
            // Holds the column indices for sample flow and then dilution flow. The reads below
            // treat element 0 as sample and element 1 as dilution.
            int[] flowColumns = new int[2];
            flowColumns[0] = c_SampleFlowIdx;
            flowColumns[1] = c_DilutionFlowIdx;

            float[] current_flow;

            try
            {
                // Start logging and run the test
                System.IO.Stream ioStream = File.Open(log_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                reader = new StreamReader(ioStream); 
                reader.ReadLine();  // Read and discard header line

                // Ramp test up 
                for (int i = 0; i <= TEST_FLOW_POINTS; i++)
                {
                    // The setpoint is 1 + 9·i/60, so i from 0 to 60 gives 1.00 to 10.00 lpm in
                    // 0.15 lpm steps. For example, i = 20 gives 4.00 lpm.
                    float dilflow_setpoint = 1.0f + ((9f * i) / TEST_FLOW_POINTS);
                    r_DMS500.SetPrimaryDilution(dilflow_setpoint, 1, 0);
                    System.Threading.Thread.Sleep(1000);

                    //Get the air flows from the log file
                    current_flow = getLastArrays(reader, flowColumns);

                    // Cancellation is checked only after the wait and the read, so Stop can take
                    // about a second to take effect.
                    if (m_BackgroundWorker.CancellationPending) { throw new Exception("Aborting test."); }

                    // Various flows
                    Globals.SampleFlow = current_flow[0];
                    Globals.FirstDilFlow = dilflow_average = current_flow[1];

                    // Setpoints of 2.5 lpm and below are not checked, so the first checked step is
                    // i = 11 at 2.65 lpm. The band is ±15% of the setpoint: at 4.00 lpm, readings
                    // from 3.40 to 4.60 pass.
                    if (dilflow_setpoint > 2.5f)
                    {
                        if ((dilflow_average < dilflow_setpoint * 0.85f) || (dilflow_average > dilflow_setpoint * 1.15f))
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append("Error: DIL flow (");
                            sb.Append(dilflow_average.ToString("F2"));
                            sb.Append(") differs from its setpoint (");
                            sb.Append(dilflow_setpoint.ToString("F2"));
                            sb.AppendLine(") by more than 15%. ");
                            sb.Append("Please check that the compressed air is connected");
                            throw new Exception(sb.ToString());
                        }
                    }
                }


                // Ramp test down
                for (int i = (int)TEST_FLOW_POINTS; i >= 0; i--)
                {
                    // The down ramp uses the same formula from i = 60 to 0, so 10.00 lpm is set
                    // twice in a row at the turn, and the same 2.5 lpm cut-off and ±15% band
                    // apply.
                    float dilution_flow_setpoint = 1f + ((9f * i) / TEST_FLOW_POINTS);
                    r_DMS500.SetPrimaryDilution(dilution_flow_setpoint, 1, 0); 
                    System.Threading.Thread.Sleep(1000);

                    current_flow = getLastArrays(reader, flowColumns);

                    if (m_BackgroundWorker.CancellationPending) { throw new Exception("Aborting test."); }

                    Globals.SampleFlow = current_flow[0];
                    Globals.FirstDilFlow = dilflow_average = current_flow[1];

                    if (dilution_flow_setpoint > 2.5f)
                    {
                        if ((dilflow_average < dilution_flow_setpoint * 0.85f) || (dilflow_average > dilution_flow_setpoint * 1.15f))
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append("Error: DIL flow (");
                            sb.Append(dilflow_average.ToString("F2"));
                            sb.Append(") differs from its setpoint (");
                            sb.Append(dilution_flow_setpoint.ToString("F2"));
                            sb.AppendLine(") by more than 15%. ");
                            sb.Append("Please check that the compressed air is connected");
                            throw new Exception(sb.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                sample_pass_fail = false;
                Globals.postMessage(e.Message);

                // Rethrow to stop test
                throw e;
            }
            finally
            {
                // Close stream and log file
                if (reader != null) { reader.Close(); }
            }

            return sample_pass_fail;
        }
        #endregion Private Methods
    }
}
