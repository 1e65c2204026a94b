using System;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// ViewModel base class, implements the <see cref="IViewModel"/> interface
    /// </summary>
    public class ViewModel<TView> : NotifyPropertyChangedBase, IViewModel<TView> where TView : FrameworkElement, IView
    {
        public TView View
        {
            get
            {
                // Created on first access and not before, with DataContext pointing back to this
                // model so bindings resolve against it.
                if (_view == null)
                {
                    // Create view
                    _view = _viewCreator();
                    _view.DataContext = this;
                    NotifyPropertyChanged("View");
                }
                return _view;   
            }
        }
        private TView _view;
        private Func<TView> _viewCreator;

        IView IViewModel.View
        {
            get         
            {
                  return View;
            }
        }

        /// <summary>
        /// Event raised after the model is changed
        /// </summary>
        public event EventHandler ModelChanged;

        public ViewModel(Func<TView> viewCreator)
        {
            if (viewCreator == null)
                throw new ArgumentNullException("viewCreator");
            _viewCreator = viewCreator;
        }
        
        /// <summary>
        /// Notifies listeners that the model has been changed.
        /// </summary>
        protected void RaiseModelChanged()
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // cause a null reference.
            var ev = ModelChanged;
            if (ev != null)
                ev(this, EventArgs.Empty);
        }
    }
}
