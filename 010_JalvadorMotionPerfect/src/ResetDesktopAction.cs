/*
 * Content for a task dialog that asks how to reset the desktop. Each of its two buttons records
 * its choice in `Option`, sets the parent window's result to true and closes it. If the window is
 * closed any other way, `Option` keeps its `Cancel` default.
 */
using System.Windows.Controls;

namespace Jalvador.MotionPerfect
{
  public partial class ResetDesktopAction : UserControl
  {
    private readonly Sid.Windows.Controls.TaskDialogWindow _parentWindow;
    public enum ResetOption
    {
      Cancel,
      Desktop,
      DesktopAndTool
    }

    public ResetOption Option { get; private set; }

    public ResetDesktopAction(Sid.Windows.Controls.TaskDialogWindow parentWindow)
    {
      Option = ResetOption.Cancel;
      _parentWindow = parentWindow;
      InitializeComponent();

      __buttonDesktop.Click += (sender, e) =>
        {
          Option = ResetOption.Desktop;
          _parentWindow.DialogResult = true;
          _parentWindow.Close();
        };

      __buttonBoth.Click += (sender, e) =>
      {
        Option = ResetOption.DesktopAndTool;
        _parentWindow.DialogResult = true;
        _parentWindow.Close();
      };
    }
  }
}
