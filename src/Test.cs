/*
 * Runs diagnostic checks against a DMS500 held in the shared static r_DMS500 by reading the
 * tab-separated log files the device writes while it is still writing them. canStartTest must run
 * first: it stores the device, records a short probe log to learn the test folder and serial
 * number, and deletes that log. A measurement snapshots the folder's file list, starts logging,
 * and takes the one new file as the live log. getArrays reads blocks of rows from it, splitArray
 * and calcAverages turn each block into column averages, and testFlowsStable decides whether both
 * flows have settled. checkFor1stDilLeak chains these steps for NONE and ZERO modes and compares
 * the two sample flows. The helpers read m_BackgroundWorker.CancellationPending without a null
 * check, so a subclass must assign the worker before calling them.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using DmsDiagnostic.Properties;

namespace DmsDiagnostic
{
    /// <summary>
    /// Subclasses supply Start, Stop and the three events; this class holds the shared device, the
    /// progress value and the worker whose cancellation flag every loop here polls.
    /// </summary>
    public abstract class Test
    {
        /// <summary>
        /// Starting dilution flow used by subclasses; the tolerances below are either absolute flow
        /// bands or fractions of a block of c_RowsToRead rows.
        /// </summary>
        protected const float c_FirstDilFlowSet = 6.35F;
        protected const float c_SampleFlowTolerance = 0.05F;
        protected const float c_FlowStableTolerance = 0.05F;
        protected const float c_LeakFlowTolerance = 0.05F;
        protected const float c_DilutionFlowTolerance = 0.1F;
        protected const float c_ColumnPressureTolerance = 5F;
        protected const float c_ColumnPressureAbsolute = 20F;
        /// <summary>
        /// Block size used in three places: rows read per pass in measureDilLeakFlow, the loop
        /// bound in testFlowsStable, and the divisor in calcAverages.
        /// </summary>
        protected const int c_RowsToRead = 100;
        /// <summary>
        /// Zero-based field positions within a tab-split log row, used as indices into the array
        /// returned by Split.
        /// </summary>
        protected const int c_SampleFlowIdx = 47;
        protected const int c_CLPressureIdx = 48;
        protected const int c_DilutionFlowIdx = 50;
        protected const int c_FirstRingIdx = 5;
        public const int DMSSerialNumberIdx = 65;
        public const int NumRings = 22;
        protected const int c_NumStableSamples = 50;
        /// <summary>
        /// Number of consecutive empty reads getArrays tolerates, one second apart, before it gives
        /// up on the log.
        /// </summary>
        protected const int c_SampleTimeoutCnts = 5;
        protected const int c_MaxUnstableLoops = 5;
        protected const int c_CommsTimeoutCnts = 10;
        protected const int c_DryTestResultIdx = 3;


        /// <summary>
        /// Static, so one device reference is shared by every Test instance; it stays null until
        /// canStartTest assigns it, and the other methods dereference it without checking.
        /// </summary>
        public static DMS500 r_DMS500;

        protected int m_ProgressPercent;
        protected string m_Name;
        protected BackgroundWorker m_BackgroundWorker;

        public abstract event TestCompletedEvent TestCompleted;
        public abstract event UpdateLogPathEvent UpdateLogPath;
        public abstract event UpdateProgressEvent UpdateProgress;

        /// <summary>
        /// Returns false rather than throwing when no worker has been created yet.
        /// </summary>
        public bool WorkerThreadIsRunning
        {
            get
            {
                if (m_BackgroundWorker == null)
                {
                    return false;
                }
                return m_BackgroundWorker.IsBusy;
            }
        }

        public int ProgressPercent
        {
            get { return m_ProgressPercent; }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public abstract void Start();

        public abstract void Stop();

        protected bool GetLoggingState()
        {
            return r_DMS500.AkQueryDeviceState.logging;
        }

        /// <summary>
        /// Returns full paths, because Directory.EnumerateFiles combines each name with the folder;
        /// the extension check is case-sensitive, so ".DME" does not match ".dme".
        /// </summary>
        protected List<string> GetFileList(string folder, string file_extension)
        {
            List<string> file_list = new List<string>();

            IEnumerable<string> file_IEnumerable = Directory.EnumerateFiles(folder);

            foreach (string file_full_name in file_IEnumerable)
            {
                if (file_full_name.EndsWith(file_extension))
                {
                    file_list.Add(file_full_name);
                }
            }
            Globals.postMessage((file_list.Count).ToString() + " files found in log folder", 3, false);

            return file_list;
        }

        /// <summary>
        /// Returns the first path in the new listing that is missing from the earlier snapshot; if
        /// every file was already present it shows an error box and returns null.
        /// </summary>
        protected string getQualifiedLogName(string log_folder, List<string> dme_files_before_test_start, string extension)
        {
            string qualified_log_name = null;

            List<string> dme_files_after_test_start = GetFileList(log_folder, extension);

            foreach (string file_full_name in dme_files_after_test_start)
            {
                if (dme_files_before_test_start.Contains(file_full_name) == false)
                {
                    qualified_log_name = file_full_name;
                    Globals.postMessage("Logfile: " + Path.GetFileName(file_full_name), 1, false);
                    break;
                }
            }

            if (qualified_log_name == null)
            {
                MessageBox.Show("No difference found between 'before' and 'after' file lists in " + log_folder, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return qualified_log_name;
        }

        /// <summary>
        /// Builds a num_data_lines by data_indices.Length matrix in which cell [i, j] is field
        /// data_indices[j] of the i-th row read. The reader keeps its position between calls, so
        /// successive calls return consecutive blocks of the growing log.
        /// </summary>
        protected float[,] getArrays(StreamReader stream_reader, bool first_time, int num_data_lines, int[] data_indices)
        {
            float[,] arrays2D = new float[num_data_lines, data_indices.Length];

            int line_pointer = 0, tab_separated_value_ptr = 0, timeout_cnts = 0;
            int index_to_read;

           try
            {
                // Without the discard, the first block would include a row recorded while the
                // flows were still changing.
                if (first_time == true)
                {
                    //discard first row as flows will be changing; a log still empty has no row yet
                    while ((stream_reader.ReadLine() == null) && (timeout_cnts++ < c_SampleTimeoutCnts))
                    {
                        Thread.Sleep(1000);
                    }
                }

                for (line_pointer = 0; line_pointer < num_data_lines; line_pointer++)
                {
                    if (m_BackgroundWorker.CancellationPending == true)
                    {
                        throw new Exception("Aborting test.");
                    }

                    string tab_separated_values = stream_reader.ReadLine();
                    // The 100 ms pause after every read means a block of 100 rows takes at least
                    // ten seconds even when the file already holds them.
                    Thread.Sleep(100);
                    if (tab_separated_values != null)
                    {
                        // Only consecutive empty reads count toward the timeout; any row that
                        // arrives resets the counter.
                        timeout_cnts = 0;
                        string[] tab_separated_values_array = tab_separated_values.Split('\t');

                        for (tab_separated_value_ptr = 0; tab_separated_value_ptr < data_indices.Length; tab_separated_value_ptr++)
                        {
                            index_to_read = data_indices[tab_separated_value_ptr];
                            // A row with fewer fields than the index needs, or a field float.Parse
                            // rejects under the current culture, throws, and the catch below logs
                            // it and rethrows it.
                            arrays2D[line_pointer, tab_separated_value_ptr] = float.Parse(tab_separated_values_array[index_to_read]);
                        }

                    }
                    else if ((line_pointer < num_data_lines) && (timeout_cnts <= c_SampleTimeoutCnts))
                    {
                        Globals.postMessage("Waiting for more samples", 1, false);
                        timeout_cnts++;
                        // Decrementing cancels the loop's increment, so the same matrix row is
                        // filled on the next pass. The first half of the condition always holds
                        // inside this loop.
                        line_pointer--;        //read this row again
                        Thread.Sleep(1000);    //wait for the stream to accumulate some more data
                    }

                    // Five empty reads in a row (about 5.5 s with the sleeps) end the read: the
                    // fifth raises the counter from 4 to 5 and this check then throws.
                    if (timeout_cnts >= c_SampleTimeoutCnts)
                    {
                        throw new Exception("DME file is empty - timed out waiting for samples");
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.postMessage(ex.Message, 1, false);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }

            return arrays2D;
        }

        /// <summary>
        /// Reads every remaining row to the end of the stream and returns the values from the last
        /// one. A field missing from a short row keeps the value from an earlier row, or 0 if none
        /// had it, and a reader already at the end returns all zeros.
        /// </summary>
        protected float[] getLastArrays(StreamReader stream_reader, int[] data_indices)
        {
            float[] value_array = new float[data_indices.Length];
            int tab_separated_value_ptr = 0;
            int index_to_read;

            try
            {
                bool end_of_file = false;
                string tab_separated_values = null;

                do
                {
                    if (m_BackgroundWorker.CancellationPending == true)
                    {
                        throw new Exception("Aborting test.");
                    }

                    //keeps collecting data lines until an empty data lines is found - in this case we are at the end file - and return last array.
                    if (stream_reader.EndOfStream == true)
                    {
                        end_of_file = true;
                    }
                    else
                    {
                        tab_separated_values = stream_reader.ReadLine();

                        if (tab_separated_values == null)
                        {
                            end_of_file = true;
                            break;
                        }

                        string[] tab_separated_values_array = tab_separated_values.Split('\t');

                        for (tab_separated_value_ptr = 0; tab_separated_value_ptr < data_indices.Length; tab_separated_value_ptr++)
                        {
                            index_to_read = data_indices[tab_separated_value_ptr];
                            if (tab_separated_values_array.Length > index_to_read)
                            {
                                value_array[tab_separated_value_ptr] = float.Parse(tab_separated_values_array[index_to_read]);
                            }
                        }
                    }
                } while (end_of_file == false);
            }
            catch (Exception ex)
            {
                Globals.postMessage(ex.Message, 1, false);
                throw;
            }

            return value_array;
        }

        /// <summary>
        /// Copies one column of the matrix into a new array with one entry per row.
        /// </summary>
        protected float[] splitArray(float[,] the_array, int array_dimension_index)
        {
            int line_ptr = 0;
            float[] return_array = new float[the_array.GetLength(0)];

            for (line_ptr = 0; line_ptr < the_array.GetLength(0); line_ptr++)
            {
                return_array[line_ptr] = the_array[line_ptr, array_dimension_index];
            }

            return return_array;
        }

        /// <summary>
        /// Divides by c_RowsToRead rather than by the array length, so the result is the mean only
        /// when the array holds exactly that many values. For example, 50 values summing to 300
        /// give 3, not 6. An empty array gives 0.
        /// </summary>
        protected float calcAverages(float[] values_array)
        {
            float average_avg = 0;
            float summated_array = 0;

            for (int i = 0; i < values_array.Length; i++)
            {
                summated_array += values_array[i];
            }
            average_avg = summated_array / c_RowsToRead;

            return average_avg;
        }

        /// <summary>
        /// Both results are cleared first, so an early return always reports unstable and keeps the
        /// caller looping.
        /// </summary>
        protected void testFlowsStable(bool inhibit, float[] dilflow_array, float[] sample_flow_array, float dilAvg, float sampleAvg, ref bool stable_dilflow, ref bool stable_sample)
        {
            int tolerance_over_sample_cnt = 0;
            int tolerance_over_dilflow_cnt = 0;
            int row_ptr = 0;
            float sample_flow_error_pc;
            float dil_flow_error_pc;

            stable_sample = false;
            stable_dilflow = false;

            if (inhibit == true)
            {
                Globals.postMessage("Waiting for flows to stabilise.", 1, false);
                return;
            }

            // Both arrays need at least c_RowsToRead entries. A row counts as out of band when it
            // lies more than 0.05 lpm from its own column average.
            for (row_ptr = 0; row_ptr < c_RowsToRead; row_ptr++)
            {
                if ((dilflow_array[row_ptr] < dilAvg - c_FlowStableTolerance) || (dilflow_array[row_ptr] > dilAvg + c_FlowStableTolerance))
                {
                    tolerance_over_dilflow_cnt++;
                }

                if ((sample_flow_array[row_ptr] < sampleAvg - c_FlowStableTolerance) || (sample_flow_array[row_ptr] > sampleAvg + c_FlowStableTolerance))
                {
                    tolerance_over_sample_cnt++;
                }
            }
            // Converts the count to a fraction of the 100-row block: 7 out-of-band rows give 0.07.
            sample_flow_error_pc = tolerance_over_sample_cnt / 100f;
            dil_flow_error_pc = tolerance_over_dilflow_cnt / 100f;

            // The dilution flow is stable with at most 9 of 100 rows out of band (0.09 < 0.1). The
            // sample flow needs at most 4, because 5 rows give 0.05, which is not below
            // c_SampleFlowTolerance. So 7 rows would pass the dilution test and fail the sample
            // test.
            if (dil_flow_error_pc < c_DilutionFlowTolerance)
            {
                stable_dilflow = true;
            }

            if (sample_flow_error_pc < c_SampleFlowTolerance)
            {
                stable_sample = true;
            }

            if ((stable_sample == true) && (stable_dilflow == true))
            {
                Globals.postMessage("Stable dilution flow: " + dilAvg.ToString("F2") + " lpm", 1, false);
                Globals.postMessage("Stable sample flow: " + sampleAvg.ToString("F2") + " lpm", 1, false);
            }

            if (stable_dilflow == false)
            {
                Globals.postMessage("Unstable dilution flow - please wait", 1, false);
            }
            if (stable_sample == false)
            {
                Globals.postMessage("Unstable sample flow - please wait", 1, false);
            }
        }

        /// <summary>
        /// Reads 100-row blocks from the live log until both flows test stable, and leaves the last
        /// block's averages in the ref arguments and in Globals. The file is opened with
        /// FileShare.ReadWrite so the device can keep appending while it is read.
        /// </summary>
        protected void measureDilLeakFlow(string log_file, ref float sample_flow_average, ref float dilflow_average)
        {
            int unstable_dilflow_count = 0;
            bool stable_dilflow = false, stable_sample = false;

            int[] data_indices = new int[2];
            StreamReader stream_reader = null;

            try
            {
                Stream file_stream = File.Open(log_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                stream_reader = new StreamReader(file_stream);

                bool first_time = true;
                // Tracing the counters: passes one and two bring this down to 2 and then 1 and are
                // only logged as settling. Pass three reaches 0 and is the first one tested. Each
                // pass from there on raises unstable_dilflow_count, so passes three to seven are
                // tested and pass eight throws, for at most seven blocks in all.
                int num_restabilisations = 3;
                while (stable_dilflow == false || stable_sample == false)
                {
                    if (m_BackgroundWorker.CancellationPending == true)
                    {
                        throw new Exception("Aborting test.");
                    }
                    if (num_restabilisations > 0)
                    {
                        num_restabilisations--;
                    }
                    if (num_restabilisations == 0)
                    {
                        unstable_dilflow_count++;
                    }

                    if (unstable_dilflow_count > c_MaxUnstableLoops)
                    {
                        throw new Exception("Flow has not stabilised. Terminating the test.");
                    }
                    //needs at least 100 samples from when the flows were changed to determine whether they are stable

                    data_indices[0] = c_SampleFlowIdx;
                    data_indices[1] = c_DilutionFlowIdx;
                    // Only the first call discards a leading row; later calls carry on from where
                    // the previous block ended.
                    float[,] arrays2D = this.getArrays(stream_reader, first_time, c_RowsToRead, data_indices);

                    float[] sample_flow_array = splitArray(arrays2D, 0);
                    float[] dilflow_array = splitArray(arrays2D, 1);
                    first_time = false;

                    //get average and calculate average error
                    sample_flow_average = calcAverages(sample_flow_array);
                    dilflow_average = calcAverages(dilflow_array);

                    // Published on every pass, so Globals shows the latest block's averages even
                    // if stability is never reached.
                    Globals.SampleFlow = sample_flow_average;
                    Globals.FirstDilFlow = dilflow_average;

                    this.testFlowsStable((num_restabilisations > 0), dilflow_array, sample_flow_array, dilflow_average,
                                            sample_flow_average, ref stable_dilflow, ref stable_sample);
                }

            }
            catch (Exception ex)
            {
                // Requests cancellation of the whole worker, so other loops polling
                // CancellationPending stop as well, then posts the message and rethrows.
                m_BackgroundWorker.CancelAsync();
                Globals.postMessage(ex.Message, 1, false);
                throw ex;
            }
            finally
            {
                if (stream_reader != null)
                {
                    // Closing the reader also closes the underlying file stream.
                    stream_reader.Close();
                }
            }
        }

        /// <summary>
        /// Returns true only when the device is not warming up, the probe log exists, IsDmsFile
        /// rejects it, and it has a second line. A log IsDmsFile accepts is still read for a serial
        /// number, but the result is then false. All exceptions, cancellation included, are caught
        /// here and turn into false rather than propagating.
        /// </summary>
        protected bool canStartTest(DMS500 dms_500)
        {
            //get the name of a 'real' dme or log file
            bool is_DMS_dme = true;
            string path_to_log = null;

            try
            {
                r_DMS500 = dms_500;
                // Cleared first, so a probe that fails leaves no serial number from an earlier
                // run.
                r_DMS500.DmsSerialNumber = null;

                int time_remaining = r_DMS500.AkQueryDeviceState.warmupTimeRemaining;
                if (time_remaining > 0)
                {
                    Globals.postMessage("DMS Warming up: time remaining =  " + time_remaining + " s", 1, false);
                    // Warm-up makes the result false but does not stop the probe, so the folder
                    // and serial number are still gathered.
                    is_DMS_dme = false;
                }

                r_DMS500.StartLogging();
                // A brief start and stop creates a throwaway log whose path shows where the device
                // writes. If the path comes back null, Trim throws and the catch returns false.
                path_to_log = r_DMS500.StopLoggingAndReturnLogFilePath();

                path_to_log = path_to_log.Trim();

                r_DMS500.TestFolder = Path.GetDirectoryName(path_to_log);
                if (m_BackgroundWorker.CancellationPending == true)
                {
                    throw new Exception("Aborting test.");
                }

                if (r_DMS500.IsDmsFile(path_to_log))
                {
                    is_DMS_dme = false;
                    r_DMS500.DmsSerialNumber = null;
                    r_DMS500.EngineersModeSelected = false;

                    if (File.Exists(path_to_log))
                    {
                        StreamReader stream_reader_log_file = null;


                        Stream file_stream = File.Open(path_to_log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        stream_reader_log_file = new StreamReader(file_stream);

                        // For this file type the serial number is the third field of the first
                        // line, so at least three fields are needed.
                        string dme_1st_line_of_data = stream_reader_log_file.ReadLine();
                        if (dme_1st_line_of_data != null)
                        {
                            string[] dme_1st_line_of_data_array = dme_1st_line_of_data.Split('\t');
                            if (dme_1st_line_of_data_array.Length >= 3)
                            {
                                r_DMS500.DmsSerialNumber = dme_1st_line_of_data_array[2];
                            }
                            else
                            {
                                r_DMS500.DmsSerialNumber = null;
                            }
                        }

                        if (stream_reader_log_file != null)
                        {
                            stream_reader_log_file.Close();
                        }
                    }

                }
                else
                {
                    r_DMS500.EngineersModeSelected = true;
                    if (File.Exists(path_to_log))
                    {
                        StreamReader stream_reader_log_file = null;

                        Stream file_stream = File.Open(path_to_log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        stream_reader_log_file = new StreamReader(file_stream);

                        // The first line is read only to skip it; the serial number is taken from
                        // the second.
                        string log_1st_line = stream_reader_log_file.ReadLine();
                        Thread.Sleep(100);
                        string log_2nd_line = stream_reader_log_file.ReadLine();
                        if (log_2nd_line != null)
                        {
                            string[] log_2nd_line_array = log_2nd_line.Split('\t');
                            // The second line needs more than 65 fields, at least 66, before field
                            // 65 can be read.
                            if (log_2nd_line_array.Length > DMSSerialNumberIdx)
                            {
                                r_DMS500.DmsSerialNumber = log_2nd_line_array[DMSSerialNumberIdx];
                            }
                            else
                            {
                                r_DMS500.DmsSerialNumber = null;
                            }
                        }
                        else
                        {
                            is_DMS_dme = false;
                        }

                        if (stream_reader_log_file != null)
                        {
                            stream_reader_log_file.Close();
                        }
                    }
                    else
                    {
                        is_DMS_dme = false;
                        r_DMS500.DmsSerialNumber = null;
                    }


                }
            }
            catch (Exception ex)
            {
                is_DMS_dme = false;
                Globals.postMessage(ex.Message, 1, false);
            }
            finally
            {
                if (path_to_log != null)
                {
                    // The probe log is deleted whenever a path was obtained, even after an
                    // exception.
                    File.Delete(path_to_log);
                }
            }

            return is_DMS_dme;
        }

        /// <summary>
        /// Returns true when the check fails. It measures in NONE mode, then, only if that passes,
        /// in ZERO mode, and compares the two sample-flow averages. Exceptions from
        /// measureDilLeakFlow and the cancellation checks propagate to the caller.
        /// </summary>
        protected bool checkFor1stDilLeak(string test_folder)
        {
            bool leak_test_failed = false;

            Globals.postMessage("1st dilution leak check", 1, false);

            float sample_flow_avg_saved_none = 0;
            float dil_flow_avg_saved_none = 0;
            float sample_flow_avg_saved_zero = 0;
            float dil_flow_avg_saved_zero = 0;
            float sample_flow_avg_none = 0;
            float dil_flow_avg_none = 0;

            // The arguments pass straight to the device. The two-second pause follows the setting
            // change, before the mode change and logging.
            r_DMS500.SetPrimaryDilution(0f, 1, 0);
            Thread.Sleep(2000);
            r_DMS500.SampleGasNone();
            Globals.postMessage("Leak check NONE mode", 1, false);

            //Make sure there is only one valid dmelog file in the chosen test folder
            List<string> dme_files_then_none = this.GetFileList(test_folder, ".dme");
            r_DMS500.StartLogging();
            if (m_BackgroundWorker.CancellationPending == true)
            {
                throw new Exception("Aborting test.");
            }

            // The listing is taken straight after StartLogging, so it finds the new file only if
            // the device has already created it.
            string log_file = this.getQualifiedLogName(test_folder, dme_files_then_none, ".dme");

            measureDilLeakFlow(log_file, ref sample_flow_avg_none, ref dil_flow_avg_none);

            r_DMS500.StopLogging();
            if (m_BackgroundWorker.CancellationPending == true)
            {
                throw new Exception("Aborting test.");
            }

            // A NONE-mode dilution average above 0.5 fails the check at once, and the ZERO-mode
            // measurement is skipped.
            if (dil_flow_avg_none > 0.5f)
            {
                Globals.postMessage("Leak check failed: High dilution flow offset.", 1, false);
                leak_test_failed = true;
            }
            else
            {
                sample_flow_avg_saved_none = sample_flow_avg_none;
                dil_flow_avg_saved_none = dil_flow_avg_none;
                Globals.SampleFlow = sample_flow_avg_saved_none;
                Globals.FirstDilFlow = dil_flow_avg_saved_none;

                r_DMS500.SampleGasZero();
                Thread.Sleep(2000);
                Globals.postMessage("Leak check ZERO mode", 1, false);

                //Make sure there is only one valid dmelog file in the chosen test folder
                List<string> dme_files_then_zero = this.GetFileList(test_folder, ".dme");
                r_DMS500.StartLogging();
                if (m_BackgroundWorker.CancellationPending == true)
                {
                    throw new Exception("Aborting test.");
                }
                log_file = this.getQualifiedLogName(test_folder, dme_files_then_zero, ".dme");

                // The NONE-mode locals are reused as outputs here; the ZERO result is copied into
                // the _saved_zero variables once the offset check passes.
                measureDilLeakFlow(log_file, ref sample_flow_avg_none, ref dil_flow_avg_none);

                r_DMS500.StopLogging();
                if (m_BackgroundWorker.CancellationPending == true)
                {
                    throw new Exception("Aborting test.");
                }

                if (dil_flow_avg_none > 0.5f)
                {
                    Globals.postMessage("Leak check failed: High dilution flow offset.", 1, false);
                    leak_test_failed = true;
                }
                else
                {
                    sample_flow_avg_saved_zero = sample_flow_avg_none;
                    dil_flow_avg_saved_zero = dil_flow_avg_none;
                    Globals.SampleFlow = sample_flow_avg_saved_zero;
                    Globals.FirstDilFlow = dil_flow_avg_saved_zero;

                    Globals.postMessage("Sample flow (zero mode) = " + sample_flow_avg_saved_zero.ToString("F2"), 1, false);
                    Globals.postMessage("Sample flow (none mode) = " + sample_flow_avg_saved_none.ToString("F2"), 1, false);

                    // ZERO minus NONE. For example, 4.00 in NONE and 4.07 in ZERO give 0.070,
                    // which fails because it is at least 0.05; a ZERO value of 4.03 gives 0.030
                    // and passes.
                    float sample_flow_diff = sample_flow_avg_saved_zero - sample_flow_avg_saved_none;

                    Globals.postMessage("Leak flow = " + sample_flow_diff.ToString("F3"), 1, false);

                    // The bounds are inclusive, so a difference of exactly ±0.05 counts as a leak.
                    if ((sample_flow_diff >= c_LeakFlowTolerance) || (sample_flow_diff <= -c_LeakFlowTolerance))
                    {
                        leak_test_failed = true;
                        Globals.postMessage("Leak check failed: probable leak identified. Please fix the leak and repeat the test.", 1, false);
                    }
                    else
                    {
                        Globals.postMessage("Leak check passed", 1, false);
                    }
                }
            }
            return leak_test_failed;
        }
    }
}
