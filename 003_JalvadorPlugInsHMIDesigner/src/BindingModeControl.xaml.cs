/*
 * Handles a context-menu item click that changes the binding mode of the PropertyDataBinding set
 * as the menu's DataContext, then revalidates that binding.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.HMIComponents;

namespace Jalvador.PlugIns.HMIDesigner {
    /// <summary>
    /// Interaction logic for BindingModeControl.xaml
    /// </summary>
    public partial class BindingModeControl : UserControl {
        public BindingModeControl() {
            InitializeComponent();
        }

        private void OnMode_Click(object sender, RoutedEventArgs e) {
            // Assumes OneWay or TwoWay only.
            var srcMenuItem = sender as MenuItem;
            if (srcMenuItem == null)
                return;
            var contextMenu = srcMenuItem.Parent as ContextMenu;
            if (contextMenu == null)
                return;

            var binding = contextMenu.DataContext as PropertyDataBinding;
            if (binding == null)
                return;

            // The mode is changed only once a validator has been found, so the binding is never
            // left with a new mode that has not been revalidated.
            var validator = ValidatorHelper.GetValidator( contextMenu );
            if (validator == null)
                return;

            // The unboxing cast needs Tag to hold a boxed TGDLib.HMIBindingMode; any other value
            // throws.
            binding.Mode = (TGDLib.HMIBindingMode)srcMenuItem.Tag;
            binding.ValidateAgainst( validator );
        }
    }
}
