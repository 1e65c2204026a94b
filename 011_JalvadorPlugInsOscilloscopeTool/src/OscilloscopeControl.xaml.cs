/*
 * Runs an oscilloscope tool: a WPF control whose nested MyTool holds the trace and cursor lists,
 * the capture table layout and the saved settings, and runs a background thread that drives the
 * controller's SCOPE capture. UI commands call SetCapture, which wakes the thread through
 * _eventActivate and then blocks on _eventActivated until the thread has started or ended a
 * capture. While a capture runs, the thread polls the scope position, reads new table samples in
 * chunks of at most MaxChunkSize and writes them into the ScopeView traces. Settings are written
 * by ToXml and read back by FromXML, and the same two methods handle file export, import and
 * reset. Most editing commands are disabled while IsTriggering is true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;


using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

using Localizable = Jalvador.PlugIns.OscilloscopeTool.Properties.Localizable;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// Interaction logic for OscilloscopeControl.xaml
    /// </summary>
    public partial class OscilloscopeControl : UserControl, IToolControl
    {
        #region Tool implementation protocols
        
        /// <summary>
        /// Shared factory for this tool type; the static constructor registers its menu entry and
        /// toolbar button in UIFactory.
        /// </summary>
        public static ToolFactory Factory { get { return _factory; } }

        /// <summary>
        /// Exposes the nested MyTool instance, which the constructor also sets as the control's
        /// DataContext.
        /// </summary>
        public ITool Tool { get { return _tool; } }
        
        /// <summary>
        /// Returns null, so no element inside the control is named for initial keyboard focus.
        /// </summary>
        public IInputElement DefaultFocusedElement { get { return null; } }        
        
        #endregion
        
        #region Private definitions

        /// <summary>
        /// Tool model behind the control: it owns the trace and cursor lists, the table layout and
        /// the capture thread, and several of its property names double as XML attribute names
        /// through the _key constants.
        /// </summary>
        internal class MyTool : Tool<OscilloscopeControl>
        {
            // To store the properties of ScopeView, XML elements holding strings of objects
            // must be defined here and declared in ToXml and FromXML
            private const string _keyScopeSettings = "ScopeSettings";
            /// <summary>
            /// Element names for the trace and cursor lists, which ToXml writes as siblings of the
            /// Config element.
            /// </summary>
            private const string _keyTraceInfos = "TraceInfos";
            private const string _keyCursorInfos = "CursorInfos";
            // Config XML element and its attributes
            private const string _keyConfig = "Config";
            private const string _keyTimePerDivision = "TimePerDivision";
            /// <summary>
            /// This key and the keys of the other MyTool properties are also passed to
            /// NotifyPropertyChanged, so each must keep matching its property's name for bindings
            /// to update.
            /// </summary>
            private const string _keyMaxChunkSize = "MaxChunkSize";
            private const string _keyIsMultiTriggerMode = "IsMultiTriggerMode";
            private const string _keyIsProgramTriggering = "IsProgramTriggering";
            private const string _keyIsExpanded = "IsExpanded";
            private const string _keyIsAutoHide = "IsAutoHide";
            
            /// <summary>
            /// XY mode and text display are stored from ScopeView and restored into it, not into
            /// MyTool.
            /// </summary>
            private const string _keyIsXYMode = "IsXYMode";
            private const string _keyDisplayTextInfo = "DisplayTextInfo";

            // Capture thread management
            AutoResetEvent _eventActivate = new AutoResetEvent(false);
            /// <summary>
            /// _eventActivate is set by SetCapture and OnHibernate to wake the capture thread;
            /// _eventActivated is set by the thread once a capture is running or a pass has ended,
            /// which releases the caller waiting in SetCapture.
            /// </summary>
            AutoResetEvent _eventActivated = new AutoResetEvent(false);
            /// <summary>
            /// Cleared by OnHibernate so failures during shutdown are not shown; CaptureProc sets
            /// it back to true whenever a new thread starts.
            /// </summary>
            private bool _displayErrorMessages = true;
            /// <summary>
            /// Passed to every controller command of the capture; its Cancel flag also ends the
            /// thread loop and the TRIGGER retry loop.
            /// </summary>
            private TimeoutCommunicationsContext _context = new TimeoutCommunicationsContext();
            
            /// <summary>
            /// Created in OnWakeUp and joined or aborted, then set to null, in OnHibernate.
            /// </summary>
            private System.Threading.Thread _captureThread;
            /// <summary>
            /// Requested capture state written by SetCapture; CanContinueCapture combines it with
            /// the context's Cancel flag.
            /// </summary>
            private bool _continueCapture;

            /// <summary>
            /// Largest number of table values fetched per ProcessChunk call; with 8, fetching 60
            /// new samples takes eight calls, and the last one reads 4.
            /// </summary>
            private int _maxChunkSize = 8; // unit: samples
            /// <summary>
            /// Parameter catalogue used by the traces; it is disposed in OnHibernate and saved
            /// alongside the tool settings.
            /// </summary>
            private ParamsInfos _paramInfos;

            /// <summary>
            /// Controller variables polled by GetCurrentScopePos: the sample counter and, when
            /// supported, the capture cycle count.
            /// </summary>
            private SystemVariable.Info_t _infoSCOPE_POS;
            private SystemVariable.Info_t _infoSCOPE_CYCLE_COUNT;
            /// <summary>
            /// Both variables sit in one array so a single ExecuteGet fetches them together when
            /// cycles are supported.
            /// </summary>
            private SystemVariable.Info_t[] _infos;
            /// <summary>
            /// True when the controller firmware reports SCOPE_CYCLE_COUNT; without it,
            /// multi-trigger mode counts cycles locally and keeps earlier samples through
            /// PushValuesToHistory.
            /// </summary>
            private bool _supportsCycle;

            private bool _isExpanded = true;
            private bool _isMultiTriggerMode;
            private bool _isProgramTriggering;

            /// <summary>
            /// Buffer for the table values fetched in one chunk.
            /// </summary>
            private double?[] _chunk;

            /// <summary>
            /// Trace and cursor models kept in the same order as the ScopeView's traces and
            /// cursors, because removals use one index for both.
            /// </summary>
            private ObservableCollection<TraceInfo> _traceInfos = new ObservableCollection<TraceInfo>();
            private ObservableCollection<CursorInfo> _cursorInfos = new ObservableCollection<CursorInfo>();

            /// <summary>
            /// Sizes the capture table to the controller's maximum number of table entries and
            /// checks whether the firmware version supports the cycle count.
            /// </summary>
            internal MyTool(OscilloscopeControl control)
                : base(control, _factory)
            {
                Title = Localizable.TitleOscilloscope;
                TableInfo = new ScopeTableInfo();
                TableInfo.TableSize = (int)Controller.StaticData.Memory.MaxTableEntries;
                _paramInfos = new ParamsInfos(Controller);

                _infoSCOPE_POS = new SystemVariable.Info_t("SCOPE_POS");
                _infoSCOPE_CYCLE_COUNT = new SystemVariable.Info_t("SCOPE_CYCLE_COUNT");
                // The order here sets the order in which ExecuteGet requests the variables; their
                // values are then read back from each Info_t.
                _infos = new SystemVariable.Info_t[] { _infoSCOPE_CYCLE_COUNT, _infoSCOPE_POS };
                _supportsCycle = FeaturesHelper.IsFeatureSupported("SCOPE_CYCLE_COUNT_Added", Controller.FirmwareVersion);

                // Any add, remove or clear of traces rebuilds the channel items of the cursor
                // context menu.
                _traceInfos.CollectionChanged += OnTraceInfos_CollectionChanged;
            }

            void OnTraceInfos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                _control.UpdateCursorContextMenu();
            }

            #region Private implementation

            protected override void OnWakeUp()
            {
                base.OnWakeUp();

                // A fresh background thread is started on each wake-up. Cancel is reset before
                // Start so the new loop does not exit at once, and IsBackground keeps the thread
                // from holding the process open.
                _captureThread = new System.Threading.Thread(CaptureProc);
                _captureThread.IsBackground = true;
                _context.Cancel = false;
                _captureThread.Start();
            }

            /// <summary>
            /// Stops any running capture, cancels the context and wakes the thread so it can leave
            /// its wait, then joins the thread before disposing the parameter catalogue.
            /// </summary>
            protected override void OnHibernate()
            {
                // Shut down the acquisition thread that performs asynchronous communcations to prevent
                // further processing after the tool is closed.
                if (_captureThread != null)
                {
                    // Errors raised during teardown are still logged but not shown in a message
                    // box.
                    _displayErrorMessages = false;
                    // Waits at most 1000 ms for the thread to confirm the stop, so closing the
                    // tool cannot block forever on an unresponsive controller.
                    if (IsTriggering)
                        SetCapture(false,1000);

                    _context.Cancel = true;
                    // Wakes the thread from _eventActivate.WaitOne so it sees Cancel and leaves
                    // its loop.
                    _eventActivate.Set();
                    // Wait for up to 500 ms to give the capture thread a chance to respond to the
                    // cancellation requested just above.

                    if (!_captureThread.Join(500))
                        _captureThread.Abort();
                    // Set to null so a later OnHibernate without a new OnWakeUp skips this
                    // shutdown block.
                    _captureThread = null;
                }
                _paramInfos.Dispose();
                base.OnHibernate();
            }

            /// <summary>
            /// Writes the Config element, which holds the scalar attributes and the table layout,
            /// then adds the viewer settings, traces and cursors as its siblings, then the
            /// parameter catalogue's own data; FromXML reads each part back from the same place.
            /// </summary>
            protected override bool ToXml(XElement xeContent)
            {
                base.ToXml(xeContent);

                ScopeView scopeView = _control.ScopeView;

                xeContent.Add(
                    new XElement( _keyConfig,
                        new XAttribute(_keyIsMultiTriggerMode, IsMultiTriggerMode),
                        new XAttribute(_keyIsProgramTriggering, IsProgramTriggering),
                        new XAttribute(_keyMaxChunkSize, MaxChunkSize),
                        new XAttribute(_keyTimePerDivision, scopeView.TimePerDivision),
                        new XAttribute(_keyIsXYMode, scopeView.IsXY),
                        new XAttribute(_keyDisplayTextInfo, scopeView.DisplayTextInfo),
                        new XAttribute(_keyIsExpanded, IsExpanded),
                        new XAttribute(_keyIsAutoHide, IsAutoHide),
                        TableInfo.ToXML() ),
                        scopeView.Settings.ToXML(),
                            new XElement(_keyTraceInfos, TraceInfos.Select(ti => ti.ToXML())),
                            new XElement(_keyCursorInfos, CursorInfos.Select(ci => ci.ToXML())) );

                _paramInfos.OnToXML(xeContent);

                return true;
            }

            /// <summary>
            /// Rebuilds traces and cursors from scratch: existing ones are removed from both the
            /// view and the lists before new ones are added.
            /// </summary>
            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML(xeToolContent);

                // Restores the parts in the order ToXml wrote them; an exception ends the restore
                // at that point and is swallowed, so the later settings stay as they were.
                try
                {
                    ScopeView scopeView = _control.ScopeView;
 
                    XElement xe;

                    xe = xeToolContent.Element(_keyConfig);
                    // Config XML element and its attributes
                    IsMultiTriggerMode = xe.GetAttributeValueOrDefault<bool>(_keyIsMultiTriggerMode, false);
                    IsProgramTriggering = xe.GetAttributeValueOrDefault<bool>(_keyIsProgramTriggering, false);
                    // Defaults used when an attribute is absent match the field initializers, such
                    // as a chunk size of 8 and an expanded panel.
                    MaxChunkSize = xe.GetAttributeValueOrDefault<int>(_keyMaxChunkSize, 8);
                    scopeView.TimePerDivision = xe.GetAttributeValueOrDefault<double>(_keyTimePerDivision, 1);                    
                    scopeView.IsXY = xe.GetAttributeValueOrDefault<bool>(_keyIsXYMode, false);
                    scopeView.DisplayTextInfo = xe.GetAttributeValueOrDefault<bool>(_keyDisplayTextInfo, false);
                    IsExpanded = xe.GetAttributeValueOrDefault<bool>(_keyIsExpanded, true);
                    IsAutoHide = xe.GetAttributeValueOrDefault<bool>(_keyIsAutoHide, false);
                    // Without a stored table layout, the table is recreated at the controller's
                    // full size, as in the constructor.
                    XElement xeScopeTableInfo = (xe == null) ? null : xe.Element("ScopeTableInfo");
                    if (xeScopeTableInfo != null)
                        TableInfo.FromXML(xeScopeTableInfo);
                    else
                    {
                        TableInfo = new ScopeTableInfo();
                        TableInfo.TableSize = (int)Controller.StaticData.Memory.MaxTableEntries;
                    }

                    ViewerSettings viewerSettings = scopeView.Settings;
                    // Viewer settings are read from the tool root, where ToXml placed them beside
                    // Config.
                    viewerSettings.FromXML(xeToolContent);

                    // Apply setting to ScopeView
                    scopeView.RemoveTraces();
                    // The list is cleared after the view's traces are removed, so both start empty
                    // before AddNewTrace appends to each.
                    _traceInfos.Clear();
                    xe = xeToolContent.Element(_keyTraceInfos);
                    if (xe != null)
                    {
                        // Each stored trace first gets a new view trace, then its saved
                        // properties.
                        foreach (var item in xe.Elements("TraceInfo"))
                        {
                            TraceInfo ti = AddNewTrace();
                            ti.FromXML(item);
                        }
                    }
                    else
                    {
                        // With no stored trace list, four default traces are created.
                        for (int index = 0; index < 4; index++)
                            AddNewTrace();
                    }

                    // Cursors are rebuilt the same way as traces.
                    scopeView.RemoveCursors();
                    _cursorInfos.Clear();
                    xe = xeToolContent.Element(_keyCursorInfos);
                    if (xe != null)
                    {
                        foreach (var item in xe.Elements("CursorInfo"))
                        {
                            CursorInfo ci = AddNewCursor();
                            ci.FromXML(item);
                        }
                    }
                    else
                    {
                        // Default cursors are placed at (index + 1) * spacing, giving 0.2, 0.4,
                        // 0.6 and 0.8. After the first cursor is placed, spacing is reread from
                        // its position, so the later cursors are multiples of whatever position it
                        // holds.
                        double spacing = 0.2;
                        for (int index = 0; index < 4; index++)
                        {
                            CursorInfo ci = AddNewCursor();
                            ScopeView.ScopeCursor sc = ci.Cursor;
                            // DefaultPosition is where Reset moves the cursor, and where a hidden
                            // cursor reappears when assigned to a channel.
                            ci.DefaultPosition = sc.Position = (index + 1) * spacing;
                            if (index == 0)
                                spacing = sc.Position;
                        }
                    }                    

                    // Add enough colors to the view model so that there is one for each cursor.
                    if (viewerSettings.CursorColors.Count < _cursorInfos.Count)
                    {
                        // Appends default colours from the current count up to the cursor count;
                        // with 2 colours and 4 cursors, 2 are added.
                        for (int index = viewerSettings.CursorColors.Count; index < _cursorInfos.Count; index++)
                            viewerSettings.CursorColors.AddDefaultColor();
                    }

                    _paramInfos.OnFromXML(xeToolContent);

                    // Tells the parameter catalogue how many block data ranges the restored table
                    // defines.
                    _paramInfos.CIR.UpdateBlockValues(TableInfo.BlockDataRanges.Count);
                }
                catch (Exception) { }
            }

            #endregion

            #region Public methods

            /// <summary>
            /// Creates the view trace first so the TraceInfo can wrap it; adding it to the list
            /// then triggers the cursor menu rebuild.
            /// </summary>
            public TraceInfo AddNewTrace()
            {
                ScopeView.ScopeTrace scopeTrace = _control.ScopeView.AddNewTrace();
                TraceInfo traceInfo = new TraceInfo(scopeTrace,_paramInfos);
                _traceInfos.Add(traceInfo);
                return traceInfo;
            }

            /// <summary>
            /// Pairs a new view cursor with its model the same way; no menu rebuild follows,
            /// because only trace changes are observed.
            /// </summary>
            public CursorInfo AddNewCursor()
            {
                ScopeView.ScopeCursor scopeCursor = _control.ScopeView.AddNewCursor();
                CursorInfo cursorInfo = new CursorInfo(scopeCursor);
                _cursorInfos.Add(cursorInfo);
                return cursorInfo;
            }
            
            /// <summary>
            /// Out-of-range indexes are ignored. The index must point to the same trace in both
            /// lists; the list entry is removed first, so the menu rebuild runs before the view
            /// trace is removed.
            /// </summary>
            public void RemoveTrace(int index)
            {
                if (index < 0 || index >= _traceInfos.Count)
                    return;

                _traceInfos.RemoveAt(index);
                _control.ScopeView.RemoveTrace(index);
            }

            /// <summary>
            /// Follows the same index rule as RemoveTrace, for cursors.
            /// </summary>
            public void RemoveCursor(int index)
            {
                if (index < 0 || index >= _cursorInfos.Count)
                    return;

                _cursorInfos.RemoveAt(index);
                _control.ScopeView.RemoveCursor(index);
            }

            #endregion

            public ParamsInfos ParamsInfos { get { return _paramInfos; } }

            /// <summary>
            /// Each setter returns early when the value is unchanged, so NotifyPropertyChanged
            /// fires only on real changes.
            /// </summary>
            public int MaxChunkSize 
            { 
                get { return _maxChunkSize; }
                set
                {
                    if (_maxChunkSize == value)
                        return;

                    _maxChunkSize = value;
                    NotifyPropertyChanged(_keyMaxChunkSize);
                }
            }

            public bool IsMultiTriggerMode
            {
                get { return _isMultiTriggerMode; }
                set
                {
                    if (_isMultiTriggerMode == value)
                        return;
                    _isMultiTriggerMode = value;
                    NotifyPropertyChanged(_keyIsMultiTriggerMode);
                }
            }

            public bool IsProgramTriggering
            {
                get { return _isProgramTriggering; }
                set
                {
                    if (_isProgramTriggering == value)
                        return;
                    _isProgramTriggering = value;
                    NotifyPropertyChanged(_keyIsProgramTriggering);
                }
            }
                        
            /// <summary>
            /// Written by the capture thread; UI commands read it to disable editing while a
            /// capture runs.
            /// </summary>
            private bool _isTriggering;
            public bool IsTriggering
            {
                get { return _isTriggering; }
                set
                {
                    if (_isTriggering == value)
                        return;
                    _isTriggering = value;
                    NotifyPropertyChanged("IsTriggering");
                }
            }

            public bool IsExpanded
            {
                get { return _isExpanded; }
                set
                {
                    if (_isExpanded == value)
                        return;
                    _isExpanded = value;
                    NotifyPropertyChanged(_keyIsExpanded);
                }
            }

            private bool _isAutoHide;
            public bool IsAutoHide
            {
                get { return _isAutoHide; }
                set
                {
                    if (_isAutoHide == value)
                        return;
                    _isAutoHide = value;
                    NotifyPropertyChanged(_keyIsAutoHide);
                }
            }

            /// <summary>
            /// Exposed as IList over the observable collections; AddNewTrace, AddNewCursor and the
            /// Remove methods are the paths that also change the ScopeView.
            /// </summary>
            public IList<TraceInfo> TraceInfos { get { return _traceInfos; } }
            public IList<CursorInfo> CursorInfos { get { return _cursorInfos; } }

            /// <summary>
            /// Capture table layout; CaptureProc works on a copy of it, and the configuration
            /// dialog edits a clone that is copied back only on OK.
            /// </summary>
            public ScopeTableInfo TableInfo { get; private set; }

            /// <summary>
            /// Returns an SCOPE command parameter string to gather data for the given trace.
            /// </summary>
            public static string ConstructSCOPEParamString(TraceInfo ti)
            {
                // Throws with a localized message when the trace has no data source; callers such
                // as CaptureProc report it through their catch block.
                if (!ti.IsConfigured)
                    throw new ApplicationException(Localizable.StrTracesNotConfiguredForCapture);    // Configure the traces before capture.

                // A catalogue parameter is formatted with the trace's context index; otherwise the
                // raw parameter name is sent.
                if (ti.ParamInfo != null)
                    return ti.ParamInfo.FormatForSCOPE(ti.ContextIndex);
                return ti.ParamName;
            }

            /// <summary>
            /// Requests the opposite of the current capture state and waits, with no time limit,
            /// for the thread to answer.
            /// </summary>
            public void ToggleCapture()
            {
                SetCapture(!IsTriggering);
            }

            /// <summary>
            /// Passes the request to the capture thread and blocks until the thread sets
            /// _eventActivated or the timeout ends; -1 waits indefinitely. The thread signals in
            /// its finally block, so the caller is released even when a pass declines to start.
            /// </summary>
            public void SetCapture(bool continueCapture, int timeoutMS = -1)
            {
                _continueCapture = continueCapture;
                _eventActivate.Set();
                _eventActivated.WaitOne(timeoutMS);
            }

            /// <summary>
            /// Updates the table layout with the current grid width and the number of visible
            /// capture traces before the table sizes are used.
            /// </summary>
            public void UpdateSamplesRange()
            {
                TableInfo.NumDivisions = _control.ScopeView.GridCountX;

                // Only visible capture traces occupy the samples area of the table.
                TableInfo.NumTraces = TraceInfos.Count(ti => ti.IsCaptureTrace && ti.Trace.LeadTrace.IsVisible);
            }

            #region Triggering
            /// <summary>
            /// A thread procedure to perform the asynchronous startup and completion of Controller SCOPE command.
            /// </summary>
            private void CaptureProc()
            {
                // Each pass of the outer loop waits for a request, checks the traces, sizes the
                // capture, starts SCOPE and then polls until it is stopped, cancelled or done; the
                // finally block turns SCOPE off if it was set up and signals the waiting caller.
                try
                {
                    // Turned back on for every new thread, because OnHibernate turned it off for
                    // the previous one.
                    _displayErrorMessages = true;

                    while (!_context.Cancel)
                    {
                        // Records whether SCOPE.ExecuteOn succeeded, so the finally block sends
                        // ExecuteOff only in that case.
                        bool isScopeDefined = false;

                        try
                        {
                            // Wait for the main thread to request the start or the stop of a capture.
                            _eventActivate.WaitOne();
                            // Nothing to start when cancelled, stopped or already capturing.
                            if (!CanContinueCapture || IsTriggering)
                                continue;

                            // Make sure scopeView is in sync with ScopeTableInfo
                            ScopeView scopeView = _control.ScopeView;
                            // Display scaling is copied from the table layout, and the horizontal
                            // offset is reset, before new data arrives.
                            scopeView.PointsPerDivision = TableInfo.PointsPerDivision;
                            scopeView.FitToDisplay = TableInfo.FitToDisplay;
                            scopeView.NormalizedOffset = 0;

                            // At least one trace must have a data source assigned.
                            bool isAllTracesUnconfigured = _traceInfos.All(ti => !ti.IsConfigured);
                            if (isAllTracesUnconfigured)
                                throw new ApplicationException(Localizable.MsgNoConfiguredTrace);

                            // Every visible trace must have a data source assigned.
                            IEnumerable<TraceInfo> visibleTraces = _traceInfos.Where(ti => ti.Trace.LeadTrace.IsVisible);
                            if (visibleTraces.Any(ti => !ti.IsConfigured))
                                throw new ApplicationException(Localizable.StrTracesNotConfiguredForCapture);

                            // Runs before TableInfo is copied, so the copy reflects the current
                            // grid and the visible capture traces.
                            UpdateSamplesRange();

                            // Works on a copy so that adjusting SamplesPerDivision below does not
                            // change the stored configuration.
                            ScopeTableInfo sti = new ScopeTableInfo();
                            sti.Set(TableInfo);

                            // tPitch is the decimation passed to SCOPE. Example: ServoPeriod 1000
                            // gives servoPeriod 0.001, and TimePerDivision 0.1 then gives 100
                            // servo samples per division. With 40 allowed, tPitch starts at (100 +
                            // 39) / 40 = 3, rises to 4 as the first divisor of 100, and
                            // SamplesPerDivision becomes 25.
                            int tPitch = 1;
                            double servoPeriod = Controller.SysVars.ServoPeriod * 1E-6;
                            int samplesPerPlotTimeslice = (int)(_control.ScopeView.TimePerDivision / servoPeriod + 0.5);
                            if (samplesPerPlotTimeslice > sti.SamplesPerDivision)
                            {   // Need to reduce the data by taking one showing sample among several samples.
                                tPitch = (samplesPerPlotTimeslice + sti.SamplesPerDivision - 1) / sti.SamplesPerDivision;
                                // Raises the pitch until it divides the servo sample count
                                // exactly, so each division holds a whole number of kept samples.
                                for (; (samplesPerPlotTimeslice % tPitch) != 0; tPitch++) { }
                                sti.SamplesPerDivision = samplesPerPlotTimeslice / tPitch;
                            }
                            else
                            {
                                tPitch = 1;
                                // When the requested time fits, every servo sample is kept and
                                // each division holds exactly that many.
                                sti.SamplesPerDivision = samplesPerPlotTimeslice;
                            }

                            // Both values come from the adjusted SamplesPerDivision; 25 samples
                            // over 0.1 s per division give 250 samples per second.
                            int samplesPerTrace = sti.SamplesPerTrace;
                            double samplesPerSecond = (double)sti.SamplesPerDivision / _control.ScopeView.TimePerDivision;

                            // Non-frozen capture traces get the capture rate, while other
                            // non-frozen traces get zero until binning sets their block size
                            // below; Clear receives the frozen flag.
                            foreach (TraceInfo ti in _traceInfos)
                            {
                                bool isCapturedTrace = ti.IsCaptureTrace;
                                bool isFrozenTrace = IsTraceFrozen(ti);
                                ScopeView.ScopeTrace scopeTrace = ti.Trace;

                                // Frozen traces keep their sample settings and their old samples.
                                if (!isFrozenTrace)
                                {
                                    scopeTrace.SamplesPerBlock = isCapturedTrace ? samplesPerTrace : 0;
                                    scopeTrace.SamplesPerSecond = isCapturedTrace ? samplesPerSecond : 0;
                                }
                                scopeTrace.Clear(isFrozenTrace);
                            }

                            // Visible, non-frozen traces that are not capture traces read block
                            // data ranges, and each is fetched once per capture rather than once
                            // per cycle.
                            var binningTrace = visibleTraces.Where(ti => !ti.IsCaptureTrace && !IsTraceFrozen(ti));
                            var binningChunksInfo = new ChunkInfo[binningTrace.Count()];
                            int iBinningInfo = 0;
                            foreach (TraceInfo ti in binningTrace)
                            {
                                // ContextIndex selects the trace's block data range; the ChunkInfo
                                // reads Count values from StartAddress, Step entries apart, so
                                // start 500 with step 3 reads 500, 503, 506 and on.
                                ScopeTableDataRange blockDataRange = sti.BlockDataRanges[(int)ti.ContextIndex];
                                // Assign the number of samples corresponding to the block data region size.
                                ti.Trace.SamplesPerBlock = blockDataRange.Count;

                                ChunkInfo ci = new ChunkInfo(ti, blockDataRange.StartAddress,   blockDataRange.Step);
                                ci.Init(0, blockDataRange.Count);

                                binningChunksInfo[iBinningInfo++] = ci;
                            }

                            // Only visible capture traces get table space and SCOPE sources;
                            // hidden ones are left out of the session.
                            TraceInfo[] capturedTraces = visibleTraces.Where(ti => ti.IsCaptureTrace).ToArray();
                            int numCapturedTraces = capturedTraces.Length;
                            ChunkInfo[] capturedChunksInfo = new ChunkInfo[numCapturedTraces];
                            if (numCapturedTraces > 0)
                            {
                                #region Start capture session

                                int iCapture = 0;
                                // Each captured trace owns a consecutive slice of samplesPerTrace
                                // entries in the samples range; with start 1000 and 250 samples
                                // per trace, trace 0 starts at 1000 and trace 1 at 1250.
                                int readAddress = sti.SamplesDataRangeStartAddress;
                                int endAddress = sti.SamplesDataRangeEndAddress;
                                foreach (TraceInfo ti in capturedTraces)
                                {
                                    int readAddressStart = readAddress + iCapture * samplesPerTrace;
                                    ChunkInfo ci = new ChunkInfo(ti, readAddressStart, 1);
                                    capturedChunksInfo[iCapture++] = ci;
                                }


                                // Source strings follow the same order as capturedTraces, which
                                // matches the slice order above.
                                IEnumerable<string> sources = capturedTraces.Select(ti => ConstructSCOPEParamString(ti));
                                var config = new SCOPE.Info_t(tPitch, readAddress, endAddress, sources.ToArray());

                                // On failure, the communication error text from the context is
                                // appended to the localized message.
                                if (!SCOPE.ExecuteOn(Controller.CommandQueue, ref config, _context))
                                    throw new ApplicationException(Localizable.MsgFailedToInitializeCaptureSession + "\r\n" + _context.Error.ErrorString);

                                isScopeDefined = true;

                                // In free-run mode this fires the first trigger; with program
                                // triggering, the controller starts the captures itself.
                                StartManualTriggering();

                                #endregion
                            }
                            // Marked as running only after SCOPE is set up. The dispatcher call
                            // makes WPF re-evaluate CanExecute on the UI thread, and
                            // _eventActivated releases the caller of SetCapture.
                            IsTriggering = true;
                            _control.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)CommandManager.InvalidateRequerySuggested);
                            _eventActivated.Set();

                            int newIndex;
                            // oldCounter is the scope position already fetched, and oldIndex is
                            // the last handled cycle; oldIndex starts at -1 so the first cycle
                            // counts as new.
                            int oldCounter = 0;
                            int oldIndex = -1;
                            // Loops until no captured samples or binning blocks are left to fetch,
                            // or until a stop or cancel is requested.
                            bool mayFetchCapturedData = numCapturedTraces > 0;
                            bool mayFetchBinningData = binningChunksInfo.Any();

                            while (CanContinueCapture && (mayFetchCapturedData || mayFetchBinningData))
                            {
                                // Get the new scope counter and current cycle 
                                if (mayFetchCapturedData)
                                {
                                    // newIndex receives the cycle count, or -1 without cycle
                                    // support. Example of the adjustment below: with oldIndex 3
                                    // and 250 samples per trace, a poll reporting counter 250 and
                                    // cycle 4 is kept on cycle 3, so the last samples land there.
                                    int newCounter = GetCurrentScopePos(_context, out newIndex);

                                    // A completed cycle may already report the next cycle count;
                                    // keep treating it as the current cycle.
                                    if (_supportsCycle && newCounter == samplesPerTrace
                                        && newIndex == oldIndex + 1)
                                        newIndex = oldIndex;

                                    // Multi-trigger mode decides whether a new cycle has begun and
                                    // moves the traces to it before fetching.
                                    if (IsMultiTriggerMode)
                                    {
                                        // Detect the start of a new capture cycle.
                                        bool isTimeToUpdate = false;

                                        if (IsProgramTriggering)
                                        {
                                            // Triggered by the controller program: a new cycle shows as a
                                            // higher cycle count or as a counter that went back.
                                            if ((_supportsCycle && newIndex > oldIndex) || (oldCounter > newCounter))
                                            {
                                                // Reset so the whole new cycle is fetched from
                                                // position 0.
                                                oldCounter = 0;
                                                isTimeToUpdate = true;
                                            }
                                        }
                                        else
                                        { // For freerun triggering.
                                            // A new cycle shows as a higher cycle count or as a reset counter.
                                            if ((_supportsCycle && newIndex > oldIndex) || oldCounter == 0)
                                                isTimeToUpdate = true;
                                        }

                                        // In free run, oldCounter is 0 at the start and after each
                                        // retrigger, so each cycle is opened once.
                                        if (isTimeToUpdate)
                                        {
                                            // Without cycle support, the index is counted locally
                                            // and the previous samples move to history instead of
                                            // to a cycle slot.
                                            if (_supportsCycle)
                                                oldIndex = newIndex;
                                            else
                                                oldIndex++;
                                            for (int itrace = 0; itrace < numCapturedTraces; itrace++)
                                            {
                                                TraceInfo ti = capturedTraces[itrace];
                                                ScopeView.ScopeTrace st = ti.Trace;
                                                bool isFrozenTrace = IsTraceFrozen(ti);
                                                if (!isFrozenTrace)
                                                {
                                                    if (_supportsCycle)
                                                        st.CurrentCycle = newIndex;
                                                    else
                                                        ti.Trace.PushValuesToHistory();
                                                }
                                            }
                                        }
                                    }

                                    // Fetch the samples captured since the last poll.
                                    if (newCounter > oldCounter)
                                    {
                                        // Every non-frozen captured trace is set to read positions
                                        // oldCounter up to newCounter; for 40 to 100, that is 60
                                        // samples written from index 40.
                                        for (int itrace = 0; itrace < numCapturedTraces; itrace++)
                                        {
                                            TraceInfo ti = capturedTraces[itrace];
                                            bool isFrozenTrace = IsTraceFrozen(ti);
                                            if (!isFrozenTrace)
                                            {
                                                ScopeView.ScopeTrace st = ti.Trace;

                                                if (!isFrozenTrace)
                                                {
                                                    if (_supportsCycle)
                                                        st.CurrentCycle = oldIndex;
                                                    // A trace whose block size or rate differs, such as
                                                    // one that was frozen when the capture started and
                                                    // kept its old settings, is reset to the capture
                                                    // values and cleared before new samples go in.
                                                    if (st.SamplesPerBlock != samplesPerTrace || st.SamplesPerSecond != samplesPerSecond)
                                                    {
                                                        st.SamplesPerBlock = samplesPerTrace;
                                                        st.SamplesPerSecond = samplesPerSecond;
                                                        st.Clear(false);
                                                    }

                                                }

                                                capturedChunksInfo[itrace].Init(oldCounter, newCounter - oldCounter);
                                            }
                                        }

                                        // Fetches one chunk per trace in turn until all are done,
                                        // so traces fill evenly; the stop check inside lets a stop
                                        // take effect between chunks.
                                        while (CanContinueCapture && capturedChunksInfo.Any(cc => cc._remainingCount > 0))
                                        {
                                            foreach (ChunkInfo ci in capturedChunksInfo)
                                            {
                                                if (!CanContinueCapture) break;
                                                ProcessChunk(ci);
                                            }
                                        }

                                        oldCounter = newCounter;
                                    }

                                    // A full trace ends the cycle: free run resets the counter and
                                    // retriggers, program triggering waits for the controller, and
                                    // single-shot mode stops fetching captured data.
                                    if (newCounter >= samplesPerTrace)
                                    {
                                        // Start next capture cycle
                                        if (IsMultiTriggerMode)
                                        {
                                            if (!IsProgramTriggering)
                                            {
                                                oldCounter = 0;
                                                StartManualTriggering();
                                            }
                                        }
                                        else
                                            // Single shot capture mode ends the capture loop after the first capture.
                                            mayFetchCapturedData = false;
                                    }
                                }

                                // Binning blocks are fetched one chunk per trace per pass, between
                                // polls for captured data.
                                mayFetchBinningData = binningChunksInfo.Any(tc => tc._remainingCount > 0);
                                if (mayFetchBinningData)
                                {
                                    // Must not forget to check cancel inside the foreach loop.
                                    foreach (ChunkInfo ci in binningChunksInfo)
                                    {
                                        if (!CanContinueCapture) break;
                                        ProcessChunk(ci);
                                    }
                                }
                            }// Cancel and exit capture cycle
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged, then shown on the UI thread because this code
                            // runs on the capture thread; BeginInvoke does not wait for the
                            // message box to close.
                            if (_displayErrorMessages)
                            {
                                Logger.LogMessage(LogMessageType.Error, ex.Message);
                                _control.Dispatcher.BeginInvoke(new Action(delegate()
                                {
                                    MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(_control), Localizable.StrOscilloscope, ex.Message);
                                }));
                            }
                        }
                        finally
                        {
                            // Runs whether the pass ended normally, by a stop request or by an
                            // exception.
                            if (isScopeDefined)
                                SCOPE.ExecuteOff(Controller.CommandQueue, _context);
                            // Resetting IsTriggering re-enables the editing commands once
                            // CanExecute is re-queried.
                            if (IsTriggering)
                            {
                                IsTriggering = false;
                                _control.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)CommandManager.InvalidateRequerySuggested);
                            }

                            // Also reached through the continue statement above, so every request
                            // gets an answer.
                            _eventActivated.Set();
                        }
                    }
                }
                catch (ThreadAbortException)    // We don't need a ThreadAbortException exception here because it will be rethrown automatically
                {
                }
                catch (Exception ex)
                {
                    // Any other failure ends the thread; a new thread starts only on the next
                    // OnWakeUp.
                    Logger.LogMessage(LogMessageType.Error, "Asynchronous capture procedure failed: " + ex.Message);
                }
            }

            /// <summary>
            /// True while a capture is requested and the tool has not been cancelled.
            /// </summary>
            private bool CanContinueCapture { get { return (_continueCapture && !_context.Cancel); } }

            /// <summary>
            /// Reads the frozen state from the trace's lead trace, the same place visibility is
            /// read from elsewhere.
            /// </summary>
            private bool IsTraceFrozen(TraceInfo trace)
            {
                return trace.Trace.LeadTrace.IsFrozen;
            }

            /// <summary>
            /// Returns the scope position and sets newCycle to the cycle count when supported, or
            /// to -1 otherwise; a communication failure and an unparsable value both throw.
            /// </summary>
            private int GetCurrentScopePos(ICommunicationsContext context, out int newCycle)
            {
                newCycle = -1;
                if (_supportsCycle)
                {
                    if (!SystemVariable.ExecuteGet(Controller.CommandQueue, _infos, null, 0, context))
                        throw new ApplicationException(Localizable.MsgFailedPollingForNewValues);

                    if (!int.TryParse(_infoSCOPE_CYCLE_COUNT.value, out newCycle))
                        throw new ApplicationException(Localizable.StrPollingForNewValuesReturnedBadResult);
                }
                else
                {
                    if (!SystemVariable.ExecuteGet(Controller.CommandQueue, _infoSCOPE_POS, null, 0, context))
                        throw new ApplicationException(Localizable.MsgFailedPollingForNewValues);
                }

                int newIndex;
                if (!int.TryParse(_infoSCOPE_POS.value, out newIndex))
                    throw new ApplicationException(Localizable.StrPollingForNewValuesReturnedBadResult);

                return newIndex;
            }

            /// <summary>
            /// Repeats TRIGGER while the controller returns a non-zero status and stops when Cancel
            /// is set; a failed command throws.
            /// </summary>
            private void StartManualTriggering()
            {
                if (!IsProgramTriggering)
                {
                    // Start the next capture with the survailance of SCOPE_POS and SCOPE_CYCLE_COUNT.
                    int status;
                    do
                    {
                        if (!Jalvador.CommunicationsLibrary.TRIGGER.Execute(Controller.CommandQueue, out status, _context))
                            throw new ApplicationException(Localizable.StrFailedToTriggerTheController);
                    } while (status != 0 && !_context.Cancel);
                }
            }

            /// <summary>
            /// Fetches the next chunk of the given range; returns false when nothing remained to process.
            /// </summary>
            private bool ProcessChunk(ChunkInfo chunkInfo)
            {
                // Reads the smaller of the remaining count and MaxChunkSize, hands the values to
                // the trace, stores them at the write position and then advances the ChunkInfo;
                // with 10 remaining and a size of 8, it reads 8 now and 2 on the next call.
                var ti = chunkInfo._traceInfo;
                var readAddresss = chunkInfo._nextReadAddress;
                var writeAddress = chunkInfo._nextWriteAddress;
                var remainingCount = chunkInfo._remainingCount;
                var step = chunkInfo._step;

                if (remainingCount <= 0)
                    return false;

                int maxCount = _maxChunkSize;
                // The shared buffer is resized to the current MaxChunkSize on every call, so a
                // changed setting takes effect on the next chunk.
                System.Array.Resize(ref _chunk, maxCount);
                int count = Math.Min(remainingCount, maxCount);

                int firstAddress = readAddresss;
                int lastAddress = firstAddress + count - 1;

                int tmp;
                GetCurrentScopePos(_context, out tmp);

                if (step == 1)  // Then the samples are stored in sequentially numbered table elements.
                {
                    if (!TABLEVALUES.Execute(Controller.CommandQueue, new TABLEVALUES.Range_t(firstAddress, lastAddress), _chunk, _context))
                        throw new ApplicationException(Localizable.StrFetchingTableDataFailed);
                }
                else    // Use actual offsets.
                {
                    // Strided read: count values starting at readAddresss, each step entries
                    // apart.
                    if (!Jalvador.CommunicationsLibrary.TABLE.ExecuteGet(Controller.CommandQueue, new Jalvador.CommunicationsLibrary.TABLE.RangeGet_t(readAddresss, count, step, -1), _chunk, _context))
                        throw new ApplicationException(Localizable.StrFetchingTableDataFailed);
                }

                ti.ProcessData(_chunk);

                // Stores count values in the trace starting at writeAddress, which is a sample
                // index within the trace, not a table address.
                ti.Trace.SetRange(_chunk, writeAddress, count);

                // The read position advances by count * step table entries and the write position
                // by count samples; with step 3 and count 8, that is 24 and 8.
                chunkInfo._nextReadAddress += count * step;
                chunkInfo._nextWriteAddress += count;
                chunkInfo._remainingCount -= count;
                return true;
            }

            /// <summary>
            /// Tracks progress through one trace's table region: a fixed start and step, plus
            /// moving read and write positions and the count still to read.
            /// </summary>
            private class ChunkInfo
            {
                public readonly TraceInfo _traceInfo;
                public readonly int _tableStartAddress;
                public readonly int _step;

                public int _nextReadAddress;
                public int _nextWriteAddress;
                public int _remainingCount;

                public ChunkInfo(TraceInfo traceInfo, int tableStartAddress, int step)
                {
                    _traceInfo = traceInfo;
                    _tableStartAddress = tableStartAddress;
                    _step = step;
                }

                /// <summary>
                /// Places the reader offset samples into the region; start 1000, offset 40 and step
                /// 1 read from 1040 and write at sample 40.
                /// </summary>
                public void Init(int offset, int count)
                {
                    _nextReadAddress = _tableStartAddress + offset * _step;
                    _nextWriteAddress = offset;
                    _remainingCount = count;
                }
            }

            /// <summary>
            /// Ranks run from 3 for stop actions down to 0 for the end of capture; fetching samples
            /// and periodic updates share rank 2.
            /// </summary>
            enum Priorities
            {
                StopActions = 3,
                FetchSamples = 2,
                PeriodicUpdate = 2,
                FetchBlocks = 1,
                EndOfCapture = 0,
            } ;
            #endregion

            #region Toolsuite serialization

            /// <summary>
            /// Does nothing while capturing. FromXML gets an element with no children, so every
            /// Element lookup in it returns null and its fallback branches run.
            /// </summary>
            internal void ResetAllSettings()
            {
                if (IsTriggering) return;

                FromXML(new System.Xml.Linq.XElement(_keyScopeSettings));
            }

            /// <summary>
            /// The root uses the ScopeSettings name, so an exported file has the same shape as the
            /// data FromXML reads.
            /// </summary>
            internal void ExportSettingsToFile(string fileName)
            {
                XElement xeXscp = new XElement(_keyScopeSettings);
                ToXml(xeXscp);
                xeXscp.Save(fileName);
            }

            internal void ImportSettingsFromFile(string fileName)
            {
                if (IsTriggering) return;

                XElement xeXscp;
                // DTDs are prohibited and no resolver is set, so a file that declares a DTD fails
                // to load and the exception passes to the caller.
                var readerSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = System.Xml.XmlReader.Create(fileName, readerSettings))
                    xeXscp = XElement.Load(reader);
                FromXML(xeXscp);
            }
            #endregion

            /// <summary>
            /// Entering XY mode copies each even trace's state to the next odd trace, pairing 0
            /// with 1 and 2 with 3; with five traces, trace 4 has no partner.
            /// </summary>
            internal void OnXYChanged(bool isXY)
            {
                if (isXY)
                {
                    for (int i = 1; i < _traceInfos.Count; i += 2)
                    {
                        TraceInfo ti0 = _traceInfos[i - 1];
                        TraceInfo ti1 = _traceInfos[i];
                        ti1.State = ti0.State;
                    }
                }
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// File extensions for single trace files and for settings files, also used in the dialog
        /// filters.
        /// </summary>
        private const string _extTraceFile = "mpv3ot";
        private const string _extSettingsFile = "mpv3os";
        private static readonly Type _myType = typeof(OscilloscopeControl);
        private static readonly string _filterTraceFiles = Localizable.StrOscilloscopeTraceFiles;
        private static readonly string _filterSettingsFiles = Localizable.CmdOscilloscopeSettingsFiles;

        private readonly MyTool _tool;

        /// <summary>
        /// Default window size of 640 by 480, with manual sizing.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 640, fheight = 480 };

        private static ToolFactory<OscilloscopeControl> _factory = new ToolFactory<OscilloscopeControl>(_defaultPosition);
        /// <summary>
        /// The static constructor's UIFactory entries take the menu item and toolbar button from
        /// this dictionary.
        /// </summary>
        private static ResourceDictionary _staticResources = new ResourceDictionary() { Source = new Uri("/OscilloscopeTool.MPV3PlugIn;component/OscilloscopeResourceDictionary.xaml", UriKind.RelativeOrAbsolute) };

        private readonly LogarithmicScaleHelper _timeScaleHelper;

        /// <summary>
        /// Cursor channel selection and capture configuration carry localized text; the other
        /// commands are plain routed commands.
        /// </summary>
        public static readonly RoutedUICommand Cmd_CursorSelectChannel = new RoutedUICommand(Localizable.CmdSelectChannel, "CursorSelectChannel", _myType);
        public static readonly RoutedUICommand Cmd_CaptureConfig = new RoutedUICommand(Localizable.CmdConfigureCapture, "CaptureConfig", _myType);

        public static readonly RoutedCommand Cmd_AddNewTrace = new RoutedCommand("AddNewTrace", _myType);
        public static readonly RoutedCommand Cmd_SaveTrace = new RoutedCommand("SaveTrace", _myType);
        public static readonly RoutedCommand Cmd_LoadTrace = new RoutedCommand("LoadTrace", _myType);
        public static readonly RoutedCommand Cmd_ResetTrace = new RoutedCommand("ResetTrace", _myType);
        public static readonly RoutedCommand Cmd_RemoveTrace = new RoutedCommand("RemoveTrace", _myType);
        public static readonly RoutedCommand Cmd_ExportTraces = new RoutedCommand("ExportTraces", _myType);

        public static readonly RoutedCommand Cmd_ExportSettings = new RoutedCommand("ExportSettings", _myType);
        public static readonly RoutedCommand Cmd_ImportSettings = new RoutedCommand("ImportSettings", _myType);
        public static readonly RoutedCommand Cmd_ResetSettings = new RoutedCommand("ResetSettings", _myType);
        
        /// <summary>
        /// The named ScopeView element from the XAML.
        /// </summary>
        public ScopeView ScopeView { get { return __ScopeView; } }

        /// <summary>
        /// Registers factories that hand the oscilloscope menu item and toolbar button from the
        /// resource dictionary to the main window.
        /// </summary>
        static OscilloscopeControl()
        {
            _factory.UIFactory["MainWindow.Menu.Tools"] = () => 
            {
                return _staticResources["miOscilloscope"];
            }; 
            _factory.UIFactory["MainWindow.ToolBar"] = () => 
            {
                return _staticResources["btnOscilloscope"];
            };
        }

        /// <summary>
        /// Creates the tool model, loads the XAML, keeps the size of the recent parameter list in
        /// step with the viewer setting, forwards XY mode changes to the tool and binds the tool as
        /// DataContext.
        /// </summary>
        public OscilloscopeControl()
        {
            _tool = new MyTool(this);
            // Time scale steps are based on the servo period, scaled by 1E-6 as in CaptureProc.
            _timeScaleHelper = new LogarithmicScaleHelper(_tool.Controller.SysVars.ServoPeriod * 1E-6, 20);

            InitializeComponent();

            ViewerSettings viewerSettings = __ScopeView.Settings;
            _tool.ParamsInfos.Root.MaxRecent = viewerSettings.NumRecentParamNames;
            viewerSettings.PropertyChanged += (o, e) =>
            {
                switch (e.PropertyName)
                {
                    case "NumRecentParamNames":
                        _tool.ParamsInfos.Root.MaxRecent = viewerSettings.NumRecentParamNames;
                        break;
                }
            };

            __ScopeView.PropertyChanged += (o, e) =>
            {
                switch (e.PropertyName)
                {
                    case "IsXY":
                        _tool.OnXYChanged(__ScopeView.IsXY);
                        break;
                }
            };
            // Applies the stored viewer settings to the view after the change handlers are
            // attached.
            __ScopeView.InitFromScopeSettings();

            DataContext = _tool;
        }
        #endregion

        /// <summary>
        /// Sets the chosen state on the menu's trace. In XY mode, the partner trace's index is
        /// found by flipping the lowest bit, so 0 and 1 swap and 5 maps to 4; a partner index
        /// beyond the list is skipped.
        /// </summary>
        private void TraceState_Click(object sender, RoutedEventArgs e)
        {
            var mi = e.OriginalSource as MenuItem;
            if (mi == null || !(mi.DataContext is TraceInfo) || !(mi.Tag is TraceState))
                return;

            var ti = (TraceInfo)mi.DataContext;
            var state = (TraceState)mi.Tag;
            ti.State = state;
            if (__ScopeView.IsXY)
            {
                int index = ti.Trace.Index ^ 1;
                if (index < _tool.TraceInfos.Count)
                {
                    TraceInfo ti1 = _tool.TraceInfos[index];
                    ti1.State = state;
                }
            }
        }

        /// <summary>
        /// Handles two menu shapes: a channel item bound to a CursorInfo with the trace index as
        /// CommandParameter, or a trace item bound to a TraceInfo inside a parent item bound to the
        /// CursorInfo.
        /// </summary>
        private void Cmd_CursorSelectChannelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var item = e.OriginalSource as MenuItem;
            CursorInfo ci = (item == null) ? null : item.DataContext as CursorInfo;
            TraceInfo ti = (item == null) ? null : item.DataContext as TraceInfo;
            if (ci == null && ti == null)
                return;

            int tci = -1;

            if (ci != null)
            {
                if (item.CommandParameter is int)
                    tci = (int)item.CommandParameter;
            }
            else
            {
                var parMenuItem = ItemsControl.ItemsControlFromItemContainer(item) as MenuItem;
                ci = (parMenuItem == null) ? null : parMenuItem.DataContext as CursorInfo;
                tci = ti.Trace.Index;
            }

            bool ok = ci != null && tci >= 0;
            if (!ok)
                return;

            if (ci.Cursor.TraceIndex != tci)
                ci.Cursor.TraceIndex = tci;
            // A hidden cursor is shown again at its default position when it is assigned to a
            // channel.
            if (!ci.Cursor.IsVisible)
            {
                ci.Cursor.IsVisible = true;
                ci.Cursor.Position = ci.DefaultPosition;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Repeats the lookup from the Executed handler to check and bold the item for the cursor's
        /// current trace; e.Handled stays unset when the item carries neither model.
        /// </summary>
        private void Cmd_CursorSelectChannelCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var item = e.OriginalSource as MenuItem;
            CursorInfo ci = (item == null) ? null : item.DataContext as CursorInfo;
            TraceInfo ti = (item == null) ? null : item.DataContext as TraceInfo;
            if (ci == null && ti == null)
                return;

            int tci = -1;

            if (ci != null)
            {
                if (item.CommandParameter is int)
                    tci = (int)item.CommandParameter;
            }
            else
            {
                var parMenuItem = ItemsControl.ItemsControlFromItemContainer(item) as MenuItem;
                ci = (parMenuItem == null) ? null : parMenuItem.DataContext as CursorInfo;
                tci = ti.Trace.Index;
            }

            bool ok = ci != null && tci >= 0;
            item.IsChecked = ok && ci.Cursor.TraceIndex == tci;
            item.FontWeight = item.IsChecked ? FontWeights.Bold : FontWeights.Normal;
            e.CanExecute = ok;
            e.Handled = true;
        }

        /// <summary>
        /// The first cursor gets a default of 0.2 without moving. Later cursors are placed at
        /// (index + 1) times cursor 0's default, which also becomes their own default; index 4 with
        /// 0.2 gives 1.0.
        /// </summary>
        private void CursorAddNew_Click(object sender, RoutedEventArgs e)
        {
            CursorInfo ci = _tool.AddNewCursor();
            ScopeView.ScopeCursor sc = ci.Cursor;
            int index = sc.Index;
            ci.DefaultPosition = (index <= 0) ? 0.2 : sc.Position = (index + 1) * _tool.CursorInfos[0].DefaultPosition;
        }

        private void CursorReset_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            CursorInfo ci = (fe == null) ? null : fe.DataContext as CursorInfo;
            if (ci == null)
                return;

            ci.Cursor.Position = ci.DefaultPosition;
        }

        private void CursorRemove_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            CursorInfo ci = (fe == null) ? null : fe.DataContext as CursorInfo;
            if (ci == null)
                return;

            // Cursor.Index is used as the list position, under the same rule as RemoveCursor.
            _tool.RemoveCursor(ci.Cursor.Index);

            e.Handled = true;
        }

        private void CursorCenterInView_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            CursorInfo ci = (fe == null) ? null : fe.DataContext as CursorInfo;
            if (ci == null)
                return;

            ci.Cursor.CenterInView();
        }

        private void CursorGoTo_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            CursorInfo ci = (fe == null) ? null : fe.DataContext as CursorInfo;
            if (ci == null)
                return;

            ci.Cursor.EnsureVisible();
        }

        /// <summary>
        /// The time scale steps up or down through the logarithmic helper; CanExecute disables each
        /// direction at its limit.
        /// </summary>
        private void IncreaseTimeScale_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ScopeView.TimePerDivision = _timeScaleHelper.Increase(ScopeView.TimePerDivision);
            e.Handled = true;
        }

        private void IncreaseTimeScale_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ScopeView.TimePerDivision < _timeScaleHelper.Max;
            e.Handled = true;
        }

        private void DecreaseTimeScale_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ScopeView.TimePerDivision = _timeScaleHelper.Decrease(ScopeView.TimePerDivision);
            e.Handled = true;
        }

        private void DecreaseTimeScale_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ScopeView.TimePerDivision > _timeScaleHelper.Min;
            e.Handled = true;
        }

        /// <summary>
        /// The trace comes from the sender's DataContext, not from the original source.
        /// </summary>
        private void IncreaseRangeY_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TraceInfo ti = GetTraceInfo(sender);
            if (ti == null)
                return;

            ti.Trace.Range = ScopeView.RangeScaleHelper.Increase(ti.Trace.Range);
            e.Handled = true;
        }

        private void IncreaseRangeY_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            TraceInfo ti = GetTraceInfo(sender);
            if (ti == null)
                return;

            e.CanExecute = ti.Trace.Range < ScopeView.RangeScaleHelper.Max;
            e.Handled = true;
        }

        private void DecreaseRangeY_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TraceInfo ti = GetTraceInfo(sender);
            if (ti == null)
                return;

            ti.Trace.Range = ScopeView.RangeScaleHelper.Decrease(ti.Trace.Range);
            e.Handled = true;
        }

        private void DecreaseRangeY_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            TraceInfo ti = GetTraceInfo(sender);
            if (ti == null)
                return;

            e.CanExecute = ti.Trace.Range > ScopeView.RangeScaleHelper.Min;
            e.Handled = true;
        }

        private void IncreasePositionY_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TraceInfo ti = GetTraceInfo(sender);
            if (ti == null)
                return;
            // Moves by Range / (10 * GridCountY), so range 10 with 8 divisions moves by 0.125; the
            // result is then rounded by Round.
            double v = ti.Trace.Offset + ti.Trace.Range / (10 * ScopeView.GridCountY);
            ti.Trace.Offset = Round(v, 3);
            e.Handled = true;
        }

        private void DecreasePositionY_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TraceInfo ti = GetTraceInfo(sender);
            if (ti == null)
                return;
            // Moves by the same step in the opposite direction.
            double v = ti.Trace.Offset - ti.Trace.Range / (10 * ScopeView.GridCountY);
            ti.Trace.Offset = Round(v, 3);
            e.Handled = true;
        }

        private void ClearPositionY_Click(object sender, RoutedEventArgs e)
        {
            TraceInfo ti = GetTraceInfo(sender);
            if (ti == null)
                return;
            ti.Trace.Offset = 0;
            e.Handled = true;
        }

        /// <summary>
        /// Rounds to numDigits digits past the leading power of ten: 12.3456 with 3 gives order 1,
        /// multiplier 100 and 12.35, while 0.123456 gives order 0 and 0.123. Values below
        /// double.Epsilon in magnitude, infinities and NaN are returned unchanged.
        /// </summary>
        private static double Round(double value, int numDigits)
        {
            if (Math.Abs(value) < double.Epsilon || double.IsInfinity(value) || double.IsNaN(value))
                return value;
            int order = (int)Math.Log10(Math.Abs(value));
            double mul = Math.Pow(10, (numDigits - order));
            double val = (value * mul) + 0.5;
            return Math.Floor(val) / mul;
        }
        
        /// <summary>
        /// Returns null unless the sender is a FrameworkElement whose DataContext is a TraceInfo.
        /// </summary>
        private TraceInfo GetTraceInfo(object sender)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null)
                return null;
            return fe.DataContext as TraceInfo;
        }

        /// <summary>
        /// Refreshes the table layout, then edits a clone in the dialog; only OK copies the clone
        /// back, updates the catalogue's block count and applies the display scaling to the view.
        /// </summary>
        private void Cmd_CaptureConfig_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            _tool.UpdateSamplesRange();
            
            var clone = new ScopeTableInfo();
            clone.Set(_tool.TableInfo);

            bool? result = new OscilloscopeConfiguration(clone) { Owner = Window.GetWindow(this) }.ShowDialog();
            if (result.GetValueOrDefault() && result.HasValue)
            {
                _tool.TableInfo.Set(clone);
                _tool.ParamsInfos.CIR.UpdateBlockValues(clone.BlockDataRanges.Count);

                __ScopeView.PointsPerDivision = clone.PointsPerDivision;
                __ScopeView.FitToDisplay = clone.FitToDisplay;
            }
        }

        private void Cmd_CaptureConfig_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = !_tool.IsTriggering;
        }

        /// <summary>
        /// Starts or stops the capture and blocks the UI thread until the capture thread answers.
        /// </summary>
        private void IsTriggering_Click(object sender, RoutedEventArgs e)
        {
            _tool.ToggleCapture();
        }

        /// <summary>
        /// Adding is refused while capturing, matching CanExecute.
        /// </summary>
        private void Cmd_AddNewTrace_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_tool.IsTriggering)
                return;

            _tool.AddNewTrace();
        }

        private void Cmd_AddNewTrace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_tool.IsTriggering;
            e.Handled = true;
        }

        /// <summary>
        /// Saves the trace of the element that raised the command; errors are shown in a message
        /// box instead of propagating.
        /// </summary>
        private void Cmd_SaveTrace_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            TraceInfo ti = (fe == null) ? null : fe.DataContext as TraceInfo;

            FileSaveDialog fdlg = new FileSaveDialog(_extTraceFile);
            fdlg.Filter = _filterTraceFiles + "|*." + _extTraceFile;
            fdlg.DefaultExt = _extTraceFile;
            bool? result = fdlg.ShowDialog(this);
            if (result.GetValueOrDefault() && result.HasValue)
            {
                try
                {
                    ti.SaveTrace(fdlg.FileName);
                }
                catch (Exception ex)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), Localizable.StrErrorSavingTrace, ex.Message);
                }
            }
        }

        private void Cmd_SaveTrace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteIfTraceInfoAndNotTriggering(e.OriginalSource);
            e.Handled = true;
        }

        /// <summary>
        /// Loads a trace file into the trace the same way.
        /// </summary>
        private void Cmd_LoadTrace_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            TraceInfo ti = (fe == null) ? null : fe.DataContext as TraceInfo;

            FileOpenDialog fdlg = new FileOpenDialog(_extTraceFile);
            fdlg.Filter = _filterTraceFiles + "|*." + _extTraceFile;
            fdlg.DefaultExt = _extTraceFile;
            bool? result = fdlg.ShowDialog(this);
            if (result.GetValueOrDefault() && result.HasValue)
            {
                try
                {
                    ti.LoadTrace(fdlg.FileName);
                }
                catch (Exception ex)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), Localizable.StrErrorLoadingTrace, ex.Message);
                }
            }
        }

        private void Cmd_LoadTrace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteIfTraceInfoAndNotTriggering(e.OriginalSource);
            e.Handled = true;
        }

        /// <summary>
        /// Resets the source trace only when no capture is running; the event is marked handled
        /// either way.
        /// </summary>
        private void Cmd_ResetTrace_Executed(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            TraceInfo ti = (fe == null) ? null : fe.DataContext as TraceInfo;
            if (ti != null && !_tool.IsTriggering)
                ti.ResetTrace(true);
            e.Handled = true;
        }

        private void Cmd_ResetTrace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteIfTraceInfoAndNotTriggering(e.OriginalSource);
            e.Handled = true;
        }

        private void Cmd_RemoveTrace_Executed(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            TraceInfo ti = (fe == null) ? null : fe.DataContext as TraceInfo;
            // Trace.Index is used as the list position for RemoveTrace.
            if (ti != null && !_tool.IsTriggering)
                _tool.RemoveTrace(ti.Trace.Index);
            e.Handled = true;
        }

        private void Cmd_RemoveTrace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteIfTraceInfoAndNotTriggering(e.OriginalSource);
            e.Handled = true;
        }

        /// <summary>
        /// Opens the export window only when at least one trace has valid points, the same test
        /// CanExecute uses.
        /// </summary>
        private void Cmd_ExportTraces_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_tool.IsTriggering || !_tool.TraceInfos.Any(ti => ti != null && ti.Trace != null && ti.Trace.HasValidPoints))
                return;

            new ExportTracesWindow(_tool.TraceInfos) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void Cmd_ExportTraces_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_tool.IsTriggering && _tool.TraceInfos.Any(ti => ti != null && ti.Trace != null && ti.Trace.HasValidPoints);
            e.Handled = true;
        }

        /// <summary>
        /// Shared CanExecute test: the original source must carry a TraceInfo and no capture may be
        /// running.
        /// </summary>
        private bool CanExecuteIfTraceInfoAndNotTriggering(object obj)
        {
            FrameworkElement fe = obj as FrameworkElement;
            TraceInfo ti = (fe == null) ? null : fe.DataContext as TraceInfo;
            return ti != null && !_tool.IsTriggering;
        }

        private void CopyViewToClipboard_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            ScopeView.CopyToClipboard();
        }

        private void ViewerConfig_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // The dialog edits its own view settings, which are copied into this view only on OK.
            ViewerConfiguration dlg = new ViewerConfiguration(__ScopeView.Settings);
            dlg.Owner = Window.GetWindow(this);
            bool? result = dlg.ShowDialog();
            if (result.GetValueOrDefault() && result.HasValue)
            {
                __ScopeView.Settings.ValueAssign(dlg.__ScopeView.Settings);
            }
        }

        /// <summary>
        /// The menu item's Tag holds the ContextMenu, whose PlacementTarget is bound to the trace
        /// that receives the parameter name; the name is also added to the recent list.
        /// </summary>
        private void OnParamSelected(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            MenuItem mi = e.OriginalSource as MenuItem;
            ParamsInfos.TreeParamItem ti = (mi == null) ? null : mi.DataContext as ParamsInfos.TreeParamItem;
            var paramName = (ti == null) ? null : ti.Name;
            if (paramName != null)
            {
                ContextMenu cm = mi.Tag as ContextMenu;
                FrameworkElement fe = (cm == null) ? null : cm.PlacementTarget as FrameworkElement;
                if (cm != null && fe != null)
                {
                    TraceInfo traceInfo = fe.DataContext as TraceInfo;
                    if (traceInfo != null)
                    {
                        traceInfo.ParamName = paramName;                            
                        traceInfo.ParamsInfos.AddToRecent(paramName);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps items 0 to n-1 as channel items ahead of the first separator: missing ones are
        /// inserted with i as their parameter, and extra ones before the separator are removed.
        /// With [Ch0, separator] and 3 traces, Ch1 and Ch2 are inserted; going back to 1 trace
        /// removes them.
        /// </summary>
        internal void UpdateCursorContextMenu()
        {
            ContextMenu cm = FindResource("CursorContextMenu") as ContextMenu;
            if (cm == null)
                return;

            // Keep one channel menu item per trace ahead of the separator.
            int i;
            int n = _tool.TraceInfos.Count;
            for (i = 0; i < n; i++)
            {
                MenuItem item;
                if (cm.Items[i] is Separator)
                {
                    item = new MenuItem();
                    item.Header = string.Format(Localizable.mhChannel_0_, i);
                    item.Command = Cmd_CursorSelectChannel;
                    item.CommandParameter = i;
                    cm.Items.Insert(i, item);
                }
            }
            while (!(cm.Items[i] is Separator) && i < cm.Items.Count)
                cm.Items.RemoveAt(i);
        }

        /// <summary>
        /// Writes the current settings to a chosen file; refused while capturing.
        /// </summary>
        private void Cmd_ExportSettings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_tool.IsTriggering)
                return; // The capture must be disabled before saving the settings.

            FileSaveDialog fdlg = new FileSaveDialog(_extSettingsFile);
            fdlg.Filter = _filterSettingsFiles + "|*." + _extSettingsFile;
            fdlg.DefaultExt = _extSettingsFile;
            bool? result = fdlg.ShowDialog(this);
            if (result.GetValueOrDefault() && result.HasValue)
            {
                try
                {
                    _tool.ExportSettingsToFile(fdlg.FileName);
                }
                catch (Exception ex)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), "Error exporting oscilloscope settings", ex.Message);
                }
            }
        }

        private void Cmd_ExportSettings_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_tool.IsTriggering;
            e.Handled = true;
        }

        /// <summary>
        /// On any import error, the settings are reset to their defaults before the message is
        /// shown.
        /// </summary>
        private void Cmd_ImportSettings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_tool.IsTriggering)
                return;

            FileOpenDialog fdlg = new FileOpenDialog(_extSettingsFile);
            fdlg.Filter = _filterSettingsFiles + "|*." + _extSettingsFile;
            fdlg.DefaultExt = _extSettingsFile;
            bool? result = fdlg.ShowDialog(this);
            if (result.GetValueOrDefault() && result.HasValue)
            {
                try
                {
                    _tool.ImportSettingsFromFile(fdlg.FileName);
                }
                catch (Exception ex)
                {
                    _tool.ResetAllSettings();
                    MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), "Error importing oscilloscope settings", ex.Message);
                }
            }
        }

        private void Cmd_ImportSettings_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_tool.IsTriggering;
            e.Handled = true;
        }

        /// <summary>
        /// Reset is refused while capturing, as ResetAllSettings itself also does.
        /// </summary>
        private void Cmd_ResetSettings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_tool.IsTriggering)
                return;

            _tool.ResetAllSettings();
        }

        private void Cmd_ResetSettings_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_tool.IsTriggering;
            e.Handled = true;
        }
   }
}
