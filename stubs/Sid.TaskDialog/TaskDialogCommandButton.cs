// Stand-in for the Sid.TaskDialog library's command-link button and its header (title, details, icon).
using System.Windows;
using System.Windows.Controls;

namespace Sid.Windows.Controls
{
  public class TaskDialogCommandButton : Button
  {
    public TaskDialogCommandButton()
    {
      HorizontalContentAlignment = HorizontalAlignment.Left;
      Margin = new Thickness(2);
    }

    /// <summary>The button's content, usually a TaskDialogCommandButtonHeader.</summary>
    public object Header
    {
      get { return Content; }
      set { Content = value; }
    }
  }

  public class TaskDialogCommandButtonHeader : ContentControl
  {
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(TaskDialogCommandButtonHeader), new PropertyMetadata(null, OnChanged));
    public static readonly DependencyProperty DetailsProperty = DependencyProperty.Register("Details", typeof(string), typeof(TaskDialogCommandButtonHeader), new PropertyMetadata(null, OnChanged));
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(UIElement), typeof(TaskDialogCommandButtonHeader), new PropertyMetadata(null, OnChanged));

    private readonly TextBlock _title = new TextBlock { FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock _details = new TextBlock { TextWrapping = TextWrapping.Wrap };
    private readonly ContentPresenter _icon = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };

    public TaskDialogCommandButtonHeader()
    {
      StackPanel texts = new StackPanel();
      texts.Children.Add(_title);
      texts.Children.Add(_details);
      DockPanel panel = new DockPanel();
      DockPanel.SetDock(_icon, Dock.Left);
      panel.Children.Add(_icon);
      panel.Children.Add(texts);
      Content = panel;
    }

    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }

    public string Details
    {
      get { return (string)GetValue(DetailsProperty); }
      set { SetValue(DetailsProperty, value); }
    }

    public UIElement Icon
    {
      get { return (UIElement)GetValue(IconProperty); }
      set { SetValue(IconProperty, value); }
    }

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TaskDialogCommandButtonHeader header = (TaskDialogCommandButtonHeader)d;
      header._title.Text = header.Title;
      header._details.Text = header.Details;
      header._details.Visibility = string.IsNullOrEmpty(header.Details) ? Visibility.Collapsed : Visibility.Visible;
      header._icon.Content = header.Icon;
    }
  }
}
