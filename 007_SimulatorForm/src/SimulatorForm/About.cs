/*
 * A read-only about box for the simulator. The designer code lays out the labels and read-only
 * text boxes. The caller fills the DLL version and system boxes through the two setters. The
 * single button is both the accept and the cancel button, so Enter and Escape both work it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SimulatorForm
{
	/// <summary>
	/// Summary description for About.
	/// </summary>
	public partial class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label nameLlabel;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.Label systemLabel;
		private System.Windows.Forms.TextBox versionText;
		private System.Windows.Forms.TextBox systemText;
		private System.Windows.Forms.TextBox copyrightText;
		private System.Windows.Forms.TextBox dllVersionText;
		private System.Windows.Forms.Label dllVersionLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public About()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only when disposing is true; the base call runs
			// either way.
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(About));
			this.button1 = new System.Windows.Forms.Button();
			this.nameLlabel = new System.Windows.Forms.Label();
			this.versionLabel = new System.Windows.Forms.Label();
			this.systemLabel = new System.Windows.Forms.Label();
			this.versionText = new System.Windows.Forms.TextBox();
			this.systemText = new System.Windows.Forms.TextBox();
			this.copyrightText = new System.Windows.Forms.TextBox();
			this.dllVersionText = new System.Windows.Forms.TextBox();
			this.dllVersionLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(197, 174);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 0;
			this.button1.Text = "OK";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// nameLlabel
			// 
			this.nameLlabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.nameLlabel.Location = new System.Drawing.Point(13, 13);
			this.nameLlabel.Name = "nameLlabel";
			this.nameLlabel.Size = new System.Drawing.Size(259, 19);
			this.nameLlabel.TabIndex = 1;
			this.nameLlabel.Text = "BellaDex Technology MC400 Simulator";
			this.nameLlabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// versionLabel
			// 
			this.versionLabel.AutoSize = true;
			this.versionLabel.Location = new System.Drawing.Point(14, 42);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(64, 13);
			this.versionLabel.TabIndex = 3;
			this.versionLabel.Text = "App Version";
			// 
			// systemLabel
			// 
			this.systemLabel.AutoSize = true;
			this.systemLabel.Location = new System.Drawing.Point(15, 93);
			this.systemLabel.Name = "systemLabel";
			this.systemLabel.Size = new System.Drawing.Size(41, 13);
			this.systemLabel.TabIndex = 4;
			this.systemLabel.Text = "System";
			// 
			// versionText
			// 
			this.versionText.Location = new System.Drawing.Point(85, 41);
			this.versionText.Name = "versionText";
			this.versionText.ReadOnly = true;
			this.versionText.Size = new System.Drawing.Size(168, 20);
			this.versionText.TabIndex = 5;
			// 
			// systemText
			// 
			this.systemText.Location = new System.Drawing.Point(86, 93);
			this.systemText.Name = "systemText";
			this.systemText.ReadOnly = true;
			this.systemText.Size = new System.Drawing.Size(167, 20);
			this.systemText.TabIndex = 6;
			// 
			// copyrightText
			// 
			this.copyrightText.Location = new System.Drawing.Point(12, 129);
			this.copyrightText.Multiline = true;
			this.copyrightText.Name = "copyrightText";
			this.copyrightText.ReadOnly = true;
			this.copyrightText.Size = new System.Drawing.Size(260, 27);
			this.copyrightText.TabIndex = 7;
			this.copyrightText.Text = "Copyright...";
			// 
			// dllVersionText
			// 
			this.dllVersionText.Location = new System.Drawing.Point(85, 67);
			this.dllVersionText.Name = "dllVersionText";
			this.dllVersionText.ReadOnly = true;
			this.dllVersionText.Size = new System.Drawing.Size(168, 20);
			this.dllVersionText.TabIndex = 9;
			// 
			// dllVersionLabel
			// 
			this.dllVersionLabel.AutoSize = true;
			this.dllVersionLabel.Location = new System.Drawing.Point(14, 67);
			this.dllVersionLabel.Name = "dllVersionLabel";
			this.dllVersionLabel.Size = new System.Drawing.Size(65, 13);
			this.dllVersionLabel.TabIndex = 8;
			this.dllVersionLabel.Text = "DLL Version";
			// 
			// About
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button1;
			this.ClientSize = new System.Drawing.Size(284, 206);
			this.Controls.Add(this.dllVersionText);
			this.Controls.Add(this.dllVersionLabel);
			this.Controls.Add(this.copyrightText);
			this.Controls.Add(this.systemText);
			this.Controls.Add(this.versionText);
			this.Controls.Add(this.systemLabel);
			this.Controls.Add(this.versionLabel);
			this.Controls.Add(this.nameLlabel);
			this.Controls.Add(this.button1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "About";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About MC400 Simulator";
			this.Load += new System.EventHandler(this.About_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void button1_Click(object sender, System.EventArgs e)
		{
			// The button first applies its designer result of Cancel and then raises Click, so
			// this handler runs last and the dialog closes reporting OK.
			this.DialogResult = DialogResult.OK;
		}
		/// <summary>
		/// The text comes from the caller; nothing in this form works it out.
		/// </summary>
		public void SetDllVersion(string verString)
		{
			dllVersionText.Text = verString;
		}
		public void SetSystem(string sysString)
		{
			systemText.Text = sysString;
		}
	}
}
