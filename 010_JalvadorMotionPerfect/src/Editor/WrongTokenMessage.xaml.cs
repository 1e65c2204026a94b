using System.Windows;
using System.Windows.Controls;

using Jalvador.MotionPerfect.LocalResources;

using ICSharpCode.AvalonEdit.Indentation;

namespace Jalvador.MotionPerfect.Editor
{
    /// ----------------------------------------------------------------
    ///  <summary>
    ///  Used to highlight an offending controller token - typically thrown up 
    ///  by a TB controller failing to recognise a new token in use within an specific MC_CONFIG file
    /// </summary>
    
    public partial class WrongTokenMessage : ContentControl, IAnnotationRuntimePosition
    {
        public WrongTokenMessage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps the alignment reported by the annotation layer to a balloon pointer corner. Right
        /// gives a right-hand pointer and anything else a left one. Top gives the top corner and
        /// any other vertical alignment the bottom.
        /// </summary>
        public void LineAlignmentNotification(HorizontalAlignment halign, VerticalAlignment valign)
        {
            if (halign == HorizontalAlignment.Right)
            {
                __Balloon.PointerPosition = valign == VerticalAlignment.Top ?
                    Jalvador.SharedLibrary.BalloonDecorator.BalloonPointerPosition.RightTop :
                    Jalvador.SharedLibrary.BalloonDecorator.BalloonPointerPosition.RightBottom;
            }

            else
            {
                __Balloon.PointerPosition = valign == VerticalAlignment.Top ?
                    Jalvador.SharedLibrary.BalloonDecorator.BalloonPointerPosition.LeftTop :
                    Jalvador.SharedLibrary.BalloonDecorator.BalloonPointerPosition.LeftBottom;
            }
        }
      
    }
}
