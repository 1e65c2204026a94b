/*
 * A non-generic view model with its view and a model-changed event. The generic form uses new to
 * hide View with the exact view type.
 */
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface IViewModel : INotifyPropertyChanged
    {
        IView View { get; }
        event System.EventHandler ModelChanged;
    }

    public interface IViewModel<TView> : IViewModel where TView : IView
    {
        new TView View { get; }
    }
}
