/*
 * Lets the user pick a firmware file with the out extension and stores its path in the shared
 * Context.FileName, which alone decides whether Next is enabled. On activation the page tries to
 * connect the controller if it is not connected, and it opens the file dialog at once when no file
 * is chosen yet; the Browse button reopens the dialog. Next runs Context.ValidateFile and keeps
 * the page open with a reported error when validation fails, and a reset clears the file name.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
	public partial class LoadFirmwareWizardPage_ChooseFile : LoadFirmwareWizardPage
	{
		/// <summary>
		/// Extension without the dot, used both in the dialog filter strings and as the dialog's
		/// default extension.
		/// </summary>
		private const string _extCoff = "out";

		public LoadFirmwareWizardPage_ChooseFile(WizardDialog dlg) :
			base(StringTable.StrChooseFile, StringTable.StrChooseFileDescription, dlg)
		{
			InitializeComponent();
		}

		#region Constructor

		public LoadFirmwareWizardPage_ChooseFile()
		{
			InitializeComponent();
		}

		#endregion

		#region WizardPageBase interface

		public override bool CanMoveToNextPage
		{
			get
			{
				return !string.IsNullOrEmpty(Context.FileName);
			}

			set
			{
				// Assigns the base flag and branches on the assigned value; the getter above
				// ignores that flag and checks only Context.FileName.
				if (base.CanMoveToNextPage = value)
					PromptText = WizardPageBase.DefaultPromptText;
				else
					PromptText = string.Empty;
			}
		}

		public override void OnActivatePage()
		{
			if (CanMoveToNextPage)
				PromptText = WizardPageBase.DefaultPromptText;
			else
				PromptText = string.Empty;

			if (!Controller.IsConnected)
			{
				// Any exception from the connection attempt is swallowed, so the page still
				// activates and can still ask for a file.
				try
				{
					CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
						{
							Controller.IsConnected = true;
						},
						new SimpleCommunicationsContext(),500
					);
					
				}
				catch
				{
				}
			}
			if (string.IsNullOrEmpty(Context.FileName))
			{
                GetFileName();
			}
		}

		public override void OnResetPage()
		{
			base.OnResetPage();

			Context.FileName = string.Empty;
		}

		public override bool OnNextPage()
		{
			bool verified = false;
			string errorMessage = Context.ValidateFile(out verified);
			if (!verified)
			{
				Wizard.ReportError(errorMessage);
				return false;
			}
			return true;
		}


		#endregion

		private void _btnBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			GetFileName();
		}

		void GetFileName()
		{
			SharedLibrary.XSD.systemSoftwareConfig_t sysSoftwareConfig = Context.SystemSoftwareConfig;
			string filter;
			string sysFileNamePrefix;
			if (sysSoftwareConfig != null)
			{
				sysFileNamePrefix = sysSoftwareConfig.SystemFilePrefix;
				// With a config the filter has two entries: one built from the config's file
				// prefix, then a general one, both ending in the extension.
				filter = string.Format(StringTable.CoffFilesFilterForX, sysFileNamePrefix) + _extCoff +
					"|" + StringTable.CoffFilesFilter + _extCoff;
		}
			else
			{
				filter = StringTable.CoffFilesFilter + _extCoff;
			}

			FileOpenDialog dlg = new FileOpenDialog(_extCoff);
			dlg.Title = StringTable.StrChooseFile;
			dlg.Filter = filter;
			dlg.FilterIndex = 0;
			dlg.DefaultExt = _extCoff;
			bool? showDlg = dlg.ShowDialog(this.Wizard);

			// Only a true dialog result stores the file; cancelling leaves the previous name and
			// prompt unchanged.
			if (showDlg.GetValueOrDefault() && showDlg.HasValue)
			{
				Context.FileName = dlg.FileName;
				if (base.CanMoveToNextPage)
					PromptText = WizardPageBase.DefaultPromptText;
				else
					PromptText = string.Empty;

				// Raised so bindings re-read the getter, which now checks the newly stored name.
				this.NotifyPropertyChanged("CanMoveToNextPage");
			}
		}
	}
}
