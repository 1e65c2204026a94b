/*
 * Links a control to its tool and names the element to focus.
 */
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IToolControl
    {
        ITool Tool { get; }
        IInputElement DefaultFocusedElement { get; }
    }
}
