/*
 * Code-behind for a resource dictionary. Its click handler flips the shared DisplayIntsInHex
 * setting, saves it, and then propagates the saved settings to the other application domains.
 */
#region

using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.SharedLibrary.Properties;

#endregion

namespace Jalvador.SharedLibrary
{
	public partial class DriveControlResources
	{
		public DriveControlResources()
		{
			InitializeComponent();
		}

		private void DisplayValuesInHex_Click(object sender, RoutedEventArgs e)
		{
			SharedLibSettings settings = SharedLibSettings.Default;
			settings.DisplayIntsInHex = !settings.DisplayIntsInHex;
			settings.Save();
			MPSingletons.App.PropagateSettingsChangesCrossDomains<SharedLibSettings>();
		}
	}
}
