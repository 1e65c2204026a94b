using Jalvador.MotionPerfect.Editor;
using System.Windows;

namespace Jalvador.MotionPerfect.Editor
{
    // Used by the annotation code to decide where in the line it should be placed
    /// <summary>
    /// This is for the 'hidden' register solution when the annotation control does not 
    /// conform to the three standard decoration positions.  DON'T USE IT.
    /// </summary>
    internal interface IAnnotationRuntimePosition
    {
        /// <summary>
        /// Called with the line's alignment, so controls placed outside the standard decoration
        /// positions can position themselves.
        /// </summary>
        void LineAlignmentNotification(HorizontalAlignment halign, VerticalAlignment valign);
    }
}
