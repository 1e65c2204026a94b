using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base interface for a view model,
    /// a view model typically exposes a 'view' object which is the XAML page used
    /// to render the model.  The view model is described
    /// by an interface, allowing the internal implementation of the view to be
    /// replaced (useful for testing)           
    /// </summary>
    public interface IViewModel
    {
        /// <summary>
        /// The view is typed as IView here so callers need not know the concrete XAML type.
        /// </summary>
        IView View { get; }
    }

    public interface IViewModel<TView> : IViewModel where TView : FrameworkElement, IView
    {
        /// <summary>
        /// Hides the untyped View so typed callers get the concrete element.
        /// </summary>
        new TView View { get; }
    }
}
