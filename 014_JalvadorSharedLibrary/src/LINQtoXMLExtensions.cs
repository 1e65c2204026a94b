using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Reflection;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Reads typed values from XML by calling the explicit conversion operators that XElement and
    /// XAttribute declare. The operators are found once by reflection and matched by return type.
    /// </summary>
    public static class LINQtoXMLExtensions
    {
        #region Fields

        private static readonly Type _typeXElement = typeof(XElement);
        private static readonly Type _typeXAttribute = typeof(XAttribute);
        private const string _explicitConvertorName = "op_Explicit";

        /// <summary>
        /// Every public static op_Explicit on XElement. The one whose return type equals the
        /// requested type is the one used, so nullable targets such as int? work as well.
        /// </summary>
        private static MethodInfo[] _xElementConvertors = _typeXElement.GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Where(mi => mi.Name == _explicitConvertorName).ToArray();
        private static MethodInfo[] _xAttributeConvertors = _typeXAttribute.GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Where(mi => mi.Name == _explicitConvertorName).ToArray();

        #endregion

        #region Methods

        /// <summary>
        /// Retrieve a specific attribute of a node
        /// </summary>
        /// <typeparam name="T">Type of attribute to retrieve</typeparam>
        /// <param name="element">XML node from which to retrieve attribute</param>
        /// <param name="name">Name of desired attribute</param>
        /// <param name="defaultValue">Value to return if attribute is missing or null</param>
        public static T GetAttributeValueOrDefault<T>(this XElement element, XName name, T defaultValue)
        {
            if (element != null)
            {
                XAttribute attribute = element.Attribute(name);
                if (attribute != null)
                {
                    return GetValueOrDefault<T>(attribute, defaultValue);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Retrieve a specific child node
        /// </summary>
        /// <typeparam name="T">Type of child node value to retrieve</typeparam>
        /// <param name="element">XML node in which to search for the child</param>
        /// <param name="name">Name of desired child node</param>
        /// <param name="defaultValue">Value to return if node is missing or null</param>
        public static T GetValueOrDefault<T>(this XElement element, XName name, T defaultValue)
        {
            // A null element or a missing child both end up as a null node, which yields the
            // default.
            XElement node = (element == null) ? null : element.Element(name);
            object value = GetValueOrNull(node, typeof(T));
            if (value == null)
            {
                return defaultValue;
            }
            return (T)value;
        }

        /// <summary>
        /// Retrieve a specific child node
        /// </summary>
        /// <typeparam name="T">Type of child node value to retrieve</typeparam>
        /// <param name="element">XML node in which to search for the child</param>
        /// <param name="defaultValue">Value to return if node is missing or null</param>
        public static T GetValueOrDefault<T>(this XElement element, T defaultValue)
        {
            object value = GetValueOrNull(element, typeof(T));
            if (value == null)
            {
                return defaultValue;
            }
            return (T)value;
        }

        /// <summary>
        /// Returns null for a missing element, an enum text that names no member, a type with no
        /// matching operator, or any conversion failure. Every exception is swallowed.
        /// </summary>
        public static object GetValueOrNull(this XElement element, Type type)
        {
            if (element != null)
            {
                try
                {
                    if (type.IsEnum)
                    {
                        // Only exact, case-sensitive member names pass. Numeric text or other
                        // casing gives null rather than a parsed value.
                        if (Enum.IsDefined(type, element.Value))
                        {
                            return Enum.Parse(type, element.Value);
                        }
                    }
                    else
                    {
                        // With no operator for the type, convertor is null and Invoke throws. The
                        // catch below turns that into null.
                        MethodInfo convertor = _xElementConvertors.FirstOrDefault(mi => mi.ReturnType == type);
                        // Parse errors from the operator arrive wrapped in
                        // TargetInvocationException and also end as null.
                        return convertor.Invoke(null, new object[] { element });
                    }
                }
                catch (TargetInvocationException)
                {
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieve a specific attribute of a node
        /// </summary>
        /// <typeparam name="T">Type of attribute to retrieve</typeparam>
        /// <param name="attribute">XML attribute to retrieve</param>
        /// <param name="defaultValue">Value to return if attribute is missing or null</param>
        public static T GetValueOrDefault<T>(this XAttribute attribute, T defaultValue)
        {
            object value = GetValueOrNull(attribute, typeof(T));
            if (value == null)
            {
                return defaultValue;
            }
            return (T)value;
        }

        /// <summary>
        /// Same rules as the XElement overload, applied to the attribute value.
        /// </summary>
        public static object GetValueOrNull(this XAttribute attribute, Type type)
        {
            if (attribute != null)
            {
                try
                {
                    if (type.IsEnum)
                    {
                        if (Enum.IsDefined(type, attribute.Value))
                        {
                            return Enum.Parse(type, attribute.Value ?? "");
                        }
                    }
                    else
                    {
                        MethodInfo convertor = _xAttributeConvertors.FirstOrDefault(mi => mi.ReturnType == type);
                        return convertor.Invoke(null, new Object[] { attribute });
                    }
                }
                catch (TargetInvocationException)
                {
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        #endregion

    }
}
