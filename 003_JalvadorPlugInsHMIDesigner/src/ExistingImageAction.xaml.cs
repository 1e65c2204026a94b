/*
 * Asks, inside a TaskDialogWindow, what to do about an image that already exists. The existing
 * HMIImage is the DataContext. Each of the two buttons stores Rename or Replace in Action and sets
 * the parent window's DialogResult to true. Action stays None unless a button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sid.Windows.Controls;
using Jalvador.HMIComponents;
using System.Resources;

namespace Jalvador.PlugIns.HMIDesigner
{
  /// <summary>
  /// Interaction logic for ExistingImageAction.xaml
  /// </summary>
  public partial class ExistingImageAction : UserControl
  {
    public enum UserChoice
    {
      None,
      Rename,
      Replace
    }

    public UserChoice Action { get; private set; }

    private readonly TaskDialogWindow _parentWindow;

    public ExistingImageAction(TaskDialogWindow parentWindow, HMIImage existing)
    {
      _parentWindow = parentWindow;
      Action = UserChoice.None;

      DataContext = existing;
      InitializeComponent();
      __buttonRename.Click += (param0, param1) =>
      {
        Action = UserChoice.Rename;
        _parentWindow.DialogResult = true;
      };
      __buttonReplace.Click += (param0, param1) =>
      {
        Action = UserChoice.Replace;
        _parentWindow.DialogResult = true;
      };
    }

  }
}
