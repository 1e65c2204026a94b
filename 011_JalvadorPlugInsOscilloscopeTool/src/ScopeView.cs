using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.OscilloscopeTool.Properties;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// The oscilloscope's chart: a grid of GridCountX by GridCountY divisions with the traces drawn
    /// against time (in XY mode each trace pair 0/1, 2/3, ... against each other) and the cursors.
    /// Horizontal positions are in divisions from the first sample: with FitToDisplay a trace spans
    /// the grid's width, otherwise PointsPerDivision samples make one division and NormalizedOffset
    /// (0 to 1) scrolls through a trace wider than the grid. Vertically a trace shows
    /// (value + Offset) / Range divisions above the centre line.
    /// </summary>
    public class ScopeView : FrameworkElement, INotifyPropertyChanged
    {
        /// <summary>
        /// Steps of a trace's range (value per division) along 1, 2, 5, 10, ...
        /// </summary>
        public static IScaleHelper RangeScaleHelper { get { return _rangeScaleHelper; } }
        private static readonly IScaleHelper _rangeScaleHelper = new LogarithmicScaleHelper(1E-6, 1E9);

        private readonly List<ScopeTrace> _traces = new List<ScopeTrace>();
        private readonly List<ScopeCursor> _cursors = new List<ScopeCursor>();
        private readonly ViewerSettings _settings = new ViewerSettings();

        private double _timePerDivision = 1;
        private int _gridCountX = 10;
        private int _gridCountY = 8;
        private bool _isXY;
        private bool _displayTextInfo;
        private int _pointsPerDivision = 10;
        private bool _fitToDisplay;
        private double _normalizedOffset;
        private bool _isRedrawPending;
        private ScopeCursor _draggedCursor;

        public event PropertyChangedEventHandler PropertyChanged;

        public ScopeView()
        {
            ClipToBounds = true;
            Focusable = true;
            MinHeight = 100;
            MinWidth = 100;
        }

        #region Properties

        /// <summary>Seconds per horizontal division; the capture samples at this rate.</summary>
        public double TimePerDivision
        {
            get { return _timePerDivision; }
            set { SetAndRedraw(ref _timePerDivision, value, "TimePerDivision"); }
        }

        public int GridCountX
        {
            get { return _gridCountX; }
            set { SetAndRedraw(ref _gridCountX, Math.Max(1, value), "GridCountX"); }
        }

        public int GridCountY
        {
            get { return _gridCountY; }
            set { SetAndRedraw(ref _gridCountY, Math.Max(1, value), "GridCountY"); }
        }

        /// <summary>
        /// In XY mode trace 2n gives the horizontal and trace 2n+1 the vertical position of each
        /// point; the odd trace follows the even one (its LeadTrace).
        /// </summary>
        public bool IsXY
        {
            get { return _isXY; }
            set
            {
                if (SetAndRedraw(ref _isXY, value, "IsXY"))
                    UpdateLeadTraces();
            }
        }

        /// <summary>Shows the time base, each trace's range and the cursor readings as text.</summary>
        public bool DisplayTextInfo
        {
            get { return _displayTextInfo; }
            set { SetAndRedraw(ref _displayTextInfo, value, "DisplayTextInfo"); }
        }

        public int PointsPerDivision
        {
            get { return _pointsPerDivision; }
            set { SetAndRedraw(ref _pointsPerDivision, Math.Max(1, value), "PointsPerDivision"); }
        }

        public bool FitToDisplay
        {
            get { return _fitToDisplay; }
            set { SetAndRedraw(ref _fitToDisplay, value, "FitToDisplay"); }
        }

        /// <summary>
        /// Horizontal scroll position: 0 shows the start of the traces, 1 their end.
        /// </summary>
        public double NormalizedOffset
        {
            get { return _normalizedOffset; }
            set { SetAndRedraw(ref _normalizedOffset, Math.Max(0, Math.Min(1, value)), "NormalizedOffset"); }
        }

        public ViewerSettings Settings { get { return _settings; } }

        #endregion

        #region Traces and cursors

        public ScopeTrace AddNewTrace()
        {
            var trace = new ScopeTrace();
            trace.Index = _traces.Count;
            trace.PropertyChanged += OnTraceChanged;
            trace.ValuesChanged += OnTraceChanged;
            _traces.Add(trace);
            UpdateLeadTraces();
            Redraw();
            return trace;
        }

        public void RemoveTrace(int index)
        {
            if (index < 0 || index >= _traces.Count)
                return;
            ScopeTrace trace = _traces[index];
            trace.PropertyChanged -= OnTraceChanged;
            trace.ValuesChanged -= OnTraceChanged;
            _traces.RemoveAt(index);
            for (int i = index; i < _traces.Count; i++)
                _traces[i].Index = i;
            UpdateLeadTraces();
            Redraw();
        }

        public void RemoveTraces()
        {
            while (_traces.Count > 0)
                RemoveTrace(_traces.Count - 1);
        }

        /// <summary>
        /// The trace at index, or null when there is none.
        /// </summary>
        public ScopeTrace GetTrace(int index)
        {
            return (index >= 0 && index < _traces.Count) ? _traces[index] : null;
        }

        public ScopeCursor AddNewCursor()
        {
            var cursor = new ScopeCursor(this);
            cursor.Index = _cursors.Count;
            cursor.PropertyChanged += OnCursorChanged;
            _cursors.Add(cursor);
            Redraw();
            return cursor;
        }

        public void RemoveCursor(int index)
        {
            if (index < 0 || index >= _cursors.Count)
                return;
            _cursors[index].PropertyChanged -= OnCursorChanged;
            _cursors.RemoveAt(index);
            for (int i = index; i < _cursors.Count; i++)
                _cursors[i].Index = i;
            Redraw();
        }

        public void RemoveCursors()
        {
            while (_cursors.Count > 0)
                RemoveCursor(_cursors.Count - 1);
        }

        private void UpdateLeadTraces()
        {
            for (int i = 0; i < _traces.Count; i++)
                _traces[i]._leadTrace = (_isXY && (i & 1) == 1) ? _traces[i - 1] : null;
        }

        #endregion

        /// <summary>
        /// Follows the viewer settings: a change of colours or of any setting redraws the view.
        /// </summary>
        public void InitFromScopeSettings()
        {
            _settings.PropertyChanged += (o, e) => Redraw();
            _settings.TraceColors.CollectionChanged += (o, e) => Redraw();
            _settings.CursorColors.CollectionChanged += (o, e) => Redraw();
            Redraw();
        }

        /// <summary>
        /// Puts a picture of the view on the clipboard.
        /// </summary>
        public void CopyToClipboard()
        {
            int width = (int)Math.Ceiling(ActualWidth), height = (int)Math.Ceiling(ActualHeight);
            if (width <= 0 || height <= 0)
                return;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
                Draw(dc, width, height);
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            Clipboard.SetImage(bitmap);
        }

        #region Geometry

        /// <summary>
        /// Horizontal position of sample i of a trace, in divisions from the first sample.
        /// </summary>
        private double SampleToDivision(ScopeTrace trace, int i)
        {
            if (_fitToDisplay)
                return trace.SamplesPerBlock > 1 ? i * (double)_gridCountX / (trace.SamplesPerBlock - 1) : 0;
            return i / (double)_pointsPerDivision;
        }

        private int DivisionToSample(ScopeTrace trace, double division)
        {
            if (_fitToDisplay)
                return trace.SamplesPerBlock > 1 ? (int)Math.Round(division * (trace.SamplesPerBlock - 1) / _gridCountX) : 0;
            return (int)Math.Round(division * _pointsPerDivision);
        }

        /// <summary>
        /// Width of the traces in divisions; at least the grid's width.
        /// </summary>
        internal double ContentWidth
        {
            get
            {
                double width = _gridCountX;
                foreach (ScopeTrace trace in _traces)
                    width = Math.Max(width, SampleToDivision(trace, Math.Max(trace.SamplesPerBlock, trace.Count) - 1));
                return width;
            }
        }

        /// <summary>
        /// Division shown at the left edge.
        /// </summary>
        internal double ViewStart
        {
            get { return _normalizedOffset * (ContentWidth - _gridCountX); }
        }

        /// <summary>
        /// Scrolls so that the given division is at the given place of the grid (0 left, 1 right).
        /// </summary>
        internal void ScrollTo(double division, double place)
        {
            double scrollable = ContentWidth - _gridCountX;
            NormalizedOffset = scrollable > 0 ? (division - place * _gridCountX) / scrollable : 0;
        }

        #endregion

        #region Drawing

        private void OnTraceChanged(object sender, EventArgs e)
        {
            Redraw();
        }

        private void OnCursorChanged(object sender, EventArgs e)
        {
            Redraw();
        }

        /// <summary>
        /// Traces change on the capture thread; the view redraws once on its own thread.
        /// </summary>
        private void Redraw()
        {
            if (_isRedrawPending)
                return;
            _isRedrawPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)delegate
            {
                _isRedrawPending = false;
                foreach (ScopeTrace trace in _traces.Where(t => t.AutoRange))
                    FitRange(trace);
                InvalidateVisual();
            });
        }

        /// <summary>
        /// The smallest range step with which the trace's samples fill at most the grid's height.
        /// </summary>
        private void FitRange(ScopeTrace trace)
        {
            double min, max;
            if (!trace.GetMinMax(out min, out max))
                return;
            double offset = trace.Offset;
            double needed = 2 * Math.Max(Math.Abs(max + offset), Math.Abs(min + offset)) / _gridCountY;
            double range = RangeScaleHelper.Min;
            while (range < needed && range < RangeScaleHelper.Max)
                range = RangeScaleHelper.Increase(range);
            trace.Range = range;
        }

        protected override void OnRender(DrawingContext dc)
        {
            Draw(dc, ActualWidth, ActualHeight);
        }

        private static Color ToMediaColor(System.Drawing.Color c)
        {
            return Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        private Color GetColor(ColorCollection colors, int index, Color fallback)
        {
            return colors.Count > 0 ? ToMediaColor(colors[index % colors.Count]) : fallback;
        }

        private void Draw(DrawingContext dc, double width, double height)
        {
            dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, width, height));
            if (width <= 0 || height <= 0)
                return;
            double divX = width / _gridCountX, divY = height / _gridCountY;

            var gridPen = new Pen(new SolidColorBrush(Color.FromRgb(64, 64, 64)), 1);
            var axisPen = new Pen(new SolidColorBrush(Color.FromRgb(110, 110, 110)), 1);
            for (int i = 0; i <= _gridCountX; i++)
                dc.DrawLine(2 * i == _gridCountX ? axisPen : gridPen, new Point(i * divX, 0), new Point(i * divX, height));
            for (int i = 0; i <= _gridCountY; i++)
                dc.DrawLine(2 * i == _gridCountY ? axisPen : gridPen, new Point(0, i * divY), new Point(width, i * divY));

            double viewStart = ViewStart;
            // Offset is read once per trace: with AutoCentre it is worked out from the samples.
            Func<double, double, double, double> toY = (v, offset, range) => height / 2 - (v + offset) / range * divY;

            if (_isXY)
            {
                for (int i = 0; i + 1 < _traces.Count; i += 2)
                {
                    ScopeTrace tx = _traces[i], ty = _traces[i + 1];
                    if (!tx.IsVisible)
                        continue;
                    double?[] xs = tx.GetBlocks().Last(), ys = ty.GetBlocks().Last();
                    double offsetX = tx.Offset, offsetY = ty.Offset;
                    var pen = new Pen(new SolidColorBrush(GetColor(_settings.TraceColors, i, Colors.Yellow)), 1);
                    DrawPolyline(dc, pen, Enumerable.Range(0, Math.Min(xs.Length, ys.Length)).Select(k =>
                        (xs[k].HasValue && ys[k].HasValue)
                            ? new Point(width / 2 + (xs[k].Value + offsetX) / tx.Range * divX, toY(ys[k].Value, offsetY, ty.Range))
                            : (Point?)null));
                }
            }
            else
            {
                foreach (ScopeTrace trace in _traces.Where(t => t.IsVisible))
                {
                    Color color = GetColor(_settings.TraceColors, trace.Index, Colors.Yellow);
                    double offset = trace.Offset, range = trace.Range;
                    double?[][] blocks = trace.GetBlocks();
                    for (int b = 0; b < blocks.Length; b++)
                    {
                        // Older cycles are drawn fainter behind the current one.
                        byte alpha = (byte)(255 * (b + 1) / blocks.Length);
                        var pen = new Pen(new SolidColorBrush(Color.FromArgb((byte)(color.A * alpha / 255), color.R, color.G, color.B)), 1);
                        double?[] values = blocks[b];
                        DrawPolyline(dc, pen, Enumerable.Range(0, values.Length).Select(k => values[k].HasValue
                            ? new Point((SampleToDivision(trace, k) - viewStart) * divX, toY(values[k].Value, offset, range))
                            : (Point?)null));
                    }
                }
            }

            var typeface = new Typeface("Segoe UI");
            int line = 0;
            Action<string, Color> text = (s, c) =>
            {
                var ft = new FormattedText(s, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 11, new SolidColorBrush(c));
                dc.DrawText(ft, new Point(4, 2 + 14 * line++));
            };

            foreach (ScopeCursor cursor in _cursors.Where(c => c.IsVisible))
            {
                Color color = GetColor(_settings.CursorColors, cursor.Index, Colors.White);
                double x = (cursor.Position - viewStart) * divX;
                dc.DrawLine(new Pen(new SolidColorBrush(color), 1) { DashStyle = DashStyles.Dash }, new Point(x, 0), new Point(x, height));
                double? value = cursor.Value;
                ScopeTrace trace = cursor.Trace;
                if (value.HasValue && trace != null && !_isXY)
                    dc.DrawEllipse(null, new Pen(new SolidColorBrush(color), 1), new Point(x, toY(value.Value, trace.Offset, trace.Range)), 4, 4);
                if (_displayTextInfo)
                    text(string.Format("{0}: {1}", string.Format(Localizable.StrCsr_0_, cursor.Index),
                        value.HasValue ? value.Value.ToString("G6") : Localizable.StrNoData), color);
            }

            if (_displayTextInfo)
            {
                text(string.Format("{0}/div", _timePerDivision.ToString("G4")), Colors.LightGray);
                foreach (ScopeTrace trace in _traces.Where(t => t.IsVisible))
                    text(string.Format("{0}: {1}/div", string.Format(Localizable.StrCh_0_, trace.Index), trace.Range.ToString("G4")),
                        GetColor(_settings.TraceColors, trace.Index, Colors.Yellow));
            }
        }

        /// <summary>
        /// Draws the points as connected lines; a null point (no sample) breaks the line.
        /// </summary>
        private static void DrawPolyline(DrawingContext dc, Pen pen, IEnumerable<Point?> points)
        {
            var geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                bool isStarted = false;
                foreach (Point? p in points)
                {
                    if (!p.HasValue)
                    {
                        isStarted = false;
                        continue;
                    }
                    if (!isStarted)
                        ctx.BeginFigure(p.Value, false, false);
                    else
                        ctx.LineTo(p.Value, true, false);
                    isStarted = true;
                }
            }
            geometry.Freeze();
            dc.DrawGeometry(null, pen, geometry);
        }

        #endregion

        #region Cursor dragging

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            double divX = ActualWidth / _gridCountX;
            double x = e.GetPosition(this).X;
            _draggedCursor = _cursors.Where(c => c.IsVisible)
                .FirstOrDefault(c => Math.Abs((c.Position - ViewStart) * divX - x) <= 4);
            if (_draggedCursor != null)
            {
                CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_draggedCursor != null && IsMouseCaptured)
                _draggedCursor.Position = ViewStart + e.GetPosition(this).X / (ActualWidth / _gridCountX);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_draggedCursor != null)
            {
                _draggedCursor = null;
                ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        #endregion

        private bool SetAndRedraw<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChangedEventHandler p = PropertyChanged;
            if (p != null)
                p(this, new PropertyChangedEventArgs(propertyName));
            Redraw();
            return true;
        }

        /// <summary>
        /// One trace: the samples of the current capture cycle and of up to NumBuffered - 1 earlier
        /// cycles, with its vertical range and offset. Samples are written by the capture thread.
        /// </summary>
        public class ScopeTrace : NotifyPropertyChangedBase
        {
            private readonly object _sync = new object();
            private readonly List<double?[]> _history = new List<double?[]>();
            private double?[] _values = new double?[0];

            private double _range = 1;
            private double _manualOffset;
            private bool _autoCentre;
            private bool _autoRange;
            private bool _isFrozen;
            private bool _isVisible = true;
            private int _samplesPerBlock;
            private double _samplesPerSecond;
            private int _numBuffered = 1;
            private int _currentCycle = -1;

            internal ScopeTrace _leadTrace;

            /// <summary>
            /// Raised, on the thread that wrote them, when samples change.
            /// </summary>
            public event EventHandler ValuesChanged;

            public int Index { get; internal set; }

            /// <summary>
            /// The trace whose state this one follows: in XY mode the even trace of the pair,
            /// otherwise the trace itself.
            /// </summary>
            public ScopeTrace LeadTrace { get { return _leadTrace ?? this; } }

            /// <summary>Value per vertical division.</summary>
            public double Range
            {
                get { return _range; }
                set { if (_range != value) { _range = value; NotifyPropertyChanged("Range"); } }
            }

            /// <summary>The offset the user set; Offset shows it unless AutoCentre is on.</summary>
            public double ManualOffset
            {
                get { return _manualOffset; }
                set
                {
                    if (_manualOffset == value)
                        return;
                    _manualOffset = value;
                    NotifyPropertyChanged("ManualOffset");
                    NotifyPropertyChanged("Offset");
                }
            }

            /// <summary>
            /// Added to each value before it is drawn; with AutoCentre it centres the samples,
            /// otherwise it is ManualOffset, which setting it changes.
            /// </summary>
            public double Offset
            {
                get
                {
                    double min, max;
                    if (_autoCentre && GetMinMax(out min, out max))
                        return -(min + max) / 2;
                    return _manualOffset;
                }
                set { ManualOffset = value; }
            }

            public bool AutoCentre
            {
                get { return _autoCentre; }
                set { if (_autoCentre != value) { _autoCentre = value; NotifyPropertyChanged("AutoCentre"); NotifyPropertyChanged("Offset"); } }
            }

            public bool AutoRange
            {
                get { return _autoRange; }
                set { if (_autoRange != value) { _autoRange = value; NotifyPropertyChanged("AutoRange"); } }
            }

            public bool IsFrozen
            {
                get { return _isFrozen; }
                set { if (_isFrozen != value) { _isFrozen = value; NotifyPropertyChanged("IsFrozen"); } }
            }

            public bool IsVisible
            {
                get { return _isVisible; }
                set { if (_isVisible != value) { _isVisible = value; NotifyPropertyChanged("IsVisible"); } }
            }

            /// <summary>
            /// Samples of one capture cycle.
            /// </summary>
            public int SamplesPerBlock
            {
                get { return _samplesPerBlock; }
                set { if (_samplesPerBlock != value) { _samplesPerBlock = value; NotifyPropertyChanged("SamplesPerBlock"); } }
            }

            /// <summary>
            /// Sample rate of a captured trace; 0 for a trace of table values (not time based).
            /// </summary>
            public double SamplesPerSecond
            {
                get { return _samplesPerSecond; }
                set
                {
                    if (_samplesPerSecond == value)
                        return;
                    _samplesPerSecond = value;
                    NotifyPropertyChanged("SamplesPerSecond");
                    NotifyPropertyChanged("IsTimeBasedTrace");
                }
            }

            public bool IsTimeBasedTrace { get { return _samplesPerSecond > 0; } }

            /// <summary>
            /// Capture cycles kept, the current one included (at least 1).
            /// </summary>
            public int NumBuffered
            {
                get { return _numBuffered; }
                set
                {
                    value = Math.Max(1, value);
                    if (_numBuffered == value)
                        return;
                    _numBuffered = value;
                    lock (_sync)
                        TrimHistory();
                    NotifyPropertyChanged("NumBuffered");
                }
            }

            /// <summary>
            /// The controller's capture cycle the samples belong to; a new cycle starts a new block
            /// and keeps the previous one in the history.
            /// </summary>
            public int CurrentCycle
            {
                get { return _currentCycle; }
                set
                {
                    if (_currentCycle == value)
                        return;
                    _currentCycle = value;
                    PushValuesToHistory();
                }
            }

            /// <summary>Samples in the current block.</summary>
            public int Count
            {
                get { lock (_sync) return _values.Length; }
            }

            public bool HasValidPoints
            {
                get { lock (_sync) return _values.Any(v => v.HasValue) || _history.Any(b => b.Any(v => v.HasValue)); }
            }

            /// <summary>
            /// Ends the current block: it joins the history and an empty block starts. An empty
            /// current block is kept.
            /// </summary>
            public void PushValuesToHistory()
            {
                lock (_sync)
                {
                    if (!_values.Any(v => v.HasValue))
                        return;
                    _history.Add(_values);
                    _values = new double?[Math.Max(0, _samplesPerBlock)];
                    TrimHistory();
                }
                OnValuesChanged();
            }

            private void TrimHistory()
            {
                while (_history.Count > _numBuffered - 1)
                    _history.RemoveAt(0);
            }

            /// <summary>
            /// Starts a new capture: the cycle count restarts and, unless keepValues, the samples and
            /// history are dropped.
            /// </summary>
            public void Clear(bool keepValues)
            {
                _currentCycle = -1;
                if (keepValues)
                    return;
                lock (_sync)
                {
                    _history.Clear();
                    _values = new double?[Math.Max(0, _samplesPerBlock)];
                }
                OnValuesChanged();
            }

            /// <summary>
            /// Writes count values of data into the current block from sample offset on.
            /// </summary>
            public void SetRange(double?[] data, int offset, int count)
            {
                lock (_sync)
                {
                    int length = Math.Max(_samplesPerBlock, offset + count);
                    if (_values.Length < length)
                        Array.Resize(ref _values, length);
                    Array.Copy(data, 0, _values, offset, count);
                }
                OnValuesChanged();
            }

            /// <summary>
            /// The samples of the history, oldest first, followed by the current block.
            /// </summary>
            public double?[] ToArray()
            {
                lock (_sync)
                    return _history.SelectMany(b => b).Concat(_values).ToArray();
            }

            /// <summary>
            /// The reverse of ToArray: the values are cut in blocks of SamplesPerBlock; the last is
            /// the current block, the earlier ones (up to NumBuffered - 1) the history.
            /// </summary>
            public void FromArray(double?[] values)
            {
                lock (_sync)
                {
                    _history.Clear();
                    int size = _samplesPerBlock > 0 ? _samplesPerBlock : Math.Max(1, values.Length);
                    int start = 0;
                    while (values.Length - start > size)
                    {
                        _history.Add(values.Skip(start).Take(size).ToArray());
                        start += size;
                    }
                    _values = values.Skip(start).ToArray();
                    TrimHistory();
                }
                OnValuesChanged();
            }

            /// <summary>
            /// Snapshot of the blocks to draw, oldest first.
            /// </summary>
            internal double?[][] GetBlocks()
            {
                lock (_sync)
                    return _history.Concat(new[] { _values }).Select(b => (double?[])b.Clone()).ToArray();
            }

            /// <summary>
            /// Value of sample i of the current block, null where there is none.
            /// </summary>
            internal double? GetValue(int i)
            {
                lock (_sync)
                    return (i >= 0 && i < _values.Length) ? _values[i] : null;
            }

            /// <summary>
            /// Smallest and largest sample of the current block; false when it has none.
            /// </summary>
            internal bool GetMinMax(out double min, out double max)
            {
                min = double.MaxValue;
                max = double.MinValue;
                lock (_sync)
                {
                    foreach (double? v in _values)
                    {
                        if (!v.HasValue)
                            continue;
                        min = Math.Min(min, v.Value);
                        max = Math.Max(max, v.Value);
                    }
                }
                return min <= max;
            }

            private void OnValuesChanged()
            {
                EventHandler h = ValuesChanged;
                if (h != null)
                    h(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A vertical cursor at Position (divisions from the first sample) that reads the value of
        /// the trace it is attached to (TraceIndex, -1 for none).
        /// </summary>
        public class ScopeCursor : NotifyPropertyChangedBase
        {
            private readonly ScopeView _view;
            private double _position;
            private bool _isVisible;
            private int _traceIndex = -1;

            internal ScopeCursor(ScopeView view)
            {
                _view = view;
            }

            public int Index { get; internal set; }

            public double Position
            {
                get { return _position; }
                set { if (_position != value) { _position = value; NotifyPropertyChanged("Position"); } }
            }

            public bool IsVisible
            {
                get { return _isVisible; }
                set { if (_isVisible != value) { _isVisible = value; NotifyPropertyChanged("IsVisible"); } }
            }

            public int TraceIndex
            {
                get { return _traceIndex; }
                set { if (_traceIndex != value) { _traceIndex = value; NotifyPropertyChanged("TraceIndex"); NotifyPropertyChanged("Trace"); } }
            }

            public ScopeTrace Trace
            {
                get { return _view.GetTrace(_traceIndex); }
                set { TraceIndex = (value == null) ? -1 : value.Index; }
            }

            /// <summary>
            /// The attached trace's sample at the cursor, null without trace or sample.
            /// </summary>
            public double? Value
            {
                get
                {
                    ScopeTrace trace = Trace;
                    return (trace == null) ? null : trace.GetValue(_view.DivisionToSample(trace, _position));
                }
            }

            /// <summary>Scrolls the view so that the cursor is in its middle.</summary>
            public void CenterInView()
            {
                _view.ScrollTo(_position, 0.5);
            }

            /// <summary>Scrolls the view, as little as needed, to show the cursor.</summary>
            public void EnsureVisible()
            {
                double start = _view.ViewStart;
                if (_position < start)
                    _view.ScrollTo(_position, 0);
                else if (_position > start + _view.GridCountX)
                    _view.ScrollTo(_position, 1);
            }
        }
    }
}
