using System;
using System.Windows;
using System.Windows.Markup;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The MultiStyleExtension type can combine several styles in once style (Multi-Style).
    /// </summary>

    [MarkupExtensionReturnType(typeof(System.Windows.Style))]
    public class MultiStyleExtension : MarkupExtension
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inputResourceKeys">The string that contains several resource keys.</param>
        public MultiStyleExtension(string inputResourceKeys)
        {
            if (inputResourceKeys == null)
                throw new ArgumentNullException("inputResourceKeys");

            // Parse the resource keys
            resourceKeys = inputResourceKeys.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (resourceKeys.Length == 0)
                throw new ArgumentException(Jalvador.SharedLibrary.Properties.Localizable.StrNoInputResourceKeysSpecified);
        }


        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // New style that will be returned by the extension.
            Style result = new Style();

            // Parse each resource key.
            foreach (string resourceKey in resourceKeys)
            {
                //In case there is the key "." that has been set, return the style for the calling class.
                object key = resourceKey;

                // "." stands for the implicit style keyed by the target object's own type.
                if (resourceKey == ".")
                {
                    // The target object may be null at template or deferred load time, which would
                    // make GetType throw.
                    IProvideValueTarget variableProvider = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
                    key = variableProvider.TargetObject.GetType();
                }

                // Create the StaticResourceExtension for the current resource key.
                // Get the style for the current resource key, and merge it in the final style.
                Style style = new StaticResourceExtension(key).ProvideValue(serviceProvider) as Style;

                if (style == null)
                    throw new InvalidOperationException(Jalvador.SharedLibrary.Properties.Localizable.StrCouldNotFindStyleWithResourceKey + resourceKey + ".");

                // Merged in order, so later keys win: their setters are appended after earlier
                // ones.
                result.Merge(style);
            }

            return result;
        }

        // The keys to search in resources.
        private string[] resourceKeys;
    }

    /// <summary>
    /// Extension methods to handle the style merging.
    /// </summary>
    public static class MultiStyleMethods
    {
        /// <summary>
        /// Merges the second style with the first style.
        /// Duplicate setters are replaced by the ones in the second style.
        /// </summary>
        /// <param name="style1">The destination style.</param>
        /// <param name="style2">The source style.</param>
        public static void Merge(this Style style1, Style style2)
        {
            if (style1 == null)
                throw new ArgumentNullException("style1");
            if (style2 == null)
                throw new ArgumentNullException("style2");

            // No targetType defined in the first style: use the one defined by the second style.
            // Common targetType defined: use the most derived one.
            if (style1.TargetType.IsAssignableFrom(style2.TargetType))
                style1.TargetType = style2.TargetType;

            // If the style2 is based on another style, parse first this 'ancestor'.
            if (style2.BasedOn != null)
                style1.Merge(style2.BasedOn);

            // Foreach setter in the second style, add the setter to the first style.
            foreach (SetterBase setterBase in style2.Setters)
                style1.Setters.Add(setterBase);

            // Foreach trigger in the second style, add the trigger to the first style.
            foreach (TriggerBase triggerBase in style2.Triggers)
                style1.Triggers.Add(triggerBase);

            // Foreach resource declared in the second style, add the resource to the first style too.
            foreach (object key in style2.Resources.Keys)
                style1.Resources[key] = style2.Resources[key];
        }

    }
}
