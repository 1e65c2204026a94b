/*
 * Lets the user pick the autorun process for one program, either by taking the controller's value
 * or the project's value or by choosing another entry in a combo box. The choice lives in the
 * StartupProcess dependency property, whose change callback announces the two flags that tell
 * which side it matches. IDataErrorInfo reports ValueError for StartupProcess, covering both the
 * not-selected sentinel and a process already used by another program on the controller. The combo
 * items carry usage information that is refreshed on drop-down and on selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    /// <summary>
    /// The user can choose between 2 autorun values:
    ///     - one from the target controller; read at program startup 
    ///     - one from the project
    /// </summary>
    public partial class ProgramAutorunResolve : Window, INotifyPropertyChanged, IDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IDataErrorInfo
        /// <summary>
        /// The whole-object error is the same as ValueError, with null turned into an empty string,
        /// which means no error.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get { return ValueError ?? String.Empty; }
        }

        /// <summary>
        /// Only the StartupProcess property can carry an error; every other name reports none.
        /// </summary>
        string IDataErrorInfo.this[string itemName]
        {
            get
            {
                if (itemName == "StartupProcess")
                    return ValueError ?? String.Empty;
                else
                    return String.Empty;
            }
        }
        #endregion

        #region The items of combobox

        /// <summary>
        /// Marks that no process has been chosen yet; ValueError turns it into the not-selected
        /// message.
        /// </summary>
        private const int InvalidProcessNumber = -65535;


        /// <summary>
        /// Built once in the constructor from the controller's static program list plus a
        /// no-autorun entry. IsUsed and ProgramName on each item are refreshed when the drop-down
        /// opens or the selection changes.
        /// </summary>
        private ProcessAffinityItem[] _comboItems;

        public IEnumerable<ProcessAffinityItem> ComboItems
        {
            get { return _comboItems; }
        }

        #endregion

        /// <summary>
        /// The controller instance to analyze
        /// </summary>
        public Controller Controller
        {
            get;
            private set;
        } 

        /// <summary>
        /// Provided by this dialog, also can be pre-initialized
        /// </summary>
        public int StartupProcess
        {
            get { return (int)GetValue(StartupProcessProperty); }
            set { SetValue(StartupProcessProperty, value); }
        }
        /// <summary>
        /// Registered as a dependency property so controls can bind to it; its change callback
        /// keeps the two match flags in step.
        /// </summary>
        public static readonly DependencyProperty StartupProcessProperty =
            DependencyProperty.Register(
                "StartupProcess",                
                typeof(int),
                typeof(ProgramAutorunResolve),                
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnStartupProcessChanged))
            );

        /// <summary>
        /// Both match flags are derived from StartupProcess, so both are announced whenever it
        /// changes.
        /// </summary>
        private static void OnStartupProcessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgramAutorunResolve apc = d as ProgramAutorunResolve;
            // Re-eval visual commands            
            apc.NotifyPropertyChanged("MatchesControllerProcess");
            apc.NotifyPropertyChanged("MatchesProjectProcess");
        }

        /// <summary>
        /// Project-specific part
        /// </summary>
        private int _controllerProcess;
        /// <summary>
        /// Together with _controllerProcess, holds the autorun process stored in the project, while
        /// _controllerProcess holds the one the controller has for this program.
        /// </summary>
        private int _projectProcess;

        public bool MatchesControllerProcess
        {
            get
            {
                return _controllerProcess == StartupProcess;
            }
        }

        public bool MatchesProjectProcess
        {
            get
            {
                return _projectProcess == StartupProcess;
            }
        }

        /// <summary>
        /// selectProjectValue true preselects the project value, false the controller value, and
        /// null leaves the sentinel so the dialog opens with the not-selected error.
        /// </summary>
        public ProgramAutorunResolve(Controller ctrl, IRunnableItem program, bool? selectProjectValue)
        {
            // The program's RemoteState is read as the controller-side copy of the same program,
            // and its AutorunProcess becomes _controllerProcess.
            var remoteProgram = program.RemoteState as IRunnableItem;

            if (ctrl == null)
                throw new ArgumentNullException("ctrl");

            Controller = ctrl;

            _controllerProcess = remoteProgram.AutorunProcess;
            _projectProcess = program.AutorunProcess;

            // Set before InitializeComponent so the XAML bindings find this window's properties as
            // they are created.
            this.DataContext = this;

            StartupProcess = selectProjectValue.HasValue ? ( selectProjectValue.Value  ? _projectProcess : _controllerProcess) : InvalidProcessNumber;
            // Must be filled before GetProcessName runs below, since that method searches these
            // items.
            _comboItems = ProcessAffinityItem.GenerateProcessList( Controller.StaticData.Programs, StringTable.StrNoAutorun );
            
            InitializeComponent();
            __ControllerValue.Text = GetProcessName(_controllerProcess);
            __ProjectValue.Text = GetProcessName(_projectProcess);
            __ProgramName.Text = program.RemoteState.DisplayName;

            if (!program.IsAutorun)
            {
                // Hidden rather than Collapsed, so the layout keeps its space when a side has no
                // autorun value to offer.
                __ProjectValue.Visibility = Visibility.Hidden;
                __BtnUseProjectValue.Visibility = Visibility.Hidden;
            }

            if (!remoteProgram.IsAutorun)
            {
                __ControllerValue.Visibility = Visibility.Hidden;
                __BtnUseControllerValue.Visibility = Visibility.Hidden;
            }

            // Once loaded, the close button is removed and StartupProcess is announced again, so
            // bindings re-read it together with its error text.
            Loaded += (sender, args) =>
            {
                // Remove the close button.
                this.HideCloseButton();
                ValidateProcessNumber();
            };
        }

        /// <summary>
        /// Looks the number up among the combo items; a number with no matching item, for example
        /// 7, is shown as "7".
        /// </summary>
        private string GetProcessName(int processNumber)
        {
            // Find it in the list first. If found this item has id        
            var translatedItem = ComboItems.FirstOrDefault(ci => ci.ProcessNum == processNumber);
            if (translatedItem == null)
                return processNumber.ToString();
            else
                return translatedItem.FriendlyName;
        }

        #region Handlers
        private void OnUseProjectValue(object sender, RoutedEventArgs e)
        {
            StartupProcess = _projectProcess;
        }

        private void OnUseControllerValue(object sender, RoutedEventArgs e)
        {
            StartupProcess = _controllerProcess;
        }
        #endregion

        /// <summary>
        /// Marks an item as used when another program on the controller autoruns in that process.
        /// Process numbers of zero or below never count as used, and programs whose process equals
        /// this program's controller value are skipped. For example, with a controller value of 3
        /// and another program on 5, item 5 gets that program's name while item 3 stays free.
        /// </summary>
        private void UpdateComboListItem(ProcessAffinityItem pai)
        {
            string progName = null;
        
            foreach (var item in Controller.RemoteStates)
            {
                var progItem = item as ProgramRemoteState;
                if (progItem != null)
                {
                    if (progItem.AutorunProcess == pai.ProcessNum && pai.ProcessNum > 0 && progItem.AutorunProcess != _controllerProcess)
                    {
                        progName = progItem.ItemName;
                        break;
                    }
                }
            }

            pai.IsUsed = progName != null;
            pai.ProgramName = progName;
        }

        void OnDropDownOpened(object sender, EventArgs e)
        {
            foreach (var pai in _comboItems)
            {
                UpdateComboListItem(pai);
            }
        }

        /// <summary>
        /// Refreshes only when a value is selected and something was added to the selection; a
        /// selection that is only cleared leaves the items as they are.
        /// </summary>
        private void OnSelectionChnaged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            
            // The case of this event, when field has been edited . 
            // Other cases must be prohibited by UI, in the corresponding events            
            if (combo.SelectedValue != null && e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var pai in _comboItems)
                {
                    UpdateComboListItem(pai);
                }
            }
        }

        /// <summary>
        /// Sets a true dialog result; the chosen process is left in StartupProcess.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Raising PropertyChanged for StartupProcess makes its bindings re-read the value and the
        /// matching IDataErrorInfo text.
        /// </summary>
        private void ValidateProcessNumber()
        {
            NotifyPropertyChanged("StartupProcess");
        }

        /// <summary>
        /// Null means valid. Otherwise it returns the not-selected message for the sentinel, or the
        /// in-use message when another program on the controller already autoruns in the chosen
        /// positive process. The exclusions are the same as in UpdateComboListItem. For example,
        /// choosing 5 while another program autoruns on 5 reports in-use, while choosing 0 never
        /// does.
        /// </summary>
        public string ValueError
        {
            get
            {
                if (StartupProcess == InvalidProcessNumber)
                {
                    return StringTable.StrValueNotSelected;
                }
                else
                {
                    foreach (var item in Controller.RemoteStates)
                    {
                        // Validate the program exists and there is no conflict. 
                        var progItem = item as ProgramRemoteState;
                        if (progItem != null)
                        {
                            if (progItem.AutorunProcess == StartupProcess && StartupProcess > 0 && progItem.AutorunProcess != _controllerProcess)
                            {
                                return StringTable.StrProcessNumberAlreadyInUse;
                            }
                        }
                    }
                    return null;
                }
            }
        }


    }
}
