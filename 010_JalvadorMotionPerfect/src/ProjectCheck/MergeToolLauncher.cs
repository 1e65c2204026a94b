using System;
using System.Diagnostics;
using Sid.Windows.Controls;
using System.Windows;
using Jalvador.SharedLibrary;
using System.Windows.Interop;
using System.ComponentModel;
using System.Threading;
using Jalvador.MotionPerfect.LocalResources;
using System.Windows.Threading;

namespace Jalvador.MotionPerfect.ProjectCheck
{
  class MergeToolLauncher
  {
    /// <summary>
    /// Launches an external merge tool and displays a modal dialog while the tool is running.
    /// 
    /// The dialog is attached to the window passed as argument (it is owned by the parent window).
    /// The merge tool is started and monitored on an additional thread; once the tool exits, 
    /// the dialog is closed on the UI thread. Closing the dialog while the tool is still running
    /// asks the user whether the merge process should be terminated.
    /// 
    /// </summary>
    /// <param name="parent">Parent window (usually the one that initiates the dialog), may be null.</param>
    /// <param name="mergeToolExe">Filename and path of the merge tool to run.</param>
    /// <param name="args">Arguments to supply to the merge tool on invocation.</param>
    public static void LaunchAndWait(Window parent, string mergeToolExe, string args)
    {
      // Captured on the calling UI thread so the worker can send the close back to it.
      // Dispatcher.CurrentDispatcher read on the worker would give a different dispatcher.
      Dispatcher uiDispatcher = Dispatcher.CurrentDispatcher;

      TaskDialog dlgExtTool = new TaskDialog();
      dlgExtTool.Header = StringTable.StrExternalMergeToolLaunched;
      dlgExtTool.Content = StringTable.MsgExternalMergeToolLaunched;
      dlgExtTool.TaskDialogButton = TaskDialogButton.Cancel;
      dlgExtTool.Button1Text = StringTable.StrTerminateMergeProcess;
      MPMessageBox.SetOutlook(dlgExtTool, MPMessageBox.Outlook.Information);
      TaskDialogWindow wndExtTool = dlgExtTool.TaskDialogWindow;
      // A null parent gives a zero handle and a null Owner, so the dialog has no owner window.
      IntPtr hwndParent = (parent != null) ? new WindowInteropHelper(parent).Handle : IntPtr.Zero;
      dlgExtTool.ParentWindowHandle = hwndParent;
      wndExtTool.ParentWindow = wndExtTool.Owner = parent;
      wndExtTool.ParentWindowHandle = hwndParent;

      wndExtTool.ShowInTaskbar = false;
      wndExtTool.Topmost = false;

      // Both flags are shared with the worker thread. bTerminationRequested is set by the Closing
      // handler and polled by the worker. bClosing tells the worker's callback that a close is
      // already under way.
      bool bTerminationRequested = false;
      bool bClosing = false;

      //start some external processes to merge the two project together...
      Process procMerge = null;
      Thread thread = new Thread(() =>
        {
          try
          {
            procMerge = Process.Start(mergeToolExe, args); ;
          }
          catch (Exception)
          {
            procMerge = null;
          }
          // Polls every 500 ms, so a termination request is seen within about half a second.
          while (procMerge != null && !procMerge.HasExited && !bTerminationRequested)
          {
            procMerge.WaitForExit(500);

          }
          // The tool can still be running here only if the loop ended on a termination request.
          if (procMerge != null && !procMerge.HasExited)
          {
            procMerge.Kill();
          }
          // BeginInvoke queues the close without blocking the worker while the UI thread sits in
          // ShowDialog.
          uiDispatcher.BeginInvoke(new Action(() =>
            {
              //check if the dialogs where closed once the merge-tool exits...
              if (wndExtTool.IsLoaded)
              {
                // Closes windows owned by the dialog, such as an open termination prompt, before
                // the dialog itself.
                foreach (Window owned in wndExtTool.OwnedWindows)
                {
                  owned.Close();
                }
                // WPF throws if Close is called on a window that is already in its Closing
                // handler.
                if (!bClosing)
                {
                  wndExtTool.Close();
                }

              }
            }));
        }
      );
      thread.Start();

      //Prevent the cross thread invocation exception that occurs when we close the dialog while the 
      //process is still running (and thus the on-exit code creates a cross-thread-call-exception when it
      //marshalls with console dialog in order to close it.
      wndExtTool.Closing += new CancelEventHandler((o, e) =>
        {
          bClosing = true;
          try
          {
            // Once the tool has exited, the close goes ahead without asking.
            if (procMerge == null || procMerge.HasExited)
            {
              return;
            }
            // The tool may exit while the prompt is open, so HasExited is checked again. An exited
            // tool lets the close go ahead whatever was answered.
            if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, wndExtTool, StringTable.StrProcessTermination,
                                  StringTable.StrMergeTollTerminationWarning,
                                  new[] { StringTable.StrTerminateMergeProcess, StringTable.StrNotYet },
                                  TaskDialogResult.ButtonCancel)
                != TaskDialogResult.Button1
                && !procMerge.HasExited)
            {
              e.Cancel = true;
            }
            else
            {
              // Lets the close go ahead and tells the worker to kill the tool.
              bTerminationRequested = true;
            }
          }
          finally
          {
            bClosing = false;
          }
        });


      // Returns once the dialog closes. After a termination request, the kill can happen up to
      // about 500 ms later, after this method has returned.
      wndExtTool.ShowDialog();

      if (parent != null)
      {
        parent.Activate();
      }
    }
  }
}
