/*
 * Configuration page of the diagnostic wizard; it lets the user pick a custom script file and
 * starts collection when moving on.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Interaction logic for EtherCATDiagnosticInfoWizard_ConfigPage.xaml
	/// </summary>
#pragma warning disable 56523 // This statement prevents the warning that the class name does not match the file name.
	public partial class EtherCATDiagnosticInfoWizard_ConfigPage : WizardPageBase
#pragma warning restore 56523
	{
		const string _extScript = "mpv3_scr";

		private EtherCATDiagnosticInfoWizard _wizard;

		internal EtherCATDiagnosticInfoWizard_ConfigPage(EtherCATDiagnosticInfoWizard wizard)
			: base(wizard.Dialog)
		{
			// Exposes the wizard to the page's XAML as resource "Wizard"; _wizard is assigned
			// inside the initializer, before InitializeComponent runs.
			this.Resources.MergedDictionaries.Add(new ResourceDictionary
			{
				{ "Wizard", _wizard = wizard }
			});
			InitializeComponent();
			PageName = Localizable.StrConfigure;
			Title = Localizable.StrConfigureDiagnosticInfoCollectionOptions;
		}

		public override bool OnNextPage()
		{
			// Queues the collection first; CollectInfoAsync returns at once, so the base call
			// still moves to the next page.
			_wizard.CollectInfoAsync();
			return base.OnNextPage();
		}

		private void OnBrowse_Click(object sender, RoutedEventArgs e)
		{
			FileOpenDialog dlg = new FileOpenDialog(_extScript);
			dlg.Filter = Localizable.StrMPv3ScriptFile + _extScript + Localizable.StrAllFiles;
			dlg.DefaultExt = _extScript;
			// The dialog opens on the current file, and the name changes only when the user
			// confirms.
			dlg.FileName = _wizard.CustomScriptFileName;
			if (dlg.ShowDialog() == true)
				_wizard.CustomScriptFileName = dlg.FileName;
		}
	}
}
