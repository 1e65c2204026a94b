/*
 * Brings host objects into the script's value set, and supplies the type names, text forms and
 * equality rule used on those values. FromHost is applied to values coming from the host, as
 * ScriptContext.SetVariable does. TypeName, ToText and AreEqual handle the listed kinds, with a
 * fallback for anything else. Uninitialized and Void are bare objects, recognised by reference
 * only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Jalvador.SharedLibrary.ScriptEngine
{
    /// <summary>
    /// The script's values are plain objects: null, bool, long, double, string and List&lt;object&gt;.
    /// </summary>
    internal static class ScriptValue
    {
        /// <summary>A variable declared without a value.</summary>
        public static readonly object Uninitialized = new object();
        /// <summary>What a function that ends without 'return value' gives back.</summary>
        public static readonly object Void = new object();

        /// <summary>
        /// Order matters: string is tested before IEnumerable, or "ab" would turn into a list of
        /// two one-character strings. Any other enumerable, a List&lt;object&gt; included, is
        /// copied into a new list, converting each item and any nested collections.
        /// </summary>
        public static object FromHost(object value)
        {
            if (value == null || value is bool || value is long || value is double || value is string)
                return value;
            if (value is int || value is uint || value is short || value is ushort || value is byte || value is sbyte)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is ulong)
                return unchecked((long)(ulong)value);
            if (value is float || value is decimal)
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (value is char)
                return value.ToString();
            // An enum becomes its underlying number, not its name.
            if (value is Enum)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            var list = value as IEnumerable;
            if (list != null)
            {
                var result = new List<object>();
                foreach (object item in list)
                    result.Add(FromHost(item));
                return result;
            }
            // Anything else is kept only as its ToString text.
            return value.ToString();
        }

        public static string TypeName(object value)
        {
            if (value == null) return "null";
            if (value is bool) return "Boolean";
            if (value is long) return "integer";
            if (value is double) return "real";
            if (value is string) return "string";
            if (value is List<object>) return "collection";
            // Other objects, the two markers included, fall back to the CLR type name, which for a
            // bare object is 'Object'.
            return value.GetType().Name;
        }

        public static string ToText(object value)
        {
            // null prints as nothing and strings print without quotes. double uses the invariant
            // culture, so 2.5 never prints as '2,5'. Lists print recursively: a list of 1, "a" and
            // null gives '[1, a, ]'.
            if (value == null) return string.Empty;
            if (value is bool) return ((bool)value) ? "true" : "false";
            if (value is double) return ((double)value).ToString(CultureInfo.InvariantCulture);
            if (value is long) return ((long)value).ToString(CultureInfo.InvariantCulture);
            var list = value as List<object>;
            if (list != null)
            {
                var sb = new StringBuilder("[");
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(", ");
                    sb.Append(ToText(list[i]));
                }
                return sb.Append(']').ToString();
            }
            return value.ToString();
        }

        public static bool AreEqual(object a, object b)
        {
            // null equals only null.
            if (a == null || b == null) return a == b;
            // Numbers compare across kinds by converting to double, so 1 equals 1.0.
            if ((a is long || a is double) && (b is long || b is double))
                return Convert.ToDouble(a) == Convert.ToDouble(b);
            var la = a as List<object>;
            var lb = b as List<object>;
            // Lists are equal when their lengths match and each pair of items is equal by this
            // same rule.
            if (la != null && lb != null)
            {
                if (la.Count != lb.Count) return false;
                for (int i = 0; i < la.Count; i++)
                    if (!AreEqual(la[i], lb[i])) return false;
                return true;
            }
            // Remaining cases use Equals. Strings compare by content with case, and values of
            // different kinds, such as true and 1, are unequal.
            return a.Equals(b);
        }
    }
}
