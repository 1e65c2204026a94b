/*
 * A dialog for assigning runnable programs to controller processes. The constructor lists each
 * runnable ProgramRemoteState as a ProgramItem, which remembers its original affinity, preselects
 * the given program, and builds the process combo list. The combo entries are refreshed with which
 * program holds each process when the drop-down opens or a selection is added. Affinities are
 * edited directly on the shared remote states. On closing, anything other than OK restores the
 * originals. OK, with a synchronized controller and an open project, copies the affinities into
 * the matching runnable project items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect
{
    public partial class RunOnProcessWindow : Window
    {
        private ProcessAffinityItem[] _comboItems;
        /// <summary>
        /// Processes numbered below this value are never reported as used in the combo list.
        /// </summary>
        private int _firstProcessIndex;

        public RunOnProcessWindow(ProgramRemoteState selectedProgram)
        {
            InitializeComponent();
            DataContext = this;

            Controller ctrl = MainWindow.Instance.Controller;
            _firstProcessIndex = ctrl.StaticData.Programs.FirstProcessIndex;

            // Populate the program list
            ProgramItems = new List<ProgramItem>();
            foreach (ProgramRemoteState item in ctrl.RemoteStates.OfType<ProgramRemoteState>().Where(prs => prs.IsRunnableType))
            {
                ProgramItem newItem = new ProgramItem(item);
                ProgramItems.Add(newItem);

                // Matching is by reference. If selectedProgram is null or not runnable,
                // SelectedItem stays null.
                if (item == selectedProgram)
                    SelectedItem = newItem;
            }

            _comboItems = ProcessAffinityItem.GenerateProcessList(ctrl.StaticData.Programs, null);

            // The sort is added once the window has loaded and uses the nested path
            // RemoteState.ItemName.
            Loaded += (s, e) =>
                {
                    // Setup sort based on ItemName
                    __ProgramItemsView.Items.SortDescriptions.Add(new SortDescription("RemoteState.ItemName", ListSortDirection.Ascending));
                };
        }

        public List<ProgramItem> ProgramItems 
        { 
            get; 
            private set;
        }

        public ProgramItem SelectedItem 
        { 
            get; 
            set; 
        }

        public IEnumerable<ProcessAffinityItem> ComboItems 
        { 
            get
            {
                return _comboItems;
            }
        }

        public Project Project
        {
            get; 
            private set;
        }

        /// <summary>
        /// Writes -1 to every listed remote state right away. Closing without OK still restores the
        /// saved originals.
        /// </summary>
        private void ResetAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Reset all process affinity
            foreach (ProgramItem item in ProgramItems)
                item.RemoteState.ProcessAffinity = -1;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// The first program whose affinity equals the process number wins. For example, with
        /// _firstProcessIndex 2 and program A on affinity 3, entry 3 gets IsUsed true and
        /// ProgramName "A". Entry 1 stays unused even if a program has affinity 1.
        /// </summary>
        private void UpdateComboListItem(ProcessAffinityItem pai)
        {
            string usedBy = null;
            foreach (ProgramItem item in ProgramItems)
            {
                if (item.RemoteState.ProcessAffinity == pai.ProcessNum && pai.ProcessNum >= _firstProcessIndex)
                {
                    usedBy = item.RemoteState.ItemName;
                    break;
                }
            }

            pai.IsUsed = usedBy != null;
            pai.ProgramName = usedBy;
        }

        private void OnDropDownOpened(object sender, EventArgs e)
        {
            foreach (ProcessAffinityItem item in _comboItems)
                UpdateComboListItem(item);
        }

        private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;

            // The entries are refreshed only when the combo holds a value and the change added an
            // item. A change that only clears the selection skips the refresh.
            if (cb.SelectedValue != null && e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (ProcessAffinityItem item in _comboItems)
                    UpdateComboListItem(item);
            }
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // A DialogResult of false or null, for example after closing with the window's close
            // button, both take the restore path.
            if (DialogResult != true)   // restore orginal values if cancel was pressed
            {
                foreach (ProgramItem item in ProgramItems)
                    item.RemoteState.ProcessAffinity = item.ProcessAffinityOriginal;
            }
            else    // synchronise run on processes
            {
                // Save the process affinity to the project
                MainWindow mainWnd = MainWindow.Instance;
                Project project = mainWnd.Project;
                // If the controller is not synchronized or no project is open, the new affinities
                // stay only on the remote states.
                if (mainWnd.Controller.IsSynchronized && project != null)
                {
                    foreach (ProgramItem item in ProgramItems)
                    {
                        // Items are found by name. Programs with no project item, or whose item is
                        // not an IRunnableItem, are skipped.
                        IProjectItem projItem = project.FindItemByName<IProjectItem>(item.RemoteState.ItemName);
                        if (projItem != null)
                        {
                            IRunnableItem runItem = projItem as IRunnableItem;
                            if (runItem != null)
                                runItem.ProcessAffinity = item.RemoteState.ProcessAffinity;
                        }
                    }
                }
            }
        }

        public class ProgramItem : NotifyPropertyChangedBase
        {
            public ProgramItem(ProgramRemoteState prs)
            {
                RemoteState = prs;
                // This snapshot, taken when the dialog is built, is what a cancel restores.
                ProcessAffinityOriginal = prs.ProcessAffinity;
            }

            public ProgramRemoteState RemoteState
            {
                get;
                private set;
            }

            private int _processAfinityOriginal;
            public int ProcessAffinityOriginal
            {
                get
                {
                    return _processAfinityOriginal;
                }
                set
                {
                    if (value != _processAfinityOriginal)
                    {
                        _processAfinityOriginal = value;
                        NotifyPropertyChanged("ProcessAffinityOriginal");
                    }
                }
            }
        }
    }
}
