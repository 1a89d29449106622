/*
 * Runs a noise analysis on a tab-separated DME text file on a BackgroundWorker and shows the
 * results when it finishes. The worker first reads part of the file to estimate the row count and
 * memory needed. It can ask for a time range through a popup, then parses the chosen rows into
 * m_RingData, one column per ring. Each ring is detrended by subtracting a forward running median,
 * its spread is measured, and every sample is scored by a least squares fit against a fixed basis;
 * the scores are binned into a histogram in m_NoiseResults. The completion handler saves the
 * results and the ring data beside the source file and opens a results form.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Globalization;

namespace DmsDiagnostic
{
    class NoiseAnalysisTest : Test
    {
        /// <summary>
        /// Window length, in samples, of the running median used for detrending; the last this many
        /// samples of each ring are also left out of the noise and histogram figures, so a file
        /// needs more samples than this.
        /// </summary>
        int m_NoiseMedianLength = 200;
        float m_RmsNoiseThreshold = 2;
        /// <summary>
        /// Per-ring weights used as the x values of the least squares fit in DoWork; a score is
        /// non-zero only when NumRings equals the 22 entries here, since LsLine returns 0 for
        /// arrays of unequal length.
        /// </summary>
        float[] m_NoiseBasisFunction = new float[] { 0.01F, 0.05F, 0.1F, 0.15F, 0.2F, 0.3F, 0.4F, 0.5F, 0.6F, 0.7F, 0.8F, 0.9F, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        /// <summary>
        /// Ascending bin edges for the score histogram; 22 edges give 23 bins, from below -1000 up
        /// to 1000 and above.
        /// </summary>
        int[] m_NoiseCumulativePoints = new int[] { -1000, -500, -200, -100, -50, -20, -10, -7, -5, -3, -1, 1, 3, 5, 7, 10, 20, 50, 100, 200, 500, 1000 };
        /// <summary>
        /// One value per histogram bin, 23 in all, copied into the results and passed with the
        /// counts to DrawFrequency.
        /// </summary>
        float[] m_NoiseLimitPoints = new float[]   { 0, 0, 0, 0, 0,
                                                   1F/300,1F/300, 1F/300,
      
                                                   1F/100, 1F/100, -1, -1, -1, 1F/100, 1F/100, 
                                                   1F/300, 1F/300, 1F/300,0, 0, 0,0,0 };
        /// <summary>
        /// Holds the settings, per-ring noise and histogram produced by a run; this object is what
        /// gets saved to the .dmn file.
        /// </summary>
        NoiseResultsState m_NoiseResults = new NoiseResultsState();
        /// <summary>
        /// Copies the settings and bin arrays into the results object so the saved results carry
        /// their own values, records the source path and the file's creation time, and wires the
        /// worker events; no data is read until Start.
        /// </summary>
        public NoiseAnalysisTest(string dme_filepath)
        {
            m_Name = "Noise analysis test";
            m_NoiseResults.SourceFilepath = dme_filepath;
            m_NoiseResults.SouceFileCreationDate = File.GetCreationTime(dme_filepath);
            m_NoiseResults.NoiseMedianLength = m_NoiseMedianLength;
            m_NoiseResults.RmsNoiseThreshold = m_RmsNoiseThreshold;
            // 23 counts, one for each bin formed by the 22 cumulative points.
            m_NoiseResults.CumulativeCount = new int[23];
            m_NoiseResults.RawRingNoise = new float[NumRings];
            m_NoiseResults.NoiseCumulativePoints = new int[22];
            m_NoiseResults.NoiseLimitPoints = new float[23];
            for (int k = 0; k < 22; k++) m_NoiseResults.NoiseCumulativePoints[k] = m_NoiseCumulativePoints[k];
            for (int k = 0; k < 23; k++) m_NoiseResults.NoiseLimitPoints[k] = m_NoiseLimitPoints[k];
            //------------------------------
            m_BackgroundWorker = new BackgroundWorker();
            // Stop depends on this; DoWork polls CancellationPending and throws, so a cancelled
            // run ends with a false result rather than a cancelled flag.
            m_BackgroundWorker.WorkerSupportsCancellation = true;
            m_BackgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
            m_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted); 
        }
 
        /// <summary>
        /// Returns at once; the analysis runs on the worker thread and reports back through
        /// BackgroundWorker_RunWorkerCompleted.
        /// </summary>
        public override void Start()
        {
            m_ProgressPercent = 0;
            Globals.postMessage("Starting: " + Name, 1, true);
            m_BackgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Only requests cancellation; the worker stops at its next CancellationPending check, and
        /// the completion handler then reports the test as aborted.
        /// </summary>
        public override void Stop()
        {
            m_ProgressPercent = 0;
            Globals.postMessage("Aborting noise analysis...", 1);
            m_BackgroundWorker.CancelAsync();
        }
        /// <summary>
        /// Samples by rings, filled row by row from the file and detrended in place, then saved and
        /// handed to the results form.
        /// </summary>
        float[,] m_RingData;
        /// <summary>
        /// Integer division floors the byte count, so for example 1,572,863 free bytes report as 1
        /// MB.
        /// </summary>
        public ulong getAvailableRAM_MB()
        {
            Microsoft.VisualBasic.Devices.ComputerInfo computer_info = new Microsoft.VisualBasic.Devices.ComputerInfo();
            ulong freeMemInBytes = computer_info.AvailablePhysicalMemory;
            return freeMemInBytes / (1024 * 1024);
        }
        /// <summary>
        /// Any exception, including those thrown on cancellation, lands in the final catch, which
        /// posts its message and leaves e.Result false; e.Result becomes true only after the
        /// histogram is complete.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = false;
            // These settings are read once per run and decide whether a time range is prompted for
            // and how bad rows are handled.
            DmsDiagnosticState state = (DmsDiagnosticState)StateRetriever.GetState(StateRetriever.SettingsPath, typeof(DmsDiagnosticState));
            bool is_us_regional_settings = true;
            try
            {
                ulong available_memory_MB = getAvailableRAM_MB();
                //------------------------------------------
                long filesize = new FileInfo(m_NoiseResults.SourceFilepath).Length;
                long header_bytes = 0;
                long row_bytes = 0;
                long num_rows = 0; long estimated_num_dmesamples = 0; long estimated_memory_MB = 0;
                //--------------------------------
                // First do a quick read to estimate memory required
                using (StreamReader sr = new StreamReader(m_NoiseResults.SourceFilepath))
                {
                    string header_str = sr.ReadLine();
                    // The +2 counts a two-character line ending, so the byte-based estimate below
                    // assumes CRLF line endings.
                    header_bytes = header_str.Length + 2;
                    string datarow_str = null;
                    while (sr.EndOfStream == false)
                    {
                        datarow_str = sr.ReadLine();
                        row_bytes += datarow_str.Length + 2;
                        num_rows++;
                        // After 15 minutes of rows the average row size is used to extrapolate; if
                        // the file is shorter, the loop runs to the end, num_rows is the exact
                        // count and estimated_num_dmesamples stays 0.
                        if (num_rows == Globals.NumDmeRowsPerMinute * 15) 
                        {
                            // For example, if the rows read so far take 9 MB of the 90 MB after
                            // the header, the estimate is ten times num_rows.
                            estimated_num_dmesamples = (filesize - header_bytes) * num_rows / row_bytes;
                            // One float per ring per sample; for example 10,000,000 samples of 22
                            // rings need 880,000,000 bytes, reported as 839 MB.
                            estimated_memory_MB = (estimated_num_dmesamples * sizeof(float) * NumRings) / (1024 * 1024);
                            Globals.postMessage("Estimated number of data rows: " + estimated_num_dmesamples.ToString("#,000"), 2);
                            Globals.postMessage("Estimated memory required: " + estimated_memory_MB.ToString("#,000") + " MB", 2);
                            Globals.postMessage("Memory available: " + available_memory_MB.ToString("#,000") + " MB", 2);
                            if (estimated_memory_MB <= (long)available_memory_MB) 
                            {
                                break; // from while loop reading input file
                            }
                            else
                            {
                                // Thrown inside the using block, so the reader is disposed and the
                                // message is posted by the outer catch.
                                throw new Exception("Insufficient memory...terminating this test. ");
                            }
                        }
                        if (num_rows % 250000 == 0)
                        {
                            Globals.postMessage(num_rows.ToString("#,000") + " rows read (first pass)", 2);
                        }
                        if (m_BackgroundWorker.CancellationPending) throw new Exception("Aborting test.");
                    }
                    sr.Close();
                    // datarow_str is the last row read, either the 15-minute row or the final row
                    // of a short file; it is null when the file has only a header.
                    if (datarow_str != null)
                    {
                        string[] row_array = datarow_str.Split("\t"[0]);
                        if (row_array.Length > 0)
                        {
                            //------------------
                            // Try to detect regional settings: if the first value contains a point, it's US/UK settings
                            // if it contains a comma, it's European settings.
                            if (row_array[0].Contains(",") == true) is_us_regional_settings = false;
                        }
                    }
                }
                //--------------------------------
                CultureInfo ci = new CultureInfo("en-GB");
                // ci is used by every float.Parse in the second pass: en-GB reads a point as the
                // decimal separator and de-DE a comma.
                if (is_us_regional_settings == true)
                {
                    ci = new CultureInfo("en-GB");
                }
                else
                {
                    ci = new CultureInfo("de-DE");
                }
                // The popup is prefilled with 0 and the file's estimated duration in seconds,
                // taken from the larger row count: the exact count for a short file, the
                // extrapolation otherwise.
                if (state.enableNoiseAnalysisTimeRange == true)
                {
                    Globals.postMessage("Test paused pending user entering DME time range", 1);
                    Globals.PopupParams.PopupMessageText = "Please enter DME time range...";
                    Globals.PopupParams.PopupButton1Text = "OK";
                    Globals.PopupParams.PopupButton2Text = "Cancel";
                    Globals.PopupParams.PopupPicture = null;
                    Globals.PopupParams.NumericText1 = "Start time (secs)";
                    Globals.PopupParams.NumericText2 = "End time (secs)";
                    Globals.PopupParams.NumericValue1 = 0;
                    if (num_rows > estimated_num_dmesamples)
                    {
                        Globals.PopupParams.NumericValue2 = (int)(num_rows / Globals.NumDmeRowsPerSecond);
                    }
                    else
                    {
                        Globals.PopupParams.NumericValue2 = (int)(estimated_num_dmesamples / Globals.NumDmeRowsPerSecond);
                    }
                    Globals.PopupParams.PopupShow = true;
                    // The worker blocks on PopupMutex and releases it straight away, then reads
                    // the OK flag and the two entered values from PopupParams.
                    Globals.PopupMutex.WaitOne();
                    Globals.PopupMutex.ReleaseMutex();
                    if (Globals.PopupParams.PopupOkClicked == false)
                    {
                        // Leaves e.Result false, so the completion handler reports the test as
                        // aborted.
                        return;
                    }
                    Globals.postMessage("Test resumed", 1);
                    m_NoiseResults.StartTime = Globals.PopupParams.NumericValue1;
                    m_NoiseResults.EndTime = Globals.PopupParams.NumericValue2;
                    // The range is inclusive; at 10 rows per second, 2 to 5 s gives 10 × 3 + 1 =
                    // 31 samples.
                    m_NoiseResults.NumberOfDMESamples =
                    Globals.NumDmeRowsPerSecond * (m_NoiseResults.EndTime - m_NoiseResults.StartTime) + 1;
                }
                else
                {
                    if (num_rows > estimated_num_dmesamples)
                    {
                        // The whole file is used; the larger count covers both the exact count of
                        // a short file and the extrapolated count of a long one.
                        m_NoiseResults.NumberOfDMESamples = (int)num_rows;
                    }
                    else
                    {
                        m_NoiseResults.NumberOfDMESamples = (int)estimated_num_dmesamples;
                    }
                    m_NoiseResults.StartTime = 0;
                    // Integer division; 1,001 samples at 10 rows per second give an end time of
                    // 100 s.
                    m_NoiseResults.EndTime = (m_NoiseResults.NumberOfDMESamples - 1) / Globals.NumDmeRowsPerSecond;
                }
                //--------------------------------
                m_ProgressPercent = 5;
                if (m_BackgroundWorker.CancellationPending) throw new Exception("Aborting test.");
                //---------------------------------
                // Read in all of the data
                m_RingData = new float[m_NoiseResults.NumberOfDMESamples, NumRings];
                using (StreamReader sr = new StreamReader(m_NoiseResults.SourceFilepath))
                {
                    sr.ReadLine(); // skip header
                    int row_idx = 0;
                    int col_idx = 0;
                    int line_idx = 0;
                    int start_line_idx = Globals.NumDmeRowsPerSecond * m_NoiseResults.StartTime + 1; // line_idx counts data lines from 1
                    int end_line_idx = Globals.NumDmeRowsPerSecond * m_NoiseResults.EndTime + 1;
                    while (!sr.EndOfStream)
                    {
                        try
                        {
                            string line = sr.ReadLine();
                            if (line != null)
                            {
                                line_idx++;
                                string[] fields = line.Split("\t"[0]);
                                // Lines outside the range are split but not parsed, so malformed
                                // values there raise no errors.
                                if (line_idx >= start_line_idx && line_idx <= end_line_idx)
                                {
                                    col_idx = 0; // a row that failed part way leaves col_idx behind
                                    // Ring values sit in consecutive columns starting at
                                    // c_FirstRingIdx; a missing or unparsable field throws before
                                    // row_idx advances, so the next good line overwrites the
                                    // partial row.
                                    for (int i = c_FirstRingIdx; i < c_FirstRingIdx + NumRings; i++)
                                    {
                                        m_RingData[row_idx, col_idx++] = float.Parse(fields[i], ci);
                                    }
                                    ++row_idx;
                                    // The serial number is taken from the first stored row, if
                                    // that row has the column.
                                    if (row_idx == 1 && fields.Length > DMSSerialNumberIdx)
                                    {
                                        m_NoiseResults.SerialNumber = fields[DMSSerialNumberIdx];
                                    }
                                    // Stops once NumberOfDMESamples rows are stored; for a time
                                    // range this equals end_line_idx - start_line_idx + 1, so
                                    // reading ends at the last line of the range.
                                    if (row_idx >= m_NoiseResults.NumberOfDMESamples)
                                    {
                                        break; // from while reading data
                                    }
                                }
                            }
                            if (row_idx % 250000 == 0)
                            {
                                // Reading covers progress from 5 to 10 percent.
                                m_ProgressPercent = 5 + (5 * row_idx) / m_NoiseResults.NumberOfDMESamples;
                                Globals.postMessage(row_idx.ToString("#,000") + " rows read", 2);
                            }
                        }
                        catch
                        {
                            // With ignoreDmeRowErrors, a bad row is counted and skipped; otherwise
                            // the reported row number is the count of stored rows plus one, not
                            // the line number in the file.
                            if (state.ignoreDmeRowErrors) m_NoiseResults.IgnoredRowCount++;
                            else { int error_row = row_idx + 1; throw new Exception("Error found on DME file row " + error_row.ToString()); }
                        }
                        if (m_BackgroundWorker.CancellationPending) throw new Exception("Aborting test.");
                    }
                    // From here on, NumberOfDMESamples is the number of rows actually stored.
                    m_NoiseResults.NumberOfDMESamples = row_idx;
                    sr.Close();
                }
                m_ProgressPercent = 10;
                // Later steps use NumberOfDMESamples - NoiseMedianLength as a sample count, so
                // that count must be positive.
                if (m_NoiseResults.NumberOfDMESamples <= m_NoiseResults.NoiseMedianLength)
                {
                    throw new Exception("Insufficient number of DME samples available. At least "
                        + m_NoiseResults.NoiseMedianLength.ToString() + " are required. Aborting test.");
                }
                //------------------------------------
                // Detrend each ring over m_NoiseMedianLength samples
                for (int ring_idx = 0; ring_idx < NumRings; ring_idx++)
                {
                    for (int i = 0; i < m_NoiseResults.NumberOfDMESamples; i++)
                    {
                        // The window starts at sample i and looks forward, so it holds only rows
                        // not yet detrended even though the subtraction is in place; near the end
                        // it shrinks, e.g. with 1,000 rows and a length of 200, i = 900 uses 100
                        // samples and the last sample uses only itself, which leaves it at zero.
                        float[] ring_data_subset = GetRingData(m_RingData, ring_idx, i, m_NoiseResults.NoiseMedianLength);
                        float median_value = GetMedian(ring_data_subset);
                        m_RingData[i, ring_idx] -= median_value;
                        if (i % 10000 == 0)
                        {
                            // Detrending spans 10 to 100 percent; for example, halfway through the
                            // second of 4 rings gives 10 + (90 × 1.5) / 4 = 43.
                            m_ProgressPercent = 10 + (90 * (m_NoiseResults.NumberOfDMESamples * ring_idx + i)) / (m_NoiseResults.NumberOfDMESamples * NumRings);
                        }
                        if (m_BackgroundWorker.CancellationPending) throw new Exception("Aborting test.");
                    }
                    m_ProgressPercent = 10 + (90 * (ring_idx + 1)) / NumRings;
                    Globals.postMessage("Ring " + (ring_idx + 1).ToString() + " completed.", 2);
                }
                //-------------------------------------
                // Calculate the standard deviation, excluding last m_NoiseMedianLength samples for each ring
                for (int ring_idx = 0; ring_idx < NumRings; ring_idx++)
                {
                    // The trailing samples are left out because their median windows were shorter
                    // than NoiseMedianLength.
                    float[] ring_data_subset = GetSingleRingData(m_RingData, ring_idx, m_NoiseResults.NumberOfDMESamples - m_NoiseResults.NoiseMedianLength);
                    // Population standard deviation of the detrended values, which is the RMS
                    // noise of each ring.
                    m_NoiseResults.RawRingNoise[ring_idx] = StandardDeviation(ring_data_subset, m_NoiseResults.NumberOfDMESamples - m_NoiseResults.NoiseMedianLength);
                    if (m_BackgroundWorker.CancellationPending) throw new Exception("Aborting test.");
                }
                //-------------------------------------
                // Calculate the score for each sample as the least squares slope against the noise basis function
                float[] sample_score = new float[m_NoiseResults.NumberOfDMESamples];
                // Every sample is scored here, but only the first NumberOfDMESamples -
                // NoiseMedianLength are counted in the histogram.
                for (int sample_idx = 0; sample_idx < m_NoiseResults.NumberOfDMESamples; sample_idx++)
                {
                    float[] x = GetRingSamples(m_RingData, sample_idx);
                    // The basis is x and the sample's ring values are y, so the score measures how
                    // strongly the sample follows the basis shape across the rings.
                    float slope = LsLine(m_NoiseBasisFunction, x);
                    sample_score[sample_idx] = slope;
                }
                //--------------------------------
                // process array score 
                int[] cumulative_count = new int[23];
                // cumulative_count[b] counts the scores strictly below edge b.
                for (int bin_idx = 0; bin_idx < 22; bin_idx++)
                {
                    int count = 0;
                    for (int i = 0; i < (m_NoiseResults.NumberOfDMESamples - m_NoiseResults.NoiseMedianLength); i++)
                    {
                        if (sample_score[i] < m_NoiseResults.NoiseCumulativePoints[bin_idx])
                        {
                            count++;
                        }
                    }
                    cumulative_count[bin_idx] = count;
                }
                // The final entry is the total, so the last difference below collects the scores
                // at or above the top edge.
                cumulative_count[22] = (m_NoiseResults.NumberOfDMESamples - m_NoiseResults.NoiseMedianLength);
                //---------------------------------------
                m_NoiseResults.CumulativeCount[0] = cumulative_count[0];
                // Differences turn the cumulative counts into bins: bin 0 is below the first edge,
                // bin i covers [edge i-1, edge i), and bin 22 is at or above the last edge. For
                // example, scores -2, 0 and 4 fall in the [-3,-1), [-1,1) and [3,5) bins.
                for (int i = 1; i < 23; i++)
                {
                    m_NoiseResults.CumulativeCount[i] = cumulative_count[i] - cumulative_count[i - 1];
                }
                //---------------------------------------
                e.Result = true; // success
            }
            catch (Exception ex)
            {
                Globals.postMessage(ex.Message, 1);
                e.Result = false;
            }
        }
        /// <summary>
        /// The layout is two Int32 values, rows then columns, followed by every float in row-major
        /// order; ReadRingData reads the same layout back.
        /// </summary>
        void SaveRingData(float[,] ring_data, string filepath)
        {
            FileStream fs = new FileStream(filepath, FileMode.Create, FileAccess.Write);
            using (BinaryWriter bw = new BinaryWriter(fs))
            {
                int rows = ring_data.GetLength(0);
                int cols = ring_data.GetLength(1);
                bw.Write(rows);
                bw.Write(cols);
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < cols; j++)
                    {
                        bw.Write(ring_data[i, j]);
                    }
                }
            }
            fs.Close();
        }
        /// <summary>
        /// Returns null when the file does not exist.
        /// </summary>
        public static float[,] ReadRingData(string filepath)
        {
            float[,] ring_data = null;
            if (File.Exists(filepath))
            {
                FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                using (BinaryReader br = new BinaryReader(fs))
                {
                    int rows = br.ReadInt32();
                    int cols = br.ReadInt32();
                    // Rejects negative sizes or a header that promises more floats than the file
                    // holds; for example, 1,000 by 22 needs 88,000 bytes after the 8-byte header.
                    // The long cast keeps the product from overflowing int.
                    if (rows < 0 || cols < 0 || (long)rows * cols * sizeof(float) > fs.Length - 2 * sizeof(int))
                    {
                        throw new InvalidDataException("Invalid ring data file: " + filepath);
                    }
                    ring_data = new float[rows, cols];
                    for (int i = 0; i < rows; i++)
                    {
                        for (int j = 0; j < cols; j++)
                        {
                            ring_data[i, j] = br.ReadSingle();
                        }
                    }
                }
                fs.Close();
            }
            return ring_data;
        }
        /// <summary>
        /// Runs after DoWork ends; an error, a cancelled flag or a false result all count as
        /// failure, and only a true result triggers saving and display.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool isSuccess = false;
            m_ProgressPercent = 100;
            try
            {
                if (e != null)
                {
                    if (e.Error != null)
                    {
                        isSuccess = false;
                    }
                    else if (e.Cancelled == true)
                    {
                        isSuccess = false;
                    }
                    else if (e.Result != null)
                    {
                        isSuccess = (bool)(e.Result);
                    }
                }
                if (isSuccess == true)
                {
                    Globals.postMessage("Test completed successfully.", 1);
                    //----------------------------
                    // Save the results
                    string filepath = Path.ChangeExtension(m_NoiseResults.SourceFilepath, ".dmn");
                    StateRetriever.SaveState(filepath, m_NoiseResults);
                    //----------------------------
                    // Save the ring data set
                    string ring_data_filepath = Path.ChangeExtension(m_NoiseResults.SourceFilepath, ".dmr");
                    SaveRingData(m_RingData, ring_data_filepath);
                    //----------------------------
                    NoiseResultsForm results_form = new NoiseResultsForm();
                    results_form.setRingData(m_RingData);
                    results_form.DrawFrequency(m_NoiseResults.NoiseCumulativePoints, m_NoiseResults.CumulativeCount, m_NoiseResults.NoiseLimitPoints, m_NoiseResults.NumberOfDMESamples);
                    // The RMS threshold is applied only when at least six minutes of samples were
                    // analysed.
                    bool apply_threshold = m_NoiseResults.NumberOfDMESamples >= Globals.NumDmeRowsPerMinute * 6;
                    results_form.DrawRingNoise(m_NoiseResults.RawRingNoise, m_NoiseResults.RmsNoiseThreshold, apply_threshold);
                    results_form.ShowSpecification(m_NoiseResults, filepath);
                    // Modal, so the handler does not return until the form is closed.
                    results_form.ShowDialog();
                }
                else
                {
                    Globals.postMessage("Test aborted.", 1);
                }
            }
            catch (Exception ex)
            {
                // Failures while saving or showing results are reported in a message box rather
                // than through postMessage.
                System.Windows.Forms.MessageBox.Show(ex.Message, "NoiseAnalysisTest.BackgroundWorker_RunWorkerCompleted",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        //-------------------------------------
        // Calculate least squared slope of line fitting points defined by x and y arrays.
        // X must have known non-zero magnitude
        public float LsLine(float[] x, float[] y)
        {
            float p_slope = 0;
            // Fits a line through the origin, slope = Σxy / Σxx, summed in double; for example, x
            // = {1, 2} and y = {2, 4} give 10 / 5 = 2. Fewer than two points, unequal lengths or
            // an all-zero x return 0.
            if (x.Length < 2) return 0;
            if (x.Length != y.Length) return 0;
            double sumxx = 0;
            double sumxy = 0;
            for (int i = 0; i < x.Length; i++)
            {
                sumxx += (x[i] * x[i]);
                sumxy += x[i] * y[i];
            }
            if (sumxx == 0) return 0; // arrays have zero magnitude
            p_slope = (float)(sumxy / sumxx);
            return p_slope;
        }
        //--------------------------------------
        float StandardDeviation(float[] single_ring_data, long nsamples)
        {
            // Population form: both the mean and the variance divide by the array length, which
            // equals nsamples for arrays built by GetSingleRingData; for example, {1, 3} has mean
            // 2 and deviation 1.
            double mean = 0;
            long i;
            for (i = 0; i < nsamples; i++)
            {
                mean += single_ring_data[i];
            }
            mean /= single_ring_data.Length;
            double stdev = 0;
            for (i = 0; i < nsamples; i++)
            {
                double diff = (single_ring_data[i] - mean);
                stdev += diff * diff;
            }
            double standarddev = System.Math.Sqrt(stdev / single_ring_data.Length);
            return (float)standarddev;
        }
        float[] GetCentredRingData(float[,] ring_data, int ring_idx, int mid_row, int number_of_samples_required)
        {
            int number_of_rows = ring_data.Length / NumRings;
            if (number_of_samples_required < 3)
            {
                number_of_samples_required = 3; // min number of samples used
            }
            else if (number_of_samples_required > number_of_rows)
            {
                number_of_samples_required = number_of_rows; // max number of samples for this data set
            }
            if (number_of_samples_required % 2 == 0)
            {
                number_of_samples_required--; // choose an odd number of samples, centred on window, to avoid asymmetric slopes
            }
            //-----------------bary-centric adjustment
            // Ensure the source array is large enough to accomodate n_slope samples for ti position of window:
            if (mid_row < number_of_samples_required / 2)
            {
                number_of_samples_required = 2 * mid_row - 1; // pad beginning of array
            }
            else if (number_of_rows - mid_row < number_of_samples_required / 2)
            {
                number_of_samples_required = 2 * (number_of_rows - mid_row) + 1; // pad end of array
            }
            // start with bary-centred index shifted to left of window
            int start_position = (mid_row - number_of_samples_required / 2);
            if (start_position < 0)
            {
                // Array is left-padded
                start_position = 0;
            }
            else if (start_position + number_of_samples_required > number_of_rows)
            {
                // Arrat is right-padded
                start_position = number_of_rows - number_of_samples_required;
            }
            //-----------------bary-centric adjustment
            float[] result = new float[number_of_samples_required];
            for (int i = 0; i < number_of_samples_required; i++)
            {
                int jj = start_position + i;
                result[i] = ring_data[jj, ring_idx];
            }
            return result;
        }
        void Detrend(float[,] ring_data, int num_rows, int num_cols, int median_length)
        {
            float[] circ_ring = new float[median_length];// array large enough for one revolution, recorded col wise
            for (int i = 0; i < num_cols; i++)
            {
                int circ_position = 0;
                for (int j = 0; j < median_length; j++)
                {
                    circ_ring[j] = ring_data[j, i];
                }
                for (int j = 0; j < num_rows - median_length; j++)
                {
                    float bin_value = GetMedian(circ_ring);
                    ring_data[j, i] -= bin_value;
                    circ_ring[circ_position] = ring_data[j + median_length, i];
                    if (++circ_position >= median_length) circ_position = 0;
                    if (m_BackgroundWorker.CancellationPending) throw new Exception("Aborting test.");
                }
            }
        }
        /// <summary>
        /// Copies a forward window of one ring starting at start_row_idx, with the length clamped
        /// between 3 and all rows; a window that would run past the last row is cut short, e.g.
        /// 1,000 rows, start 950 and 200 requested give 50 values.
        /// </summary>
        float[] GetRingData(float[,] ring_data, int ring_idx, int start_row_idx, int number_of_samples_required)
        {
            int number_of_rows = ring_data.Length / NumRings;
            if (number_of_samples_required < 3)
            {
                number_of_samples_required = 3; // min number of samples used
            }
            else if (number_of_samples_required > number_of_rows)
            {
                number_of_samples_required = number_of_rows; // max number of samples for this data set
            }
            //-----------------bary-centric adjustment
            // Ensure the source array is large enough to accomodate n_slope samples for ti position of window:
            if (start_row_idx < 0)
            {
                start_row_idx = 0; // pad beginning of array
            }
            else if (start_row_idx > number_of_rows - number_of_samples_required)
            {
                number_of_samples_required = number_of_rows - start_row_idx; // pad end of array
            }
            //-----------------bary-centric adjustment
            float[] result = new float[number_of_samples_required];
            for (int i = 0; i < number_of_samples_required; i++)
            {
                int jj = start_row_idx + i;
                result[i] = ring_data[jj, ring_idx];
            }
            return result;
        }
        /// <summary>
        /// Sorts a copy so the caller's window is unchanged; an even count averages the two middle
        /// values, so {4, 1, 3, 2} gives 2.5.
        /// </summary>
        float GetMedian(float[] sourceNumbers)
        {
            if (sourceNumbers == null || sourceNumbers.Length == 0)
                throw new System.Exception("Median of empty array not defined.");
            //make sure the list is sorted, but use a new array  
            float[] sortedList = (float[])sourceNumbers.Clone();
            Array.Sort(sortedList);
            //get the median  
            int size = sortedList.Length;
            int mid = size / 2;
            float median = (size % 2 != 0) ? sortedList[mid] : (sortedList[mid] + sortedList[mid - 1]) / 2;
            return median;
        }
        /// <summary>
        /// Copies the first num_rows values of one ring's column into a new array.
        /// </summary>
        float[] GetSingleRingData(float[,] ring_data, int ring_idx, long num_rows)
        {
            float[] ring_array = new float[num_rows];
            for (long i = 0; i < num_rows; i++)
            {
                ring_array[i] = ring_data[i, ring_idx];
            }
            return ring_array;
        }
        /// <summary>
        /// Copies one row, the value of every ring at one sample, for scoring against the basis.
        /// </summary>
        float[] GetRingSamples(float[,] ring_data, int sample_idx)
        {
            float[] sample_array = new float[NumRings];
            for (int i = 0; i < NumRings; i++)
            {
                sample_array[i] = ring_data[sample_idx, i];
            }
            return sample_array;
        }
        //--------------------------------
        #region Events
        //--------------------------------
        // Event declarations
        //--------------------------------
        public override event TestCompletedEvent TestCompleted;
        public override event UpdateLogPathEvent UpdateLogPath;
        public override event UpdateProgressEvent UpdateProgress;
        #endregion
    }
}
