/*
 * Borderless topmost message at the top-left corner; its OK button, also the Enter key's target,
 * ends ShowDialog with DialogResult.OK.
 */
namespace UpdaterApp {
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Full-screen message that asks for a power cycle; the caller sizes it to the screen.
	/// </summary>
	internal class RestartMsg : Form {
		private Label labelMessage;
		private Button buttonOK;

		public RestartMsg(string message) {
			InitializeComponent();
			labelMessage.Text = message;
		}

		private void InitializeComponent() {
			this.labelMessage = new Label();
			this.buttonOK = new Button();
			this.SuspendLayout();
			// 
			// labelMessage
			// 
			this.labelMessage.Dock = DockStyle.Fill;
			this.labelMessage.Font = new Font(FontFamily.GenericSansSerif, 16F, FontStyle.Bold);
			this.labelMessage.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Dock = DockStyle.Bottom;
			this.buttonOK.Height = 48;
			this.buttonOK.Text = "OK";
			// 
			// RestartMsg
			// 
			this.AcceptButton = this.buttonOK;
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.None;
			this.StartPosition = FormStartPosition.Manual;
			this.Location = new Point(0, 0);
			this.TopMost = true;
			this.Text = "UpdaterApp";
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.buttonOK);
			this.ResumeLayout(false);
		}
	}
}
