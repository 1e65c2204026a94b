/*
 * Describes how the version string is painted onto the splash bitmap, as one TextInfo record with
 * position, font and colours. SetDefaults fills in bottom-right placement with 28 by 10 pixel
 * padding, bold 16-pixel Arial, and the default text and shadow colours. SplashScreen calls it
 * before reading an optional info file, so a missing or unreadable file still draws. The binary
 * form is a version byte followed by the TextInfo record, and DrawInfo hands a Graphics over the
 * bitmap to TextInfo.DrawText.
 */
using System;

using System.IO;

namespace Jalvador.SharedCode
{
    [Serializable]
    struct SplashInfo
    {
        public const byte version = 1;

        /// <summary>
        /// Opaque blue for the text; the shadow is black at alpha 192 of 255, so the image shows
        /// partly through it.
        /// </summary>
        public static readonly System.Drawing.Color defaultTextColor = System.Drawing.Color.FromArgb(255, 48, 96, 176);
        public static readonly System.Drawing.Color defaultShadowColor = System.Drawing.Color.FromArgb(192, 0, 0, 0);
      
        public TextInfo versionInfo;

        public const float defaultHPadding = 28.0f;
        public const float defaultVPadding = 10.0f;
        public const HorizontalAlignment defaultHAlignment = HorizontalAlignment.Right;
        public const VerticalAlignment defaultVAlignment = VerticalAlignment.Bottom;

        public const string defaultFontName = "Arial";
        public const float defaultFontSize = 16.0f;
        public const System.Drawing.FontStyle defaultFontStyle = System.Drawing.FontStyle.Bold;

        private void SetPosDefaults()
        {
            versionInfo.posInfo.horizontalPadding = defaultHPadding;
            versionInfo.posInfo.verticalPadding = defaultVPadding;
            versionInfo.posInfo.horizontalAlignment = HorizontalAlignment.Right;
            versionInfo.posInfo.verticalAlignment = VerticalAlignment.Bottom;
        }

        private void SetFontDefault()
        {
            versionInfo.fontInfo.familyName = defaultFontName;
            versionInfo.fontInfo.pixelSize = defaultFontSize;
            versionInfo.fontInfo.style = System.Drawing.FontStyle.Bold;
        }
        

        private void SetVersionDefaults()
        {
            SetPosDefaults();
            SetFontDefault();
            // Colours are stored as MP3Color, so the System.Drawing defaults are converted through
            // SetFromSDColor.
            versionInfo.textColor.SetFromSDColor(defaultTextColor);
            versionInfo.shadowColor.SetFromSDColor(defaultShadowColor);
        }
  
        public void SetDefaults()
        {
            SetVersionDefaults();
        }
        public void WriteBinary(Stream stream)
        {
            stream.WriteByte(version);;
            versionInfo.WriteBinary(stream);
        }

        public bool ReadBinary(Stream stream)
        {
            int value = stream.ReadByte();
            if (value != version)
                return false;

            // A nested failure propagates as false; versionInfo may then hold a mix of read and
            // earlier values.
            if (!versionInfo.ReadBinary(stream))
                return false;

            return true;
        }

        public void DrawInfo(System.Drawing.Bitmap bitmap, string info, bool addElementsForEditing)
        {
            // The Graphics is disposed right after drawing, so the text is in the bitmap's pixels
            // before the caller copies them.
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                versionInfo.DrawText(g, info, addElementsForEditing);
            }
        }


    }

}
