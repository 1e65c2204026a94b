/*
 * Edits the shared Program.config in a tabbed dialog: network addresses, client and server ports,
 * kiosk and hide-mouse flags, UI culture and supplementary keyboard layouts. On load, the controls
 * are filled from the configuration. The locale tab is built from the installed system locales and
 * from the layouts reported by TVBVKPad.LayoutResource. OK writes the fields back and calls
 * SaveConfigFile; Cancel only sets the dialog result. A nested helper enumerates installed locales
 * once per process through a native callback and caches them.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;

using Jalvador.HMI.Controls;

namespace Jalvador.HMIClient
{
	/// <summary>
	/// Summary description for Options.
	/// </summary>
	public class Options : System.Windows.Forms.Form
	{
	    /// <summary>
	    /// Created in Options_Load and disabled again in Options_Closing.
	    /// </summary>
	    private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
	    private System.ComponentModel.IContainer components;
	    private System.Windows.Forms.Button btnCancel;
	    private System.Windows.Forms.Button btnOK;
	    private System.Windows.Forms.Label mcIpLabel;
	    private System.Windows.Forms.Label hmiIpLabel;
	    private System.Windows.Forms.TabControl tabControl1;
	    private System.Windows.Forms.TabPage tabPage1;
	    private System.Windows.Forms.TextBox mcIpAddress;
	    private System.Windows.Forms.Label gatewayIpLabel;
	    private System.Windows.Forms.TextBox gatewayIpAddress;
	    private System.Windows.Forms.TextBox hmiIpAddress;
	    private System.Windows.Forms.TabPage tabPage2;
	    private System.Windows.Forms.TextBox serverPort;
	    private System.Windows.Forms.TextBox clientPort;
	    private System.Windows.Forms.Label label1;
	    private System.Windows.Forms.Label label2;
	    private System.Windows.Forms.TabPage tabPage3;
	    private System.Windows.Forms.CheckBox hide_mouse;
	    private System.Windows.Forms.CheckBox kiosk_mode;
	    private System.Windows.Forms.TabPage tabPage4;
	    private System.Windows.Forms.Label label3;
	    private System.Windows.Forms.ComboBox comboBoxUICulture;
	    private System.Windows.Forms.Panel panelSupplementaryLayouts;
        private System.Windows.Forms.Label label4;

		public Options()
		{
			if (Program.config.TopmostWindow)
			{
				this.TopMost = true;
			}
			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // Any selection that is not a CultureInfo, including no selection, stores null.
            Program.config.Locale = comboBoxUICulture.SelectedItem is System.Globalization.CultureInfo
                ? (comboBoxUICulture.SelectedItem as System.Globalization.CultureInfo).Name : null;

            System.Text.StringBuilder sbKb = new System.Text.StringBuilder(32);
            foreach (Control c in panelSupplementaryLayouts.Controls)
            {
                CheckBox chk = c as CheckBox;
                if (chk != null && chk.Checked && chk.Tag is string)
                {
                    sbKb.Append((string)chk.Tag);
                    sbKb.Append(';');
                }
            }
            // Checked layout tags are joined with ';' and the trailing separator is cut, so tags a
            // and b give "a;b". With none checked the setting becomes null.
            Program.config.ExtraKbdLocales = (sbKb.Length > 0) ? sbKb.ToString(0, sbKb.Length - 1) : null;

            Program.config.MCAddress = mcIpAddress.Text;
            Program.config.LocalAddress = hmiIpAddress.Text;
            Program.config.Gateway = gatewayIpAddress.Text;
            // A port that fails to parse is skipped and the configured value stays as it was.
            // Because the target is Int16, this includes any value above 32767.
            try
            {
                Program.config.Port = Int16.Parse(clientPort.Text);
            }
            catch { }
            try
            {
                Program.config.ServerPort = Int16.Parse(serverPort.Text);
            }
            catch { }
            Program.config.KioskMode = kiosk_mode.Checked;
            Program.config.HideMouse = hide_mouse.Checked;
            Program.config.SaveConfigFile();
            // btnOK has no DialogResult of its own, so setting it here is what closes the modal
            // form.
            this.DialogResult = DialogResult.OK;
        }

	    private class CultureInfoHelper
	    {
	        /// <summary>
	        /// Only LCID_INSTALLED is passed to the enumeration, so locales that are supported but
	        /// not installed are left out.
	        /// </summary>
	        private const int LCID_INSTALLED = 0x00000001;
	        private const int LCID_SUPPORTED = 0x00000002;

	        private delegate int EnumLocalesHandler(string lpLocaleString);

	        [System.Runtime.InteropServices.DllImport("coredll", SetLastError = true)]
	        private static extern int EnumSystemLocales(IntPtr lpLocaleEnumProc, uint dwFlags);

	        /// <summary>
	        /// Held in a static field so the delegate stays reachable while native code holds its
	        /// function pointer. Non-null also marks that the enumeration has already run.
	        /// </summary>
	        private static EnumLocalesHandler m_localesDelegate = null;
	        private static System.Collections.Generic.List<System.Globalization.CultureInfo> m_cultures = null;
	        /// <summary>
	        /// Called once per locale with its identifier as a hexadecimal string. Identifiers that
	        /// fail to parse or resolve are skipped, and returning 1 lets the enumeration continue.
	        /// </summary>
	        private static int EnumLocalesProc(string locale)
	        {
	            try
	            {
	                m_cultures.Add(System.Globalization.CultureInfo.GetCultureInfo(
                        Int32.Parse(locale, System.Globalization.NumberStyles.HexNumber)));
	            }
	            catch { }
	            return 1;
	        }

	        public static System.Globalization.CultureInfo[] GetCultures()
	        {
	            if (m_localesDelegate == null)
	            {
	                m_cultures = new System.Collections.Generic.List<System.Globalization.CultureInfo>();
	                m_localesDelegate = new EnumLocalesHandler(EnumLocalesProc);
	                IntPtr lpLocalesDelegate = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_localesDelegate);
	                EnumSystemLocales(lpLocalesDelegate, LCID_INSTALLED);
	            }
	            // ToArray returns a new array, so a caller can sort it without disturbing the
	            // cached list.
	            return m_cultures.ToArray();
	        }
	    }

	    private void InitLocalePage()
	    {
	        comboBoxUICulture.DisplayMember = "EnglishName";
	        comboBoxUICulture.ValueMember = "Name";
	        System.Globalization.CultureInfo[] cultures = CultureInfoHelper.GetCultures();
	        // Sorting by EnglishName matches the DisplayMember, so the combo box reads
	        // alphabetically.
	        Array.Sort(cultures, delegate(System.Globalization.CultureInfo x, System.Globalization.CultureInfo y)
	                                 { return String.Compare(x.EnglishName, y.EnglishName); });
	        foreach (System.Globalization.CultureInfo culture in cultures)
	        {
	            comboBoxUICulture.Items.Add(culture);
	            // The match is case-insensitive; if nothing matches, or the setting is null, no
	            // culture is preselected.
	            if (String.Compare(culture.Name, Program.config.Locale, StringComparison.OrdinalIgnoreCase) == 0)
	                comboBoxUICulture.SelectedItem = culture;
	        }
	        string[] extraKbdLocales = (Program.config.ExtraKbdLocales != null)
                ? Program.config.ExtraKbdLocales.Split(new char[] { ';' }) : new string[0];
	        int maxWidth = 0;
	        // Checkboxes stack in columns: each one adds its height plus 2 to Y. Once Y has passed
	        // the panel's bottom, the next box starts a new column at Y = 4, shifted right by the
	        // widest box so far plus 8.
	        int endPanelY = panelSupplementaryLayouts.ClientRectangle.Bottom;
	        Point offset = new Point(4, 4);
	        System.Collections.Generic.IList<string> layouts = Jalvador.HMI.Controls.TVBVKPad.LayoutResource.GetLocales();
	        if (layouts != null)
	        {
	            foreach (string layout in layouts)
	            {
	                string layoutVal = layout;
	                // The Tag keeps the raw layout name, which is what gets saved. The visible
	                // text uses the culture's English name when the name resolves to a culture,
	                // and the raw name otherwise.
	                string layoutText = layout;
	                try
	                {
	                    System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.GetCultureInfo(layout);
	                    layoutText = ci.EnglishName;
	                }
	                catch { };
	                CheckBox newChk = new CheckBox();
	                newChk.Text = layoutText;
	                newChk.Tag = layoutVal;
	                if (offset.Y > endPanelY)
	                {
	                    offset.Y = 4;
	                    offset.X += maxWidth + 8;
	                    maxWidth = 0;
	                }
	                if (maxWidth < newChk.Width)
	                    maxWidth = newChk.Width;
	                newChk.Location = offset;
	                offset.Y += newChk.Height + 2;
	                // Layouts listed in the saved setting start checked, compared
	                // case-insensitively.
	                foreach (string extraKb in extraKbdLocales)
	                {
	                    if (String.Compare(extraKb, layout, StringComparison.OrdinalIgnoreCase) == 0)
	                    {
	                        newChk.Checked = true;
	                        break;
	                    }
	                }
	                panelSupplementaryLayouts.Controls.Add(newChk);
	            }
	        }
            else
            {
                // Only a null list shows this label; an empty list leaves the panel blank.
                Label lbl = new Label();
                lbl.Text = "None detected";
                lbl.Location = offset;
                panelSupplementaryLayouts.Controls.Add(lbl);
            }
	    }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

		private void Options_Load(object sender, System.EventArgs e)
		{
			inputPanel1 = new InputPanel();
			int x, y;

			// set the new screenheight visibility to (visible rect right - inputpanel width - absolute x) 
			x = Screen.PrimaryScreen.Bounds.Width - inputPanel1.Bounds.Width - inputPanel1.Bounds.X;
			y = Screen.PrimaryScreen.Bounds.Height - inputPanel1.Bounds.Height - inputPanel1.Bounds.Y;
			inputPanel1.Bounds.Offset(x, y);
			inputPanel1.Enabled = true;

		    // Every setting is loaded into the controls before InitLocalePage runs, which reads
		    // the same configuration for the locale and keyboard choices.
		    mcIpAddress.Text = Program.config.MCAddress;
            hmiIpAddress.Text = Program.config.LocalAddress;
            gatewayIpAddress.Text = Program.config.Gateway;
            clientPort.Text = Program.config.Port.ToString();
            serverPort.Text = Program.config.ServerPort.ToString();
            kiosk_mode.Checked = Program.config.KioskMode;
            hide_mouse.Checked = Program.config.HideMouse;
            InitLocalePage();
		}

		private void Options_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			inputPanel1.Enabled=false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				components.Dispose();
			}
		}


        /// <summary>
        /// Designer layout with four tabs: addresses, ports, mode flags and locales. The locale
        /// tab's panel starts empty and is filled at load time by InitLocalePage.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.mcIpLabel = new System.Windows.Forms.Label();
            this.hmiIpLabel = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.gatewayIpAddress = new System.Windows.Forms.TextBox();
            this.hmiIpAddress = new System.Windows.Forms.TextBox();
            this.mcIpAddress = new System.Windows.Forms.TextBox();
            this.gatewayIpLabel = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.serverPort = new System.Windows.Forms.TextBox();
            this.clientPort = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.hide_mouse = new System.Windows.Forms.CheckBox();
            this.kiosk_mode = new System.Windows.Forms.CheckBox();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.comboBoxUICulture = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panelSupplementaryLayouts = new System.Windows.Forms.Panel();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(82, 204);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(72, 20);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(4, 204);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(72, 20);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // mcIpLabel
            // 
            this.mcIpLabel.Location = new System.Drawing.Point(3, 15);
            this.mcIpLabel.Name = "mcIpLabel";
            this.mcIpLabel.Size = new System.Drawing.Size(130, 20);
            this.mcIpLabel.Text = "Motion Coordinator:";
            // 
            // hmiIpLabel
            // 
            this.hmiIpLabel.Location = new System.Drawing.Point(3, 44);
            this.hmiIpLabel.Name = "hmiIpLabel";
            this.hmiIpLabel.Size = new System.Drawing.Size(130, 20);
            this.hmiIpLabel.Text = "HMI:";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Location = new System.Drawing.Point(4, 4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(453, 194);
            this.tabControl1.TabIndex = 2;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.gatewayIpAddress);
            this.tabPage1.Controls.Add(this.hmiIpAddress);
            this.tabPage1.Controls.Add(this.mcIpAddress);
            this.tabPage1.Controls.Add(this.gatewayIpLabel);
            this.tabPage1.Controls.Add(this.mcIpLabel);
            this.tabPage1.Controls.Add(this.hmiIpLabel);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(445, 165);
            this.tabPage1.Text = "IP Address";
            // 
            // gatewayIpAddress
            // 
            this.gatewayIpAddress.Location = new System.Drawing.Point(140, 72);
            this.gatewayIpAddress.Name = "gatewayIpAddress";
            this.gatewayIpAddress.Size = new System.Drawing.Size(140, 23);
            this.gatewayIpAddress.TabIndex = 6;
            // 
            // hmiIpAddress
            // 
            this.hmiIpAddress.Location = new System.Drawing.Point(140, 43);
            this.hmiIpAddress.Name = "hmiIpAddress";
            this.hmiIpAddress.Size = new System.Drawing.Size(140, 23);
            this.hmiIpAddress.TabIndex = 5;
            // 
            // mcIpAddress
            // 
            this.mcIpAddress.Location = new System.Drawing.Point(140, 14);
            this.mcIpAddress.Name = "mcIpAddress";
            this.mcIpAddress.Size = new System.Drawing.Size(140, 23);
            this.mcIpAddress.TabIndex = 4;
            // 
            // gatewayIpLabel
            // 
            this.gatewayIpLabel.Location = new System.Drawing.Point(3, 73);
            this.gatewayIpLabel.Name = "gatewayIpLabel";
            this.gatewayIpLabel.Size = new System.Drawing.Size(130, 20);
            this.gatewayIpLabel.Text = "Gateway:";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.serverPort);
            this.tabPage2.Controls.Add(this.clientPort);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Location = new System.Drawing.Point(4, 25);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(445, 165);
            this.tabPage2.Text = "Ports";
            // 
            // serverPort
            // 
            this.serverPort.Location = new System.Drawing.Point(140, 43);
            this.serverPort.Name = "serverPort";
            this.serverPort.Size = new System.Drawing.Size(140, 23);
            this.serverPort.TabIndex = 9;
            // 
            // clientPort
            // 
            this.clientPort.Location = new System.Drawing.Point(140, 14);
            this.clientPort.Name = "clientPort";
            this.clientPort.Size = new System.Drawing.Size(140, 23);
            this.clientPort.TabIndex = 8;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(130, 20);
            this.label1.Text = "Client Port:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(130, 20);
            this.label2.Text = "Server Port:";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.hide_mouse);
            this.tabPage3.Controls.Add(this.kiosk_mode);
            this.tabPage3.Location = new System.Drawing.Point(4, 25);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(445, 165);
            this.tabPage3.Text = "Mode";
            // 
            // hide_mouse
            // 
            this.hide_mouse.Location = new System.Drawing.Point(16, 36);
            this.hide_mouse.Name = "hide_mouse";
            this.hide_mouse.Size = new System.Drawing.Size(106, 17);
            this.hide_mouse.TabIndex = 0;
            this.hide_mouse.Text = "Hide Mouse";
            // 
            // kiosk_mode
            // 
            this.kiosk_mode.Location = new System.Drawing.Point(16, 13);
            this.kiosk_mode.Name = "kiosk_mode";
            this.kiosk_mode.Size = new System.Drawing.Size(106, 17);
            this.kiosk_mode.TabIndex = 1;
            this.kiosk_mode.Text = "Kiosk Mode";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.panelSupplementaryLayouts);
            this.tabPage4.Controls.Add(this.label4);
            this.tabPage4.Controls.Add(this.label3);
            this.tabPage4.Controls.Add(this.comboBoxUICulture);
            this.tabPage4.Location = new System.Drawing.Point(4, 25);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(445, 165);
            this.tabPage4.Text = "Locales";
            // 
            // comboBoxUICulture
            // 
            this.comboBoxUICulture.Location = new System.Drawing.Point(140, 14);
            this.comboBoxUICulture.Name = "comboBoxUICulture";
            this.comboBoxUICulture.Size = new System.Drawing.Size(140, 23);
            this.comboBoxUICulture.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(3, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 22);
            this.label3.Text = "UI culture:";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(3, 46);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(237, 22);
            this.label4.Text = "Supplementary keyboard layouts:";
            // 
            // panelSupplementaryLayouts
            // 
            this.panelSupplementaryLayouts.Location = new System.Drawing.Point(4, 72);
            this.panelSupplementaryLayouts.Name = "panelSupplementaryLayouts";
            this.panelSupplementaryLayouts.Size = new System.Drawing.Size(438, 90);
            // 
            // Options
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(460, 231);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.Name = "Options";
            this.Text = "Options";
            this.Load += new System.EventHandler(this.Options_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Options_Closing);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPage4.ResumeLayout(false);
            this.ResumeLayout(false);

        }
	}
}
