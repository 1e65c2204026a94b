using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Interaction logic for EtherCATDiagnosticInfoWizard_SummaryPage.xaml: the last page shows the
	/// collected report; Finish (labelled "Send As Email") mails it through the wizard's Finish handler.
	/// </summary>
	public partial class EtherCATDiagnosticInfoWizard_SummaryPage : WizardPageBase
	{
		internal EtherCATDiagnosticInfoWizard_SummaryPage(EtherCATDiagnosticInfoWizard wizard)
			: base(wizard.Dialog)
		{
			DataContext = wizard;
			InitializeComponent();
			PageName = Localizable.StrSummary;
			Title = Localizable.StrSummaryOfEtherCATDiagnosticInfo;
			FinishButtonText = Localizable.StrSendAsEmail;
		}

		public override bool CanMoveToNextPage
		{
			get { return false; }
		}
	}
}
