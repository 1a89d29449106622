/*
 * Checks that clicking a point on the ring-noise chart zed2 replaces the event chart zed1 with
 * that ring's time series in zed3, and that a second click on the same point switches back.
 * ClickPoint turns a point's scale position into pixels and raises the control's click through
 * reflection. ShowsRed then confirms from a screen capture that the time series was actually
 * drawn, not just made visible.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZedGraph;

namespace DmsDiagnostic.Tests
{
    public class NoiseResultsFormTests
    {
        static void ClickPoint(ZedGraphControl zed, int point)
        {
            // The ring axis is ordinal: the point at index i stands at i + 1 on the scale.
            PointF at = zed.GraphPane.GeneralTransform(point + 1, zed.GraphPane.CurveList[0].Points[point].Y, CoordType.AxisXYScale);
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, (int)at.X, (int)at.Y, 0);
            // OnMouseClick is protected, so it is invoked through reflection; this delivers the
            // click without moving the real mouse.
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(zed, new object[] { click });
        }

        /// <summary>
        /// Whether the part of the control that is on the screen shows any red, the colour of the
        /// first ring's curve.
        /// </summary>
        static bool ShowsRed(Control control)
        {
            // Clipping to the primary screen keeps the capture to pixels that are actually on the
            // screen.
            Rectangle area = Rectangle.Intersect(control.RectangleToScreen(control.ClientRectangle), Screen.PrimaryScreen.Bounds);
            using (Bitmap shot = new Bitmap(area.Width, area.Height))
            {
                using (Graphics g = Graphics.FromImage(shot)) g.CopyFromScreen(area.Location, Point.Empty, area.Size);
                for (int x = 0; x < shot.Width; x++)
                    for (int y = 0; y < shot.Height; y++)
                    {
                        Color c = shot.GetPixel(x, y);
                        // Any strongly red pixel counts, not only exact Color.Red, so shaded
                        // pixels of the curve still match.
                        if (c.R > 200 && c.G < 80 && c.B < 80) return true;
                    }
            }
            return false;
        }

        [Fact]
        public void ClickingARingPoint_DrawsItsTimeSeriesInPlaceOfTheEventChart()
        {
            FormsHelper.NewFolder();
            float[,] ring_data = new float[50, 22];
            for (int i = 0; i < 50; i++)
                for (int ring = 0; ring < 22; ring++) ring_data[i, ring] = ring + (i % 2);
            NoiseResultsState state = new NoiseResultsState
            {
                NumberOfDMESamples = 50, NoiseCumulativePoints = new int[22], CumulativeCount = new int[23],
                NoiseLimitPoints = new float[23], RawRingNoise = new float[22],
            };
            NoiseResultsForm form = new NoiseResultsForm();
            form.setRingData(ring_data);
            form.DrawFrequency(state.NoiseCumulativePoints, state.CumulativeCount, state.NoiseLimitPoints, state.NumberOfDMESamples);
            form.DrawRingNoise(state.RawRingNoise, state.RmsNoiseThreshold, false);
            form.ShowSpecification(state, "stored.dmn");
            ZedGraphControl zed1 = FormsHelper.Find<ZedGraphControl>(form, "zed1");
            ZedGraphControl zed2 = FormsHelper.Find<ZedGraphControl>(form, "zed2");
            ZedGraphControl zed3 = FormsHelper.Find<ZedGraphControl>(form, "zed3");
            form.Show();
            try
            {
                Assert.True(zed1.Visible);
                Assert.False(zed3.Visible);

                // Index 9 is the tenth ring, which is why the curve label is Ring 10.
                ClickPoint(zed2, 9);

                // This polls until red pixels appear on screen, rather than checking once straight
                // after the click.
                Assert.True(FormsHelper.WaitFor(() => ShowsRed(zed3), 5));
                Assert.False(zed1.Visible);
                Assert.Equal("Ring 10", zed3.GraphPane.CurveList[0].Label.Text);

                ClickPoint(zed2, 9);

                Assert.False(zed3.Visible);
                Assert.True(zed1.Visible);
            }
            finally
            {
                form.Close();
            }
        }
    }
}
