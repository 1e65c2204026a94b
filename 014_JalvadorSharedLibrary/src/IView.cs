/*
 * A view contract mirroring WPF Visual.TransformToVisual.
 */
using System.Windows;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    public interface IView
    {
        GeneralTransform TransformToVisual(Visual visual);
    }
}
