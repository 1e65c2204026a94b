/*
 * Dialog content that offers to rename or overwrite when an imported program's name clashes. Each
 * button records its choice in Action, sets the parent dialog's result to true and closes the
 * dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sid.Windows.Controls;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for ProgramImportResolveAction.xaml
  /// </summary>
  public partial class ProgramImportResolveAction : UserControl
  {
    private string _programName;
    private readonly TaskDialogWindow _parentWindow;

    public enum ActionType
    {
      Rename,
      Overwrite,
      Cancel
    }

    public ActionType Action { get; private set; }
    
    public ProgramImportResolveAction( TaskDialogWindow parentWindow, string programName )
    {
      // The dialog window is kept so that the button handlers can close it.
      _parentWindow = parentWindow;
      _programName = programName;

      this.InitializeComponent();
      __buttonRename.Click += delegate { Action = ActionType.Rename; _parentWindow.DialogResult = true; _parentWindow.Close(); };
      __buttonOverwrite.Click += delegate { Action = ActionType.Overwrite; _parentWindow.DialogResult = true; _parentWindow.Close(); };
    }

    public string ProgramName
    {
      get { return _programName; }
    }
  }
}
