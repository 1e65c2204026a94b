using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvador.HMIClient
{
    partial class LoadProgDialog : UserControl
    {        
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadProgDialog));
            LoadProgLabel = new System.Windows.Forms.Label();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            ErrorLabel = new System.Windows.Forms.Label();
            LoadProgProgressBar = new Jalvador.HMI.Controls.TVBProgressBar();
            this.SuspendLayout();
            // 
            // LoadProgLabel
            // 
            LoadProgLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            LoadProgLabel.Location = new System.Drawing.Point(269, 227);
            LoadProgLabel.Name = "LoadProgLabel";
            LoadProgLabel.Size = new System.Drawing.Size(262, 28);
            LoadProgLabel.Text = "Loading screen ";
            // 
            // pictureBox1
            // 
            pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            pictureBox1.Location = new System.Drawing.Point(269, 121);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(196, 87);
            // 
            // ErrorLabel
            // 
            ErrorLabel.ForeColor = System.Drawing.Color.Black;
            ErrorLabel.Location = new System.Drawing.Point(125, 300);
            ErrorLabel.Name = "ErrorLabel";
            ErrorLabel.Size = new System.Drawing.Size(536, 60);
            ErrorLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // LoadProgProgressBar
            // 
            LoadProgProgressBar.BackColor = System.Drawing.SystemColors.Control;
            LoadProgProgressBar.ForeColor = System.Drawing.Color.DarkBlue;
            LoadProgProgressBar.Location = new System.Drawing.Point(269, 258);
            LoadProgProgressBar.Maximum = 100;
            LoadProgProgressBar.Minimum = 0;
            LoadProgProgressBar.Name = "LoadProgProgressBar";
            LoadProgProgressBar.Orientation = System.Windows.Forms.Orientation.Horizontal;
            LoadProgProgressBar.Size = new System.Drawing.Size(262, 30);
            LoadProgProgressBar.Value = 40;
            // 
            // LoadProgDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(ErrorLabel);
            this.Controls.Add(pictureBox1);
            this.Controls.Add(LoadProgLabel);
            this.Controls.Add(LoadProgProgressBar);
            this.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.Name = "LoadProgDialog";
            this.Size = new System.Drawing.Size(800, 480);
            this.ResumeLayout(false);
        }

        #region Fields

        private IContainer components = null;
        public Jalvador.HMI.Controls.TVBProgressBar LoadProgProgressBar;
        public Label LoadProgLabel;
        private PictureBox pictureBox1;
        public Label ErrorLabel;

        #endregion

        #region Methods
                
        public LoadProgDialog(EventHandler z_ExitEvtHandler)
        {
            this.Visible = false;
            InitializeComponent();
            this.Size = new Size((int)Program.config.ScreenW,(int)Program.config.ScreenH);
            // setup events that cause dialog to go back
            pictureBox1.Click += z_ExitEvtHandler;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if ( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #endregion
    }
}
