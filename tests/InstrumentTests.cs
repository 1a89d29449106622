using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DmsDiagnostic.Stubs;
using Xunit;

namespace DmsDiagnostic.Tests
{
    /// <summary>
    /// The jobs that need the instrument, against the stand-in started in-process on a free
    /// port. These are slow because of the code's own waits (100 samples take 10 s).
    /// </summary>
    public class InstrumentTests : IDisposable
    {
        private Dms500Stub m_Stub;
        private string m_LogFolder;
        private Form1 m_Form1;
        private DMS500 m_Dms500;
        private string m_LogPath;

        private void StartStub(bool engineers_mode = true, float leak = 0, int warmup_secs = 0)
        {
            m_LogFolder = FormsHelper.NewFolder();
            m_Stub = new Dms500Stub(0, m_LogFolder, engineers_mode, leak, warmup_secs);
            m_Stub.Start();
            StateRetriever.SaveState(StateRetriever.SettingsPath, new DmsDiagnosticState { ipPort = m_Stub.Port });
            Globals.PopupParams = new CPopupParams();
        }

        public void Dispose()
        {
            if (m_Form1 != null) m_Form1.Close();
            if (m_Dms500 != null)
            {
                m_Dms500.Disconnect();
                Globals.PopupMutex.ReleaseMutex();
            }
            if (m_Stub != null) m_Stub.Stop();
        }

        #region Through Form1, as the user starts it

        private void StartForm1(bool engineers_mode = true, int warmup_secs = 0)
        {
            StartStub(engineers_mode, 0, warmup_secs);
            m_Form1 = new Form1();
            m_Form1.Show();
        }

        private T Find<T>(string name) where T : Control
        {
            return FormsHelper.Find<T>(m_Form1, name);
        }

        private ToolStripItem ToolButton(string name)
        {
            return Find<ToolStrip>("toolStrip1").Items[name];
        }

        private string Status(string row)
        {
            return Find<ListView>("lvState").Items.Cast<ListViewItem>().First(item => item.Text == row).SubItems[1].Text;
        }

        [Fact]
        public void StartUp_InitialisesWithEngineersMode_ThenManualAndRemoteControlSwitch()
        {
            StartForm1();

            Assert.True(FormsHelper.WaitFor(() => ToolButton("tsbManualCtrl").Enabled, 60, false));
            Assert.True(Find<ListView>("lvTestSelect").Enabled);
            Assert.True(FormsHelper.WaitFor(() => Status("Serial number") == Dms500Stub.SerialNumber && Status("Control") == "Remote", 5, false));

            ToolButton("tsbManualCtrl").PerformClick();
            Assert.True(FormsHelper.WaitFor(() => Status("Control") == "Manual", 5, false));
            Assert.True(ToolButton("tsbRemoteCtrl").Enabled);

            ToolButton("tsbRemoteCtrl").PerformClick();
            Assert.True(FormsHelper.WaitFor(() => Status("Control") == "Remote", 5, false));
            Assert.True(ToolButton("tsbManualCtrl").Enabled);
        }

        [Fact]
        public void StartUp_WithoutEngineersMode_DropsToManualControl_AndShowsTheSetpointsPopup()
        {
            StartForm1(false);
            CPopupMessage popup = Find<CPopupMessage>("cPopupMessage1");

            Assert.True(FormsHelper.WaitFor(() => popup.Visible, 60, false));
            Assert.StartsWith("Engineer's Mode is not selected", FormsHelper.Find<Label>(popup, "lblMessage").Text);
            Assert.True(FormsHelper.WaitFor(() => Status("Control") == "Manual", 5, false));

            FormsHelper.ClickButton1(popup);
            Assert.False(popup.Visible);
            Assert.True(ToolButton("tsbRemoteCtrl").Enabled);
        }

        [Fact]
        public void RemoteControl_ReRunningTheInitialisation_KeepsStartTestOffUntilItCompletes()
        {
            // The first initialisation meets the instrument's warm-up and aborts.
            StartForm1(true, 3);
            ListView tests = Find<ListView>("lvTestSelect");
            Assert.True(FormsHelper.WaitFor(() => tests.Enabled, 60, false));
            tests.Items[Constants.TestType_HslLeak].Selected = true;
            Assert.True(FormsHelper.WaitFor(() => ToolButton("tsbTestStart").Enabled, 20, false));
            ToolButton("tsbManualCtrl").PerformClick();
            Assert.True(FormsHelper.WaitFor(() => Status("DMS state") == "Manual", 5, false));

            // The instrument is ready again while the initialisation still runs.
            ToolButton("tsbRemoteCtrl").PerformClick();
            TextBox messages = Find<TextBox>("txtMessages");
            bool started_too_soon = false;
            Assert.True(FormsHelper.WaitFor(() =>
            {
                bool done = messages.Text.Contains("Test completed successfully.");
                started_too_soon |= !done && ToolButton("tsbTestStart").Enabled;
                return done;
            }, 60, false));
            Assert.False(started_too_soon);
            Assert.True(ToolButton("tsbTestStart").Enabled);
        }

        [Fact]
        public void RemoteControl_BeforeInitialisation_WithTheInstrumentGone_ReportsTheFailure()
        {
            StartForm1(true, 3);
            Assert.True(FormsHelper.WaitFor(() => ToolButton("tsbManualCtrl").Enabled, 60, false));
            m_Stub.Stop();
            Assert.True(FormsHelper.WaitFor(() => Status("Ethernet comms") == " - ", 10, false));
            ToolButton("tsbManualCtrl").PerformClick();

            ToolButton("tsbRemoteCtrl").PerformClick();
            Assert.True(FormsHelper.WaitFor(() => Find<TextBox>("txtMessages").Text.Contains("Can't set DMS to remote."), 10, false));
            Assert.True(ToolButton("tsbRemoteCtrl").Enabled);
        }

        [Fact]
        public void FirstDilutionAccuracy_RunFromTheList_TurnsGreen_AndLeavesItsDiagBesideTheDme()
        {
            StartForm1();
            ListView tests = Find<ListView>("lvTestSelect");
            Assert.True(FormsHelper.WaitFor(() => tests.Enabled, 60, false));
            tests.Items[Constants.TestType_FirstDil_Accuracy].Selected = true;
            Assert.True(FormsHelper.WaitFor(() => ToolButton("tsbTestStart").Enabled, 20, false));

            ToolButton("tsbTestStart").PerformClick();
            CPopupMessage popup = Find<CPopupMessage>("cPopupMessage1");
            Assert.True(FormsHelper.WaitFor(() => popup.Visible, 60, false));
            FormsHelper.ClickButton1(popup);
            Assert.True(FormsHelper.WaitFor(() => tests.Items[0].ImageIndex != 2, 400, false));

            Assert.Equal(3, tests.Items[0].ImageIndex);
            Assert.Contains("Sample flow test passed", Find<TextBox>("txtMessages").Text);
            string diag = Assert.Single(Directory.GetFiles(m_LogFolder, "*.diag"));
            Assert.True(File.Exists(Path.ChangeExtension(diag, ".dme")));
        }

        #endregion

        #region Through DMS500 and TestFactory, as Form1 joins them

        private void Connect(bool engineers_mode = true, float leak = 0)
        {
            StartStub(engineers_mode, leak);
            Globals.PopupMutex.WaitOne();
            m_Dms500 = new DMS500();
            m_Dms500.Connect("127.0.0.1", m_Stub.Port, false);
            // Form1 waits 250 ms before it looks: by then the first queries have been answered.
            Assert.True(FormsHelper.WaitFor(() => m_Dms500.IsConnected && m_Dms500.AkQueryPrimaryDiluter.Datums.Count == 3, 5));
            // As at start-up: the tests may start once initialisation has completed and the DMS is ready.
            bool? initialised = null;
            InitialisationTest initialisation = new InitialisationTest(m_Dms500);
            initialisation.TestCompleted += success => initialised = success;
            initialisation.Start();
            Assert.True(FormsHelper.WaitFor(() => initialised == true && m_Dms500.IsReady, 30));
        }

        /// <summary>
        /// Runs the test to its end, answering each popup with button 1 by the steps of
        /// Form1.PopupMessageClickHandler; stop, when given, is checked first at each turn.
        /// </summary>
        private bool? Run(Test test, Func<bool> stop = null)
        {
            bool? result = null;
            test.TestCompleted += success => result = success;
            test.UpdateLogPath += log_path => m_LogPath = log_path.Trim();
            test.Start();
            FormsHelper.WaitFor(() =>
            {
                if (stop != null && stop())
                {
                    test.Stop();
                    stop = null;
                }
                if (Globals.PopupParams.PopupShow)
                {
                    Globals.PopupParams.PopupOkClicked = true;
                    Globals.PopupParams.PopupShow = false;
                    Globals.PopupMutex.ReleaseMutex();
                    Thread.Sleep(250);
                    Globals.PopupMutex.WaitOne();
                }
                return result != null;
            }, 600);
            return result;
        }

        [Theory]
        [InlineData(0f, true)]
        [InlineData(0.2f, false)]
        public void HslLeakTest_PassesOnlyWithinTheLeakTolerance(float leak, bool passes)
        {
            Connect(true, leak);

            Assert.Equal(passes, Run(TestFactory.CreateTest(Constants.TestType_HslLeak, m_Dms500)));
            Assert.True(FormsHelper.Posted(passes ? "HSL leak test passed" : "HSL leak test failed"));
        }

        [Fact]
        public void FirstDilutionCalibration_RampsTheFlowUpAndDown_AndPasses()
        {
            Connect();

            Assert.Equal(true, Run(TestFactory.CreateTest(Constants.TestType_FirstDil_Calibration, m_Dms500)));
            Assert.True(FormsHelper.Posted("Leak check passed"));
            // The ramp's own log reached 10 lpm.
            float top = File.ReadAllLines(m_LogPath).Skip(1).Max(row => float.Parse(row.Split('\t')[50], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(10f, top, 1);
        }

        [Fact]
        public void Commands_ReachTheModesTheyAskFor_AndAFractionalFlowUnderACommaLocale()
        {
            Connect();

            m_Dms500.Dry();
            Assert.Equal(AkDeviceState.eMode.Dry, m_Dms500.AkQueryDeviceState.mode);
            m_Dms500.Standby();
            Assert.Equal(AkDeviceState.eMode.StandbyPause, m_Dms500.AkQueryDeviceState.mode);

            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                m_Dms500.SetPrimaryDilution(6.35f, 1, 1);
            }
            finally
            {
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
            }
            Assert.Equal("6.35", m_Dms500.AkQueryPrimaryDiluter.Datums[0]);
        }

        [Fact]
        public void Acknowledgement_ANormalReplyAfterAnErrorReply_ClearsTheError()
        {
            AkDeviceState state = new AkDeviceState();
            state.interpretAcknowledgement("\u0002 ASTZ 0 K0 OF\u0003");
            Assert.True(state.IsOffline);

            state.interpretAcknowledgement("\u0002 ASTZ 0 S1 G0 M0 L0 W0\u0003");
            Assert.Equal(CAkCommand.eErrorReason.NONE, state.ErrorReason);
        }

        [Fact]
        public void StopTest_EndsARunningTestWithFailure()
        {
            Connect();

            Assert.Equal(false, Run(TestFactory.CreateTest(Constants.TestType_HslLeak, m_Dms500), () => FormsHelper.Posted("Measuring HSL flow in none mode")));
            Assert.True(FormsHelper.Posted("Aborting test."));
            Assert.True(FormsHelper.Posted("Test aborted."));
        }

        #endregion
    }
}
