/*
 * A WPF window that manages the controllers in the Solution.Instance singleton through routed
 * commands bound to its project list. Commands add a controller after a connect dialog and a
 * duplicate check, remove selected controllers, open or close their main windows, and load, open
 * or save-as solutions through AppSolution. The Loaded handler derives the startup checkbox from
 * the AutoLoadSolution setting, and OnClosing writes it back only if Loaded ran. Closing only
 * hides the window while controller windows stay open; otherwise a dirty solution is saved and the
 * solution reset, and dirty settings are saved in both cases.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Linq;
using Microsoft.Win32;
using Sid.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.Properties;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for SolutionManagerWindow.xaml
	/// </summary>
	public partial class SolutionManagerWindow : Window, System.ComponentModel.INotifyPropertyChanged
	{
		#region INotifyPropertyChanged Support

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Copies the event to a local so a handler removed between the null check and the call
		/// cannot cause a null reference.
		/// </summary>
		private void NotifyPropertyChanged(string propName)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
		}

		#endregion

		private bool _loadSolutionOnStartup;
		public bool LoadSolutionOnStartup
		{
			get { return _loadSolutionOnStartup; }
			set
			{
				// Raises PropertyChanged only on a real change, so bindings are not refreshed for
				// a repeated value.
				if (_loadSolutionOnStartup != value)
				{
					_loadSolutionOnStartup = value;
					NotifyPropertyChanged("LoadSolutionOnStartup");
				}	
			}
		}

		public SolutionManagerWindow()
		{
			Loaded += (s, a) => 
			{
				hasBeenLoaded = true;
				Solution sln = Solution.Instance;
				// True when both the setting and the solution's file name are null or empty, or
				// when they match ignoring case; e.g. setting "A.mpv3sol" and file name
				// "a.MPV3SOL" gives true.
				LoadSolutionOnStartup = (
					( string.IsNullOrEmpty(Settings.Default.AutoLoadSolution) && string.IsNullOrEmpty(sln.FileName) )
					|| ( string.Compare( Settings.Default.AutoLoadSolution, sln.FileName, true ) == 0 ) );
			} ;

			// The Loaded handler is attached before InitializeComponent, so it is in place before
			// the window can load.
			InitializeComponent();
		}

		/// <summary>
		/// Set by the Loaded handler; without it OnClosing would write the setting from
		/// LoadSolutionOnStartup's default false for a window that never loaded.
		/// </summary>
		private bool hasBeenLoaded = false;
		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Solution sln = Solution.Instance;

			if (hasBeenLoaded)
			{
				// Checked remembers this solution; unchecked clears the setting only if it names
				// this solution, leaving another solution's auto-load entry untouched.
				if (LoadSolutionOnStartup == true)
				{
					Settings.Default.AutoLoadSolution = sln.FileName;
				}
				else
				{
					if (string.Compare(Settings.Default.AutoLoadSolution, sln.FileName, true) == 0)
						Settings.Default.AutoLoadSolution = null;
				}
			}

			// Only close the window for real when the last controller window is closed.
			if (sln.NoOpenWindows)
			{
				if (sln.IsDirty)
				{
					AppSolution app = AppSolution.Current;
					app.SaveSolution();
				}

				sln.Reset();
			}
			else
			{
				// Only hide - don't force the window to be closed

				// Avoid issues triggered by INotifyProperty bindings during form closing and re-closing
				// (and thus re-opening/re-showing)
				Hide();

				// Cancelling keeps this window instance alive so it can be shown again later.
				e.Cancel = true;
			}

			// Reached both on a real close and on a hide, so a changed AutoLoadSolution is
			// persisted either way.
			if (Settings.Default.IsDirty)
			{
				Settings.Default.Save();
			}
		}


		public static RoutedUICommand Cmd_AddController = new RoutedUICommand();
		private void Cmd_AddController_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Solution sln = Solution.Instance;
			// tryToConnect and settings carry the dialog's last values into the next pass, so
			// after a duplicate warning the dialog reopens with what the user entered.
			ConnectionState tryToConnect = ConnectionState.Linked;
			ConnectionSettings settings = null;
			bool duplicateConnection = false;

			do
			{
				if (!sln.IsSolution)
				{
					// Outside solution mode the user must first agree to save as a solution; any
					// answer but Ok abandons the command.
					if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, StringTable.StrMultipleControllers, StringTable.StrNeedToSaveAsSolution, TaskDialogButton.OKCancel, TaskDialogResult.Ok) != TaskDialogResult.Ok)
						return;
				}

				var wnd = new WindowConnectToController(settings, false);
				wnd.Owner = this;
				wnd.TryToConnect = tryToConnect;

				if ((wnd.ShowDialog() ?? false) == false)
					return;

				duplicateConnection = sln.CheckDuplicateConnection( wnd.Settings );

				// Ok on the duplicate warning abandons the add; any other answer leaves
				// duplicateConnection true, so the loop reopens the dialog.
				if (duplicateConnection && (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, StringTable.TitleDuplicatedConnection, StringTable.StrSuchConnectionAlreadyExistsInTheSolution, TaskDialogButton.OKCancel, TaskDialogResult.None) == TaskDialogResult.Ok))
					return;

				tryToConnect = wnd.TryToConnect;
				settings = wnd.Settings;
			}
			while (duplicateConnection);

			// First add in the controller now so that the issue of needing to save changes - in solution mode - doesn't remove
			// said settings.
			SolutionItemWrapper ret = sln.CreateItem();

			ret.ApplyConnectionSettings(settings);
			ret.Item.StartupState = tryToConnect;

			// If save-as is cancelled or fails, the newly created item is disposed so it does not
			// stay in the solution.
			if (!sln.IsSolution)
			{
				if (!SaveSolutionAs())
				{
					ret.Dispose();
					return;
				}
			}

			ret.Item.OpenMainWindow(false);
		}

		private void Cmd_AddController_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.ContinueRouting = false;
		}

		public static RoutedUICommand Cmd_RemoveController = new RoutedUICommand();
		private void Cmd_RemoveController_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, StringTable.TitleRemoveControllers, StringTable.StrDoYouWantToRemoveSelectedControllers, TaskDialogButton.OKCancel, TaskDialogResult.None) != TaskDialogResult.Ok)
				return;
			
			// Re-reads index 0 each pass and stops only when SelectedItems is empty, so each
			// Dispose is relied on to take its wrapper out of the selection.
			for (/**/ ; __ProjectList.SelectedItems.Count > 0 ; /**/)
			{
				var siw = (__ProjectList.SelectedItems[0] as SolutionItemWrapper);

				siw.Dispose();
			}

			e.Handled = true;
		}
		private void Cmd_RemoveController_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only when something is selected but not every item, so at least one
			// controller always remains.
			e.CanExecute = ((__ProjectList.SelectedItems.Count > 0) && (__ProjectList.SelectedItems.Count != __ProjectList.Items.Count));
			e.ContinueRouting = false;
		}

		public static RoutedUICommand Cmd_OpenControllerWindow = new RoutedUICommand();
		private void Cmd_OpenControllerWindow_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (SolutionItemWrapper siw in __ProjectList.SelectedItems)
			{
				siw.Item.ExecuteInMyContext((si) =>
				{
					// Opens a main window only for items that have none, so already open windows
					// are left as they are.
					if (si.MainWindow == null)
						si.OpenMainWindow(true);
				}
				);
			}

			e.Handled = true;
		}
		private void Cmd_OpenControllerWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled when at least one selected item has no main window.
			e.CanExecute = __ProjectList.SelectedItems.OfType<SolutionItemWrapper>().Count(siw => siw.Item_HasMainWindow == false) > 0;
			e.ContinueRouting = false;
		}

		public static RoutedUICommand Cmd_CloseControllerWindow = new RoutedUICommand();
		private void Cmd_CloseControllerWindow_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (SolutionItemWrapper siw in __ProjectList.SelectedItems)
			{
				siw.Item.ExecuteInMyContext((si) =>
				{
					var wnd = si.MainWindow;

					if (wnd != null)
					{
						// Close is queued on the window's own dispatcher rather than called
						// directly, so it runs on that window's thread and this loop does not wait
						// for it.
						wnd.Dispatcher.BeginInvoke(new Action(wnd.Close));
					}
				}
				);
			}

			e.Handled = true;
		}
		private void Cmd_CloseControllerWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = __ProjectList.SelectedItems.OfType<SolutionItemWrapper>().Count(siw => siw.Item_HasMainWindow) > 0;
			e.ContinueRouting = false;
		}

		public static RoutedUICommand Cmd_DefaultSolution = new RoutedUICommand();
		private void Cmd_DefaultSolution_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			AppSolution app = AppSolution.Current;
			bool result = false;

			try
			{
				app.SaveSolutionIfDirty();
				app.LoadDefaultSolution();
				result = true;
			}
			catch (Exception ex)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.StrSolutionLoadError, ex.Message);
			}

			//Use the sln singleton instead of the one that was used in the above try/catch because LoadDefaultSolution() resets it.
			var sln = Solution.Instance;
			// Windows open only after a successful load of a non-empty solution; on failure the
			// error is shown and nothing is opened.
			if (result == true && sln.IsEmpty == false)
			{
				sln.OpenAllMainWindows();
			}

			e.Handled = true;
		}
		public static RoutedUICommand Cmd_OpenSolution = new RoutedUICommand();
		private void Cmd_OpenSolution_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			AppSolution app = AppSolution.Current;
			var dlg = new Jalvador.SharedLibrary.FileOpenDialog(".mpv3sol");
			dlg.FileName = "";
			dlg.Filter = Solution.s_MPV3SolutionFileDlgWildcards;
			dlg.DefaultExt = ".mpv3sol";
			// Lets the user name a file that does not exist yet.
			dlg.CheckFileExists = false;

			if (dlg.ShowDialog(System.Windows.Window.GetWindow(this)) ?? false)
			{
				bool result = false;

				try
				{
					app.SaveSolutionIfDirty();

					app.LoadSolution(dlg.FileName);
					result = true;
				}
				catch (Exception ex)
				{
					MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.StrSolutionLoadError, ex.Message);
				}

				//Use the sln singleton instead of the one that was used in the above try/catch because LoadSolution resets it.
				var sln = Solution.Instance;
				if (result == true && sln.IsEmpty == false)
				{
					sln.OpenAllMainWindows();
				}
			}

			e.Handled = true;
		}
		public static RoutedUICommand Cmd_SaveSolutionAs = new RoutedUICommand();
		/// <summary>
		/// Returns SaveChooseName's result; an exception is shown as an error and reported as
		/// false, which Cmd_AddController uses to discard the new item.
		/// </summary>
		private bool SaveSolutionAs()
		{
			try
			{
				var sln = Solution.Instance;
				return sln.SaveChooseName();
			}
			catch (Exception ex)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.StrSolutionSaveError, ex.Message);

				return false;
			}
		}
		private void Cmd_SaveSolutionAs_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			SaveSolutionAs();
			e.Handled = true;
		}

		private void OnClickClose(object sender, System.Windows.RoutedEventArgs e)
		{
			// Goes through OnClosing, so this may only hide the window.
			Close();
		}
	}
}
