using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Threading;
using System.Xml.Linq;
using Sid.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.UI;
using System.ComponentModel;
using System.Windows.Media;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Singleton holding the saved connection settings, startup connection state, project path and
	/// loaded plug-ins. Init starts a dedicated STA thread that owns the WPF application, the
	/// Controller and the main window, and Dispose shuts that thread down.
	/// </summary>
	public class SolutionItem : MarshalByRefObjectWithInfiniteLeasing, INotifyPropertyChanged, IDisposable
	{
		#region Static members
		// Containers for Load/Save
		internal const string _keyProjectInfo = "ProjectInfo";
		/// <summary>
		/// These names are written by SaveAsXml and read back by LoadFromXml, so renaming one makes
		/// previously saved data lose that value.
		/// </summary>
		private const string _keyFileName = "FileName";
		private const string _keyStartupState = "StartupConnectionState";
		#endregion

		#region Properties

		/// <summary>
		/// A null value means the plug-in was discovered but not created because it was not in use
		/// last session, so PlugIns can yield nulls.
		/// </summary>
		private Dictionary<IPlugInInfo, IPlugIn> _plugIns = new Dictionary<IPlugInInfo, IPlugIn>();
		/// <summary>
		/// Filled while plug-ins load on the UI thread, then shown and emptied by
		/// DisplayPlugInExceptionMessages.
		/// </summary>
		private List<Exception> _plugInExceptions = new List<Exception>();

		private static SolutionItem _instance = null;
		public static SolutionItem Instance
		{
			get
			{
				return _instance;
			}
			// Assigning null, or the same object again, is always allowed. Only a different second
			// instance is rejected, so Dispose must reset this to null before another SolutionItem
			// can Init.
			set
			{
				// Don't allow more than one instance at a time
				if (_instance != null && value != null && _instance != value)
					throw new ApplicationException(StringTable.StrSolutionItemSingletonInstanceAlreadyAssigned);

				_instance = value;
			}
		}

		/// <summary>
		/// Gets the solution wrapper.
		/// </summary>
		/// <value>The solution wrapper.</value>
		public SolutionWrapper Solution { get; private set; }
		

		/// <summary>
		/// Gets the dispatcher that handles the thread of this solution item.
		/// </summary>
		/// <value>The dispatcher.</value>
		public Dispatcher Dispatcher { get; private set; }

		/// <summary>
		/// Gets the resource object for all things concerned with the connection to a controller
		/// </summary>
		/// <value>The controller.</value>
		public Controller Controller { get; private set; }

		/// <summary>
		/// Gets or sets the main window.
		/// </summary>
		/// <remarks>
		/// Setting the main window to null doesn't close the current window
		/// </remarks>
		/// <value>The main window.</value>
		public MainWindow MainWindow { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance has a main window.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has a main window; otherwise, <c>false</c>.
		/// </value>
		public bool HasMainWindow
		{
			get { return MainWindow != null; }
		}

		/// <summary>
		/// Gets the values that tell the MainWindow if it should go online when starting up.
		/// </summary>
		/// <value>The state of the startup connection.</value>
		private ConnectionState _startupState;
		public ConnectionState StartupState
		{
			get { return _startupState; }
			set
			{
				// Assigning the current value again leaves IsDirty untouched and raises no
				// notification.
				if (_startupState == value)
					return;
				_startupState = value;
				IsDirty = true;
				NotifyPropertyChanged("StartupState");
			}
		}

		/// <summary>
		/// Gets or sets the connection settings.
		/// </summary>
		/// <value>The connection settings.</value>
		private ConnectionSettings _connectionSettings;
		public ConnectionSettings ConnectionSettings
		{
			get { return _connectionSettings; }
			set
			{
				// Assigning the current settings object again does not mark the solution dirty.
				if (_connectionSettings == value)
					return;
				_connectionSettings = value;
				IsDirty = true;
				NotifyPropertyChanged("ConnectionSettings");
			}
		}

		/// <summary>
		/// Gets or sets the project path.
		/// </summary>
		/// <value>The project path.</value>
		private string _projectPath;
		public string ProjectPath
		{
			get { return _projectPath; }
			set
			{
				// Strings compare by value here, but null and "" differ, so changing null to ""
				// still marks dirty and raises ProjectPathChanged.
				if (_projectPath == value)
					return;
				_projectPath = value;
				IsDirty = true;
				NotifyPropertyChanged("ProjectPath");
				NotifyPropertyChanged("HasProjectPath");
				InvokeEvent(ProjectPathChanged);
			}
		}
		/// <summary>
		/// Occurs when the project path changes.
		/// </summary>
		public event EventHandler ProjectPathChanged;

		/// <summary>
		/// Gets a value indicating whether this instance has an associated project path.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has project path; otherwise, <c>false</c>.
		/// </value>
		public bool HasProjectPath
		{
			// Both null and an empty string count as no path.
			get { return !string.IsNullOrEmpty(_projectPath); }
		}

		/// <summary>
		/// Gets a value indicating whether something in this solution is dirty.
		/// </summary>
		/// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
		private bool _isDirty;
		public bool IsDirty
		{
			get { return _isDirty; }
			// Only SaveAsXml and LoadFromXml clear the flag. Any change to StartupState,
			// ConnectionSettings or ProjectPath sets it.
			private set
			{
				if (_isDirty != value)
				{
					_isDirty = value;
					NotifyPropertyChanged("IsDirty");
				}
			}
		}

		/// <summary>
		/// Gets a value indicating the current state of the controller connection.
		/// </summary>
		/// <value>The controller connection state.</value>
		public ConnectionState ControllerConnectionState { get { return Controller.ConnectionState; } }

		/// <summary>
		/// Occurs when the controller connection state changes.
		/// </summary>
		public event EventHandler ControllerConnectionStateChanged;

		/// <summary>
		/// Gets a string that describes the current connection with the controller.
		/// </summary>
		/// <value>The controller connection info.</value>
		public string ControllerConnectionInfo { get { return Controller.ConnectionInfo; } }

		/// <summary>
		/// Occurs when the controller connection info changes.
		/// </summary>
		public event EventHandler ControllerConnectionInfoChanged;

		/// <summary>
		/// Gets an ID that identifies the type of controller.
		/// </summary>
		/// <value>The controller product id.</value>
		public int ControllerProductId { get { return Controller.ProductId; } }

		/// <summary>
		/// Occurs when the controller product id changes.
		/// </summary>
		public event EventHandler ControllerProductIdChanged;

		/// <summary>
		/// Gets  a user-friendly name of the project associated to this solution item.
		/// </summary>
		/// <value>The name of the project friendly.</value>
		public string ProjectFriendlyName
		{
			get
			{
				// Null when there is no main window or the window has no project.
				Project project = (MainWindow == null) ? null : MainWindow.Project;
				return (project != null) ? project.FriendlyName : null;
			}
		}
		#endregion

		#region Plug-Ins
		/// <summary>
		/// Gets a collection of the plug-in info objects for each detected and loaded plug-in.
		/// </summary>
		/// <value>The plug in infos.</value>
		public IEnumerable<IPlugInInfo> PlugInInfos { get { return _plugIns.Keys; } }

		/// <summary>
		/// Gets a collection of the plug-ins that were dynamically created and initialized.
		/// </summary>
		/// <value>The plug ins.</value>
		public IEnumerable<IPlugIn> PlugIns { get { return _plugIns.Values; } }

		/// <summary>
		/// Gets the exceptions that were reported by the plug-ins on startup.
		/// </summary>
		/// <value>The plug in exceptions.</value>
		public List<Exception> PlugInExceptions { get { return _plugInExceptions; } }
		#endregion

		#region Construction

		public SolutionItem()
		{
		}

		/// <summary>
		/// Initializes this instance with the specified solution.
		/// </summary>
		/// <param name="solution">The solution.</param>
		/// <remarks>We can't use ExecuteInSolutionItem here. _instance hasn't been established yet and Instance
		/// (the property) returns null</remarks>
		public void Init(Solution solution)
		{
			// Set before the UI thread is created, so threads started afterwards in this AppDomain
			// get a Windows principal.
			System.AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
			AppLog.DefaultInit(this);
			// Runs before the argument checks, so a second SolutionItem fails here with the
			// singleton error even if solution is null.
			Instance = this;
			
			if(solution == null)
				throw new ArgumentNullException("solution");
			if (Solution != null)
				throw new ApplicationException(StringTable.StrSolutionItemAlreadyInitialized);

			Solution = new SolutionWrapper(solution);

			// Must be done on the MainWindow thread
			AutomationPeer.ListenerExists(AutomationEvents.StructureChanged);

			// Wait until this AutoResetEvent is signalled before considering the object to be valid
			AutoResetEvent eventThreadStarted = new AutoResetEvent(false);

			// Everything in this lambda runs on the new UI thread. Dispatcher, Controller and the
			// plug-in dictionary are only populated once it reaches eventThreadStarted.Set().
			Thread thread = new Thread(() =>
			{
				App app = new App();
				app.InitializeComponent();

				Dispatcher = Dispatcher.CurrentDispatcher;

				// Now that we have a window and a windows dispatcher, we can hook up an object to call Invoke to execute the command
				Controller = new Controller(this);
				Controller.PropertyChanged += OnControllerPropertyChanged;
				// Handed on to the plug-ins, which install into the App and reach the controller through MPSingletons
				MPSingletons.Controller = Controller;
				MPSingletons.CommandQueue = Controller.CommandQueue;

				// Create and initialize the plug-ins here
				foreach (PlugInsManager.PlugInInfo item in solution.GetPlugIns())
				{
					try
					{
						// Load the plugin assembly and create an instance of the IPlugInInfo object which
						// will be solely used to create the plugin itself when the user needs it
						var assembly = System.Reflection.Assembly.LoadFrom(item.AssemblyLocation);
						Type typePlugInInfo = assembly.GetType(item.InfoTypeName);
						IPlugInInfo objPlugInInfo = Activator.CreateInstance(typePlugInInfo) as IPlugInInfo;

						// Create the plugin instance if the plugin was loaded in the last session
						IPlugIn objPlugIn = null;
						// Unused plug-ins only get their info object. The plug-in itself is
						// created later, when needed.
						if(item.IsUsed)
						{
							objPlugIn = objPlugInInfo.InstanceCreator();
							objPlugIn.Initialize();
						}

						// Add to our dictionary. Notice that if the plugin wasn't loaded in the previous session
						// objPlugIn will be null
						_plugIns[objPlugInInfo] = objPlugIn;
					}
					catch (Exception ex)
					{
						// A failing plug-in is left out of _plugIns entirely, and loading
						// continues with the next one.
						_plugInExceptions.Add(ex);
					}
				}

				// Signalled after the plug-ins are loaded, so Init's caller can rely on
				// Dispatcher, Controller and PlugInInfos being set.
				eventThreadStarted.Set();

				// An unhandled exception ends Dispatcher.Run. The loop reports it and restarts the
				// message loop, so the UI thread survives. It only ends once shutdown has started,
				// as Dispose does via InvokeShutdown.
				while(!Dispatcher.CurrentDispatcher.HasShutdownStarted)
				{
					try
					{
						Dispatcher.Run();
					}
					catch (Exception ex)
					{
						AppLog.LogException("Fatal exception", ex);
						Logger.LogMessage(LogMessageType.Error, ex.Message);

						AppProblemContent pc = new AppProblemContent();
						TextBox innerContent = new TextBox
						{
							VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
							HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
							IsReadOnly = true,
							MinHeight = 100,
							MaxHeight = 250,
							Text = ex.Message + "\n\n" + ex.StackTrace
						};
						// Shown while MainWindow still exists so the dialog can use it as its
						// owner, before the window is closed below.
						MPMessageBox.Show(MPMessageBox.Outlook.Error, MainWindow, StringTable.StrHmm, pc, innerContent, null, TaskDialogIcon.Error, TaskDialogButton.OK, TaskDialogResult.OK);

						// Tell the MainWindow that it shouldn't prevent its closing.
						// Closing the window: If the MainWindow is null, this will be a no-op
						if (MainWindow != null)
						{
							// Closing must not be vetoable here, or the window would stay open
							// after the fatal error.
							MainWindow.CanCancelClosing = false;
							MainWindow.Close();
							MainWindow = null;
						}
					}
				}

			});
			// WPF requires an STA thread for App and windows, so this must be set before Start.
			thread.SetApartmentState(ApartmentState.STA); // STA seems necessary in order to load the VB.NET IDE and enable the debug controls
			thread.Start();
			// Blocks the caller until the UI thread has finished loading plug-ins.
			eventThreadStarted.WaitOne();
		}

		/// <summary>
		/// Reloads the settings of all plug-ins.
		/// </summary>
		public void ReloadSettings(string typeName)
		{
			// Runs on the UI thread, because the plug-in info objects were created there.
			this.Dispatcher.ExecuteInUIContext(() =>
			{
				// Always go to each particular plug-in, the plug-in may cache even though a reload wasn't invoked
				SettingsHelper.ReloadSettings(_plugIns.Keys, typeName);
			});
		}
		#endregion

		#region Event Handling
		/// <summary>
		/// Raised when a property of the controller is changed. Need to pass along some property 
		/// change events for the master controller object.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these three controller properties are forwarded. Other names are ignored.
			switch (e.PropertyName)
			{
			case("ConnectionState"):
				InvokeEvent(ControllerConnectionStateChanged);
				break;
			case("ConnectionInfo"):
				InvokeEvent(ControllerConnectionInfoChanged);
				break;
			case("ProductId"):
				InvokeEvent(ControllerProductIdChanged);
				break;
			}
		}

		/// <summary>
		/// Called when the IsMultiController changes of the master controller object changed.
		/// Needs to notify for the PropertyGrid
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnSolutionIsMultiChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged("IsMultiController");
		}


		/// <summary>
		/// Invokes the specified event.
		/// </summary>
		/// <param name="eh">The event handler.</param>
		private void InvokeEvent(EventHandler eh)
		{
			if (eh != null)
				eh(this, EventArgs.Empty);
		}
		#endregion

		#region Idispose
		~SolutionItem()
		{
			// Dispose is guarded by Solution != null, so after a completed Dispose this does
			// nothing.
			this.Dispose();
		}
		/// <summary>
		/// Cleans up resources used by this object
		/// </summary>
		public void Dispose()
		{
			//The dispatch thread system will wind-down this event thread automatically if the HasShutdownStarted property is true
			//when the current dispatcher queue is exhausted.

			if (Solution != null)
			{
				if (Dispatcher != null)
				{
					// Invoke is synchronous, so Dispose returns only after the UI-thread cleanup
					// below has run.
					Dispatcher.Invoke(new Action(() =>
					{
						if (MainWindow != null)
							MainWindow.Close();

						// Close and destroy the controller object
						Controller.SetEmpty();
						Controller.PropertyChanged -= OnControllerPropertyChanged;
						Controller = null;

						// I know this warning message sounds BAD, but it's been analyzed properly.
						// this reads like kill the thread because it needs to be terminated, but in this
						// case we are shutting down.
						Dispatcher.InvokeShutdown();

						// Release the plugins
						foreach (IPlugIn plugIn in _plugIns.Values)
						{
							if (plugIn != null)
							{
								try
								{
									// An exception from one plug-in is ignored so the others are
									// still disposed.
									plugIn.Dispose();
								}
								catch (Exception) { }
							}
						}
						_plugIns.Clear();
						Dispatcher = null;
					}));
				}
				Solution.Dispose();
				Solution = null;
				// Clears the singleton so a new SolutionItem can be assigned.
				Instance = null;
			}
		}
		#endregion

		#region Save/Load connection info
		internal XElement SaveAsXml()
		{
			// Produces e.g. <ProjectInfo StartupConnectionState="Synchronized" FileName="" /> when
			// there is no path and no connection settings. A null ProjectPath is written as "".
			XElement xe = new XElement(_keyProjectInfo,
				new XAttribute(_keyStartupState, StartupState.ToString()),
				new XAttribute(_keyFileName, (ProjectPath == null) ? string.Empty : ProjectPath));
			if (ConnectionSettings != null)
				xe.Add(ConnectionSettings.SaveAsXml());

			// This cleans up the IsDirty property state without having to check the children solution object state
			IsDirty = false;

			return xe;
		}

		internal string SaveAsXmlString()
		{
			XElement xe = SaveAsXml();
			return xe.ToString();
		}

		internal void LoadFromXmlString(string xmlData)
		{
			// Load from XML and make sure everything's saved for the next time the solution is saved
			XElement xe = XElement.Parse(xmlData);
			LoadFromXml(xe);
		}

		internal void LoadFromXml(XElement child)
		{
			// Pull out the info
			XElement connectionNode = child.Element("Connection");
			if (connectionNode != null)
			{
				try
				{
					// Malformed connection data is discarded, so loading continues with whatever
					// ConnectionSettings holds.
					ConnectionSettings = ConnectionSettings.CreateFromXml(connectionNode);
				}
				catch (Exception) { }
			}

			// Ok...this is sad. If connectionNode was null or throws an exception when you
			// try to create it, another one isn't created.
			if (ConnectionSettings == null)
				ConnectionSettings = ConnectionSettingsVoid.Instance;

			XAttribute pathName = child.Attribute(_keyFileName);
			// A missing FileName attribute becomes "", not null.
			ProjectPath = (pathName == null) ? string.Empty : pathName.Value;

			// If we previously had the startup state saved, then take that
			XAttribute stateSaved = child.Attribute(_keyStartupState);
			// Enum.IsDefined with a string matches member names exactly and case-sensitively. A
			// numeric or differently cased value falls through to the fallback below.
			if (stateSaved != null && Enum.IsDefined(typeof(ConnectionState), stateSaved.Value) )
				StartupState = (ConnectionState)Enum.Parse(typeof(ConnectionState), stateSaved.Value);
			else
			{
				// Otherwise figure something out
				// If there's no connection information, we may as well be disconnected
				if (ConnectionSettings.ConnectionType == ConnectionType.Type)
					StartupState = ConnectionState.Disconnected;
				else if (string.IsNullOrEmpty(ProjectPath))
					StartupState = ConnectionState.DirectMode;
				else
					StartupState = ConnectionState.SyncMode;
			}
			// The setters above mark the solution dirty. Reset it so freshly loaded data counts as
			// unchanged.
			IsDirty = false;
		}

		private ConnectionState PromptForConnectionState(out bool userSelection)
		{
			//	Ask the user for an action button
			TaskDialog td = new TaskDialog();
			td.TaskDialogWindow.Title = StringTable.TitleSelectConnectionState;
			td.TaskDialogWindow.IsCloseButtonEnabled = true;
			td.TaskDialogWindow.ShowInTaskbar = false;
			MPMessageBox.SetOutlook(td, MPMessageBox.Outlook.Question);

			td.Header = StringTable.StrPleaseChooseWhatTheConnectionShouldBe;
			td.Detail = null;

			Window mw = MainWindow.Instance;
			td.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(mw).Handle;
			td.TaskDialogButton = TaskDialogButton.None;
			SelectStartupModeAction sma = new SelectStartupModeAction(td.TaskDialogWindow);
			td.Content = sma;

			td.Show();

			// DialogResult is nullable, so only an explicit true counts as a user choice. The
			// selected state is returned either way.
			userSelection = (td.TaskDialogWindow.DialogResult == true);

			return sma.ConnectionState;
		}

		private ConnectionState GetStartupConnectionState(bool checkShiftKey, out bool userSelection)
		{
			userSelection = false;
			// Holding Shift prompts regardless of the StartupMode setting.
			if(checkShiftKey)
			{
				// Check if one of the shift keys is down
				bool shiftKeyDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
				if (shiftKeyDown)
				{
					return PromptForConnectionState(out userSelection);
				}
			}
			switch (Properties.Settings.Default.StartupMode)
			{
				case StartupMode.LastUsed:
					return StartupState;
				case StartupMode.Disconnected:
					return ConnectionState.Disconnected;
				case StartupMode.ConnDirect:
					return ConnectionState.DirectMode;
				case StartupMode.ConnTool:
					return ConnectionState.ToolMode;
				case StartupMode.ConnSync:
					return ConnectionState.SyncMode;
				case StartupMode.Prompt:
					{
						return PromptForConnectionState(out userSelection);
					}
				// An unknown StartupMode value falls back to the saved state.
				default:
					return StartupState;
			}
		}

		internal void SetConnectionSettingsFromString(string strConnection)
		{
			// Null or empty input always yields the void settings instance, never null.
			if (string.IsNullOrEmpty(strConnection))
				ConnectionSettings = ConnectionSettingsVoid.Instance;
			else
				ConnectionSettings = ConnectionSettings.CreateFromString(strConnection);
		}
		#endregion

		#region Open main window
		/// <summary>
		/// Show followed by Hide gives the window a handle while it stays invisible, so dialogs can
		/// still be parented to it.
		/// </summary>
		internal static void InitializeInvisibleWindow(Window window)
		{
			// Note that we're trying to hide this window while still having a valid TaskDialog window. This is a pretty hacky way of accomplishing this.
			window.Width = 0;
			window.Height = 0;
			window.WindowStyle = WindowStyle.None;
			window.WindowState = WindowState.Normal;
			window.ShowInTaskbar = false;
			window.ShowActivated = false;
			window.BorderThickness = new Thickness(0);
			window.BorderBrush = window.Foreground = window.Background = Brushes.Transparent;
			window.ResizeMode = ResizeMode.NoResize;
			window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			window.Show();
			window.Hide();
		}

		#region ProjectEncryptor

		private void RunProjectEncryptorWizard(MainWindow win)
		{
			// The exception handling in this part of the code was added as a stopgap.
			// The initial error problem was that an exception was thrown (for unknown reasons) while
			// initializing the default application colours. When the exception was swallowed (by the
			// MPMessageBox() constructor), subsequent use of the MPMessageBox() failed because the colour
			// initialization code didn't get called and the colour dictionaries could not be found.
			InitializeInvisibleWindow(win);

			// Set correct icon for Project Encryptor
			MPMessageBox.SetApplicationStyle(StringTable.TitleProjectEncryptor, new Uri("pack://application:,,,/MotionPerfectV3;component/Images/ProjectEncryptor.png", UriKind.RelativeOrAbsolute));

			// Deferred to the dispatcher queue so the wizard runs after OpenMainWindow's callback
			// has returned.
			Dispatcher.BeginInvoke(new System.Action(() =>
			{
				try
				{
					var helper = FileEncryptor.TryLoadEncryptionRuntime();
					// A non-empty string is treated as the load error message. Null or empty means
					// the runtime loaded.
					if (!string.IsNullOrEmpty(helper))
						throw new ApplicationException(helper);

					using (var encryptor = new ProjectEncryptor(win, MainWindow.MPV3Help))
					{
						// Set the delegate for plug-in errors
						RoutedEventHandler openingHandler = (object o, RoutedEventArgs e) => DisplayPlugInExceptionMessages();

						// Make the call
						ProjectEncryptorMain.ShowDialog(
							SharedLibrary.Singleton<ProjectEncryptorTaskRegistry>.Instance.GetTasks(encryptor),
							encryptor,
							openingHandler,
							runningStandalone: true);
					}
				}
				catch (Exception ex)
				{
					MPMessageBox.Show(MPMessageBox.Outlook.Error, win, StringTable.StrError, ex.Message);
				}
				// Runs after success or error alike. MainWindowClosedHandler then clears
				// MainWindow.
				win.Close();
			}));
		}

		#endregion

		private void RunMainWindow(MainWindow win, bool checkShiftKey)
		{
			// Restore window placement
			string fileName = win.GetWindowPositionPathName();
			// Without a saved position file, the window keeps its default placement.
			if (!String.IsNullOrEmpty(fileName))
				WindowPosition.RestoreWindowPositionFromFile(win, fileName);
			win.Show();

			// Input priority is below Loaded and Render, so this runs after the shown window has
			// been laid out and drawn.
			Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
			{
				win.DesktopLoad(null);

				// display plug-in exceptions
				DisplayPlugInExceptionMessages();

				// Attach the diagnostic events logger
				// With this API we can to log the user activity in our application (ex. Open Project, Close Project, GoOnline, and so on)
				DiagnosticEventsLogger.Instance.Construct();
				Controller c = Controller;
				
				// Find out the startup connection state
				bool userSelection;
				ConnectionState startupState = GetStartupConnectionState(checkShiftKey, out userSelection);

				// Without any connection settings, start synchronized unless the user chose otherwise
				if (!userSelection && c.ConnectionSettings.GetType() == typeof(ConnectionSettingsVoid))
					startupState = ConnectionState.SyncMode;

				// Affect the requested change in connection state...
				if (startupState != ConnectionState.Disconnected)
				{
					OperationResult result = win.SetConnectionState(startupState);
					switch (result)
					{
						case OperationResult.UserCancel:
							// Nothing to do here...
							break;
						case OperationResult.Error:
							Logger.LogMessage(LogMessageType.Error, StringTable.StrErrorConnectingToTheController);
							break;
						case OperationResult.OK:
							// If the connect was a success, don't display anything at the end
							// If the connect failed, need to display something (perhaps the previous settings)
							if(!c.IsConnected)
								Logger.LogMessage(LogMessageType.Error, StringTable.StrConnectionToTheControllerWasCancelled);
							break;
					}
				}
			}));


		}

		private void DisplayPlugInExceptionMessages()
		{
			foreach (Exception ex in PlugInExceptions)
				MPMessageBox.Show(MPMessageBox.Outlook.Information, MainWindow, StringTable.ErrPlugInCannotBeLoaded, ex.Message, (ex.InnerException != null) ? ex.InnerException.Message : null,
					null, TaskDialogIcon.None, TaskDialogButton.OK, TaskDialogResult.OK);
			// Cleared so each message is shown only once, since both the main window and the
			// encryptor's opening handler call this.
			PlugInExceptions.Clear();
		}

		/// <summary>
		/// Opens the main window.
		/// </summary>
		/// <param name="checkShiftKey">If the shift key is down, show the startup connection dialog.</param>
		internal void OpenMainWindow(bool checkShiftKey)
		{
			// We're okay to be invoking to execute the main window, we're already synchronized with the Solution
			// via ExecuteInMyContext
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// Repeated calls while a main window exists do nothing.
				if (MainWindow != null)
					return;

				// Don't add this to the running windows list yet, wait until the win is actually loaded.
				MainWindow win = null;

				// This will activate all the lazy-loading (deserialization of SolutionWrapper)
				// which will load this SolutionItem from disk
				Controller c = Controller;
				c.ConnectionSettings = ConnectionSettings; // Important. Always do this before taking the MainWindow's ConnectionSettings field and assigning.
				Application.Current.MainWindow = win = MainWindow = new MainWindow(this);
				MPSingletons.MainWindow = win;

				// This event handler is going to take care of the window's working lifetime
				win.Closed += MainWindowClosedHandler;

				// Handle the Project Encryptor app here
				if (AppMain.IsProjectEncryptorMode())
				{
					RunProjectEncryptorWizard(win);
					return;
				}

				RunMainWindow(win, checkShiftKey);
			}));
		}

		private void MainWindowClosedHandler(object sender, EventArgs e)
		{
			MainWindow senderMainWindow = sender as MainWindow;
			
			// Happens when closing MotionPerfect.
			senderMainWindow.Closed -= MainWindowClosedHandler;

			// Cleared before the solution is consulted, so HasMainWindow is already false for any
			// code reached from there.
			Application.Current.MainWindow = MainWindow = null;

			// Call this since the wrapper doesn't know if the solution about to close the mainwindow, so this will allow us 
			// to let the wrapper know that the mainwindow is now closed
			Solution.Instance.ExecuteInMyContext((solution) =>
			{
				AppSolution ctx = AppSolution.Current;
				ctx.Dispatcher.BeginInvoke(new Action(() =>
				{
					Window mw = ctx.MainWindow;

					// If we have to close the solution, then close
					if (solution.NoOpenWindows)
					{
						if (mw == null || !mw.IsVisible)
						{
							if (mw != null)
							{
								mw.Close();
							}
						}
					}
				}));
			});
		}
		#endregion

		#region ExecuteInSolutionItem
		/// <summary>
		/// Executes the specified action in the solution item's AppDomain
		/// </summary>
		/// <param name="action">The given action.</param>
		internal void ExecuteInMyContext(Action<SolutionItem> action)
		{
			// Runs synchronously on the calling thread. Nothing is marshalled to the UI thread.
			action(this);
		}

		/// <summary>
		/// Executes the specified action in the solution item's AppDomain
		/// </summary>
		/// <param name="action">The given action.</param>
		/// <param name="p">The parameter passed to the action.</param>
		internal void ExecuteInMyContext<T>(Action<SolutionItem, T> action, T p)
		{
			action(this, p);
		}

		/// <summary>
		/// Executes the specified action in the solution item's AppDomain
		/// </summary>
		/// <param name="action">The given action.</param>
		/// <param name="p1">The parameter passed to the action.</param>
		internal void ExecuteInMyContext<T1, T2>(Action<SolutionItem, T1, T2> action, T1 p1, T2 p2)
		{
			action(this, p1, p2);
		}

		/// <summary>
		/// Executes the specified action in the solution item's AppDomain
		/// </summary>
		/// <param name="action">The given action.</param>
		internal R ExecuteInMyContext<R>(Func<SolutionItem, R> action)
		{
			return action(this);
		}

		/// <summary>
		/// Executes the specified action in the solution item's AppDomain
		/// </summary>
		/// <param name="action">The given action.</param>
		/// <param name="p">The parameter passed to the action.</param>
		internal R ExecuteInMyContext<T, R>(Func<SolutionItem, T, R> action, T p)
		{
			return action(this, p);
		}

		/// <summary>
		/// Executes the specified action in the solution item's AppDomain
		/// </summary>
		/// <param name="action">The given action.</param>
		/// <param name="p1">The parameter passed to the action.</param>
		internal R ExecuteInMyContext<T1, T2, R>(Func<SolutionItem, T1, T2, R> action, T1 p1, T2 p2)
		{
			return action(this, p1, p2);
		}
		#endregion

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Notifies clients that a property value has changed.
		/// </summary>
		/// <param name="propName">Name of the property that changed.</param>
		private void NotifyPropertyChanged(string propName)
		{
			// Copied to a local so an unsubscribe between the null check and the call cannot cause
			// a null reference.
			PropertyChangedEventHandler eh = PropertyChanged;
			if(eh != null)
				eh(this, new PropertyChangedEventArgs(propName));
		}

		#endregion
	}
}
