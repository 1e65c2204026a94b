/*
 * Four weak event managers, one for each source event: caret position changes, an element losing
 * logical focus, an element losing keyboard focus, and tunnelling mouse-down. Each one subscribes
 * the inherited DeliverEvent handler in StartListening and removes the same handler in
 * StopListening. Listeners are therefore reached through the manager rather than being subscribed
 * on the source directly.
 */
using ICSharpCode.AvalonEdit.Editing;
using System.Windows;
using Jalvador.SharedLibrary;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// Utility class for attaching to class Caret
    /// </summary>
    public static class EditorWeakEventManager
    {
        public sealed class PositionChanged : WeakEventManagerT<PositionChanged, Caret>
        {
            protected override void StartListening(Caret source) { source.PositionChanged += DeliverEvent; }
            protected override void StopListening(Caret source) { source.PositionChanged -= DeliverEvent; }
        }
        
        public sealed class LostFocus : WeakEventManagerT<LostFocus, UIElement>
        {
            protected override void StartListening(UIElement source) { source.LostFocus += DeliverEvent; }
            protected override void StopListening(UIElement source) { source.LostFocus -= DeliverEvent; }
        }

        public sealed class LostKeyboardFocus : WeakEventManagerT<LostKeyboardFocus, UIElement>
        {
            protected override void StartListening(UIElement source) { source.LostKeyboardFocus += DeliverEvent; }
            protected override void StopListening(UIElement source) { source.LostKeyboardFocus -= DeliverEvent; }
        }

        /// <summary>
        /// PreviewMouseDown tunnels, so listeners get it before the element's own MouseDown
        /// handling runs.
        /// </summary>
        public sealed class PreviewMouseDown : WeakEventManagerT<PreviewMouseDown, UIElement>
        {
            protected override void StartListening(UIElement source) { source.PreviewMouseDown += DeliverEvent; }
            protected override void StopListening(UIElement source) { source.PreviewMouseDown-= DeliverEvent; }
        }
    }
}
