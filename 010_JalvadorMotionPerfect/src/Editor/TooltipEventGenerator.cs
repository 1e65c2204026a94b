/*
 * Raises a ToolTipOpen event when the mouse has rested over a target element. A 500 ms dispatcher
 * timer runs while the pointer is inside the target and the generator is enabled. Each tick fires
 * only if no mouse move has arrived for 1500 ms and the pointer is still at the last recorded
 * position. After firing, the stored position is set to an impossible value, so the event fires
 * once per rest and can fire again only after the mouse moves and then stays still.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Jalvador.MotionPerfect.Editor
{
    internal class TooltipEventGenerator
    {
        public delegate void TooltipEventHandler(object sender, UIElement target, Point position);
        DispatcherTimer _timer;
        UIElement _target;
        Point _lastMousePos;


        public TooltipEventGenerator(UIElement target) 
        {
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _target = target;
            _target.PreviewMouseMove += MouseMoveEventHandler;
            _target.MouseEnter += MouseEnterEventHandler;
            _target.MouseLeave += MouseLeaveEventHandler;
            _timer.Tick += TimerTickHandler;
            _lastMousePos = Mouse.GetPosition(_target);
        }
        private void MouseEnterEventHandler(object sender, MouseEventArgs e)
        {
            if (IsEnabled)
            {
                _timer.Start();
            }
        }
        private void MouseLeaveEventHandler(object sender, MouseEventArgs e)
        {
            _timer.Stop();
        }
        private void MouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            _lastMousePos = e.GetPosition(_target);
            _lastMouseMoveTime = Environment.TickCount;
            
        }
        /// <summary>
        /// Millisecond tick count of the last move; the subtraction in the tick handler still gives
        /// the right elapsed time when TickCount wraps around, because int arithmetic is unchecked.
        /// </summary>
        private int _lastMouseMoveTime = Environment.TickCount;

        private void TimerTickHandler(object sender, EventArgs args)
        {
            int _now = Environment.TickCount;
            if ((_now - _lastMouseMoveTime) < 1500)
            {
                // Must have had mouse move event in last 1500mS no point in carrying on.
                return;
            }
            var p = Mouse.GetPosition(_target);
            if (p.X == _lastMousePos.X && p.Y == _lastMousePos.Y)
            {
                if( ToolTipOpen != null )
                    ToolTipOpen(this, _target, p);
                // An off-screen X value can never equal a real pointer position, so ticks stop
                // firing until the next move event restores the stored position.
                _lastMousePos.X = -100000.0;
            }
        }
        public event TooltipEventHandler ToolTipOpen;

        bool _isEnabled;
        /// <summary>
        /// Writing this starts or stops the timer directly, so enabling it while the pointer is
        /// already inside starts polling without waiting for MouseEnter.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value; 
                    _timer.IsEnabled = _isEnabled;
                }
            }
        }
    }
}
