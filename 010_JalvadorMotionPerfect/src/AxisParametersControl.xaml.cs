/*
 * Shows an axis-parameter grid, one row per parameter name and one column per controller axis.
 * MyTool holds the chosen names and the rows. On wake-up it rebuilds rows and columns from the
 * controller's axes and queues allocation of a parameter block on the communications context. Each
 * periodic AsyncUpdate reads the block and copies values into the cells, whose Text passes through
 * FormatValue. A committed cell edit goes to SetValue, which writes the value and then queues a
 * full reread. Hibernating clears the rows and releases the block, and the name list is saved to
 * the tool XML as comma-separated text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using static Jalvador.CommunicationsLibrary.PRMBLK;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Axis parameters tool: one row per parameter, one column per axis, read periodically through
    /// a parameter block; an edited cell is written to the controller.
    /// </summary>
    public partial class AxisParametersControl : UserControl, IToolControl
    {
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Right)
        {
            sizeToContent = SizeToContent.Manual
        };

        private static readonly ToolFactory<AxisParametersControl> _factory = new ToolFactory<AxisParametersControl>(_defaultPosition);

        public static ToolFactory<AxisParametersControl> Factory
        {
            get { return _factory; }
        }

        /// <summary>
        /// Parameters shown when AxisParametersLayout gives none.
        /// </summary>
        private static readonly string[] _defaultParameters = new string[]
        {
            "ATYPE", "UNITS", "SPEED", "ACCEL", "DECEL", "CREEP", "JOGSPEED", "FE_LIMIT", "SERVO",
            "P_GAIN", "I_GAIN", "D_GAIN", "VFF_GAIN", "DPOS", "REP_DIST", "FS_LIMIT", "RS_LIMIT", "MTYPE", "AXISSTATUS"
        };

        private MyTool _tool;

        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            get { return __grid; }
        }

        public AxisParametersControl()
        {
            _tool = new MyTool(this);
            DataContext = _tool;
            InitializeComponent();
        }

        /// <summary>
        /// Every parameter the layout file lists (visible ones), else the default list.
        /// </summary>
        internal static IEnumerable<AxisParametersLayout.Param> AllParameters()
        {
            AxisParametersLayout layout = null;
            // Only a TypeInitializationException from the layout's Instance is caught; in that
            // case, or without groups, the built-in default list is used.
            try { layout = AxisParametersLayout.Instance; }
            catch (TypeInitializationException) { }
            if (layout != null && layout.Groups != null)
                return layout.Groups.Where(g => g.Params != null && g.IsVisible).SelectMany(g => g.Params).Where(p => p.IsVisible);
            return _defaultParameters.Select(n => new AxisParametersLayout.Param() { Name = n });
        }

        /// <summary>
        /// Text shown for a value: ATYPE and MTYPE with their names, AXISSTATUS as set by the
        /// AXISSTATUS visualisation setting; other values as read.
        /// </summary>
        internal static string FormatValue(string parameter, string value)
        {
            double d;
            // Values that do not parse as numbers, or are null, are shown unchanged. Numbers are
            // parsed with the invariant culture and then truncated, so "3.0" becomes 3.
            if (value == null || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return value;
            int n = (int)d;
            switch (parameter)
            {
                case "ATYPE":
                    // ATYPE "44" shows as "44 (name)" when the resource ATYPE_s_44 exists,
                    // otherwise with the unknown-type text.
                    return string.Format("{0} ({1})", n, AxisParametersControlRes.ResourceManager.GetString("ATYPE_s_" + n) ?? AxisParametersControlRes.Unknown_ATYPE_s);
                case "MTYPE":
                    // The MTYPE key uses two digits, so 2 looks up "MTYPE_02". Without a resource,
                    // the raw value is shown instead of an unknown label.
                    string m = AxisParametersControlRes.ResourceManager.GetString("MTYPE_" + n.ToString("00"));
                    return m != null ? string.Format("{0} ({1})", n, m) : value;
                case "AXISSTATUS":
                    AXISSTATUSVisualisation vis = Properties.Settings.Default.AXISSTATUSVisualisation;
                    if (vis == AXISSTATUSVisualisation.legacy)
                        return value;
                    List<string> bits = new List<string>();
                    // Each set bit of the 32 is named. For n = 10 (bits 1 and 3), the names come
                    // from AXISSTATUS_01 and AXISSTATUS_03; bitset mode shows just that list, and
                    // the remaining non-legacy mode prefixes it with "10".
                    for (int bit = 0; bit < 32; bit++)
                    {
                        if ((n & (1 << bit)) != 0)
                            bits.Add(AxisParametersControlRes.ResourceManager.GetString("AXISSTATUS_" + bit.ToString("00")) ?? string.Format(AxisParametersControlRes.FormatUnknownAXISSTATUS, bit));
                    }
                    string set = string.Join(", ", bits);
                    return vis == AXISSTATUSVisualisation.bitset ? set : string.Format("{0} {1}", n, set);
                default:
                    return value;
            }
        }

        private void SelectParameters_Click(object sender, RoutedEventArgs e)
        {
            // The dialog offers the layout or default parameters and ticks those currently shown.
            // A name known only from saved XML is not among the choices.
            var items = AllParameters().Select(p => new AxisParameterSelect.Parameter(p.Name, _tool.Parameters.Contains(p.Name))).ToList();
            var dlg = new AxisParameterSelect(items) { Owner = Window.GetWindow(this) };
            if (dlg.ShowDialog() == true)
                _tool.SetParameters(dlg.SelectedNames);
        }

        private void Grid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            Row row = e.Row.Item as Row;
            // Column 0 holds the parameter name and is never editable; read-only parameters cancel
            // editing in every column.
            if (row == null || row.IsReadOnly || e.Column.DisplayIndex == 0)
                e.Cancel = true;
        }

        private void Grid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            Row row = e.Row.Item as Row;
            TextBox tb = e.EditingElement as TextBox;
            // Axis columns start at display index 1, so the cell index is one less. Cancelled
            // edits and indices outside the row's cells are ignored.
            int cellIndex = e.Column.DisplayIndex - 1;
            if (e.EditAction != DataGridEditAction.Commit || row == null || tb == null || cellIndex < 0 || cellIndex >= row.Cells.Count)
                return;
            // The grid binding is one-way, so the cell shows the new value only once the full
            // update queued by SetValue reads it back.
            _tool.SetValue(row, row.Cells[cellIndex], tb.Text.Trim());
        }

        /// <summary>
        /// Rebuilds the axis columns: the parameter name, then one column per axis.
        /// </summary>
        private void BuildColumns(IList<IAxis> axes)
        {
            // Column i binds to Cells[i], a position in the axes list. This matches the rows
            // because Rebuild builds both from the same list.
            __grid.Columns.Clear();
            __grid.Columns.Add(new DataGridTextColumn() { Header = StringTable.TitleAxisParams, Binding = new Binding("Name"), IsReadOnly = true });
            for (int i = 0; i < axes.Count; i++)
            {
                __grid.Columns.Add(new DataGridTextColumn()
                {
                    Header = axes[i].FriendlyNameWithIndex,
                    Binding = new Binding(string.Format("Cells[{0}].Text", i)) { Mode = BindingMode.OneWay },
                });
            }
        }

        /// <summary>One value of one axis.</summary>
        public class Cell : NotifyPropertyChangedBase
        {
            private string _value;
            internal Cell(Row row, int axisIndex) { _row = row; AxisIndex = axisIndex; }
            private readonly Row _row;
            public int AxisIndex { get; private set; }
            public LOOKUP.SymbolType_t ValueType { get; internal set; }
            public string Value
            {
                get { return _value; }
                // Text is derived from Value, so both notifications are raised together.
                internal set { if (_value != value) { _value = value; NotifyPropertyChanged("Value"); NotifyPropertyChanged("Text"); } }
            }
            public string Text { get { return FormatValue(_row.Name, _value); } }
        }

        /// <summary>One parameter for all axes.</summary>
        public class Row
        {
            internal Row(string name, bool isReadOnly, IEnumerable<IAxis> axes)
            {
                Name = name;
                IsReadOnly = isReadOnly;
                // Each cell keeps the axis's own Index, which is what the block is queried with,
                // not its list position.
                Cells = axes.Select(a => new Cell(this, a.Index)).ToList();
            }
            public string Name { get; private set; }
            public bool IsReadOnly { get; private set; }
            public List<Cell> Cells { get; private set; }
        }

        internal class MyTool : ToolWithPeriodicUpdate<AxisParametersControl>
        {
            private const string _keyParameters = "Parameters";
            private List<string> _parameters = new List<string>();
            private ObservableCollection<Row> _rows = new ObservableCollection<Row>();
            private IParamBlock _block;

            internal MyTool(AxisParametersControl control)
                : base(control, _factory)
            {
                Title = StringTable.TitleAxisParametersTool;
                // These names apply until FromXML or SetParameters replaces them.
                _parameters.AddRange(AllParameters().Select(p => p.Name));
                PeriodicUpdateRateMS = Properties.Settings.Default.AxisParameterRefresh;
            }

            public ObservableCollection<Row> Rows { get { return _rows; } }

            public IList<string> Parameters { get { return _parameters; } }

            internal void SetParameters(IEnumerable<string> names)
            {
                _parameters = names.ToList();
                // While hibernated only the list is stored; OnWakeUp rebuilds the rows and
                // allocates the block from it.
                if (!IsHibernated)
                {
                    Rebuild();
                    AsyncHelper.AddAction(Allocate, 1);
                }
            }

            protected override void OnWakeUp()
            {
                Rebuild();
                AsyncHelper.AddAction(Allocate, 1);
                base.OnWakeUp();
            }

            protected override void OnHibernate()
            {
                // _block is cleared before the release is queued, so queued updates and writes see
                // null and skip. The lambda releases the local copy.
                base.OnHibernate();
                _rows.Clear();
                IParamBlock block = _block;
                _block = null;
                if (block != null)
                    AsyncHelper.AddAction((ICommunicationsContext context) => block.ReleaseBlock(context), 1);
            }

            private void Rebuild()
            {
                List<IAxis> axes = Controller.Axes.ToList();
                // Names the layout marks read-only; names absent from the layout stay editable.
                var readOnly = AllParameters().Where(p => p.IsReadOnly).Select(p => p.Name);
                _rows.Clear();
                foreach (string name in _parameters)
                    _rows.Add(new Row(name, readOnly.Contains(name), axes));
                _control.BuildColumns(axes);
            }

            /// <summary>
            /// (Re)allocates the parameter block for the shown parameters, on the communications thread.
            /// </summary>
            private void Allocate(ICommunicationsContext context)
            {
                // With no names nothing is allocated, and any existing block is kept as it is.
                if (_parameters.Count == 0)
                    return;
                if (_block == null)
                {
                    // AllocateBlock may give null, leaving the grid empty. The BlockReset handler
                    // clears _block only while it still refers to the reset block, so a newer
                    // block is not dropped.
                    _block = Controller.ParamBlockHandler.AllocateBlock(new ItemsList_t(BlockType_t.Axis, _parameters.ToArray()), context);
                    if (_block != null)
                        _block.BlockReset += b => { if (b == _block) _block = null; };
                }
                else
                {
                    // An existing block is reused and given the full current name list instead of
                    // being reallocated.
                    _block.AddBlockParams(true, new ItemsList_t(BlockType_t.Axis, _parameters.ToArray()), context);
                }
            }

            public override void AsyncUpdate(bool fullUpdate)
            {
                // The rows are copied here, on the caller's side, so the queued action does not
                // walk the observable collection while it is being rebuilt.
                Row[] rows = _rows.ToArray();
                AsyncHelper.AddAction(context =>
                {
                    IParamBlock block = _block;
                    if (block == null || rows.Length == 0)
                        return;
                    // Axis indices are taken from the first row; Rebuild gives every row cells for
                    // the same axes in the same order.
                    int[] axes = rows[0].Cells.Select(c => c.AxisIndex).ToArray();
                    block.UpdateValues(fullUpdate, context, axes);
                    foreach (Row row in rows)
                    {
                        foreach (Cell cell in row.Cells)
                        {
                            ParamInfo pi = block.GetParamInfo(row.Name, cell.AxisIndex);
                            // A full update copies every value; otherwise only values the block
                            // reports as changed are copied.
                            if (pi != null && (fullUpdate || pi.Changed))
                            {
                                cell.ValueType = pi.ValueType;
                                cell.Value = pi.Value;
                            }
                        }
                    }
                });
            }

            internal void SetValue(Row row, Cell cell, string value)
            {
                AsyncHelper.AddAction(context =>
                {
                    IParamBlock block = _block;
                    // A failed write is logged with the context's error text. Written or not, the
                    // full update that follows rereads the values so the grid matches the
                    // controller.
                    if (block != null && !block.SetParamValue(row.Name, value, cell.ValueType, cell.AxisIndex, context))
                        Logger.LogMessage(LogMessageType.Warning, context.Error.ErrorString);
                    AsyncUpdate(true);
                });
            }

            protected override bool ToXml(XElement xeContent)
            {
                // Names are joined with commas; FromXML splits with RemoveEmptyEntries, so
                // "SPEED,ACCEL" restores two names and an empty string restores none.
                xeContent.Add(new XElement(_keyParameters, string.Join(",", _parameters)));
                return base.ToXml(xeContent);
            }

            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML(xeToolContent);
                XElement xe = xeToolContent != null ? xeToolContent.Element(_keyParameters) : null;
                if (xe != null)
                    _parameters = xe.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }
    }
}
