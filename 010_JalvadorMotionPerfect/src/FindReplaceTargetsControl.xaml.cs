/*
 * Lets the user tick which project item types a find or replace covers. It lists the static
 * FindReplaceTextParams.DescriptorItems, so any tick made here also changes what TargetItemTypes
 * returns. A header shows one of three states: all, none or some selected. Checkbox events refresh
 * the header and raise PropertyChanged for SelectedItems. The expander's expand and collapse are
 * passed on to the owner through the Expanded event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect
{
    public partial class FindReplaceTargetsControl : UserControl, INotifyPropertyChanged
    {
        public FindReplaceTargetsControl()
        {
            // A count can never be -1, so the first UpdateHeaderVisibility call always sets the
            // headers.
            _lastSelectedCount = -1;
            InitializeComponent();
            __ItemList.ItemsSource = FindReplaceTextParams.DescriptorItems;
            UpdateHeaderVisibility();

            // On load the headers change only if the selection count has changed since
            // construction, but the SelectedItems notification is always raised.
            this.Loaded += (s, e) => 
                {
                    UpdateHeaderVisibility();
                };
        }// c'tor

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }// NotifyPropertyChanged


        public event EventHandler Expanded;
        private void RaiseExpandedEvent()
        {
            if (Expanded != null)
            {
                Expanded(this, EventArgs.Empty);
            }
        }

        private int CountSelected()
        {
            int countSelected = 0;
            foreach (var i in FindReplaceTextParams.DescriptorItems)
            {
                if (i.IsSelected)
                {
                    ++countSelected;

                }
            }

            return countSelected;
        }


        private int _lastSelectedCount;
        /// <summary>
        /// Raises the SelectedItems notification on every call, then shows exactly one header and
        /// hides the other two. It skips the header work when the count equals the last count it
        /// saw.
        /// </summary>
        private void UpdateHeaderVisibility()
        {
            NotifyPropertyChanged("SelectedItems");


            int countSelected = CountSelected();
            if (_lastSelectedCount == countSelected)
            {
                return;
            }
            _lastSelectedCount = countSelected;

            // With an empty DescriptorItems list a count of 0 also equals Count, so this branch
            // wins and the "all selected" header shows.
            if (countSelected == FindReplaceTextParams.DescriptorItems.Count)
            {
                __hdrAllSelected.Visibility = System.Windows.Visibility.Visible;
                __hdrNoneSelected.Visibility = System.Windows.Visibility.Collapsed;
                __hdrSomeSelected.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (countSelected == 0)
            {
                __hdrAllSelected.Visibility = System.Windows.Visibility.Collapsed;
                __hdrNoneSelected.Visibility = System.Windows.Visibility.Visible;
                __hdrSomeSelected.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                __hdrAllSelected.Visibility = System.Windows.Visibility.Collapsed;
                __hdrNoneSelected.Visibility = System.Windows.Visibility.Collapsed;
                __hdrSomeSelected.Visibility = System.Windows.Visibility.Visible;
            }
        }// UpdateHeaderVisibility

        /// <summary>
        /// A deferred query, so every enumeration reads the current IsSelected flags.
        /// </summary>
        public IEnumerable<IProjectItemDescriptor> SelectedItems
        {
            get
            {

                return from i in FindReplaceTextParams.DescriptorItems
                       where i.IsSelected
                       select i.Descriptor;
            }
        }// SelectedItems

        private void ItemCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdateHeaderVisibility();
        }// ItemCheckBoxChecked

        private void ItemCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateHeaderVisibility();
        }// ItemCheckBoxUnchecked

        /// <summary>
        /// Only the IsSelected flags are set here. The header refreshes through the checkbox
        /// Checked and Unchecked handlers, not through a call from this method.
        /// </summary>
        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var i in FindReplaceTextParams.DescriptorItems)
            {
                i.IsSelected = true;
            }
        }// BtnSelectAll_Click

        private void BtnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            foreach (var i in FindReplaceTextParams.DescriptorItems)
            {
                i.IsSelected = false;
            }
        }// BtnSelectNone_Click

        /// <summary>
        /// Expanding and collapsing raise the same Expanded event.
        /// </summary>
        private void OnExpandedOrCollapsed(object sender, RoutedEventArgs e)
        {
            RaiseExpandedEvent();
        }

    }// FindReplaceTargetsControl
}// Jalvador.MotionPerfect
