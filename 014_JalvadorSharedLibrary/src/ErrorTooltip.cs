/*
 * Shows a message with an icon in a popup placed below a UI element, and closes it after a timer,
 * when the pointer leaves, or when the host window deactivates. An instance is tied to one host
 * window whose Closed, LocationChanged, Activated and Deactivated events it hooks, and Dispose
 * removes those hooks and detaches the popup. Show may be called repeatedly on one instance to
 * change the text. ShowAndAutoClose builds a throwaway instance that disposes itself when its
 * popup closes.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
  public class ErrorTooltip : IDisposable 
    {
    public const int DefaultAutoCloseTime = 2000;
    private Window _window;
    private bool _wasOpen;
    private DispatcherTimer _closeTimer;

    /// <summary>
    /// The popup gets its border and content only when a host window is given, so without one it
    /// shows nothing.
    /// </summary>
    private Popup _tooltip = new Popup();
    private readonly IconAndMessage _tooltipContent = new IconAndMessage(new System.Windows.Media.Imaging.BitmapImage(new Uri("/JalvadorSharedLibrary;component/Images/ProhibitedIcon.png", UriKind.RelativeOrAbsolute)), null);
    private readonly Border _border = new Border();

    public ErrorTooltip(Window host)
      {
      _window = host;
      _border.Effect = new DropShadowEffect();
      _border.Background = SystemColors.InfoBrush;
      _border.BorderBrush = SystemColors.InfoTextBrush;
      _border.BorderThickness = new Thickness(1);
      _tooltipContent.__Content.Foreground = SystemColors.InfoTextBrush;
      if (_window != null)
        {
        // Closing the host is handled like a deactivation, which hides the popup.
        _window.Closed += OnWindowDeactivated;
        _window.LocationChanged += OnWindowMoved;
        _tooltip.Child = _border;
        _border.Child = _tooltipContent;
        }
      _tooltipContent.MouseLeave += OnContent_MouseLeave;
      }

    private void OnCloseTimer_Tick(object sender, EventArgs e)
      {
      Hide();
      }

    private void OnContent_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
      {
      Hide();
      }

    private void OnWindowMoved(object sender, EventArgs args)
      {
      if (_tooltip.IsOpen)
        {//need to update position
        // Closing and reopening the popup makes it recompute its position relative to
        // PlacementTarget after the window has moved.
        _tooltip.IsOpen = false;
        _tooltip.IsOpen = true;
        }
      }
      
    private void OnWindowDeactivated(object sender, EventArgs args)
      {
      _wasOpen = _tooltip.IsOpen;
      Hide();
      }

    /// <summary>
    /// Hooked only while Show was called with trackHostDeactivation. It reopens the popup and
    /// restarts any auto-close timer when _wasOpen is set.
    /// </summary>
    private void OnWindowActivated(object sender, EventArgs args)
      {
      if (_wasOpen)
        {
        _tooltip.IsOpen = true;
        if (_closeTimer != null)
          {
          _closeTimer.Start();
          }
        }
      }

    public void Dispose()
      {
      if (_closeTimer != null)
        {
        _closeTimer.Stop();
        _closeTimer = null;
        }
      if (_window != null)
        {
        _window.Closed -= OnWindowDeactivated;
        _window.LocationChanged -= OnWindowMoved;
        _window.Deactivated -= OnWindowDeactivated;
        _window.Activated -= OnWindowActivated;
        // Removes the mouse-leave hook that ShowAndAutoClose added, through the current placement
        // target, so the target must still be set at this point.
        if (_tooltip.PlacementTarget != null)
          {
          _tooltip.PlacementTarget.MouseLeave -= CloseOnTargetMouseLeave;
          }
        Hide();
        if (_tooltip != null)
          {
          _tooltip.PlacementTarget = null;
          }
        // Show must not be called after Dispose, because it uses _tooltip without checking for
        // null; Hide does check.
        _tooltip = null;
        }
      _window = null;
      }

    /// <summary>
    /// A null message hides the popup instead of showing it. Placement is only set when the popup
    /// is not already open. A timer, once created, is reused while an auto-close time is given, and
    /// is dropped when the time is 0.
    /// </summary>
    public void Show(UIElement placement, object message, bool staysOpen = false, bool trackHostDeactivation = true, int millisecondsAutoClose = 0)
      {
      if (message == null)
        {
        Hide();
        return;
        }
      _tooltipContent.Content = message;
      _tooltip.StaysOpen = staysOpen;
      if (!_tooltip.IsOpen)
        {
        _tooltip.Placement = PlacementMode.Bottom;
        _tooltip.PlacementTarget = placement;
        _tooltip.IsOpen = true;
        }
      // For example, Show(..., 2000) with no timer creates one that ticks after 2 s, and its Tick
      // calls Hide. A later Show(..., 0) stops and drops that timer, and the popup stays open
      // until something else hides it.
      if (_closeTimer != null)
        {
        _closeTimer.Stop();
        if (millisecondsAutoClose <= 0)
          {
          _closeTimer = null;
          }
        }
      else if (millisecondsAutoClose > 0)
        {
        _closeTimer = new DispatcherTimer();
        _closeTimer.Tick += OnCloseTimer_Tick;
        }
      if (_closeTimer != null)
        {
        _closeTimer.Interval = new TimeSpan(0, 0, 0, 0, millisecondsAutoClose);
        _closeTimer.Start();
        }

      if (_window != null)
        {
        // Handlers are removed before being re-added, so repeated Show calls never subscribe
        // twice; with trackHostDeactivation false they stay removed.
        _window.Deactivated -= OnWindowDeactivated;
        _window.Activated -= OnWindowActivated;
        if (trackHostDeactivation)
          {
          _window.Deactivated += OnWindowDeactivated;
          _window.Activated += OnWindowActivated;
          }
        }
      }

    public static void ShowAndAutoClose(UIElement placement, object message, bool trackPlacementWndDeactivation, int millisecondsAutoClose)
      {
      // Window.GetWindow gives null for an element that is not in a window; the instance then has
      // no host and its popup gets no content.
      ErrorTooltip tt = new ErrorTooltip(Window.GetWindow(placement));
      if (placement.IsMouseOver)          //async window operations can cause it to vanish
        {
        placement.MouseLeave += tt.CloseOnTargetMouseLeave;
        }
      // staysOpen is true exactly when an auto-close time is given, so the timer closes the popup
      // rather than a click outside it.
      tt.Show(placement, message, millisecondsAutoClose > 0, trackPlacementWndDeactivation, millisecondsAutoClose);
      // Subscribed after Show has opened the popup. Any later close, whether by timer, Hide or
      // mouse leave, disposes the instance and unhooks its events.
      tt._tooltip.Closed += (s, a) => tt.Dispose();
      }

    private void CloseOnTargetMouseLeave(object sender, System.Windows.Input.MouseEventArgs args)
      {
      // Tested again because MouseLeave can arrive while the pointer is still over the target;
      // Dispose then hides the popup.
      if (!_tooltip.PlacementTarget.IsMouseOver)
        {
        Dispose();
        }
      }

    /// <summary>
    /// Stops the timer but keeps it, so a later Show can reuse it; also clears _wasOpen.
    /// </summary>
    public void Hide()
      {
      if (_closeTimer != null)
        {
        _closeTimer.Stop();
        }
      if (_tooltip != null)
        {
        _tooltip.IsOpen = false;
        }
      _wasOpen = false;
      }
    }
}
