using System;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// Each directional can be a combination of Controlling the top, right, left, bottom edge midpoints of the 
    /// control. AKA Expand horizontal, Expand vertical, etc.
    /// </summary>
    [Flags]
    enum Direction : byte
    {
        /// <summary>
        /// Each value is a single bit so edges combine. For example, North | East is 5.
        /// </summary>
        North = 1,
        South = 2,
        East = 4,
        West = 8
    }
}
