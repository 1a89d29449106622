/*
 * Settings dialog over Settings.xml: the verbose level of the messages, comms debug logging and
 * the Ethernet address and port of the DMS500. OK saves the file; Cancel saves nothing. Form1
 * applies the verbose level and logging at once; the Ethernet settings need a restart.
 */
namespace DmsDiagnostic
{
	using System;
	using System.Windows.Forms;

	public class Settings : Form
	{
		private DmsDiagnosticState m_State;
		private string m_LoadedIpAddress;
		private int m_LoadedIpPort;
		private Label lblIpAddress;
		private TextBox txtIpAddress;
		private Label lblIpPort;
		private NumericUpDown nudIpPort;
		private Label lblVerbose;
		private NumericUpDown nudVerbose;
		private CheckBox chkLogging;
		private Button btnOK;
		private Button btnCancel;

		public Settings()
		{
			this.InitializeComponent();

			this.m_State = (DmsDiagnosticState)StateRetriever.GetState(StateRetriever.SettingsPath, typeof(DmsDiagnosticState));
			this.m_LoadedIpAddress = this.m_State.ipAddress;
			this.m_LoadedIpPort = this.m_State.ipPort;

			this.txtIpAddress.Text = this.m_State.ipAddress;
			this.nudIpPort.Value = this.m_State.ipPort;
			this.nudVerbose.Value = this.m_State.Verbose;
			this.chkLogging.Checked = this.m_State.debugComms;
		}

		public int VerboseLevel
		{
			get { return this.m_State.Verbose; }
		}

		public bool DebugComms
		{
			get { return this.m_State.debugComms; }
		}

		public bool EthernetSettingsHaveChanged
		{
			get { return (this.m_State.ipAddress != this.m_LoadedIpAddress) || (this.m_State.ipPort != this.m_LoadedIpPort); }
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			this.m_State.ipAddress = this.txtIpAddress.Text.Trim();
			this.m_State.ipPort = (int)this.nudIpPort.Value;
			this.m_State.Verbose = (int)this.nudVerbose.Value;
			this.m_State.debugComms = this.chkLogging.Checked;
			StateRetriever.SaveState(StateRetriever.SettingsPath, this.m_State);

			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.lblIpAddress = new System.Windows.Forms.Label();
			this.txtIpAddress = new System.Windows.Forms.TextBox();
			this.lblIpPort = new System.Windows.Forms.Label();
			this.nudIpPort = new System.Windows.Forms.NumericUpDown();
			this.lblVerbose = new System.Windows.Forms.Label();
			this.nudVerbose = new System.Windows.Forms.NumericUpDown();
			this.chkLogging = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.nudIpPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudVerbose)).BeginInit();
			this.SuspendLayout();
			// 
			// lblIpAddress
			// 
			this.lblIpAddress.Location = new System.Drawing.Point(12, 15);
			this.lblIpAddress.Name = "lblIpAddress";
			this.lblIpAddress.Size = new System.Drawing.Size(110, 20);
			this.lblIpAddress.TabIndex = 0;
			this.lblIpAddress.Text = "Ethernet address";
			// 
			// txtIpAddress
			// 
			this.txtIpAddress.Location = new System.Drawing.Point(130, 12);
			this.txtIpAddress.Name = "txtIpAddress";
			this.txtIpAddress.Size = new System.Drawing.Size(130, 20);
			this.txtIpAddress.TabIndex = 1;
			// 
			// lblIpPort
			// 
			this.lblIpPort.Location = new System.Drawing.Point(12, 45);
			this.lblIpPort.Name = "lblIpPort";
			this.lblIpPort.Size = new System.Drawing.Size(110, 20);
			this.lblIpPort.TabIndex = 2;
			this.lblIpPort.Text = "Ethernet port";
			// 
			// nudIpPort
			// 
			this.nudIpPort.Location = new System.Drawing.Point(130, 42);
			this.nudIpPort.Maximum = new decimal(65535);
			this.nudIpPort.Minimum = new decimal(1);
			this.nudIpPort.Name = "nudIpPort";
			this.nudIpPort.Size = new System.Drawing.Size(80, 20);
			this.nudIpPort.TabIndex = 3;
			this.nudIpPort.Value = new decimal(7000);
			// 
			// lblVerbose
			// 
			this.lblVerbose.Location = new System.Drawing.Point(12, 75);
			this.lblVerbose.Name = "lblVerbose";
			this.lblVerbose.Size = new System.Drawing.Size(110, 20);
			this.lblVerbose.TabIndex = 4;
			this.lblVerbose.Text = "Verbose level";
			// 
			// nudVerbose
			// 
			this.nudVerbose.Location = new System.Drawing.Point(130, 72);
			this.nudVerbose.Maximum = new decimal(3);
			this.nudVerbose.Name = "nudVerbose";
			this.nudVerbose.Size = new System.Drawing.Size(50, 20);
			this.nudVerbose.TabIndex = 5;
			// 
			// chkLogging
			// 
			this.chkLogging.Location = new System.Drawing.Point(130, 100);
			this.chkLogging.Name = "chkLogging";
			this.chkLogging.Size = new System.Drawing.Size(130, 20);
			this.chkLogging.TabIndex = 6;
			this.chkLogging.Text = "Logging";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(104, 135);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 25);
			this.btnOK.TabIndex = 7;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(185, 135);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 25);
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "Cancel";
			// 
			// Settings
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(274, 172);
			this.Controls.Add(this.lblIpAddress);
			this.Controls.Add(this.txtIpAddress);
			this.Controls.Add(this.lblIpPort);
			this.Controls.Add(this.nudIpPort);
			this.Controls.Add(this.lblVerbose);
			this.Controls.Add(this.nudVerbose);
			this.Controls.Add(this.chkLogging);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Settings";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Settings";
			((System.ComponentModel.ISupportInitialize)(this.nudIpPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudVerbose)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
