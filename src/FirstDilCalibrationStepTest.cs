/*
 * Checks the first-dilution flow at ten fixed setpoints, 1 to 10 lpm, on a background worker. Each
 * setpoint passes only once the logged flows settle within c_DilutionFlowTolerance of it. As in
 * the ramp test, settings are saved before the run and reset after, Stop only requests
 * cancellation, and logging is stopped at the end only when a log-path listener exists. DoWork
 * turns the unit on, asks for the tube through the shared popup, runs the leak check, sets zero
 * gas, starts a new .dme log and opens it for shared reading. It then calls runDilutionValueTest
 * once per setpoint, sharing that one reader across all of them.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;

namespace DmsDiagnostic
{
    public class FirstDilCalibrationStepTest : Test
    {
        #region Member Variables

        public override event TestCompletedEvent TestCompleted;
        public override event UpdateLogPathEvent UpdateLogPath;
        public override event UpdateProgressEvent UpdateProgress;

        #endregion Member Variables

        #region Constructors
        /// <summary>
        /// WorkerSupportsCancellation must be true for the CancelAsync calls in Stop and in
        /// runDilutionValueTest to be allowed.
        /// </summary>
        public FirstDilCalibrationStepTest(DMS500 dms_500)
        {
            r_DMS500 = dms_500;
            m_Name = "1st Dilution calibration step test";
            m_BackgroundWorker = new System.ComponentModel.BackgroundWorker();
            m_BackgroundWorker.WorkerSupportsCancellation = true;
            m_BackgroundWorker.DoWork += BackgroundWorker_DoWork;
            m_BackgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// The worker starts only when the instrument reports online after the optional
        /// SetToRemote; otherwise no completion event follows. The saved first-dilution settings
        /// are reset in the completion handler.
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

        #endregion Methods

        #region Event Handlers

        /// <summary>
        /// The reader is declared outside the try so the finally block can close it on every exit
        /// path, including a failure thrown at any setpoint. e.Result begins false, and exceptions
        /// are caught and posted, so a failure reaches the completion handler as a false result.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = false;

            StreamReader reader = null;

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

                Globals.postMessage("Test paused pending user confirmation");
                Globals.PopupParams.PopupMessageText = "Please connect the 1st dilution tube as shown.";
                Globals.PopupParams.PopupButton1Text = "Proceed";
                Globals.PopupParams.PopupButton2Text = "Cancel";
                Globals.PopupParams.PopupPicture = DmsDiagnostic.Properties.Resources.dms_dil_to_sample;
                Globals.PopupParams.PopupShow = true;
                // The worker waits here until it can acquire the shared PopupMutex, then releases
                // it at once. The user's choice is read from PopupOkClicked only after the wait.
                Globals.PopupMutex.WaitOne();
                Globals.PopupMutex.ReleaseMutex();
                if (!Globals.PopupParams.PopupOkClicked)
                {
                    return;
                }
                Globals.postMessage("Test resumed");
                bool leak_check_failed = checkFor1stDilLeak(r_DMS500.TestFolder);
                if (leak_check_failed)
                {
                    Globals.postMessage("DIL leak check failed.");
                    // Setting e.Cancel makes the completion handler report failure through
                    // Cancelled without touching e.Result.
                    e.Cancel = true;
                    return;
                }

                Globals.postMessage("Starting dilution flow steps");

                // now set to DIL and do the step test
                r_DMS500.SampleGasZero();

                if (m_BackgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                // Now run the test

                List<string> file_list = GetFileList(r_DMS500.TestFolder, ".dme");  // Get existing DME file list

                // The .dme list above was taken before this call so getQualifiedLogName can be
                // handed the files that existed before logging began.
                r_DMS500.StartLogging(); // Start data logging

                // Cancellation after logging starts is thrown into the catch below rather than
                // flagged, leaving e.Result false.
                if (m_BackgroundWorker.CancellationPending) { throw new Exception("Aborting test."); }

                string log_path = getQualifiedLogName(r_DMS500.TestFolder, file_list, ".dme");   // Get the most recent (and new) DME file

                if (log_path == null) { throw new Exception("DME log file error"); }

                if (m_BackgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // Start logging and run the test

                bool sample_pass_fail = true;

                // FileShare.ReadWrite lets the log be read while logging still has it open for
                // writing.
                System.IO.Stream ioStream = File.Open(log_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                reader = new StreamReader(ioStream); 
                // The loop runs ten setpoints, 1 to 10. Whole numbers up to 10 are exact in float,
                // so the <= 10 bound includes 10. A failure at any step throws out of
                // runDilutionValueTest and skips both the remaining setpoints and the e.Result
                // assignment.
                for (float dilution_flow_setpoint = 1f; dilution_flow_setpoint <= 10f; dilution_flow_setpoint++)
                {
                    bool dilution_pass_fail = runDilutionValueTest(reader, dilution_flow_setpoint);

                    if (!dilution_pass_fail)
                    {
                        sample_pass_fail = false;
                    }
                }
                e.Result = sample_pass_fail;

                Globals.postMessage("Please send this DME file to support@analyser-vendor.example together with the file DMS.ini from the current user interface directory.");

            }
            catch (Exception ex)
            {
                Globals.postMessage(ex.Message);
            }
            finally
            {
                // Close stream and log file
                if (reader != null) { reader.Close(); }
            }
        }

        /// <summary>
        /// Runs after DoWork ends for any reason. Cancelled is tested before Result because reading
        /// Result on a cancelled run throws. Logging is stopped only when a log-path listener is
        /// attached, and TestCompleted is raised even if this block fails.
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
                System.Windows.Forms.MessageBox.Show(ex.Message, "FirstDilCalibrationStepTest.BackgroundWorker_RunWorkerCompleted",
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
        /// Sets one setpoint, waits 2 s, then repeatedly reads c_RowsToRead log rows, averages each
        /// flow column and asks testFlowsStable whether the flows have settled. The loop ends when
        /// flow_stable is true and the dilution average lies inside setpoint ±
        /// c_DilutionFlowTolerance. Running out of attempts or falling outside the band both call
        /// CancelAsync, which makes a CancellationPending check throw. So a normal return always
        /// carries true, and every failure arrives as an exception.
        /// </summary>
        private bool runDilutionValueTest(StreamReader stream_Reader, float dilution_flow_setpoint)
        {
            float sample_flow_average = 0f;  // This is the average of the sample flow reading
            float dilution_flow_average = 0f; // This is the average of the dilution flow reading
            int unstable_count = 0;
            bool flow_stable = false;
            bool sample_flow_stable = true;
            bool test_in_tolerance = false;
            int[] flowColumns = new int[2];
            // Counts down once per pass. Passes made while it is still above zero are treated as
            // settling passes and are not counted as attempts.
            int stable_count = 6;

            try
            {
                bool start_of_stream = true;

                // Set up the sample flows for test
                r_DMS500.SetPrimaryDilution(dilution_flow_setpoint, 1, 0);


                Globals.postMessage("1st dilution flow setpoint: " + dilution_flow_setpoint.ToString());

                // Wait for flows to stabilise 
                System.Threading.Thread.Sleep(2000);

                // Read lines from the log file and average them 
                // to get the current applied dilution and sample flows
                // allow 5 attempts to achieve a steady flow. 
                while (!flow_stable && (unstable_count <= c_MaxUnstableLoops))
                {
                    // It can take time for the flows to stabilise.
                    if (stable_count > 0) { stable_count--; }
                    // Passes 1 to 5 leave stable_count at 5 down to 1. Pass 6 brings it to 0 and
                    // makes unstable_count 1, and each later pass adds one more. The run therefore
                    // gives up on pass c_MaxUnstableLoops + 6, when unstable_count first exceeds
                    // the limit.
                    if (stable_count == 0) { unstable_count++; }

                    if (unstable_count > c_MaxUnstableLoops)
                    {
                        Globals.postMessage("Max stable flow attempts exceeded.");
                        // CancelAsync sets CancellationPending at once, so the check just below
                        // throws on this same pass. This ends the whole step test, not only this
                        // setpoint.
                        m_BackgroundWorker.CancelAsync();
                    }

                    if (m_BackgroundWorker.CancellationPending) { throw new Exception("Aborting test."); }

                    // Read c_RowsToRead lines from log file and collect flow values 
                    flowColumns[0] = c_SampleFlowIdx;
                    flowColumns[1] = c_DilutionFlowIdx;

                    // Get two columns of data and return into array
                    float[,] flow_array = getArrays(stream_Reader, start_of_stream, c_RowsToRead, flowColumns);

                    // Only the first read for each setpoint passes start_of_stream as true; later
                    // passes for the same setpoint pass false.
                    start_of_stream = false;

                    // Column 0 is sample flow and column 1 is dilution flow, following the order
                    // set in flowColumns.
                    float[] sampleArray = splitArray(flow_array, 0);
                    float[] dilArray = splitArray(flow_array, 1);

                    sample_flow_average = calcAverages(sampleArray);
                    dilution_flow_average = calcAverages(dilArray);

                    Globals.SampleFlow = sample_flow_average;
                    Globals.FirstDilFlow = dilution_flow_average;

                    // Now check if all flows are within tolerances for long enough
                    testFlowsStable((stable_count > 0), dilArray, sampleArray,
                        dilution_flow_average, sample_flow_average, ref flow_stable,
                        ref sample_flow_stable);

                    if (flow_stable)
                    {
                        // The band is absolute, not a percentage: if c_DilutionFlowTolerance were
                        // 0.2, a 5 lpm setpoint would accept averages from 4.8 to 5.2.
                        if ((dilution_flow_average < dilution_flow_setpoint - c_DilutionFlowTolerance) ||
                            (dilution_flow_average > dilution_flow_setpoint + c_DilutionFlowTolerance))
                        {
                            Globals.postMessage("Dilution flow out of tolerance = " + dilution_flow_average.ToString("F2") + " lpm");
                            test_in_tolerance = false;
                            flow_stable = false;
                            // There is no retry after an out-of-tolerance reading. With
                            // flow_stable cleared and cancellation requested, the next pass throws
                            // at the CancellationPending check.
                            m_BackgroundWorker.CancelAsync();
                        }
                        else
                        {
                            Globals.postMessage("Dilution flow = " + dilution_flow_average.ToString("F3") + " lpm    **");
                            test_in_tolerance = true;
                            Globals.postMessage("Dilution flow test passed");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Every failure, including the thrown cancellation, requests cancellation and is
                // rethrown, so DoWork's catch ends the run and e.Result stays false.
                Globals.postMessage(e.Message);
                m_BackgroundWorker.CancelAsync();
                throw e;
            }

            Console.WriteLine("Exiting runDilutionValueTest");
            return test_in_tolerance;
        }
        #endregion Private Methods
    }
}
