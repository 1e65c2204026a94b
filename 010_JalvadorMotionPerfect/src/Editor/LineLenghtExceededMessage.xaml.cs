/*
 * A balloon-shaped message control that implements IAnnotationRuntimePosition. Whatever places it
 * next to a line can report its alignment, and the corner of the balloon's pointer follows that
 * alignment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// Interaction logic for LineLengthExceededMessage.xaml
    /// </summary>
    public partial class LineLengthExceededMessage : ContentControl, IAnnotationRuntimePosition
    {
        public LineLengthExceededMessage()
        {
            InitializeComponent();
        }

        #region IAnnotationRuntimePosition Members

        /// <summary>
        /// Right alignment puts the pointer on the right, and any other horizontal value puts it on
        /// the left. Top puts it at the top, and any other vertical value (Center, Bottom, Stretch)
        /// puts it at the bottom. For example, Center with Top gives TopLeft.
        /// </summary>
        public void LineAlignmentNotification(HorizontalAlignment halign, VerticalAlignment valign)
        {
            if (halign == HorizontalAlignment.Right)
            {
                if (valign != VerticalAlignment.Top) __Balloon.PointerPosition = BalloonDecorator.BalloonPointerPosition.BottomRight;
                else __Balloon.PointerPosition = BalloonDecorator.BalloonPointerPosition.TopRight;
            }
            else
            {
                if (valign != VerticalAlignment.Top) __Balloon.PointerPosition = BalloonDecorator.BalloonPointerPosition.BottomLeft;
                else __Balloon.PointerPosition = BalloonDecorator.BalloonPointerPosition.TopLeft;
            }
        }
        #endregion
    }
}
