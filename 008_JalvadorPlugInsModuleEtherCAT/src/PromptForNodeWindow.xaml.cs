/*
 * A modal dialog for choosing a slot and a slave address whose pair is not already taken. The
 * offered slots come either from the controller's modules with an EtherCATModuleControl or from
 * every comms bus slot. Each change of Slot or Slave runs Validate, which sets HasValidValues for
 * bindings and shows or hides an error tooltip on the slave input. The constructor searches upward
 * from slave 0 for the first free address, and OK closes the dialog with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class PromptForNodeWindow : Window, INotifyPropertyChanged
    {
        private ErrorTooltip _errorTooltip;
        private IController _controller;
        /// <summary>
        /// Pairs of slot (Key) and slave address (Value) already in use; Validate rejects any equal
        /// pair.
        /// </summary>
        private IEnumerable<KeyValuePair<int, int>> _usedSlots;
        private ObservableCollection<int> _slots = new ObservableCollection<int>();
        private int _slot;
        private bool _hasValidValues;
        private int _slave;

        public PromptForNodeWindow(IController controller, IEnumerable<KeyValuePair<int, int>> usedSlots, bool useOnlyEtherCATSlots)
        {
            _controller = controller;
            _usedSlots = usedSlots;

            // Only slots of modules whose Control is an EtherCATModuleControl are offered;
            // otherwise slots 0 to CommsSlots - 1.
            if (useOnlyEtherCATSlots)
            {
                foreach (var module in _controller.Modules)
                {
                    var ctrl = module.Control as EtherCATModuleControl;
                    if (ctrl != null)
                    {
                        _slots.Add(module.Slot);
                    }
                }
            }
            else
            {
                var commsBus = _controller.StaticData.CommsBus;
                for (int i = 0; i < commsBus.CommsSlots; ++i)
                {
                    _slots.Add(i);
                }
            }

            // Fields are set directly, so no notification or validation runs before the UI exists;
            // an empty slot list makes ElementAt throw.
            _slave = 0;
            _slot = _slots.ElementAt(0);

            DataContext = this;

            InitializeComponent();

            int slave = 0;
            // Runs after InitializeComponent because Validate may anchor a tooltip to __slave.
            // Example: with used pairs (2,0) and (2,1) and Slot 2, slave 0 fails (the setter does
            // nothing since _slave is already 0, so only the loop's Validate runs), slave 1 fails,
            // and slave 2 passes, leaving Slave at 2.
            do
            {
                // Find first usable value for Slave
                this.Slave = slave;
                ++slave;
            } while (!Validate());
        }

        #region Errortooltip management
        protected void ShowErrorTooltipFor(UIElement placementTarget, Object errorTooltipContent)
        {
            // Created on the first error and reused afterwards.
            if (null == _errorTooltip)
            {
                _errorTooltip = new ErrorTooltip(this);
            }
            _errorTooltip.Show(placementTarget, errorTooltipContent, false/*hideOnTextChanged*/, true/*hideOnLostFocus*/, 0);
        }

        protected void HideErrorTooltip()
        {
            if (_errorTooltip != null)
            {
                _errorTooltip.Hide();
            }
        }
        #endregion // Errortooltip management

        public int Slot
        {
            get { return _slot; }
            set
            {
                if (_slot != value)
                {
                    _slot = value;
                    NotifyPropertyChanged("Slot");

                    Validate();
                }
            }
        }

        private bool Validate()
        {
            // Compares the current pair with every used pair; the first match marks the values
            // invalid.
            foreach(var usedSlot in _usedSlots)
            {
                if (usedSlot.Key == Slot
                 && usedSlot.Value == Slave) 
                {
                    HasValidValues = false;

                    // The tooltip is always placed on the slave input, even when a Slot change
                    // caused the conflict.
                    ShowErrorTooltipFor(__slave, Properties.Localizable.StrThisAddressIsAlreadyUsedInThisSlot);
                    return false;
                }
            }

            HasValidValues = true;
            HideErrorTooltip();

            return true;
        }

        public bool HasValidValues
        {
            get { return _hasValidValues; }
            set
            {
                if (value != _hasValidValues)
                {
                    _hasValidValues = value;
                    NotifyPropertyChanged("HasValidValues");
                }
            }
        }

        public IEnumerable<int> Slots
        {
            get { return _slots; }
        }

        public int Slave
        {
            get { return _slave; }
            set
            {
                if (_slave != value)
                {
                    _slave = value;
                    NotifyPropertyChanged("Slave");

                    // Revalidates after the notification so HasValidValues follows every new
                    // address.
                    Validate();
                }
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // INotifyPropertyChanged Members

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
