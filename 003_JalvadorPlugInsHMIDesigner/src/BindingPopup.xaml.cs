/*
 * Edits a PropertyDataBinding held in DataContext for the property descriptor held in Tag.
 * Applying, whether from a button or the Enter key, validates the binding and then either assigns
 * it to the descriptor's PropertyHost and closes, or keeps the popup open and shows an error
 * tooltip on the apply button. Deleting clears the host's binding and closes.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner {
    /// <summary>
    /// Interaction logic for BindingPopup.xaml
    /// </summary>
    public partial class BindingPopup : EditorPopup {
        public override IInputElement FocusTarget {
            get {
                return __MCSource;
            }
        }

        // Error tooltip content (lazy).
        IncompleteItemError _errorTooltipContent;

        public BindingPopup() {
            Locked = true;
            this.InitializeComponent();
            // The source control's MinWidth is bound to its own ActualWidth through
            // GrowOnlyConverter, with a start value of 100.
            __MCSource.SetBinding(
                FrameworkElement.MinWidthProperty,
                new Binding() {
                    Path = new PropertyPath("ActualWidth"),
                    Source = __MCSource,
                    Converter = new GrowOnlyConverter() { StartValue = 100 }
                });
            // The error tooltip stays up only while the pointer is over the apply button.
            __btnApply.MouseLeave += (s, a) => HideErrorTooltip();
        }

        protected override void OnEnterPressed(KeyEventArgs e) {
            // The key flag is set before ApplyAndClose runs, because that call may close the
            // popup.
            _isClosedByKey = true;
            ApplyAndClose();
        }

        private void ShowErrorTooltipFor(string itemDescription) {
            // The tooltip content is built once on the first error and then reused; later errors
            // only replace ItemString.
            if (_errorTooltipContent == null)
                _errorTooltipContent = new IncompleteItemError(Localizable.StrIncompleteOrFaultyBinding);
            _errorTooltipContent.ItemString = itemDescription;
            ShowErrorTooltipFor(__btnApply, _errorTooltipContent, 2000);
        }

        protected override void ApplyAndClose() {

            // Check tag and context
            var hmiPropertyDesc = Tag as HMIPropertyItemDescriptor;
            var theBinding = this.DataContext as PropertyDataBinding;
            // Without a binding, or without a source on it, the popup closes and nothing is
            // assigned to the host.
            if (theBinding == null) {
                ForceClose(false);
                return;
            }
            if (theBinding.MCSource == null) {
                ForceClose(false);
                return;
            }

            // The result of ValidateAgainst decides the outcome: a valid binding is committed, and
            // an invalid one leaves the popup open with an error naming the source's UIString.
            var validator = ValidatorHelper.GetValidator( this );
            theBinding.ValidateAgainst( validator );
            if (theBinding.IsValid) {
                // Tag must hold an HMIPropertyItemDescriptor for the binding to be committed here.
                hmiPropertyDesc.PropertyHost.Binding = theBinding;
                ForceClose(false);
            }
            else {
                ShowErrorTooltipFor(theBinding.MCSource.UIString);
            }
        }

        private void BindingDelete_Click(object sender, RoutedEventArgs e) {
            var btn = sender as FrameworkElement;
            if (btn == null)
                return;

            // Check tag and context
            var hmiPropertyDesc = Tag as HMIPropertyItemDescriptor;
            // The host's binding is cleared and DataContext is dropped before closing, so the
            // popup no longer refers to the removed binding.
            hmiPropertyDesc.PropertyHost.Binding = null;

            this.DataContext = null;
            ForceClose(false);
        }
    }
}
