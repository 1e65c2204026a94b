/*
 * A modal error dialog for communications parameter problems. ShowDialog(message, details) puts
 * the message in the read-only text box and keeps the details for later. The Details button is
 * shown only when the details are non-null. Pressing Details swaps the box text for the kept
 * details and disables the button. OK closes the dialog with DialogResult OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SimulatorForm
{
	public class CommunicationsParameterError : Form
	{
		private System.Windows.Forms.PictureBox ErrorIcon;
		private System.Windows.Forms.TextBox ErrorMessage;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonDetails;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Kept between ShowDialog and the Details click; null means the Details button is hidden.
		/// </summary>
		protected string ErrorDetails;	/* detailed error message */

		public CommunicationsParameterError()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommunicationsParameterError));
			this.ErrorIcon = new System.Windows.Forms.PictureBox();
			this.ErrorMessage = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonDetails = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.ErrorIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// ErrorIcon
			// 
			this.ErrorIcon.Location = new System.Drawing.Point(13, 13);
			this.ErrorIcon.Name = "ErrorIcon";
			this.ErrorIcon.Size = new System.Drawing.Size(56, 50);
			this.ErrorIcon.TabIndex = 0;
			this.ErrorIcon.TabStop = false;
			// 
			// ErrorMessage
			// 
			this.ErrorMessage.Location = new System.Drawing.Point(76, 13);
			this.ErrorMessage.Multiline = true;
			this.ErrorMessage.Name = "ErrorMessage";
			this.ErrorMessage.ReadOnly = true;
			this.ErrorMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.ErrorMessage.Size = new System.Drawing.Size(430, 159);
			this.ErrorMessage.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(431, 178);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonDetails
			// 
			this.buttonDetails.Location = new System.Drawing.Point(350, 178);
			this.buttonDetails.Name = "buttonDetails";
			this.buttonDetails.Size = new System.Drawing.Size(75, 23);
			this.buttonDetails.TabIndex = 3;
			this.buttonDetails.Text = "Details...";
			this.buttonDetails.UseVisualStyleBackColor = true;
			this.buttonDetails.Click += new System.EventHandler(this.buttonDetails_Click);
			// 
			// CommunicationsParameterError
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(518, 213);
			this.Controls.Add(this.buttonDetails);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.ErrorMessage);
			this.Controls.Add(this.ErrorIcon);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "CommunicationsParameterError";
			this.Text = "Communications Parameter Error";
			((System.ComponentModel.ISupportInitialize)(this.ErrorIcon)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public virtual DialogResult ShowDialog(string ErrorMessage, string ErrorDetails)
		{
			const int icon_size = 40;	/* width and height to render icon at */
			
			// This replaces the designer caption every time this overload runs.
			Text = "MC400Simulator";
			
			/* bodge in a larger error icon */
			ErrorIcon.Image = new Icon(SystemIcons.Error, icon_size, icon_size).ToBitmap();
			this.ErrorMessage.Text = ErrorMessage;
			// The selection is reset to zero so no text shows highlighted when the box takes
			// focus.
			this.ErrorMessage.SelectionLength = 0;
			this.ErrorMessage.SelectionStart = 0;
			this.ErrorDetails = ErrorDetails;
			
			/* work out whether we should be showing "Details..." */
			buttonDetails.Enabled = (null != ErrorDetails);
			buttonDetails.Visible = (null != ErrorDetails);
			
			return ShowDialog();	/* show the dialogue */
		}
		private void buttonDetails_Click(object sender, EventArgs e)
		{
			ErrorMessage.Text = ErrorDetails;
			ErrorMessage.SelectionLength = 0;
			ErrorMessage.SelectionStart = 0;
			// The button is disabled after one use because the box already holds the details.
			buttonDetails.Enabled = false;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

	}
}
