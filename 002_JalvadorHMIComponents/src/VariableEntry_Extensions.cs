using static Jalvador.CommunicationsLibrary.EDPROG;

namespace Jalvador.HMIComponents
{
    public static class VariableEntry_Extensions
    {
        public const int MinArrayIndex = 0;

        /// <summary> According to the lobo DOC, dimensions are either max length or maxX,maxY.
        /// So adding a declrative function for figuring out how many dimensions and the length.
        /// It's not clear if this is TRUE or not, so the original style of doing this is also supported.
        /// It is just a wrapper to dimension_size or length.
        /// </summary>
        public static int GetIndexArrayLength(this VariableEntry var)
        {
            // dimension_size takes precedence over length. For example, dimension_size {3,4} gives
            // 2, length 10 alone gives 1, and neither gives 0.
            if (var.dimension_size != null)
                return var.dimension_size.Length;

            if (var.length > 0)
                return 1;

            return 0;
        }

        /// <summary>
        /// Checks that each index is in bounds; on failure returns false and reports the offending index position (-1 if not applicable).
        /// </summary>
        public static bool CheckVarIndexValidity(this VariableEntry var, int[] indices, out int badIndexIndex)
        {
            if (var.dimension_size != null)//if array size, count dimensions
            {
                // A dimensioned variable needs exactly one index per dimension. A null or
                // wrong-sized array reports position -1.
                if (indices == null || indices.Length != var.dimension_size.Length)
                {
                    //indices index is N/A
                    //"Must enter {0} indices for variable '{1}'."
                    badIndexIndex = -1;
                    return false;
                }

                for (int i = 0; i < var.dimension_size.Length; ++i)
                {
                    // Each index must lie in 0..size-1. With dimension_size {3,4}, indices {2,4}
                    // fail at position 1.
                    if (indices[i] < MinArrayIndex || indices[i] >= var.dimension_size[i])
                    {
                        //"Invalid dimension {3} index '{0}' for variable '{1}'. Must be in range {2}-{4}."
                        badIndexIndex = i;
                        return false;
                    }
                }
            }
            else//if string or old array size style
            {
                // Without dimension_size, giving no index is accepted even when length is greater
                // than 0.
                if (indices == null || indices.Length == 0)
                {
                    //"No index entered for variable '{0}', none needed."
                    badIndexIndex = -1;
                    return true;
                }
                else if (var.length > 0 && indices.Length == 1)
                {
                    // A single index must lie in 0..length-1. With length 10, index 10 fails at
                    // position 0.
                    if (indices[0] < MinArrayIndex || indices[0] >= var.length)
                    {
                        //"Invalid index '{0}' for variable '{1}'. Must be in range {2}-{3}."
                        badIndexIndex = 0;
                        return false;
                    }
                }
                else
                {
                    //"Must enter {0} indices for variable '{1}'."
                    badIndexIndex = -1;
                    // Several indices, or an index when length is 0, fail with position -1.
                    return false;
                }
            }

            badIndexIndex = -1;
            return true;
        }
    }

}
