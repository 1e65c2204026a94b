using System;
using System.Collections.Generic;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Export values (Controller menu): reads a range of VR and of TABLE from the controller and
    /// writes them to a values file (ValuesFile).
    /// </summary>
    public partial class ExportValuesWindow : Window
    {
        private readonly Controller _controller;

        public ExportValuesWindow(Controller controller)
        {
            _controller = controller;
            VRRange = new IntRange(0, 0);
            TableRange = new IntRange(0, 0);
            DataContext = this;
            InitializeComponent();
        }

        public IntRange VRRange { get; private set; }

        public IntRange TableRange { get; private set; }

        /// <summary>
        /// Reads the chosen ranges from the controller.
        /// </summary>
        internal List<ValuesFile.Entry> ReadValues(ICommunicationsContext context)
        {
            var entries = new List<ValuesFile.Entry>();
            for (int i = VRRange.Start; i < VRRange.Start + VRRange.Count; i++)
            {
                double value;
                if (!VR.ExecuteGet(_controller.CommandQueue, i, out value, context))
                    throw new ApplicationException(context.Error.ErrorString);
                entries.Add(new ValuesFile.Entry(ValuesFile.Kind.VR, i, value));
            }
            if (TableRange.Count > 0)
            {
                double?[] values = new double?[TableRange.Count];
                if (!TABLE.ExecuteGet(_controller.CommandQueue, new TABLE.RangeGet_t(TableRange.Start, TableRange.Count, 1, -1), values, context))
                    throw new ApplicationException(context.Error.ErrorString);
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i].HasValue)
                        entries.Add(new ValuesFile.Entry(ValuesFile.Kind.TABLE, TableRange.Start + i, values[i].Value));
                }
            }
            return entries;
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new FileSaveDialog("values");
            dlg.Filter = StringTable.FilterImportExportValues;
            dlg.Title = StringTable.StrExportValues;
            if (dlg.ShowDialog(this) != true)
                return;

            try
            {
                List<ValuesFile.Entry> entries = null;
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(context => { entries = ReadValues(context); }, new SimpleCommunicationsContext(), 500);
                ValuesFile.Write(dlg.FileName, entries);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.StrOperationFailed, ex.Message);
            }
        }
    }
}
