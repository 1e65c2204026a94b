/*
 * One-way binding converter that turns an XElement or XAttribute into the requested target type
 * through GetValueOrNull. Any other input returns Binding.DoNothing, which leaves the target
 * unchanged.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Windows.Data;
using System.Globalization;

namespace Jalvador.SharedLibrary
{
    public class LinqToXmlConverter : Singleton<LinqToXmlConverter>, IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            XElement element = value as XElement;
            if (element != null) return element.GetValueOrNull(targetType);
            XAttribute attribute = value as XAttribute;
            if (attribute != null) return attribute.GetValueOrNull(targetType);
            return Binding.DoNothing;
        }

        /// <summary>
        /// Always returns DoNothing, so edits in the bound target are never written back to the
        /// XML.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
