/*
 * Message box shown during a wait, with settable text and the debug step line's background.
 */
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Rendering;

namespace Jalvador.MotionPerfect.Editor
{
  public partial class WaitOperationMessage : UserControl
  {
    public WaitOperationMessage()
    {
      // Runs on Loaded, after InitializeComponent has created __body.
      this.Loaded += delegate
      {
        __body.Background = LineBackgroundDecorator.s_colorLineDebugStep.Background.GetBrush( null );
      };

      InitializeComponent();
    }

    public void SetText( string text )
    {
      if( __text != null )
        __text.Text = text;
    }
  }
}
