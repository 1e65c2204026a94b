namespace Jalvador.HMIComponents.Editor
{
    public class KeyboardTypeSelectorControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.ComboBox comboBoxKbdTypes;

        public KeyboardTypeSelectorControl ()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxKbdTypes = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 3);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Layout for";
            // 
            // comboBoxKbdTypes
            // 
            this.comboBoxKbdTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxKbdTypes.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.comboBoxKbdTypes.FormattingEnabled = true;
            this.comboBoxKbdTypes.Location = new System.Drawing.Point(57, 0);
            this.comboBoxKbdTypes.Name = "comboBoxKbdTypes";
            this.comboBoxKbdTypes.Size = new System.Drawing.Size(121, 21);
            this.comboBoxKbdTypes.Sorted = true;
            this.comboBoxKbdTypes.TabIndex = 1;
            // 
            // KeyboardTypeSelectorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.comboBoxKbdTypes);
            this.Controls.Add(this.label1);
            this.Name = "KeyboardTypeSelectorControl";
            this.Size = new System.Drawing.Size(181, 24);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
