/*
 * Registers an inherited attached property holding an IBindingAndEventActionValidator, so a value
 * set on one element is read by its descendants.
 */
using System.Windows;
using Jalvador.HMIComponents;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class ValidatorHelper
    {
        public static readonly DependencyProperty ValidatorProperty =
        DependencyProperty.RegisterAttached("Validator",
        typeof(IBindingAndEventActionValidator),
        typeof(ValidatorHelper),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Returns null when no ancestor sets the property, because the default value is null.
        /// </summary>
        public static IBindingAndEventActionValidator GetValidator(DependencyObject obj)
        {
            return obj.GetValue(ValidatorProperty) as IBindingAndEventActionValidator;
        }

        public static void SetValidator(DependencyObject obj, IBindingAndEventActionValidator value)
        {
            obj.SetValue(ValidatorProperty, value);
        }
    }
}
