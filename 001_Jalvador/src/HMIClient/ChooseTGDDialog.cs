/*
 * Modal picker that closes with OK only once a list entry is selected. The list box is public and
 * is never filled here, so the caller supplies the items and reads SelectedItem after the dialog
 * returns OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;


namespace Jalvador.HMIClient 
{
    /// <summary>
    /// Summary description for ChooseTGDDialog.
    /// </summary>
    internal class ChooseTGDDialog : System.Windows.Forms.Form
    {
        public System.Windows.Forms.Button ChooseTGDOK;
        public System.Windows.Forms.ListBox ChooseTGDListBox;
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
            this.ChooseTGDOK = new System.Windows.Forms.Button();
            this.ChooseTGDListBox = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // ChooseTGDOK
            // 
            this.ChooseTGDOK.Location = new System.Drawing.Point(96, 231);
            this.ChooseTGDOK.Name = "ChooseTGDOK";
            this.ChooseTGDOK.Size = new System.Drawing.Size(95, 30);
            this.ChooseTGDOK.TabIndex = 0;
            this.ChooseTGDOK.Text = "OK";
            this.ChooseTGDOK.Click += new System.EventHandler(this.ChooseTGDOK_Click);
            // 
            // ChooseTGDListBox
            // 
            this.ChooseTGDListBox.Location = new System.Drawing.Point(29, 21);
            this.ChooseTGDListBox.Name = "ChooseTGDListBox";
            this.ChooseTGDListBox.Size = new System.Drawing.Size(233, 186);
            this.ChooseTGDListBox.TabIndex = 1;
            // 
            // ChooseTGDDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Controls.Add(this.ChooseTGDListBox);
            this.Controls.Add(this.ChooseTGDOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ChooseTGDDialog";
            this.Text = "Choose TGD File";
            this.ResumeLayout(false);

        }
        #endregion

        public ChooseTGDDialog()
        {
            InitializeComponent();
        }

        private void ChooseTGDOK_Click(object sender, System.EventArgs e)
        {
            //see if an item in the listbox is selected
            if (ChooseTGDListBox.SelectedItem == null)
            {
                // On a modal form, None keeps the dialog open, so clicking OK with nothing
                // selected has no effect.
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
