/*
 * Overrides the default style key so WPF looks up a style keyed to this type rather than its base.
 */
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public class AutoGreyableImage : AlignedImage
    {
        static AutoGreyableImage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoGreyableImage), new FrameworkPropertyMetadata(typeof(AutoGreyableImage)));
        }
    }
}
