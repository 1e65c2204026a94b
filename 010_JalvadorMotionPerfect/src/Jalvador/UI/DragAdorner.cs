/*
 * An adorner whose only visual child is a ButtonInsertCursor, drawn over the adorned element and
 * moved by LeftOffset and TopOffset through GetDesiredTransform. Changing either offset asks the
 * parent adorner layer to update, which queries that transform again. The cursor re-centres itself
 * on the offset point whenever its size changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Jalvador.SharedLibrary;

namespace Jalvador.UI
{
    class DragAdorner : Adorner {
        protected UIElement _owner;
        private ButtonInsertCursor _cursor;
        private double _leftOffset;
        private double _topOffset;

        /// <summary>
        /// This overload creates _cursor as well, so GetVisualChild, MeasureOverride and
        /// ArrangeOverride always have a cursor to work on.
        /// </summary>
        public DragAdorner(UIElement owner) : base(owner)
        {
            _cursor = new ButtonInsertCursor();
            _cursor.SizeChanged += new SizeChangedEventHandler(Cursor_SizeChanged);
        }

        public DragAdorner(UIElement owner, UIElement adornElement)
            : base(owner)
        {
            // This overload starts hidden, so the cursor shows only after the caller sets
            // Visibility. It also stores the owner in _owner, which the other overload leaves
            // null.
            Visibility = Visibility.Hidden;
            _owner = owner;

            _cursor = new ButtonInsertCursor();
            _cursor.SizeChanged += new SizeChangedEventHandler(Cursor_SizeChanged);
        }

        /// <summary>
        /// Shifting by half the new size centres the cursor on the offset point; a 10 by 40 cursor
        /// is moved by (-5, -20).
        /// </summary>
        void Cursor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Align with middle of line
            _cursor.RenderTransform = new TranslateTransform(-e.NewSize.Width / 2, -e.NewSize.Height / 2);
        }

        public double LeftOffset
        {
            get { return _leftOffset; }
            set
            {
                _leftOffset = value;
                UpdatePosition();
            }
        }

        public double TopOffset
        {
            get { return _topOffset; }
            set
            {
                _topOffset = value;
                UpdatePosition();
            }
        }

        /// <summary>
        /// Length of the ruler/cursor
        /// </summary>
        public double SeparatorLength
        {
            get { return _cursor.__Line.Height; }
            set { _cursor.__Line.Y1 = value; }
        }

        private void UpdatePosition()
        {
            // Before the adorner is added to a layer, Parent is not an AdornerLayer, so the new
            // offset is only stored.
            AdornerLayer adornerLayer = Parent as AdornerLayer;
            if (adornerLayer != null)
                adornerLayer.Update(this.AdornedElement);
        }

        protected override Visual GetVisualChild(int index)
        {
            return _cursor;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        protected override Size MeasureOverride(Size finalSize)
        {
            _cursor.Measure(finalSize);
            return _cursor.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The cursor is arranged at the origin at its desired size. Its placement comes from
            // the desired transform and the centring RenderTransform, not from this rectangle.
            _cursor.Arrange(new Rect(_cursor.DesiredSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();

            result.Children.Add(base.GetDesiredTransform(transform));
            // The offset translation is applied after the base transform, so offsets (100, 20)
            // place the cursor 100 right and 20 down from where the adorner would otherwise sit.
            result.Children.Add(new TranslateTransform(_leftOffset, _topOffset));

            return result;
        }
    }
}
