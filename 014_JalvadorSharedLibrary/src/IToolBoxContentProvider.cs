/*
 * Supplies the UI element shown as toolbox content.
 */
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IToolBoxContentProvider
    {
        UIElement ToolBoxContent { get; }
    }
}
