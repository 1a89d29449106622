/*
 * Runs the first-dilution accuracy test on a DMS500 through a background worker. The worker
 * switches the device on and uses the shared popup to ask the user to connect the first dilution
 * tube. It then runs a dilution leak check, zeroes the sample gas, sets the primary dilution and
 * starts DME logging. runDilutionValueTest reads flow batches from the newest log until both flows
 * are judged stable. It then requires a dilution average of 6.25–6.45 lpm and a sample average
 * within c_SampleFlowTolerance of it. The completion handler restores the saved first-dilution
 * parameters, stops logging and raises TestCompleted.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

namespace DmsDiagnostic
{
    public class FirstDilAccuracyTest :  Test
    {
        public override event TestCompletedEvent TestCompleted;
        public override event UpdateLogPathEvent UpdateLogPath;
        public override event UpdateProgressEvent UpdateProgress;
        
        public FirstDilAccuracyTest(DMS500 dms_500)
        {
            r_DMS500 = dms_500;
            m_Name = "1st Dilution accuracy test";
            m_BackgroundWorker = new System.ComponentModel.BackgroundWorker();
            m_BackgroundWorker.WorkerSupportsCancellation = true;
            m_BackgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
            m_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
        }

        public override void Start()
        {
            Globals.postMessage("Starting: " + Name, 1, true);

            if (r_DMS500.IsOffline)
            {
                r_DMS500.SetToRemote();
            }
            // The worker starts and the first-dilution parameters are saved only when the device
            // is online. The completion handler resets those parameters.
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

        private void BackgroundWorker_DoWork(System.Object sender, DoWorkEventArgs e)
        {
            // Only runDilutionValueTest can set this to true. Every early return and every caught
            // exception leaves it false.
            e.Result                  = false;
            try
            {
                // Turn DMS on
                if (r_DMS500.AkQueryDeviceState.mode != AkDeviceState.eMode.On)
                {
                    Globals.postMessage("Turning DMS ON");
                    r_DMS500.SetToOn();
                }

                if (!canStartTest(r_DMS500))
                {
                    Globals.postMessage("Unable to start this test"); return;
                }

                Globals.postMessage("Test paused pending user confirmation"); 
                
                // Request connection of DIL to sample
                Globals.PopupParams.PopupMessageText = "Please connect the 1st dilution tube as shown.";
                Globals.PopupParams.PopupButton1Text = "Proceed";
                Globals.PopupParams.PopupButton2Text = "Cancel";
                Globals.PopupParams.PopupPicture     = DmsDiagnostic.Properties.Resources.dms_dil_to_sample;
                // The popup is requested through shared Globals fields.
                Globals.PopupParams.PopupShow        = true;
                
                // WaitOne blocks until PopupMutex is free, then it is released at once;
                // PopupOkClicked is read only after that wait.
                Globals.PopupMutex.WaitOne();
                Globals.PopupMutex.ReleaseMutex();

                // Exit if test cancelled 
                if (!Globals.PopupParams.PopupOkClicked)
                {
                    // Cancelling the popup returns without setting e.Cancel, but the false Result
                    // still reports failure.
                    return;
                }
                Globals.postMessage("Test resumed");

                // Start Work
                bool bFailed = checkFor1stDilLeak(r_DMS500.TestFolder);

                if (bFailed)
                {
                    Globals.postMessage("DIL leak check failed.");
                    e.Cancel = true;
                    return;
                }

                Globals.postMessage("Start sample check");

                r_DMS500.SampleGasZero();
                r_DMS500.SetPrimaryDilution(c_FirstDilFlowSet, 1, 0);

                // Ensure the flows are set
                System.Threading.Thread.Sleep(2000);

                // Exit if test cancelled
                if (m_BackgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // The .dme list is taken before StartLogging and passed with the folder to
                // getQualifiedLogName to pick the log to read. A null name becomes a "DME Log File
                // Error" exception.
                List<string> log_list = this.GetFileList(r_DMS500.TestFolder, ".dme");
                r_DMS500.StartLogging();

                if (m_BackgroundWorker.CancellationPending)
                    throw new System.Exception("Aborting test.");

                // Get latest log file
                string log_path = getQualifiedLogName(r_DMS500.TestFolder, log_list, ".dme");

                if (log_path == null)
                {
                    throw new System.Exception("DME Log File Error");
                }

                // Exit if test cancelled
                if (m_BackgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // Run test to validate values
                e.Result = runDilutionValueTest(log_path);
            }

            catch (Exception ex)
            {
                // Posts "Aborting test." and the flow failures rethrown by runDilutionValueTest,
                // leaving Result false. The worker then ends normally rather than with e.Error.
                Globals.postMessage(ex.Message);
            }
        }

        private void BackgroundWorker_RunWorkerCompleted(System.Object sender, RunWorkerCompletedEventArgs e)
        {
            // Error and Cancelled are checked before e.Result, because reading it throws in those
            // cases. TestCompleted is raised outside the try, so it fires even if stopping the log
            // fails.
            r_DMS500.ResetFirstDilutionParamaters();

            bool result  = false;

            try
            {
                if (e != null)
                {
                    if      (e.Error != null)   result = false;
                    else if (e.Cancelled)       result = false;
                    else if (e.Result != null)  result = (bool)e.Result;
                }
                
                if (result)     Globals.postMessage("Test completed successfully.");
                else            Globals.postMessage("Test aborted.");

                //Stop DME Logging
                if (this.UpdateLogPath != null)
                {
                    string temp = r_DMS500.StopLoggingAndReturnLogFilePath().Trim();
                    Globals.postMessage("DME File = " + System.IO.Path.GetFileName(temp));
                    UpdateLogPath (temp);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FirstDilAccuracyTest.BackgroundWorker_RunWorkerCompleted", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
            }

            if (this.TestCompleted != null)
            {
                TestCompleted (result);
            }
        }
        
        /// <summary>
        /// Reads batches of c_RowsToRead sample and dilution flow values from the live log, opened
        /// with read-write sharing. Each batch's averages are published to Globals. testFlowsStable
        /// sets the two pass flags, and only when both are set are the ranges checked. Every
        /// failure path calls CancelAsync, so the next CancellationPending check throws "Aborting
        /// test.". That exception is posted and rethrown to DoWork. The method returns true only
        /// after both range checks pass.
        /// </summary>
        private bool runDilutionValueTest(string log_path)
        {
            float  sample_flow_average = 0;
            float  dilflow_average     = 0;
            
            // Keep track of stable flow attempts
            Int16  num_attempts      = 0;

            bool sample_flow_test_pass      = false;
            bool firstDilFlowTestPass       = false;

            // Gets and compares the flows
            //
            // The dilution flow should be 6.25 to 6.45
            // The sample flow should be dilution flow plus or minus 0.05
            //

            bool test_passed         = false;

            // Variables for flow checking below
            int[]  col_array         = new int[2];

            System.IO.StreamReader file = null;

            try
            {
                var logObject = System.IO.File.Open(log_path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);

                file = new System.IO.StreamReader(logObject);
                
                bool first_time  = true;

                // This is a grace count. Passes 1–5 leave it above 0 and count no attempt; pass 6
                // brings it to 0 and counts attempt 1, and every later pass adds one. The loop
                // therefore aborts on pass 6 + c_MaxUnstableLoops.
                int flowAttemptsTimer       = 6;

                while ((!sample_flow_test_pass || !firstDilFlowTestPass) && num_attempts <= c_MaxUnstableLoops)
                {
                    if (flowAttemptsTimer > 0)
                    {
                        flowAttemptsTimer--;
                    }

                    if (flowAttemptsTimer == 0)
                    {
                        num_attempts++;
                    }

                    if (num_attempts > c_MaxUnstableLoops)
                    {
                        Globals.postMessage("Max stable flow attempts exceeded.");
                        m_BackgroundWorker.CancelAsync();
                    }

                    // Exit if test cancelled
                    if (m_BackgroundWorker.CancellationPending)
                        throw new System.Exception("Aborting test.");

                    // Read file
                    col_array[0] = c_SampleFlowIdx;
                    col_array[1] = c_DilutionFlowIdx;

                    float[,] retrieved  = getArrays(file, first_time, c_RowsToRead, col_array);

                    first_time = false;

                    float[] sample_flow_array = splitArray(retrieved, 0);

                    float[] dilflow_array     = splitArray(retrieved, 1);

                    sample_flow_average = calcAverages(sample_flow_array);

                    dilflow_average     = calcAverages(dilflow_array);

                    Globals.SampleFlow   = sample_flow_average;

                    Globals.FirstDilFlow = dilflow_average;

                    // The first argument is true during the five grace passes and false
                    // afterwards. The pass flags come back through ref.
                    testFlowsStable((flowAttemptsTimer > 0), dilflow_array, sample_flow_array, dilflow_average, sample_flow_average, ref firstDilFlowTestPass, ref sample_flow_test_pass);

                    if (sample_flow_test_pass)
                    {
                        if (firstDilFlowTestPass)
                        {
                            // Check the flow ranges
                            if ((dilflow_average < 6.25f) || (dilflow_average > 6.45f))
                            {
                                Globals.postMessage("Dilution flow out of tolerance = " + dilflow_average.ToString("F2") + " lpm");
                                test_passed             = false;
                                sample_flow_test_pass   = false;
                                firstDilFlowTestPass    = false;

                                m_BackgroundWorker.CancelAsync();
                            }
                            else if ((sample_flow_average < dilflow_average - c_SampleFlowTolerance) || (sample_flow_average > dilflow_average + c_SampleFlowTolerance))
                            {
                                Globals.postMessage("Sample flow - Dilution flow = " + (sample_flow_average - dilflow_average).ToString("F3") + " lpm    **");
                                Globals.postMessage("Sample flow out of tolerance");
                                test_passed             = false;
                                sample_flow_test_pass   = false;
                                firstDilFlowTestPass    = false;

                                m_BackgroundWorker.CancelAsync();
                            }
                            else
                            {
                                // With both flags still true, the while condition ends the loop.
                                Globals.postMessage("Sample flow - Dilution flow = " + (sample_flow_average - dilflow_average).ToString("F3") + " lpm    **");

                                Globals.postMessage("Sample flow test passed");
                                test_passed = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.postMessage(ex.Message);
                m_BackgroundWorker.CancelAsync();

                // Rethrown after the cancel request, so DoWork's handler posts the message again
                // and e.Result stays false.
                throw ex;
            }

            finally
            {
                // Closing the reader also closes the log's FileStream, on both return and throw.
                if (file != null) file.Close();
            }

            return test_passed;
        }
    }
}
