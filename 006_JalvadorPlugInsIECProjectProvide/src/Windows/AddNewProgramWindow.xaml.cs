/*
 * A dialog that collects the name, description, language and execution type of a new program for
 * an IECProject, and binds to itself as its DataContext. Each name change is checked against the
 * project's programs and, when the project is an IECTask, against the programs of its library
 * dependencies. A duplicate name disables the Add button and shows a warning tooltip under the
 * name box. The execution type is kept in one field; the three bool? properties for Main,
 * SubProgram and UDFB are derived from it. Library projects cannot add Main programs, and SFC
 * programs cannot be SubPrograms. The Add button sets DialogResult to true and closes the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Interaction logic for AddNewProgramWindow.xaml
    /// </summary>
    public partial class AddNewProgramWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region private members

        /// <summary>
        /// One tooltip is reused for every name error; only the message inside _tooltipContent
        /// changes.
        /// </summary>
        ToolTip _tooltipWrongName = new ToolTip();
        IconAndMessage _tooltipContent = new IconAndMessage(new BitmapImage(new Uri("/JalvadorSharedLibrary;component/Images/ProhibitedIcon.png", UriKind.RelativeOrAbsolute)), null);
    
        
        IECProject _project;

        //whether to open variables editor
        bool _openVariablesEditor = false;

        //program data
        string _programName = Localizable.TitleUntitled;
        string _programDesc = "";
        ProgramType _programLanguage = ProgramType.LD;
        ProgramExecutionType _programExecType = ProgramExecutionType.Main;  
        
        #endregion
        
        /// <summary>
        /// Picking the name and default execution type runs before InitializeComponent. While
        /// IsInitialized is false, ValidateProgramName does not touch __btnAdd or the tooltip.
        /// </summary>
        public AddNewProgramWindow(IECProject project)
        {
            _project = project;
            DataContext = this;

            MakeNewName();

            //set default check radiobox 
            IsMainProgram = true;
            // Main is tried first. If the project is a library, SubProgram is chosen instead,
            // unless the language is SFC, in which case UDFB is chosen. Example: a library project
            // with the default LD language ends up as SubProgram.
            if (IsMainProgramEnabled == false)
            {
                if (IsSubProgramEnabled == false)
                {
                    IsUDFB = true;
                }
                else
                {
                    IsSubProgram = true;
                }
            }

            InitializeComponent();
            
            //hide tooltip when the window gets closed
            this.Closed += (o, e) => _tooltipWrongName.IsOpen = false;
            _tooltipWrongName.Content = _tooltipContent;
        }

        /// <summary>
        /// shows ToolTip with a warning sign and a message that the name is not valid
        /// </summary>
        /// <param name="message">message to show</param>
        private void ShowNameProblemTooltip(object message)
        {
            // The message is replaced even when the tooltip is already open, so a second error
            // shows its own text in place.
            _tooltipContent.Content = message;

            if (!_tooltipWrongName.IsOpen)
            {
                _tooltipWrongName.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                _tooltipWrongName.PlacementTarget = this.__programName;
                _tooltipWrongName.IsOpen = true;
            }
        }

        /// <summary>
        /// hides the group box of available languages.
        /// </summary>
        public void DisableLanguageSelection()
        {
            __groupLanguages.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Tries to make a non existent program name.
        /// </summary>
        private void MakeNewName()
        {
            // The suffix is always added to the starting name and never stacks. If "Untitled" and
            // "Untitled_1" exist, the result is "Untitled_2". The field is written directly, so no
            // change notification fires during the search.
            int i = 1;
            string oldName = ProgramName;
            while (!ValidateProgramName())
                _programName = string.Format("{0}_{1}", oldName, i++);
        }

        /// <summary>
        /// Validates whether program name is valid.
        /// </summary>
        /// <returns></returns>
        public bool ValidateProgramName()
        {
            // string.Compare here is case-sensitive and culture-aware, so "main" does not clash
            // with "Main".
            bool wrongName = false;
            
            //look whether such program exists among programs
            foreach (ProjectItemProgram program in _project.Programs)
                if (string.Compare(program.DisplayName, ProgramName) == 0)
                {
                    //disable OK button
                    wrongName = true;
                    break;
                }

            // Library programs are checked only for IECTask projects; other projects only check
            // their own Programs.
            if (_project is IECTask)
                //look for such libraries among library names
                foreach (IECLibrary lib in (_project as IECTask).GetLibraryDependencies())
                {
                    foreach (ProjectItemProgram program in lib.Programs)
                        if (string.Compare(program.DisplayName, ProgramName) == 0)
                        {
                            //disable OK button
                            wrongName = true;
                            break;
                        }
                    // Stops the outer loop too once a clash is found in any library.
                    if (wrongName)
                        break;
                }

            // The result is returned even before the window is initialized; only the button and
            // tooltip updates wait for initialization.
            if (wrongName)
            {
                //cannot be such group name, neither such program
                if (this.IsInitialized)
                {
                    __btnAdd.IsEnabled = false;
                    ShowNameProblemTooltip(Localizable.ErrSuchItemExists);
                }
                return false;
            }
            else if (this.IsInitialized)
            {
            
                _tooltipWrongName.IsOpen = false;
                __btnAdd.IsEnabled = true;
            }
            return true;

        }

        #region PROPERTIES
    
        /// <summary>
        /// Alias of ProgramLanguage, so setting it also runs the enabled-state notifications and
        /// the SFC fallback.
        /// </summary>
        public ProgramType K5Language
        {
            get { return ProgramLanguage; }
            set { ProgramLanguage = value; }
        }

        public ProgramExecutionType K5ExecStyle
        {
            get { return _programExecType; }
            // The value is applied only if that execution type is enabled for this project and
            // language. Otherwise it is ignored and the current type stays. Example: Main on a
            // library project changes nothing.
            set 
            { 
				if (value == Jalvador.PlugIns.IECProjectProvider.IEC61331.ProgramExecutionType.Main && IsMainProgramEnabled == true)
                {
					IsMainProgram = true;
					return;
                }
				if (value == Jalvador.PlugIns.IECProjectProvider.IEC61331.ProgramExecutionType.SubProgram && IsSubProgramEnabled == true)
                {
                    IsSubProgram = true;
					return;
                }
                if (value == Jalvador.PlugIns.IECProjectProvider.IEC61331.ProgramExecutionType.UDFB && IsUDFBEnabled == true)
                {
                    IsUDFB = true;
					return;
                }
            }
        }

        /// <summary>
        /// Name of the program.
        /// </summary>
        public string ProgramName
        {
            get { return _programName; }
            set 
            {
                // Validation runs on every real change, which re-enables or disables Add and shows
                // or hides the tooltip as the user types.
                if (_programName != value)
                {  
                    _programName = value;
                    NotifyPropertyChanged("ProgramName", ProgramName);
                    ValidateProgramName();
                }
            }
        }

        /// <summary>
        /// Description of the program.
        /// </summary>
        public string ProgramDesc
        {
            get { return _programDesc; }
            set 
            {
                if (_programDesc != value)
                {
                    _programDesc = value; 
                    NotifyPropertyChanged("ProgramDesc", ProgramDesc);
                }
            }
        }

        public ProgramType ProgramLanguage
        {
            get { return _programLanguage; }
            set 
            {
                // There is no equality check, so every assignment raises all four notifications.
                _programLanguage = value; 
                NotifyPropertyChanged("ProgramLanguage", ProgramLanguage);
                // Whether SubProgram is enabled depends on the language, so the three enabled
                // flags are re-announced for the bindings.
                NotifyPropertyChanged("IsMainProgramEnabled", IsMainProgramEnabled);
                NotifyPropertyChanged("IsSubProgramEnabled", IsSubProgramEnabled);
                NotifyPropertyChanged("IsUDFBEnabled", IsUDFBEnabled);
                
                // SFC cannot be a SubProgram, so a SubProgram selection moves to Main. In a
                // library project, where Main is disabled, it moves to UDFB instead.
                if (IsSubProgram == true && ProgramLanguage == ProgramType.SFC)
                {
                    if (IsMainProgramEnabled == false)
                    {
                        // according K5 code
                        IsUDFB = true;
                    }
                    else
                    {
                        IsMainProgram = true;
                    }
                }
                
                
            }
        }

        /// <summary>
        /// Whether to open variables editor.
        /// </summary>
        public bool OpenVariablesEditor
        {
            get { return _openVariablesEditor; }
            set 
            {
                if (value != _openVariablesEditor)
                {
                    _openVariablesEditor = value;
                    NotifyPropertyChanged("OpenVariablesEditor", OpenVariablesEditor);
                }
            }
        }

        public bool? IsMainProgram
        {
            get { return (_programExecType == ProgramExecutionType.Main); }
            set 
            {
				// Only true changes the field. Assigning false leaves the type alone, since
				// another option's setter picks the new type. All three flags are then
				// re-announced so the radio group stays consistent.
				if (value != IsMainProgram) // value changed
				{
					if (value == true) _programExecType = ProgramExecutionType.Main;

                    NotifyPropertyChanged("IsSubProgram", IsSubProgram);
                    NotifyPropertyChanged("IsUDFB", IsUDFB);
					NotifyPropertyChanged("IsMainProgram", IsMainProgram);
				}
            }
        }

        public bool? IsMainProgramEnabled
        {
            // Main programs are not allowed in library projects.
            get { return !_project.IsLibrary; }
            set { }
        }

        public bool? IsSubProgram
        {
            get { return (_programExecType == ProgramExecutionType.SubProgram); }
            set 
            {
                if (value != IsSubProgram) // value changed
                {
                    // As with IsMainProgram, false is a no-op for the field and all three flags
                    // are re-announced.
                    if (value == true) _programExecType = ProgramExecutionType.SubProgram;

					NotifyPropertyChanged("IsMainProgram", IsMainProgram);
					NotifyPropertyChanged("IsUDFB", IsUDFB);
					NotifyPropertyChanged("IsSubProgram", IsSubProgram);
                }
            }
        }

        public bool? IsSubProgramEnabled
        {
            // SFC programs cannot be SubPrograms.
            get { return (_programLanguage != ProgramType.SFC); }
            set { }
        }

        public bool? IsUDFB
        {
            get { return (_programExecType == ProgramExecutionType.UDFB); }
            set 
            {
				if (value != IsUDFB) // value changed
				{
					// As with IsMainProgram, false is a no-op for the field and all three flags
					// are re-announced.
					if (value == true) _programExecType = ProgramExecutionType.UDFB;

					NotifyPropertyChanged("IsMainProgram", IsMainProgram);
					NotifyPropertyChanged("IsSubProgram", IsSubProgram);
					NotifyPropertyChanged("IsUDFB", IsUDFB);
				}
			}
        }

        public bool? IsUDFBEnabled
        {
            // UDFB is available for every project and language, so it is the last fallback in the
            // constructor and in ProgramLanguage.
            get { return true; }
            set { }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property, object value)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        private void __btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
    }
}
