using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Can be used later on to format internal references based on the local path of the
    /// project.
    /// </summary>
    public class InternalRefStr
    {
        public static char Delimiter = '\xB7';

        /// <summary>
        /// Generate a string with the list of entries in a form that matchs the internal 
        /// reference string. 
        /// </summary>
        /// <param name="names">List of elements in the reference string</param>
        /// <returns></returns>
        public static StringBuilder Generate(params string[] names)
        {
            // The names are joined with Delimiter, with none after the last one. ("a","b") gives
            // a, Delimiter, b. An empty call returns an empty builder.
            StringBuilder tmp = new StringBuilder(256);

            for (int i = 0; i < names.Length; i++)
            {
                tmp.Append(names[i]);
                if (i < (names.Length - 1))
                    tmp.Append(Delimiter);
            }

            return tmp;
        }
    }
}
