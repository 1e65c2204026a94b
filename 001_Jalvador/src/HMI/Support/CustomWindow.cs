using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
  /// <summary>
  /// Wraps a raw Win32 window whose class uses one shared static WndProc. Messages are routed to
  /// the instance through the hWnd-to-object map in s_Objects.
  /// </summary>
  internal class CustomWindow : IDisposable
  {
    #region IDisposable Members

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs from both Dispose and the finalizer. m_hwnd is cleared, so repeated calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (this.m_hwnd != IntPtr.Zero)
      {
        Win32.DestroyWindow(this.m_hwnd);
        this.m_hwnd = IntPtr.Zero;
      }
    }

    #endregion

    public CustomWindow()
    {
    }

    ~CustomWindow()
    {
      this.Dispose(false);
    }

    #region Creation and Management methods
    const int ERROR_CLASS_ALREADY_EXISTS = 1410;    // From winerror.h
    const uint WM_CREATE = 0x0001;
    const uint WM_DESTROY = 0x0002;

    public bool Create(string class_name, Win32.WindowStyles ws, Win32.WindowStylesEx wse, Rectangle rect, IntPtr hWndParent)
    {
      if (class_name == null)
      {
        throw new Exception("class_name is null");
      }

      if (class_name == string.Empty)
      {
        throw new Exception("class_name is empty");
      }

      // Register the window class.
      Win32.WNDCLASS wc = new Win32.WNDCLASS();
      wc.lpszClassName = class_name;
      // The delegate is held in a static field so the native function pointer stays valid for as
      // long as the class is registered.
      wc.lpfnWndProc = Marshal.GetFunctionPointerForDelegate(m_wnd_proc_delegate);

      ushort regRes = Win32.RegisterClassW(ref wc);
      // Read immediately after the call, before any other platform call can overwrite the last
      // error.
      int regErr = Marshal.GetLastWin32Error();

      // Only systemic errors have to be trapped, 
      // if the class already exists, thats fine. 
      if (regRes == 0 && regErr != ERROR_CLASS_ALREADY_EXISTS)
      {
        throw new Exception("Could not register window class");
      }

      // Allocate a GCHandle to be able to reference "this" from
      // the unmanaged world. This enables the static WndProc method
      // to invoke the other virtual methods in a speaking object fashion.
      GCHandle h = GCHandle.Alloc(this, GCHandleType.Normal);

      try
      {

        // The returned handle is not kept here; m_hwnd is set by the WM_CREATE branch of
        // CustomWndProc.
        IntPtr hwnd = Win32.CreateWindowExW(
          (uint)wse,
          class_name,
          string.Empty,
          (uint)ws,
          rect.X, rect.Y, rect.Width, rect.Height,
          hWndParent,
          IntPtr.Zero,
          IntPtr.Zero,
          (IntPtr)h);

      }
      finally
      {
        h.Free();
      }

      return this.m_hwnd != IntPtr.Zero;
    }


    /// <summary>
    /// Messages for an hWnd not in s_Objects, and all messages other than the four handled, go to
    /// DefWindowProcW.
    /// </summary>
    private static IntPtr CustomWndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
    {
      if (msg == WM_DESTROY)
      {
        CustomWindow view;
        CustomWindow.s_Objects.TryGetValue(hWnd, out view);

        if (view != null)
        {
          try
          {
            view.OnDestroy();
            // Cleared so that a later Destroy or Dispose does not destroy the handle again.
            view.m_hwnd = IntPtr.Zero;
          }
          catch
          {   // Be careful not to throw exceptions across native msg loops
          }

          lock (CustomWindow.s_Objects)
          {
            CustomWindow.s_Objects.Remove(hWnd);
          }
        }
      }
      else if (msg == Win32.WM_ERASEBKGND)
      {
        CustomWindow view;
        CustomWindow.s_Objects.TryGetValue(hWnd, out view);

        if (view != null)
        {
          return view.OnEraseBackground(wParam);
        }
      }
      else if (msg == Win32.WM_PAINT)
      {
        CustomWindow view;
        CustomWindow.s_Objects.TryGetValue(hWnd, out view);

        if (view != null)
        {
          return view.OnPaint(wParam, lParam);
        }
      }
      else if (msg == WM_CREATE)
      {
        Win32.CREATESTRUCT cs = (Win32.CREATESTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32.CREATESTRUCT));
        GCHandle h = (GCHandle)cs.lpCreateParams;

        if (h.Target != null)
        {
          CustomWindow view = h.Target as CustomWindow;

          if (view != null)
          {
            view.m_hwnd = hWnd;

            lock (CustomWindow.s_Objects)
            {
              // Registered before OnCreate runs, so messages sent from inside OnCreate already
              // reach this instance.
              CustomWindow.s_Objects[hWnd] = view;
            }

            try
            {
              if (!view.OnCreate(hWnd, cs))
              {
                // Returning -1 from WM_CREATE makes CreateWindowEx abort the window.
                return new IntPtr(-1);   // failed
              }
            }
            catch
            {   // Be careful not to throw exceptions across native msg loops
            }

          }
        }

        // Zero lets creation continue, including when OnCreate threw.
        return IntPtr.Zero;
      }

      return Win32.DefWindowProcW(hWnd, msg, wParam, lParam);
    }

    #endregion

    #region Public windows helpers
    public Color BackColor
    {
      get
      {
        return (this._backColor);
      }

      set
      {
        if (this._backColor != value)
        {
          this._backColor = value;

          // Invalidating with erase set makes WM_ERASEBKGND repaint in the new colour.
          Win32.InvalidateRectPtrNull(this.m_hwnd, IntPtr.Zero, true);
        }
      }
    }

    /// <summary>
    /// Calls SetParent on winodws to put the child in this CustomWindow
    /// </summary>
    /// <param name="child">Handle to the new child</param>
    /// <returns > true if the child is added</returns>
    public bool AddChild(IntPtr child)
    {
      return Win32.SetParent(child, this.m_hwnd) != IntPtr.Zero;
    }

    public void Show(Win32.ShowWindowCommands cmd)
    {
      Win32.ShowWindow(this.m_hwnd, cmd);
    }

    public bool Destroy()
    {
      // A window that is already gone counts as successfully destroyed.
      return m_hwnd == IntPtr.Zero || Win32.DestroyWindow(this.m_hwnd);
    }

    #endregion

    /// <summary>
    /// Override this to do somehing during window destruction
    /// </summary>
    protected virtual void OnDestroy() {
    }

    /// <summary>
    /// Override this and return 1 if you handled WM_ERASEBKGND, else return the
    /// results of DefWindowProc( msg_WM_ERASEBKGND )
    /// </summary>
    /// throws Exception if message is not handled properly
    protected virtual IntPtr OnEraseBackground(IntPtr hDC) {

      // ETO_OPAQUE fills the rectangle with the DC background colour. The colour is swapped in for
      // the fill and the old one is restored after.
      uint oldBackColor = Win32.SetBkColor(hDC, (int)Win32.Color2COLORREF(this._backColor));

      Win32.RECT r;
      Win32.GetClientRect(this.m_hwnd, out r);

      Win32.ExtTextOut(hDC, 0, 0, 0x2 /*ETO_OPAQUE*/, ref r, null, 0, null);

      Win32.SetBkColor(hDC, (int)oldBackColor);

      // A nonzero result tells Windows the background has been erased.
      return s_lresult1;
    }

    /// <summary>
    /// Override this and return the value if you handled WM_PAINT, else return the results of 
    /// DefWindowProc( msg_WM_ERASEBKGND )
    /// </summary>
    /// throws Exception if message is not handled properly
    protected virtual IntPtr OnPaint(IntPtr wParam, IntPtr lParam) {

      return Win32.DefWindowProcW(this.m_hwnd, Win32.WM_PAINT, wParam, lParam);
    }

    /// <summary>
    /// Override this to setup with more than m_hwnd
    /// </summary>
    /// <returns></returns>
    /// throws Exception if creation failed
    protected virtual bool OnCreate(IntPtr hWnd, Win32.CREATESTRUCT cs)
    {

      return true;
    }

    #region Internal Data
    // The hWnd->CustomWindow object mapping
    private static Dictionary<IntPtr, CustomWindow> s_Objects = new Dictionary<IntPtr, CustomWindow>();
    

    protected IntPtr m_hwnd;
    private Color _backColor;
    public static IntPtr s_lresult1 = new IntPtr(1);

    private static WndProc m_wnd_proc_delegate = CustomWndProc;

    private delegate IntPtr WndProc(
        IntPtr hWnd,
        uint msg,
        IntPtr wParam,
        IntPtr lParam);

    #endregion
  }
}
