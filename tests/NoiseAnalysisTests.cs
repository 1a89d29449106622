/*
 * Tests the noise analysis from end to end. Each test writes a synthetic .dme with WriteDme, then
 * runs it through Analyse, which closes the results window as soon as it opens and reads back the
 * .dmn stored beside the .dme. Every ring in the synthetic rows swings evenly about a fixed
 * offset, so the tests know its expected noise exactly. Settings that change the analysis, such as
 * ignoring row errors or using a time range, come from the folder FormsHelper.NewFolder creates.
 * The time range test answers Form1's popup through a timer, and the last test writes stored
 * results by hand and opens them through Form1.viewNoiseResults.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace DmsDiagnostic.Tests
{
    public class NoiseAnalysisTests
    {
        // Ring r alternates between Offset(r) + Noise(r) and Offset(r) - Noise(r), so its median is
        // the offset and its RMS noise after detrending is Noise(r).
        static float Offset(int ring) { return 20 + ring; }
        /// <summary>
        /// Each ring gets its own noise, so ring 0 is 0.5 and ring 21 is 0.5 + 0.42 = 0.92.
        /// </summary>
        static float Noise(int ring) { return 0.5f + 0.02f * ring; }

        /// <summary>
        /// A .dme as the instrument writes it: a header line, then one tab-separated row every
        /// 100 ms with the rings in columns 5 to 26 and the serial number in column 65, CR LF
        /// line ends. Every row has the same length.
        /// </summary>
        static string WriteDme(string folder, int rows, int bad_row = -1)
        {
            string path = Path.Combine(folder, "noise.dme");
            StringBuilder sb = new StringBuilder("Time\tDMS500 log\r\n");
            for (int i = 0; i < rows; i++)
            {
                string[] fields = new string[70];
                for (int col = 0; col < fields.Length; col++) fields[col] = "0.000";
                // A six-digit row number keeps this field the same width up to row 999999; row 42
                // becomes 000042.
                fields[0] = i.ToString("D6");
                for (int ring = 0; ring < 22; ring++)
                {
                    // Even rows sit above the offset and odd rows below it; for ring 0, row 0 is
                    // 20.5 and row 1 is 19.5.
                    float value = Offset(ring) + (i % 2 == 0 ? Noise(ring) : -Noise(ring));
                    // With the invariant culture the decimal separator is a point on any machine,
                    // and every value stays six characters wide, from 19.500 up to 41.920.
                    fields[5 + ring] = value.ToString("F3", CultureInfo.InvariantCulture);
                }
                // The default of -1 matches no row, and a set bad_row puts a non-number in ring
                // 2's column.
                if (i == bad_row) fields[7] = "bad";
                fields[65] = "DMS-T1";
                sb.Append(string.Join("\t", fields)).Append("\r\n");
            }
            File.WriteAllText(path, sb.ToString());
            return path;
        }

        /// <summary>
        /// Runs the analysis as Form1's Noise analysis button does, closing the results window
        /// when it opens; returns the stored results, or null when none were written.
        /// </summary>
        static NoiseResultsState Analyse(string dme)
        {
            string shown = null;
            // The timer records the results window's title and closes it, so the wait below can
            // end.
            System.Windows.Forms.Timer closer = FormsHelper.WhenShown<NoiseResultsForm>(form => { shown = form.Text; form.Close(); });
            NoiseAnalysisTest test = new NoiseAnalysisTest(dme);
            test.Start();
            // The wait ends either on the abort message or once the results window has shown.
            Assert.True(FormsHelper.WaitFor(() => FormsHelper.Posted("Test aborted.") || shown != null, 300));
            closer.Dispose();
            string dmn = Path.ChangeExtension(dme, ".dmn");
            // An aborted analysis writes no .dmn, so the caller gets null rather than a stale or
            // missing file.
            if (!File.Exists(dmn)) return null;
            Assert.Equal("Noise results file: noise.dmn", shown);
            return (NoiseResultsState)StateRetriever.GetState(dmn, typeof(NoiseResultsState));
        }

        [Fact]
        public void Analysis_SavesResultsAndRingDataBesideTheDme()
        {
            string dme = WriteDme(FormsHelper.NewFolder(), 301);

            NoiseResultsState state = Analyse(dme);

            Assert.Equal(301, state.NumberOfDMESamples);
            // At 100 ms a row, 301 rows run from 0 s to 30 s.
            Assert.Equal(30, state.EndTime);
            Assert.Equal("DMS-T1", state.SerialNumber);
            float[,] rings = NoiseAnalysisTest.ReadRingData(Path.ChangeExtension(dme, ".dmr"));
            Assert.Equal(22, rings.GetLength(1));
            for (int ring = 0; ring < 22; ring++)
            {
                Assert.Equal(Noise(ring), state.RawRingNoise[ring], 3);
                // Row 0 is the even row, which lies above its ring's median, so its stored ring
                // value is +Noise(ring).
                Assert.Equal(Noise(ring), rings[0, ring], 3);
            }
        }

        [Fact]
        public void Analysis_OfAFileLongerThan15Minutes_CountsEveryRow()
        {
            // 9001 rows at 100 ms span 0 s to 900 s.
            string dme = WriteDme(FormsHelper.NewFolder(), 9001);

            NoiseResultsState state = Analyse(dme);

            Assert.Equal(9001, state.NumberOfDMESamples);
        }

        [Fact]
        public void Analysis_WithFewerRowsThanTheMedianLength_Aborts()
        {
            // 150 rows are fewer than the 200 that the abort message requires.
            string dme = WriteDme(FormsHelper.NewFolder(), 150);

            Assert.Null(Analyse(dme));
            Assert.True(FormsHelper.Posted("Insufficient number of DME samples available. At least 200 are required. Aborting test."));
        }

        [Fact]
        public void Analysis_SkipsABadRow_OnlyWhenSettingsSayIgnoreRowErrors()
        {
            // Row index 150 is the 151st data row, which matches the row number in the error
            // message.
            string dme = WriteDme(FormsHelper.NewFolder(), 301, 150);
            Assert.Null(Analyse(dme));
            Assert.True(FormsHelper.Posted("Error found on DME file row 151"));

            string folder = FormsHelper.NewFolder(new DmsDiagnosticState { ignoreDmeRowErrors = true });
            NoiseResultsState state = Analyse(WriteDme(folder, 301, 150));

            Assert.Equal(1, state.IgnoredRowCount);
            // The count is the 301 rows less the single skipped row.
            Assert.Equal(300, state.NumberOfDMESamples);
        }

        [Fact]
        public void Analysis_WithTimeRange_TakesTheRangeFromThePopupEntries()
        {
            // 601 rows cover 0 s to 60 s, so the range 10 s to 40 s lies inside the file.
            string dme = WriteDme(FormsHelper.NewFolder(new DmsDiagnosticState { enableNoiseAnalysisTimeRange = true }), 601);
            Form1 form1 = new Form1();
            form1.Show();
            try
            {
                // Answered as a user would: the popup takes the message box's place in Form1.
                CPopupMessage popup = FormsHelper.Find<CPopupMessage>(form1, "cPopupMessage1");
                // The timer answers the popup only once it is visible, returning true to stop.
                System.Windows.Forms.Timer answer = FormsHelper.Until(() =>
                {
                    if (!popup.Visible) return false;
                    popup.numericValue1 = 10;
                    popup.numericValue2 = 40;
                    FormsHelper.ClickButton1(popup);
                    return true;
                });
                NoiseResultsState state = Analyse(dme);
                answer.Dispose();

                Assert.Equal(10, state.StartTime);
                Assert.Equal(40, state.EndTime);
                // Rows 100 through 400 inclusive fall between 10 s and 40 s, which makes 301
                // samples.
                Assert.Equal(301, state.NumberOfDMESamples);
                // Row 100, the first at 10 s, is above its ring's median.
                float[,] rings = NoiseAnalysisTest.ReadRingData(Path.ChangeExtension(dme, ".dmr"));
                Assert.Equal(Noise(0), rings[0, 0], 3);
            }
            finally
            {
                form1.Close();
            }
        }

        [Fact]
        public void StoredResults_OpenInTheResultsWindow()
        {
            string folder = FormsHelper.NewFolder();
            string dmn = Path.Combine(folder, "stored.dmn");
            NoiseResultsState stored = new NoiseResultsState
            {
                SourceFilepath = Path.Combine(folder, "stored.dme"), SerialNumber = "DMS-T2", NumberOfDMESamples = 400,
                NoiseCumulativePoints = new int[22], CumulativeCount = new int[23], NoiseLimitPoints = new float[23], RawRingNoise = new float[22],
            };
            StateRetriever.SaveState(dmn, stored);
            // The ring data is written as two ints, 1 row and 22 rings, followed by one float for
            // each ring.
            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.ChangeExtension(dmn, ".dmr"))))
            {
                writer.Write(1);
                writer.Write(22);
                for (int ring = 0; ring < 22; ring++) writer.Write(0.5f);
            }
            Form1 form1 = new Form1();
            form1.Show();
            string serial = null;
            System.Windows.Forms.Timer closer = FormsHelper.WhenShown<NoiseResultsForm>(form =>
            {
                // The serial number is read from the second row's second column of the
                // specification list.
                serial = FormsHelper.Find<ListView>(form, "lvTestSpec").Items[1].SubItems[1].Text;
                form.Close();
            });

            form1.viewNoiseResults(dmn);
            closer.Dispose();
            form1.Close();

            Assert.Equal("DMS-T2", serial);
        }
    }
}
