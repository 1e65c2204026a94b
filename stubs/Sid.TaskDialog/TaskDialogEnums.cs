// Stand-in for the Sid.TaskDialog library's enumerations: the values the project names.
using System;

namespace Sid.Windows.Controls
{
  /// <summary>Which button closed the dialog. The first custom button answers to all three of its names.</summary>
  public enum TaskDialogResult
  {
    None = 0,
    OK,
    Ok = OK,
    Cancel,
    ButtonCancel = Cancel,
    Yes,
    No,
    Retry,
    Abort,
    Ignore,
    Proceed,
    Close,
    Button1,
    CustomButton1 = Button1,
    CommandButton1 = Button1,
    Button2,
    Button3
  }

  /// <summary>The standard buttons shown at the bottom of the dialog; combinations are or-ed.</summary>
  [Flags]
  public enum TaskDialogButton
  {
    None = 0,
    OK = 0x0001,
    Ok = OK,
    Cancel = 0x0002,
    Yes = 0x0004,
    No = 0x0008,
    Retry = 0x0010,
    Abort = 0x0020,
    Ignore = 0x0040,
    Proceed = 0x0080,
    Close = 0x0100,
    CustomButtons = 0x0200,
    Custom = CustomButtons,
    OKCancel = OK | Cancel,
    YesNo = Yes | No,
    YesNoCancel = Yes | No | Cancel,
    RetryCancel = Retry | Cancel,
    ProceedCancel = Proceed | Cancel,
    AbortRetryIgnore = Abort | Retry | Ignore
  }

  public enum TaskDialogIcon
  {
    None,
    Information,
    Warning,
    Error,
    Shield,
    Application
  }

  public enum TaskDialogSound
  {
    None,
    Asterisk,
    Exclamation,
    Error,
    Question
  }
}
