/*
 * Shows the results of an electrometer noise test in one window. A caller fills the form by
 * calling ShowSpecification for the test-detail table, DrawFrequency for the event-frequency table
 * and bar chart, DrawRingNoise for the per-ring RMS chart, and setRingData to supply per-sample
 * ring values. Clicking a point on the per-ring chart (zed2) adds or removes that ring in
 * m_PlotRingList, recolours the point, and redraws the time-series chart zed3. zed1 and zed3 fill
 * the same panel, so only one of them is visible at a time. Clicks do nothing until setRingData
 * has supplied non-null data.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Collections.Generic;
using ZedGraph;
using System.Drawing;

namespace DmsDiagnostic
{
    public class NoiseResultsForm : Form
    {
        /// <summary>
        /// Per-sample ring values indexed [sample, ring], as PlotRingNoise reads them. While this
        /// is null, the toolbar stays hidden and clicks on the ring chart are ignored.
        /// </summary>
        private float[,] m_RingData;
        private System.ComponentModel.IContainer components;
        private ZedGraph.ZedGraphControl zed1;
        private System.Windows.Forms.ListView lvResults;
        private System.Windows.Forms.ColumnHeader chRange;
        private System.Windows.Forms.ColumnHeader chFrequency;
        private System.Windows.Forms.ColumnHeader chLimit;
        private System.Windows.Forms.ImageList imageList1;
        private ZedGraph.ZedGraphControl zed2;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.ListView lvTestSpec;
        private System.Windows.Forms.ColumnHeader chProperty;
        private System.Windows.Forms.ColumnHeader chValue;
        private ZedGraph.ZedGraphControl zed3;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnViewRings;
        private System.Windows.Forms.ToolStripButton btnViewEvents;

        /// <summary>
        /// Zero-based ring indices the user has selected on the ring chart, kept in click order. A
        /// ring's position in this list sets its line colour in PlotRingNoise.
        /// </summary>
        List<int> m_PlotRingList = new List<int>();

        public NoiseResultsForm()
        {
            InitializeComponent();
        }

        private void NoiseResultsForm_Load(object sender, EventArgs e)
        {
            // zed1 and zed3 are both docked to fill the same panel, so hiding zed3 makes the
            // event-frequency chart the one shown at start-up.
            zed3.Visible = false;
        }

        public void setRingData(float[,] ring_data)
        {
            m_RingData = ring_data;
            // The View rings / View events toolbar only makes sense when per-sample ring data
            // exists, so it is shown only for non-null data.
            toolStrip2.Visible = ring_data != null;
        }

        public void ShowSpecification(NoiseResultsState state, string dmn_filepath)
        {
            // Only the file name goes into the title bar; the directory part of the path is
            // dropped.
            this.Text = "Noise results file: " + Path.GetFileName(dmn_filepath);
            // show serial number and parameters read
            this.lvTestSpec.Items.Clear();
            // The rows are added in a fixed order and then addressed by position (Items[0] to
            // Items[5]). Each SubItems.Add must follow its own Items.Add, or values land on the
            // wrong row. The Clear above makes a repeated call rebuild the table instead of
            // appending to it.
            this.lvTestSpec.Items.Add("Source file");
            this.lvTestSpec.Items[0].SubItems.Add(Path.GetFileName(state.SourceFilepath));
            this.lvTestSpec.Items.Add("DMS Serial Number");
            // A null serial number is shown as "Not found" rather than leaving the value cell
            // empty.
            if (state.SerialNumber == null)
            {
                this.lvTestSpec.Items[1].SubItems.Add("Not found");
            }
            else
            {
                this.lvTestSpec.Items[1].SubItems.Add(state.SerialNumber);
            }
            this.lvTestSpec.Items.Add("Number of samples");


            // the hours run on past a day
            TimeSpan time = TimeSpan.FromSeconds(state.NumberOfDMESamples / Globals.NumDmeRowsPerSecond);
            string s = " (" + ((int)time.TotalHours).ToString("00") + time.ToString(@"\:mm\:ss") + ")";


            this.lvTestSpec.Items[2].SubItems.Add(state.NumberOfDMESamples.ToString("#,000#") + s);
            this.lvTestSpec.Items.Add("Time range (secs)");
            this.lvTestSpec.Items[3].SubItems.Add(state.StartTime.ToString() + " - " + state.EndTime.ToString());
            this.lvTestSpec.Items.Add("Rejected DME rows");
            this.lvTestSpec.Items[4].SubItems.Add(state.IgnoredRowCount.ToString());
            this.lvTestSpec.Items.Add("RMS noise threshold");
            // F1 keeps one decimal place, so a threshold of 3.14 is shown as "3.1".
            this.lvTestSpec.Items[5].SubItems.Add(state.RmsNoiseThreshold.ToString("F1"));
        }

        // convert the boundary array to a list of text labels
        //
        // if there are, say, 3 boundaries - 0, 1, 2:
        // "< x_array[0]", then x_aray[0] to x_array[1] and x_array[1] to x_array[2]
        // and finally "> boundaries[2]
        private string[] getXAxisLabelArray(int[] x_array)
        {
            // Produces one label per boundary plus a closing ">" label, so n boundaries give n+1
            // labels. For example, {1, 2, 5} gives "<1", "1 to 2", "2 to 5", ">5". The array needs
            // at least one element, because the final label reads the last element.
            List<string> xlabel_list = new List<string>();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < x_array.Length; i++)
            {
                // The builder is reused across iterations, so it is emptied before each label is
                // built.
                sb.Length = 0;
                if (i == 0)
                {
                    sb.Append("<");
                    sb.Append(x_array[i]);
                }
                else
                {
                    sb.Append(x_array[i - 1]);
                    sb.Append(" to ");
                    sb.Append(x_array[i]);
                }
                xlabel_list.Add(sb.ToString());
            }
            sb.Length = 0;
            sb.Append(">");
            sb.Append(x_array[x_array.Length - 1]);
            xlabel_list.Add(sb.ToString());
            return xlabel_list.ToArray();
        }

        // Draw noise for all the rings
        public void DrawRingNoise(float[] y_array, float threshold, bool apply_threshold)
        {
            // Adds a curve to zed2 without clearing the pane first. The click handler always reads
            // CurveList[0], so it acts on the first curve drawn here.
            GraphPane bp = zed2.GraphPane;
             // Set the titles and axis labels
             bp.Title.IsVisible = true;
             bp.Title.Text = "Electrometer RMS Noise";
             bp.XAxis.Title.IsVisible = true;
             bp.YAxis.Title.IsVisible = true;
             bp.YAxis.Title.Text = "RMS noise (fA)";
             bp.XAxis.Title.Text = "Ring number";
            // find the highest value
            float max_value = 0;
            bool any_value_gt_4 = false;

            int rings = Test.NumRings;
            double[] y = new double[rings];
            double[] x = new double[rings];
            double[] z = new double[rings];

            // Exactly 22 rings are plotted, so y_array must hold at least 22 values. Ring i is
            // placed at x = i, and the ordinal axis set below shows the rings as 1 to 22.
            for (int i = 0; i < rings; i++)
            {
                x[i] = i;
                y[i] = y_array[i];

                if (y_array[i] > max_value)
                    max_value = y_array[i];
                // The flag becomes true as soon as any ring exceeds 4.0. That switches the Y axis
                // from the fixed 0 to 4 scale to one computed from the largest value.
                if (y[i] > 4.0)
                {
                    any_value_gt_4 = true;
                }

                // Z marks each point for colouring. It is 0 below the threshold and 1 at or above
                // it; with thresholding off, every point gets 0.
                if (apply_threshold == true)
                {
                    if (y_array[i] < threshold)
                        z[i] = 0;
                    else
                        z[i] = 1;
                }
                else
                    z[i] = 0;


            }

            PointPairList list = new PointPairList(x, y, z);
            LineItem curve = bp.AddCurve(null, list, Color.Blue, SymbolType.Default);
            // With GradientByZ and a range of 0 to 2, the three-colour fill maps Z = 0 to blue, Z
            // = 1 to red and Z = 2 to black. Threshold breaches therefore show red, and rings
            // selected by a click (Z = 2) show black.
            curve.Symbol.Fill = new Fill(Color.Blue, Color.Red, Color.Black);
            curve.Symbol.Fill.SecondaryValueGradientColor = Color.Empty;
            curve.Symbol.Border.IsVisible = false;
            curve.Symbol.Fill.Type = FillType.GradientByZ;
            curve.Symbol.Fill.RangeMin = 0;
            curve.Symbol.Fill.RangeMax = 2;
           
            curve.Line.IsVisible = true;
            bp.IsFontsScaled = false;
            bp.XAxis.MajorGrid.IsVisible = false;
            bp.XAxis.MinorTic.IsAllTics = false;
            bp.XAxis.MinorTic.IsInside = false;
            bp.XAxis.MinorTic.IsOutside = false;
            bp.XAxis.MajorTic.IsBetweenLabels = true;
            bp.XAxis.MajorTic.IsInside = false;
            bp.XAxis.MajorTic.IsOutside = true;
            bp.XAxis.MajorTic.IsOpposite = false;
            bp.XAxis.MinorGrid.IsVisible = false;
            // An ordinal axis places points by their order rather than their X value. The fixed
            // range 0.5 to 22.5 gives a half-step margin either side of the 22 points.
            bp.XAxis.Type = AxisType.Ordinal;
            bp.XAxis.Scale.FontSpec.Size = 12f ;  
            bp.XAxis.Scale.Align = AlignP.Inside;
            bp.XAxis.Scale.MajorStep = 1;
            bp.XAxis.Scale.Format = "F0";
            bp.XAxis.Scale.MinAuto = false;
            bp.XAxis.Scale.MaxAuto = false;
            bp.XAxis.Scale.Min = 0.5;
            bp.XAxis.Scale.Max = 22.5;
           
            bp.YAxis.Scale.FontSpec.Size = 12f;
            bp.YAxis.MinorGrid.IsVisible = false;
            bp.YAxis.MajorGrid.IsVisible = true;
            bp.YAxis.MajorGrid.DashOn = 1;
            bp.YAxis.MajorGrid.DashOff = 0;
            bp.YAxis.MajorGrid.IsZeroLine = true;
            bp.YAxis.MajorTic.IsInside = false;
            bp.YAxis.MajorTic.IsOpposite = false;
            bp.YAxis.MinorTic.IsOpposite = false;
            bp.YAxis.MinorTic.IsInside = false;
            bp.YAxis.MinorTic.IsOutside = false;
            bp.YAxis.MinorTic.IsAllTics = false;
            // yaxis specified values
            if (any_value_gt_4)
            {
                // Ten steps are sized from the largest ring value. For a maximum of 37,
                // CalcStepSize(37, 10) returns 5, so the axis runs from 0 to 50 in steps of 5.
                float step_size = CalcStepSize(max_value, 10.0f);
                float limit_max = step_size * 10;

                bp.YAxis.Scale.Min = 0;
                bp.YAxis.Scale.Max = limit_max;
                bp.YAxis.Scale.MajorStep = step_size;
            }
            else
            {
                // When no ring exceeds 4.0, a fixed 0 to 4 scale in steps of 0.5 keeps charts from
                // different runs comparable.
                bp.YAxis.Scale.Min = 0.0;
                bp.YAxis.Scale.Max = 4.0;
                bp.YAxis.Scale.MajorStep = 0.5;
            }
            bp.Chart.Fill = new Fill(System.Drawing.SystemColors.Control);
            bp.Fill = new Fill(System.Drawing.SystemColors.Control);
            bp.Legend.Fill = new Fill(System.Drawing.SystemColors.Control);
            bp.Border.Color = System.Drawing.SystemColors.Control;
            bp.Legend.Border.Color = System.Drawing.SystemColors.Control;
            zed2.AxisChange();
        }


        // calculate the size of the graduations
        public float CalcStepSize (float range, float targetSteps)
            { 
              // Calculate an initial guess at step size
              float tempStep = range / targetSteps;

      // Get the magnitude of the step size
      float mag = (float)Math.Floor( Math.Log10( tempStep ) );
      // Splits the rough step into a power of ten and a leading digit. For range 0.37 and 10
      // steps: tempStep = 0.037, floor(log10) = -2, so magPow = 0.01. The leading digit rounds to
      // (int)(3.7 + 0.5) = 4, which is promoted to 5, giving 0.05.
      float magPow = (float)Math.Pow( 10, mag );

      // Calculate most significant digit of the new step size
      float magMsd = (int)( tempStep / magPow + 0.5 );

      // promote the MSD to either 1, 2, or 5
      if( magMsd > 5.0 )
        magMsd = 10.0f;
      else if( magMsd > 2.0 )
        magMsd = 5.0f;
      else if( magMsd > 1.0 )
        magMsd = 2.0f;

      // The result is always 1, 2, 5 or 10 times a power of ten, so axis labels fall on round
      // numbers.
      return magMsd * magPow;
    }

        // Draw the frequency
        public void DrawFrequency( int[] x_array, int[] y_array, float[] noise_limit_array, 
            int num_dme_samples)
        {

             // convert x_values to labels such that 
             // < first value, 
             // first value to next,
             // > last value
            string[] xlabel_array = getXAxisLabelArray(x_array);

            // display the values
            lvResults.Items.Clear();
            int item_cnt = 0;
            foreach (string x_item in xlabel_array)
            {
                lvResults.Items.Add(x_item);
                // The count in each range is divided by the sample count to give events per
                // sample. Because the division is in floating point, a sample count of zero gives
                // infinity or NaN rather than an exception.
                float val = (float)y_array[item_cnt] / num_dme_samples;
                lvResults.Items[item_cnt].SubItems.Add(val.ToString());
                // A negative limit means the range has no limit, so the row stays black. Otherwise
                // the row turns red only when the frequency is strictly above the limit; a value
                // equal to the limit stays black.
                if (noise_limit_array[item_cnt] < 0)
                {
                    lvResults.Items[item_cnt].SubItems.Add("No limit");
                    lvResults.Items[item_cnt].ForeColor = Color.Black;
                }
                else
                {
                    lvResults.Items[item_cnt].SubItems.Add(noise_limit_array[item_cnt].ToString());
                    if (val <= noise_limit_array[item_cnt])
                        lvResults.Items[item_cnt].ForeColor = System.Drawing.Color.Black;
                    else
                        lvResults.Items[item_cnt].ForeColor = System.Drawing.Color.Red;
                }
                item_cnt++;
            }

            chRange.Width = 100;
            chRange.TextAlign =  HorizontalAlignment.Center;
            chFrequency.Width = 100;
            // The Limit column takes the rest of the list width after the two fixed 100-pixel
            // columns, less 4 pixels.
            chLimit.Width = this.lvResults.Width - chRange.Width - chFrequency.Width - 4;
             
              GraphPane bp = zed1.GraphPane;

             // Clearing the curves and text objects first lets a repeated call replace the chart
             // instead of stacking bars.
             bp.CurveList.Clear();
             bp.GraphObjList.Clear();
             bp.Chart.Fill = new Fill(Color.FromKnownColor(KnownColor.Control));


             // Set the titles and axis labels
             bp.Title.IsVisible = true;
             bp.Title.Text = "HT only: Number of events per sample";
             bp.XAxis.Title.IsVisible = true;
             bp.YAxis.Title.IsVisible = true;
             bp.YAxis.Title.Text = "Frequency";
             bp.XAxis.Title.Text = "Range";


            // The bar chart has a fixed 23 bars. y_array must therefore hold at least 23 counts,
            // and the labels match one-to-one when x_array holds 22 boundaries.
            double[] y = new double[23];
            double[] x = new double[23];

            for (int i = 0; i < 23; i++)
            {
                x[i] = i;
                y[i] = (double)y_array[i] / num_dme_samples;
            }

            // add curve for bar graph
            BarItem bc = bp.AddBar("", x, y, Color.Blue);
            // Both the gradient colour and the secondary colour are solid, so bars fill in plain
            // blue.
            bc.Bar.Fill = new Fill(Color.Blue);
            bc.Bar.Fill.SecondaryValueGradientColor = Color.Empty;

            bp.IsFontsScaled = false;
            bp.XAxis.MajorTic.IsBetweenLabels = true;
            bp.XAxis.MajorTic.IsInside = false;
            bp.XAxis.MajorTic.IsOutside = true;
            bp.XAxis.MajorTic.IsOpposite = false;
            bp.XAxis.MinorTic.IsOpposite = false;
            // A text axis places the bars at ordinal positions and names them from xlabel_array.
            // The labels are rotated 90 degrees so the range strings fit under narrow bars.
            bp.XAxis.Type = ZedGraph.AxisType.Text;
            bp.XAxis.Scale.TextLabels = xlabel_array;
            bp.XAxis.Scale.FontSpec.Size = 12f;
            bp.XAxis.Scale.FontSpec.Angle = 90;
            bp.XAxis.Scale.Align = AlignP.Inside;
            bp.YAxis.MajorTic.IsInside = false;
            bp.YAxis.MajorTic.IsOpposite = false;
            bp.YAxis.MinorTic.IsOpposite = false;
            bp.YAxis.MinorTic.IsInside = false;
            bp.YAxis.Scale.FontSpec.Size = 12f;
            bp.YAxis.Scale.MinAuto = false;
            bp.YAxis.Scale.MaxAuto = false;
            // The Y axis is fixed at 0 to 0.05 events per sample instead of being scaled to the
            // data.
            bp.YAxis.Scale.Min = 0;
            bp.YAxis.Scale.Max = 0.05;
            bp.XAxis.Scale.MinAuto = false;
            bp.XAxis.Scale.MaxAuto = false;
            // Fixing X at 0 to 24 leaves one unit of space either side of the 23 bars.
            bp.XAxis.Scale.Min = 0; 
            bp.XAxis.Scale.Max = 24;
            bp.Legend.FontSpec.Size = 12f;
   
            bp.BarSettings.Type = BarType.Cluster;
            bp.Legend.IsVisible = true;
            bp.Chart.Fill = new Fill( System.Drawing.SystemColors.Control);
            bp.Fill = new Fill(System.Drawing.SystemColors.Control);
            bp.Legend.Fill = new Fill(System.Drawing.SystemColors.Control);
            bp.Border.Color = System.Drawing.SystemColors.Control;
            bp.Legend.Border.Color = System.Drawing.SystemColors.Control;

            bp.Legend.IsHStack = true;
            zed1.AxisChange();
            zed1.Refresh();
        }

        // Show the bar item labels
        private void CreateBarLabels(GraphPane pane, bool isBarCenter, string valueFormat)
        {
            // In this example, the Y axis is the value axis, so we will label
            // each bar with its height.  You could easily make this an X value
            // axis to do horizontally oriented bars
            bool isY = (pane.BarSettings.Base == BarBase.X);

            // The offset is 2% of the value-axis span and pushes a label just past the end of its
            // bar when labels are not centred.
            float offset;

            // isY holds when bars rise from the X axis, so the value is read from Y and the span
            // from the Y scale.
            if (isY)
                offset = (float)(pane.YAxis.Scale.Max - pane.YAxis.Scale.Min) * 0.02f;
            else
                offset = (float)(pane.XAxis.Scale.Max - pane.XAxis.Scale.Min) * 0.02f;

            // j is the curve's cluster position that BarCenterValue needs. It advances for every
            // curve in the list, not only for bars.
            int j = 0;

            // ValueHandler translates each point into its position, base and value according to
            // the pane's bar settings.
            ValueHandler valueHandler = new ValueHandler(pane, true);

            // iterate through the curves
            foreach (CurveItem curve in pane.CurveList)
            {
                BarItem bar = curve as BarItem;

                if (bar != null)
                {
                    // Get the point list for this curve
                    IPointList points = curve.Points;

                    // Iterate through each point in this curve
                    for (int i = 0; i < points.Count; i++)
                    {
                        // get the X, Base and Value axis values
                        double x, baseVal, valueVal;
                        valueHandler.GetValues(curve, i, out x, out baseVal, out valueVal);

                        // The X value is the centre of this bar within its cluster, so each label
                        // lines up over its own bar.
                        float xLeft = (float)valueHandler.BarCenterValue(bar, bar.GetBarWidth(pane), i, x, j);

                        // Get the text value for this bar
                        if (points[i].Y > 0)
                        {
                            string label;

                            // Only bars with a positive Y get a label. The label text is the
                            // value-axis coordinate, formatted with valueFormat.
                            if (isY)
                                label = points[i].Y.ToString(valueFormat);
                            else
                                label = points[i].X.ToString(valueFormat);

                            float yPos;

                            // A centred label sits halfway between the bar's base and its end;
                            // otherwise it sits the offset beyond the end.
                            if (isBarCenter)
                                yPos = (float)(valueVal + baseVal) / 2.0f;
                          else
                              yPos = (float)valueVal + offset;


                            // Create a text label from the Y data value
                            TextObj text ;

                            // For horizontal bars the two coordinates swap, and the label is
                            // turned 90 degrees below.
                            if (isY)
                                text = new TextObj(label, xLeft, yPos);
                            else
                                text = new TextObj( label, yPos, xLeft );

                            // Axis-scale coordinates keep each label attached to its bar when the
                            // axes rescale.
                            text.Location.CoordinateFrame = CoordType.AxisXYScale;
                            text.FontSpec.Size = 12f;
                            text.FontSpec.FontColor = Color.Black;
                            text.FontSpec.Angle = isY ? 0 : 90;
                            text.Location.AlignH = isBarCenter ? AlignH.Center : AlignH.Left;
                            text.Location.AlignV = AlignV.Center;
                            text.FontSpec.Border.IsVisible = false;
                            text.FontSpec.Fill.IsVisible = false;

                            // Add the TextObj to the pane.
                            pane.GraphObjList.Add(text);
                        }
                    }
                }
                j++;
            }
        }

        // choose the nearest line graph
        private void zed2_MouseClick(object sender, MouseEventArgs e)
        {
            // Without per-sample ring data there is nothing to plot, so the click is ignored.
            if (m_RingData == null)
                return;
            
            object select_item ;
            int idx;
            // idx is the index of the nearest point within the nearest object. For the ring curve,
            // that index is the zero-based ring number.
            using (Graphics graphics = this.CreateGraphics())
            {
                zed2.GraphPane.FindNearestObject(new PointF(e.X, e.Y), graphics, out select_item, out idx);
            }
            // Only hits on a line curve with an index from 0 to 21 count. Clicks on titles, axes
            // or empty space leave the selection unchanged.
            if (((select_item != null) && (select_item.GetType() == typeof(LineItem))) && ((idx >= 0) && (idx < Test.NumRings)))
            {
                 // Each click toggles the ring. A selected ring is removed and its point set to Z
                 // = 0 (blue); an unselected ring is added and set to Z = 2 (black). Either way,
                 // the chart is redrawn.
                 if (m_PlotRingList.Contains(idx))
                 {
                     m_PlotRingList.Remove(idx);
                     zed2.GraphPane.CurveList[0].Points[idx].Z = 0;
                     zed2.AxisChange();
                     zed2.Invalidate();
                 }
                 else
                 {
                     m_PlotRingList.Add(idx);
                     zed2.GraphPane.CurveList[0].Points[idx].Z = 2;
                     zed2.AxisChange();
                     zed2.Invalidate();
                 }
                 // If any ring remains selected, the time-series chart is rebuilt and brought
                 // forward. When the last ring is removed, the event-frequency chart is shown
                 // again.
                 if (m_PlotRingList.Count > 0)
                     {
                         PlotRingNoise(m_PlotRingList, m_RingData);
                         btnViewRings_Click(null,null);
                     }
                 else
                    btnViewEvents_Click(null,null);
                }

               }

        /// <summary>
        /// Shows the ring time-series chart in place of the event-frequency chart that shares its
        /// panel.
        /// </summary>
        private void btnViewRings_Click(object sender, EventArgs e)
              {
                  zed1.Visible = false;
                  zed3.Visible = true;
              }

              /// <summary>
              /// Shows the event-frequency chart again, hiding the ring time-series chart that
              /// shares its panel.
              /// </summary>
              private void btnViewEvents_Click(object sender, EventArgs e)
              {
                  zed1.Visible = true;
                  zed3.Visible = false;
              }

        private void PlotRingNoise(List<int> ring_data_index_list, float[,] ring_data)
        {
            // Dimension 0 of the data is the sample and dimension 1 is the ring. Every index in
            // the list must be below num_rings.
            int num_samples = ring_data.GetLength(0);
            int num_rings = ring_data.GetLength(1);

            GraphPane bp = zed3.GraphPane;

            bp.CurveList.Clear();
            bp.GraphObjList.Clear();
            bp.Chart.Fill = new Fill(Color.FromKnownColor(KnownColor.Control));


            // Set the titles and axis labels
            bp.Title.IsVisible = true;
            bp.Title.Text = "Electrometer Ring Noise";
            bp.XAxis.Title.IsVisible = true;
            bp.YAxis.Title.IsVisible = true;
            bp.YAxis.Title.Text = "RMS noise (fA)";
            bp.XAxis.Title.Text = "Time (Secs)";

            // set y value range.
            double y_max = 0;
            // y_min starts high and y_max starts at zero, so the first value read replaces both.
            // Over the loop they become the lowest and highest values across all selected rings.
            // The click handler only calls this with at least one ring selected.
            double y_min = 100000;

            PointPairList[] ppl_array = null;
            // One point list is built per selected ring, in the same order as the index list, so
            // the legend order follows the selection order.
            ppl_array = new PointPairList[ring_data_index_list.Count];
            for (int j = 0; j < ring_data_index_list.Count; j++)
                ppl_array[j] = new PointPairList();

            for (int i = 0; i < num_samples; i++)
            {
                // Each sample is placed 0.1 s after the previous one, so sample 25 plots at 2.5 s.
                double x = i * 0.1;
                for (int j = 0; j < ring_data_index_list.Count; j++)
                {
                    // find the ring data, from the ring data index list
                    int ring_idx = ring_data_index_list[j];
                    double y = ring_data[i, ring_idx];

                    if (y > y_max)
                        y_max = y;
                    if (y < y_min)
                        y_min = y;
                    ppl_array[j].Add(x, y);
                }
            }
            for (int i = 0; i < ring_data_index_list.Count; i++)
            {
                // Rings are named from 1, so zero-based index 3 appears as "Ring 4".
                string ring_text = "Ring " + (ring_data_index_list[i] + 1).ToString ();
                Color col;
				// Colours repeat every five curves. For a selection of [3, 7], "Ring 4" is red and
				// "Ring 8" is orange; a sixth ring would be red again.
				switch (i%5) {
				case 0 :    
					col = Color.Red;
					break;
                case 1:
                    col = Color.Orange;
                    break;
                case 2:
                    col = Color.Green;
					break;
				case 3:
					col = Color.Blue;
					break;
				case 4:
					col = Color.Violet;
					break;
				default:
					col = Color.Black;  
					break;
				}

				bp.AddCurve (ring_text, ppl_array [i], col, SymbolType.None);

            }
            bp.IsFontsScaled = true;
            bp.XAxis.MajorGrid.IsVisible = false;
            bp.XAxis.MinorGrid.IsVisible = false;
            bp.XAxis.MinorTic.IsAllTics = false;
            bp.XAxis.MinorTic.IsInside = false;
            bp.XAxis.MinorTic.IsOutside = false;
            bp.XAxis.MajorTic.IsBetweenLabels = false;
            bp.XAxis.MajorTic.IsInside = false;
            bp.XAxis.MajorTic.IsOutside = true;
            bp.XAxis.MajorTic.IsOpposite = false;
            bp.XAxis.Type = AxisType.Linear;
            bp.XAxis.Scale.FontSpec.Size = 12f;
            bp.XAxis.Scale.Align = AlignP.Inside;
            bp.XAxis.Scale.MinAuto = false;
            bp.XAxis.Scale.MaxAuto = false;
            bp.XAxis.Scale.Min = 0;
            // The X axis spans exactly the sampled time, num_samples × 0.1 seconds.
            bp.XAxis.Scale.Max = num_samples * 0.1d;
            
            bp.YAxis.Scale.FontSpec.Size = 12f;
            bp.YAxis.MinorGrid.IsVisible = false;
            bp.YAxis.MajorGrid.IsVisible = false;
            bp.YAxis.MajorGrid.IsZeroLine = false;
            bp.YAxis.MajorTic.IsInside = false;
            bp.YAxis.MajorTic.IsOpposite = false;
            bp.YAxis.MinorTic.IsOpposite = false;
            bp.YAxis.MinorTic.IsInside = false;
            bp.YAxis.MinorTic.IsOutside = false;
            bp.YAxis.MinorTic.IsAllTics = false;
            // yaxis specified values
            bp.YAxis.Scale.Min = y_min;
            bp.YAxis.Scale.Max = y_max;
            bp.YAxis.Scale.MajorStepAuto = true;
           
            bp.Chart.Fill = new Fill (  System.Drawing.SystemColors.Control);
            bp.Fill = new Fill(System.Drawing.SystemColors.Control);
            bp.Legend.Fill = new Fill(System.Drawing.SystemColors.Control);
            bp.Border.Color = System.Drawing.SystemColors.Control;
            bp.Legend.Border.Color = System.Drawing.SystemColors.Control;




            zed3.AxisChange();
            zed3.Invalidate();

        }

        protected override void Dispose(bool disposing)
        {
            // components holds the image list and any other container-owned parts, so it is
            // disposed only on an explicit dispose and only if it was created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. A vertical splitter puts the charts on the left and the two lists on
        /// the right. The chart side is split again into a top panel, where zed1 and zed3 overlap,
        /// and a bottom panel holding zed2. The toolbar sits above both, and zed2's MouseClick is
        /// wired to the ring-selection handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NoiseResultsForm));
            this.zed1 = new ZedGraph.ZedGraphControl();
            this.lvResults = new System.Windows.Forms.ListView();
            this.chRange = new System.Windows.Forms.ColumnHeader();
            this.chFrequency = new System.Windows.Forms.ColumnHeader();
            this.chLimit = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.zed2 = new ZedGraph.ZedGraphControl();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.lvTestSpec = new System.Windows.Forms.ListView();
            this.chProperty = new System.Windows.Forms.ColumnHeader();
            this.chValue = new System.Windows.Forms.ColumnHeader();
            this.zed3 = new ZedGraph.ZedGraphControl();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnViewEvents = new System.Windows.Forms.ToolStripButton();
            this.btnViewRings = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // zed1
            // 
            this.zed1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zed1.Location = new System.Drawing.Point(0, 0);
            this.zed1.Name = "zed1";
            this.zed1.ScrollGrace = 0D;
            this.zed1.ScrollMaxX = 0D;
            this.zed1.ScrollMaxY = 0D;
            this.zed1.ScrollMaxY2 = 0D;
            this.zed1.ScrollMinX = 0D;
            this.zed1.ScrollMinY = 0D;
            this.zed1.ScrollMinY2 = 0D;
            this.zed1.Size = new System.Drawing.Size(898, 340);
            this.zed1.TabIndex = 0;
            // 
            // lvResults
            // 
            this.lvResults.BackColor = System.Drawing.SystemColors.Window;
            this.lvResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chRange,
            this.chFrequency,
            this.chLimit});
            this.lvResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvResults.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvResults.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lvResults.FullRowSelect = true;
            this.lvResults.GridLines = true;
            this.lvResults.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvResults.HideSelection = false;
            this.lvResults.Location = new System.Drawing.Point(0, 189);
            this.lvResults.MultiSelect = false;
            this.lvResults.Name = "lvResults";
            this.lvResults.Size = new System.Drawing.Size(347, 501);
            this.lvResults.TabIndex = 2;
            this.lvResults.UseCompatibleStateImageBehavior = false;
            this.lvResults.View = System.Windows.Forms.View.Details;
            // 
            // chRange
            // 
            this.chRange.Text = "Range";
            this.chRange.Width = 175;
            // 
            // chFrequency
            // 
            this.chFrequency.Text = "Frequency";
            this.chFrequency.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // chLimit
            // 
            this.chLimit.Text = "Limit";
            this.chLimit.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Tick_32.png");
            this.imageList1.Images.SetKeyName(1, "Delete-32.png");
            this.imageList1.Images.SetKeyName(2, "Active-32.png");
            this.imageList1.Images.SetKeyName(3, "Box-green-32.png");
            this.imageList1.Images.SetKeyName(4, "Box-red-32.png");
            this.imageList1.Images.SetKeyName(5, "Box-yellow-32.png");
            this.imageList1.Images.SetKeyName(6, "Box-grey-32.png");
            this.imageList1.Images.SetKeyName(7, "Box-blue-32.png");
            // 
            // zed2
            // 
            this.zed2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zed2.Location = new System.Drawing.Point(0, 0);
            this.zed2.Name = "zed2";
            this.zed2.ScrollGrace = 0D;
            this.zed2.ScrollMaxX = 0D;
            this.zed2.ScrollMaxY = 0D;
            this.zed2.ScrollMaxY2 = 0D;
            this.zed2.ScrollMinX = 0D;
            this.zed2.ScrollMinY = 0D;
            this.zed2.ScrollMinY2 = 0D;
            this.zed2.Size = new System.Drawing.Size(898, 346);
            this.zed2.TabIndex = 3;
            this.zed2.MouseClick += new System.Windows.Forms.MouseEventHandler(this.zed2_MouseClick);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 25);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.lvResults);
            this.splitContainer1.Panel2.Controls.Add(this.lvTestSpec);
            this.splitContainer1.Size = new System.Drawing.Size(1249, 690);
            this.splitContainer1.SplitterDistance = 898;
            this.splitContainer1.TabIndex = 4;
            // 
            // splitContainer2
            // 
            this.splitContainer2.BackColor = System.Drawing.SystemColors.ControlDark;
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.zed1);
            this.splitContainer2.Panel1.Controls.Add(this.zed3);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.zed2);
            this.splitContainer2.Size = new System.Drawing.Size(898, 690);
            this.splitContainer2.SplitterDistance = 340;
            this.splitContainer2.TabIndex = 0;
            // 
            // lvTestSpec
            // 
            this.lvTestSpec.BackColor = System.Drawing.SystemColors.Window;
            this.lvTestSpec.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chProperty,
            this.chValue});
            this.lvTestSpec.Dock = System.Windows.Forms.DockStyle.Top;
            this.lvTestSpec.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvTestSpec.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lvTestSpec.FullRowSelect = true;
            this.lvTestSpec.GridLines = true;
            this.lvTestSpec.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvTestSpec.HideSelection = false;
            this.lvTestSpec.Location = new System.Drawing.Point(0, 0);
            this.lvTestSpec.MultiSelect = false;
            this.lvTestSpec.Name = "lvTestSpec";
            this.lvTestSpec.Size = new System.Drawing.Size(347, 189);
            this.lvTestSpec.TabIndex = 3;
            this.lvTestSpec.UseCompatibleStateImageBehavior = false;
            this.lvTestSpec.View = System.Windows.Forms.View.Details;
            // 
            // chProperty
            // 
            this.chProperty.Text = "Property";
            this.chProperty.Width = 175;
            // 
            // chValue
            // 
            this.chValue.Text = "Value";
            this.chValue.Width = 167;
            // 
            // zed3
            // 
            this.zed3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zed3.Location = new System.Drawing.Point(0, 0);
            this.zed3.Name = "zed3";
            this.zed3.ScrollGrace = 0D;
            this.zed3.ScrollMaxX = 0D;
            this.zed3.ScrollMaxY = 0D;
            this.zed3.ScrollMaxY2 = 0D;
            this.zed3.ScrollMinX = 0D;
            this.zed3.ScrollMinY = 0D;
            this.zed3.ScrollMinY2 = 0D;
            this.zed3.Size = new System.Drawing.Size(898, 340);
            this.zed3.TabIndex = 1;
            // 
            // toolStrip2
            // 
            this.toolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnViewRings,
            this.btnViewEvents});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(1249, 25);
            this.toolStrip2.TabIndex = 5;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnViewEvents
            // 
            this.btnViewEvents.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnViewEvents.Image = ((System.Drawing.Image)(resources.GetObject("btnViewEvents.Image")));
            this.btnViewEvents.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnViewEvents.Name = "btnViewEvents";
            this.btnViewEvents.Size = new System.Drawing.Size(73, 22);
            this.btnViewEvents.Text = "View events";
            this.btnViewEvents.Click += new System.EventHandler(this.btnViewEvents_Click);
            // 
            // btnViewRings
            // 
            this.btnViewRings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnViewRings.Image = ((System.Drawing.Image)(resources.GetObject("btnViewRings.Image")));
            this.btnViewRings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnViewRings.Name = "btnViewRings";
            this.btnViewRings.Size = new System.Drawing.Size(65, 22);
            this.btnViewRings.Text = "View rings";
            this.btnViewRings.Click += new System.EventHandler(this.btnViewRings_Click);
            // 
            // NoiseResultsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1249, 715);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "NoiseResultsForm";
            this.Text = "NoiseResults";
            this.Load += new System.EventHandler(this.NoiseResultsForm_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Each value matches the index of the image keyed under the same picture in imageList1, so
        /// a value can be used directly as an image index.
        /// </summary>
        private enum eImage : int
        {
            /// <summary>
            /// -1 stands for no image, since it lies outside the image list's indices.
            /// </summary>
            IMG_NONE = -1,
            IMG_TICK = 0,
            IMG_DELETE = 1,
            IMG_ACTIVE = 2,
            IMG_GREEN = 3,
            IMG_RED = 4,
            IMG_YELLOW = 5,
            IMG_GREY = 6,
            IMG_BLUE = 7,
        }

    }


}
