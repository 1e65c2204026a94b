/*
 * A wizard page for RTEX drive parameters whose data context and navigation both come from a
 * STARTUPProgramEditor. Next, previous and activation are forwarded to the editor. The public
 * setters let the title, description, close button text and the back and next buttons be changed
 * from outside.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
	/// <summary>
	/// Interaction logic for PanasonicRTEXModifyStartupProgramWizardPage.xaml.
	/// </summary>
	public partial class PanasonicRTEXModifyStartupProgramWizardPage : WizardPageBase
	{
		internal PanasonicRTEXModifyStartupProgramWizardPage(WizardDialog dialog, STARTUPProgramEditor startupProgramParser)
			:
			base(Properties.Localizable.StrRTEXDrives, Properties.Localizable.StrProcessParametersOfPanasonicRTEXDrives, dialog)
		{
			// The editor serves as both the binding source and the navigation handler, and it is
			// assigned before the XAML content is built.
			this.DataContext = MySTARTUPProgramParser = startupProgramParser;
			InitializeComponent();
		}

		internal STARTUPProgramEditor MySTARTUPProgramParser { get; private set; }

		public void SetTitle(string title)
		{
			this.Title = title;
		}

		public void SetDescription(string description)
		{
			this.Description = description;
		}

		public void SetCloseButtonText(string text)
		{
			// A null value restores the default close button text.
			this.CloseButtonText = text ?? DefaultCloseButtonText;
		}

		private bool _canMoveToPrevPage = true;

		public override bool CanMoveToPrevPage
		{
			get
			{
				return _canMoveToPrevPage;
			}
		}

		/// <summary>
		/// Notifies only on an actual change, so bound controls refresh once per change.
		/// </summary>
		public void EnableMoveToPrevPage(bool enable)
		{
			if (_canMoveToPrevPage != enable)
			{
				_canMoveToPrevPage = enable;
				this.NotifyPropertyChanged("CanMoveToPrevPage");
			}
		}

		private bool _canMoveToNextPage = true;

		public override bool CanMoveToNextPage
		{
			get
			{
				return _canMoveToNextPage;
			}
		}

		public void EnableMoveToNextPage(bool enable)
		{
			if (_canMoveToNextPage != enable)
			{
				_canMoveToNextPage = enable;
				this.NotifyPropertyChanged("CanMoveToNextPage");
			}
		}

		public override bool OnNextPage()
		{
			return MySTARTUPProgramParser.OnNextPage();
		}

		public override bool OnPrevPage()
		{
			return MySTARTUPProgramParser.OnPrevPage();
		}

		public override void OnActivatePage()
		{
			MySTARTUPProgramParser.OnActivatePage();
		}

		/// <summary>
		/// Restores the title and description that were given to the constructor, undoing any
		/// earlier SetTitle or SetDescription calls.
		/// </summary>
		public override void OnDeactivatePage()
		{
			this.SetTitle(Properties.Localizable.StrRTEXDrives);
			this.SetDescription(Properties.Localizable.StrProcessParametersOfPanasonicRTEXDrives);
		}
	}
}
