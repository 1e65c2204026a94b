using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace SimulatorForm
{
	public partial class About
	{
		/// <summary>
		/// Shows the file versions of this program and of the engine library beside it.
		/// </summary>
		private void About_Load(object sender, System.EventArgs e)
		{
			string this_location = Assembly.GetExecutingAssembly().Location;
			versionText.Text = FileVersionInfo.GetVersionInfo(this_location).FileVersion.Replace(',', '.');
			SetDllVersion(FileVersionInfo.GetVersionInfo(Path.Combine(Path.GetDirectoryName(this_location), "MC400SimulatorLib.dll")).FileVersion.Replace(',', '.'));
		}
	}
}
