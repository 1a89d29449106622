/*
 * Main window of the tool: it connects a DMS500 at start-up, runs an initialisation test, then
 * lets the user switch between remote and manual control, run one test chosen from a list, or
 * analyse noise in a recorded file. A one-second UI timer does the polling. It refreshes the
 * status list from the DMS500 object, shows any popup a test has requested through
 * Globals.PopupParams, and writes queued messages to the text box and a diagnostics file. Tests
 * report back through TestCompleted and UpdateLogPath, which re-enable the toolbar and rename the
 * diagnostics file. The UI thread holds Globals.PopupMutex for the form's life and lets it go only
 * briefly when a popup is answered.
 */
namespace DmsDiagnostic
{
	using Microsoft.VisualBasic;
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Reflection;
	using System.Threading;
	using System.Windows.Forms;
	using ZedGraph;

	public class Form1 : Form
	{
		/// <summary>
		/// Set from the success flag of the last completed test when engineer's mode was found
		/// selected; until true, Remote Control restarts the current test instead of switching
		/// control.
		/// </summary>
		private bool m_AppInitialised;
		private IContainer components;
		private System.Windows.Forms.Timer timer1;
		private ToolTip ttpReconnect;
		private ImageList imageList1;
		/// <summary>
		/// Diagnostics log beside the executable; WriteMessage creates and appends it, and
		/// TestCompleted moves it away, so each completed run starts a fresh file.
		/// </summary>
		private string m_DiagnosticsFile;
		/// <summary>
		/// Log path the running test reports through UpdateLogPath; cleared when a test starts and
		/// used to name the .diag file.
		/// </summary>
		private string m_DmsLogFile;
		private DMS500 m_DMS500 = new DMS500();
		/// <summary>
		/// Window size with the status panel shown; m_CollapsedSize is narrower by the panel's
		/// width and has the same height.
		/// </summary>
		private Size m_FullSize = new Size(1160, 520);
		/// <summary>
		/// Test currently owning the UI; the constructor always sets one, so later calls to
		/// WorkerThreadIsRunning and ProgressPercent have an object to ask.
		/// </summary>
		private Test m_TheTest;
		private TextBox txtMessages;
		private SplitContainer splitContainer1;
		private ListView lvTestSelect;
		private ColumnHeader columnHeader2;
		private Size m_CollapsedSize = new Size(895, 520);
		private StatusStrip statusStrip1;
		private ToolStrip toolStrip1;
		private ToolStripButton tsbManualCtrl;
		private ToolStripButton tsbRemoteCtrl;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton tsbTestStart;
		private ToolStripButton tsbTestStop;
		private ToolStripButton tsbClearMessages;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton tsbSettings;
		private ToolStripStatusLabel tssDmsLogPath;
		private ToolStripStatusLabel tssCommsDiagnostics;
		private SplitContainer splitContainer2;
		private ListView lvState;
		private ColumnHeader chState;
		private ColumnHeader chValue;
		private ToolStripButton tsbViewStateRed;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripButton tsbViewStateGreen;
		private ToolStripButton tsbOpenFile;
		private ToolStripProgressBar tsProgressBar;
		/// <summary>
		/// Static so the ready edge is tracked across ticks; a change from not ready to ready
		/// re-checks whether Start Test may be enabled.
		/// </summary>
		private static bool m_PreviousReadyState = false;
		private CPopupMessage cPopupMessage1;

		/// <summary>
		/// Values follow the order of keys in imageList1.
		/// </summary>
		private enum eImage
		{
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

		public Form1()
		{
			this.InitializeComponent();
			// The UI thread takes the popup mutex here and keeps it; PopupMessageClickHandler
			// releases it only for a short window, and closing releases it for good.
			Globals.PopupMutex.WaitOne();
			this.cPopupMessage1.PopupButtonClicked += new PopupMessageClickEvent(this.PopupMessageClickHandler);

			DmsDiagnosticState state = (DmsDiagnosticState)StateRetriever.GetState(StateRetriever.SettingsPath, typeof(DmsDiagnosticState));
			this.splitContainer2.Panel1Collapsed = !state.showStatusPanel;
			if (state.showStatusPanel)
			{
				this.Size = this.m_FullSize;
			}
			else
			{
				this.Size = this.m_CollapsedSize;
			}

			Globals.Verbose = state.Verbose;
			this.m_DMS500.Connect(state.ipAddress, state.ipPort, state.debugComms);
			this.txtMessages.Clear();
			this.lvTestSelect.Items.Clear();
			int index = 0;
			// List position is the index later passed to TestFactory.CreateTest, so the list must
			// keep the order of TestNames and must not be sorted.
			foreach (string test_name in TestFactory.TestNames)
			{
				this.lvTestSelect.Items.Add(test_name);
				this.lvTestSelect.Items[index].ImageIndex = (int)eImage.IMG_NONE;
				index++;
			}
			this.columnHeader2.Width = this.lvTestSelect.Width - 4;

			// Rows are added in a fixed order that timer1_Tick walks with a running index; adding,
			// removing or reordering a row here must be matched there.
			this.lvState.Items.Clear();
			index = 0;
			this.lvState.Items.Add("Ethernet comms");
			this.lvState.Items[index].SubItems.Add(" - ");
			this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
			this.lvState.Items.Add("Control");
			this.lvState.Items[index].SubItems.Add(" - ");
			this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
			this.lvState.Items.Add("DMS state");
			this.lvState.Items[index].SubItems.Add(" - ");
			this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
			this.lvState.Items.Add("Instrument control");
			this.lvState.Items[index].SubItems.Add(" - ");
			this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
			this.lvState.Items.Add("Serial number");
			this.lvState.Items[index].SubItems.Add(" -");
			this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
			this.lvState.Items.Add("Engineer's mode");
			this.lvState.Items[index].SubItems.Add(" - ");
			this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
			this.lvState.Items.Add("Warmup secs");
			this.lvState.Items[index].SubItems.Add(" - ");
			this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
			this.lvState.Items.Add("Sample flow select");
			this.lvState.Items[index].SubItems.Add(" - ");
			this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_GREY;
			this.lvState.Items.Add("Logging");
			this.lvState.Items[index].SubItems.Add(" - ");
			this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_GREY;

			this.lvState.Items.Add("1st Dil flow setpoint");
			this.lvState.Items[index].SubItems.Add(" - ");
			// Text coloured like the list's Control background is effectively hidden until a test
			// thread is running and timer1_Tick fills these three flow rows.
			this.lvState.Items[index].ForeColor = Color.FromKnownColor(KnownColor.Control);
			this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_NONE;
			this.lvState.Items.Add("1st Dil flow measurement");
			this.lvState.Items[index].SubItems.Add(" - ");
			this.lvState.Items[index].ForeColor = Color.FromKnownColor(KnownColor.Control);
			this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_NONE;
			this.lvState.Items.Add("Sample flow measurement");
			this.lvState.Items[index].SubItems.Add(" - ");
			this.lvState.Items[index].ForeColor = Color.FromKnownColor(KnownColor.Control);
			this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_NONE;
			this.chState.Width = 175;
			this.chValue.Width = (this.lvState.Width - this.chState.Width) - 4;

			this.tsbManualCtrl.Enabled = false;
			this.tsbRemoteCtrl.Enabled = false;
			this.tsbTestStart.Enabled = false;
			this.tsbTestStop.Enabled = false;
			this.tsbClearMessages.Enabled = false;
			this.tsbSettings.Enabled = true;
			this.lvTestSelect.Enabled = false;
			this.lvTestSelect.ForeColor = Color.DarkGray;

			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(executingAssembly.Location);
			string version = versionInfo.FileVersion;
			this.Text = "DMS500 Tests (Version " + version + ")";

			string directoryName = Path.GetDirectoryName(Application.ExecutablePath);
			this.m_DiagnosticsFile = directoryName + @"\DiagnosticsLog.txt";
			// The start-up test reports only through TestCompleted; it does not hook
			// UpdateLogPath.
			this.m_TheTest = new InitialisationTest(this.m_DMS500);
			this.m_TheTest.TestCompleted += new TestCompletedEvent(this.TestCompleted);

			this.cPopupMessage1.Visible = false;
			this.cPopupMessage1.SendToBack();
			this.txtMessages.Visible = true;

			// Polls the connection every 250 ms for at most 11 checks (counter reaches 11 > 10),
			// about 2.75 s on the UI thread; if no connection comes up, no test starts and the
			// user must press Remote Control.
			int attempts = 10;
			int counter = 0;
			do
			{
				Thread.Sleep(250);
				if (this.m_DMS500.IsConnected)
				{
					this.m_TheTest.Start();
					break;
				}
				counter++;
				if (counter > attempts)
				{
					return;
				}
			}
			while (!this.m_DMS500.IsConnected);
		}

		/// <summary>
		/// Copies the user's entries into Globals.PopupParams before clearing PopupShow, so a
		/// waiting thread sees the values once it gets the mutex.
		/// </summary>
		public void PopupMessageClickHandler(bool ok_was_clicked)
		{
			this.cPopupMessage1.Visible = false;
			this.cPopupMessage1.SendToBack();
			this.txtMessages.Visible = true;

			Globals.PopupParams.NumericValue1 = this.cPopupMessage1.numericValue1;
			Globals.PopupParams.NumericValue2 = this.cPopupMessage1.numericValue2;
			Globals.PopupParams.PopupOkClicked = ok_was_clicked;

			Globals.PopupParams.PopupShow = false;
			// The mutex is released and retaken on the UI thread because a Mutex must be released
			// by the thread that owns it; the 250 ms sleep is the only window in which another
			// thread can take it.
			Globals.PopupMutex.ReleaseMutex();
			Thread.Sleep(250);     //  give the worker thread a chance to re-lock the mutex
			Globals.PopupMutex.WaitOne();
			// Re-enables the toolbar that ShowPopupMessage disabled, so no control change or test
			// start can happen while a popup is open.
			this.toolStrip1.Enabled = true;
		}

		/// <summary>
		/// Replaces the message box with the popup in the same panel; it is called from timer1_Tick
		/// when PopupShow is set and the popup is not already visible.
		/// </summary>
		public void ShowPopupMessage(CPopupParams pars)
		{
			this.toolStrip1.Enabled = false;

			this.cPopupMessage1.setText(pars.PopupMessageText);
			this.cPopupMessage1.setButtons(pars.PopupButton1Text, pars.PopupButton2Text);
			this.cPopupMessage1.setPicture(pars.PopupPicture);
			this.cPopupMessage1.setNumericEntry1(pars.NumericText1, pars.NumericValue1);
			this.cPopupMessage1.setNumericEntry2(pars.NumericText2, pars.NumericValue2);
			this.cPopupMessage1.Visible = true;
			this.txtMessages.Visible = false;
			this.txtMessages.SendToBack();
		}

		private void tsbRemoteCtrl_Click(object sender, EventArgs e)
		{
			// Before a successful initialisation, the button re-runs the current (start-up) test;
			// a second press while that worker is running is only logged.
			if (!this.m_AppInitialised)
			{
				if (!this.m_TheTest.WorkerThreadIsRunning)
				{
					this.m_TheTest.Start();
				}
				else
				{
					Globals.postMessage("Remote control request ignored...still trying to establish remote control following a previous request.", 1, false);
				}
			}
			else
			{
				this.tsbRemoteCtrl.Enabled = false;
				this.tsbManualCtrl.Enabled = true;
				this.m_DMS500.SetToRemote();
				// Start Test needs both a selected test and a ready instrument; timer1_Tick and
				// lvTestSelect_SelectedIndexChanged apply the same rule.
				this.tsbTestStart.Enabled = (this.lvTestSelect.SelectedIndices.Count > 0) && this.m_DMS500.IsReady;
				this.tsbTestStop.Enabled = true;
				this.tsbClearMessages.Enabled = true;
				this.tsbSettings.Enabled = true;
				this.lvTestSelect.Enabled = true;
				this.lvTestSelect.ForeColor = Color.Black;
			}
		}

		private void tsbViewState_Click(object sender, EventArgs e)
		{
			// A collapsed panel means the click should show it, and an open panel means hide it.
			bool visible = this.splitContainer2.Panel1Collapsed;
			this.ShowStatusPanel(visible);
		}

		private void tsbManualCtrl_Click(object sender, EventArgs e)
		{
			this.tsbRemoteCtrl.Enabled = true;
			this.tsbManualCtrl.Enabled = false;
			this.m_DMS500.SetToManual();
			this.tsbTestStart.Enabled = false;
			this.tsbTestStop.Enabled = false;
			this.tsbClearMessages.Enabled = true;
			this.tsbSettings.Enabled = true;
			this.lvTestSelect.Enabled = false;

			this.lvTestSelect.ForeColor = Color.DarkGray;
		}

		/// <summary>
		/// Empty strings are skipped. Each message reopens the diagnostics file in append mode,
		/// which creates it if TestCompleted has just moved it away.
		/// </summary>
		private void WriteMessage(string message)
		{
			if (message.Length > 0)
			{
				this.txtMessages.AppendText(message);
				StreamWriter writer = new StreamWriter(this.m_DiagnosticsFile, true);
				writer.Write(message);
				writer.Flush();
				writer.Close();
			}
		}

		/// <summary>
		/// Runs every 1000 ms on the UI thread. alarming ends true if any monitored condition is red,
		/// which selects the red or green status button; exceptions inside the update are
		/// discarded, and the finally block still drains the message queue.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			if (Globals.PopupParams.PopupShow && !this.cPopupMessage1.Visible)
			{
				this.ShowPopupMessage(Globals.PopupParams);
			}

			bool alarming = false;
			this.lvState.BeginUpdate();
			try
			{
				int index = 0;
				if (this.m_DMS500.IsConnected)
				{
					this.lvState.Items[index].SubItems[1].Text = "Connected";
					this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_GREEN;
					if (this.m_DMS500.IsOnline)
					{
						this.lvState.Items[index].SubItems[1].Text = "Remote";
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_GREEN;
					}
					else
					{
						alarming = true;
						this.lvState.Items[index].SubItems[1].Text = "Manual";
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
					}

					// Reaching here means connected, so the rows from here on are filled in the
					// order the constructor created them.
					this.lvState.Items[index].SubItems[1].Text = this.m_DMS500.State;
					if (this.m_DMS500.IsReady)
					{
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_GREEN;
						if (!m_PreviousReadyState && !m_TheTest.WorkerThreadIsRunning)
						{
							// Called with nulls only to recompute the Start Test button on the
							// edge where the instrument becomes ready; a running test keeps its
							// buttons until TestCompleted.
							this.lvTestSelect_SelectedIndexChanged(null, null);
						}
						m_PreviousReadyState = true;
					}
					else
					{
						alarming = true;
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
						m_PreviousReadyState = false;
					}

					this.lvState.Items[index].SubItems[1].Text = this.m_DMS500.AkQueryDeviceState.mode.ToString();
					if (this.m_DMS500.AkQueryDeviceState.mode == AkDeviceState.eMode.On)
					{
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_GREEN;
					}
					else
					{
						alarming = true;
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
					}

					if (this.m_DMS500.DmsSerialNumber == null)
					{
						alarming = true;
						this.lvState.Items[index].SubItems[1].Text = " - ";
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
					}
					else
					{
						this.lvState.Items[index].SubItems[1].Text = this.m_DMS500.DmsSerialNumber;
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_GREEN;
					}

					this.lvState.Items[index].SubItems[1].Text = this.m_DMS500.EngineersModeSelected.ToString();
					if (!this.m_DMS500.EngineersModeSelected)
					{
						alarming = true;
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
					}
					else
					{
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_GREEN;
					}

					this.lvState.Items[index].SubItems[1].Text = this.m_DMS500.AkQueryDeviceState.warmupTimeRemaining.ToString();
					if (this.m_DMS500.AkQueryDeviceState.warmupTimeRemaining > 0)
					{
						alarming = true;
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_RED;
					}
					else
					{
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_GREEN;
					}

					this.lvState.Items[index].SubItems[1].Text = this.m_DMS500.AkQueryDeviceState.gasSetting.ToString();
					// Sample flow select is always green here; Logging off shows grey rather than
					// red and does not set alarming.
					this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_GREEN;
					this.lvState.Items[index].SubItems[1].Text = this.m_DMS500.AkQueryDeviceState.logging.ToString();
					if (!this.m_DMS500.AkQueryDeviceState.logging)
					{
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_GREY;
					}
					else
					{
						this.lvState.Items[index++].ImageIndex = (int)eImage.IMG_GREEN;
					}

					// Flow values come from Globals and are shown only while a test worker is
					// running; otherwise the rows are hidden again with the background colour.
					if (m_TheTest.WorkerThreadIsRunning)
					{
						this.lvState.Items[index].ForeColor = Color.Black;
						this.lvState.Items[index++].SubItems[1].Text = Globals.FirstDilSetpoint.ToString("F2");

						this.lvState.Items[index].ForeColor = Color.Black;
						this.lvState.Items[index++].SubItems[1].Text = Globals.FirstDilFlow.ToString("F2");

						this.lvState.Items[index].ForeColor = Color.Black;
						this.lvState.Items[index++].SubItems[1].Text = Globals.SampleFlow.ToString("F2");
					}
					else
					{
						this.lvState.Items[index].ForeColor = Color.FromKnownColor(KnownColor.Control);
						this.lvState.Items[index++].SubItems[1].Text = " - ";

						this.lvState.Items[index].ForeColor = Color.FromKnownColor(KnownColor.Control);
						this.lvState.Items[index++].SubItems[1].Text = " - ";

						this.lvState.Items[index].ForeColor = Color.FromKnownColor(KnownColor.Control);
						this.lvState.Items[index++].SubItems[1].Text = " - ";
					}

					this.tssDmsLogPath.Text = this.m_DmsLogFile;
				}
				else
				{
					alarming = true;
					bool up_to_logging = true;
					// Rows up to and including Logging turn red; up_to_logging is cleared after
					// Logging itself is handled, so only the later flow rows lose their image.
					foreach (ListViewItem item in this.lvState.Items)
					{
						if (up_to_logging)
						{
							item.ImageIndex = (int)eImage.IMG_RED;
							item.SubItems[1].Text = " - ";
						}
						else
						{
							item.ImageIndex = (int)eImage.IMG_NONE;
							item.SubItems[1].Text = " - ";
						}
						if (item.Text == "Logging")
						{
							up_to_logging = false;
						}
					}
				}

				// ProgressPercent is clamped by UpdateProgressbar; an exception here is also
				// discarded by the catch below.
				this.UpdateProgressbar(this.m_TheTest.ProgressPercent);
			}
			catch
			{
				 // not interested!
			}
			finally
			{
				this.lvState.EndUpdate();
				this.tsbViewStateRed.Visible = alarming;
				this.tsbViewStateGreen.Visible = !alarming;
				// Drains every queued message on each tick, even when the status update failed.
				while (Globals.MessageQueue.Count > 0)
				{
					string message;
					lock (Globals.messageLock) message = Globals.MessageQueue.Dequeue();
					this.WriteMessage(message);
				}
			}
		}

		private void tsbTestStop_Click(object sender, EventArgs e)
		{
			if (this.m_TheTest != null)
			{
				this.m_TheTest.Stop();
				this.tsbTestStop.Enabled = false;
				Cursor.Current = Cursors.WaitCursor;
			}
		}

		/// <summary>
		/// Marks the selected test green on success and red on failure, then decides whether the
		/// app counts as initialised.
		/// </summary>
		public void TestCompleted(bool success)
		{
			if (this.lvTestSelect.SelectedIndices.Count > 0)
			{
				int selectedIndex = this.lvTestSelect.SelectedIndices[0];
				this.lvTestSelect.BeginUpdate();
				this.lvTestSelect.Items[selectedIndex].ImageIndex = (int)(success ? eImage.IMG_GREEN : eImage.IMG_RED);
				this.lvTestSelect.EndUpdate();
			}
			// Waits for the timer to empty the message queue: attempts counts 9, 8 … 1, so at most 9
			// sleeps of 250 ms, about 2.25 s, with DoEvents letting timer1_Tick run between them.
			int attempts = 10;
			while (Globals.MessageQueue.Count > 0)
			{
				if (--attempts <= 0)
				{
					break;
				}
				Thread.Sleep(250);
				Application.DoEvents();
			}


			// Without engineer's mode the app drops to manual control and queues a popup for the
			// next timer tick. It returns early, so m_AppInitialised and the buttons are left as
			// they were and the diagnostics file is not renamed.
			if (!this.m_DMS500.EngineersModeSelected)
			{
				Globals.postMessage("**  ERROR  **  - Engineer's mode is not selected", 1, false);
				this.ShowStatusPanel(true);
				this.tsbManualCtrl_Click(null, null);
				Globals.postMessage("Manual Control entered", 1, false);

				Globals.PopupParams.PopupMessageText = "Engineer's Mode is not selected. Please...\n1. Select Engineer's Mode from Setup->Setpoints.\n2. Retry connecting to the DMS by selecting Remote Control.";
				Globals.PopupParams.PopupButton1Text = "OK";
				Globals.PopupParams.PopupButton2Text = null;
				Globals.PopupParams.PopupPicture = DmsDiagnostic.Properties.Resources.Setpoints;
				Globals.PopupParams.PopupShow = true;

				return;
			}
			this.m_AppInitialised = success;
			if (!success)
			{
				this.ShowStatusPanel(true);
			}
			try
			{
				// Renames the diagnostics file next to the DMS log: for example, a log path
				// D:\logs\run1.dme gives D:\logs\run1.diag. A path without a dot, or an existing
				// .diag file, throws and is reported in a message box, and the button updates
				// below still run.
				if (File.Exists(this.m_DiagnosticsFile) && (this.m_DmsLogFile != null))
				{
					string diag_file = this.m_DmsLogFile.Remove(this.m_DmsLogFile.LastIndexOf("."));
					diag_file = diag_file + ".diag";
					File.Move(this.m_DiagnosticsFile, diag_file);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Test Completed");
			}
			// Remote is offered only while the instrument is offline, and Manual is always the
			// opposite.
			this.tsbRemoteCtrl.Enabled = this.m_DMS500.IsOffline;
			this.tsbManualCtrl.Enabled = !this.tsbRemoteCtrl.Enabled;
			this.tsbTestStart.Enabled = (this.lvTestSelect.SelectedIndices.Count > 0) && this.m_DMS500.IsReady;
			this.tsbTestStop.Enabled = false;
			this.tsbClearMessages.Enabled = true;
			this.tsbSettings.Enabled = true;
			this.lvTestSelect.Enabled = true;
			this.lvTestSelect.ForeColor = Color.Black;
		}

		/// <summary>
		/// Handler for the running test's UpdateLogPath event; the next timer tick shows the path
		/// in the status bar.
		/// </summary>
		public void UpdateLogPath(string log_path)
		{
			this.m_DmsLogFile = log_path;
		}

		/// <summary>
		/// Clears only the on-screen log and the pass/fail icons; the diagnostics file is not
		/// touched.
		/// </summary>
		private void tsbClearMessages_Click(object sender, EventArgs e)
		{
			this.txtMessages.Clear();
			this.lvTestSelect.BeginUpdate();
			foreach (ListViewItem item in this.lvTestSelect.Items)
			{
				item.ImageIndex = (int)eImage.IMG_NONE;
			}
			this.lvTestSelect.EndUpdate();
		}

		private void tsbTestStart_Click(object sender, EventArgs e)
		{
			if (this.lvTestSelect.SelectedIndices.Count > 0)
			{
				int selectedIndex = this.lvTestSelect.SelectedIndices[0];
				// The active image marks the test until TestCompleted replaces it with green or
				// red.
				this.lvTestSelect.Items[selectedIndex].ImageIndex = (int)eImage.IMG_ACTIVE;
				try
				{
					// The previous test object is replaced, and the new one gets its own event
					// subscriptions. If CreateTest throws, the buttons stay as they were and the
					// active icon stays on the item.
					this.m_TheTest = TestFactory.CreateTest(selectedIndex, this.m_DMS500);
					this.tsbRemoteCtrl.Enabled = false;
					this.tsbManualCtrl.Enabled = false;
					this.tsbTestStart.Enabled = false;
					this.tsbTestStop.Enabled = true;
					this.tsbClearMessages.Enabled = false;
					this.tsbSettings.Enabled = false;
					this.lvTestSelect.Enabled = false;
					this.m_TheTest.TestCompleted += new TestCompletedEvent(this.TestCompleted);
					this.m_TheTest.UpdateLogPath += new UpdateLogPathEvent(this.UpdateLogPath);
					// Cleared so the status bar and the .diag rename use only the path this test
					// reports.
					this.m_DmsLogFile = null;
					this.m_TheTest.Start();
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Error - Start", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
		}

		private void lvTestSelect_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.tsbTestStart.Enabled = (this.lvTestSelect.SelectedIndices.Count > 0) && this.m_DMS500.IsReady;
			this.tsbTestStop.Enabled = false;
		}

		/// <summary>
		/// Collapsing panel 1 and shrinking the window are done together so the message area keeps
		/// its width.
		/// </summary>
		private void ShowStatusPanel(bool visible)
		{
			this.splitContainer2.Panel1Collapsed = !visible;
			if (visible)
			{
				this.Size = this.m_FullSize;
			}
			else
			{
				this.Size = this.m_CollapsedSize;
			}
		}

		/// <summary>
		/// Verbosity and comms debugging apply at once; Ethernet address changes only take effect
		/// after a restart because Connect is called only in the constructor.
		/// </summary>
		private void tsbSettings_Click(object sender, EventArgs e)
		{
			Settings settings = new Settings();
			if (settings.ShowDialog() == DialogResult.OK)
			{
				Globals.Verbose = settings.VerboseLevel;
				this.m_DMS500.DebugComms = settings.DebugComms;
				if (settings.EthernetSettingsHaveChanged)
				{
					MessageBox.Show("Ethernet settings have changed, please restart this app to apply the new settings", "Restart required", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
		}

		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			// While a test runs, the user must confirm. The worker is then polled every 250 ms for
			// at most 10 checks, about 2.5 s; Cancel keeps the window open.
			if (this.m_TheTest.WorkerThreadIsRunning)
			{
				if (MessageBox.Show("There's a test running.\nDo you really want to abort the test and exit?", "Confirm termination...", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
				{
					this.m_TheTest.Stop();
					int counter = 0;
					while (true)
					{
						Thread.Sleep(250);
						if (!this.m_TheTest.WorkerThreadIsRunning)
						{
							break;
						}
						if (++counter >= 10)
						{
							break;
						}
					}
					this.tsbTestStop_Click(null, null);
				}
				else
				{
					e.Cancel = true;
					return;
				}
			}
			// Releases the mutex this UI thread has held since construction before disconnecting,
			// also after an aborted test.
			Globals.PopupMutex.ReleaseMutex();
			this.m_DMS500.Disconnect();
		}

		/// <summary>
		/// Clamps to 0 to 100 before setting Value, the default range of the progress bar; for
		/// example 130 shows as 100 and -5 as 0.
		/// </summary>
		public void UpdateProgressbar(int percent)
		{
			if (percent < 0)
			{
				percent = 0;
			}
			else if (percent > 100)
			{
				percent = 100;
			}
			this.tsProgressBar.Value = percent;
		}

		private void tsbOpenFile_Click(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.InitialDirectory = Application.ExecutablePath;
			dialog.Title = "Load a DME file for noise analysis...";
			dialog.Filter = "DME files (*.dme)|*.dme|Noise files (*.dmn)|*.dmn";
			dialog.DefaultExt = "dme";
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				string filename = dialog.FileName;
				string extension = Path.GetExtension(filename);
				// Extensions are compared upper-cased, so .dme, .DME and .Dme all take this
				// branch.
				if (extension.ToUpper() == ".DME")
				{
					string path = Path.ChangeExtension(filename, ".dmn");
					// An existing .dmn beside the .dme holds earlier results: Yes re-runs the
					// analysis, No shows the stored results, and any other answer does nothing.
					if (File.Exists(path))
					{
						MessageBoxThreeButtons buttons = new MessageBoxThreeButtons();
						DialogResult result = buttons.ShowDialog();
						if (result == DialogResult.Yes)
						{
							this.tsbTestStop.Enabled = true;
							this.m_TheTest = new NoiseAnalysisTest(dialog.FileName);
							this.m_TheTest.Start();
						}
						else if (result == DialogResult.No)
						{
							// Stored results are read from the .dmn state and the .dmr ring data,
							// both named after the .dme file.
							NoiseResultsState state = (NoiseResultsState)StateRetriever.GetState(path, typeof(NoiseResultsState));
							NoiseResultsForm form = new NoiseResultsForm();
							string ring_data_path = Path.ChangeExtension(path, ".dmr");
							float[,] ringData = NoiseAnalysisTest.ReadRingData(ring_data_path);
							form.setRingData(ringData);
							form.DrawFrequency(state.NoiseCumulativePoints, state.CumulativeCount, state.NoiseLimitPoints, state.NumberOfDMESamples);
							// The flag becomes true once the sample count reaches six times
							// Globals.NumDmeRowsPerMinute.
							bool apply_threshold = state.NumberOfDMESamples >= (Globals.NumDmeRowsPerMinute * 6);
							form.DrawRingNoise(state.RawRingNoise, state.RmsNoiseThreshold, apply_threshold);
							form.ShowSpecification(state, path);
							form.ShowDialog();
						}
					}
					else
					{
						this.tsbTestStop.Enabled = true;
						this.m_TheTest = new NoiseAnalysisTest(dialog.FileName);
						this.m_TheTest.Start();
					}
				}
				else if (Path.GetExtension(dialog.FileName).ToUpper() == ".DMN")
				{
					NoiseResultsState state = (NoiseResultsState)StateRetriever.GetState(dialog.FileName, typeof(NoiseResultsState));
					NoiseResultsForm form = new NoiseResultsForm();
					string ring_data_path = Path.ChangeExtension(dialog.FileName, ".dmr");
					float[,] ringData = NoiseAnalysisTest.ReadRingData(ring_data_path);
					form.setRingData(ringData);
					form.DrawFrequency(state.NoiseCumulativePoints, state.CumulativeCount, state.NoiseLimitPoints, state.NumberOfDMESamples);
					bool apply_threshold = state.NumberOfDMESamples >= (Globals.NumDmeRowsPerMinute * 6);
					form.DrawRingNoise(state.RawRingNoise, state.RmsNoiseThreshold, apply_threshold);
					form.ShowSpecification(state, dialog.FileName);
					form.ShowDialog();
				}
			}

		}

		/// <summary>
		/// Shows stored results only for an existing file with a .dmn extension; any other input,
		/// including null, is ignored silently.
		/// </summary>
		public void viewNoiseResults(string dmn_filname)
		{
			if ((dmn_filname != null) && ((Path.GetExtension(dmn_filname).ToUpper() == ".DMN") && File.Exists(dmn_filname)))
			{
				NoiseResultsState state = (NoiseResultsState)StateRetriever.GetState(dmn_filname, typeof(NoiseResultsState));
				NoiseResultsForm form = new NoiseResultsForm();
				string ring_data_path = Path.ChangeExtension(dmn_filname, ".dmr");
				float[,] ringData = NoiseAnalysisTest.ReadRingData(ring_data_path);
				form.setRingData(ringData);
				form.DrawFrequency(state.NoiseCumulativePoints, state.CumulativeCount, state.NoiseLimitPoints, state.NumberOfDMESamples);
				bool apply_threshold = state.NumberOfDMESamples >= (Globals.NumDmeRowsPerMinute * 6);
				form.DrawRingNoise(state.RawRingNoise, state.RmsNoiseThreshold, apply_threshold);
				form.ShowSpecification(state, dmn_filname);
				form.ShowDialog();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the designer layout. The timer is enabled here with a 1000 ms interval, so it
		/// starts ticking once the message loop runs. The image list keys set here fix the indices
		/// used throughout the form.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.ttpReconnect = new System.Windows.Forms.ToolTip(this.components);
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.txtMessages = new System.Windows.Forms.TextBox();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.lvTestSelect = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.cPopupMessage1 = new CPopupMessage();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.tssDmsLogPath = new System.Windows.Forms.ToolStripStatusLabel();
			this.tsProgressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.tssCommsDiagnostics = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.tsbViewStateGreen = new System.Windows.Forms.ToolStripButton();
			this.tsbViewStateRed = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbManualCtrl = new System.Windows.Forms.ToolStripButton();
			this.tsbRemoteCtrl = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbTestStart = new System.Windows.Forms.ToolStripButton();
			this.tsbTestStop = new System.Windows.Forms.ToolStripButton();
			this.tsbClearMessages = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbOpenFile = new System.Windows.Forms.ToolStripButton();
			this.tsbSettings = new System.Windows.Forms.ToolStripButton();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.lvState = new System.Windows.Forms.ListView();
			this.chState = new System.Windows.Forms.ColumnHeader();
			this.chValue = new System.Windows.Forms.ColumnHeader();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// ttpReconnect
			// 
			this.ttpReconnect.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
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
			// txtMessages
			// 
			this.txtMessages.AcceptsReturn = true;
			this.txtMessages.BackColor = System.Drawing.SystemColors.Control;
			this.txtMessages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtMessages.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtMessages.Location = new System.Drawing.Point(0, 0);
			this.txtMessages.Multiline = true;
			this.txtMessages.Name = "txtMessages";
			this.txtMessages.ReadOnly = true;
			this.txtMessages.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtMessages.Size = new System.Drawing.Size(536, 402);
			this.txtMessages.TabIndex = 6;
			// 
			// splitContainer1
			// 
			this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.IsSplitterFixed = true;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.lvTestSelect);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.cPopupMessage1);
			this.splitContainer1.Panel2.Controls.Add(this.txtMessages);
			this.splitContainer1.Size = new System.Drawing.Size(875, 404);
			this.splitContainer1.SplitterDistance = 334;
			this.splitContainer1.SplitterWidth = 3;
			this.splitContainer1.TabIndex = 16;
			// 
			// lvTestSelect
			// 
			this.lvTestSelect.BackColor = System.Drawing.SystemColors.Control;
			this.lvTestSelect.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader2});
			this.lvTestSelect.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvTestSelect.Enabled = false;
			this.lvTestSelect.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lvTestSelect.ForeColor = System.Drawing.SystemColors.WindowText;
			this.lvTestSelect.FullRowSelect = true;
			this.lvTestSelect.GridLines = true;
			this.lvTestSelect.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvTestSelect.HideSelection = false;
			this.lvTestSelect.Location = new System.Drawing.Point(0, 0);
			this.lvTestSelect.MultiSelect = false;
			this.lvTestSelect.Name = "lvTestSelect";
			this.lvTestSelect.Size = new System.Drawing.Size(332, 402);
			this.lvTestSelect.SmallImageList = this.imageList1;
			this.lvTestSelect.TabIndex = 0;
			this.lvTestSelect.UseCompatibleStateImageBehavior = false;
			this.lvTestSelect.View = System.Windows.Forms.View.Details;
			this.lvTestSelect.SelectedIndexChanged += new System.EventHandler(this.lvTestSelect_SelectedIndexChanged);
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Test description";
			this.columnHeader2.Width = 137;
			// 
			// cPopupMessage1
			// 
			this.cPopupMessage1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cPopupMessage1.Location = new System.Drawing.Point(0, 0);
			this.cPopupMessage1.Name = "cPopupMessage1";
			this.cPopupMessage1.numericValue1 = 0;
			this.cPopupMessage1.numericValue2 = 0;
			this.cPopupMessage1.Size = new System.Drawing.Size(536, 402);
			this.cPopupMessage1.TabIndex = 7;
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tssDmsLogPath,
			this.tsProgressBar,
			this.tssCommsDiagnostics});
			this.statusStrip1.Location = new System.Drawing.Point(0, 458);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(1134, 24);
			this.statusStrip1.SizingGrip = false;
			this.statusStrip1.TabIndex = 18;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// tssDmsLogPath
			// 
			this.tssDmsLogPath.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
			this.tssDmsLogPath.Name = "tssDmsLogPath";
			this.tssDmsLogPath.Size = new System.Drawing.Size(1017, 19);
			this.tssDmsLogPath.Spring = true;
			this.tssDmsLogPath.Text = "Locating DMS log path...";
			this.tssDmsLogPath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tsProgressBar
			// 
			this.tsProgressBar.ForeColor = System.Drawing.Color.Lime;
			this.tsProgressBar.Name = "tsProgressBar";
			this.tsProgressBar.Size = new System.Drawing.Size(100, 18);
			// 
			// tssCommsDiagnostics
			// 
			this.tssCommsDiagnostics.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
			this.tssCommsDiagnostics.Name = "tssCommsDiagnostics";
			this.tssCommsDiagnostics.Size = new System.Drawing.Size(120, 19);
			this.tssCommsDiagnostics.Text = "Failed send/recv: 0/0";
			this.tssCommsDiagnostics.Visible = false;
			// 
			// toolStrip1
			// 
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsbViewStateGreen,
			this.tsbViewStateRed,
			this.toolStripSeparator3,
			this.tsbManualCtrl,
			this.tsbRemoteCtrl,
			this.toolStripSeparator1,
			this.tsbTestStart,
			this.tsbTestStop,
			this.tsbClearMessages,
			this.toolStripSeparator2,
			this.tsbOpenFile,
			this.tsbSettings});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(1134, 54);
			this.toolStrip1.TabIndex = 23;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// tsbViewStateGreen
			// 
			this.tsbViewStateGreen.Image = DmsDiagnostic.Properties.Resources.Box_green_32;
			this.tsbViewStateGreen.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbViewStateGreen.Name = "tsbViewStateGreen";
			this.tsbViewStateGreen.Size = new System.Drawing.Size(88, 51);
			this.tsbViewStateGreen.Text = "DMS500 status";
			this.tsbViewStateGreen.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbViewStateGreen.ToolTipText = "Show the DMS500 status list";
			this.tsbViewStateGreen.Visible = false;
			this.tsbViewStateGreen.Click += new System.EventHandler(this.tsbViewState_Click);
			// 
			// tsbViewStateRed
			// 
			this.tsbViewStateRed.Image = DmsDiagnostic.Properties.Resources.Box_red_32;
			this.tsbViewStateRed.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbViewStateRed.Name = "tsbViewStateRed";
			this.tsbViewStateRed.Size = new System.Drawing.Size(88, 51);
			this.tsbViewStateRed.Text = "DMS500 status";
			this.tsbViewStateRed.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbViewStateRed.ToolTipText = "Show the DMS500 status list";
			this.tsbViewStateRed.Click += new System.EventHandler(this.tsbViewState_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 54);
			// 
			// tsbManualCtrl
			// 
			this.tsbManualCtrl.Image = DmsDiagnostic.Properties.Resources.SettingsSpannerDriver_32;
			this.tsbManualCtrl.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbManualCtrl.Name = "tsbManualCtrl";
			this.tsbManualCtrl.Size = new System.Drawing.Size(94, 51);
			this.tsbManualCtrl.Text = "Manual Control";
			this.tsbManualCtrl.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbManualCtrl.ToolTipText = "Control the DMS using its own UI";
			this.tsbManualCtrl.Click += new System.EventHandler(this.tsbManualCtrl_Click);
			// 
			// tsbRemoteCtrl
			// 
			this.tsbRemoteCtrl.Image = DmsDiagnostic.Properties.Resources.Gnome_Preferences_System_Network_32;
			this.tsbRemoteCtrl.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbRemoteCtrl.Name = "tsbRemoteCtrl";
			this.tsbRemoteCtrl.Size = new System.Drawing.Size(95, 51);
			this.tsbRemoteCtrl.Text = "Remote Control";
			this.tsbRemoteCtrl.TextDirection = System.Windows.Forms.ToolStripTextDirection.Horizontal;
			this.tsbRemoteCtrl.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbRemoteCtrl.ToolTipText = "Enable this app to take control of the DMS";
			this.tsbRemoteCtrl.Click += new System.EventHandler(this.tsbRemoteCtrl_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 54);
			// 
			// tsbTestStart
			// 
			this.tsbTestStart.Image = DmsDiagnostic.Properties.Resources.Play_32;
			this.tsbTestStart.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbTestStart.Name = "tsbTestStart";
			this.tsbTestStart.Size = new System.Drawing.Size(60, 51);
			this.tsbTestStart.Text = "Start Test";
			this.tsbTestStart.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbTestStart.ToolTipText = "Select a test from the list first";
			this.tsbTestStart.Click += new System.EventHandler(this.tsbTestStart_Click);
			// 
			// tsbTestStop
			// 
			this.tsbTestStop.Image = DmsDiagnostic.Properties.Resources.Stop_32;
			this.tsbTestStop.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbTestStop.Name = "tsbTestStop";
			this.tsbTestStop.Size = new System.Drawing.Size(60, 51);
			this.tsbTestStop.Text = "Stop Test";
			this.tsbTestStop.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbTestStop.ToolTipText = "Aborts the test early";
			this.tsbTestStop.Click += new System.EventHandler(this.tsbTestStop_Click);
			// 
			// tsbClearMessages
			// 
			this.tsbClearMessages.Image = DmsDiagnostic.Properties.Resources.GreyX_32;
			this.tsbClearMessages.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbClearMessages.Name = "tsbClearMessages";
			this.tsbClearMessages.Size = new System.Drawing.Size(78, 51);
			this.tsbClearMessages.Text = "Clear Results";
			this.tsbClearMessages.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbClearMessages.ToolTipText = "Clears the test log";
			this.tsbClearMessages.Click += new System.EventHandler(this.tsbClearMessages_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 54);
			// 
			// tsbOpenFile
			// 
			this.tsbOpenFile.Image = DmsDiagnostic.Properties.Resources.Folder_32;
			this.tsbOpenFile.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbOpenFile.Name = "tsbOpenFile";
			this.tsbOpenFile.Size = new System.Drawing.Size(85, 51);
			this.tsbOpenFile.Text = "Noise analysis";
			this.tsbOpenFile.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbOpenFile.ToolTipText = "Perform noise analysis on a DME file";
			this.tsbOpenFile.Click += new System.EventHandler(this.tsbOpenFile_Click);
			// 
			// tsbSettings
			// 
			this.tsbSettings.Image = DmsDiagnostic.Properties.Resources.SettingsSpanner_32;
			this.tsbSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbSettings.Name = "tsbSettings";
			this.tsbSettings.Size = new System.Drawing.Size(53, 51);
			this.tsbSettings.Text = "Settings";
			this.tsbSettings.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbSettings.Click += new System.EventHandler(this.tsbSettings_Click);
			// 
			// splitContainer2
			// 
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.Location = new System.Drawing.Point(0, 54);
			this.splitContainer2.Name = "splitContainer2";
			// 
			// splitContainer2.Panel1
			// 
			this.splitContainer2.Panel1.Controls.Add(this.lvState);
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.Controls.Add(this.splitContainer1);
			this.splitContainer2.Size = new System.Drawing.Size(1134, 404);
			this.splitContainer2.SplitterDistance = 255;
			this.splitContainer2.TabIndex = 24;
			// 
			// lvState
			// 
			this.lvState.BackColor = System.Drawing.SystemColors.Control;
			this.lvState.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.chState,
			this.chValue});
			this.lvState.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvState.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lvState.ForeColor = System.Drawing.SystemColors.WindowText;
			this.lvState.FullRowSelect = true;
			this.lvState.GridLines = true;
			this.lvState.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvState.HideSelection = false;
			this.lvState.Location = new System.Drawing.Point(0, 0);
			this.lvState.MultiSelect = false;
			this.lvState.Name = "lvState";
			this.lvState.Size = new System.Drawing.Size(255, 404);
			this.lvState.SmallImageList = this.imageList1;
			this.lvState.TabIndex = 1;
			this.lvState.UseCompatibleStateImageBehavior = false;
			this.lvState.View = System.Windows.Forms.View.Details;
			// 
			// chState
			// 
			this.chState.Text = "State";
			this.chState.Width = 175;
			// 
			// chValue
			// 
			this.chValue.Text = "Value";
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1134, 482);
			this.Controls.Add(this.splitContainer2);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.statusStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Form1";
			this.Text = "DMS500 Tests";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
			this.splitContainer2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
