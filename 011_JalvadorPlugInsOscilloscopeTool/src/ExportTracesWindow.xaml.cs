/*
 * Lists the traces that hold samples for selection and, on Save, asks for a file and writes the
 * selected traces as comma-separated text. WriteCsv first builds one header and one value function
 * per column, then writes as many rows as the longest trace. A cell stays empty where a trace has
 * ended or a sample is missing. The two check boxes choose whether a header row is written and
 * whether earlier capture cycles from each trace's history are included.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.OscilloscopeTool.Properties;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// Writes the samples of the chosen traces to a CSV file: one column per trace (a time column
    /// before each time-based trace), one row per sample, optionally with the earlier capture
    /// cycles kept in the trace's history.
    /// </summary>
    public partial class ExportTracesWindow : Window
    {
        private const string _extCsvFile = "csv";

        /// <summary>
        /// A trace offered for export.
        /// </summary>
        public class ExportItem
        {
            public TraceInfo TraceInfo { get; set; }
            public string Name { get; set; }
            public bool IsSelected { get; set; }
        }

        private readonly List<ExportItem> _items;

        public ExportTracesWindow(IList<TraceInfo> traceInfos)
        {
            InitializeComponent();
            // Only traces that hold samples are offered, all selected.
            _items = traceInfos
                .Where(ti => ti != null && ti.Trace != null && ti.Trace.HasValidPoints)
                .Select(ti => new ExportItem { TraceInfo = ti, Name = TraceName(ti), IsSelected = true })
                .ToList();
            __Traces.ItemsSource = _items;
        }

        private static string TraceName(TraceInfo ti)
        {
            string name = string.Format(Localizable.StrTrace_0_, ti.Trace.Index);
            if (!string.IsNullOrEmpty(ti.ParamName))
                name += " " + (ti.ContextIndex.HasValue ? string.Format("{0}({1})", ti.ParamName, ti.ContextIndex) : ti.ParamName);
            return name;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Warns and stops before any file dialog when nothing is selected.
            var selected = _items.Where(item => item.IsSelected).ToList();
            if (selected.Count == 0)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Localizable.StrNoTracesSelectedForExport, Localizable.StrPleaseSelectAtLeastOneTraceToBeExported);
                return;
            }

            FileSaveDialog fdlg = new FileSaveDialog(_extCsvFile);
            fdlg.Filter = Localizable.FilterTextCSVFiles + "|*." + _extCsvFile;
            fdlg.DefaultExt = _extCsvFile;
            bool? result = fdlg.ShowDialog(this);
            // A null or false result means the user cancelled.
            if (!result.GetValueOrDefault())
                return;

            try
            {
                using (var writer = new StreamWriter(fdlg.FileName))
                    WriteCsv(writer, selected, __AddHeaders.IsChecked == true, __ExportHistory.IsChecked == true);
                // Reached only after the writer has been closed. A write error skips it, so the
                // window stays open after the warning.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Localizable.StrExportTraceData, ex.Message);
            }
        }

        private static void WriteCsv(TextWriter writer, IList<ExportItem> items, bool addHeaders, bool withHistory)
        {
            var columns = new List<string>();
            var values = new List<Func<int, string>>();
            foreach (ExportItem item in items)
            {
                var trace = item.TraceInfo.Trace;
                // ToArray returns the history first and the current block last. Without history
                // only the last trace.Count samples are kept: with two history cycles of 100 and a
                // current block of 100, the first 200 are skipped.
                double?[] samples = trace.ToArray();
                if (!withHistory)
                    samples = samples.Skip(Math.Max(0, samples.Length - trace.Count)).ToArray();
                if (trace.IsTimeBasedTrace)
                {
                    // The time column counts from the first exported sample. At 1000 samples per
                    // second, rows read 0, 0.001, 0.002 and so on, and with history the time runs
                    // on across cycles.
                    double period = 1 / trace.SamplesPerSecond;
                    columns.Add(item.Name + " t(s)");
                    // Each lambda captures the samples and period declared in this loop pass, so
                    // each column reads its own trace. The "R" format with the invariant culture
                    // writes a dot as the decimal sign, which cannot clash with the comma
                    // separator.
                    values.Add(i => i < samples.Length ? (i * period).ToString("R", CultureInfo.InvariantCulture) : string.Empty);
                }
                columns.Add(item.Name);
                values.Add(i => i < samples.Length && samples[i].HasValue ? samples[i].Value.ToString("R", CultureInfo.InvariantCulture) : string.Empty);
            }

            // Shorter columns give empty cells for the rows past their last sample.
            int rows = items.Max(item => withHistory ? item.TraceInfo.Trace.ToArray().Length : item.TraceInfo.Trace.Count);
            if (addHeaders)
                writer.WriteLine(string.Join(",", columns));
            for (int row = 0; row < rows; row++)
                writer.WriteLine(string.Join(",", values.Select(v => v(row))));
        }
    }
}
