/*
 * Popup state exposing its WPF Popup parent, focus target, lock flag and whether a key closed it.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Jalvador.SharedLibrary
{
    public interface IPopup
    {
        bool ClosedByKey { get; }
        Popup LogicalParent { get; }
        IInputElement FocusTarget { get; }
        bool Locked { get; set; }
    }
}
