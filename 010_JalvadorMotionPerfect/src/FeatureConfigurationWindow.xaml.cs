using Sid.Windows.Controls;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>	Interaction logic for FeatureConfigurationWindow.xaml.
	/// 			This window chagens the enable/disable state of the available controller
	/// 			features, and also update the feature codes.
	/// 			The FeatureCode file can also be modified from this window.
	/// 			Example of usage:
	/// 			var fc_window = new FeatureConfigurationWindow(controller);
	/// 			var result = fc_window.ShowDialog();
	/// 			if (result == true)
	/// 			{
	/// 				if (fc_window.HasChangedFeatureState == true)	// or HasChangedCode
	/// 				{
	/// 					// controller features has changed
	/// 				}
	/// 			}</summary>
	///
	/// <seealso cref="Window" />
	public partial class FeatureConfigurationWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Extension without the dot; the default file name adds the dot itself.
		/// </summary>
		private const string s_CodeFileExt = "tfc"; // Jalvador Feature Code

		// private Members
		private Controller _controller = null;

		private FeatureCodeFile _codeFile = new FeatureCodeFile();
		private bool _hasChangedCode = false;	// member internal usage.
		private bool _hasChangedFeatureState = false;
		private System.Windows.Controls.ToolTip _tooltipEditAlert;
		private List<FeatureMemo> _memo = new List<FeatureMemo>();

		private CollectionViewSource _features;
		#region notified properties
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private string _codeFileName;
		#endregion

		#region Public access properties.
		public Controller Controller
		{
			get { return _controller; }
		}


		public string FeatureCodeFileName
		{
			get { return _codeFileName; }
			set
			{
				// Notifies only on a real change, so reloading the same file does not refresh the
				// binding.
				if (value != _codeFileName)
				{
					_codeFileName = value;
					NotifyPropertyChanged("FeatureCodeFileName");
				}
			}
		}

		/// <summary>	Gets the full controller access code. </summary>
		///
		/// <value>	The controller security code. </value>
		public string ExtendedSecurityCode
		{
			get
			{
				return _controllerSecurityCode;
			}
		}

		/// Gets and sets a boolean value indicating whether the Features state has changed.
		public bool HasChangedFeatureState
		{
			get { return _hasChangedFeatureState; }
		}
		#endregion

		public FeatureConfigurationWindow(Controller controller)
		{
			if (controller == null)
			{
				throw new ArgumentNullException("controller");
			}


			_controller = controller; // Controller to handle operations get feature list.

			// ------------------- Feature Code Sheet File ---------------

			DataContext = this; // data context is required for binding feature code file name

			// Open and read the feature code sheet, or create a new one.


			SetFeatureCodeFile(GetFeatureCodeFileName());

			///Cash the security code here. We use the 'currently' connected controller to read features.
			/// At the user request, this string can be copied the clipboard to instance an another controller...
			_controllerSecurityCode = _controller.GetSecurityCode();

			InitializeComponent(); // DataContext is used in components by Binding()

			// ------------- Initialize filtered list -----------------
			_features = new CollectionViewSource();
			_features.Source = _controller.Features; // Original list.
			_features.Filter += FeaturesFilter;

			ICollectionView featuresView = _features.View;
			// The grid shows the filtered view, not the controller's list itself.
			__FeatureSelectionContainer.ItemsSource = featuresView;

			// ----------------------------------------
			Title = String.Format(StringTable.TitleFeatureConfiguration_0_, _controller.ProductName);
			Closed += (sender, args) =>
				{
					// The sheet is written only on close and only if a code changed; a write
					// failure is reported and not retried.
					if (_hasChangedCode)
					{
						// Update (write back changes to) code sheet file
						try
						{
							_codeFile.Write(_codeFileName);
						}
						catch (System.Exception)
						{
							MPMessageBox.Show(
								MPMessageBox.Outlook.Error, this,
								StringTable.TitleErrorWritingFile,
								StringTable.StrTheFeatureCodeFileCannotBeOverwritten);
						}
					}
				}
			;
		}


		/////	<summary>	OK button clicked; closes and return True </summary>
		/////
		/////	<param name="sender">	Source of the event. </param>
		/////	<param name="e">	 	Routed event information. </param>
		private void Button_OkClick(object sender, RoutedEventArgs e)
		{
			Close();
		}


		/// <summary>	Botton copy controller code to clipboard. </summary>
		///
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Routed event information. </param>
		private void Botton_CopyControllerCodeToClipboard(object sender, RoutedEventArgs e)
		{
			try
			{
				Clipboard.SetText(__controllerSecurityCode.Text);
			}
			catch (Exception exception)
			{
				Logger.LogMessage(
					LogMessageType.Error,
					exception.Message);
			}
		}

		/// <summary>	Botton copy controller type to clipboard. </summary>
		///
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Routed event information. </param>
		private void Botton_CopyControllerTypeToClipboard(object sender, RoutedEventArgs e)
		{
			try
			{
				Clipboard.SetText(__controllerType.Text);
			}
			catch (Exception exception)
			{
				Logger.LogMessage(
					LogMessageType.Error,
					exception.Message);
			}
		}

		private void Cell_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			Controller.Feature feature = e.Row.DataContext as Controller.Feature;

			// On editing Feature Code, alert if a code was setup.
			if (e.Column == __columnCode
				&& e.EditingEventArgs != null
				&& feature != null
				&& !String.IsNullOrEmpty(feature.Code))
			{
				string strFmt = StringTable.StrDoYouWantToChangeTheCodeForFeature_0_1_CurrentCodeIs_2_;
				string content = String.Format(strFmt, feature.Number, feature.Name, feature.Code);

				var result = MPMessageBox.Show(
					MPMessageBox.Outlook.Question, this,
					StringTable.TitleFeatureCodeChange,
					content,
					TaskDialogButton.OKCancel);
				if (result != TaskDialogResult.OK)
				{
					e.Cancel = true;
					return;
				}
			}
		}


		/// <summary>	Shows the edit alert tooltip on an element, or hides it. </summary>
		///
		/// <param name="fe">	The element to show the alert on; null to hide it. </param>
		private void ShowAlertToolTip(FrameworkElement fe)
		{
			// Only one alert exists at a time; the previous one is closed and detached from its
			// target before a new one is made.
			if (_tooltipEditAlert != null)
			{
				FrameworkElement target = _tooltipEditAlert.PlacementTarget as FrameworkElement;
				if (target != null)
				{
					_tooltipEditAlert.IsOpen = false;
					target.ToolTip = null;
				}
			}
			if (fe != null)
			{
				ToolTip tooltip = new ToolTip();
				tooltip.PlacementTarget = fe;
				tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				tooltip.Content = StringTable.TitleTakeCareToCheckThat0ZeroIsNotConfusedWithOAnd1OneIsNotConfusedWithI;
				tooltip.StaysOpen = true;
				fe.ToolTip = tooltip;
				// Opened explicitly because it must show at once on edit, not on hover; StaysOpen
				// keeps it until ShowAlertToolTip(null).
				tooltip.IsOpen = true; // ShowToolTipAlert, on Edit (Can change immediately).
				_tooltipEditAlert = tooltip;
			}
		}

		/// <summary>	Preparing Cell for edit. </summary>
		///
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Preparing cell for edit event information. </param>
		private void Cell_PrepareForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
		{
			// Feature code edition, To show a edit cell alert.
			if (e != null
				&& e.Column.DisplayIndex == __columnCode.DisplayIndex)
			{
				ShowAlertToolTip(e.EditingElement);
			}

			if (e != null)
			{
				TextBox tw = TextBoxFromCell(e.EditingElement);
				if (tw != null)
				{
					// Focused so typing goes straight into the code box without an extra click.
					tw.Focus();
				}
			}
		}

		/// <summary>	Text box from cell. </summary>
		///
		/// <param name="element">	The element. </param>
		///
		/// <returns>	null if it fails, else a TextBox. </returns>
		private static TextBox TextBoxFromCell(FrameworkElement element)
		{
			ContentPresenter contentPresenter = element as ContentPresenter;
			DataTemplate template = contentPresenter != null ? contentPresenter.ContentTemplate : null;
			// The editing element of a template column is a ContentPresenter; the name must match
			// the TextBox in the XAML template and is found with the presenter as templated
			// parent.
			TextBox tw = template != null ? template.FindName("__textBoxEnableCode", contentPresenter) as TextBox : null;
			return tw;
		}

		/// <summary>	Cell edit ending. </summary>
		///
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Data grid cell edit ending event information. </param>
		private void Cell_EditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			// Cleared by a right mouse press on the code cell, this flag cancels exactly the next
			// edit ending and is then restored, so the edit-ending after it proceeds normally.
			if (_allowCancelEdit == false)
			{
				e.Cancel = true;
				_allowCancelEdit = true; // for second try
			return; // e.Cancel should only be set once.
			}

			// Set while a committed code is being processed; the message box and the deferred
			// re-edit can raise another edit ending, which returns here without touching the
			// tooltip or the code.
			if (_inCancelEdit == true)
			{
				return; // as first, just allow read mode.
			}

			// Handle Specific for 'Column Code'
			ShowAlertToolTip(null); // Hide the tooltip alert.

			if (e.EditAction == DataGridEditAction.Cancel)
			{
				TextBox tw = TextBoxFromCell(e.EditingElement);
				if (tw != null)
				{
					Controller.Feature feature = e.EditingElement.DataContext as Controller.Feature;
					if (feature != null)
					{
						tw.Text = feature.Code; // On Escape key, reset the original code (before editing).
					}
				}

				return;
			}

			try
			{
				// Avoid re-entry (on Focus lost...)
				_inCancelEdit = true;

				Controller.Feature feature = e.EditingElement.DataContext as Controller.Feature;
				if (feature != null)
				{
					TextBox tw = TextBoxFromCell(e.EditingElement);
					if (tw != null)
					{
						// Trimmed, so whitespace-only input counts as empty and takes the reset
						// branch below.
						feature.Code = tw.Text.Trim();
						if (!String.IsNullOrEmpty(feature.Code))
						{
							Action deferCellEditing = null;
							DataGridCellInfo ci = __FeatureSelectionContainer.CurrentCell;

							if (FeatureEnable(feature))
							{
								_codeFile.SetFeatureCode(_controller.SecurityCode, feature.Number, feature.Code);
							}
							else
							{
								MPMessageBox.Show(
									MPMessageBox.Outlook.Error, this,
									StringTable.TitleCodeFailed,
									StringTable.StrTheCodeWasRejectedByController);
								// Reset previous code
								FeatureMemo memo = _memo.FirstOrDefault(f => f.Feature.Number == feature.Number);
								if (memo != null)
								{
									feature.Code = memo.Code;
								}

								// Keeps the cell in edit mode after a rejected code, so the
								// checkbox path cannot run FeatureEnable for this feature while
								// the old code is being restored.
								e.Cancel = true; // Temporary cancels editing (avoid access to FeatureEnable() for example setting NO)

								// Defer editing the cell until after the focus shift from handling the message box.
								this.Dispatcher.BeginInvoke(deferCellEditing = () =>
									{
										__FeatureSelectionContainer.CurrentCell = ci;
										__FeatureSelectionContainer.SelectedItem = feature;
										__FeatureSelectionContainer.BeginEdit();
									}, System.Windows.Threading.DispatcherPriority.ContextIdle);
							}
						}
						else
						{
							// An emptied code removes the entry from the sheet and makes the
							// cleared code the new baseline, so FeatureEnable will not resend it.
							_codeFile.ResetFeatureCode(_controller.SecurityCode, feature.Number);
							// Reset feature memo enable state when code is reset.
							FeatureMemo memo = _memo.FirstOrDefault(f => f.Feature.Number == feature.Number);
							if (memo != null)
							{
								memo.Update();
							}

							_hasChangedCode = true;
						}
					}
				}
			}
			finally
			{
				_inCancelEdit = false;
			}
		}


		/// <summary>	Enable check box click. </summary>
		///
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Routed event information. </param>
		private void Enable_CheckBox_Click(object sender, RoutedEventArgs e)
		{
			if (sender is FrameworkElement)
			{
				Controller.Feature feature = (sender as FrameworkElement).DataContext as Controller.Feature;
				if (feature != null)
				{
					CheckBox cb = sender as CheckBox;
					if (cb != null)
					{
						feature.IsEnabled = (cb.IsChecked == true);
						if (!FeatureEnable(feature))
						{
							feature.IsEnabled = !feature.IsEnabled;
							cb.IsChecked = feature.IsEnabled;
						}
					}
				}
			}
		}

		/// <summary>	Feature enable. </summary>
		///
		/// <param name="feature">	The feature. </param>
		///
		/// <returns>	True if it succeeds, false if it fails. </returns>
		private bool FeatureEnable(Controller.Feature feature)
		{
			FeatureMemo memo = _memo.
				FirstOrDefault(fm => fm.Feature == feature);

			// A feature with no memo, or with no change since its baseline, returns true without
			// contacting the controller. The memo list is filled when a file is read or
			// created.
			if (memo != null)
			{
				// On "isEnabled" changed, or new defined "Code" for the feature
				if (memo.IsEnabledModified || memo.IsCodeModified)
				{
					try
					{
						// Sends both the current enabled state's code and number; the controller
						// decides acceptance, and an ApplicationException is the only failure that
						// is caught and logged.
						_controller.EnableFeature(feature.Number, feature.Code);
						// Update the original feature number...
						_controller.UpdateFeatures();
						_hasChangedFeatureState = true;

						// Update changes on feature code of feature code sheet.
						_hasChangedCode |= memo.IsCodeModified; // Avoid to reset _hasChangedCode (false) on next features validation.

						// Moves the baseline to the accepted state, so the same change is not sent
						// again. On failure the baseline stays, and the next call retries.
						memo.Update();
						return true;
					}
					catch (ApplicationException exception)
					{
						Logger.LogMessage(LogMessageType.Error,
							String.Format(StringTable.ErrFeatureManagementX, exception.Message));
						return false;
					}
				}
			}

			// else No errors, no changes...
			return true;
		}

		/// <summary>	Import file click. </summary>
		///
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Routed event information. </param>
		private void ImportFile_Click(object sender, RoutedEventArgs e)
		{
			string fn = ChooseFile(StringTable.TitleImportFile);
			if (String.IsNullOrEmpty(fn))
			{
				return;
			}

			MergeFeatureCodeFile(fn);
		}

		/// <summary>	Change file click. </summary>
		///
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Routed event information. </param>
		private void ChangeFile_Click(object sender, RoutedEventArgs e)
		{
			string fn = ChooseFile(StringTable.TitleChangeFile);
			if (String.IsNullOrEmpty(fn))
			{
				return;
			}

			// The setting is saved only when the file was read or created.
			if ( SetFeatureCodeFile(fn))
			{
				Jalvador.MotionPerfect.Properties.Settings.Default.FeatureCodeFile = fn;
				Jalvador.MotionPerfect.Properties.Settings.Default.Save();
			}
		}

		/// <summary>	New file click. </summary>
		///
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Routed event information. </param>
		private void NewFile_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new FileSaveDialog("s_CodeFileExt");

			dlg.Title = StringTable.TitleNewCodeFile;
			dlg.FileName = "";
			dlg.Filter = StringTable.FilterFeatureCodeFiles + s_CodeFileExt;
			dlg.DefaultExt = s_CodeFileExt;
			var result = dlg.ShowDialog(System.Windows.Window.GetWindow(this));
			if (result.GetValueOrDefault())
			{
				try
				{
					System.IO.FileStream fs = System.IO.File.Create(dlg.FileName);
					if (fs != null)
					{
						fs.Close();
						SetFeatureCodeFile(dlg.FileName);
					}
				}
				catch (Exception)
				{
					MPMessageBox.Show(
						MPMessageBox.Outlook.Error, this,
						StringTable.TitleErrorCreatingFile,
						StringTable.StrTheFeatureCodeFileCannotBeCreated);
				}
			}
		}

		/// <summary>	Default file click. </summary>
		///
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Routed event information. </param>
		private void DefaultFile_Click(object sender, RoutedEventArgs e)
		{
			// An empty setting makes GetFeatureCodeFileName fall back to the default path.
			Jalvador.MotionPerfect.Properties.Settings.Default.FeatureCodeFile = String.Empty;
			Jalvador.MotionPerfect.Properties.Settings.Default.Save();

			SetFeatureCodeFile(GetFeatureCodeFileName());
		}

		#region Feature code file choice and management

		/// <summary>	Choose file. </summary>
		///
		/// <param name="title">	The title. </param>
		///
		/// <returns>	null if it fails, else a string. </returns>
		private string ChooseFile(string title)
		{
			var dlg = new FileOpenDialog("s_CodeFileExt");
			dlg.Title = title;
			dlg.FileName = "";
			dlg.Filter = StringTable.FilterFeatureCodeFiles + s_CodeFileExt;
			dlg.DefaultExt = s_CodeFileExt;
			var result = dlg.ShowDialog(System.Windows.Window.GetWindow(this));
			if (result.GetValueOrDefault())
			{
				return dlg.FileName;
			}

			return null; // if it fails.
		}

		/// <summary>	Sets a feature code file. </summary>
		///
		/// <param name="fileName">	Filename of the file. </param>
		///
		/// <returns>	true if it succeeds, false if it fails. </returns>
		private bool SetFeatureCodeFile(string fileName)
		{
			// Both are cleared first, so a failed read leaves no memos and an empty sheet;
			// FeatureCodeFileName is then cleared and pending changes dropped, so no file is overwritten.
			_memo.Clear(); // On load, requires to clear for reloaded...
			_codeFile.Clear();

			if (System.IO.File.Exists(fileName))
			{
				try
				{
					// Read the codes from file
					_codeFile.Read(fileName);
					// Update feature descriptors with codes from file
					foreach (Controller.Feature feature in _controller.Features)
					{
						// Each memo is taken after its code is set, so the loaded code and enabled
						// state become the baseline.
						feature.Code = _codeFile.GetFeatureCode(_controller.SecurityCode, feature.Number);
						_memo.Add(new FeatureMemo(feature));
					}

					FeatureCodeFileName = fileName; // Binding to showed name file
					return true;
				}
				catch (Exception exception)
				{
					string title = StringTable.TitleErrorReadingFile;
					string content =
						StringTable.StrFile + fileName + "\n" +
						StringTable.StrError_ + exception.Message + "\n\n" +
						StringTable.StrNoFeatureCodesHaveBeenRead;
					MPMessageBox.Show(
						MPMessageBox.Outlook.Error, this,
						title,
						content);
					FeatureCodeFileName = null;
					_hasChangedCode = false;
				}
			}
			else
			{
				// File doesn't exist so we will create one.
				try
				{
					// A missing file is created empty at once; memos are taken from the current
					// features.
					using (System.IO.FileStream fs = System.IO.File.Create(fileName))
					{
						; // Close file ...
					}

					foreach (Controller.Feature feature in _controller.Features)
					{
						_memo.Add(new FeatureMemo(feature));
					}

					FeatureCodeFileName = fileName;
					return true;
				}
				catch (Exception)
				{
					MPMessageBox.Show(
						MPMessageBox.Outlook.Error, this,
						StringTable.TitleErrorCreatingFile,
						StringTable.StrTheFeatureCodeFileCannotBeCreated);
				}
			}

			return false;
		}

		/// <summary>	Merges feature code file from merge from file. </summary>
		///
		/// <param name="fileName">	Filename of the file. </param>
		private void MergeFeatureCodeFile(string fileName)
		{
			// A path that no longer exists is ignored without any message.
			if (System.IO.File.Exists(fileName))
			{
				try
				{
					// Read the codes from file
					_codeFile.ImportFile(fileName);
					// Update feature descriptors with codes from file
					foreach (Controller.Feature feature in _controller.Features)
					{
						var code = _codeFile.GetFeatureCode(_controller.SecurityCode, feature.Number);
						feature.Code = code;
					}

					_hasChangedCode = true; // Saved at close...
				}
				catch (Exception)
				{
					MPMessageBox.Show(
						MPMessageBox.Outlook.Error, this,
						StringTable.TitleErrorReadingFile,
						StringTable.StrTheFeatureCodeFileCannotBeRead);
				}
			}
		}

		/// <summary>	Gets a feature code file name. </summary>
		///
		/// <returns>	The feature code file name. </returns>
		private string GetFeatureCodeFileName()
		{
			if (String.IsNullOrEmpty(Settings.Default.FeatureCodeFile.Trim()))
			{
				// The default name is "FeatureCodes.tfc" under the application data folder.
				return String.Format(@"{0}\FeatureCodes.{1}",
					AppFolders.s_AppDataAbsFolder,
					s_CodeFileExt);
			}

			return Settings.Default.FeatureCodeFile;
		}
		#endregion

		private void MoreInfo_Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			if ((MainWindow.MPV3Help != null) && MainWindow.MPV3Help.HelpExists())
			{
				MainWindow.MPV3Help.LaunchHelp();
			}
		}

		private void ActivateCodeEditorCell(Controller.Feature feature)
		{
			DataGridCellInfo cellInfo = new DataGridCellInfo(feature, __columnCode);
			// Commits any pending row edit first, so its edit ending runs before the current cell
			// moves.
			__FeatureSelectionContainer.CommitEdit(DataGridEditingUnit.Row, true);

			__FeatureSelectionContainer.CurrentCell = cellInfo;

			__FeatureSelectionContainer.BeginEdit();
		}

		/// <summary>	Preview mouse right Feature Enable button down. 
		/// 			Used to Cancel Escapre key Cell Editing, when a previous problem 
		/// 			occured on Enabling the Feature. </summary>
		///
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Mouse button event information. </param>
		private void EnableCodeCell_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			_allowCancelEdit = false;
		}

		/// <summary>	Preview mouse left button Feature Enable down. </summary>
		///
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Mouse button event information. </param>
		private void EnableFeatureCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DataGridCell cell = sender as DataGridCell;
			if (cell != null)
			{
				Controller.Feature feature = cell.DataContext as Controller.Feature;
				if (feature != null)
				{
					__FeatureSelectionContainer.SelectedItem = feature;
					if (!feature.IsEnabled) // Engage the code, enable
					{
						if (!feature.HasCode)
						{
							ActivateCodeEditorCell(feature);
							// Handled so the checkbox never toggles: a disabled feature without a
							// code opens its code cell instead, and enabling happens when that
							// code is committed.
							e.Handled = true; // To stop Check Box firing (only switch to edit mode, and no Check Control occurred)
						}
					}
				}

				return;
			}

			// Reached only when the sender is not a DataGridCell.
			this.DataGridCell_PreviewMouseLeftButtonDown(sender, e);
		}

		///	<summary>	Display all features check box; Check/UnCheck event handler. </summary>
		///
		/// <param name="sender">	Source of the event. </param>
		/// <param name="e">	 	Routed event information. 
		/// 					Clears then update features.</param>
		private void DisplayAllFeatures_CheckedUnchecked(object sender, RoutedEventArgs e)
		{
			// Checked and Unchecked can fire during InitializeComponent, before _features is
			// assigned.
			if (IsLoaded)
			{
				// Reassigning the Filter handler makes the view re-run the filter with the new
				// setting.
				_features.Filter -= FeaturesFilter;
				_features.Filter += FeaturesFilter; // set filter again.
				Settings.Default.Save();

				Solution.PropagateSettingsChangesCrossDomains<Settings>();
			}
		}

		/// <summary>	Features filter. </summary>
		///
		/// <param name="sender">	Features collection container. </param>
		/// <param name="e">		Tested item (features). </param>
		private void FeaturesFilter(object sender, FilterEventArgs e)
		{
			// Show visible features; unknown ones only when all features are to be displayed.
			Controller.Feature item = e.Item as Controller.Feature;
			// Unknown features are hidden unless DisplayUnknownFeatures is set; invisible features
			// are always hidden.
			e.Accepted = (item != null)
				&& item.IsVisible
				&& (Settings.Default.DisplayUnknownFeatures || !item.IsUnknown);
		}

		#region fields - member internal usage.
		private string _controllerSecurityCode;
		private bool _inCancelEdit; // to force edition 
		private bool _allowCancelEdit = true;
		#endregion fields
		/// <summary>	Private class, used to memorize the enable/code state of features.
		/// 			This allows to "cancel" - i.e resetting older state, of feature change
		/// 			state. Memorized on loadning the FeatureCode file.
		/// </summary>
		private class FeatureMemo
		{
			private Controller.Feature _current;
			private bool _isEnabled;
			private string _code = String.Empty;

			internal FeatureMemo(Controller.Feature feature)
			{
				this._current = feature;
				this._isEnabled = feature.IsEnabled;
				this._code = feature.Code;
			}

			internal string Code { get { return _code; } }

			///	<summary>	Query if this instance is feature code modified. </summary>
			///
			/// <returns>	true if feature code modified, false if not. </returns>
			internal bool IsCodeModified
			{
				// Ordinal string comparison: null and an empty string count as different codes.
				get { return _current.Code != _code; }
			}

			///	<summary>	Query if this instance is enabled modified. </summary>
			///
			/// <returns>	true if enabled modified, false if not. </returns>
			internal bool IsEnabledModified
			{
				get { return _current.IsEnabled != _isEnabled; }
			}

			/// <summary>	Updates this instance. </summary>
			internal void Update()
			{
				this._isEnabled = _current.IsEnabled;
				this._code = _current.Code;
			}


			/// <summary>	Get the feature. </summary>
			/// <value>	The feature. </value>
			internal Controller.Feature Feature
			{
				get { return _current; }
			}
		}
	}
}
