/*
 * A top-most modal message box with read-only multiline text and one OK button.
 * ShowDialog(message, timeout) sets the text and opens the dialog, optionally starting a
 * one-second countdown on the button that closes the dialog when it runs out. Calling it again
 * while the dialog is visible only updates the text and restarts or stops the countdown. Closing
 * disposes the timer, so the next call creates a fresh one.
 */
using System;
using System.Windows.Forms;

using Jalvador.HMI.Controls;

namespace Jalvador.HMIClient
{
    class InformationDialog : Form
    {
        /// <summary>
        /// Seconds left in the countdown, shown on the OK button.
        /// </summary>
        private int timeout;
        Timer _autoCloseTimer;

        public InformationDialog()
        {
            InitializeComponent();
        }

        private void OKButtonPressed(object sender, EventArgs e)
        {
            Close();
        }

        private void AutoCloseDialog(object sender, EventArgs e)
        {
            // With timeout 3, the button shows OK(3), then OK(2), OK(1) and OK(0) on the first
            // three ticks. The fourth tick closes the dialog, so it stays open for about four
            // seconds.
            if (this.timeout > 0)
            {
                this.timeout--;
                OKButton.Text = string.Format ("OK({0})", timeout);
            }
            else
            {
                this.OKButtonPressed(sender, e);
            }
        }

        public void ShowDialog (string message, int timeout)
        {
            // A negative timeout makes the call do nothing. Zero shows the message without a
            // countdown.
            if (timeout >= 0)
            {
                if (this._autoCloseTimer != null)
                {
                    // Stopping the running timer first means a zero timeout on an open dialog
                    // cancels its countdown, and a positive one restarts it from the new value.
                    this._autoCloseTimer.Enabled = false;
                }
                if (timeout > 0)
                {
                    if (this._autoCloseTimer == null)
                    {
                        this._autoCloseTimer = new Timer();
                        this._autoCloseTimer.Interval = 1000;
                        this._autoCloseTimer.Tick += AutoCloseDialog;
                    }
                    this.timeout = timeout;
                    this.OKButton.Text = string.Format("OK({0})", timeout);
                    this._autoCloseTimer.Enabled = true;
                }

                this.MessageLabel.Text = message;

                if (!this.Visible)
                {
                    // Form.ShowDialog blocks until the dialog closes. When the dialog is already
                    // visible, the call only refreshes the text and timer.
                    this.ShowDialog();
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            if (this._autoCloseTimer != null)
            {
                this._autoCloseTimer.Dispose();
                this._autoCloseTimer = null;
            }
            base.OnClosed(e);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.OKButton = new System.Windows.Forms.Button();
            this.MessageLabel = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // OKButton
            // 
            this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKButton.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.OKButton.Location = new System.Drawing.Point(141, 187);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(100, 50);
            this.OKButton.TabIndex = 0;
            this.OKButton.Text = "OK";
            this.OKButton.Click += new System.EventHandler(this.OKButtonPressed);
            // 
            // MessageLabel
            // 
            this.MessageLabel.BackColor = System.Drawing.SystemColors.Control;
            this.MessageLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.MessageLabel.Location = new System.Drawing.Point(4, 4);
            this.MessageLabel.Multiline = true;
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.ReadOnly = true;
            this.MessageLabel.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.MessageLabel.Size = new System.Drawing.Size(393, 177);
            this.MessageLabel.TabIndex = 1;
            // 
            // InformationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(400, 242);
            this.ControlBox = false;
            this.Controls.Add(this.MessageLabel);
            this.Controls.Add(this.OKButton);
            this.Location = new System.Drawing.Point(200, 155);
            this.Name = "InformationDialog";
            this.Text = "System message";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.TextBox MessageLabel;
    }
}
