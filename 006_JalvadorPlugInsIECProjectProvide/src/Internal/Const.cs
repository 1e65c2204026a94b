using System;
namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
    class Const
    {
        /// <summary>
        /// 0x0401 is WM_USER (0x0400) + 1. Messages from WM_USER up are private to a window class,
        /// so the value only has meaning for the window that handles it.
        /// </summary>
        public const int WM_NOTIFY_SETVAR = 0x0401;

        /// <summary>
        /// Notification codes run 1..34 without gaps, and 0 is not used. The number alone
        /// identifies the event, so renumbering changes which case a handler sees.
        /// </summary>
        public const int W5EDITN_DBLCLK = 1;
        public const int W5EDITN_RCLICK = 2;
        public const int W5EDITN_SELCHANGE = 3;
        public const int W5EDITN_EDITPROPS = 4;
        public const int W5EDITN_SETVARFIRSTCHAR = 5;
        public const int W5EDITN_SETVAR = 6;
        public const int W5EDITN_SETFB = 7;
        public const int W5EDITN_GETFOCUS = 8;
        public const int W5EDITN_COMPLETION = 9;
        public const int W5EDITN_ADDITEM = 10;
        public const int W5EDITN_REMOVEITEM = 11;
        public const int W5EDITN_MODIFYITEM = 12;
        public const int W5EDITN_LINKTO = 13;
        public const int W5EDITN_BEGINDRAG = 14;
        public const int W5EDITN_INITARRAYVAR = 15;
        public const int W5EDITN_HEADERSIZECHANGED = 16;
        public const int W5EDITN_HEADERSELCHANGED = 17;
        public const int W5EDITN_HEADERDBLCLK = 18;
        public const int W5EDITN_LISBLOCKCHANGED = 19;
        public const int W5EDITN_MODIFIED = 20;
        public const int W5EDITN_VSCROLL = 21;
        public const int W5EDITN_HSCROLL = 22;
        public const int W5EDITN_CHAR = 23;
        public const int W5EDITN_KEYDOWN = 24;
        public const int W5EDITN_RCLICKGRID = 25;
        public const int W5EDITN_RCLICKLIST = 26;
        public const int W5EDITN_UDFBTOUPDATE = 27;
        public const int W5EDITN_LISTKEYWORD = 28;
        public const int W5EDITN_OPENUDFB = 29;
        public const int W5EDITN_SFCOPENDEFAULT = 30;
        public const int W5EDITN_SFCOPENNOTES = 31;
        public const int W5EDITN_SFCOPENP1 = 32;
        public const int W5EDITN_SFCOPENN = 33;
        public const int W5EDITN_SFCOPENP0 = 34;

        /// <summary>
        /// Each index matches the _s_W5TooltipInfos field at the same position, so the two lists
        /// must change together.
        /// </summary>
        public const int INFO_NAME = 0;
        public const int INFO_TYPE = 1;
        public const int INFO_DIM = 2;
        public const int INFO_ATTRIB = 3;
        public const int INFO_PROPS = 4;
        public const int INFO_SYB = 5;
        public const int INFO_INITVALUE = 6;
        public const int INFO_TAG = 7;
        public const int INFO_DESC = 8;
        /// <summary>
        /// Count of INFO_* indices, one past INFO_DESC (8). Anything sized or looped by it covers
        /// 0..8, so a new tooltip field needs this raised together with a matching struct field.
        /// </summary>
        public const int MAX_TOOLTIPINFOS = 9;

        /// <summary>
        /// W5ZOOM_OUT is the only negative value, so IN and OUT differ only in sign.
        /// </summary>
        public const int W5ZOOM_IN = 1;      // Zoom+ ou Zoom-
        public const int W5ZOOM_OUT = (-1);// sur l'image
        public const int W5ZOOM_AT = 0;     // Zoom x sur l'image
        public const int W5ZOOM_FIT = 2;    // Zoom ou Zoom- jusqu'a ce que l'image soit entierement
        // visible
        public const int W5ZOOM_FITSEL = 3; // en fonction 
        // param combinable pour W5FOCUS et W5ANYWHERE
        public const int W5FIND_WHOLEWORD = 0x0001;  // recherche le mot en entier
        /// <summary>
        /// Each flag in this group is a distinct power of two from 0x0001 to 0x0100, so OR-ing
        /// several of them loses nothing.
        /// </summary>
        public const int W5REPLACE_ALL = 0x0002;  // demande a remplacer toutes les occurences
        public const int W5ASSIGNATION = 0x0004;  // remplacement suivant une egalite (example: A = B+C) 
        // si oldstr vaut B, remplace "B+C" par newstr contenu dans "A = B+C"
        public const int W5DONTLOOP = 0x0008;  // pour W5ANYWHERE: ne boucle pas si pas trouve
        public const int W5NEXTITEM = 0x0010;  // pour W5ANYWHERE: demande a chercher le next item
        public const int W5PREVITEM = 0x0020;  // pour W5ANYWHERE: demande a chercher le prev item
        public const int W5FOCUS = 0x0040;  // demande a positionner le focus sur le string
        public const int W5ANYWHERE = 0x0080;  // oldstr peut se trouver n'importe ou dans le texte avoir
        // besoin d'etre au debut du texte ou a la fin
        public const int W5FIND_MATCHCASE = 0x0100;  // tenir compte de la casse en entier


        // params combinable pour W5FIND
        public const int W5FIND_NEXT = 0x1;  // recherche next occurrence
        /// <summary>
        /// This group reuses the bit values of the flags above: 0x1 is both W5FIND_WHOLEWORD and
        /// W5FIND_NEXT, and 0x2 is both W5REPLACE_ALL and W5FIND_REPLACEANDNEXT. The two sets must
        /// travel in separate parameters, since OR-ing them into one value cannot be told apart.
        /// </summary>
        public const int W5FIND_REPLACEANDNEXT = 0x2;  // remplacement de oldstring par newstring et recherche
        // next occurrence
        public const int W5FIND_REPLACEALL = 0x4;  // remplacement par toutes occurrences
        public const int W5FIND_ACTIVESTEP = 0x8;  // toujours ramener l'etape active en 1ere visu
        /// <summary>
        /// 0x11 contains the W5FIND_NEXT bit (0x1) plus 0x10. A test like (flags &amp; W5FIND_NEXT)
        /// != 0 is therefore also true for W5FIND_FIRST, so check for the full 0x11 value before
        /// testing the W5FIND_NEXT bit.
        /// </summary>
        public const int W5FIND_FIRST = 0x11;

        // retour de W5FIND outbuf
        public const int W5RESULT_FIND = 0x1;   // outbuffer contient un resultat offset de debut trouve
        public const int W5RESULT_REPLACED = 0x2;   // replacement infinitif effectue, on ne boucle pas 

        /* messages speciaux */
        public const int WM_CTRL_FINDREPLACE = (0x0400 + 37);
        /// <summary>
        /// On the same WM_USER base, 0x0400 + 37 = 0x0425 and 0x0400 + 125 = 0x047D. These must
        /// stay distinct from WM_NOTIFY_SETVAR (0x0401) and WM_CTRL_SETTOOLTIPINFOS (0x0486).
        /// </summary>
        public const int WM_CTRL_SUMMARYPRINT = (0x0400 + 125);
        /// <summary>
        /// Breakpoint states are exclusive values, not flags: 2 is not 1 combined with anything, so
        /// compare them with ==. BKP_NONE is 0, the default of an int.
        /// </summary>
        public const int BKP_NONE = 0;
        public const int BKP_BREAKACTIVE = 1;
        public const int BKP_BREAKINACTIVE = 2;
        public const int WM_CTRL_SETTOOLTIPINFOS = (0x400 + 134);

        /// <summary>
        /// Members without an explicit value count up from IDSTL_OK = 0 in declaration order.
        /// Inserting, removing or reordering a member before IDSTL_EDITCOMBO renumbers every later
        /// identifier up to it, so add new ones at the end.
        /// </summary>
        public enum TranslationStrings : uint
        {
            IDSTL_OK,
            IDSTL_CANCEL,
            IDSTL_HELP,
            IDSTL_DLGCOPYCOL_COPYTO,
            IDSTL_DEFINEO_TITLE,     // "New DATA Section"
            IDSTL_DEFINEC_TITLE,     // "New CONFIGURATION Section"
            IDSTL_DEFINEG_TITLE,     // "New GROUP Section"
            IDSTL_DEFINEL_TITLE,     // "New LANGSTRING Section"
            IDSTL_TUTORIAL_DEFINE_TITLE,   // "IEC Program Tutorial : Editing Data Sections"
            IDSTL_DLGDIC_COMMENT,
            IDSTL_DLGDIC_NAME,
            IDSTL_DLGDIC_VALUE,
            IDSTL_RECIPE,
            IDSTL_TRIG_OUTRANGE,
            IDSTL_SYMBOLUNKNOWN,
            IDSTL_CANNOTSENDRECIPE,
            IDSTL_CHECK,             // "Check"
            IDSTL_PERIODPRG,         // "Periodic programs execution"
            IDSTL_PHASE,             // "Phase"
            IDSTL_DLGDIC_PROPS,
            IDSTL_DLGDIC_TYPE,       // "Type"
            IDSTL_DLGDIC_DIM,        // "Dim"
            IDSTL_DLGDIC_ATTR,       // "Attribute"
            IDSTL_DLGDIC_SYB,        // "W5 Symbol"
            IDSTL_DLGDIC_INIT,       // "Init"
            IDSTL_DLGDIC_ALIAS,      // "Alias"
            IDSTL_DLGDIC_GLOBAL,
            IDSTL_DLGDIC_RETAIN,
            IDSTL_DLGDIC_IX,
            IDSTL_DLGDIC_QX,
            IDSTL_DLGDIC_ID,
            IDSTL_DLGDIC_QD,
            IDSTL_DLGDIC_IS,
            IDSTL_DLGDIC_QS,
            IDSTL_DLGDIC_IW,
            IDSTL_DLGDIC_QW,
            IDSTL_DLGDIC_INPUT,
            IDSTL_DLGDIC_OUTPUT,
            IDSTL_DLGDIC_IN,         // "Input"
            IDSTL_DLGDIC_OUT,        // "Output"
            IDSTL_DLGDIC_READONLY,
            IDSTL_DLGDIC_ADDED,
            IDSTL_DLGDIC_DELETED,
            IDSTL_DLGDIC_INPARAM,
            IDSTL_DLGDIC_OUTPARAM,
            IDSTL_DLGDIC_PRIVATE,    // "Private"
            IDSTL_DLGDIC_EXTERN,     // "External"
            IDSTL_CONFIRMDELETESTRUCTURE,
            /* IDE TOP */
            IDSTL_GRAPHICLIST,   // "Graphique"
            IDSTL_SPYLIST,   // "Spy table list";
            IDSTL_RECIPELIST,    // "Recipe info (*.rcp)"
            IDSTL_PROMPT,
            IDSTL_PROGRAMLOCKED,
            IDSTL_CONFIRMDELETECHILDREN,
            IDSTL_CONFIRMDELETEPROGRAM,
            IDSTL_PROGNAMELONG,
            IDSTL_UNTITLEDSFC,
            IDSTL_UNTITLEDST,
            IDSTL_UNTITLEDFBD,
            IDSTL_UNTITLEDLD,
            IDSTL_UNTITLEDIL,
            IDSTL_TASK,
            IDSTL_TIME,
            IDSTL_ID,
            /* SPY ED */
            IDSTL_STRING,
            IDSTL_BADSYNTAXPROGRAM,
            /* VAR DIC */
            IDSTL_SIGNAL,
            /* COMMON */
            IDSTL_DLGCOLUMN,
            IDSTL_AVAILABLE,     // "Available"
            IDSTL_VISIBLE,       // "Visible"
            IDSTL_DEFAULT,
            IDSTL_MOVEUP,
            IDSTL_MOVEDOWN,
            IDSTL_CATEGORYPROJECT,
            IDSTL_ALL,
            IDSTL_RECENT,
            IDSTL_BLOCKSUSED,
            IDSTL_NODEBUGINFO,
            IDSTL_INSTANCE,      // "Instance"
            IDSTL_EVENT,         // "Event"
            IDSTL_CONFIRMDELETEFOLDER,
            IDSTL_STRINGTABLES,
            IDSTL_SIGNALS,
            IDSTL_CONFIRMDEL,
            IDSTL_NEWSPY,
            IDSTL_NEWGRAPHICS,
            IDSTL_STRINGTABLE,
            IDSTL_OBJECT,        // "Object"
            IDSTL_PRODUCTNAME,
            IDSTL_FORMATEXPORTXMLCSV,
            IDSTL_FORMATIMPORTXMLCSV,
            IDSTL_PROPERTYMISSED,
            IDSTL_CONFIGEXIST,
            IDSTL_FORMATIMPORTFIELDBUS,
            IDSTL_IMPORTERROR,       // Error log
            IDSTL_FORMATEXPORTFIELDBUS,
            IDSTL_CONFIRMREMOVECONFIG,
            IDSTL_CREATIONNVAR_FAILED,
            IDSTL_CONFIGLIST,
            IDSTL_GROUPLIST,
            IDSTL_SYMBOL,        // "Symbol"
            IDSTL_BIND,          // "Binding"
            IDSTL_ADDRESS,       // "Address"
            IDSTL_PORT,
            IDSTL_NETWORK,
            IDSTL_CS,            // "COS"
            IDSTL_VS,            // "SC"
            IDSTL_VT,            // "Variable Type"
            IDSTL_VD,            // "Variable Direction"
            IDSTL_IDENTIFIER,
            IDSTL_CHECKDATA,
            IDSTL_CHECKSTATUS,
            IDSTL_CHECKDATE,
            IDSTL_CHECKTIME,
            IDSTL_CHECKCONNECTION,
            IDSTL_DESTINATION,   // "Destination"
            IDSTL_HYSTERESISP,
            IDSTL_HYSTERESISN,
            /* fin de la compatibilité */
            IDSTL_ERR_VARSYB,
            IDSTL_SYMBOLALREADYUSED,
            IDSTL_IDUSED,
            IDSTL_BOOLEANCANTBEUSED,
            IDSTL_GROUP,         // "Structure" 
            IDSTL_EXTERNVARIABLE,    // "external variable"
            IDSTL_VARIABLE,      // "variable"
            IDSTL_PUBLICVARIABLE,    // "public variable"
            IDSTL_HYSTERESIS,
            IDSTL_POSITIVE,      // "Positive
            IDSTL_NEGATIVE,      // "Negative
            IDSTL_SYMMETRIC,     // "Symmetric
            IDSTL_VARALREADYPROFILED,
            IDSTL_DLGDIC_VARUSERGROUP,
            /* GraphicEd */
            IDSTL_COLUMN,            // "Column"
            IDSTL_VISIBLE2,       // "Visible"
            IDSTL_WIDTH,         // "Width"
            /* SPYED */
            IDSTL_FILTER,
            IDSTL_CANNOTACTIVATEHISTORY,
            IDSTL_RESETFILTER,
            IDSTL_DIAGRAM,
            IDSTL_COLOR,         // "Color"
            IDSTL_CURVE,         // "Curve "
            /* menu items */
            IDSTL_ENDIAN,
            IDSTL_PASSWORD,
            IDSTL_ACCESS,
            IDSTL_PROTECT,
            IDSTL_MAXLEN,
            IDSTL_DEFVALUE,
            IDSTL_EDITMODE,
            IDSTL_MIN,
            IDSTL_MAX,
            IDSTL_BIGENDIAN,     //"Big Endian"
            IDSTL_LITTLEENDIAN,  // "Little Endian"
            IDSTL_READWRITE,    //"Read/Write"
            IDSTL_YES,
            IDSTL_NO,
            IDSTL_INHERIT,
            IDSTL_EDITBOOL,
            IDSTL_EDITEDIT,
            IDSTL_EDITLIST,
            /// <summary>
            /// The explicit 169 pins this member and, through implicit numbering, every member
            /// after it (IDSTL_USER 170, IDSTL_ADD 171, on to IDSTL_SCAN), so edits above cannot
            /// shift them. The implicit run before it ends with IDSTL_EDITLIST at 158. Adding more
            /// than ten members above would reach 169 and give two names the same value.
            /// </summary>
            IDSTL_EDITCOMBO = 169,
            IDSTL_USER = 170,
            /* SPYLISTGRIDCTRL */
            IDSTL_ADD,
            IDSTL_DEL,
            IDSTL_ZOOM,
            IDSTL_AUTOSCROLL,
            IDSTL_REFRESHRATE,
            IDSTL_REFRESH,
            IDSTL_TIMERANGES,
            IDSTL_TIMERANGE,
            IDSTL_FROM,
            IDSTL_TO,
            IDSTL_PROGRAMS,
            IDSTL_SECTIONFIELDBUS,
            IDSTL_SECTIONPROFILE,
            IDSTL_SECTIONIO,
            IDSTL_NEWFOLDER,
            IDSTL_FILELOCKED,
            IDSTL_DELETEFOLDERANDCHILDREN,
            IDSTL_SECTIONBINDING,
            IDSTL_DLGDIC_GAIN,       // "Gain"
            IDSTL_DLGDIC_OFFSET,      // "Offset"
            IDSTL_RESULT,
            IDSTL_BY,
            IDSTL_HMI,
            IDSTL_HMISTRING,
            IDSTL_HMIBMP,
            IDSTL_HMIFONT,
            IDSTL_HMISCREEN,
            IDSTL_SELECTDEVICE,
            IDSTL_PATH,
            IDSTL_PALETTE,
            IDSTL_HEIGHT,
            IDSTL_DEVFONT,
            IDSTL_ALIGNCENTER,
            IDSTL_ALIGNRIGHT,
            IDSTL_ALIGNLEFT,
            IDSTL_DEVICE,
            IDSTL_SCREEN,
            IDSTL_BKBITMAP,
            IDSTL_SIZE,
            IDSTL_ALIGNTOP,
            IDSTL_ALIGNBOTTOM,
            IDSTL_DIRECTION,
            IDSTL_ALIGNMENT,
            IDSTL_BKCOLOR,
            IDSTL_NONE,
            IDSTL_CONFIRMDELETEHMI,
            IDSTL_DIRTOP,            // "Downwards"
            IDSTL_DIRLEFT,
            IDSTL_DIRBOTTOM,
            IDSTL_DIRRIGHT,
            IDSTL_MINWIDTH,
            IDSTL_STYLEHISTO,        // "StyleHisto"
            IDSTL_STYLEPOINT,        // "StylePoint"
            IDSTL_DRAWSTYLE,
            IDSTL_CANNOTMODIFYDURINGDEBUG,
            IDSTL_ENUMTYPE,
            IDSTL_BITFIELDTYPE,
            IDSTL_TYPES,
            IDSTL_DLGDIC_INOUT,       // "Inout"
            IDSTL_DIRRIGHTTOP,      // "DirectionRightTop"
            IDSTL_DIRLEFTTOP,       // "DirectionLeftTop"
            IDSTL_DIRLEFTBOTTOM,    // "DirectionLeftBottom"
            IDSTL_DIRRIGHTBOTTOM,   // "DirectionRightBottom"
            IDSTL_MASK,
            IDSTL_WEBITEM,    //"Variable located on the Web Server of the Build'N Gate \n if the variable does not exist, it will be created on the Web Server."
            IDSTL_WEBCOMMENT,
            IDSTL_OTHERITEM,    //"External variable (Modbus TCP:501.1:0x55) or located on the Web Server of the Build'N Gate"
            IDSTL_OTHERCOMMENT,
            IDSTL_CREATEEXTERNITEM,
            IDSTL_CHOOSEURL,	// "Choose the URL item"
            IDSTL_ITEMTYPE,      // "Item type"
            IDSTL_ITEM,   // "Item"
            IDSTL_QUALITY,
            IDSTL_FORMAT,
            IDSTL_SCAN	// "Scan"
            ,

        }


        /* param de W5EDITN_EDITPROPS a decouper suivant les besoins */
        public struct _s_W5TooltipInfos
        {
            /// <summary>
            /// Field order follows the INFO_* indices, from bName at INFO_NAME 0 to bDesc at
            /// INFO_DESC 8. The trailing comments give each field the bit 1 &lt;&lt; index, for
            /// example bTag at 1 &lt;&lt; 7 = 128. C# structs lay out sequentially by default, so
            /// this order is also the memory order: nine 4-byte ints, 36 bytes in all.
            /// </summary>
            public int bName;    // 1=VisuString
            public int bType;    // 2=VisuString
            public int bDim;     // 4=VisuString
            public int bAttrib;  // 8=VisuString
            public int bProps;   // 16=VisuString
            public int bSyb;     // 32=VisuString
            public int bInitValue;   // 64=VisuString
            public int bTag;     // 128=VisuString
            public int bDesc;    // 256=VisuString
        };

    } // class

} // namespace
