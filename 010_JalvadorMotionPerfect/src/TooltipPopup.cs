using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// A tooltip shown on demand next to an element (e.g. why a program cannot be edited); it
    /// closes on the next click elsewhere or after a few seconds.
    /// </summary>
    internal class TooltipPopup
    {
        private const int _autoCloseMS = 3000;
        private readonly ToolTip _toolTip = new ToolTip();
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public TooltipPopup()
        {
            _timer.Interval = TimeSpan.FromMilliseconds(_autoCloseMS);
            _timer.Tick += (s, e) => Hide();
        }

        public void Show(UIElement target, PlacementMode placement, object content)
        {
            _toolTip.Content = content;
            _toolTip.PlacementTarget = target;
            _toolTip.Placement = placement;
            _toolTip.StaysOpen = false;
            _toolTip.IsOpen = true;
            _timer.Start();
        }

        public void Hide()
        {
            _timer.Stop();
            _toolTip.IsOpen = false;
        }
    }
}
