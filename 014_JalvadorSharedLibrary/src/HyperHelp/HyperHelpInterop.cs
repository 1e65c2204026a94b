/*
 * Declares P/Invoke overloads of hhctrl.ocx's HtmlHelp entry point and the structures some
 * commands take, then wraps each command in a public static method. Each wrapper passes its
 * command code and the matching kind of data: nothing, a string, a topic number or a structure
 * passed by reference. Structure wrappers set cbStruct just before the call.
 */
using System;
using System.Runtime.InteropServices;

namespace HyperHelp.Interop
{
    /// <summary>
    /// HTML Help (hhctrl.ocx) calls and structures behind HelpFile: each HtmlHelp_* function is one
    /// HtmlHelp command.
    /// </summary>
    public static class HyperHelpInterop
    {
        /// <summary>
        /// HtmlHelp command codes, passed as the uCommand argument.
        /// </summary>
        private const uint HH_DISPLAY_TOPIC = 0x0000;
        private const uint HH_DISPLAY_TOC = 0x0001;
        private const uint HH_DISPLAY_INDEX = 0x0002;
        private const uint HH_DISPLAY_SEARCH = 0x0003;
        private const uint HH_KEYWORD_LOOKUP = 0x000D;
        private const uint HH_DISPLAY_TEXT_POPUP = 0x000E;
        private const uint HH_HELP_CONTEXT = 0x000F;
        private const uint HH_CLOSE_ALL = 0x0012;
        private const uint HH_ALINK_LOOKUP = 0x0013;

        /// <summary>
        /// Sequential ints, laid out like the Win32 POINT and RECT types embedded in HH_POPUP.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Point
        {
            public int x;
            public int y;

            public Point(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public Rect(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }
        }

        /// <summary>
        /// Popup request: text or string resource, screen position, colors, margins and font.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct HH_POPUP
        {
            public int cbStruct;
            public int hinst;
            public int idString;
            public string pszText;
            public Point pt;
            public int clrForeground;
            public int clrBackground;
            public Rect rcMargins;
            public string pszFont;
        }

        /// <summary>
        /// Keyword or A-link lookup request; each bool field is marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct HH_AKLINK
        {
            public int cbStruct;
            public bool fReserved;
            public string pszKeywords;
            public string pszUrl;
            public string pszMsgText;
            public string pszMsgTitle;
            public string pszWindow;
            public bool fIndexOnFail;
        }

        /// <summary>
        /// Full-text search request for the search pane.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct HH_FTS_QUERY
        {
            public int cbStruct;
            public bool fUniCodeStrings;
            public string pszSearchQuery;
            public int iProximity;
            public bool fStemmedSearch;
            public bool fTitleOnly;
            public bool fExecute;
            public string pszWindow;
        }

        /// <summary>
        /// All overloads bind to the same HtmlHelp export and differ only in the type of the last
        /// argument. With CharSet.Auto the runtime picks the Unicode export on Unicode systems.
        /// </summary>
        [DllImport("hhctrl.ocx", CharSet = CharSet.Auto, EntryPoint = "HtmlHelp")]
        private static extern IntPtr HtmlHelp(int caller, string file, uint command, IntPtr data);

        [DllImport("hhctrl.ocx", CharSet = CharSet.Auto, EntryPoint = "HtmlHelp")]
        private static extern IntPtr HtmlHelp(int caller, string file, uint command, string data);

        [DllImport("hhctrl.ocx", CharSet = CharSet.Auto, EntryPoint = "HtmlHelp")]
        private static extern IntPtr HtmlHelp(int caller, string file, uint command, uint data);

        [DllImport("hhctrl.ocx", CharSet = CharSet.Auto, EntryPoint = "HtmlHelp")]
        private static extern IntPtr HtmlHelp(int caller, string file, uint command, ref HH_POPUP data);

        [DllImport("hhctrl.ocx", CharSet = CharSet.Auto, EntryPoint = "HtmlHelp")]
        private static extern IntPtr HtmlHelp(int caller, string file, uint command, ref HH_AKLINK data);

        [DllImport("hhctrl.ocx", CharSet = CharSet.Auto, EntryPoint = "HtmlHelp")]
        private static extern IntPtr HtmlHelp(int caller, string file, uint command, ref HH_FTS_QUERY data);

        public static IntPtr HtmlHelp_DisplayTextPopup(int caller, string file, ref HH_POPUP popup)
        {
            // The size is set from the managed layout before every call, since HTML Help reads
            // cbStruct to know what it was given.
            popup.cbStruct = Marshal.SizeOf(typeof(HH_POPUP));
            return HtmlHelp(caller, file, HH_DISPLAY_TEXT_POPUP, ref popup);
        }

        public static IntPtr HtmlHelp_CloseAll()
        {
            // Closing all windows uses no caller window and no file.
            return HtmlHelp(0, null, HH_CLOSE_ALL, IntPtr.Zero);
        }

        public static IntPtr HtmlHelp_DisplayIndex(int caller, string file, string keyword)
        {
            // The keyword is passed as the string argument.
            return HtmlHelp(caller, file, HH_DISPLAY_INDEX, keyword);
        }

        public static IntPtr HtmlHelp_DisplaySearch(int caller, string file, ref HH_FTS_QUERY query)
        {
            query.cbStruct = Marshal.SizeOf(typeof(HH_FTS_QUERY));
            return HtmlHelp(caller, file, HH_DISPLAY_SEARCH, ref query);
        }

        public static IntPtr HtmlHelp_DisplayTOC(int caller, string file)
        {
            return HtmlHelp(caller, file, HH_DISPLAY_TOC, IntPtr.Zero);
        }

        public static IntPtr HtmlHelp_KeywordLookup(int caller, string file, ref HH_AKLINK link)
        {
            link.cbStruct = Marshal.SizeOf(typeof(HH_AKLINK));
            return HtmlHelp(caller, file, HH_KEYWORD_LOOKUP, ref link);
        }

        public static IntPtr HtmlHelp_AlinkLookup(int caller, string file, ref HH_AKLINK link)
        {
            link.cbStruct = Marshal.SizeOf(typeof(HH_AKLINK));
            return HtmlHelp(caller, file, HH_ALINK_LOOKUP, ref link);
        }

        public static IntPtr HtmlHelp_DisplayTopic(int caller, string file)
        {
            return HtmlHelp(caller, file, HH_DISPLAY_TOPIC, IntPtr.Zero);
        }

        public static IntPtr HtmlHelp_HelpContext(int caller, string file, uint topicID)
        {
            // The number is passed as the data argument and mapped to a topic by the help file's
            // context map.
            return HtmlHelp(caller, file, HH_HELP_CONTEXT, topicID);
        }
    }
}
