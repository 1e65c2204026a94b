/*
 * Groups position, font and colour settings for one piece of text and renders it into a Graphics.
 * Its binary record is a version byte followed by the PositionInfo, FontInfo and two MP3Color
 * records in that order. ReadBinary stops at the first nested record that fails. DrawText shrinks
 * the drawable area by the padding, aligns the string within it, and paints a shadow one pixel
 * down and right before the text itself.
 */
using System;
using System.Linq;

using System.IO;

namespace Jalvador.SharedCode
{
    [Serializable]
    struct TextInfo
    {
        public const byte version = 1;
        private const int int_size = 4;

        public PositionInfo posInfo;
        public FontInfo fontInfo;
        public MP3Color textColor;
        public MP3Color shadowColor;

        public void WriteBinary(Stream stream)
        {
            stream.WriteByte(version);
            posInfo.WriteBinary(stream);
            fontInfo.WriteBinary(stream);
            textColor.WriteBinary(stream);
            shadowColor.WriteBinary(stream);
        }

        public bool ReadBinary(Stream stream)
        {
            int value = stream.ReadByte();
            if (value != version)
                return false;

            if (!posInfo.ReadBinary(stream))
                return false;

            if (!fontInfo.ReadBinary(stream))
                return false;

            if (!textColor.ReadBinary(stream))
                return false;

            if (!shadowColor.ReadBinary(stream))
                return false;

            return true;
        }

        public void DrawText(System.Drawing.Graphics g, string text, bool drawRectangle)
        {
            // Width and height come from the visible clip bounds, which for a Graphics freshly
            // made from a bitmap cover the whole image.
            System.Drawing.RectangleF rect = g.VisibleClipBounds;
            float width = rect.Width;
            float height = g.VisibleClipBounds.Height;

            System.Drawing.Font font = fontInfo.CreateFont();

            // Draw the text onto the image.
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;


            System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat(
                System.Drawing.StringFormatFlags.FitBlackBox | System.Drawing.StringFormatFlags.NoWrap);

            stringFormat.Alignment = posInfo.horizontalAlignment.ToDrawingsStringAlignment();
            stringFormat.LineAlignment = posInfo.verticalAlignment.ToDrawingsStringAlignment();

            // Each padding is clamped to half the dimension, so the rectangle never gets a
            // negative size. With a 400-pixel-wide image, padding 28 gives x = 28 and width 344,
            // while padding 300 is cut to 200 and gives width 0.
            float pxH = Math.Min(posInfo.horizontalPadding, width / 2 );
            float pxV = Math.Min(posInfo.verticalPadding, height / 2 );

            System.Drawing.RectangleF textRectangle = new System.Drawing.RectangleF(pxH, pxV, width - 2 * pxH, height - 2 * pxV);
            System.Drawing.RectangleF offsetRect = textRectangle;
            // The shadow rectangle is the text rectangle shifted by one pixel on each axis.
            offsetRect.Offset(1, 1);


            // The dashed outline marks the padded area for editing. The second pass draws white
            // dashes, shifted by one dash length, into the gaps of the black ones, so the outline
            // shows on both light and dark images.
            if (drawRectangle)
            {
                System.Drawing.Rectangle rectangle = System.Drawing.Rectangle.Truncate(textRectangle);

                System.Drawing.Pen p = new System.Drawing.Pen(System.Drawing.Color.FromArgb(96, System.Drawing.Color.Black));
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                p.DashPattern = new float[] { 4, 4 };
                g.DrawRectangle(p, rectangle);
         
                p.DashOffset = 4;
                p.Color = System.Drawing.Color.FromArgb(96, System.Drawing.Color.White);
                g.DrawRectangle(p, rectangle);
            }          

            // The shadow is drawn first and the text then goes on the unshifted rectangle, so the
            // text covers the shadow except along its lower-right edge.
            g.DrawString(text, font, new System.Drawing.SolidBrush(shadowColor.ToSDColor()), offsetRect, stringFormat);
            g.DrawString(text, font, new System.Drawing.SolidBrush(textColor.ToSDColor()), textRectangle, stringFormat);

        }
    }

}
