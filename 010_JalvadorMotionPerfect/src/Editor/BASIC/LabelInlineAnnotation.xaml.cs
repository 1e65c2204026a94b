/*
 * Shows an inline box beside the caret that offers a jump to a code label's line. Display stores
 * the editor and label and adds the box as an editor annotation. The button moves to the stored
 * line, and Hide removes the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Rendering;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
  public partial class LabelInlineAnnotation : UserControl
  {
    ProgramEditor _editor;
    int _labelLine;
    string _labelName;

    public LabelInlineAnnotation()
    {
      InitializeComponent();
    }

    private void ButtonGoToLabel_Click( object sender, RoutedEventArgs e )
    {
      _editor.GotoLine( _labelLine );
    }
    
    public void Display( ProgramEditor editor, CodeLabel label )
    {
      if( editor == null )
      {
        throw new ArgumentNullException( "editor" );
      }
      if( label == null )
      {
        throw new ArgumentNullException( "label" );
      }

      _editor = editor;
      _labelLine = label.Line;
      _labelName = label.Name;

      // The box is anchored at the end of the selection if there is one, otherwise at the caret,
      // as a column relative to the start of the caret line. The line passed on is the one-based
      // line number minus one.
      var line = _editor.Document.GetLineByNumber( _editor.CaretPosition.Line );
      int lineTextRelativeOffset = ( _editor.TextArea.Selection.IsEmpty ? _editor.TextArea.Caret.Offset : _editor.TextArea.Selection.SurroundingSegment.EndOffset ) - line.Offset;
      _editor.Annotations.AddAnnotation( _editor.CaretPosition.Line - 1, lineTextRelativeOffset, this, AnnotationLayer.AnnotationBehaviour.AutoYPosition | AnnotationLayer.AnnotationBehaviour.AutoXPosition, 700 );
    }

    public void Hide()
    {
      if( _editor != null && Visibility == Visibility.Visible )
      {
        _editor.Annotations.RemoveAnnotation( this );
      }
    }
  }
}
