// Stand-in for the Sid.TaskDialog library's TaskDialogWindow: a plain WPF window showing the header,
// content, detail, footer and buttons of its TaskDialog.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace Sid.Windows.Controls
{
  public class TaskDialogWindow : Window
  {
    private readonly TaskDialog _dialog;

    public TaskDialogWindow(TaskDialog dialog)
    {
      _dialog = dialog;
      IsModal = true;
      IsCloseButtonEnabled = true;
      SizeToContent = SizeToContent.WidthAndHeight;
      ResizeMode = ResizeMode.NoResize;
      WindowStartupLocation = WindowStartupLocation.CenterOwner;
      MinWidth = 360;
      MaxWidth = 640;
      Loaded += (o, e) => _dialog.PlaySound();
    }

    public bool IsModal { get; set; }
    public bool IsCloseButtonEnabled { get; set; }
    public Window ParentWindow { get; set; }
    public IntPtr ParentWindowHandle { get; set; }

    protected override void OnSourceInitialized(EventArgs e)
    {
      base.OnSourceInitialized(e);
      IntPtr parent = (ParentWindowHandle != IntPtr.Zero) ? ParentWindowHandle : _dialog.ParentWindowHandle;
      if (Owner == null && parent != IntPtr.Zero)
        new WindowInteropHelper(this).Owner = parent;
    }

    public new bool? ShowDialog()
    {
      Build();
      return base.ShowDialog();
    }

    public new void Show()
    {
      Build();
      base.Show();
    }

    private void Build()
    {
      _dialog.Result = TaskDialogResult.None;
      DockPanel root = new DockPanel();

      DockPanel header = new DockPanel { Background = _dialog.HeaderBackground };
      Image headerIcon = new Image { Source = TaskDialog.IconFor(_dialog.HeaderIcon), Width = 32, Height = 32, Margin = new Thickness(8) };
      DockPanel.SetDock(headerIcon, Dock.Left);
      header.Children.Add(headerIcon);
      header.Children.Add(Present(_dialog.Header, _dialog.HeaderForeground, 14));
      DockPanel.SetDock(header, Dock.Top);
      root.Children.Add(header);

      WrapPanel buttons = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(8) };
      AddButtons(buttons);
      DockPanel.SetDock(buttons, Dock.Bottom);

      if (_dialog.Footer != null)
      {
        DockPanel footer = new DockPanel { Margin = new Thickness(8, 0, 8, 0) };
        Image footerIcon = new Image { Source = TaskDialog.IconFor(_dialog.FooterIcon), Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) };
        DockPanel.SetDock(footerIcon, Dock.Left);
        footer.Children.Add(footerIcon);
        footer.Children.Add(Present(_dialog.Footer, null, 0));
        DockPanel.SetDock(footer, Dock.Bottom);
        root.Children.Add(footer);
      }
      root.Children.Add(buttons);

      StackPanel body = new StackPanel { Margin = new Thickness(8) };
      if (_dialog.Content != null)
        body.Children.Add(Present(_dialog.Content, null, 0));
      if (_dialog.Detail != null)
        body.Children.Add(new Expander { Header = "Details", Content = Present(_dialog.Detail, null, 0) });
      root.Children.Add(body);

      base.Content = root;
    }

    private static UIElement Present(object value, Brush foreground, double fontSize)
    {
      UIElement element = value as UIElement;
      if (element != null)
      {
        Panel oldParent = LogicalTreeHelper.GetParent(element) as Panel;
        if (oldParent != null)
          oldParent.Children.Remove(element);
        return element;
      }
      TextBlock text = new TextBlock { Text = (value != null) ? value.ToString() : String.Empty, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
      if (foreground != null)
        text.Foreground = foreground;
      if (fontSize > 0)
        text.FontSize = fontSize;
      return text;
    }

    private void AddButtons(Panel panel)
    {
      TaskDialogButton buttons = _dialog.TaskDialogButton;
      if ((buttons & TaskDialogButton.CustomButtons) != 0)
      {
        AddButton(panel, _dialog.Button1Text, TaskDialogResult.Button1, true);
        AddButton(panel, _dialog.Button2Text, TaskDialogResult.Button2, true);
        AddButton(panel, _dialog.Button3Text, TaskDialogResult.Button3, true);
      }
      else if (_dialog.Button1Text != null)
      {
        AddButton(panel, _dialog.Button1Text, TaskDialogResult.Button1, true);
      }
      AddStandard(panel, buttons, TaskDialogButton.Yes, "Yes", TaskDialogResult.Yes, true);
      AddStandard(panel, buttons, TaskDialogButton.No, "No", TaskDialogResult.No, false);
      AddStandard(panel, buttons, TaskDialogButton.OK, "OK", TaskDialogResult.OK, true);
      AddStandard(panel, buttons, TaskDialogButton.Proceed, "Proceed", TaskDialogResult.Proceed, true);
      AddStandard(panel, buttons, TaskDialogButton.Abort, "Abort", TaskDialogResult.Abort, false);
      AddStandard(panel, buttons, TaskDialogButton.Retry, "Retry", TaskDialogResult.Retry, true);
      AddStandard(panel, buttons, TaskDialogButton.Ignore, "Ignore", TaskDialogResult.Ignore, true);
      AddStandard(panel, buttons, TaskDialogButton.Close, "Close", TaskDialogResult.Close, false);
      AddStandard(panel, buttons, TaskDialogButton.Cancel, "Cancel", TaskDialogResult.Cancel, false);
    }

    private void AddStandard(Panel panel, TaskDialogButton buttons, TaskDialogButton which, string text, TaskDialogResult result, bool positive)
    {
      if ((buttons & which) == which)
        AddButton(panel, text, result, positive);
    }

    private void AddButton(Panel panel, string text, TaskDialogResult result, bool positive)
    {
      if (String.IsNullOrEmpty(text))
        return;
      Button button = new Button { Content = text, MinWidth = 75, Margin = new Thickness(4, 0, 0, 0) };
      button.IsDefault = (result == _dialog.DefaultResult);
      button.IsCancel = (result == TaskDialogResult.Cancel);
      button.Click += (o, e) =>
      {
        _dialog.Result = result;
        if (IsModal)
          DialogResult = positive;
        else
          Close();
      };
      panel.Children.Add(button);
    }
  }
}
