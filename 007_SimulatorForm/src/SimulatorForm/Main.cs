/*
 * Borderless skinned window for the simulator: yellow pixels are transparent, and a context menu
 * plus the F5, Shift+F5 and Ctrl+F1 keys run start, stop and help. While track_mouse is set, mouse
 * moves drag the window. Releasing the left button stores the new position in
 * communications_parameters under "position". The tooltip shows assembly versions, the firmware
 * version and settings read from the same parameters. load_parameters must run first, since the
 * other parameter methods and the drag end use that object.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using FolderBrowserDialogEx;
using PluginLibrary;
namespace SimulatorForm
{
	/// <summary>
	/// Summary description for Main.
	/// </summary>
	public partial class Main : System.Windows.Forms.Form
	{
		/// <summary>
		/// True while a drag is in progress; cleared when the left button is released.
		/// </summary>
		bool track_mouse;
		unsafe int* run, sdcard;
		volatile int controller_running, last_controller_running;
		int blink_state;
		/// <summary>
		/// Reference point subtracted from the window location to get the drag offset.
		/// </summary>
		Point track_start;
		Image[] background_image;
		string systemVersion;
		/// <summary>
		/// Null until load_parameters creates it.
		/// </summary>
		communications_parameters parameters;

		private System.Windows.Forms.ContextMenuStrip mainPopupMenu;
		ToolStripMenuItem startToolStripMenuItem;
		ToolStripMenuItem stopToolStripMenuItem;
		ToolStripSeparator toolStripSeparator1;
		ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.Timer blink;
		private ToolStripMenuItem optionsToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem aboutToolStripMenuItem;
		private ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolTip mainToolTip;
		private System.Windows.Forms.ToolStripMenuItem sdcardToolStripMenuItem;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Wires each menu item to its handler and starts the blink timer enabled at 500 ms. The
		/// window has no border, and yellow is its transparency colour.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
			this.mainPopupMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sdcardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.blink = new System.Windows.Forms.Timer(this.components);
			this.mainPopupMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainPopupMenu
			// 
			this.mainPopupMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startToolStripMenuItem,
            this.stopToolStripMenuItem,
            this.sdcardToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.toolStripSeparator2,
            this.helpToolStripMenuItem,
            this.aboutToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
			this.mainPopupMenu.Name = "mainPopupMenu";
			this.mainPopupMenu.Size = new System.Drawing.Size(153, 192);
			// 
			// startToolStripMenuItem
			// 
			this.startToolStripMenuItem.Name = "startToolStripMenuItem";
			this.startToolStripMenuItem.ShortcutKeyDisplayString = "";
			this.startToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
			this.startToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.startToolStripMenuItem.Text = "Start";
			this.startToolStripMenuItem.Click += new System.EventHandler(this.startToolStripMenuItem_Click);
			// 
			// stopToolStripMenuItem
			// 
			this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
			this.stopToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F5 | System.Windows.Forms.Keys.Shift)));
			this.stopToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.stopToolStripMenuItem.Text = "Stop";
			this.stopToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
			// 
			// sdcardToolStripMenuItem
			// 
			this.sdcardToolStripMenuItem.Name = "sdcardToolStripMenuItem";
			this.sdcardToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.sdcardToolStripMenuItem.Text = "SD Card";
			this.sdcardToolStripMenuItem.Click += new System.EventHandler(this.sdcardToolStripMenuItem_Click);
			// 
			// optionsToolStripMenuItem
			// 
			this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
			this.optionsToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.optionsToolStripMenuItem.Text = "Options...";
			this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(149, 6);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+F1";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.helpToolStripMenuItem.Text = "Help";
			this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.aboutToolStripMenuItem.Text = "About...";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(149, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.ShortcutKeyDisplayString = "Alt+F4";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.exitToolStripMenuItem.Text = "Exit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// blink
			// 
			this.blink.Enabled = true;
			this.blink.Interval = 500;
			this.blink.Tick += new System.EventHandler(this.blink_Tick);
			// 
			// Main
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ClientSize = new System.Drawing.Size(128, 402);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Main";
			this.Text = "JalvadorSimulator";
			this.TransparencyKey = System.Drawing.Color.Yellow;
			this.Load += new System.EventHandler(this.Main_Load);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Main_MouseUp);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Main_MouseDown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Main_MouseMove);
			this.mainPopupMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		void Main_MouseUp(object sender, MouseEventArgs e)
		{
			if ( e.Button == MouseButtons.Left )
			{
				track_mouse = false;
				string error_message;
				// Bounds.Y and Bounds.Top are equal, so a 402-pixel-high window at (100,50) stores
				// "100 50 50 452".
				string v=string.Format ("{0} {1} {2} {3}",Bounds.X,Bounds.Y,Bounds.Top,Bounds.Bottom);
				error_message="";
				// On failure store fills error_message, which is then shown in an error box.
				if ( parameters.store ( "position",v,true,ref error_message  ) == false )
				{
					System.Windows.Forms.MessageBox.Show (error_message,"MC400Simulator",MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
			}
		}

		void Main_MouseMove(object sender, MouseEventArgs e)
		{
			if ( track_mouse )
			{
				int offx = e.Location.X;
				int offy = e.Location.Y;
				Rectangle main = Bounds;
				// The new location is the cursor plus the offset of the window from track_start.
				// With the window at (200,100), track_start (10,5) and the cursor at (15,8), it
				// moves to (205,103).
				int y_delta = main.Y - track_start.Y;
				int x_delta = main.X - track_start.X;

				// Width and height of 0 are ignored because only Location is specified.
				SetBounds ( offx + x_delta,offy + y_delta,0,0,BoundsSpecified.Location );
			}
		}

		private void exitToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			Close ();
		}

		private void Main_FormClosing(object sender,FormClosingEventArgs e)
		{
			// Runs the Stop handler and then stop, so closing the window also shuts the simulator
			// down.
			stopToolStripMenuItem_Click ( sender, e );
			stop ();
		}

		private void aboutToolStripMenuItem_Click(object sender,System.EventArgs e)
		{
			About about = new About ();
			about.SetSystem ( systemVersion );
			about.ShowDialog ();
		}

		private void helpToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowHelp ();
		}

		/// <summary>
		/// Static thread entry; data must be a Main, otherwise the cast throws.
		/// </summary>
		static void simulator_thread(object data)
		{
			((Main)data).simulator_thread();
		}

		void set_hint()
		{
			
			string this_location=Assembly.GetExecutingAssembly().Location;
			// The library is expected beside the running assembly; GetVersionInfo throws if it is
			// missing.
			string simulator_library=Path.Combine ( Path.GetDirectoryName ( this_location),@"MC400SimulatorLib.dll");
			mainToolTip.SetToolTip ( this, string.Format (
				"Simulator GUI: Version={0} Date={1}\n" +
				"Simulator LIB: Version={2} Date={3}\n" +
				"Firmware Version: {4}\r\n" +
				"{5}" +
				"IP={6}\r\n" +
				"MPE port={7}\r\n" +
				"REMOTE port={8}\r\n" +
				"HMI port={9}\r\n"  +
				"IEC port={10}\r\n"  +
				"TextFileLoader port={11}\r\n" +
				"TextFileLoader No Protocol port={12}\r\n"  +
				"MODBUS/TCP port={13}\r\n" +
				"FLASH file={14}\r\n" +
				"SDCARD path={15}",
				FileVersionInfo.GetVersionInfo(this_location).FileVersion.Replace(',','.'), File.GetLastWriteTime(this_location ) .ToString ( "yyyy/MM/dd@hh:mm:ss" ), 
				FileVersionInfo.GetVersionInfo(simulator_library).FileVersion.Replace(',','.'), File.GetLastWriteTime(simulator_library ).ToString ( "yyyy/MM/dd@hh:mm:ss" ), 
				systemVersion,
				"",
				parameters.read("hostname"),
				parameters.read("mpe_port"),
				parameters.read("remote_port"),
				parameters.read("hmi_port"),
				parameters.read("iec_port"),
				parameters.read("text_file_loader_port"),
				parameters.read("text_file_loader_np_port"),
				parameters.read("modbus_tcp_port"),
				parameters.read("flash_file"),
				parameters.read("sdcard_directory")
				) );
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Get rid of managed resources.
				try
				{
					// Runs before the components are disposed; base.Dispose sits in finally, so it
					// runs even if stop throws.
					stop();
					if (components != null)
					{
						components.Dispose();
					}
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				// Get rid of unmanaged resources.
				base.Dispose(false);
			}
		}

		protected override bool	ProcessCmdKey	(ref Message msg,Keys keyData)
		{
			switch  ( keyData )
			{
				case // <F5> key
					Keys.F5:
					this.startToolStripMenuItem_Click(this,null);
					break;
				case // <Shift>+<F5> key
					Keys.F5|Keys.Shift:
					this.stopToolStripMenuItem_Click(this,null);
					break;
				case // <Ctrl>+<F1> key
					Keys.F1|Keys.Control:
					this.helpToolStripMenuItem_Click(this,null);
					break;
				default:
					break;
			}
			// Returns false in every case, so after any matching handler runs, the key still goes
			// on to default processing.
			return( false );
		}

		public bool load_parameters(string[] args)
		{
			// Each call replaces the previous parameter set and returns the result of load.
			parameters = new communications_parameters ();
			return parameters.load ( args );
		}

		public bool run_pipe_server()
		{
			return parameters.run_pipe_server ();
		}

		public bool validate_parameters()
		{
			return parameters.validate_parameters ();
		}

		public bool IsOnScreen(Point form_top_left)
		{
			Screen[] screens = Screen.AllScreens;
			foreach ( Screen screen in screens )
			{
				Rectangle screenRectangle = screen.WorkingArea;
				// True as soon as any screen's working area contains the top-left point.
				if ( screenRectangle.Contains ( form_top_left ) == true )
					return true;
			}
			return false;
		}

		public bool IsOnScreen(Rectangle form_rectangle)
		{
			Screen[] screens = Screen.AllScreens;
			foreach ( Screen screen in screens )
			{
				Rectangle screenRectangle = screen.WorkingArea;
				// The whole rectangle must fit inside one screen's working area, so a window
				// straddling two monitors gives false.
				if ( screenRectangle.Contains ( form_rectangle ) == true )
					return true;
			}
			return false;
		}
	}
}
