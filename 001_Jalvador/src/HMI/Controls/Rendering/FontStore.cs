/*
 * Maps font description strings to indices into a growing list of Font objects, so each distinct
 * description is parsed and created only once. Index 0 always holds the default font and index 1
 * the alt font. Empty or unparsable descriptions fall back to index 0. Callers keep the returned
 * index and later read the matching entry from Fonts.
 */
using System.Collections.Generic;
using System.Drawing;

using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls.Rendering
{
    internal class FontStore
    {
        public FontStore(Font defaultFont, Font defaultAltFont)
        {
            if (defaultFont == null) throw new System.ArgumentNullException("defaultFont");

            _fonts.Add(defaultFont);
            // When no alt font is given, a clone of the default fills slot 1, so index 1 always
            // exists.
            _fonts.Add(defaultAltFont != null ? defaultAltFont : (Font)defaultFont.Clone());
            _keys.Add(string.Empty);
            // Placeholder key for the alt font slot, keeping key indices aligned with font indices.
            _keys.Add(string.Empty);
            _lastFont = _keys[0];
            _lastFontIndex = 0;
        }

        /// <summary>
        /// Returns the index for a description: a repeat of the previous string hits a one-entry
        /// cache, otherwise the keys are searched linearly. A new string is parsed with ':' as
        /// separator and appended, so the first added font gets index 2 and existing indices never
        /// shift. Strings that fail to parse are not stored and are parsed again on every call.
        /// </summary>
        public int AddFont(string font)
        {
            if (string.IsNullOrEmpty(font)) return 0;
            
            // Look for cache hit, test the last used font first.
            if (font == _lastFont) return _lastFontIndex;

            int i = _keys.IndexOf(font);
            if (i < 0)
            {
                // parse new font
                string name;
                float size;
                FontStyle style;
                if (!Serializers.TryParseFont(font, ':', out name, out size, out style))
                    return 0;

                Font newFont = CachedFont.CreateFont(name, size, style);
                _keys.Add(font);
                _fonts.Add(newFont);
                i = _fonts.Count - 1;
            }
            _lastFont = font;
            _lastFontIndex = i;
            return i;
        }

        /// <summary>
        /// ToArray copies the list, so the array's positions match the indices returned by AddFont.
        /// </summary>
        public Font[] Fonts { get { return _fonts.ToArray(); } }

        private string _lastFont;
        private int _lastFontIndex;
        private List<string> _keys = new List<string>(4);
        private List<Font> _fonts = new List<Font>(4);
    }
}
