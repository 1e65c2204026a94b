/*
 * A modal dialog that asks for a name and checks it with a delegate supplied by the caller. The
 * window is its own DataContext; its IDataErrorInfo implementation exposes the delegate's message
 * for ItemName so bindings can show it. The OK button and Enter set DialogResult only when the
 * delegate returns null. The delegate's result is cached by the last name checked, so repeated
 * binding queries for the same name do not call it again.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for NameDialog.xaml
    /// </summary>
    public partial class NameDialog : Window, INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// When null, every name is accepted.
        /// </summary>
        private NameCheckerDelegate NameChecker;

        /// <summary>
        /// Returns an error message for the name. Only null means the name is acceptable; any other
        /// value, even an empty string, blocks OK and Enter.
        /// </summary>
        public delegate string NameCheckerDelegate(object sender, string name);

        public NameDialog(object header, NameCheckerDelegate nameChecker)
        {
            // Set before InitializeComponent so the XAML bindings resolve against this window.
            this.DataContext = this;
            this.NameChecker = nameChecker;
            InitializeComponent();
            this.Header = header;
            // After the first layout, fixes the minimum size to the initial size, forces
            // validation of the starting name and focuses the selected text.
            this.Loaded += (o, e) =>
            {
                this.MinWidth = this.ActualWidth;
                this.MinHeight = this.ActualHeight;
                ValidateName();
                __nameTextBox.SelectAll();
                __nameTextBox.Focus();
            };
        }

        /// <summary>
        /// Raising PropertyChanged makes bindings query IDataErrorInfo again. Because NameError
        /// caches by name, the checker runs again only if ItemName differs from the last name
        /// checked.
        /// </summary>
        public void ValidateName()
        {
            this.NotifyPropertyChanged("ItemName");
        }

        #region Public Properties
        private string _itemName = string.Empty;
        /// <summary>
        /// Each real change notifies, which in turn makes bound validation re-query the error for
        /// the new name.
        /// </summary>
        public string ItemName
        {
            get { return _itemName; }
            set
            {
                if (_itemName != value)
                {
                    _itemName = value;
                    this.NotifyPropertyChanged("ItemName");
                }

            }
        }
        /// <summary>
        /// Defaults to the localized name label.
        /// </summary>
        private string _itemTitle = Localizable.StrName;
        /// <summary>
        /// Gets or sets the title of object being named.
        /// </summary>
        /// <value>The item title.</value>
        public string ItemTitle
        {
            get { return _itemTitle; }
            set
            {
                if (_itemTitle != value)
                {
                    _itemTitle = value;
                    this.NotifyPropertyChanged("ItemTitle");
                }
            }
        }

        private object _header;
        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        /// <value>The header.</value>
        /// <remarks>If this is a string the header gets a margin of 6 in each direction, otherwise the margin is cleared to use resource.</remarks>
        public object Header
        {
            get { return _header; }
            set
            {
                // Compares by reference. A string header gets a fixed margin of 6; any other
                // header falls back to the margin set in XAML or styles.
                if (_header != value)
                {
                    _header = value;
                    this.NotifyPropertyChanged("Header");
                    if(value is string)
                    {
                        this.__headerContainer.Margin = new Thickness(6);
                    }
                    else
                    {
                        this.__headerContainer.ClearValue(MarginProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Passes straight through to the text box, with no change notification.
        /// </summary>
        public System.Windows.Controls.CharacterCasing CharacterCasing
        {
            get { return this.__nameTextBox.CharacterCasing; }
            set { this.__nameTextBox.CharacterCasing = value; }
        }
        #endregion

        private bool _errorAsToolTip = false;
        /// <summary>
        /// Gets or sets a value indicating whether validation error should be displayed in a tooltip or not.
        /// </summary>
        /// <value><c>true</c> if [error as tool tip]; otherwise, <c>false</c>.</value>
        public bool ErrorAsToolTip
        {
            get { return _errorAsToolTip; }
            set
            {
                if (_errorAsToolTip != value)
                {
                    _errorAsToolTip = value;
                    this.NotifyPropertyChanged("ErrorAsToolTip");
                }
            }
        }

        private string _lastError = null;
        /// <summary>
        /// Starts as a per-process GUID string, so the first query differs from any ordinary name
        /// and the checker runs even for the initial empty name.
        /// </summary>
        private string _lastCheckedName = s_uniqueString;
        private static string s_uniqueString = Guid.NewGuid().ToString();

        /// <summary>
        /// Example: ItemName "abc" calls the checker and stores its result; a second query for
        /// "abc" returns the stored result; changing to "abd" calls the checker again.
        /// </summary>
        private string NameError
        {
            get
            {
                NameCheckerDelegate checker = NameChecker;
                if (checker != null)
                {
                    string name = ItemName;
                    if (string.CompareOrdinal(_lastCheckedName, name) != 0)
                    {
                        _lastError = checker(this, name);
                        _lastCheckedName = name;
                    }
                    return _lastError;
                }
                return null;
            }
        }

        private bool IsNameOK { get { return NameError == null; } }

        /// <summary>
        /// Enter in the name box accepts only a valid name; setting DialogResult closes a dialog
        /// opened with ShowDialog.
        /// </summary>
        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (sender == __nameTextBox && e.Key == System.Windows.Input.Key.Return && this.IsNameOK)
            {
                this.DialogResult = true;
            }
        }

        private void OnClickOk(object sender, RoutedEventArgs e)
        {
            if (this.IsNameOK)
            {
                this.DialogResult = true;
            }
        }

        public void EnableNameEdit(bool enabled)
        {
            __nameTextBox.IsEnabled = enabled;
        }


        /// <summary>
        /// A null error becomes an empty string, which WPF treats as no error.
        /// </summary>
        string IDataErrorInfo.Error { get { return this.NameError ?? string.Empty; } }
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // Only the ItemName column is validated; every other column reports no error.
                if (columnName == "ItemName") return this.NameError ?? string.Empty;
                return string.Empty;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
