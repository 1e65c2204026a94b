/*
 * Collects a numeric lock code typed into a password box, optionally confirmed in a second box,
 * and exposes visibility and hint properties that the XAML binds to through a DataContext set to
 * itself. OnCodePasswordChanged raises a change for CanStoreCode so its bindings re-read it as the
 * user types. StoreCode then parses and checks the code and sets LockCode only on success.
 * Validation failures appear in a ToolTip placed under the offending box, and each closed tooltip
 * is replaced by a fresh instance.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ControllerLock.xaml
    /// </summary>
    public partial class ControllerLock : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Each setter raises PropertyChanged only when the value actually changes.
        /// </summary>
        public Visibility LockUIVisible
        {
            get { return this._lockUIVisible; }

            set
            {
                if (this._lockUIVisible != value)
                {
                    this._lockUIVisible = value;
                    this.NotifyPropertyChanged("LockUIVisible");
                }
            }
        }

        public Visibility UnlockUIVisible
        {
            get { return this._unlockUIVisible; }

            set
            {
                if (this._unlockUIVisible != value)
                {
                    this._unlockUIVisible = value;
                    this.NotifyPropertyChanged("UnlockUIVisible");
                }
            }
        }

        public int LockCode
        {
            get { return this._lockCode; }
			
            // The private setter means LockCode changes only through a successful StoreCode.
            private set
            {
                if (this._lockCode != value)
                {
                    this._lockCode = value;
                    this.NotifyPropertyChanged("LockCode");
                }
            }
        }

        public string LockHint
        {
            get { return this._lockHint; }

            set
            {
                if (this._lockHint != value)
                {
                    this._lockHint = value;
                    this.NotifyPropertyChanged("LockHint");
                }
            }
        }

        private ToolTip _messageError = new ToolTip();

        private Visibility _lockUIVisible = Visibility.Collapsed;
        private Visibility _unlockUIVisible = Visibility.Collapsed;
        private int _lockCode = 0;
        private string _lockHint = string.Empty;

        public ControllerLock()
        {
            this.DataContext = this;

            this.InitializeComponent();
        }

        public bool CanStoreCode
        {
            get
            {
                // The named password boxes are null until InitializeComponent has created them, so
                // the property reports false until then.
                if (this.__Code == null || this.__Code1 == null)
                {
                    return false;
                }

                bool can = true;

                if (string.IsNullOrEmpty(this.__Code.Password))
                {
                    can = false;
                }
                else
                {
                    // The confirmation box is required only while it is visible, and here it is
                    // only checked for emptiness, not parsed or compared.
                    if (this.__Code1.IsVisible && string.IsNullOrEmpty(this.__Code1.Password))
                    {
                        can = false;
                    }
                }

                return can;
            }
        }

        public void ClearCode()
        {
            this.__Code.Password = string.Empty;
            this.__Code1.Password = string.Empty;
        }

        public bool StoreCode()
        {
            int code;

            // TryParse rejects text outside the int range, and the length test counts the
            // characters of the parsed value. For example, 12345678 has 8 and is rejected, 0001234
            // parses to 1234 and passes, and a minus sign counts toward the 7, so -123456 passes
            // while -1234567 does not.
            if (!int.TryParse(this.__Code.Password, out code) || code.ToString().Length > 7)
            {
                ShowErrorTooltip(StringTable.StrTheCodeShouldBeADecimalNumberOfMaximum7Digits, this.__Code);
                return false;
            }

            if(this.__Code1.IsVisible)
            {
                int code1;

                // The comparison is numeric, so 007 in the first box and 7 in the confirmation
                // count as matching.
                if (!int.TryParse(this.__Code1.Password, out code1) || code1 != code)
                {
                    ShowErrorTooltip(StringTable.StrCodesDoNotMatch, this.__Code1);
                    return false;
                }
            }

            this.LockCode = code;

            return true;
        }

        private void ShowErrorTooltip(string text, UIElement target)
        {
            this._messageError.Content = text;

            // When the tooltip is already open, only its text changes and it stays under its
            // original target.
            if (!this._messageError.IsOpen)
            {
                this._messageError.Placement = PlacementMode.Bottom;
                this._messageError.PlacementTarget = target;
                this._messageError.StaysOpen = false;
                this._messageError.IsOpen = true;

                // The handler is attached once per ToolTip instance, because the Closed handler
                // swaps in a new instance before the next open.
                this._messageError.Closed += this.ShowErrorTooltip_Closed;
            }
        }

        private void ShowErrorTooltip_Closed(object sender, RoutedEventArgs e)
        {
            // Dropping the closed instance means the next error gets a fresh ToolTip without the
            // old one's Closed handler.
            this._messageError = new ToolTip();
        }

        private void WindowLocationChanged(object sender, System.EventArgs e)
        {
            if (this._messageError.IsOpen)
            {
                // Closing and reopening moves the tooltip to the target's current position. The
                // reassignment keeps the field on the same tip even if closing it ran
                // ShowErrorTooltip_Closed.
                ToolTip tip = this._messageError;
                tip.IsOpen = false;
                this._messageError = tip;
                tip.IsOpen = true;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // property change notification
        private void OnCodePasswordChanged(object sender, RoutedEventArgs e)
        {
            // CanStoreCode is computed and has no setter, so its change is announced here whenever
            // either password changes.
            this.NotifyPropertyChanged("CanStoreCode");
        }

#endregion
    }
}
