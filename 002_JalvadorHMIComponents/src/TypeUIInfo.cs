/*
 * Pairs a .NET type with the display text, the image URI and the WPF KeyBinding used to present
 * it. All four are settable properties; the parameterless constructor leaves them null.
 */
using System;
using System.Windows.Input;

namespace Jalvador.HMIComponents
{
    public class TypeUIInfo 
    {
        public Type Type{ get; set; }

        public string Text{get; set;}

        public Uri Image{get; set;}
        /// <summary>
        /// default key binding to add things to a sequence
        /// </summary>
        public KeyBinding KeyBinding { get; set; }

        /// <summary>
        /// The parameter order differs from the property order: text and image come before the
        /// type, and the key binding comes last.
        /// </summary>
        public TypeUIInfo(string text, Uri image, Type type, KeyBinding key)
        {
            Text = text;
            Image = image;
            Type = type;
            KeyBinding = key;
        }

        public TypeUIInfo()
        {
        }
    }

}
