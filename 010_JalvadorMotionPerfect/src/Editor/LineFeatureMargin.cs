/*
 * Draws a column of square marker icons beside the editor text, showing bookmark, breakpoint and
 * current-step markers, and reports which line the user clicks. Layout sizes the column from the
 * font, and rendering walks the visible lines and the feature container's entries side by side,
 * handing each match to DrawElement. The margin subscribes to the attached text view's
 * VisualLinesChanged so that scrolling or editing repaints it. Mouse button releases turn the
 * pointer position into a document line and publish it through the LineClicked property change
 * notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Jalvador.MotionPerfect.Editor
{
    public class LineFeatureMargin : AbstractMargin, System.Windows.IWeakEventListener, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// -1 means no line was hit; otherwise it holds the zero-based index that
        /// SetLineClickedProperty computes.
        /// </summary>
        private int _lineClicked = -1;
        /// <summary>
        /// Registers the default style key and loads the four marker images once for all instances;
        /// a failed image load is rethrown, so it surfaces as a type initialization error the first
        /// time the class is used.
        /// </summary>
        static LineFeatureMargin()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(LineFeatureMargin),
                new FrameworkPropertyMetadata(typeof(LineFeatureMargin)));
            try
            {
                // load the images
                _symbolBreakpoint = new BitmapImage(new Uri("pack://application:,,,/MotionPerfectV3;component/Images/Dbg_Breakpoint.png"));
                _symbolBreakpointDisabled = new BitmapImage(new Uri("pack://application:,,,/MotionPerfectV3;component/Images/Dbg_BreakpointDisabled.png"));
                _symbolCurrentPos = new BitmapImage(new Uri("pack://application:,,,/MotionPerfectV3;component/Images/Dbg_CurrentPos.png"));
                _symbolAnchor = new BitmapImage(new Uri("pack://application:,,,/MotionPerfectV3;component/Images/Dbg_Anchor.png"));


            }
            catch (Exception)
            {
                throw;
            }
        }
        private static BitmapImage _symbolBreakpoint;
        private static BitmapImage _symbolBreakpointDisabled;
        private static BitmapImage _symbolCurrentPos;
        private static BitmapImage _symbolAnchor;

        private TextArea _textArea;
        private Typeface _typeface;
        private double _emSize;
        /// <summary>
        /// Supplies the Features sequence that is read on every render; OnRender expects its
        /// entries ordered by ascending Line.
        /// </summary>
        private LineFeatureContainer _lineFeatures;
        public LineFeatureMargin(LineFeatureContainer lineFeatures)
        {
            _lineFeatures = lineFeatures;
        }
        /// <summary>
        /// Consumers listen through PropertyChanged; because the setter ignores an unchanged value,
        /// clicking the same line twice in a row raises only one notification.
        /// </summary>
        public int LineClicked
        {
            get
            {
                return _lineClicked;
            }
            private set
            {
                if (value != _lineClicked)
                {
                    _lineClicked = value;
                    NotifyPropertyChanged("LineClicked");
                }
            }
        }

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The margin's width and height both equal the height of one formatted digit at the
        /// margin's font size, so a column one text line wide is reserved for the icons.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            _typeface = this.CreateTypeface_();
            _emSize = (double)GetValue(TextBlock.FontSizeProperty);
            var ft = TextFormatterFactory_.CreateFormattedText(
                this, "9", _typeface, _emSize,
                GetValue(Control.ForegroundProperty) as Brush);

            return new Size(ft.Height, ft.Height); // square size of image margin
        }

        /// <summary>
        /// Shrinks the line's rectangle to a square whose side is the smaller of the margin width
        /// and the line height, centred on both axes. For example, width 16 with a 20-high line at
        /// top 40 gives a square of 16 at X 0 and Y 42 (50 - 8). The return value tells whether
        /// anything was drawn, but OnRender ignores it.
        /// </summary>
        private bool DrawElement(Rect rectLine, LineFeature lf, DrawingContext dc)
        {
            // Empty line?
            if (rectLine.IsEmpty)
                return false;
            double size = this.ActualWidth;
            double h = rectLine.Height;
            double square = (size > h) ? h : size;
            double halfMarginX = this.ActualWidth / 2.0;
            double trueCenterY = rectLine.Top + rectLine.Height / 2.0;
            rectLine.X = halfMarginX - square / 2;
            rectLine.Width = square;
            rectLine.Y = trueCenterY - square / 2;
            rectLine.Height = square;

            // Icons are drawn in layers: the bookmark first, then one breakpoint icon, then the
            // step arrow on top, so several markers on one line overlap in the same square.
            if (lf.HasDecorator(LineDecorationIndex.Bookmark))
            {
                Rect r = rectLine;
                dc.DrawImage(_symbolAnchor, r);
            }
            // An enabled breakpoint takes precedence, so the disabled icon is drawn only when the
            // enabled decorator is absent.
            if (lf.HasDecorator(LineDecorationIndex.Breakpoint))
            {
                Rect r = rectLine;
                dc.DrawImage(_symbolBreakpoint, r);
            }
            else if (lf.HasDecorator(LineDecorationIndex.BreakpointDisabled))
            {
                Rect r = rectLine;
                dc.DrawImage(_symbolBreakpointDisabled, r);
            }
            if (lf.HasDecorator(LineDecorationIndex.DebugStep))
            {
                Rect r = rectLine;
                dc.DrawImage(_symbolCurrentPos, r);
            }


            return true;
        }


        /// <summary>
        /// Paints the background, then does a merge join of the visible lines and the feature list,
        /// both taken in ascending line order. Whichever side has the lower line number is advanced
        /// until the two match, and drawing stops when either runs out. Only a visual line's first
        /// document line is compared, so a feature on a line folded inside another visual line is
        /// never drawn.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            TextView textView = this.TextView;
            Size renderSize = this.RenderSize;
            if (textView != null && textView.VisualLinesValid && textView.VisualLines.Count > 0)
            {
                Brush bgColor = GetValue(Control.BackgroundProperty) as Brush;
                drawingContext.DrawRectangle(bgColor, null, new Rect(renderSize));

                var vlEnumerator = textView.VisualLines.GetEnumerator();
                var lfEnumerator = _lineFeatures.Features.GetEnumerator();

                // With no visible lines or no features, only the background is painted.
                if (!(vlEnumerator.MoveNext() && lfEnumerator.MoveNext()))
                {
                    return;
                }

                for (; ; )
                {
                    // The feature lies above the current visual line, so the feature is skipped;
                    // in the opposite case the visual line has no feature and is skipped.
                    if ( vlEnumerator.Current.FirstDocumentLine.LineNumber > lfEnumerator.Current.Line)
                    {
                        if ( lfEnumerator.MoveNext())
                        {
                            continue;
                        }
                        return;
                    }
                    else if (vlEnumerator.Current.FirstDocumentLine.LineNumber < lfEnumerator.Current.Line)
                    {
                        if (vlEnumerator.MoveNext())
                        {
                            continue;
                        }
                        return;
                    }
                    else
                    {
                        Rect rc = new Rect(renderSize);
                        // VisualTop is measured from the document's start, so subtracting the
                        // scroll offset gives the position inside the margin.
                        rc.Y = vlEnumerator.Current.VisualTop - textView.VerticalOffset;
                        rc.Height = vlEnumerator.Current.Height;
                        DrawElement(rc, lfEnumerator.Current, drawingContext);
                        // Both sides advance after a match, because each visual line carries at
                        // most one feature entry.
                        if (!(vlEnumerator.MoveNext() && lfEnumerator.MoveNext()))
                        {
                            break;
                        }
                    }
                }
            } // if( textView
        }

        /// <summary>
        /// The old view is detached before the base class switches the TextView property, and the
        /// new view is attached after it, so only the current view's line changes trigger a
        /// repaint. _textArea is fetched from the new view's services because click handling uses
        /// it.
        /// </summary>
        protected override void OnTextViewChanged(TextView oldTextView, TextView newTextView)
        {
            if (oldTextView != null)
            {
                oldTextView.VisualLinesChanged -= TextViewVisualLinesChanged;
            }
            // in this overide Property VIEW gets a new value
            base.OnTextViewChanged(oldTextView, newTextView);
            if (newTextView != null)
            {
                newTextView.VisualLinesChanged += TextViewVisualLinesChanged;
                _textArea =// Reference to enclosing TextArea object
                    newTextView.Services.GetService(typeof(TextArea)) as TextArea;
            }
            else
            {
                _textArea = null;
            }
            this.InvalidateVisual();
        }
        /// <summary>
        /// Returning false reports the weak event as unhandled; subclasses may override this to
        /// handle it.
        /// </summary>
        protected virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            return false;
        }
        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            return this.ReceiveWeakEvent(managerType, sender, e);
        }
        private void TextViewVisualLinesChanged(object sender, EventArgs e)
        {
            this.InvalidateVisual();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Adding the scroll offset converts the pointer's Y into the document-wide visual
            // coordinate that GetDocumentLineByVisualTop expects.
            SetLineClickedProperty(e.GetPosition(this).Y + base.TextView.VerticalOffset);
            base.OnMouseLeftButtonUp(e);
        }
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            SetLineClickedProperty(e.GetPosition(this).Y + base.TextView.VerticalOffset);
            base.OnMouseRightButtonUp(e);
        }
        private void SetLineClickedProperty(double visualY)
        {
            var pos = _textArea.TextView.GetDocumentLineByVisualTop(visualY);
            LineClicked = pos != null ? pos.LineNumber - 1 : -1;
        }
        /// <summary>
        /// Every point counts as a hit, so the whole margin receives mouse clicks even where no
        /// icon or background has been drawn.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }
    }
}
