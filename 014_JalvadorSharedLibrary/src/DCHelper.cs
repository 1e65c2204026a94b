using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Helper class for working with GDI DeviceContext
  /// </summary>
  public class DCHelper : IDisposable
  {
    #region DLL Imports

    /// <summary>
    /// Retrieves a handle to a display device context (DC) for the client area of a specified window or for the entire screen. 
    /// You can use the returned handle in subsequent GDI functions to draw in the DC. 
    /// The device context is an opaque data structure, whose values are used internally by GDI.
    /// </summary>
    /// <param name="hWnd">A handle to the window whose DC is to be retrieved</param>
    /// <returns>The handle to the DC for the specified window's client area indicates success.</returns>
    [DllImport("user32.dll", SetLastError=true)]
    private static extern IntPtr GetDC(IntPtr hWnd);

    /// <summary>
    /// The GetWindowDC function retrieves the device context (DC) for the entire window, 
    /// including title bar, menus, and scroll bars. 
    /// A window device context permits painting anywhere in a window, because the origin of the device context is the upper-left corner 
    /// of the window instead of the client area. 
    /// GetWindowDC assigns default attributes to the window device context each time it retrieves the device context. 
    /// Previous attributes are lost. 
    /// </summary>
    /// <param name="hWnd">A handle to the window with a device context that is to be retrieved.</param>
    /// <returns>
    /// The handle to the device context for the specified window indicates success. 
    /// NULL indicates failure.
    /// </returns>
    [DllImport("user32.dll", SetLastError=true)]
    private static extern IntPtr GetWindowDC(IntPtr hWnd);

    /// <summary>
    /// The ReleaseDC function releases a device context (DC), freeing it for use by other applications. 
    /// The effect of the ReleaseDC function depends on the type of DC. 
    /// It frees only common and window DCs. 
    /// It has no effect on class or private DCs.
    /// </summary>
    /// <param name="hWnd">A handle to the window whose DC is to be released.</param>
    /// <param name="hDC">A handle to the DC to be released.</param>
    /// <returns>
    /// 1 indicates that the DC was released. 
    /// 0 indicates that the DC was not released.
    /// </returns>
    [DllImport("user32.dll", SetLastError=true)]
    private static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);
    #endregion

    #region class members
    private IntPtr _hWnd = IntPtr.Zero;
    private IntPtr _hDC = IntPtr.Zero;
    /// <summary>
    /// Only the thread recorded here may release the DC in Dispose.
    /// </summary>
    private Thread _instanceThread;
    #endregion

    #region class constructors

    /// <summary>
    /// Class constructor
    /// </summary>
    /// <param name="hWnd">Handle to window whose DC is to be retrieved</param>
    /// <param name="clientDC">
    /// Determines if DC retrieved is for the entire window or just the must recently 
    /// displayed client region.
    /// </param>
    public DCHelper(IntPtr hWnd, bool clientDC)
    {
      // clientDC picks GetDC for the client area or GetWindowDC for the whole window. A zero
      // handle means no DC was obtained.
      _hDC = clientDC ? GetDC(hWnd) : GetWindowDC(hWnd);
      // On failure _hWnd and _instanceThread stay unset, so Dispose later does nothing and Handle
      // stays zero.
      if (_hDC != IntPtr.Zero)
      {
        _hWnd = hWnd;
        // Store the thread that created this object
        _instanceThread = Thread.CurrentThread;
      }
    }

    /// <summary>
    /// Destructor for the class.
    /// </summary>
    ~DCHelper()
    {
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// C# implementation of dispose pattern
    /// </summary>
    public void Dispose()
    {
      // Dispose may run more than once, and the zero check makes every call after a successful
      // release do nothing.
      lock (this)
      {
        // Release the DC for this object only if the handle 
        // is valid and that Dispose was called from the thread 
        // that started this object's message loop, otherwise 
        // the DC ends up not released properly.
        if (_hDC != IntPtr.Zero && _instanceThread == Thread.CurrentThread)
        {
          ReleaseDC(_hWnd, _hDC);
          // Clearing both handles keeps ReleaseDC from being called twice and makes Handle return
          // zero afterwards.
          _hDC = _hWnd = IntPtr.Zero;
        }
      }
    }
    #endregion

    #region methods

    /// <summary>
    /// This is zero if the DC was never obtained or has been released. The handle must not be used
    /// after Dispose on the creating thread.
    /// </summary>
    public IntPtr Handle
    {
      get { return _hDC; }
    }
    #endregion
  }
}
