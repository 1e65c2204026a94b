/*
 * Translates the HorizontalAlignment and VerticalAlignment values used unqualified in this
 * namespace into three target types: WPF layout alignment, WPF brush AlignmentX/AlignmentY, and
 * System.Drawing StringAlignment. Each method is a three-case switch with no default branch. Any
 * value outside the three named members therefore falls through to an ArgumentException, including
 * an out-of-range number cast from a byte read by PositionInfo.ReadBinary. TextInfo.DrawText
 * relies on the StringAlignment pair to place splash text.
 */
using System;

namespace Jalvador.SharedCode
{
    static class AlignmentExtensions
    {
        /// <summary>
        /// Matches by member name, not by numeric value, so the result does not depend on how
        /// either enum numbers its members.
        /// </summary>
        static public System.Windows.HorizontalAlignment ToWPFAlignment(this HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment.Left:
                    return System.Windows.HorizontalAlignment.Left;
                case HorizontalAlignment.Center:
                    return System.Windows.HorizontalAlignment.Center;
                case HorizontalAlignment.Right:
                    return System.Windows.HorizontalAlignment.Right;
            }

            // Reached only for a value that none of the three cases names; the string is passed as
            // the exception message.
            throw new ArgumentException("alignment");
        }

        static public System.Windows.VerticalAlignment ToWPFAlignment(this VerticalAlignment alignment)
        {
            switch (alignment)
            {
                case VerticalAlignment.Top:
                    return System.Windows.VerticalAlignment.Top;
                case VerticalAlignment.Center:
                    return System.Windows.VerticalAlignment.Center;
                case VerticalAlignment.Bottom:
                    return System.Windows.VerticalAlignment.Bottom;
            }

            throw new ArgumentException("alignment");
        }


        /// <summary>
        /// Gives the brush-side equivalents, AlignmentX and AlignmentY, which position content
        /// inside a tile brush rather than an element inside its parent.
        /// </summary>
        static public System.Windows.Media.AlignmentX ToWPFBrushAlignment(this HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment.Left:
                    return System.Windows.Media.AlignmentX.Left;
                case HorizontalAlignment.Center:
                    return System.Windows.Media.AlignmentX.Center;
                case HorizontalAlignment.Right:
                    return System.Windows.Media.AlignmentX.Right;
            }

            throw new ArgumentException("alignment");
        }

        static public System.Windows.Media.AlignmentY ToWPFBrushAlignment(this VerticalAlignment alignment)
        {
            switch (alignment)
            {
                case VerticalAlignment.Top:
                    return System.Windows.Media.AlignmentY.Top;
                case VerticalAlignment.Center:
                    return System.Windows.Media.AlignmentY.Center;
                case VerticalAlignment.Bottom:
                    return System.Windows.Media.AlignmentY.Bottom;
            }

            throw new ArgumentException("alignment");
        }


        /// <summary>
        /// Left becomes Near and Right becomes Far. With the StringFormat built in
        /// TextInfo.DrawText, which sets no right-to-left flag, Near is the left edge of the layout
        /// rectangle.
        /// </summary>
        static public System.Drawing.StringAlignment ToDrawingsStringAlignment(this HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment.Left:
                    return System.Drawing.StringAlignment.Near;
                case HorizontalAlignment.Center:
                    return System.Drawing.StringAlignment.Center;
                case HorizontalAlignment.Right:
                    return System.Drawing.StringAlignment.Far;
            }

            throw new ArgumentException("alignment");
        }

        /// <summary>
        /// The same Near/Center/Far scheme, used for StringFormat.LineAlignment: Top is Near, the
        /// upper edge of the rectangle, and Bottom is Far.
        /// </summary>
        static public System.Drawing.StringAlignment ToDrawingsStringAlignment(this VerticalAlignment alignment)
        {
            switch (alignment)
            {
                case VerticalAlignment.Top:
                    return System.Drawing.StringAlignment.Near;
                case VerticalAlignment.Center:
                    return System.Drawing.StringAlignment.Center;
                case VerticalAlignment.Bottom:
                    return System.Drawing.StringAlignment.Far;
            }

            throw new ArgumentException("alignment");
        }

    }

}
