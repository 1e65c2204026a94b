/*
 * Backs a prompt for declaring a variable: the lists of types and groups, the chosen type and
 * group, and whether the variable is input, output or private. The three kinds share one integer
 * mode, so exactly one of IsInput, IsOutput and IsPrivate is true at any time. IsUDFBOrSub looks
 * up the selected group as a program in the given project. The constructor fills every value
 * before it sets DataContext and builds the XAML, so the first binding pass sees them.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Interaction logic for PromptCreateVarContent.xaml
    /// </summary>
    public partial class PromptCreateVarContent : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Used only to resolve SelectedGroup to a program in IsUDFBOrSub, so it must not be null
        /// when that getter runs, including from the constructor.
        /// </summary>
        private IECProject _project;

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4"), SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "project")]
        public PromptCreateVarContent(List<string> allTypes, List<string> allGroups, string selectedType, string selectedGroup, IECProject project)
        {
            AllTypes = allTypes;
            AllGroups = allGroups;
            SelectedType = selectedType;
            SelectedGroup = selectedGroup;
            _project = project;

            //if we arn't in a udfb or sub, make local the default
            //every other setting doesn't make any sense
            if (!IsUDFBOrSub)
                IsPrivate = true;

            DataContext = this;
            InitializeComponent();            
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// 0 means input, 1 output and 2 private.
        /// </summary>
        private int _mode;

        public bool IsInput
        {
            get { return _mode == 0; }
            set
            {
                // Assigning false does nothing; a flag is cleared only by setting another flag
                // true, which suits radio buttons bound to all three.
                if (IsInput == value)
                    return;
                if (value)
                {
                    _mode = 0;
                    // All three flags are raised because one mode change alters every getter, e.g.
                    // input to output flips IsInput and IsOutput.
                    NotifyPropertyChanged("IsInput");
                    NotifyPropertyChanged("IsOutput");
                    NotifyPropertyChanged("IsPrivate");
                }                
            }
        }

        public bool IsOutput
        {
            get { return _mode == 1; }
            set
            {
                if (IsOutput == value)
                    return;
                if (value)
                {
                    _mode = 1;
                    NotifyPropertyChanged("IsOutput");
                    NotifyPropertyChanged("IsInput");
                    NotifyPropertyChanged("IsPrivate");
                }                
            }
        }

        public bool IsPrivate
        {
            get { return _mode == 2; }
            set
            {
                if (IsPrivate == value)
                    return;
                if (value)
                {
                    _mode = 2;
                    NotifyPropertyChanged("IsPrivate");
                    NotifyPropertyChanged("IsInput");
                    NotifyPropertyChanged("IsOutput");
                }                
            }
        }

        public bool IsUDFBOrSub
        {
            get 
            {               
                var prg = _project.FindProgram(SelectedGroup);
                // A group name with no matching program gives false, the same as a plain program.
                return prg != null && (prg.IsUDFB || prg.IsSubProgram); 
            }
        }

        public List<string> AllTypes
        {
            get;
            set;
        }

        public List<string> AllGroups
        {
            get; 
            set;
        }

        public string SelectedType
        {
            get; 
            set;
        }

        /// <summary>
        /// Starts as an empty string rather than null, so the constructor's assignment of a real
        /// group counts as a change.
        /// </summary>
        private string _selectedGroup = string.Empty;
        public string SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                if (value != _selectedGroup)
                {
                    _selectedGroup = value;
                    NotifyPropertyChanged("SelectedGroup");
                    // Raised because IsUDFBOrSub depends on the group; the mode itself is not
                    // changed when the group changes.
                    NotifyPropertyChanged("IsUDFBOrSub");
                }
            }
        }

    }
}
