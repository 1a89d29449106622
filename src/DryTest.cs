/*
 * Runs a dry test on a DMS500 on a background worker. Start brings the device online and launches
 * the worker, which dries the device, waits for the column pressure to settle, judges it, and
 * appends a result line to a .ddl log. The pass rule has two stages: an absolute limit, then a
 * limit relative to the newest passing entry in this device's log, which is widened when that
 * entry is 30 or more days old. Inside the try, the device is always sent back to standby. The
 * completion handler restores the first-dilution parameters saved in Start, stops DME logging and
 * raises TestCompleted.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.ComponentModel;
using System.Globalization;

namespace DmsDiagnostic
{
    public class DryTest :  Test
    {
        public override event TestCompletedEvent TestCompleted;
        public override event UpdateLogPathEvent UpdateLogPath;
        public override event UpdateProgressEvent UpdateProgress;
        

        public DryTest(DMS500 dms_500)
        {
            r_DMS500        = dms_500;
            m_Name          = "Dry test";
            m_BackgroundWorker      = new System.ComponentModel.BackgroundWorker();
            m_BackgroundWorker.WorkerSupportsCancellation = true;
            m_BackgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
            m_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// The online check runs after the switch to remote, so if the device stays offline no
        /// worker starts and this instance raises no TestCompleted. First-dilution parameters are
        /// saved here because the completion handler resets them.
        /// </summary>
        public override void Start()
        {
            Globals.postMessage("Starting: " + Name,1,true);
            if (r_DMS500.IsOffline)
            {
                r_DMS500.SetToRemote();
            }
            if (r_DMS500.IsOnline)
            {
                r_DMS500.RememberFirstDilutionParameters();
                m_BackgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// This only requests cancellation. The worker stops at its next CancellationPending check
        /// by throwing, and the finally block in DoWork still calls Standby.
        /// </summary>
        public override void Stop()
        {
            Globals.postMessage("Aborting test"); 
            
            m_BackgroundWorker.CancelAsync();
        }


        private void BackgroundWorker_DoWork(System.Object sender, DoWorkEventArgs e)
        {
            // Starting from false means early returns and exceptions raised before a verdict
            // report failure.
            e.Result                  = false;
            float pressure = 0;

            // This check sits outside the try, so returning here skips the finally and Standby is
            // not called.
            if (r_DMS500.AkQueryDeviceState.mode != AkDeviceState.eMode.StandbyPause)
            {
                Globals.postMessage("DMS appears not to be in STANDBY...aborting test");
                return;
            }

            try
            {
                if (!canStartTest(r_DMS500))
                {
                    Globals.postMessage("Unable to start this test"); return;
                }

                Globals.postMessage("Dry Test Start"); 
                r_DMS500.Dry();

                pressure = measureColumnPressure(r_DMS500.TestFolder);

                if (m_BackgroundWorker.CancellationPending) throw new System.Exception("Aborting test.");

                Globals.postMessage("Column Pressure = " + pressure.ToString("F2"));

                // First stage: a settled pressure above c_ColumnPressureAbsolute fails outright,
                // and the history is not read.
                if (pressure > c_ColumnPressureAbsolute)   // check for absolute dry results
                {
                    e.Result = false;
                    Globals.postMessage("Dry test failed - Absolute limit = " + c_ColumnPressureAbsolute.ToString() + " mbar");
                }
                else
                {
                    // Read previous value
                    int  last_value_age = 0;
                    float last_value     = 0;
                    float acceptRange    = 0;

                    // previousDryTestResult posts its own errors instead of throwing. If no log or
                    // passing entry can be read, both values stay 0, so the limit becomes
                    // acceptRange alone (3.0 mbar).
                    previousDryTestResult (ref last_value_age, ref last_value);

                    Globals.postMessage("Last dry test result was " + last_value_age.ToString() + " days ago.");

                    // Example with a last pass of 12.0 mbar: at 10 days old the limit is 15.0, so
                    // 14.5 passes and 15.5 fails. At 40 days old the limit is 17.0, so both pass.
                    if (last_value_age >= 30)
                    {
                        acceptRange = 5.0f;
                    }
                    else
                    {
                        acceptRange = 3.0f;
                    }

                    // The check is one-sided: a pressure below the previous value passes however
                    // far lower it is.
                    if (pressure > (last_value + acceptRange))
                    {
                        e.Result = false;
                        Globals.postMessage("Dry test Failed (Difference from last test too great)");
                    }
                    else
                    {
                        e.Result = true;
                        Globals.postMessage("Dry test Passed");
                    }
                }

                if (m_BackgroundWorker.CancellationPending) 
                    throw new System.Exception("Aborting test.");

                // The newest log for this serial is reused, so entries build up in one file.
                // Failed results are logged too.
                string log_path = getNewestDrytestLog ();

                StringBuilder new_entry = new StringBuilder();
                // Columns are time, serial, pressure and result; previousDryTestResult reads the
                // time back from column 0 and the pressure from column 2. The time uses
                // current-culture formatting and is read back with DateTime.Parse. The pressure is
                // forced to invariant culture with three decimals, e.g. 12.345.
                new_entry.Append(System.DateTime.Now);
                new_entry.Append(",");
                new_entry.Append(r_DMS500.DmsSerialNumber);
                new_entry.Append(",");
                new_entry.Append(pressure.ToString("F3", CultureInfo.InvariantCulture));
                new_entry.Append(",");

                if ((bool)e.Result == true)
                {
                    new_entry.Append("Pass");
                }
                else
                {
                    new_entry.Append("Fail");
                }

                if (log_path == null)
                {
                    // If no log exists for this serial, a new name is built from the serial plus a
                    // timestamp. FileMode.Append below creates the file when it is missing.
                    log_path = StateRetriever.DryTestLog + "\\" + r_DMS500.DmsSerialNumber + "_DryTest_" + System.DateTime.Now.ToString ("yyyy-MM-dd_HH-mm-ss") + ".ddl";
                }

                System.Console.WriteLine ("Path: {0}", log_path);
                using (var s = new FileStream(log_path, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    using (var writer = new StreamWriter(s))
                    {
                        writer.WriteLine(new_entry.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.postMessage(ex.Message);
            }
            finally
            {
                r_DMS500.Standby();
            }
        }

        /// <summary>
        /// e.Result throws when the worker ended with an error or a cancellation, so those cases
        /// are tested first and count as failure. TestCompleted is raised outside the try, so
        /// listeners still get the result if stopping the log throws and a message box is shown.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(System.Object sender, RunWorkerCompletedEventArgs e)
        {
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
                MessageBox.Show(ex.Message, "DryTest.BackgroundWorker_RunWorkerCompleted", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
            }

            if (this.TestCompleted != null) {
                TestCompleted (result);
            }
        }
        
        //Gets the newest log in with a dry test
        private string getNewestDrytestLog()
        {
            string qualified_log = null;

            try
            {

                //Validate the Dry Test directory exists
                if (!Directory.Exists(StateRetriever.DryTestLog))
                {
                    Directory.CreateDirectory(StateRetriever.DryTestLog);
                }

                List<string> log_list = GetFileList(StateRetriever.DryTestLog, ".ddl");

                int i = 0;

                foreach (string log in log_list)
                {
                    i++;
                    if (i == 1 || qualified_log == null)
                    {
                        if (log.Contains(r_DMS500.DmsSerialNumber))
                        {
                            qualified_log = log;
                        }
                    }
                    else
                    {
                        DateTime new_file = System.IO.File.GetLastWriteTime(log);
                        DateTime old_file = System.IO.File.GetLastWriteTime(qualified_log);

                        if ((new_file > old_file) && (log.Contains(r_DMS500.DmsSerialNumber)))
                        {
                            qualified_log = log;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.postMessage(ex.Message);
            }
            return qualified_log;
        }

        /// <summary>
        /// Opens the newest log for this device with FileShare.ReadWrite, so a file open elsewhere
        /// can still be read. It collects lines whose result column reads PASS in any letter case
        /// and uses the last one. Its age in whole days and its pressure go to the ref parameters.
        /// If no passing line exists, index -1 throws; this and parse errors are posted, and any
        /// parameter not yet set keeps the caller's value.
        /// </summary>
        private void previousDryTestResult(ref int last_value_age, ref float last_value)
        {
            // log file contains date, serial number, pressure (###.### mBar), PASS or FAIL
            // Look up mBar value of last entry on this machine that has PASS in it
            System.IO.StreamReader file = null;

            try
            {
                string drytest_log = getNewestDrytestLog();

                // Open each file as it could be in use
                if (drytest_log != null)
                {
                    var logFile = System.IO.File.Open(drytest_log, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);

                    file = new System.IO.StreamReader(logFile);

                    List<string> PassEntryList = new List<string>();
                    Int32 LogEntryCount = 0;
                    string line_data = "";
                    string[] split= { };
                    string mostRecentPassEntry = "";
                    string[] entrySplit = { };
                    string mostRecentDateTime = "";
                    DateTime mostRecentDate;
                    TimeSpan diffNow;
                    int days_old = 0;

                    // Read all lines and create a list of Pass-based entries
                    while (!file.EndOfStream)
                    {
                        line_data = file.ReadLine();
                        if (line_data != null)
                        {
                            split = line_data.Split(',');
                            if (split[c_DryTestResultIdx].ToUpper() == "PASS")
                            {
                                PassEntryList.Add(line_data);
                            }
                        }
                    }

                    // Grab the count of entries we had off the newest file
                    LogEntryCount = PassEntryList.Count;

                    System.Console.WriteLine("Dry Log Entries:  {0}", LogEntryCount.ToString());

                    // Offset from count of entries to index of value we'll want
                    LogEntryCount -= 1;

                    // Grab the entry we actually want
                    mostRecentPassEntry = PassEntryList[LogEntryCount];
                    System.Console.WriteLine("List entry at idx {0}  is:  {1}", LogEntryCount.ToString(), mostRecentPassEntry);

                    // Grab date portion of entry so we can diff with what we have here
                    entrySplit = mostRecentPassEntry.Split(',');
                    mostRecentDateTime = entrySplit[0];
                    mostRecentDate = DateTime.Parse(mostRecentDateTime);

                    // Calculate TimeSpan and convert difference to days
                    diffNow = DateTime.Now - mostRecentDate;
                    // Days truncates, so an entry 29 days 23 hours old counts as 29 and keeps the
                    // 3.0 mbar margin.
                    days_old = diffNow.Days;

                    System.Console.WriteLine("Diff in Days {0}", days_old.ToString());

                    last_value_age = days_old;
                    last_value     = float.Parse(entrySplit[2], CultureInfo.InvariantCulture);                 
                }
            }
            catch (Exception ex)
            {
                Globals.postMessage(ex.Message);
            }
            finally
            {
                if (file != null) file.Close();
            }
        }

        /// <summary>
        /// The .dme list is captured before StartLogging and passed with the folder to
        /// getQualifiedLogName to choose the log. That log is opened with read-write sharing while
        /// the device writes to it. Each pass reads c_RowsToRead column-pressure values and
        /// averages them. With no pass limit, the loop repeats until the batch's last value lies
        /// within c_ColumnPressureTolerance of that batch's average, and that average is returned.
        /// </summary>
        private float measureColumnPressure(string test_folder)
        {
            float  avg_column_pressure = 0;
            bool pressure_stable         = false;

            List<string> log_list = this.GetFileList(test_folder, ".dme");

            r_DMS500.StartLogging();
            if (m_BackgroundWorker.CancellationPending) throw new System.Exception("Aborting test.");

            string qualifiedLog = getQualifiedLogName(test_folder, log_list, ".dme");

            System.IO.StreamReader file = null;

            var logFile = System.IO.File.Open(qualifiedLog, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);

            file = new System.IO.StreamReader(logFile);

            int[]   col_array       = new int[1] { c_CLPressureIdx };
            bool first_read         = true;

            while (!pressure_stable)
            {
                // The same reader is passed on every call, and first_read is true only on the
                // first call.
                float[,] two_d_array = getArrays(file, first_read, c_RowsToRead, col_array);

                if (m_BackgroundWorker.CancellationPending) 
                    throw new System.Exception("Aborting test.");

                float[] col = splitArray(two_d_array, 0);

                first_read = false;

                // The average covers only the current batch, not all batches read so far.
                avg_column_pressure = calcAverages(col);

                if (m_BackgroundWorker.CancellationPending) 
                    throw new System.Exception("Aborting test.");

                // Stable once the latest reading is within c_ColumnPressureTolerance of the average
                if ((col[c_RowsToRead - 1] >= (avg_column_pressure - c_ColumnPressureTolerance)) && (col[c_RowsToRead - 1] <= (avg_column_pressure + c_ColumnPressureTolerance)))
                {
                    pressure_stable = true;
                }
            }

            r_DMS500.StopLogging(); 
            
            if (file != null) file.Close();

            return avg_column_pressure;

        }
    }
}
