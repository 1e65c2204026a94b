/*
 * Calls GDI's EnumFontFamiliesEx with a LOGFONT filter and collects every font it reports into a
 * list. The list is returned after the native call has finished.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Jalvador.SharedLibrary
{
    /// <summary>GDI font enumeration (gdi32 EnumFontFamiliesEx) for one character set and pitch.</summary>
    public static class EnumFonts
    {
        public enum FontCharSet : byte
        {
            ANSI_CHARSET = 0,
            DEFAULT_CHARSET = 1,
            SYMBOL_CHARSET = 2,
        }

        [Flags]
        public enum FontPitchAndFamily : byte
        {
            DEFAULT_PITCH = 0,
            FIXED_PITCH = 1,
            VARIABLE_PITCH = 2,
        }

        /// <summary>
        /// Sequential Unicode layout matching the Win32 LOGFONTW structure, so GDI can read the
        /// filter and fill in the results.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class LOGFONT
        {
            public int lfHeight;
            public int lfWidth;
            public int lfEscapement;
            public int lfOrientation;
            public int lfWeight;
            public byte lfItalic;
            public byte lfUnderline;
            public byte lfStrikeOut;
            public byte lfCharSet;
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public byte lfPitchAndFamily;
            /// <summary>
            /// Marshalled inline as a fixed 32-character buffer, matching the face-name array in
            /// LOGFONTW.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string lfFaceName;

            public string FaceName { get { return lfFaceName; } }
        }

        private delegate int EnumFontExDelegate(LOGFONT lpelfe, IntPtr lpntme, int FontType, IntPtr lParam);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern int EnumFontFamiliesEx(IntPtr hdc, [In] LOGFONT lpLogfont, EnumFontExDelegate lpEnumFontFamExProc, IntPtr lParam, uint dwFlags);

        /// <summary>Lists the fonts in the enumeration's order; an empty face name lists one entry per face.</summary>
        public static IEnumerable<LOGFONT> Enumerate(IntPtr hdc, string faceName, FontCharSet charSet, FontPitchAndFamily pitchAndFamily)
        {
            var result = new List<LOGFONT>();
            // Only the face name, character set and pitch fields act as the filter; a null face
            // name becomes empty.
            var filter = new LOGFONT { lfFaceName = faceName ?? "", lfCharSet = (byte)charSet, lfPitchAndFamily = (byte)pitchAndFamily };
            // A nonzero return tells GDI to keep enumerating; each reported LOGFONT is added to
            // the list.
            EnumFontExDelegate callback = (lf, tm, type, lParam) => { result.Add(lf); return 1; };
            EnumFontFamiliesEx(hdc, filter, callback, IntPtr.Zero, 0);
            // Keeps the delegate alive until the native call returns, so the garbage collector
            // cannot collect it while GDI may still call it.
            GC.KeepAlive(callback);
            return result;
        }
    }
}
