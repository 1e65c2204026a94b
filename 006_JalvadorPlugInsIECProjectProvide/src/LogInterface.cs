/*
 * Receives text output as window messages and passes each string on to the shared Logger and to
 * subscribers of LogLineCallback. A private OutputWindow, a MessageWindow subclass, handles the
 * messages, and LogInterface owns it and disposes it.
 */
namespace Jalvador.PlugIns.IECProjectProvider
{
  using System;
  using System.Runtime.InteropServices;

  using Jalvador.PlugIns.IECProjectProvider.Internal;
  using Jalvador.SharedLibrary;

  internal class LogInterface : IDisposable
  {
    public bool OutputAllowed
    {
      get { return this._outputAllowed; }
      set { this._outputAllowed = value; }
    }

    private OutputWindow _window;
    /// <summary>
    /// Controls only whether messages go to Logger; LogLineCallback subscribers get every message
    /// either way.
    /// </summary>
    private bool _outputAllowed = true;

    public LogInterface(IEC61331.IECProject _project)
    {
      this._window = new OutputWindow(_project, this);
    }

    public event LogLineCallback LogLineCallback;
    /// <summary>
    /// Handle of the window that receives the output messages.
    /// </summary>
    public IntPtr LogWindow
    { get { return this._window.Hwnd; } }

    #region private class OutputWindow : MessageWindow
    private class OutputWindow : MessageWindow
    {
      private IEC61331.IECProject _project;
      private LogInterface _interface;

      public OutputWindow(IEC61331.IECProject project, LogInterface iface)
      {
        this._project = project;
        this._interface = iface;
      }

      protected override IntPtr WndProc(UInt32 msg, IntPtr wParam, IntPtr lParam)
      {
        if (msg == 0x0180 || // WM_IPT_OUTPUT
             msg == 0x0181)   // WM_IPT_OUTPUT_LINE
        {
          // lParam is read as a pointer to a null-terminated ANSI string.
          string message = Marshal.PtrToStringAnsi(lParam);
          if (this._interface.OutputAllowed)
            Logger.LogMessage(LogMessageType.Message, message);

          if (this._interface != null && this._interface.LogLineCallback != null)
            this._interface.LogLineCallback(message);
        }
        // The base handler runs for every message, including the two handled here.
        return base.WndProc(msg, wParam, lParam);
      }
    }
    #endregion

    public void Dispose()
    {
      this._window.Dispose();
    }
  }
}
