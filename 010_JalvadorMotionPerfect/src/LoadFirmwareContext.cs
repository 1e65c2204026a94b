using System;
using System.IO;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using System.Linq;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// This class is the data context for the load firmware wizard.
    /// </summary>
    public class LoadFirmwareContext : NotifyPropertyChangedBase
    {
        /// <summary>
        /// This enum defines the phase of the reconnect.
        /// </summary>
        public enum ReconnectPhase
        {
            /// <summary>
            /// 1st reconnect attempt is underway
            /// </summary>
            FirstAttempt,

            /// <summary>
            /// 1st reconnect attempt has failed so, 2nd attempt will commence after user has manually restarted controller
            /// </summary>
            ConfirmSecondAttempt,

            /// <summary>
            /// 2nd reconnect attempt is underway
            /// </summary>
            SecondAttempt,
        }

        /// <summary>
        /// This defines the inprogress/complete state of the store command.
        /// </summary>
        public enum StorePhase
        {
            /// <summary>
            /// The store command has not been issued.
            /// </summary>
            Before,

            /// <summary>
            /// The store command is in progress.
            /// </summary>
            During,

            /// <summary>
            /// The store command is completed.
            /// </summary>
            After
        }

        /// <summary>
        /// The error starts as "no file selected", so HasLoadError is true until a valid file is
        /// chosen.
        /// </summary>
        private string _loadError = LocalResources.StringTable.ErrNoFileSelected;

        private ControllerConnection _connection;
        private Controller _controller;
        private Jalvador.SharedLibrary.XSD.controllerStaticData_t _controllerStaticData;
        private ReconnectHelper _rh;

        private StorePhase _storePhase;
        private ReconnectPhase _reconnectPhase;
        private bool _inBootMode;
        private bool _wasInBootMode;
        private bool _flashProgrammed;
        private string _fileName;
        private string _generalError;

        private MainWindow _mw;

        /// <summary>
        /// This function initializes the load firmware context.
        /// </summary>
        /// <param name="c">The controller on which to load.</param>
        /// <param name="connection">The connection to the controller.</param>
        /// <param name="inBootMode">Whether or not the controller is in boot mode.</param>
        /// <param name="mw">The parent main window.</param>
        public LoadFirmwareContext(Controller c, ControllerConnection connection, ReconnectHelper rh, bool inBootMode, MainWindow mw, Jalvador.SharedLibrary.XSD.controllerStaticData_t staticData)
        {
            Controller = c;
            Connection = connection;
            ReconnectHelper = rh;
            _inBootMode = inBootMode;
            // WasInBootMode starts equal to InBootMode and keeps the initial state while
            // InBootMode changes.
            _wasInBootMode = inBootMode;
            _mw = mw;
            
            _controllerStaticData = staticData;
        }

        /// <summary>
        /// Gets or sets the Connection.
        /// </summary>
        public ControllerConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        /// <summary>
        /// Gets or sets the Controller.
        /// </summary>
        public Controller Controller
        {
            get { return _controller; }
            set { _controller = value; }
        }

        /// <summary>
        ///  Gets or sets the ReconnectHelper
        /// </summary>
        public ReconnectHelper ReconnectHelper
        {
            get { return _rh; }
            set { _rh = value; }
        }

        /// <summary>
        /// Gets or sets the StorePhase.
        /// </summary>
        public StorePhase StoringPhase
        {
            get { return _storePhase; }
            set { _storePhase = value; }
        }

        /// <summary>
        /// Gets or sets the ReconnectPhase.
        /// </summary>
        public ReconnectPhase ReconnectionPhase
        {
            get { return _reconnectPhase; }
            set { _reconnectPhase = value; }
        }

        /// <summary>
        /// Gets or sets whether or not we have reconnected after the load.
        /// </summary>
        public bool HasReconnected { get; set; }

        /// <summary>
        /// Gets or sets whether or not the controller is in boot mode.
        /// </summary>
        public bool InBootMode
        {
            get { return _inBootMode; }
            set { _inBootMode = value; }
        }

        /// <summary>
        /// Gets or sets whether or not the controller was in boot mode after the load.
        /// </summary>
        public bool WasInBootMode
        {
            get { return _wasInBootMode; }
            set { _wasInBootMode = value; }
        }

        /// <summary>
        /// Gets or sets whether or not the flash has been programmed with the system software.
        /// </summary>
        public bool FlashProgrammed
        {
            get { return _flashProgrammed; }
            set { _flashProgrammed = value; }
        }

        /// <summary>
        /// Gets or sets whether or not the controller should have its FPGA upgraded.
        /// </summary>
        public bool ProgramFPGA { get; set; }

        /// <summary>
        /// Gets or sets whether or not this controller supports FPGA programming.
        /// </summary>
        public bool ControllerSupportsFPGAProgramming { get; set; }

        /// <summary>
        /// Gets or sets the filename of the firmware to load.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged("FileName");

                    // Each new non empty name is checked straight away, so LoadError always
                    // matches the current file. Setting the same name again does nothing.
                    if (!string.IsNullOrEmpty(_fileName) )
                    {
                        bool canLoad;
                        LoadError = ValidateFile(out canLoad);
                    }
                    else
                    {
                        LoadError = LocalResources.StringTable.ErrNoFileSelected;
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets the error message when a load fials.
        /// </summary>
        public string LoadError
        {
            get { return _loadError; }
            private set 
            {
                if (_loadError != value)
                {
                    _loadError = value; 
                    // Both properties are raised because HasLoadError is derived from LoadError.
                    NotifyPropertyChanged("HasLoadError");
                    NotifyPropertyChanged("LoadError"); 
                }
            }
        }

        /// <summary>
        /// This function gets whether or not there is a load error.
        /// </summary>
        public bool HasLoadError
        {
            get
            {
                return !string.IsNullOrEmpty(LoadError);
            }
        }

        /// <summary>
        /// This function gets and sets the general error message.
        /// </summary>
        public string GeneralError
        {
            get { return _generalError; }
            set 
            {
                if (_generalError != value)
                {
                    _generalError = value;
                    NotifyPropertyChanged("GeneralError");
                    // HasGeneralError is derived from GeneralError, so both notifications are
                    // needed.
                    NotifyPropertyChanged("HasGeneralError");
                }
            }
		}
        
        /// <summary>
        /// This function gets whether or not there is a general error.
        /// </summary>
        public bool HasGeneralError
        {
            get
            {
                return !string.IsNullOrEmpty(GeneralError);
            }
        }

        /// <summary>
        /// This function validates the file that has been selected.
        /// </summary>
        /// <param name="canLoad">Whether or not the selected file can be loaded.</param>
        /// <returns>An error message if the file could not be validated.</returns>
        public string ValidateFile(out bool canLoad)
        {
            canLoad = false;
            // canLoad stays false for a missing or unreadable file. Once the file opens it is set
            // to true, even if a name error is returned.
            if (string.IsNullOrEmpty(FileName))
            {
                return LocalResources.StringTable.MsgFileError;
            }

            try
            {
                // The file is opened only to prove it is readable and is closed at once.
                using (File.OpenRead(FileName))
                {
                    // do nothing since the file could be opened.
                }
            }
            catch
            {
                return LocalResources.StringTable.MsgFileError;
            }

            // check the file name since there was enough static data to work out what this should be.
            string product = ProductName;
            // Static data read when the wizard was built is used first, and the controller's own
            // data is the fallback.
            Jalvador.SharedLibrary.XSD.systemSoftwareConfig_t systemSoftwareConfig = SystemSoftwareConfig;
            string fileName = Path.GetFileName(FileName);

            canLoad = true;
            string rv = string.Empty;
            if (systemSoftwareConfig != null)
            {
                // check the file name
                string prefix = systemSoftwareConfig.SystemFilePrefix;
                // The name must start with the prefix, ignoring case, and the next character must
                // not be a letter or digit. For prefix "AB", "AB_1.out" passes but "ABC.out"
                // fails.
                if (systemSoftwareConfig.SystemFilePrefixSpecified)
                {
                    // it has a prefix specified so without it this is a new type
                    if (!fileName.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase) ||
                        ( fileName.Length > prefix.Length && (char.IsLetterOrDigit(fileName[prefix.Length]))))
                    {
                        rv = string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrFileErrorWrongPrefix, prefix, product);
                    }
                }
                else
                {
                    // no valid prefix is defined for this controller.
                    rv = string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrFileErrorNoPrefixForController, product);
                }
            }
            else
            {
                // With no configuration the name cannot be checked, so an error is returned even
                // though canLoad is true.
                rv = Jalvador.MotionPerfect.LocalResources.StringTable.StrFileErrorNoPrefix;
            }
            return rv;
        }

        /// <summary>
        /// This function gets and sets the main windw.
        /// </summary>
        public MainWindow MainWindow
        {
            get { return _mw; }
            set { _mw = value; }
        }

        /// <summary>
        /// This function gets whether or not the given error was an unknown command.
        /// </summary>
        /// <param name="context">The command context.</param>
        /// <returns>True if the command was unknown, otherwise false.</returns>
        public static bool IsUnknownCommand(ICommunicationsContext context)
        {
            // Error number 1 in the controller's error list is what this code treats as an unknown
            // command.
            return context.Error.MinoLinErrorList.Any(tbe => tbe.errorNumber == 1);
        }

        /// <summary>
        /// This function gets whether or not the controller supports memory card access.
        /// </summary>
        /// <param name="controller">The controller to test.</param>
        /// <returns>True if the memory card should be supported, false if not.</returns>
        public static bool ControllerSupportsMC(Controller controller)
        {
            // Support is assumed unless static data explicitly says there is no SD card. Missing
            // static data or memory info counts as supported.
            if (controller.StaticData != null &&
                controller.StaticData.Memory != null &&
                !controller.StaticData.Memory.SupportsSDMemoryCard)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This function checks whether or not the memory card is in and unlocked if is supposed to support it.
        /// </summary>
        /// <param name="controller">The controller to check.</param>
        /// <param name="inBootMode">Whether or not the controller is in boot mode.</param>
        /// <returns>An error message about the memory card.</returns>
        public static string CheckMemoryCard(Controller controller, bool inBootMode, out bool allowContinue)
        {
            allowContinue = false;

            // The result has three states: true means a card is present, false means no card or
            // detection failed, and null means it cannot be known.
            bool? haveMemoryCard;
            if (!inBootMode)
            {
                haveMemoryCard = CancelableOperation.ExecuteWithResultInThread(

                    oc =>
                    {
                        try
                        {
                            // The 1500 ms timeout is reset in finally so the context is left
                            // without a timeout.
                            oc.InitTimeout(LoadFirmwareWizardPage.CommandTimeoutMS);
                            bool b;
                            if (!FILE.ExecuteDETECT(controller.CommandQueue, out b, oc))
                            {
                                if (oc.IsExpired)
                                {
                                    // A timeout is treated as a communications failure and thrown,
                                    // not as "no card".
                                    throw new ApplicationException(Jalvador.MotionPerfect.LocalResources.StringTable.MsgCommsFailed);
                                }
                                else if (IsUnknownCommand(oc))
                                {
                                    // the command is not supported on this controller. This can happen when not in boot mode so just continue with warning.
                                    return (bool?)null;
                                }
                                else
                                {
                                    // the command failed for an unknown reason.
                                    return (bool?)false;
                                }
                            }
                            else
                            {
                                return (bool?)b;
                            }
                        }
                        finally
                        {
                            oc.InitTimeout(-1);
                        }
                    },
                    new TimeoutCommunicationsContext(),
                    0
                );
            }
            else
            {
                // in boot mode so no check of DETECT is possible.
                haveMemoryCard = null;
            }

            // If the card state is unknown the user may continue, but gets the blind warning.
            if (!haveMemoryCard.HasValue)
            {
                allowContinue = true;
                return Jalvador.MotionPerfect.LocalResources.StringTable.MsgMemoryCardBlind;
            }
            else
            {
                if (haveMemoryCard.GetValueOrDefault() && haveMemoryCard.HasValue)
                {
                    // memory card is installed and not locked.
                    allowContinue = false;
                    return Jalvador.MotionPerfect.LocalResources.StringTable.MsgMemoryCard;
                }
                else
                {
                    // no card is installed so warn but can proceed.
                    allowContinue = true;
                    // An empty string means no warning, and the caller then adds no memory card
                    // page.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// This function gets whether or not the controller is locked.
        /// </summary>
        /// <param name="controller">The controller to test.</param>
        /// <returns>True if the controller is locked, otherwise false.</returns>
        public static bool IsControllerLocked(Controller controller)
        {
            bool controllerIsLocked = false;
            // Without static data the CONTROL system variable is read. A code above 1000 is
            // treated as locked, for example 1001 is locked and 1000 is not.
            if (controller.StaticData == null)
            {
                try
                {
                    CancelableOperation.ExecuteInThread(
                        oc =>
                        {
                            SystemVariable.Info_t svInfo = new SystemVariable.Info_t("CONTROL");
                            oc.InitTimeout(1500);
                            if (!SystemVariable.ExecuteGet(controller.CommandQueue, svInfo, null, 0, oc))
                            {
                                // A failed read or an unparsable value leaves the controller
                                // reported as unlocked.
                                return;
                            }
                            int code;
                            if (!int.TryParse(svInfo.value, out code))
                            {
                                return;
                            }
                            controllerIsLocked = code > 1000;
                        }, 
                        new TimeoutCommunicationsContext(),
                        -1
                    );
                }
                catch (Exception)
                {
                }
            }
            else
            {
                controllerIsLocked = controller.IsLocked;
            }
            return controllerIsLocked;
        }
        
        /// <summary>
        /// This function gets the product name.
        /// </summary>
        public string ProductName
        {
            get 
            {
                // Static data captured when the wizard was built takes priority over the
                // controller's current name.
                if (_controllerStaticData == null)
                {
                    return Controller.ProductName;
                }
                else
                {
                    return _controllerStaticData.Name;
                }
            }
        }

        /// <summary>
        /// This function gets the system software configuration.
        /// </summary>
        public Jalvador.SharedLibrary.XSD.systemSoftwareConfig_t SystemSoftwareConfig
        {
            get 
            {
                if (_controllerStaticData == null)
                {
                    if (Controller.StaticData == null)
                    {
                        return null;
                    }
                    return Controller.StaticData.SystemSoftware;
                }
                else
                {
                    return _controllerStaticData.SystemSoftware;
                }
            }
        }
    }
}
