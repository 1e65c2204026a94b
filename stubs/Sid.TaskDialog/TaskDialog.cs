// Stand-in for the Sid.TaskDialog library's TaskDialog: holds what the caller sets, lays it out in a
// TaskDialogWindow and reports which button closed it.
using System;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Sid.Windows.Controls
{
  public class TaskDialog
  {
    public static BitmapImage IconStop = FromSystemIcon(System.Drawing.SystemIcons.Error);
    public static BitmapImage IconInformation = FromSystemIcon(System.Drawing.SystemIcons.Information);
    public static BitmapImage IconWarning = FromSystemIcon(System.Drawing.SystemIcons.Warning);
    public static BitmapImage IconQuestion = FromSystemIcon(System.Drawing.SystemIcons.Question);
    public static BitmapImage IconShield = FromSystemIcon(System.Drawing.SystemIcons.Shield);

    private readonly TaskDialogWindow _window;

    public TaskDialog()
    {
      TaskDialogButton = TaskDialogButton.OK;
      _window = new TaskDialogWindow(this);
    }

    public object Header { get; set; }
    public TaskDialogIcon HeaderIcon { get; set; }
    public Brush HeaderBackground { get; set; }
    public Brush HeaderForeground { get; set; }
    public object Content { get; set; }
    public object Detail { get; set; }
    public object Footer { get; set; }
    public TaskDialogIcon FooterIcon { get; set; }
    public string Button1Text { get; set; }
    public string Button2Text { get; set; }
    public string Button3Text { get; set; }
    public TaskDialogButton TaskDialogButton { get; set; }
    public TaskDialogResult DefaultResult { get; set; }
    public TaskDialogSound SystemSound { get; set; }
    public IntPtr ParentWindowHandle { get; set; }
    public TaskDialogResult Result { get; internal set; }

    public TaskDialogWindow TaskDialogWindow
    {
      get { return _window; }
    }

    /// <summary>Shows the dialog; a modal window blocks until it closes.</summary>
    public TaskDialogResult Show()
    {
      if (_window.IsModal)
        _window.ShowDialog();
      else
        _window.Show();
      return Result;
    }

    internal void PlaySound()
    {
      switch (SystemSound)
      {
        case TaskDialogSound.Asterisk: SystemSounds.Asterisk.Play(); break;
        case TaskDialogSound.Exclamation: SystemSounds.Exclamation.Play(); break;
        case TaskDialogSound.Error: SystemSounds.Hand.Play(); break;
        case TaskDialogSound.Question: SystemSounds.Question.Play(); break;
      }
    }

    internal static BitmapImage IconFor(TaskDialogIcon icon)
    {
      switch (icon)
      {
        case TaskDialogIcon.Information: return IconInformation;
        case TaskDialogIcon.Warning: return IconWarning;
        case TaskDialogIcon.Error: return IconStop;
        case TaskDialogIcon.Shield: return IconShield;
        case TaskDialogIcon.Application: return FromSystemIcon(System.Drawing.SystemIcons.Application);
        default: return null;
      }
    }

    private static BitmapImage FromSystemIcon(System.Drawing.Icon icon)
    {
      try
      {
        MemoryStream stream = new MemoryStream();
        using (System.Drawing.Bitmap bmp = icon.ToBitmap())
          bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
        stream.Position = 0;
        BitmapImage image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        image.Freeze();
        return image;
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
