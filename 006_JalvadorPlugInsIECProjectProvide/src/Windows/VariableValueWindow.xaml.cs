/*
 * Code-behind for a dialog that edits and forces the value of one runtime variable. The private
 * constructor copies the path, type name and current value from the runtime object, and
 * EditVariableValue in the other part of this class creates and shows the window. The edited value
 * lives in Value, which raises PropertyChanged. VariableTemplate picks a template resource from
 * the type's descriptor bits. The True, False and Force buttons all end in ApplyAndClose, while
 * Escape or Cancel closes with a false result.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    public partial class VariableValueWindow : Window, INotifyPropertyChanged
    {
        #region Private Fields
        private string _type = string.Empty;
        private string _value = string.Empty;
        private string _fullPath = string.Empty;
        private IECProject _project;
        private IRuntimeObject _runtimeObject;
        #endregion

        #region Constructor
        /// <summary>
        /// Private, so the window is created only through EditVariableValue. That method has
        /// already checked forcing and the type bits.
        /// </summary>
        private VariableValueWindow(IRuntimeObject runtimeObject, IECProject project)
        {
            _fullPath = runtimeObject.VariablePath;
            // Assigned through the property. If RuntimeValue equals the initial empty string, no
            // change is stored or raised.
            this.Value = runtimeObject.RuntimeValue;
            _project = project;
            _type = runtimeObject.VariableType;

            _runtimeObject = runtimeObject;

            InitializeComponent();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the value of the variable
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    this.NotifyPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Gets the IECItemType of the variable
        /// </summary>
        public ProjectItemType Type
        {
            // Looks up the type by name in the project on every read. The result is not cached.
            get { return _project.FindType<ProjectItemType>(_type); }
        }

        /// <summary>
        /// Gets the full path of the variable
        /// </summary>
        public string FullPath
        {
            get { return _fullPath; }
        }

        /// <summary>
        /// Gets the Style for the variable based on the variable type.
        /// </summary>
        public DataTemplate VariableTemplate
        {
            // Queries the database on every read. Bit 0x1 is tested first, so it wins over the
            // other two. For example, BOOL gives dtBoolean, any other type with that bit gives
            // dtNumeric, and a type with only 0x200 set also gives dtNumeric. It returns null when
            // no bit matches.
            get
            {
                uint type = 0;
                uint typeID = Internal.DBSrv.FindType(_project.DbClient, _project.ProjectID, _type);
                Internal.DBSrv.GetTypeDesc(_project.DbClient, _project.ProjectID, typeID, ref type);
                if ((type & 0x00000001) != 0) //Bool, Int, Real, or Time
                {
                    if (_type == "BOOL")
                    {
                        return this.Resources["dtBoolean"] as DataTemplate;
                    }
                    else
                    {
                        return this.Resources["dtNumeric"] as DataTemplate;
                    }
                }
                else if ((type & 0x00000100) != 0)//An enumeration
                {
                    return this.Resources["dtEnum"] as DataTemplate;
                }
                else if ((type & 0x00000200) != 0)//Union
                {
                    return this.Resources["dtNumeric"] as DataTemplate;
                }

                return null;
            }
        }
        #endregion

        #region Private Methods
        private void OnButtonTrueClick(object sender, RoutedEventArgs e)
        {
            this.Value = "TRUE";
            this.ApplyAndClose();
        }

        private void OnButtonFalseClick(object sender, RoutedEventArgs e)
        {
            this.Value = "FALSE";
            this.ApplyAndClose();
        }

        private void OnButtonForceClick(object sender, RoutedEventArgs e)
        {
            this.ApplyAndClose();
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
            if (textBox != null)
            {
                if (!string.IsNullOrEmpty(textBox.Text))
                {
                    // For text "123", this selects the first two characters "12", and then the
                    // caret is placed at index 3.
                    textBox.Select(0, textBox.Text.Length - 1);
                    textBox.CaretIndex = textBox.Text.Length;
                }
                textBox.Focus();
            }
        }

        private void ApplyAndClose()
        {
            try
            {
                // Re-checks the edited value, because the user may have typed text the runtime
                // object will not accept.
                if (_runtimeObject.CanForceRuntimeValue(_value, _project))
                {
                    _runtimeObject.ForceRuntimeValue(_value, _project);
                }
            }
            catch (Exception) { }

            // Set to true whether or not the force was applied, because any exception from the
            // check or the force is swallowed above.
            this.DialogResult = true;
        }
        #endregion

        #region Protected methods
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Handled stops the key from being processed further once the dialog has been given a
            // false result.
            if (e.Key == Key.Escape || e.Key == Key.Cancel)
            {
                this.DialogResult = false;
                e.Handled = true;
            }
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
