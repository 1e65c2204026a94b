using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using PluginLibrary;

namespace SimulatorForm
{
	public partial class Main
	{
		Thread simulator;	/* engine thread */

		/// <summary>
		/// The run and SD card flags live in unmanaged memory because the engine polls them; the
		/// panel images are: stopped, running, running with the LED off (blink).
		/// </summary>
		public unsafe Main()
		{
			InitializeComponent();
			mainToolTip = new System.Windows.Forms.ToolTip(components);
			run = (int*)Marshal.AllocHGlobal(sizeof(int));
			sdcard = (int*)Marshal.AllocHGlobal(sizeof(int));
			*run = 0;
			*sdcard = 0;
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Main));
			background_image = new Image[] {
				(Image)resources.GetObject("panel_stopped"),
				(Image)resources.GetObject("panel_running"),
				(Image)resources.GetObject("panel_running_blink") };
			BackgroundImage = background_image[0];
			ContextMenuStrip = mainPopupMenu;
		}

		/// <summary>
		/// Puts the panel back where it was last dragged to, if that is still on a screen, and
		/// starts the engine.
		/// </summary>
		private void Main_Load(object sender, System.EventArgs e)
		{
			string position = parameters.read("position");
			if (position != null)
			{
				string[] v = position.Split(' ');
				int x, y;
				if (v.Length >= 2 && int.TryParse(v[0], out x) && int.TryParse(v[1], out y) && IsOnScreen(new Rectangle(new Point(x, y), Size)))
				{
					Location = new Point(x, y);
				}
			}
			set_hint();
			startToolStripMenuItem_Click(sender, e);
		}

		void Main_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				track_mouse = true;
				track_start = e.Location;
			}
		}

		private unsafe void startToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if (simulator == null || !simulator.IsAlive)
			{
				*run = 1;
				simulator = new Thread(new ParameterizedThreadStart(simulator_thread)) { IsBackground = true, Name = "simulator" };
				simulator.Start(this);
				startToolStripMenuItem.Enabled = false;
				stopToolStripMenuItem.Enabled = true;
			}
		}

		private unsafe void stopToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			*run = 0;
			if (simulator != null)
			{
				simulator.Join();
				simulator = null;
			}
			startToolStripMenuItem.Enabled = true;
			stopToolStripMenuItem.Enabled = false;
		}

		private unsafe void sdcardToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			*sdcard = (*sdcard == 0) ? 1 : 0;
			sdcardToolStripMenuItem.Checked = (*sdcard != 0);
		}

		/// <summary>
		/// Chooses the SD card folder; it is kept for this address and port and the engine uses it
		/// from its next start.
		/// </summary>
		private void optionsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			using (FolderBrowserDialogEx.FolderBrowserDialog dialog = new FolderBrowserDialogEx.FolderBrowserDialog())
			{
				dialog.path = parameters.read("sdcard_directory");
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					string error_message = "";
					if (parameters.store("sdcard_directory", dialog.path, true, ref error_message) == false)
					{
						System.Windows.Forms.MessageBox.Show(error_message, "MC400Simulator", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					set_hint();
				}
			}
		}

		/// <summary>
		/// Blinks the run LED while the engine runs; a change of the running state refreshes the
		/// tooltip (the engine reports its firmware version) and the menu.
		/// </summary>
		private void blink_Tick(object sender, System.EventArgs e)
		{
			blink_state = (blink_state + 1) & 1;
			if (controller_running != last_controller_running)
			{
				last_controller_running = controller_running;
				set_hint();
			}
			BackgroundImage = background_image[(controller_running == 0) ? 0 : 1 + blink_state];
		}

		void ShowHelp()
		{
			Help.ShowHelp(this, Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MC400Simulator.chm"));
		}

		/// <summary>
		/// The final stop: the engine and the pipe server.
		/// </summary>
		unsafe void stop()
		{
			*run = 0;
			if (simulator != null)
			{
				simulator.Join();
				simulator = null;
			}
			if (parameters != null)
			{
				parameters.stop();
			}
		}

		/// <summary>
		/// Runs the engine on this simulator's address and MPE port until the run flag is cleared.
		/// </summary>
		unsafe void simulator_thread()
		{
			Controller controller = new Controller(new IPAddress((long)uint.Parse(parameters.read("ip_address"))), int.Parse(parameters.read("mpe_port")), parameters.read("flash_file"), parameters.read("sdcard_directory"));
			systemVersion = controller.SystemVersion;
			controller_running = 1;
			try
			{
				if (!controller.Run(run, sdcard))
				{
					System.Windows.Forms.MessageBox.Show(controller.Error, "MC400Simulator", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			finally
			{
				controller_running = 0;
			}
		}
	}
}
