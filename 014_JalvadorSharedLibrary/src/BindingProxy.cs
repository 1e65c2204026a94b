using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// This class is used to provide a "dummy" freezable that is instantiated in XAML and 
    /// is setup to bind to a data context. It can then be bound in a resource dictionary.
    /// </summary>
    public class BindingProxy : Freezable
    {
        #region Overrides of Freezable

        /// <summary>
        /// Freezable requires this override to create new instances when it clones or freezes.
        /// Without it, copies of the proxy cannot be made.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #endregion

        /// <summary>
        /// Default null. Because this class derives from Freezable, a binding on Data can pick up
        /// the inherited data context even from inside a resource dictionary.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
    }
}
