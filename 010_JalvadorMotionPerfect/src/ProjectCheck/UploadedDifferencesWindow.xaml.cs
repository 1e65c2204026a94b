/*
 * Dialog that shows the differences between a project copy and a controller copy of one program
 * and lets the user settle them. The constructor builds one FileMismatch that both the list and
 * the view bind to. The Resolve button runs ProgramUploadCheck.Resolve, and the other button takes
 * the controller version. Either sets DialogResult to true on success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using LR = Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    public partial class UploadedDifferencesWindow : Window
    {
        private FileMismatch _compare;
        private TokenTable _tokentable;

        public UploadedDifferencesWindow(string programName, string fileProject, string fileController, TokenTable tokentable)
        {
            _compare = new FileMismatch(fileProject, fileController, tokentable);
            _tokentable = tokentable;

            Title = String.Format(LR.StringTable.StrModificationsForX, programName);
            InitializeComponent();
            __listView.DataContext = _compare;
            __view.DataContext = _compare;
            __view.Analisys = _compare;
        }
        
        private void ButtonResolve_Click(object sender, RoutedEventArgs e)
        {
            // The progress callback selects each difference in the list as Resolve reaches it.
            var  analisys = ProgramUploadCheck.Resolve(_compare, _tokentable, this, delegate(FileMismatch mi, Difference d) { __listView.SelectedItem = d; });

            // On failure Resolve has rolled the document back, so the view is redrawn to match.
            if (analisys)
                DialogResult = true;
            else
                __view.Redraw();
        }

        private Difference _lastSelectedDiff;
        private int _lastSelectedDiffOccurence;

        /// <summary>
        /// Mirrors list selection into IsSelected on each difference. The first newly selected
        /// difference is scrolled into view at its first occurrence, and the occurrence counter is
        /// reset.
        /// </summary>
        private void DiffList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (Difference d in e.AddedItems)
                    d.IsSelected = true;

                Difference item = e.AddedItems[0] as Difference;
                item.BringIntoView(__view ,0);
                _lastSelectedDiff = item;
                _lastSelectedDiffOccurence = 0;
            }

            if (e.RemovedItems != null)
            {
                foreach (Difference d in e.RemovedItems)
                    d.IsSelected = false;
            }

            __view.Redraw();
        }


        private void DiffList_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var fs = e.Source as FrameworkElement;
            if (fs == null)
                return;

            Difference dif = fs.DataContext as Difference;

            // Double-clicking the difference that is still selected steps through its occurrences.
            // Example with OccurenceCount 3: 0, 1, 2, 0. With Shift held it steps back and stops
            // at 0 rather than wrapping.
            if (dif != null && _lastSelectedDiff == dif)
            {
                //last clicked still the same
                if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0)
                {
                    if (--_lastSelectedDiffOccurence < 0)
                        _lastSelectedDiffOccurence = 0;
                }
                else
                {
                    if (++_lastSelectedDiffOccurence >= dif.OccurenceCount)
                        _lastSelectedDiffOccurence = 0;
                }
                
                dif.BringIntoView(__view, _lastSelectedDiffOccurence);
            }
        }

        private void ButtonResolveAsControllerVersion_Click(object sender, RoutedEventArgs e)
        {
            if (ProgramUploadCheck.ResolveAsControllerVersion(_compare, this))
                DialogResult = true;
        }
    }
}
