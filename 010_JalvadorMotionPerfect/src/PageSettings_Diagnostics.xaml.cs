/*
 * Settings page that lists every registered diagnostic event with an Enabled flag and manages the
 * log folder, log viewer and log reset. The constructor wraps each event from
 * DiagnosticEventsRegistry, fills the Enabled flags from the stored list of enabled IDs, and binds
 * the array to the list control. SaveValues writes the enabled IDs back to DiagnosticSettings.
 * ReloadValues and ResetValues restore the stored settings, then rerun UpdateEnableStates so the
 * wrappers match them. A newly chosen log folder is accepted only after a test file can be written
 * in it.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class PageSettings_Diagnostics
    {
        /// <summary>
        /// Built once in the constructor and bound as ItemsSource. Reload and reset change only the
        /// Enabled flags of these same instances, never replace the array.
        /// </summary>
        private DiagnosticEventWithState[] _eventsList;

        public PageSettings_Diagnostics()
        {
            TreePath = LocalResources.StringTable.TitleDiagnostics;

            _eventsList = (from dc in DiagnosticEventsRegistry.Instance.Events
                             select new DiagnosticEventWithState(dc)).ToArray();

            // The flags are set before the page is loaded so that the list shows the stored state
            // on first display. ItemsSource is assigned after InitializeComponent because
            // __EventsList exists only after the XAML is loaded.
            UpdateEnableStates();

            InitializeComponent();
            __EventsList.ItemsSource = _eventsList;
        }

        // sets the .Enabled values depending on the stored preferences
        private void UpdateEnableStates()
        {
            // Each event is checked against the stored IDs. An event whose ID is absent becomes
            // false, and a stored ID with no matching registered event is ignored.
            IEnumerable<Guid> enabledEvents = DiagnosticSettings.Default.EnabledEventsIDsList;

            foreach (var des in _eventsList)
            {
                des.Enabled = enabledEvents.Contains(des.Info.EventID);
            }
        }

        #region overrides

        public override void SaveValues()
        {
            var ds = DiagnosticSettings.Default;
            ds.EnabledEventsIDsList = from des in _eventsList
                                      where des.Enabled
                                      select des.Info.EventID;
            ds.Save();

            // Log files are reset only when logging to file is on.
            if (ds.EnableLogToFile)
            {
                ds.ResetLogFiles(Window.GetWindow(this), true);
            }
        }

        public override void ReloadValues()
        {
            DiagnosticSettings.Default.Reload();
            UpdateEnableStates();
        }

        public override void ResetValues()
        {
            DiagnosticSettings.Default.Reset();
            UpdateEnableStates();
        }

        #endregion

        private void ChangeLogFolder_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the folder dialog until the user cancels or picks a folder where a test file
            // can be written. Only that second case changes the stored path.
            while (true)
            {
                var oh = new FormsInteropHelper(this);
                var fbd = new System.Windows.Forms.FolderBrowserDialog();

                fbd.SelectedPath = DiagnosticSettings.Default.LogFilesPathOrDefault;
                if (fbd.ShowDialog(oh) != System.Windows.Forms.DialogResult.OK)
                {
                    break;
                }

                // Probes write access: an existing test.log is opened for append so its content is
                // not truncated, otherwise the file is created; in both cases it is then deleted.
                var testfile = new FileInfo(Path.Combine(fbd.SelectedPath, "test.log"));
                try
                {
                    if (testfile.Exists)
                    {
                        using (testfile.AppendText())
                        {
                        }
                    }
                    else
                    {
                        using (testfile.CreateText())
                        {
                        }
                    }

                    testfile.Delete();
                }
                catch (Exception ex)
                {
                    // On any failure, shows the error and reopens the dialog at the still
                    // unchanged stored path.
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(this), LocalResources.StringTable.ErrWriteFile, string.Format(LocalResources.StringTable.ErrWriteFileXPermission, testfile.FullName), ex.Message);
                    continue;
                }

                // Reached only after the probe succeeded.
                DiagnosticSettings.Default.LogFilesPathOrDefault = fbd.SelectedPath;
                break;
            }
        }


        private void ViewLogFiles_Click(object sender, RoutedEventArgs e)
        {
            Properties.DiagnosticSettings.Default.ViewLogFiles();
        }

        private void ResetLogFiles_Click(object sender, RoutedEventArgs e)
        {
            Properties.DiagnosticSettings.Default.ResetLogFiles(Window.GetWindow(this), false);
        }

        private void SetLogFileViewer_Click(object sender, RoutedEventArgs e)
        {
            // Starts at the current viewer path and lists only .exe files.
            var ofd = new FileOpenDialog("exe")
                      {
                          FileName = DiagnosticSettings.Default.LogFileViewer,
                          Filter = LocalResources.StringTable.MsgExecutableFiles + "|*.exe",
                          DefaultExt = "exe",
                      };

            // ShowDialog returns a nullable bool, so a cancel or null result keeps the old viewer.
            if (ofd.ShowDialog(Window.GetWindow(this)) == true)
            {
                DiagnosticSettings.Default.LogFileViewer = ofd.FileName;
            }
        }

        /// <summary>
        /// Pairs an event with a flag that raises change notification, so updates made by
        /// UpdateEnableStates show up in the list.
        /// </summary>
        private class DiagnosticEventWithState : NotifyPropertyChangedBase
        {
            private bool _enabled;

            public DiagnosticEvent Info
            {
                get;
                private set;
            }

            public bool Enabled
            {
                get { return _enabled; }
                set
                {
                    // Notifies only on a real change, so setting the same value again raises
                    // nothing.
                    if (_enabled != value)
                    {
                        _enabled = value;
                        NotifyPropertyChanged("Enabled");
                    }
                }
            }

            public DiagnosticEventWithState(DiagnosticEvent info)
            {
                Info = info;
            }
        }
    }
}
