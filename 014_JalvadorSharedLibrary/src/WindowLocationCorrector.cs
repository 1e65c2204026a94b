/*
 * Watches WPF windows as they move or resize and, on a later background dispatcher pass, checks
 * whether the usable part of the title bar still overlaps some display; if it does not, the window
 * is moved to (4, 4). Windows join either by type, through overridden Left/Top metadata and a
 * class-wide SizeChanged handler, or one at a time through instance events that are removed again
 * on Closed. _servedWindows holds the windows with a pending check, so a burst of changes leads to
 * one correction per window. The other public methods measure how much of a window lies on the
 * displays and center it on the primary or the most-covering display.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Keeps windows reachable on the attached displays.
    /// </summary>
    public static class WindowLocationCorrector
    {
        private static Type _windowType = typeof(Window);
        /// <summary>
        /// Types already handled by RegisterType; the check against this list matters because WPF
        /// throws if metadata is overridden twice for the same type.
        /// </summary>
        private static List<Type> _registeredTypes = new List<Type>();

        private static List<Window> _registeredWindows = new List<Window>();
        /// <summary>
        /// Windows that have a queued correction; each queued callback checks only if its window is
        /// still here and then removes it.
        /// </summary>
        private static List<Window> _servedWindows = new List<Window>();

        /// <summary>
        /// Registers ALL windows of the passed type for real-time correction
        /// while dragging
        /// </summary>
        /// <param name="t"></param>
        public static void RegisterType(Type t)
        {
            if (t == null)
            {
                throw new ArgumentNullException("t");
            }

            if (t == _windowType)
            {
                return; //do not register generic Window type
            }
            
            //check that t is a descendant of Window type
            Type baseType = t.BaseType;
            // Walks up the base types until it reaches Window or runs out at null, so types that
            // do not derive from Window are ignored without an error.
            while (baseType != _windowType && baseType != null) 
            {
                baseType = baseType.BaseType;
            }
            if (baseType == null)
            {
                return;
            }
            if (_registeredTypes.Contains(t))
            {
                return;
            }
            _registeredTypes.Add(t);

            // Every Left or Top change on windows of this type now calls LocationChangedCallback,
            // with no per-instance subscription.
            Window.LeftProperty.OverrideMetadata(
                t, 
                new FrameworkPropertyMetadata(LocationChangedCallback));
            Window.TopProperty.OverrideMetadata(
                t,
                new FrameworkPropertyMetadata(LocationChangedCallback));
            // The final true makes the handler run even when another handler has already marked
            // SizeChanged as handled.
            EventManager.RegisterClassHandler(
                t,
                FrameworkElement.SizeChangedEvent,
                new SizeChangedEventHandler(SizeChangedHandler),
                true);
        }

        /// <summary>
        /// Registers the particular instance for real-time correction 
        /// while dragging
        /// </summary>
        /// <param name="w"></param>
        public static void RegisterInstance(Window w)
        {
            if (w == null)
            {
                throw new ArgumentNullException("w");
            }
            // Keeps the handlers attached only once per window.
            if (_registeredWindows.Contains(w))
            {
                return;
            }
            _registeredWindows.Add(w);
            w.LocationChanged += LocationChangedHandler;
            w.SizeChanged += SizeChangedHandler;
            w.Closed += ClosedHandler;
        }

        private static void ClosedHandler(object sender, EventArgs args)
        {
            var wnd = sender as Window;
            if (wnd == null)
            {
                return;
            }
            // Detaching and dropping the window from the static list means the closed window is no
            // longer referenced from here.
            wnd.LocationChanged -= LocationChangedHandler;
            wnd.SizeChanged -= SizeChangedHandler;
            wnd.Closed -= ClosedHandler;
            _registeredWindows.Remove(wnd);
        }

        private static void LocationChangedHandler(object sender, EventArgs args)
        {
            var wnd = sender as Window;
            // A sender that is not a Window becomes null, which DefferredLocationCorrection
            // ignores.
            DefferredLocationCorrection(wnd);
        }
        
        private static void LocationChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wnd = d as Window;
            DefferredLocationCorrection(wnd);
        }

        private static void SizeChangedHandler(object sender, SizeChangedEventArgs e)
        {
            var wnd = sender as Window;
            DefferredLocationCorrection(wnd);
        }

        /// <summary>
        /// 4 pixels remain visible in any case.
        /// </summary>
        private const int _safeOffset = 4;

        private static void DefferredLocationCorrection(Window wnd)
        {
            if (wnd == null)
            {
                return;
            }
            // Several changes before the queued callback runs all queue callbacks, but only the
            // first to run finds the window in the list; the rest return at once.
            if (!_servedWindows.Contains(wnd))
            {
                _servedWindows.Add(wnd);
            }
            // Background priority lets pending layout and moves finish first, so the check sees
            // the window's final position.
            wnd.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                   new Action<Window>((w) =>
                   {
                       if (!_servedWindows.Contains(w))
                       {
                           return;
                       }
                       _servedWindows.Remove(w);

                        bool acс = IsAccessibleFromAnyDisplay(
                            new WindowInteropHelper(w).Handle);
                        if (!acс)
                        {
                            // Setting Left and Top raises the change notifications again, which
                            // queues one more check against the new position.
                            w.Left = w.Top = _safeOffset;
                        }
                   }), wnd);

        }

        private const int B_EDGE = 2; //window inner border
        /// <summary>
        /// Returns the horizontal frame width: SM_CXFRAME when WS_THICKFRAME is set, SM_CXDLGFRAME
        /// otherwise.
        /// </summary>
        private static int CalcRightEdge(long wndStyle)
        {
            if ((wndStyle & (long)User32.WindowStyles.WS_THICKFRAME)
                == (long)User32.WindowStyles.WS_THICKFRAME)
            {
                return User32.GetSystemMetrics(User32.SystemMetric.SM_CXFRAME);
            }
            return User32.GetSystemMetrics(User32.SystemMetric.SM_CXDLGFRAME);
        }

        /// <summary>
        /// http://stackoverflow.com/a/4950668
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        private static int FindMostLeftSysButtonPosition(IntPtr hWnd)
        {
            // Estimates in pixels how much of the caption at one end is covered by system buttons
            // plus the frame. For example, with SM_CXSIZE at 36 and a frame of 4, a window with a
            // system menu and min/max boxes gets 34 per caption slot: 36 for close, 2 + 68 for min
            // and max, plus 4, giving 110.
            int sysButtonsWidth = 0;
            long wndStyle = WindowExtensions.GetWindowStyle(hWnd);

            long exWndStyle = WindowExtensions.GetWindowStyleEx(hWnd);
            int szCaption;
            // Tool windows use the small caption metric and can only show a close button.
            if ((exWndStyle & (long)User32.WindowStyleExtended.WS_EX_TOOLWINDOW) != 0)
            {
                szCaption = User32.GetSystemMetrics(User32.SystemMetric.SM_CXSMSIZE) - B_EDGE;

                if ((wndStyle & (long)User32.WindowStyles.WS_SYSMENU)
                    == (long)User32.WindowStyles.WS_SYSMENU)
                {
                    sysButtonsWidth += szCaption + B_EDGE; //close button
                }

                return sysButtonsWidth + CalcRightEdge(wndStyle); //remain visible area
            }

            szCaption = User32.GetSystemMetrics(User32.SystemMetric.SM_CXSIZE) - B_EDGE;

            if ((wndStyle & (long)User32.WindowStyles.WS_SYSMENU)
                == (long)User32.WindowStyles.WS_SYSMENU)
            {
                sysButtonsWidth += szCaption + B_EDGE; //close button
            }
            // Either box flag adds width for two buttons; the help button counts only when neither
            // flag is set.
            if ((wndStyle & ((long)User32.WindowStyles.WS_MAXIMIZEBOX
            | (long)User32.WindowStyles.WS_MINIMIZEBOX)) != 0)
            {
                sysButtonsWidth += B_EDGE + szCaption * 2; //max and min button
            }
            else if ((exWndStyle & (long)User32.WindowStyleExtended.WS_EX_CONTEXTHELP)
                != 0)
            {
                sysButtonsWidth += B_EDGE + szCaption; //only help button
            }

            return sysButtonsWidth + CalcRightEdge(wndStyle); //remain visible area
        }

        /// <summary>
        /// Uses the declared Width and Height, so both must be set; SystemParameters gives the
        /// primary screen size in device-independent units, the same units as Left and Top.
        /// </summary>
        public static void CenterWindowOnPrimaryScreen(Window wnd)
        {
            double fullw = SystemParameters.PrimaryScreenWidth;
            double fullh = SystemParameters.PrimaryScreenHeight;
            double w = wnd.Width;
            double h = wnd.Height;
            wnd.Left = fullw/2 - w/2;
            wnd.Top = fullh/2 - h/2;
        }

        /// <summary>
        /// Adds up, over all monitors, the share of the window rectangle that each one covers, and
        /// returns true above 99 percent. For example, a 200 by 100 window with 150 by 100 on one
        /// monitor and 50 by 100 on another sums 0.75 + 0.25 = 1.0. A zero-width or zero-height
        /// window divides 0 by 0, gives NaN and so returns false.
        /// </summary>
        public static bool IsFullyVisible(IntPtr hWnd)
        {
            User32.WINDOWINFO wndInfo = new User32.WINDOWINFO();
            if (!User32.GetWindowInfo(hWnd, ref wndInfo))
            {
                return false; //could not get window info
            }
            var workingArea = SystemInformation.WorkingArea;
            var rcWndTest = Rectangle.FromLTRB(
                wndInfo.rcWindow._Left, 
                wndInfo.rcWindow._Top, 
                wndInfo.rcWindow._Right, 
                wndInfo.rcWindow._Bottom);
            double percentage = 0;
            MultiDisplay.MonitorEnumDelegate monitorEnum = delegate(
                IntPtr hMon, IntPtr hDC, User32.RECT rect, IntPtr data_)
            {
                var rcMon = Rectangle.FromLTRB(
                rect._Left, rect._Top, rect._Right, rect._Bottom);
                // SystemInformation.WorkingArea is the primary display's work area, so on that
                // monitor the area covered by the taskbar does not count; the other monitors use
                // their full bounds.
                if (rcMon.Contains(workingArea))
                {
                    rcMon = workingArea; //for multi-display mode
                }
                var d2 = Rectangle.Intersect(rcMon, rcWndTest);
                double p = (double)(d2.Width * d2.Height) / (rcWndTest.Width * rcWndTest.Height);
                percentage += p;
                return true;
            };
            //check percent visible relative to the all displays space
            MultiDisplay.EnumDisplayMonitors(IntPtr.Zero, null, monitorEnum, IntPtr.Zero);
            return 100 * percentage > 99;
        }

        public static void CenterOnClosestDisplay(Window wnd)
        {
            // GetWindowInfo fails when the window has no valid handle yet, and the method then
            // falls back to centering on the primary screen.
            IntPtr hWnd = new WindowInteropHelper(wnd).Handle;
            User32.WINDOWINFO wndInfo = new User32.WINDOWINFO();
            if (!User32.GetWindowInfo(hWnd, ref wndInfo))
            {
                CenterWindowOnPrimaryScreen(wnd);
                return;
            }
            var workingArea = SystemInformation.WorkingArea;
            // Stays the primary working area when no monitor overlaps the window, because
            // closestPercentage is only replaced by a larger share.
            var closestMonitor = workingArea;
            double closestPercentage = 0;
            var rcWndTest = Rectangle.FromLTRB(
                wndInfo.rcWindow._Left,
                wndInfo.rcWindow._Top,
                wndInfo.rcWindow._Right,
                wndInfo.rcWindow._Bottom);
            MultiDisplay.MonitorEnumDelegate monitorEnum = delegate(
                IntPtr hMon, IntPtr hDC, User32.RECT rect, IntPtr data_)
            {
                var rcMon = Rectangle.FromLTRB(
                rect._Left, rect._Top, rect._Right, rect._Bottom);
                if (rcMon.Contains(workingArea))
                {
                    rcMon = workingArea; //for multi-display mode
                }
                var d2 = Rectangle.Intersect(rcMon, rcWndTest);
                double p = (double)(d2.Width * d2.Height) / (rcWndTest.Width * rcWndTest.Height);
                // The strict comparison keeps the first monitor found when two cover equal shares.
                if (p > closestPercentage)
                {
                    closestPercentage = p;
                    closestMonitor = rcMon;
                }
                return true;
            };
            //find nearest display
            MultiDisplay.EnumDisplayMonitors(IntPtr.Zero, null, monitorEnum, IntPtr.Zero);
            double fullw = closestMonitor.Width;
            double fullh = closestMonitor.Height;
            // The window rectangle and monitor bounds are in device pixels, so the center is
            // computed in pixels and converted just before it is assigned.
            double w = rcWndTest.Width;
            double h = rcWndTest.Height;
            System.Windows.Point pos = new System.Windows.Point(
                closestMonitor.Left + fullw / 2 - w / 2,
                closestMonitor.Top + fullh / 2 - h / 2);
            // At a 1.5 device scale, a pixel point of (1500, 900) becomes (1000, 600) in WPF
            // units.
            pos = PixelsToLogicalUnits(pos, wnd);
            wnd.Left = pos.X;
            wnd.Top = pos.Y;
        }

        /// <summary>
        /// Converts with the window's own device transform; when no window is passed, the point is
        /// returned unchanged.
        /// </summary>
        private static System.Windows.Point LogicalUnitsToPixels(System.Windows.Point pt, Window wnd)
        {
            if (wnd != null)
            {
                HwndSource hwndSource = HwndSource.FromHwnd(
                    new WindowInteropHelper(wnd).Handle);
                pt = hwndSource.CompositionTarget.TransformToDevice.Transform(pt);
                return pt;
            }
            return pt;
        }
        /// <summary>
        /// Inverse of LogicalUnitsToPixels; it needs a window whose handle has an HwndSource, so
        /// the window must already be shown.
        /// </summary>
        private static System.Windows.Point PixelsToLogicalUnits(System.Windows.Point pt, Window wnd)
        {
            if (wnd != null)
            {
                HwndSource hwndSource = HwndSource.FromHwnd(
                    new WindowInteropHelper(wnd).Handle);
                pt = hwndSource.CompositionTarget.TransformFromDevice.Transform(pt);
                return pt;
            }
            return pt;
        }

        /// <summary>
        /// Returns true when some monitor overlaps the draggable part of the title bar by at least
        /// 4 pixels wide and 2 high. The strip runs from just below the top border to the top of
        /// the client area and is trimmed by the button width on both sides.
        /// </summary>
        public static bool IsAccessibleFromAnyDisplay(IntPtr hWnd)
        {
            User32.WINDOWINFO wndInfo = new User32.WINDOWINFO();
            if (!User32.GetWindowInfo(hWnd, ref wndInfo))
            {
                return false;
            }
            //identify title bar only
            User32.RECT t_rcWndTest = new User32.RECT(wndInfo.rcWindow);
            // The caption ends where the client area begins.
            t_rcWndTest._Bottom = wndInfo.rcClient._Top;
            t_rcWndTest._Top += (int) wndInfo.cyWindowBorders;//discard wnd border
            int sysBtnCoord = FindMostLeftSysButtonPosition(hWnd);
            t_rcWndTest._Left += sysBtnCoord;//discard left buttons
            // Trims the same button width from the right end as from the left, so the left-side
            // inset also covers the system menu icon area.
            t_rcWndTest._Right -= sysBtnCoord;//discard right buttons

            //identify working area
            var workingArea = SystemInformation.WorkingArea;

            //test title bar
            var rcWndTest = Rectangle.FromLTRB(
                t_rcWndTest._Left,
                t_rcWndTest._Top,
                t_rcWndTest._Right,
                t_rcWndTest._Bottom);
            // If nothing is left, for example when there is no caption or the window is too
            // narrow, the whole window rectangle is tested instead.
            if (rcWndTest.Height <= 0 || rcWndTest.Width <= 0)
            {
                rcWndTest = Rectangle.FromLTRB(
                      wndInfo.rcWindow._Left,
                      wndInfo.rcWindow._Top,
                      wndInfo.rcWindow._Right,
                      wndInfo.rcWindow._Bottom);
            }
            bool noIntersection = true;
            MultiDisplay.MonitorEnumDelegate monitorEnum = delegate(
                IntPtr hMon, IntPtr hDC, User32.RECT rect, IntPtr data_)
            {
                var rcMon = Rectangle.FromLTRB(
                rect._Left, rect._Top, rect._Right, rect._Bottom);
                //working area bigger than display area in case of secondary displays
                if (rcMon.Contains(workingArea))
                {
                    rcMon = workingArea;
                }

                var d2 = Rectangle.Intersect(rcMon, rcWndTest);
                // Each monitor overwrites the flag; returning false on an overlap ends the
                // enumeration with the flag false. With no overlap, or if no monitor is
                // enumerated, the flag stays true and the method returns false.
                noIntersection = (d2.Width < _safeOffset || d2.Height < 2);
                //return false to break check
                return noIntersection;
            };
            //check title bar intersection with any display
            MultiDisplay.EnumDisplayMonitors(IntPtr.Zero, null, monitorEnum, IntPtr.Zero);
            return !noIntersection;
        }
    }
}
