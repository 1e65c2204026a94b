/*
 * Starts a drag once the left button has moved farther than the system minimum drag distance from
 * where it was pressed. OnMouseDown stores the source's IDragDropSource and the start point.
 * OnMouseMove measures the distance and hands the object given to the constructor to DoDragDrop.
 * The owner must call the two in that order from its mouse handlers.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Jalvador.SharedLibrary {
    public class DragDropHelper {
        private Point _dragStartPoint;
        private IDragDropSource _dragComponent;
        private DependencyObject _object;

        public DragDropHelper(DependencyObject obj) {
            _object = obj;
        }

        public void OnMouseDown(FrameworkElement source, MouseEventArgs e) {
            if (source == null) {
                return;
            }

            // Null when DataContext is not an IDragDropSource, and OnMouseMove then ignores the
            // gesture.
            _dragComponent = source.DataContext as IDragDropSource;

            if (_dragComponent != null) {
                _dragStartPoint = e.GetPosition(null);
            }
        }

        public void OnMouseMove(FrameworkElement source, MouseEventArgs e) {
            if (source == null || _dragComponent == null) {
                return;
            }

            Point mousePos = e.GetPosition(null);
            // Both points come from GetPosition(null), so they share the same coordinate space.
            Vector diff = _dragStartPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed) {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance) {
                    // Drag started
                    e.Handled = true;

                    IDragDropSource dragComponent = _dragComponent;
                    // Cleared before DoDragDrop, so one press starts at most one drag.
                    _dragComponent = null;

                    dragComponent.DoDragDrop(_object);
                }
            }
        }
    }
}
