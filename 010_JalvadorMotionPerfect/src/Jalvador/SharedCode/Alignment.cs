using System;

namespace Jalvador.SharedCode
{
    /// <summary>
    /// Alignments stored as one byte each in the layout files (PositionInfo); AlignmentExtensions
    /// maps them onto WPF and System.Drawing.
    /// </summary>
    enum HorizontalAlignment : byte
    {
        Left,
        Center,
        Right
    }

    enum VerticalAlignment : byte
    {
        Top,
        Center,
        Bottom
    }
}
