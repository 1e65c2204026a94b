/*
 * A modal dialog for choosing one axis from a given set of axis numbers. The window is its own
 * DataContext, so the XAML binds to Axes for the choices and reads and writes Axis; clicking OK
 * sets DialogResult so the caller can then read Axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class PromptForAxisWindow : Window, INotifyPropertyChanged
    {
        private int _axis;
        
        public PromptForAxisWindow(IEnumerable<int> axes)
        {
            // Preselects the first axis; an empty sequence makes ElementAt throw
            // ArgumentOutOfRangeException.
            Axis = axes.ElementAt(0);
            Axes = axes;

            // Set before InitializeComponent so the bindings resolve as the XAML loads.
            DataContext = this;

            InitializeComponent();
        }

        public int Axis
        {
            get { return _axis; }
            set
            {
                if (_axis != value)
                {
                    _axis = value;
                    NotifyPropertyChanged("Axis");
                }
            }
        }

        public IEnumerable<int> Axes
        {
            get;
            private set;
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
