/*
 * Modal prompt for an IP address and a port, which the caller reads from the public text boxes
 * after OK. The OK handler parses both fields, turns a bad one red and keeps the dialog open until
 * both pass.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;

using Jalvador.CommunicationsLibrary;


namespace Jalvador.HMIClient 
{
    /// <summary>
    /// Summary description for ConnectionDialog.
    /// </summary>
    internal class ConnectionDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button ConnectionOK;
        public System.Windows.Forms.TextBox IPTextBox;
        public System.Windows.Forms.TextBox PortTextBox;
        private System.Windows.Forms.Label IPLabel;
        private System.Windows.Forms.Label PortLabel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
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
            this.ConnectionOK = new System.Windows.Forms.Button();
            this.IPTextBox = new System.Windows.Forms.TextBox();
            this.PortTextBox = new System.Windows.Forms.TextBox();
            this.IPLabel = new System.Windows.Forms.Label();
            this.PortLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // ConnectionOK
            // 
            this.ConnectionOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ConnectionOK.Location = new System.Drawing.Point(113, 170);
            this.ConnectionOK.Name = "ConnectionOK";
            this.ConnectionOK.Size = new System.Drawing.Size(75, 23);
            this.ConnectionOK.TabIndex = 0;
            this.ConnectionOK.Text = "OK";
            this.ConnectionOK.Click += new System.EventHandler(this.PromptOKButton_Click);
            // 
            // IPTextBox
            // 
            this.IPTextBox.Location = new System.Drawing.Point(160, 36);
            this.IPTextBox.Name = "IPTextBox";
            this.IPTextBox.Size = new System.Drawing.Size(100, 20);
            this.IPTextBox.TabIndex = 1;
            // 
            // PortTextBox
            // 
            this.PortTextBox.Location = new System.Drawing.Point(160, 79);
            this.PortTextBox.Name = "PortTextBox";
            this.PortTextBox.Size = new System.Drawing.Size(100, 20);
            this.PortTextBox.TabIndex = 2;
            // 
            // IPLabel
            // 
            this.IPLabel.Location = new System.Drawing.Point(27, 39);
            this.IPLabel.Name = "IPLabel";
            this.IPLabel.Size = new System.Drawing.Size(35, 13);
            this.IPLabel.Text = "label1";
            // 
            // PortLabel
            // 
            this.PortLabel.Location = new System.Drawing.Point(27, 82);
            this.PortLabel.Name = "PortLabel";
            this.PortLabel.Size = new System.Drawing.Size(35, 13);
            this.PortLabel.Text = "label2";
            // 
            // ConnectionDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(292, 205);
            this.Controls.Add(this.PortLabel);
            this.Controls.Add(this.IPLabel);
            this.Controls.Add(this.PortTextBox);
            this.Controls.Add(this.IPTextBox);
            this.Controls.Add(this.ConnectionOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ConnectionDialog";
            this.Text = "ConnectionDialog";
            this.ResumeLayout(false);

        }
        #endregion

        public ConnectionDialog()
        {
            InitializeComponent();
            IPLabel.Text = "IP Addess";
            PortLabel.Text = "Port";
        }

        private void PromptOKButton_Click(object sender, System.EventArgs e)
        {
            // The IP colour is reset first so a field corrected since the last click turns black
            // again; the port box's colour is set at the end instead.
            IPTextBox.ForeColor = Color.Black;
            //check if in valid numAddress
            try
            {
                // Only the format check matters here; the parsed address is discarded.
                IPAddress.Parse(IPTextBox.Text);
            }
            catch(FormatException)
            {
                IPTextBox.ForeColor = Color.Red;
            }
            
            int portAddress = -1;
            try
            {
                portAddress = int.Parse(PortTextBox.Text);
            }
            catch (FormatException)
            {
                PortTextBox.ForeColor = Color.Red;
            }
            catch (OverflowException)
            {
                PortTextBox.ForeColor = Color.Red;
            }
            // This line overrides both catch blocks: the port is red exactly when the value is
            // below zero, which includes a failed parse leaving -1. Example: "abc" and "-5" turn
            // red, while "0" and "70000" stay black.
            PortTextBox.ForeColor = (portAddress < 0)? Color.Red:Color.Black;

            if (IPTextBox.ForeColor == Color.Red || PortTextBox.ForeColor == Color.Red)
            {
                // The button's own DialogResult of OK is applied before Click runs, so resetting
                // it to None here is what keeps the dialog open on bad input.
                this.DialogResult = DialogResult.None;
            }
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            
        }


    }
}
