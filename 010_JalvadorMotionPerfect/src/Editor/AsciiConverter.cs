/*
 * Replaces each character above code 127 in a string with one ASCII replacement character. A
 * string with nothing to replace comes back as the same instance. Otherwise ConvertToASCII
 * rebuilds it in a StringBuilder that is reused across calls and guarded by a lock on the
 * instance.
 */
using System;
using System.Text;

using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.Editor
{
	public class AsciiConverter
	{
		StringBuilder _builder;
		char _replacedCharacterValue;
		public AsciiConverter(char replacementCharacter)
		{
			// Zero and codes above 127 are rejected, so the replacement can never itself be out of
			// range.
			if (0 == replacementCharacter || (char)127 < replacementCharacter)
				throw new ArgumentException(StringTable.StrReplacementCharacterIsZeroOrNotAValidASCIICharacter, "replacementCharacter");

			_replacedCharacterValue = replacementCharacter;
		}
		public static int CheckOutOfRange(string s)
		{
			for (int i = 0; (i < s.Length); i++)
			{
				if ((char)127 < s[i])
					return i;
			}

			return -1;
		}
		public string ConvertToASCII(string s)
		{
			bool modified = false;
			lock (this)
			{
				int pos = CheckOutOfRange(s);
				if(0 <= pos)
				{
					modified = true;

					if(null == this._builder)
						this._builder = new StringBuilder(512);
					this._builder.Length = 0;

					// Copies the valid prefix, then the first replacement; e.g. "aéb" with '?'
					// gives pos 1, so "a" plus '?' is written and the loop adds "b", giving "a?b".
					this._builder.Append(s,0, pos);

					this._builder.Append(this._replacedCharacterValue);
					++pos;
					for(; pos < s.Length; pos++)
					{
						char c = s[pos];
						this._builder.Append((char)127 < c ? this._replacedCharacterValue : c);
					}
				}
				return modified ? this._builder.ToString() : s;
			}
		}
	}
}
