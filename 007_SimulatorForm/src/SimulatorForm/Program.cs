using System;
using System.Windows.Forms;

namespace SimulatorForm
{
	/// <summary>
	/// The start: settings from the arguments (or a /register, /unregister or /remove action), a
	/// check of them, the pipe that hands them to the IDE, then the front panel.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			using (Main f = new Main())
			{
				if (f.load_parameters(args) && f.validate_parameters())
				{
					f.run_pipe_server();
					Application.Run(f);
				}
			}
		}
	}
}
