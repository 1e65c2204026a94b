/*
 * Dialog for editing viewer settings against a live preview. The constructor assigns the given
 * settings into the preview ScopeView's own Settings, adds one property-grid row per trace and
 * cursor colour, points the grid at those settings, and fills the preview with flat traces and
 * cursors so colour edits show at once. Each IndexedColorMetadata row reads and writes one element
 * of a colour collection and watches that collection so the row refreshes when it changes. OK only
 * sets DialogResult to true, and Reset resets the preview's settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using System.Collections.ObjectModel;
using Drawing = System.Drawing;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.ComponentModel;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// Interaction logic for ViewerConfiguration.xaml
    /// </summary>
    public partial class ViewerConfiguration : System.Windows.Window
    {
        /// <summary>
        /// A property-grid row for one index of a colour collection. Its Name matches the settings
        /// property that holds the colours, and the descriptor's BaseValue is expected to be that
        /// ObservableCollection.
        /// </summary>
        private class IndexedColorMetadata : PropertyGridDescriptorMetadata
        {
            public bool IsTraceColor { get; set; }
            public int Index { get; set; }

            public IndexedColorMetadata(int index, bool isTraceColor)
            {
                // Starts true so the first collection change queues a refresh; the flag is set back
                // to true when that refresh runs, so later changes queue another.
                _notDeferredNotifyValueChanged = true;
                Index = index;
                IsTraceColor = isTraceColor;
                Type = typeof(Drawing.Color);
                Name = isTraceColor ? "TraceColors" : "CursorColors";
                DisplayName = String.Format(isTraceColor ? Localizable.StrTrace_0_Color : Localizable.StrCursor_0_Color, index);
                Category = isTraceColor ? Localizable.StrTraces : Localizable.StrCursors;
            }

            private ObservableCollection<Drawing.Color> _colors;
            private bool _notDeferredNotifyValueChanged;

            public override PropertyItemDescriptorWithMetadata Descriptor
            {
                get
                {
                    return base.Descriptor;
                }
                set
                {
                    // The old descriptor is read before the base assignment so that the
                    // subscription can be moved from the previous collection to the new one.
                    var d = Descriptor;
                    base.Descriptor = value;
                    if(d == value) return;
                    // This could potentially set it null, just to null again.
                    // minor performance hit at design time
                    var oldColors = _colors;
                    // A BaseValue that is not an ObservableCollection of colours leaves _colors
                    // null, so GetHelper returns null and SetHelper does nothing.
                    _colors = value == null ? null : value.BaseValue as ObservableCollection<Drawing.Color>;
                    if(oldColors != _colors)
                    {
                        if(oldColors != null)
                        {
                            oldColors.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ColorsCollectionCollectionChanged);
                        }
                        if (_colors != null)
                        {
                            _colors.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ColorsCollectionCollectionChanged);
                        }
                    }
                }
            }

            void ColorsCollectionCollectionChanged(Object sender, System.EventArgs args)
            {
                Action deferredAction = null;
                if (_notDeferredNotifyValueChanged)
                {
                    _notDeferredNotifyValueChanged = false;
                    if (deferredAction == null)
                    {
                        deferredAction = () =>
                        {
                            _notDeferredNotifyValueChanged = true;
                            if (Descriptor != null) Descriptor.NotifyValueChanged();
                        };
                    }
                    // BeginInvoke runs the lambda asynchronously, so the handler returns before
                    // the descriptor is notified. Changes that arrive while the flag is false are
                    // dropped, which folds a burst of edits into one NotifyValueChanged.
                    deferredAction.BeginInvoke(null, null);
                }
            }

            public override object GetHelper()
            {
                // An index past the end of the collection shows as no value rather than throwing.
                if (_colors == null || Index >= _colors.Count) return null;
                return _colors[Index];
            }

            public override void SetHelper(object value)
            {
                if (_colors != null && Index < _colors.Count)
                {
                    // Values that are not already a Color go through the shared converter first.
                    // Out-of-range indices are ignored.
                    _colors[Index] = (Drawing.Color)(value is Drawing.Color ? value : ColorCollection._colorConverter.ConvertFrom(value));
                }
            }
        }

        public ViewerConfiguration(ViewerSettings settings)
        {
            InitializeComponent();

            var viewerSettings = __ScopeView.Settings;
            viewerSettings.ValueAssign(settings);
            InitTraceAndCursorColorMetadatas();
            // The grid edits the preview's settings, which the colour entries read by name.
            __PropGrid.Instances = new object[] { viewerSettings };
            InitScopeView( );
            InitTextSizeComboBox();
        }

        private void InitTextSizeComboBox()
        {
            var l = new List<double>();
            // Offers font sizes 6 through 25, twenty entries, through the FontSizeList resource.
            for(int i = 6; i < 26; i++)
            {
                l.Add(i);
            }
            Resources["FontSizeList"] = l;
        }

        private void InitScopeView()
        {
            ScopeView sv = __ScopeView;
            sv.DisplayTextInfo = true;
            // The preview is disabled and fitted to the display with two points per division.
            sv.IsEnabled = false;
            sv.PointsPerDivision = 2;
            sv.FitToDisplay = true;

            ViewerSettings viewerSettings = sv.Settings;
            // tradeColorCount holds the cursor colour count and cursorColorCount holds the trace
            // colour count. The grid gets one column per cursor colour and one row per trace
            // colour, rounded up to an even number: 5 becomes (6>>1)<<1 = 6, and 4 stays 4.
            int tradeColorCount = viewerSettings.CursorColors.Count;
            int cursorColorCount = viewerSettings.TraceColors.Count;

            sv.GridCountX = tradeColorCount;
            sv.GridCountY = ( ( cursorColorCount + 1 ) >> 1 ) << 1; // Round up to even number;

            // Each trace gets 2n+1 zero samples for n cursor colours, which is two samples per
            // column plus one for the right edge.
            double?[] sam = new double?[2 * tradeColorCount + 1];
            for (int i = 0; i < sam.Length; i++)
			{
			    sam[i] = 0.0;
			}

            sv.RemoveTraces();
            for (int i = 0; i < cursorColorCount; i++)
            {
                ScopeView.ScopeTrace trace = sv.AddNewTrace();
                trace.Range = 1.0;
                // The offsets centre the stack of traces on zero: with 3 traces they are -1, 0 and
                // 1, and with 2 they are -0.5 and 0.5.
                trace.Offset = i + (1 - cursorColorCount) / 2.0;
                trace.SamplesPerBlock = sam.Length;
                trace.SetRange(sam, 0, sam.Length);
            }
            
            sv.RemoveCursors();
            for (int i = 0; i < tradeColorCount; i++)
            {
                ScopeView.ScopeCursor c = sv.AddNewCursor();
                // Cursors cycle through the traces by index and sit in the middle of their column.
                // With no trace colours they get no trace.
                if (cursorColorCount > 0)
                {
                    c.Trace = sv.GetTrace(i % cursorColorCount);
                }
                c.Position = i + 0.5;
                c.IsVisible = true;
            }
            sv.UpdateLayout();
        }

        private void InitTraceAndCursorColorMetadatas()
        {
            int defaultTraceCount = -1;
            int defaultCursorCount = -1;

            ViewerSettings settings = __ScopeView.Settings;
            int traceCount = settings.TraceColors.Count;
            int cursorCount = settings.CursorColors.Count;

            // The default counts are -1, so both loops start at 0 and add a row for every colour
            // present.
            for (int i = defaultTraceCount + 1; i < traceCount; i++)
            {
                __PropGrid.MetadataItems.Add(new IndexedColorMetadata(i, true));
            }
            for(int i = defaultCursorCount + 1; i < cursorCount; i++)
            {
                __PropGrid.MetadataItems.Add(new IndexedColorMetadata(i, false));
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Resets the preview's settings, which both the grid and the preview display.
            __ScopeView.Settings.Reset();
        }
    }
}
