using System;
using System.Collections.Generic;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Import values (Controller menu): shows the values of a values file (ValuesFile) and writes
    /// them to the controller's VR and TABLE.
    /// </summary>
    public partial class ImportValuesWindow : Window
    {
        private readonly Controller _controller;

        public ImportValuesWindow(Controller controller)
        {
            _controller = controller;
            Entries = new List<ValuesFile.Entry>();
            DataContext = this;
            InitializeComponent();
        }

        public string FileName { get; private set; }

        public List<ValuesFile.Entry> Entries { get; private set; }

        /// <summary>
        /// Asks for a values file and reads it; false when cancelled or the file cannot be read.
        /// </summary>
        public bool BrowseAndLoad()
        {
            var dlg = new FileOpenDialog("values");
            dlg.Filter = StringTable.FilterImportExportValues;
            dlg.Title = StringTable.StrImportValues;
            if (dlg.ShowDialog(MainWindow.Instance) != true)
                return false;

            try
            {
                Entries = ValuesFile.Read(dlg.FileName);
                FileName = dlg.FileName;
                return true;
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, MainWindow.Instance, StringTable.ErrImportFile, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the entries: each VR by itself, TABLE in runs of consecutive indices.
        /// </summary>
        internal void WriteValues(ICommunicationsContext context)
        {
            foreach (ValuesFile.Entry entry in Entries)
            {
                if (entry.Kind == ValuesFile.Kind.VR && !VR.ExecuteSet(_controller.CommandQueue, entry.Index, entry.Value, context))
                    throw new ApplicationException(context.Error.ErrorString);
            }
            foreach (var run in ValuesFile.TableRuns(Entries))
            {
                if (!TABLE.ExecuteSet(_controller.CommandQueue, new TABLE.RangeSet_t(run.Key, run.Value.ToArray()), context))
                    throw new ApplicationException(context.Error.ErrorString);
            }
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(WriteValues, new SimpleCommunicationsContext(), 500);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.StrOperationFailed, ex.Message);
            }
        }
    }
}
