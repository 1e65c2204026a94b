/*
 * Loads, holds and saves the BASIC keyword descriptions used by completion and command templates.
 * FromXml builds an IntellisenseItem from a keyword XML node, carrying type, name, parameter
 * counts, modifier, flags and zero or more ParamList variants. Each ParamList splits its text into
 * Param objects with the private ParamScanner and records the delimiter found. Intellisense_BAS
 * keeps items in a case-insensitive dictionary keyed by name, fills it from the XML file beside
 * the assembly, writes it back with SaveToFile, and can build a copy limited to a TokenTable's
 * command tokens. Default loads once and keeps only keywords that have parameter lists.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Reflection;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

namespace Jalvador.MotionPerfect.Editor.BASIC {
    #region Intellisense items

/// <summary>
/// One keyword as read from or written to XML; fields are set by FromXml or a public constructor
/// and exposed read-only.
/// </summary>
public class IntellisenseItem
    {
        #region Declarations

        //xml tags/keys
        private const string s_keyType = "type"; // char
        private const string s_keyName = "name"; // string
        private const string s_keyMinParams = "min_params"; // int
        private const string s_keyMaxParams = "max_params"; // int
        private const string s_keyModifier = "modifier"; // int
        private const string s_keyFlags = "flags"; // string
        private const string s_keyParameters = "parameters"; // parent tag for param lists
        private const string s_KeyParamList = "list"; // param list string
        private const string s_keyIgnore = "ignore"; // Item is ignored for some reason

        protected int _minParams;
        protected int _maxParams;
        protected char _type;
        protected string _name;
        protected int _modifier;
        protected string _flags;
        /// <summary>
        /// Alternative parameter lists for the keyword; empty when the XML has no parameters
        /// element.
        /// </summary>
        protected List<ParamList> _variants = new List<ParamList>();
        protected bool _ignore;

        #endregion

        #region Public members

        protected IntellisenseItem()
        {
        }

        public int MinParams
        {
            get { return _minParams; }
        }

        public int MaxParams
        {
            get { return _maxParams; }
        }

        public bool HasParameters
        {
            // True only for a positive maximum, whatever the variants contain.
            get { return _maxParams > 0; }
        }

        public char ItemType
        {
            get { return _type; }
        }

        public string Name
        {
            get { return _name; }
        }

        public int Modifier
        {
            get { return _modifier; }
        }

        public string Flags
        {
            get { return _flags; }
        }

        ///<summary>
        /// True if the item has to be ignored for some reason
        ///</summary>
        public bool IsIgnored
        {
            get { return _ignore; }
        }

        public IList<ParamList> Variants
        {
            get { return _variants; }
        }

        public char ParamDelimiter
        {
            // Uses the first variant that can take more than one parameter; e.g. variants "x" and
            // "a b c" give ' ' from the second. With no such variant the result is ','. A
            // multi-value variant counts as the item's MaxParams here.
            get
            {
                foreach(ParamList l in _variants)
                {
                    if (l.MaxParamCount > 1)
                        return l.Delimiter;
                }
                return ',';                
            }
        }
        #endregion

        #region XML

        /// <summary>
        /// Formats the localized message with the tag in angle brackets, e.g. "&lt;min_params&gt;",
        /// and always throws.
        /// </summary>
        private static void ThrowInvalidXML(string tag)
        {
            throw new ApplicationException(String.Format(LocalResources.StringTable.ErrXmlInvalidDataFor, string.Format("<{0}>", tag)));
        }

        /// <summary>
        /// Builds an item from a keyword node; a malformed type, name, min_params, max_params or
        /// modifier child throws ApplicationException. Returns null when onlyWithParameters is true
        /// and the item is ignored or has no parameter list.
        /// </summary>
        public static IntellisenseItem FromXml(XmlNode element,bool onlyWithParameters)
        {
      
            var params_max = 0;
            char type = '\0';
            var params_min=0;
            var modifier = 0;
            string name = null;
            string flags = null;

            IntellisenseItem res = null;

            bool ignore = false;

            //1. check if element is (XmlElement && has IGNORE="TRUE") - don't include if needed
            XmlElement xelem = element as XmlElement;
            if(xelem!=null)
            {
                string sIgnore = xelem.GetAttribute(s_keyIgnore);
                // Counts only when the attribute reads "true" in any letter case; SaveAsXml writes
                // bool.ToString(), "True", which matches.
                if(!string.IsNullOrEmpty(sIgnore) && String.Compare(sIgnore, "True", StringComparison.OrdinalIgnoreCase)==0)
                {
                    ignore = true;
                    // When all items are requested, ignored items are still returned, marked by
                    // IsIgnored.
                    if(onlyWithParameters)
                        return null;
                }
            }

            foreach(XmlNode n in element.ChildNodes)
            {
                if (n.Name == s_keyType)
                {
                    char t;
                    // char.TryParse accepts exactly one character, so an empty or two-letter type
                    // fails.
                    if (!char.TryParse(n.InnerText, out t))
                        ThrowInvalidXML(s_keyType);
                    type = t;
                }
                else if (n.Name == s_keyName)
                {
                    string s = n.InnerText;
                    if (string.IsNullOrEmpty(s))
                        ThrowInvalidXML(s_keyName);
                    name = s;
                }
                else if (n.Name == s_keyMinParams)
                {
                    int t;
                    if (!int.TryParse(n.InnerText, out t))
                        ThrowInvalidXML(s_keyMinParams);
                    params_min = t;
                }
                else if (n.Name == s_keyMaxParams)
                {
                    int t;
                    if (!int.TryParse(n.InnerText, out t))
                        ThrowInvalidXML(s_keyMaxParams);
                    params_max = t;
                }
                else
                {
                    // Modifier is tested on its own; flags and parameters are then tested in the
                    // else-if chain below, and a node matches at most one name.
                    if (n.Name == s_keyModifier)
                    {
                        int t;
                        if (!int.TryParse(n.InnerText, out t))
                            ThrowInvalidXML(s_keyModifier);
                        modifier = t;
                    }
                    if (n.Name == s_keyFlags)
                    {
                        flags = n.InnerText;
                    }
                    else if (n.Name == s_keyParameters) // list parent tag
                    {
                        // The item object is created on finding a parameters element so each
                        // ParamList gets it as parent; its scalar fields are filled only after the
                        // loop.
                        res = new IntellisenseItem();

                        foreach(XmlNode n2 in n.ChildNodes)
                        {
                            // Ordinal comparison: only children named exactly "list" become
                            // variants.
                            if (String.Compare(n2.Name, s_KeyParamList) == 0)
                            {
                                res._variants.Add(new ParamList(n2.InnerText, res));
                            }
                        }
                    }
                }
            }
            // No parameters element: with onlyWithParameters the keyword is dropped, otherwise an
            // item without variants is made.
            if (res == null)
            {
                if (onlyWithParameters)
                    return null;
                else
                    res = new IntellisenseItem();
            }
            else if (res._variants.Count == 0)
            {
                // A parameters element without list children counts as none when
                // onlyWithParameters is set.
                if (onlyWithParameters)
                    return null;
            }

            // Assigned on both paths; missing children leave defaults: type '\0', counts and
            // modifier 0, name and flags null.
            res._flags = flags;
            res._name = name;
            res._minParams = params_min;
            res._maxParams = params_max;
            res._type = type;
            res._modifier = modifier;
            res._ignore = ignore;
            return res;
        }
        /// <summary>
        /// Maps token types to the single letters stored in the type element; any other value
        /// throws ArgumentException.
        /// </summary>
        public static char TokenTypeToChar(TokenType_t type)
        {
            switch(type)
            {
                case TokenType_t.Normal: return 'C';
                case TokenType_t.Constant: return 'S';
                case TokenType_t.SystemVariable: return 'V';
                case TokenType_t.TokenModifier: return 'T';
                default: throw new ArgumentException(string.Format(LocalResources.StringTable.StrTokenTypeOfUnknownValue_0_, type));
            }
        }

        /// <summary>
        /// Lets token-table entries become items; neither public constructor adds variants.
        /// </summary>
        public IntellisenseItem(string name,TokenType_t type, int minParams,int maxParams, int modifier, string flags)
            : this(name, TokenTypeToChar(type), minParams, maxParams, modifier, flags)
        {
        }

        public IntellisenseItem(string name, char type, int minParams, int maxParams, int modifier, string flags)
        {
            _name = name;
            _type = type;
            _minParams = minParams;
            _maxParams = maxParams;
            _modifier = modifier;
            _flags = flags;
        }

        public void SaveAsXml(XmlWriter sw)
        {
            // Attributes must be written while the writer is still on the keyword's start tag, so
            // ignore goes before any child element; omitting it when false reads back as not
            // ignored.
            if(_ignore) 
                sw.WriteAttributeString(s_keyIgnore,_ignore.ToString());
            
            sw.WriteElementString(s_keyType, _type.ToString());
            sw.WriteElementString(s_keyName, _name);
            sw.WriteElementString(s_keyMinParams, _minParams.ToString());
            sw.WriteElementString(s_keyMaxParams, _maxParams.ToString());
            sw.WriteElementString(s_keyModifier, _modifier.ToString());
            sw.WriteElementString(s_keyFlags, _flags);
            // Written only when variants exist, matching FromXml, which treats a missing
            // parameters element as no lists.
            if (_variants.Count > 0)
            {
                sw.WriteStartElement(s_keyParameters);
                foreach(ParamList l in _variants)
                    sw.WriteElementString(s_KeyParamList, l == null ? string.Empty : l.Text);
                sw.WriteEndElement();
            }
        }
        /// <summary>
        /// Checks if the item is valid.
        /// </summary>
        public bool CheckIntegrity()
        {
            // Example: with variants, min 1 max 3 passes while min 0 max 0 or min 4 max 3 fails;
            // without variants both counts must be 0.
            if (_variants.Count > 0)
            {
                // && binds tighter than ||, so this reads (both counts zero) or (min above max).
                if (this._minParams == 0 && _maxParams==0 || _minParams>_maxParams)
                    return false;

            }
            else
            {
                if (this._minParams != 0 || _maxParams != 0)
                    return false;
            }
            // No variant may exceed MaxParams; e.g. max 3 and "a,b,c,d" (4) fails. A multi-value
            // variant reports MaxParams itself and always passes.
            foreach (ParamList l in _variants)
            {
                if (l == null)
                    continue;
                if (l.MaxParamCount > this.MaxParams)
                    return false;
            }
            return true;
        }
        #endregion

        #region ParamList

        /// <summary>
        /// One way of writing a keyword's parameters, parsed once from its text and tied to the
        /// owning item for open-ended counts.
        /// </summary>
        public class ParamList
        {
            #region Declarations
            public const char DefaultDelimiter = ',';
            private char _delimiter;
            private List<Param> _params = new List<Param>();
            private string _listString;
            IntellisenseItem _parent;
            private int _maxParamCount;
            /// <summary>
            /// Set when the text begins with '('; only the first character decides this.
            /// </summary>
            private bool _inBrackets;
            #endregion

            #region Public members
            public IList<Param> Params
            {
                get { return _params; }
            }
            public char Delimiter
            {
                get { return _delimiter; }
            }

            public ParamList(string fromString, IntellisenseItem parent)
            {
                if (parent == null)
                    throw new ArgumentNullException("parent");
                _parent = parent;
                _listString = fromString;
                int start = 0;
                int end = _listString.Length;
                // Strips a leading '(' and, if present, a trailing ')'; e.g. "(a, b)" of length 6
                // scans indexes 1 to 4, "a, b". The empty check guards the index 0 read.
                if (!String.IsNullOrEmpty(_listString) && _listString[0] == '(')
                {
                    start++;
                    _inBrackets = true;
                    if (_listString[end - 1] == ')')
                        end--;
                }

                var scanner = new ParamScanner();
                // The third argument is an exclusive end index, not a length; the scanner stops
                // before it.
                scanner.StartScan(_listString, start, end);
                Param p;
                while ((p = scanner.ScanNext()) != null)
                    _params.Add(p);
                // E.g. "a, b..." yields 2 params with the last multi-value, so -1 is stored and
                // MaxParamCount returns the parent's MaxParams.
                _maxParamCount = _params.Count;
                if (_maxParamCount > 0 && _params[_maxParamCount - 1].IsMulti)
                    _maxParamCount = -1;
                // With zero or one param the scanner's delimiter is set aside for ','.
                _delimiter=_params.Count>1?scanner.Delimiter:DefaultDelimiter;
            }

            public string Text
            {
                get { return _listString; }
            }

            public int MaxParamCount
            {

                get
                {
                    // -1 marks an open-ended list and is resolved at read time, so a parent
                    // MaxParams set after construction, as in FromXml, is still seen.
                    if (_maxParamCount < 0)
                        return _parent.MaxParams;
                    return _maxParamCount;
                }
            }

            public bool InBrackets
            {
                get { return _inBrackets; }
            }

            public IntellisenseItem Parent
            {
                get
                {
                    return _parent;
                }
            }
            #endregion

            #region Param

            /// <summary>
            /// One parameter name with flags taken from its characters; keeps source, start and
            /// length so it can be located in the list text.
            /// </summary>
            public class Param
            {
                #region Declarations
                string _name;
                bool _isQuoted;
                bool _isMulti;
                bool _isChannel;
                bool _isNumber;

                int _startPos;
                int _length;
                string _src;

                #endregion

                #region Public members

                public string Name
                {
                    get { return _name; }
                }

                public bool IsQuoted
                {
                    get { return _isQuoted; }
                }

                /// <summary>
                /// Indicates that the parameter is a multi-value list, such as 'value...' or 'value, value...'
                /// </summary>
                public bool IsMulti
                {
                    get { return _isMulti; }
                }

                public bool IsChannell
                {
                    get { return _isChannel; }
                }

                public bool IsNumber
                {
                    get { return _isNumber; }
                }


                public int StartPos
                {
                    get { return _startPos; }
                }

                public int Length
                {
                    get { return _length; }
                }

                public string Source
                {
                    get { return _src; }
                }

                public Param(string src, int startPos, int length)
                {
                    _src = src;
                    _length = length;
                    _startPos = startPos;
                    // Exact substring, so with a ',' delimiter the name may include spaces before
                    // the next comma.
                    _name = src.Substring(startPos, length);

                    _isQuoted = (src[startPos] == '"');
                    // Check if the word ends with an ellipsis or 3 dots (i.e. "string...") - hence, it's multi-value param
                    _isMulti = length > 0 && src[startPos + length - 1] == '…' ||
                        (length >= 3 && (src[startPos + length - 1] == '.') && src[startPos + length - 2] == '.' && src[startPos + length - 3] == '.');

                    _isChannel = src[startPos] == '#'; // axis designator

                    // See if param is a number
                    _isNumber = true;
                    // IsNumber stays true only if every character is a digit; e.g. "10" yes, "1a"
                    // no.
                    for (int i = 0; i < _length; i++)
                    {
                        if (!char.IsDigit(src[i + startPos]))
                        {
                            _isNumber = false;
                            break;
                        }
                    }
                }
                #endregion

            }
            #endregion

            #region ParamScanner (utility class)

            /// <summary>
            /// Utility class to scan the parameter list for parameters
            /// </summary>
            private class ParamScanner
            {
                /// <summary>
                /// State of one scan: source, chosen delimiter, current index and exclusive end
                /// index; StartScan must run before ScanNext.
                /// </summary>
                private string _src = string.Empty;
                private char _delimiter = IntellisenseItem.ParamList.DefaultDelimiter;
                private int _pos;
                private int _length;

                public char Delimiter
                {
                    get { return _delimiter; }
                }

                public void StartScan(string src, int start, int length)
                {
                    _src = src;
                    // Comma if the whole source contains one anywhere, including outside brackets,
                    // otherwise space; e.g. "a b c" scans by spaces, "a, b" by commas.
                    _delimiter = src.IndexOf(IntellisenseItem.ParamList.DefaultDelimiter) < 0 ? ' ' : IntellisenseItem.ParamList.DefaultDelimiter;
                    _pos = start;
                    _length = length;
                }

                /// <summary>
                /// Returns the next word from _pos, or null when no characters remain before the
                /// end index.
                /// </summary>
                public Param ScanNext()
                {
                    var wordStart = _pos;
                    var len = 0;

                    while (_pos < _length)
                    {
                        var c = _src[_pos];
                        if (c == ' ')
                        {
                            // Comma mode: spaces before a word's first character move its start
                            // forward, spaces after it count toward its length.
                            if (_delimiter != ' ')
                            {
                                // skip spaces after a delimiter
                                _pos++;
                                if (len > 0)
                                    len++;
                                else
                                    wordStart++; // forward the start pos to point to first symbol of the next word.
                            }
                            else
                            {
                                // Space mode: runs of spaces between words are skipped; the first
                                // space after a word ends it and is consumed.
                                if (len == 0)
                                {
                                    wordStart++;
                                    _pos++;
                                }
                                else
                                {
                                    _pos++;
                                    return new Param(_src, wordStart, len);
                                }
                            }

                        }
                        else if (c == _delimiter)
                        {
                            // The delimiter is consumed and the word so far returned; e.g. "a, b"
                            // from 0 gives "a" at the comma, then skips the space and gives "b" at
                            // index 3.
                            _pos++;
                            return new Param(_src, wordStart, len);
                        }
                        else
                        {
                            _pos++;
                            len++;
                        }
                    }
                    // A word running to the end index has no closing delimiter and is returned
                    // here; nothing left gives null, ending the constructor's loop.
                    if (len > 0)
                        return new Param(_src, wordStart, len);
                    return null;
                }

            }
            #endregion
        }
        #endregion
    }
   
    #endregion

    #region Intellisense_BAS

    public class Intellisense_BAS
    {
        /// <summary>
        /// Case-insensitive keys, so "abc" and "ABC" find the same item.
        /// </summary>
        private Dictionary<string, IntellisenseItem> _items = new Dictionary<string, IntellisenseItem>(StringComparer.OrdinalIgnoreCase);
        const string s_keyMinoLin = "minolin";
        const string s_namespaceMinoLin = "belladex:minolin";
        const string s_keyKeywords = "keywords";
        const string s_keyKeyword = "keyword";
        private static Intellisense_BAS _defaultInstance;
        private string _tokentableID;
        /// <summary>
        /// Lazily loaded with onlyWithParameters true; any load error is swallowed and leaves null,
        /// so the next access retries and callers must expect null.
        /// </summary>
        public static Intellisense_BAS Default
        {
            get
            {
                if (_defaultInstance == null)
                {
                    try
                    {
                        _defaultInstance = LoadFromResource(true);
                    }catch(Exception)
                    {
                        _defaultInstance = null;
                    }
                }
                return _defaultInstance;
            }
        }

        public static Intellisense_BAS LoadFromResource(bool onlyWithParameters)
        {
            var a = typeof(Intellisense_BAS).Assembly;
            // Looked up in XMLData\MinoLin under the directory of the assembly that holds this
            // type.
            var fileName = Path.Combine(Path.GetDirectoryName(a.Location), "XMLData", "MinoLin", "MinoLin.xml");
            var inst = new Intellisense_BAS();
            inst.LoadFromFile(fileName, onlyWithParameters);
            return inst;
        }
       

        public string FilterID
        {
            get { return _tokentableID; }
        }

        /// <summary>
        /// Builds a copy holding only Default items named by Normal tokens of filter, tagged with
        /// filterID.
        /// </summary>
        public static Intellisense_BAS GreateFilteredVersion(TokenTable filter, string filterID)
        {
            if (filter == null)
                throw new ArgumentNullException("filter");
            // Not a memory-saving method, but easy to implement
            var filterTokens = new HashSet<string>();

            // The set uses the default case-sensitive comparer, so a token matches only when
            // spelled as the key stored in Default.
            foreach(var e in filter.Tokens)
            {
                if (e._type == TokenType_t.Normal) // check for commands and functions only
                    filterTokens.Add(e._name);
            }

            var res = new Intellisense_BAS();
            foreach(var kv in Default.Items) // this.Items can change - that's why we're enumerating default items
            {
                // Copies the references, so the new instance shares item objects with Default.
                if(filterTokens.Contains(kv.Key))
                    res._items.Add(kv.Key, kv.Value);
            }
            res._tokentableID = filterID;
            return res;

        }

         
        /// <summary>
        /// Loads intellisense items from file. Must be in Default Intellisense Items array format
        /// </summary>
        public void LoadFromFile(string fileName, bool onlyWithParameters)
        {
            // Cleared first, so a file that fails to load leaves the instance empty.
            _items.Clear();
            
            using(var reader = new StreamReader(fileName))
            {
                var doc = new XmlDocument();
                doc.Load(reader);

                // Only the first keywords child of the root is read, because of the break below;
                // other root children are ignored.
                foreach(XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if(node.Name == s_keyKeywords)
                    {
                        foreach(XmlNode n in node.ChildNodes)
                        {
                            if (n.Name == s_keyKeyword)
                            {
                                var item = IntellisenseItem.FromXml(n, onlyWithParameters);
                                // Null means FromXml filtered the keyword out; a repeated name
                                // replaces the earlier item.
                                if (item != null)
                                    _items[item.Name] = item;
                            }
                        }
                        break;
                    }
                }
            }            
        }

        public void SaveToFile(string filename)
        {
            try
            {

                // FileMode.Create replaces any existing file.
                using (FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (System.Xml.XmlTextWriter sw = new XmlTextWriter(stream, System.Text.Encoding.UTF8))
                    {
                        sw.Formatting = System.Xml.Formatting.Indented;
                        sw.Indentation = 2;
                        sw.WriteStartDocument();
                        // Header comment records the entry assembly's name and the local time of
                        // saving.
                        sw.WriteComment(String.Format("Last modified by {0} on {1}", Assembly.GetEntryAssembly().GetName().Name, DateTime.Now));
                        SaveAsXml(sw);
                        sw.WriteEndDocument();
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure, including in SaveAsXml, is rethrown as ApplicationException with
                // the original as inner exception.
                throw new ApplicationException(LocalResources.StringTable.ErrSaveWorkHistory, ex);
            }
        }

        /// <summary>
        /// Saves the list of keywords to the given writer in XML format
        /// </summary>
        private void SaveAsXml(XmlWriter sw)
        {
            // The root element carries the namespace; each keyword element holds the output of
            // IntellisenseItem.SaveAsXml, which FromXml reads back.
            sw.WriteStartElement(s_keyMinoLin, s_namespaceMinoLin);
            sw.WriteStartElement(s_keyKeywords);
            foreach (var itm in Items.Values)
            {
                sw.WriteStartElement(s_keyKeyword);
                itm.SaveAsXml(sw);
                sw.WriteEndElement();
            }
            sw.WriteEndElement();
            sw.WriteEndElement();
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes through it alter this instance.
        /// </summary>
        public Dictionary<string, IntellisenseItem> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Gets an item with a given name. If not found, returns null.
        /// </summary>
        public IntellisenseItem GetItem(string name)
        {
            IntellisenseItem item;
            // Lookup ignores case; a missing name leaves item null.
            _items.TryGetValue(name, out item);
            return item;
        }
    }

    #endregion
}
