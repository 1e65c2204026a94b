/*
 * Builds the list of font sizes that the font editor offers, running from a minimum display size
 * up to a maximum. Changing either bound through its property raises a notification for that bound
 * and then rebuilds the list, which raises a notification for Sizes. The constructor builds the
 * list once, after the XAML has loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Jalvador.SharedLibrary {
    public partial class FormsFontEditor : UserControl, INotifyPropertyChanged {


        List<float> _sizes = new List<float>() { };

        #region Event Handlers
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the internal list itself, so each rebuild clears and refills the same instance
        /// that bindings already hold.
        /// </summary>
        public IEnumerable<float> Sizes {
            get { return _sizes; }
        }

        int _minFontSizeDisplay = 6;
        int _maxFontSizeDisplay = 26;

        /// <summary>
        /// The step grows with the base-4 logarithm of the distance from the minimum. With the
        /// defaults 6 and 26, offsets 0 to 3 give n below 1 and a step of 1 (6, 7, 8, 9). From
        /// offset 4, n is 1 and the step is 2 (10, 12, 14, ...). No value at or above the maximum
        /// is added.
        /// </summary>
        private void UpdateSizeList() {
            _sizes.Clear();
            for (int i = _minFontSizeDisplay; i < _maxFontSizeDisplay; ) {
                int n = (int)Math.Log((i - _minFontSizeDisplay), 4);
                _sizes.Add(i);
                i += n < 1 ? 1 : n * 2;
            }
            this.NotifyPropertyChanged("Sizes");
        }

        public int MinFontSizeDisplay {
            get { return _minFontSizeDisplay; }
            set {
                if (_minFontSizeDisplay != value) {
                    _minFontSizeDisplay = value;
                    NotifyPropertyChanged("MinFontSizeDisplay");
                    UpdateSizeList();
                }
            }
        }
        public int MaxFontSizeDisplay {
            get { return _maxFontSizeDisplay; }
            set {
                if (_maxFontSizeDisplay != value) {
                    _maxFontSizeDisplay = value;
                    NotifyPropertyChanged("MaxFontSizeDisplay");
                    UpdateSizeList();
                }
            }
        }

        #endregion
        
        public FormsFontEditor() {
            InitializeComponent();
            UpdateSizeList();
        }
    }
}
