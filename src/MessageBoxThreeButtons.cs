/*
 * Asked by Form1 when a DME file already has noise results beside it: Yes analyses the file
 * again, No shows the stored results and Cancel does nothing.
 */
namespace DmsDiagnostic
{
	using System;
	using System.Windows.Forms;

	public class MessageBoxThreeButtons : Form
	{
		private Label lblMessage;
		private Button btnAnalyse;
		private Button btnView;
		private Button btnCancel;

		public MessageBoxThreeButtons()
		{
			this.InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.btnAnalyse = new System.Windows.Forms.Button();
			this.btnView = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(12, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(330, 45);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "Noise results already exist for this DME file.\nAnalyse the file again, or view the stored results?";
			// 
			// btnAnalyse
			// 
			this.btnAnalyse.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.btnAnalyse.Location = new System.Drawing.Point(12, 65);
			this.btnAnalyse.Name = "btnAnalyse";
			this.btnAnalyse.Size = new System.Drawing.Size(105, 25);
			this.btnAnalyse.TabIndex = 1;
			this.btnAnalyse.Text = "Analyse again";
			// 
			// btnView
			// 
			this.btnView.DialogResult = System.Windows.Forms.DialogResult.No;
			this.btnView.Location = new System.Drawing.Point(125, 65);
			this.btnView.Name = "btnView";
			this.btnView.Size = new System.Drawing.Size(105, 25);
			this.btnView.TabIndex = 2;
			this.btnView.Text = "View results";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(238, 65);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(105, 25);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// MessageBoxThreeButtons
			// 
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(355, 102);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.btnAnalyse);
			this.Controls.Add(this.btnView);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageBoxThreeButtons";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Noise results found";
			this.ResumeLayout(false);
		}
	}
}
