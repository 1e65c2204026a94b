/*
 * Runs a whole drag of a toolbar button inside the constructor. It enables drop on the scope,
 * hooks PreviewDragOver and GiveFeedback, and adds a hidden DragAdorner to the scope's adorner
 * layer. It then calls DoDragDrop, which returns only when the drag ends. While the drag runs,
 * DragOver finds the button under the mouse, chooses its left or right half, moves the adorner
 * there and records the target and side in the ButtonDropData carried by the drag. GiveFeedback
 * shows the adorner only while a drop is allowed. Afterwards the constructor restores AllowDrop,
 * removes the adorner and unhooks both handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Jalvador.UI
{
    public class ButtonDrag
    {
        /// <summary>
        /// Class for dragging and dropping Button elements onto a toolbar.
        /// </summary>
        public ButtonDrag(System.Windows.Input.MouseEventArgs e, FrameworkElement dragScope, 
            FrameworkElement dragSource, UIElement dragElement)
        {
            this.DragScope = dragScope;
            _dragElement = dragElement;

            //do the drag/drop
            bool oldAllowDrop = this.DragScope.AllowDrop;
            // The scope must accept drops to receive drag events; the previous value is put back
            // once DoDragDrop returns.
            this.DragScope.AllowDrop = true;
            this.DragScope.PreviewDragOver += this.DragOver;
            dragSource.GiveFeedback += this.DragSource_GiveFeedback;

            // create and store the drag adorner
            _adorner = new DragAdorner(this.DragScope, _dragElement);
            // Stays hidden until GiveFeedback reports an effect other than None.
            _adorner.Visibility = Visibility.Hidden;
            _layer = AdornerLayer.GetAdornerLayer(this.DragScope);
            _layer.Add(_adorner);

            this.IsDragging = true;
            _dropData = new ButtonDropData(dragElement);
            // The drop data is stored under DataName, so a drop handler can read the same
            // ButtonDropData instance, with the target and side chosen here, by that format name.
            DataObject localData = new DataObject(ButtonDropData.DataName, _dropData);
            // Blocks until the drop or cancel; DragOver and DragSource_GiveFeedback run during
            // this call.
            System.Windows.DragDrop.DoDragDrop(dragSource, localData, DragDropEffects.Move);
            this.DragScope.AllowDrop = oldAllowDrop;

            // clean up adorner
            AdornerLayer.GetAdornerLayer(this.DragScope).Remove(_adorner);
            // Clearing the field makes any later DragOver call return at its first check.
            _adorner = null;

            this.DragScope.PreviewDragOver -= this.DragOver;
            dragSource.GiveFeedback -= this.DragSource_GiveFeedback;
            this.IsDragging = false;
        }

        /// <summary>Find vusial ancestor of type T</summary>
        public static T FindAnchestor<T>(DependencyObject current)
            where T: DependencyObject
        {
            // Tests the starting element itself first, then each visual parent, returning null
            // once the root's parent is reached without a match.
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// The class used to drop button elements onto the toolbar.
        /// </summary>
        public class ButtonDropData
        {
            public const string DataName = "ButtonDropData";

            public ButtonDropData(UIElement draggedElement)
            {
                this.DraggedElement = draggedElement;
            }

            /// <summary>
            /// Only the constructor sets DraggedElement; DropTarget and TargetDropSide are filled
            /// in by DragOver while the drag runs.
            /// </summary>
            public UIElement DraggedElement { private set; get; }
            public UIElement DropTarget { set; get; }
            public HorizontalAlignment TargetDropSide { set; get; }
        }

        #region Properties

        public FrameworkElement DragScope 
        {
            set { _dragScope = value; }
            get { return _dragScope; }
        }

        public bool IsDragging
        {
            set { _isDragging = value; }
            get { return _isDragging; }
        }
        #endregion

        #region Private methods
        // for better user feedback, update the position of the sidebar based on the DragOver event
        private void DragSource_GiveFeedback(object sender, System.Windows.GiveFeedbackEventArgs e)
        {
            // Any effect other than None counts as a valid drop position.
            bool show = (e.Effects != System.Windows.DragDropEffects.None);

            if (_adorner.IsVisible != show)
            {
                _adorner.Visibility = (show ? Visibility.Visible : Visibility.Hidden);
            }

            //cancel the drop if button wasn't dropped onto the button bar
            if (!show)
            {
                // Clearing the target means a drop made where no drop is allowed carries no
                // DropTarget.
                _dropData.DropTarget = null;
            }
        }

        private void DragOver(object sender, DragEventArgs args)
        {
            if (_adorner == null)
            {
                return;
            }

            Point mousePos = args.GetPosition(this.DragScope);
            if (this.DragScope == null)
            {
                return;
            }

            // The hit point is in scope coordinates, matching mousePos.
            HitTestResult hit = VisualTreeHelper.HitTest(this.DragScope, mousePos);
            if (hit == null)
            {
                return;
            }

            // Get the Element at the drop site
            Button dragHit = FindAnchestor<Button>(hit.VisualHit);
            if (dragHit == null)
            {
                return;
            }

			// Get its position and size and position of the drag adorner
            Vector pos = VisualTreeHelper.GetOffset(dragHit);
            Point pos2 = new Point(0, 0);
            double width = dragHit.ActualWidth;
            double height = dragHit.ActualHeight;
            // Maps the button's top-left corner into scope coordinates, so it can be compared with
            // mousePos.
            pos2 = dragHit.TransformToVisual(this.DragScope).Transform(pos2);
            // Example: a button at X=100 with width 40 gives Left for mouse X=115 (15 < 20), with
            // the adorner at 100; mouse X=130 gives Right, with the adorner at 140.
            if (mousePos.X - pos2.X < width / 2)
            {
                _adorner.LeftOffset = pos2.X;
                _dropData.TargetDropSide = HorizontalAlignment.Left;
            }
            else
            {
                _adorner.LeftOffset = (pos2.X + width);
                _dropData.TargetDropSide = HorizontalAlignment.Right;
            }
            _adorner.SeparatorLength = height;
            // The adorner is centred vertically on the button, and its separator spans the
            // button's full height.
            _adorner.TopOffset = (pos2.Y + (height / 2));

            // This is the last recorded hit, which stays set until GiveFeedback reports no allowed
            // drop.
            _dropData.DropTarget = dragHit;
        }
        #endregion

        #region Private Properties
        FrameworkElement _dragScope = null;
        UIElement _dragElement = null;
        bool _isDragging = false;
        DragAdorner _adorner = null;
        AdornerLayer _layer = null;
        ButtonDropData _dropData = null;
        #endregion

    }
}
