/*
 * Runs a three-page wizard that collects diagnostic text from the slave devices of an EtherCAT
 * module and mails it as an attachment. The wizard object builds the dialog and its pages, fills a
 * flat list of initialized devices in a background operation, and is the object the pages bind to.
 * Header checkboxes write their state into the matching property of every device row through
 * reflection, and a change to a row's Selected resets that row's ESC, SII and MDP flags.
 * Collection parses one script, runs it once for each selected device in a cancelable thread and
 * appends each result to DiagnosticsReport. The script choice and dump flags are loaded from the
 * XML registry at construction and saved when the dialog closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ScriptEngine;
using Jalvador.CommunicationsLibrary;



namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Interaction logic for EtherCATDiagnosticInfoWizard_CollectPage.xaml
	/// </summary>
	public partial class EtherCATDiagnosticInfoWizard_CollectPage : WizardPageBase
	{
		/// <summary>
		/// Both start enabled; CollectInfo turns them off for the length of a collection and back
		/// on in its finally block.
		/// </summary>
		private bool _canMoveToPrevPage = true;
		private bool _canMoveToNextPage = true;

		/// <summary>
		/// The wizard becomes the DataContext, so the page's bindings resolve against the wizard's
		/// properties.
		/// </summary>
		internal EtherCATDiagnosticInfoWizard_CollectPage(EtherCATDiagnosticInfoWizard wizard) : base(wizard.Dialog)
		{
			DataContext = wizard;
			InitializeComponent();
			PageName = Localizable.StrCollect;
			Title = Localizable.StrCollectDiagnosticInformation;
		}

		public override bool CanMoveToPrevPage
		{
			get { return _canMoveToPrevPage; }
		}

		/// <summary>
		/// Notifies only when the value really changes, so repeated calls with the same value raise
		/// nothing.
		/// </summary>
		public void EnableMoveToPrevPage(bool enable)
		{
			if (_canMoveToPrevPage != enable)
			{
				_canMoveToPrevPage = enable;
				NotifyPropertyChanged("CanMoveToPrevPage");
			}
		}

		public override bool CanMoveToNextPage
		{
			get { return _canMoveToNextPage; }
		}

		public void EnableMoveToNextPage(bool enable)
		{
			if (_canMoveToNextPage != enable)
			{
				_canMoveToNextPage = enable;
				NotifyPropertyChanged("CanMoveToNextPage");
			}
		}
	}

	/// <summary>
	/// Implements IUIHelper so CollectInfo can register this object as CancelableOperation.UIHelper
	/// while scripts run.
	/// </summary>
	internal class EtherCATDiagnosticInfoWizard : NotifyPropertyChangedBase, CancelableOperation.IUIHelper
	{
		/// <summary>
		/// Registry content name and attribute names for the saved settings. The UseCustomScript
		/// and CustomScriptFileName keys also serve as property-change names, so their text must
		/// stay equal to those property names.
		/// </summary>
		const string _keyContentName = "wizard_EtherCATDiagnosticInfo";
		const string _keyConfig = "Config";
		const string _keyUseCustomScript = "UseCustomScript";
		const string _keyCustomScriptFileName = "CustomScriptFileName";
		const string _keyDumpESC = "DumpESC";
		const string _keyDumpSII = "DumpSII";
		const string _keyDumpMDP = "DumpMDP";

		#region IUIHelper Members

		void CancelableOperation.IUIHelper.ShowUIAndContinue()
		{
			// In this script, we do not need to show any dialog, so,
			// just keep it empty and do nothing.
		}

		#endregion // IUIHelper Members




		// The information to collect about an EtherCAT device.
		public class DeviceInfo : NotifyPropertyChangedBase
		{
			/// <summary>
			/// Set once by the constructor; the row itself only carries flags about this device.
			/// </summary>
			public EtherCATDevice Device { get; private set; }

			// "Selected" states whether to collect this module or not.
			bool _selected = true;
			public bool Selected
			{
				get { return _selected; }
				set
				{
					if (_selected != value)
					{
						_selected = value;
						NotifyPropertyChanged("Selected");
					}
				}
			}

			// "ESC" states whether to collect the ESC registers or not.
			bool _esc = true;
			public bool ESC
			{
				get { return _esc; }
				set
				{
					if (_esc != value)
					{
						_esc = value;
						NotifyPropertyChanged("ESC");
					}
				}
			}

			// "SII" states whether to collect the SII or not.
			bool _sii = true;
			public bool SII
			{
				get { return _sii; }
				set
				{
					if (_sii != value)
					{
						_sii = value;
						NotifyPropertyChanged("SII");
					}
				}
			}

			// "MDP" states whether to collect the MDP or not.
			bool _mdp = true;
			public bool MDP
			{
				get { return _mdp; }
				set
				{
					if (_mdp != value)
					{
						_mdp = value;
						NotifyPropertyChanged("MDP");
					}
				}
			}

			public DeviceInfo(EtherCATDevice device)
			{
				Device = device;
			}
		}

		// Header of "Selected", "ESC", "SII" and "MDP" items.
		public class HeaderInfo : NotifyPropertyChangedBase
		{
			public string Title { get; private set; }
			/// <summary>
			/// The DeviceInfo property that this header drives; OnHeaderInfoPropertyChanged writes
			/// IsChecked into it on every row.
			/// </summary>
			public PropertyInfo PropertyInfo { get; private set; }
			bool _isChecked = true;
			public bool IsChecked
			{
				get { return _isChecked; }
				set
				{
					if (_isChecked != value)
					{
						_isChecked = value;
						NotifyPropertyChanged("IsChecked");
					}
				}
			}

			public HeaderInfo(string title, PropertyInfo propertyInfo)
			{
				Title = title;
				PropertyInfo = propertyInfo;
			}
		}

		/// <summary>
		/// All drives DeviceInfo.Selected, and the other three drive the flag of the same name. The
		/// constructor creates all four before LoadFromXml sets their state.
		/// </summary>
		public HeaderInfo All { get; private set; }
		public HeaderInfo ESC { get; private set; }
		public HeaderInfo SII { get; private set; }
		public HeaderInfo MDP { get; private set; }

		private DeviceInfo _currentDevice;
		public DeviceInfo CurrentDevice
		{
			get { return _currentDevice; }
			set
			{
				if (_currentDevice != value)
				{
					_currentDevice = value;
					NotifyPropertyChanged("CurrentDevice");
				}
			}
		}

		private double _progress;
		public double Progress
		{
			get { return _progress; }
			set
			{
				if (_progress != value)
				{
					_progress = value;
					NotifyPropertyChanged("Progress");
				}
			}
		}

		/// <summary>
		/// Starts at -1 ticks, and CollectInfoAsync resets it to that value at the start of each
		/// collection.
		/// </summary>
		private TimeSpan _remainingTime = TimeSpan.FromTicks(-1);
		public TimeSpan RemainingTime
		{
			get { return _remainingTime; }
			set
			{
				if (_remainingTime != value)
				{
					_remainingTime = value;
					NotifyPropertyChanged("RemainingTime");
				}
			}
		}

		private string _errorMessage;
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set
			{
				if (_errorMessage != value)
				{
					_errorMessage = value;
					NotifyPropertyChanged("ErrorMessage");
				}
			}
		}

		private EtherCATDiagnosticInfoWizard_SummaryPage _summaryPage;

		#region Properties

		private bool _useCustomScript;
		public bool UseCustomScript
		{
			get { return _useCustomScript; }
			set
			{
				if (_useCustomScript != value)
				{
					_useCustomScript = value;
					NotifyPropertyChanged(_keyUseCustomScript);
				}
			}
		}

		private string _customScriptFileName;
		public string CustomScriptFileName
		{
			get { return _customScriptFileName; }
			set
			{
				if (_customScriptFileName != value)
				{
					_customScriptFileName = value;
					NotifyPropertyChanged(_keyCustomScriptFileName);
				}
			}
		}

		private string _diagnosticsReport;
		public string DiagnosticsReport
		{
			get { return _diagnosticsReport; }
			set
			{
				if (_diagnosticsReport != value)
				{
					_diagnosticsReport = value;
					NotifyPropertyChanged("DiagnosticsReport");
				}
			}
		}

		public EtherCATModuleControl ModuleControl { get; private set; }

		#endregion // Properties

		#region Pages

		private WizardDialog _dialog;
		public WizardDialog Dialog
		{
			get { return _dialog; }
		}

		private EtherCATDiagnosticInfoWizard_ConfigPage _configPage;
		public EtherCATDiagnosticInfoWizard_ConfigPage ConfigPage
		{
			get { return _configPage; }
		}

		private EtherCATDiagnosticInfoWizard_CollectPage _collectPage;
		public EtherCATDiagnosticInfoWizard_CollectPage CollectPage
		{
			get { return _collectPage; }
		}

		public EtherCATDiagnosticInfoWizard_SummaryPage SummaryPage
		{
			get { return _summaryPage; }
		}

		#endregion // Pages

		#region Flat list

		/// <summary>
		/// The constructor replaces this initializer's instance before PopulateDevices runs; the
		/// list is exposed as a plain IEnumerable.
		/// </summary>
		ObservableCollectionEx<DeviceInfo> _flatDevicesList = new ObservableCollectionEx<DeviceInfo>();
		public IEnumerable FlatDevicesList
		{
			get { return _flatDevicesList; }
		}

		/// <summary>
		/// Clears the list, then in a CancelableOperation thread initializes the module and each
		/// child that is not yet initialized. A row is added only for a child that ends up
		/// initialized, and each row's PropertyChanged is hooked so Selected changes reach
		/// OnDeviceInfoPropertyChanged.
		/// </summary>
		void PopulateDevices()
		{
			_flatDevicesList.Clear();

			CancelableOperation.ExecuteInThread((oc) =>
			{
				CancelableOperation.Progress.LogMessage("Initializing devices...");
				var moduleControl = ModuleControl;

				// Initialize the EtherCAT module.
				if (moduleControl.IsInitialized != true)
					moduleControl.Initialize(false, false, oc);

				// Initialize can leave the module uninitialized; in that case, or when there are
				// no children, the list stays empty and no error is raised.
				if (moduleControl.IsInitialized != true)
					return;

				// If no slave is found on the module, then simply return.
				if (moduleControl.Children == null || moduleControl.Children.Count() == 0)
					return;

				foreach (var device in moduleControl.Children)
				{
					// Initialize the slave device.
					if (device.IsInitialized != true)
						device.Initialize(false, false, oc);

					if (device.IsInitialized == true)
					{
						var deviceInfo = new DeviceInfo(device);
						deviceInfo.PropertyChanged += OnDeviceInfoPropertyChanged;
						_flatDevicesList.Add(deviceInfo);
					}
				}
			}, new SimpleCommunicationsContext(), 500);
		}

		#endregion // FlatList

		/// <summary>
		/// Only while a collection is running is closing checked against operations in progress;
		/// the helper's result decides whether the close is cancelled.
		/// </summary>
		void OnWizardCancel(object sender, CancelEventArgs e)
		{
			if (_isFetching)
				e.Cancel = CancelableOperation.DisplayMessageIfAnyOperationsInProgress(_dialog, null);
		}

		/// <summary>
		/// Recipients come from the problem-report setting split on commas, semicolons and spaces,
		/// each one trimmed. The report is written to a temp file and attached. Any failure,
		/// sending included, is shown in an error box instead of propagating.
		/// </summary>
		void OnWizardFinish(object sender, EventArgs e)
		{
			try
			{
				MAPIMessage eMail = new MAPIMessage();
				eMail.Subject = Localizable.StrReportEtherCATDiagnosticsInfo;
				eMail.Body = SharedLibrary.Properties.Localizable.StrThisMailWasGeneratedByMotionPerfectReportSystem;

				string[] emailAddresses = SharedLibrary.Properties.SharedLibSettings.Default.UserProblemReportEmail.Split(new char[] { ',', ';', ' ' });
				foreach (string emailAddress in emailAddresses)
					eMail.AddRecepientTO(emailAddress.Trim());

				{
					// The file name is fixed, so each finish overwrites the file left by the
					// previous one.
					string tempPath = Path.Combine(Path.GetTempPath(), "EtherCATDiagnostics.txt");
					System.IO.File.WriteAllText(tempPath, DiagnosticsReport);
					eMail.AddAttachment(tempPath);
					eMail.Send();
				}
			}
			catch (Exception ex)
			{
				MPMessageBox.Show(
					MPMessageBox.Outlook.Error,
					_dialog,
					SharedLibrary.Properties.Localizable.TitleCannotSendReport,
					ex.Message);
			}
		}

		/// <summary>
		/// Copies a header's IsChecked into its property on every row. For All this sets Selected,
		/// which fires OnDeviceInfoPropertyChanged for each row: unchecking All clears each row's
		/// three flags, and checking it again copies the ESC, SII and MDP header states back into
		/// them.
		/// </summary>
		private void OnHeaderInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			HeaderInfo hi = sender as HeaderInfo;
			if (hi == null)
				return;

			foreach (DeviceInfo item in _flatDevicesList)
			{
				hi.PropertyInfo.SetValue(item, hi.IsChecked, null);
			}
		}

		/// <summary>
		/// Ties a row's flags to its selection: selecting copies the current header states, and
		/// deselecting clears all three. Changes to ESC, SII or MDP themselves are ignored here.
		/// </summary>
		private void OnDeviceInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			DeviceInfo di = sender as DeviceInfo;
			if (di == null)
				return;

			if (e.PropertyName == "Selected")
			{
				if (di.Selected)
				{
					di.ESC = ESC.IsChecked;
					di.SII = SII.IsChecked;
					di.MDP = MDP.IsChecked;
				}
				else
				{
					di.ESC = false;
					di.SII = false;
					di.MDP = false;
				}
			}
		}


		/// <summary>
		/// Order matters here. The headers exist before LoadFromXml sets their IsChecked, which
		/// fires OnHeaderInfoPropertyChanged while the device list is still empty. The list is
		/// recreated and PopulateDevices is called before the pages are built.
		/// </summary>
		public EtherCATDiagnosticInfoWizard(EtherCATModuleControl moduleControl)
		{
			ModuleControl = moduleControl;

			var type = typeof(DeviceInfo);
			All = new HeaderInfo(Localizable.StrAll, type.GetProperty("Selected"));
			All.PropertyChanged += OnHeaderInfoPropertyChanged;
			ESC = new HeaderInfo(Localizable.StrESC, type.GetProperty("ESC"));
			ESC.PropertyChanged += OnHeaderInfoPropertyChanged;
			SII = new HeaderInfo(Localizable.StrSII, type.GetProperty("SII"));
			SII.PropertyChanged += OnHeaderInfoPropertyChanged;
			MDP = new HeaderInfo(Localizable.StrMDP, type.GetProperty("MDP"));
			MDP.PropertyChanged += OnHeaderInfoPropertyChanged;

			// Load from xml.
			LoadFromXml();

			_dialog = new WizardDialog();
			_dialog.DataContext = this;
			_dialog.Width = 800;
			_dialog.Height = 600;
			_dialog.Title = Localizable.StrCollectEtherCATDiagnosticInfo;
			_dialog.Cancel += OnWizardCancel;
			// Saved whenever the dialog closes, so script and header choices carry over to the
			// next run.
			_dialog.Closed += (o, e) =>
				{
					// Save to xml.
					SaveToXml();
				};
			_dialog.Finish += OnWizardFinish;

			_flatDevicesList = new ObservableCollectionEx<DeviceInfo>();
			PopulateDevices();

			_configPage = new EtherCATDiagnosticInfoWizard_ConfigPage(this);
			_dialog.AddPage(_configPage);

			_collectPage = new EtherCATDiagnosticInfoWizard_CollectPage(this);
			_dialog.AddPage(_collectPage);

			_summaryPage = new EtherCATDiagnosticInfoWizard_SummaryPage(this);
			_dialog.AddPage(_summaryPage);
		}

		/// <summary>
		/// Resets progress, then queues CollectInfo at Background priority on the dialog's
		/// dispatcher. This returns at once, so the config page's OnNextPage can switch pages
		/// before collection starts.
		/// </summary>
		public void CollectInfoAsync()
		{
			Progress = 0;
			RemainingTime = TimeSpan.FromTicks(-1);
			_dialog.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)CollectInfo);
		}

		/// <summary>
		/// True only while CollectInfo runs; OnWizardCancel reads it to decide whether closing
		/// needs a check.
		/// </summary>
		private bool _isFetching;
		public void CollectInfo()
		{
			// Becomes true only when the thread body reaches its end. A cancel seen through
			// oc.Cancel returns early and leaves it false, so the wizard neither jumps to the
			// finish page nor shows an error message.
			bool noErrors = false;

			try
			{
				_isFetching = true;
				_collectPage.CloseButtonText = Localizable.StrCancel;
				_collectPage.EnableMoveToNextPage(false);
				_collectPage.EnableMoveToPrevPage(false);
				ErrorMessage = null;
				DiagnosticsReport = string.Empty;

				CancelableOperation.UIHelper = this;
				// The script loads on the UI thread before the worker starts. A missing custom
				// file or resource throws here and lands in the generic catch below.
				Script script = LoadScript();

				CancelableOperation.ExecuteInThread((oc) =>
				{
					var deviceInfos = _flatDevicesList.Where(di => di.Selected);
					int count = deviceInfos.Count();
					double start = 0;
					// Each device gets an equal share of 100. With 4 selected, stepSize is 25 and
					// the third device's estimator covers 50 to 75. With none selected, the loop
					// is skipped and Progress goes straight to 100.
					double stepSize = count > 0 ? 100.0 / count : 0;

					foreach (var deviceInfo in deviceInfos)
					{
						if (oc.Cancel)
							return;

						Progress = start;

						// Execute the script.
						Action<double> onProgress = (p) =>
							{
								// Math.Max keeps the bar from moving back if an estimator reports
								// less than the current value.
								Progress = Math.Max(p, Progress);
							};

						ProgressEstimator pe = new ProgressEstimator(onProgress, start, stepSize);

						// Reports are appended in list order, one script run for each selected
						// device.
						DiagnosticsReport +=
							EtherCATDiagnosticInfoScriptEngine.Execute(deviceInfo, script, pe, oc);

						start += stepSize;
					}

					Progress = 100;
					noErrors = true;
				}, new SimpleCommunicationsContext(), 0);
			}
			catch (CancelableOperationException)
			{
				// A cancellation raised as an exception gets its own message and is not logged;
				// any other failure is logged with its text.
				ErrorMessage = Localizable.StrCollectingDiagnosticInfoCancelledByUser;
			}
			catch (Exception ex)
			{
				ErrorMessage = Localizable.StrCollectingDiagnosticInfoFailed + ex.Message;
				Jalvador.SharedLibrary.Logger.LogMessage(Jalvador.SharedLibrary.LogMessageType.Error, ErrorMessage);
			}
			finally
			{
				// Runs on every outcome and restores the close button and navigation; only a full
				// run moves on to the finish page.
				_collectPage.CloseButtonText = WizardPageBase.DefaultCloseButtonText;
				_collectPage.EnableMoveToPrevPage(true);
				_collectPage.EnableMoveToNextPage(true);
				_isFetching = false;

				if (noErrors)
					_dialog.GotoFinishPage();
			}
		}

		/// <summary>
		/// Uses the custom file only when the flag is set and a file name is given. Otherwise it
		/// reads the embedded resource named by the namespace plus the file name. The text is
		/// parsed with the bare file name, and the stream is disposed in finally on every path.
		/// </summary>
		Script LoadScript()
		{
			Stream stream = null;

			try
			{
				// Stream the specified script file if using custom script is set to true.
				// Othewise, stream the built-in one.
				string fileName = null;

				if (UseCustomScript && !string.IsNullOrEmpty(CustomScriptFileName))
				{
					fileName = Path.GetFileName(CustomScriptFileName);
					// A missing or unreadable file throws out of here to CollectInfo's generic
					// catch, which shows the failure message.
					stream = new FileStream(CustomScriptFileName, FileMode.Open, FileAccess.Read);
				}

				if (stream == null)
				{
					// If not using custom script, or custom script with empty file name, stream the built-in EtherCAT diagnostic info script.
					fileName = "EtherCATDiagnosticInfoScript.mpv3_scr";
					stream = typeof(EtherCATDiagnosticInfoScriptEngine).Assembly.GetManifestResourceStream("Jalvador.PlugIns.ModuleEtherCAT." + fileName);
					if (stream == null)
						throw new ArgumentException(Localizable.StrCanNotFindResource, "resourceName");
				}

				using (var sr = new StreamReader(stream))
				{
					string text = sr.ReadToEnd();
					return Script.Parse(text, fileName);
				}
			}
			finally
			{
				if (stream != null)
					stream.Dispose();
			}
		}

		// Saves to and loads from xml.
		private void LoadFromXml()
		{
			// Reads the Config element from the registry content. Absent attributes fall back to
			// custom script off, an empty file name and all three dump flags on. Without a Config
			// element the current values stay.
			XmlRegistry reg = MPSingletons.MainWindow.XmlRegistry;
			XElement e = reg.GetXmlContent(_keyContentName);
			XElement eConfig = e.Element(_keyConfig);
			if (eConfig != null)
			{
				UseCustomScript = eConfig.GetAttributeValueOrDefault<bool>(_keyUseCustomScript, false);
				CustomScriptFileName = eConfig.GetAttributeValueOrDefault<string>(_keyCustomScriptFileName, string.Empty);
				ESC.IsChecked = eConfig.GetAttributeValueOrDefault<bool>(_keyDumpESC, true);
				SII.IsChecked = eConfig.GetAttributeValueOrDefault<bool>(_keyDumpSII, true);
				MDP.IsChecked = eConfig.GetAttributeValueOrDefault<bool>(_keyDumpMDP, true);
			}
		}

		/// <summary>
		/// Replaces the whole content with one Config element. A null file name is stored as empty
		/// so the attribute always exists. The state of All and each row's choices are not stored.
		/// </summary>
		private void SaveToXml()
		{
			XmlRegistry reg = MPSingletons.MainWindow.XmlRegistry;
			reg.SetXmlContent(_keyContentName,
				new XElement(_keyConfig,
					new XAttribute(_keyUseCustomScript, UseCustomScript),
					new XAttribute(_keyCustomScriptFileName, CustomScriptFileName ?? string.Empty),
					new XAttribute(_keyDumpESC, ESC.IsChecked),
					new XAttribute(_keyDumpSII, SII.IsChecked),
					new XAttribute(_keyDumpMDP, MDP.IsChecked)
					));
		}
	}
}
