using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Scores how much of a target string is matched by the start of another string.
    /// </summary>
    public static class WeightedStringMatch
    {
        public static double Match(string target, string toCompare)
        {
            // Defaults to a case-sensitive match.
            return Match(target, toCompare, true);
        }

        /// <summary>
        /// Returns the length of the common prefix divided by the length of <paramref name="target"/>.
        /// </summary>
        public static double Match(string target, string toCompare, bool matchCase)
        {
            // A null or empty string on either side scores 0, which also avoids dividing by a zero
            // target length.
            if (string.IsNullOrEmpty(target) || string.IsNullOrEmpty(toCompare))
                return 0.0;

            double total = target.Length;
            double matched = 0.0;
            int len = Math.Min(target.Length, toCompare.Length);
            for (int i = 0; i < len; i++)
            {
                bool same = matchCase
                    ? target[i] == toCompare[i]
                    : string.Compare(target[i].ToString(), toCompare[i].ToString(), true) == 0;
                if (!same)
                    break;
                matched++;
            }
            // Example: "Speed" against "Spin" matches 2 of 5 characters and gives 0.4. Because the
            // loop stops at the shorter length, "Sp" against "Speed" gives 1.0, and the result
            // never exceeds 1.0.
            return matched / total;
        }
    }
}
