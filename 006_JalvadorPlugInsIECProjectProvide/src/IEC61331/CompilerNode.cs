using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using static Jalvador.PlugIns.IECProjectProvider.Controls.EditSFC;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    // CompilerNode is a determining node in the virtual parse tree created from the parsing of the output of the MultiProg compiler.
    // The basic idea is to keep the compiler error messages in a separate window for viewing and have double click reaction.
    // That means that when the user double clicks an error message, the compiler should navigate to the specific error instead of just
    // parsing the error message out. Error messages can be:
    //
    // 1) Common error messages on a global level (e.g. project level).
    // 2) Program-specific or type-specific., common error messages on a level below the global level.
    //   1a) For code in e.g. ST, it can be a reference to a specific line in the program.
    //   1b) For visual languages, such as FBD, it can be a reference to an element by a unique ID inside a specific program.
    //   1c) For tagged warnings, a program or type specific or project common message will be provided, but these can also be sorted into the error message tree.
    // 3) Within types or program (returning or local) variable declarations, as FB instances (and possible redefinitions),
    //    in which case the error message would refer to a specific line in the variable declaration editor.
    //
    // Given the structure above, the parse tree will look like this:
    //
    // 1) Messages that apply to the entire project will appear first.
    //    If the error message relates to a specific program or type, a node will be added to the tree that points to the program or type,
    //    and the rest will be added as child nodes to this node.
    //
    // 2) Error messages that are specific to a node of case 2 in the list shown on this page, a code node will be added as a child of
    //    the program or type node. Each node stores the line number and,  if applicable, the formatted XML code string for the given
    //    language such as ST, FBD or SFC (the SFC language on a step-transition level). Language specific messages will appear last.

    /// <summary>
    /// CompilerNode is the base class of all classes about to be made into the node tree.
    /// It consists of base properties and ParseLine, which might be overridden by derived classes.
    /// </summary>
    public class CompilerNode
    {
        // String status identifiers.
        /// <summary>
        /// Loading symbols identifier (C center).
        /// This identifier will be replaces with message <see cref="Properties.Compiler.CmpLoadingSymbols">Properties.Resources.CmpLoadingSymbols</see>;.
        /// </summary>
        public const string s_CmpLoadingSymbols = "CmpLoadingSymbols";

        /// <summary>Compiler report status (C center).
        /// This identifier will be replaces with message <see cref="Properties.Compiler.CmpNoError">Properties.Resources.CmpNoError</see>;.
        /// </summary>
        public const string s_CmpNoError = "CmpNoError";

        /// <summary>Compiler report status (C center).
        /// This identifier will be replaces with message <see cref="Properties.Compiler.CmpErrors">Properties.Resources.CmpErrors</see>;.
        /// </summary>
        public const string s_CmpErrors = "CmpErrors";

        /// <summary>Generic keyword for marking the next as an error message for C compiler center</summary>
        public const string s_Error = "Error";

        /// <summary>
        /// Explicit warning tag list, read.
        /// </summary>
        public static List<string> ExplicitWarnings
        {
            // Loaded lazily on first read. A partly read file leaves whatever it added before the
            // exception, and the defaults are then appended after it. A file that yields no
            // warnings is read again on every access, because the list stays empty.
            get
            {
                // An empty list is the "not loaded yet" marker, so an empty or missing file never
                // caches as empty.
                if (_explicitWarnings.Count == 0)
                {
                    try
                    {
                        LoadWarningsFromXML();
                    }
                    catch (Exception)
                    {
                        FillDefaultWarnings();
                    }
                }

                return _explicitWarnings;
            }
        }

        /// <summary>
        /// Same lazy load as ExplicitWarnings. Any read or XML error falls back to the built-in
        /// keyword list.
        /// </summary>
        public static List<string> IECKeywords
        {
            get
            {
                if (_keywords.Count == 0)
                {
                    try
                    {
                        LoadKeywordsFromXML();
                    }
                    catch (Exception)
                    {
                        FillDefaultKeywords();
                    }
                }

                return _keywords;
            }
        }

        // Method for loading the explicit warnings list from the file IEC61131\IECCompilerWarnings.xml.
        private static void LoadWarningsFromXML()
        {
            // The file is looked up next to this assembly, not in the working directory, so it
            // must be deployed beside the DLL.
            string assemplyFolder = System.IO.Path.GetDirectoryName(typeof(CompilerNode).Assembly.Location);
            string fileName = System.IO.Path.Combine(assemplyFolder, "IEC61131", "IECCompilerWarnings.xml");
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(fileName);

            // Warnings is the expected only node
            foreach (XmlElement elWarnings in doc.ChildNodes.OfType<XmlElement>())
            {
                // Only a root element named exactly "Warnings" (ordinal, case-sensitive) is read.
                // Any other root leaves the list empty without throwing.
                if (string.Compare("Warnings", elWarnings.Name) == 0)
                {
                    foreach (XmlElement elWarning in elWarnings.ChildNodes.OfType<XmlElement>())
                    {
                        // Child elements with any other name are ignored. InnerText is added
                        // untrimmed, so stray whitespace in the XML breaks the exact match in
                        // IsExplicitWarning.
                        if (string.Compare("warning", elWarning.Name) == 0)
                        {
                            _explicitWarnings.Add(elWarning.InnerText);
                        }
                    }
                }
            }
        }

        // Method for loading the keyword list from the file IEC61131\IECKeywords.xml.
        private static void LoadKeywordsFromXML()
        {
            string assemplyFolder = System.IO.Path.GetDirectoryName(typeof(CompilerNode).Assembly.Location);
            string fileName = System.IO.Path.Combine(assemplyFolder, "IEC61131", "IECKeywords.xml");
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(fileName);

            // Keywords is the expected only node
            foreach (XmlElement elKeywords in doc.ChildNodes.OfType<XmlElement>())
            {
                // Only a root named exactly "Keywords" is read. Any other root yields no keywords
                // and no exception.
                if (string.Compare("Keywords", elKeywords.Name) == 0)
                {
                    foreach (XmlElement elKeyword in elKeywords.ChildNodes.OfType<XmlElement>())
                    {
                        if (string.Compare("keyword", elKeyword.Name) == 0)
                        {
                            _keywords.Add(elKeyword.InnerText);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fallback when the XML cannot be loaded. These are compiler message identifiers, compared
        /// exactly and case-sensitively against the tokens of an output line.
        /// </summary>
        private static void FillDefaultWarnings()
        {
            _explicitWarnings.AddRange(
                new List<String>()
                {
                    "SamaVarAlone",
                    "IstVarIO",
                    "IstVarAcc",
                    "IstDimNoZero",
                    "CanRtrIgnored",
                    "CanDataIgnored",
                    "CanScaleWarning",
                    "SglSkipNoTime",
                    "CmpRTCBlock",
                    "CmpRTCType",
                    "CmpRTCIEC",
                    "CmpRTCCompliant",
                    "RcpDupVarWarning",
                    "VLstDupVarWarning",
                    "CmpUnwiredIO",
                    "CmpRedefine",
                    "CmpCTSegWarning1",
                    "CmpCTSegWarning2",
                    "CfgSPOptim",
                    "CfgProfDup",
                    "CfgWaitMultCall",
                    "GenDupFbiCall",
                    "GenBadPrintf",
                    "SfcUnsafeDivAfter",
                    "SfcUnsafeConvBefore",
                    "SfcUnsafeEndStep",
                    "SfcUnsafeEndTrans",
                    "SfcUnsafeManiInit",
                    "FbdBackJump",
                    "IlBackJump",
                    "LdBackJump",
                    "StLoopWarning",
                    "FflBackJump",
                    "VarWarningDir",
                    "MbScaleWarning",
                    "MbScale32Endian"
                });

        }

        /// <summary>
        /// Fallback keyword set. Matching against it in IsConstantOrKeyword ignores case, so
        /// "end_if" also counts.
        /// </summary>
        private static void FillDefaultKeywords()
        {
            _keywords.AddRange(
                new List<String>()
                { 
                    "#else",
                    "#endif",
                    "#ifdef",
                    "AND",
                    "BY",
                    "CASE",
                    "DO",
                    "ELSE",
                    "ELSIF",
                    "END_CASE",
                    "END_FOR",
                    "END_IF",
                    "END_REPEAT",
                    "END_WHILE",
                    "EXIT",
                    "FALSE",
                    "FOR",
                    "IF",
                    "MOD",
                    "NOT",
                    "OR",
                    "REPEAT",
                    "RETURN",
                    "THEN",
                    "TO",
                    "TRUE",
                    "UNTIL",
                    "WHILE",
                    "XOR"
                });
        }

        /// <summary>Method for checking whether a name is valid for a variable or not.</summary>
        /// <param name="token">Parsed variable name.</param>
        /// <returns><b>True</b> if the name is legal variable name, otherwise <b>false</b>.</returns>
        public static bool IsSymbolNameOK(String token)
        {
            return IsVariableNameOK(token);
        }

        /// <summary>Method for checking whether a name is valid for a variable or not.</summary>
        /// <param name="token">Parsed variable name.</param>
        /// <returns><b>True</b> if the name is legal variable name, otherwise <b>false</b>.</returns>
        public static bool IsVariableNameOK(String token)
        {
            // Check for empty tokens
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            // Check whether it starts with a letter
            char firstChar = token[0];
            // The first character must be a letter or an underscore, so "1abc" is rejected here
            // before the character loop runs.
            if (!char.IsLetter(firstChar) && firstChar != '_')
            {
                return false;
            }

            // Check whether the name contains any illegal characters or sequences

            bool lastWasUnderscore = false;  // '_'
            int length = 0;  // The length of the token
            // The first character is checked again inside this loop, so a leading underscore also
            // counts toward the double-underscore rule.
            foreach (char c in token.ToCharArray())
            {
                length++;
                // Check whether the character is alphanumeric
                if (!char.IsLetterOrDigit(c))
                {
                    // If it is not alphanumeric, it might be an underscore
                    if (c == '_')
                    {
                        // Double underscores are illegal
                        if (lastWasUnderscore)
                        {
                            // Illegal character sequence found
                            return false;
                        }

                        // Remember that the last character was an underscore
                        lastWasUnderscore = true;
                    }
                    else
                    {
                        // Illegal character found
                        return false;
                    }
                }
                else
                {
                    // Any letter or digit resets the flag, so "a_b_c" passes while "a__b" fails.
                    lastWasUnderscore = false;    
                }
            }

            // A single underscore is illegal
            if (length == 1 && lastWasUnderscore)
            {
                return false;
            }

            return true;
        }

        /// <summary>Method for checking whether a token is a constant or a keyword.</summary>
        /// <remarks>The method does not check whether the variable name is a constant or keyword.</remarks>
        /// <param name="token">Token to parse.</param>
        /// <returns>True, if the token is a constant or keyword, other return false.</returns>
        /// <param name="isSymbolOK">
        /// This output parameter is computed only if the <paramref name="token">token parameter</paramref> is not a constant or a keyword
        /// and it has no meaning when the return value is <b>true</b>.
        /// </param>
        public static bool IsConstantOrKeyword(String token, out bool isSymbolOK)
        {
            // Default return values
            isSymbolOK = true;

            // Check for constants and keywords

            // Define constant and keyword check delegate.
            TryParserConstantOrKeyword checkKeyword = (t) =>
            {
                // The keyword comparison ignores case, so "while" matches "WHILE".
                foreach (String keyword in CompilerNode.IECKeywords)
                {
                    if (String.Compare(t, keyword, true) == 0)
                    {
                        return true;
                    }
                }

                return false;
            };

            TryParserConstantOrKeyword checkStringOrNumberLiteral = (t) =>
            {

                // String literals.
                char firstChar = t[0];
                // A token starting with a digit always counts as a literal, so "1abc" is a
                // constant, not a bad name. This reads t[0], so an empty token throws here.
                if (char.IsDigit(firstChar))
                {
                    return true;
                }

                if (t.StartsWith("\"") || t.StartsWith("'"))
                {
                    return true;
                }

                // Check for sized constants, such the DINT#64
                string[] kinds = new[]
                {
                    "BOOL",
                    "BYTE",
                    "DINT",
                    "DWORD",
                    "INT",
                    "LINT",
                    "LREAL",
                    "LWORD",
                    "REAL",
                    "SINT",
                    "STRING",
                    "TIME",
                    "T",
                    "UDINT",
                    "UINT",
                    "ULINT",
                    "USINT",
                    "WORD",
                };
                // This reads the outer token rather than the lambda's parameter. In the shown use
                // both are the same string.
                string token2 = token;

                // Find marker
                int index = token2.IndexOf('#');

                // A '#' at index 0 is ignored. "T#5s" gives the prefix "T", which matches, and
                // "DINT#64" gives "DINT".
                if (index > 0)
                {
                    // <type specifier>#
                    token2 = token2.Substring(0, index);

                    // Only a type specifier found
                    if (!String.IsNullOrEmpty(token2))
                    {
                        foreach (string kind in kinds)
                        {
                            // The type prefix comparison ignores case, so "dint#1" is accepted.
                            if (string.Compare(kind, token2, true) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            };

            TryParserConstantOrKeyword checkBoolean = (t) =>
            {
                return string.Compare(t, "true", true) == 0 ||
                    string.Compare(t, "false", true) == 0;
            };

            TryParserConstantOrKeyword checkInt = (t) =>
            {
                int temp = 0;
                // Uses the current culture, so a value such as "1,5" may parse as a number on some
                // locales.
                return int.TryParse(t, out temp);
            };

            TryParserConstantOrKeyword checkDouble = (t) =>
            {
                double temp = 0;
                return double.TryParse(t, out temp);
            };

            // Check for any keywords or constants
            TryParserConstantOrKeyword[] checks = new[]
            {
                checkKeyword,
                checkBoolean,
                checkInt,
                checkDouble,
                checkStringOrNumberLiteral,
            };

            foreach (TryParserConstantOrKeyword check in checks)
            {
                if (check(token))
                {
                    return true;
                }
            }

            // Reached only when no check matched. isSymbolOK keeps its default of true whenever
            // the method returns true.
            isSymbolOK = IsVariableNameOK(token);
            return false;
        }

        /// <summary>Constant or keyword parser delegate.</summary>
        /// <param name="token">The token to parse.</param>
        /// <returns>True or false.</returns>
        private delegate bool TryParserConstantOrKeyword(String token);


        ////////////////////////////////////////////////////////////////
        // Member properties
        ////////////////////////////////////////////////////////////////

        /// <summary>
        /// Get/Set  Parent compiler node in the parse tree, where full information about the parent is held.
        /// Please notice that the setter is used in copy constructors for easy and flexible inheritance.
        /// If no parent was explicitly set, a null value is set as parent.
        /// </summary>
        public CompilerNode Parent { get; set; }

        /// <summary>Retrieve a list of children for this parse tree node.</summary>
        public List<CompilerNode> Children
        {
            get
            {
                return _children;
            }
        }

        /// <summary>Build entry collection, used by the build window.</summary>
        public ObservableCollection<IECBuildEntry> Entries { get; set; }

        /// <summary>Retrieve list of own build entries.</summary>
        public ObservableCollection<IECBuildEntry> OwnEntries
        {
            get
            {
                return _ownEntries;
            }
        }

        /// <summary>Project logged out.</summary>
        public IECProject Project { get; set; }

        /// <summary>Build output parser associated with this build node.</summary>
        public IECBuildOutputParser Parser { get; set; }

        /// <summary>
        /// Method for adding a new child to the build node. This method puts together all links
        /// between the node and its children. Please notice that the class has protected members
        /// that this method feels free to modify. This method can be used in association with
        /// constructors in derived classes.
        /// </summary>
        /// <param name="newNode">New child node.</param>
        /// <returns>New child node.</returns>
        public CompilerNode AddChild(
            CompilerNode newNode)
        {
            // Link the new node to the parents and projects.
            // The following will copy
            // - Parent node
            // - Build entry collection
            // - Project
            // - Build output parser
            // and add it to the child node collection of this node.

            newNode.Parent = this;
            // Children share the parent's Entries collection by reference, so every entry added
            // anywhere in the tree lands in one flat list for the build window.
            newNode.Entries = this.Entries;
            newNode.Project = this.Project;
            newNode.Parser = this.Parser;
            // Only this direction is linked. The node's OwnEntries and Children stay its own.
            this.Children.Add(newNode);

            // Done
            return newNode;
        }

        /// <summary>Parse a compiler output line and parses strings within it.</summary>
        /// <remarks>
        /// The following algorithm applies for this method:
        /// (1) A string is split into a collection of tokens, based on white space.
        /// (2) Each token is checked for a match with the entries in the string
        /// database Properties.Compiler.
        /// (3) If a match is found, the token will be replaced with the string map for this
        /// token.
        /// </remarks>
        /// <param name="line">Line to parse.</param>
        public String ReplaceStrings(String line)
        {
            // Splitting on single spaces leaves empty tokens between double spaces. Those become
            // extra spaces in the output and are trimmed at the end.
            line = line.Trim();

            // Split the line
            String[] split = line.Split(new char[] { ' ' });

            // Join and replace tokens, if necessary
            StringBuilder sb = new StringBuilder();
            foreach (String oldToken in split)
            {
                String token = oldToken.Trim();

                // Each whitespace-separated word that names a resource string is replaced. For
                // example, "CmpErrors" becomes the localized text and other words pass through
                // unchanged.
                String replacementToken = Properties.Compiler.GetString(token);

                // Check whether a replacement was found
                if (string.IsNullOrEmpty(replacementToken))
                {
                    // No
                    replacementToken = token; 
                }

                //Append
                sb.Append(replacementToken);
                sb.Append(" ");
            }

            return sb.ToString().Trim();
        }

        /// <summary>
        /// Checks whether a parsed line from the console output is a compiler message. The string consists of
        /// token, which are words containing no white space. Thus, white space joins two tokens.
        /// </summary>
        /// <param name="line">Line to check.</param>
        /// <returns>True, if the line is a compiler message, false otherwise.</returns>
        public bool IsCompilerMessage(String line)
        {
            // Check for status (magic) messages
            line = line.Trim();
            // Lines starting with '<' count as status messages. ParseLine filters them out rather
            // than logging them.
            if (line.StartsWith("<"))
            {
                return true;
            }

            // Split the line
            String[] split = line.Split(new char[] { ' ' });

            // Check the first token for a replacement
            foreach (String oldToken in split)
            {
                String token = oldToken.Trim();

                String replacementToken = Properties.Compiler.GetString(token);

                // Tokens that cannot be replaced are new and indicate that the line is not a compiler message
                if (string.IsNullOrEmpty(replacementToken))
                {
                    // Only the first token decides. The loop never reaches a second iteration,
                    // because it either breaks or returns.
                    break;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses a line and determines whether it is an explicit warning or not.
        /// </summary>
        /// <param name="line">Line to check.</param>
        /// <returns>True, if the line is an explicit warning.</returns>
        public bool IsExplicitWarning(string line)
        {
            // Split the line
            String[] split = line.Split(new char[] { ' ' });

            // Go through each token and find out whether it is a warning
            foreach (String oldtoken in split)
            {
                string token = oldtoken.Trim();

                // Check for explicit warning
                foreach (String warning in ExplicitWarnings)
                {
                    // The comparison is exact and case-sensitive against every token of the whole
                    // line, including the location prefix.
                    if (string.Compare(warning, token) == 0)
                    {
                        // Found explicit warning
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>Adds entry locally and in the collection.</summary>
        /// <param name="entry">Entry to add.</param>
        public void AddEntry(IECBuildEntry entry)
        {
            this.OwnEntries.Add(entry);
            this.Entries.Add(entry);
            // EntryIndex is the 1-based position in the shared list after the add.
            // ParseWarningOrError's own EntryIndex value is overwritten by this.
            entry.EntryIndex = this.Entries.Count;
        }

        /// <summary>
        /// Method for adding a new message found in the message log.
        /// Some of the later messages will undergo further analysis.
        /// </summary>
        /// <param name="line">Line to add to the entry.</param>
        public void AddMessage(String line)
        {
            // Program/type and line are -1, meaning the message has no code location. EntryIndex 0
            // is replaced by AddEntry.
            AddEntry(new IECBuildEntry(
                IECBuildEntryType.Message,            // entry type
                ReplaceStrings(line),                 // entry info,
                this.Project.DisplayName,             // ProjectName
                -1,                                   // ProgramOrTypeName.
                -1,                                   // Line
                0,                                    // EntryIndex
                this.Project));
        }

        /// <summary>
        /// Parses a parsed console line for warning or an error and parses the line number,
        /// if possible. In this case, the entry type will be filled as well as the <code>CodeElement</code>
        /// with proper column and line number. <remarks>Code element will have an assigned program or type,
        /// as the error messages are parsed within this context only.</remarks>
        /// </summary>
        /// <param name="line"></param>
        /// <param name="programOrTypeName"></param>
        public void AddWarningOrError(string line, string programOrTypeName)
        {
            // Parse the warning or error line and add it to the end of the chain
            IECBuildEntry newNode = ParseWarningOrError(line, programOrTypeName);

            // Add error message (in general) to the list
            if (newNode != null)
            {
                AddEntry(newNode);
            }
        }

        /// <summary>
        /// Format the string of a Code element.
        /// </summary>
        /// <param name="el">Element code.</param>
        /// <returns>Format string for the element code, on success.</returns>
        public static string FormatCodeLocation(CodeElement el)
        {
            // Output example: step 34, column 2, line 5 becomes "Prog: GS34(2,5):". Column comes
            // before line, mirroring the parse order.
            if (el.IsSFCChild)
            {
                // Depends on the type
                string childName = string.Empty;
                switch (el.SFCChildType)
                {
                    case Level2Item.L2I_STEP_DEFAULT:
                        childName = string.Format("GS{0}", el.SFCChildID);
                        break;
                    case Level2Item.L2I_STEP_N:
                        childName = string.Format("GS{0}-N", el.SFCChildID);
                        break;
                    case Level2Item.L2I_STEP_P0:
                        childName = string.Format("GS{0}-P0", el.SFCChildID);
                        break;
                    case Level2Item.L2I_STEP_P1:
                        childName = string.Format("GS{0}-P1", el.SFCChildID);
                        break;
                    case Level2Item.L2I_TRAN_CODE:
                        childName = string.Format("GT{0}", el.SFCChildID);
                        break;
                    // An unknown SFC child type prints an empty child name, giving "Prog:
                    // (line):".
                    default:
                        childName = string.Empty;
                        break;
                }

                // format this naturally depending on whether a column was specified or not
                if (el.Col >= 0)
                {
                    return string.Format("{0}: {1}({2},{3}):", el.ProgramName, childName, el.Col, el.Line);
                }
                else
                {
                    return string.Format("{0}: {1}({2}):", el.ProgramName, childName, el.Line);
                }
            }
            else if (el.IsVariable)
            {
                return string.Format("{0}: ({1}):", el.ProgramName, el.VariableName);
            }
            else if
             (el.IsType)
            {
                // Types are printed through VariableName, the same format as variables.
                return string.Format("{0}: ({1}):", el.ProgramName, el.VariableName);
            }
            else
            {
                // A negative Col means no column was parsed, so only the line is shown.
                if (el.Col >= 0)
                {
                    return string.Format("{0}: ({1},{2}):", el.ProgramName, el.Col, el.Line);
                }
                else
                {
                    return string.Format("{0}: ({1}):", el.ProgramName, el.Line);
                }
            }
        }

        /// <summary>
        /// Parses an IEC code location and fills an out argument with the start of the error message.
        /// </summary>
        /// <param name="line">Line to parse.</param>
        /// <param name="ce">Code element that receives the parsed location.</param>
        /// <param name="startOfErrorMessage">Integer where the start of the error message is computed. </param>
        /// <returns>True on sucess and the parameter startOfErrorMessage is not meaningful otherwise.</returns>
        public static bool ParseCodeLocation(
            String line,               // Line to parse
            CodeElement ce,           // Out argument, the element
            out int startOfErrorMessage)          // Out argument, computed start
        {
            // Formats used:
            //
            // (1) Project name:(<line>,<column>):     For errors in ST programs and sub-functions
            // (2) Project name:(<subElementName>,<error location>):   For errors in other languages (FBD etc.), denoted by a sub element name (GS34, GT12).
            // (3) In variable file:
            //     General messages are written as GV<line number>: Comment
            //     FBI redefinitions written as FV<line number>: Comment
            // (4) In type files, same as variable but suffix transformd into 'T' (not 'G').

            // Default return values
            startOfErrorMessage = 0;

            // PART A: Process the head of the message format tokens for code line
            // Token parts:
            // 1) The name of the project program, function, project type or SFC, if any
            // 2) <subElementName>
            // 3) <error location>

            // Use no program by default.
            String projectName = string.Empty;
            // The first ':' separates the program name. If there is none, the name stays empty and
            // the whole line is treated as the body.
            Int32 index = line.IndexOf(':');
            if (index >= 0)
            {
                // Copy program name
                projectName = line.Substring(0, index);

                // Remove spaces
                projectName = projectName.Trim();

                // Remove program token (Token part 3)
                line = line.Substring(index + 1);

                // Update start to where the actual error message starts.
                startOfErrorMessage += index + 1;
            }
            // Remember program name
            ce.ProgramName = projectName;

            // PART B: Process the body of the message format tokens for code line
            // Token part 2 and 3 remain.

            // Check for child element separator (:), which applies to all subelements
            index = line.IndexOf(':');
            // Without a second ':' there is no location, and the caller falls back to the whole
            // line. ProgramName has already been set on ce at this point.
            if (index < 0)
            {
                // Force out of function, since child sub element is missing
                return false;
            }

            // Copy child sub element info in line, which remains when the
            // program or function holding this child has been sliced away and buffered away
            String elementInfo = line.Substring(0, index);

            // Remove spaces
            elementInfo = elementInfo.Trim();

            // Remove spaces and braces
            int colonIndex = elementInfo.IndexOf('(');
            string childToken = string.Empty;
            // Text before '(' is the SFC child token, such as "GS34-N" or "GT12". An element
            // starting with '(' has no child token.
            if (colonIndex > 0)
            {
                childToken = elementInfo.Substring(0, colonIndex);
                elementInfo = elementInfo.Substring(colonIndex);
            }
            elementInfo = elementInfo.Replace('(', ' ');
            elementInfo = elementInfo.Replace(')', ' ');
            elementInfo = elementInfo.Trim();

            // Split the line to find parenthesis
            String[] splits = elementInfo.Split(new char[] { ',' });

            // Ensure a splits array of at least one or more parseable items; othwerwise, the information
            // is not as expected.
            if (splits.Length >= 1)
            {

                // If there was no indication of an error location, set error at (0,0) also known as the header.
#pragma warning disable 219, 168
                    int rowIndex = -1;
                    int columnIndex = -1;
#pragma warning restore 219, 168

                // Always true, because Split returns at least one element. A failed TryParse sets
                // the row to 0.
                if (splits.Length >= 1)
                {
                    int.TryParse(splits[0], out rowIndex);
                }
                else
                {
                    rowIndex = 0;
                }

                // Two numbers arrive as (column,row), so they are swapped. For example, "(3,12)"
                // gives Line 12 and Col 3. A single number is the line, and Col becomes -1.
                if (splits.Length >= 2)
                {
                    int.TryParse(splits[1], out columnIndex);

                    // Swap column with row index
                    int temp = columnIndex;
                    columnIndex = rowIndex;
                    rowIndex = temp;
                }
                else
                {
                    columnIndex = -1;
                }

                // Where does the error message start?
                startOfErrorMessage += index + 1;

                // PART C: Check for child element type, which apply to SFC diagrams only, if any
                if (string.IsNullOrEmpty(childToken))
                {
                    // No child element, plain code location
                    ce.Line = rowIndex;
                    ce.Col = columnIndex;
                    ce.IsSFCChild = false;
                }
                else
                {
                    // Child token was found

                    // Default values (not meaningful until initialized)
                    Int32 sfcChildID = -1;
                    Level2Item sfcChildType = Level2Item.L2I_INVALID;

                    // Switch on first token, which is 'GS' for a single step entity or 'GT' for a transition entity.
                    if (childToken.StartsWith("GS"))
                    {
                        // Strip the first two letters from the token.
                        childToken = childToken.Substring(2);

                        // Cleanup
                        childToken = childToken.Trim();
                        
                        // Find out whether to parse an integer or a symbol right away
                        Int32 hyphen = childToken.IndexOf('-');
                        // "GS34-P0" gives ID 34 and type P0. An unknown suffix leaves the type as
                        // L2I_INVALID.
                        if (hyphen > 0)
                        {
                            // Copy element id
                            String tempSymbol = childToken.Substring(0, hyphen);
                            tempSymbol = tempSymbol.Trim();
                            // int.Parse throws on a non-numeric ID, and the exception propagates
                            // out of the parse.
                            sfcChildID = int.Parse(tempSymbol);

                            // Isolate element suffix
                            childToken = childToken.Substring(hyphen + 1);
                            childToken = childToken.Trim();
                            
                            // Update type accord ingly
                            switch (childToken)
                            {
                                case "N":
                                    sfcChildType = Level2Item.L2I_STEP_N;
                                    break;
                                case "P0":
                                    sfcChildType = Level2Item.L2I_STEP_P0;
                                    break;
                                case "P1":
                                    sfcChildType = Level2Item.L2I_STEP_P1;
                                    break;
                            }
                        }
                        else
                        {
                            // Everything remaining is a number, or the IEC algorithm has failed.
                            sfcChildID = int.Parse(childToken);
                            sfcChildType = Level2Item.L2I_STEP_DEFAULT;
                        }
                    }
                    else
                    {
                        // Any other child token carries no known location.
                        if (!childToken.StartsWith("GT"))
                        {
                            return false;
                        }

                        // Strip the first two letters from the token.
                        childToken = childToken.Substring(2);

                        // Cleanup
                        childToken = childToken.Trim();

                        // Parse ID. All remains is just a number after this.
                        if (!int.TryParse(childToken, out sfcChildID))
                        {
                            return false;
                        }

                        // All remains a plain transition code snippet
                        sfcChildType = Level2Item.L2I_TRAN_CODE;
                    }

                    // Add details
                    ce.Line = rowIndex;
                    ce.Col = columnIndex;
                    ce.IsSFCChild = true;
                    ce.SFCChildID = sfcChildID;
                    ce.SFCChildType = sfcChildType;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Parse a warning or error, find out if any code location information is available and
        /// update its respective information.
        /// Column and row numbers are 0-indexed. 
        /// </summary>
        /// <param name="line">Line to parse</param>
        /// <param name="programOrTypeName">If location information is added, this string will be the program or type name of the error.</param>
        /// <returns>Formatted line message node.</returns>
        private IECBuildEntry ParseWarningOrError(
            string line,
            string programOrTypeName)
        {
            // Default formatted entry
            IECBuildEntry errorNode = new IECBuildEntry();

            // Update identifiers
            errorNode.ProjectName = Project.DisplayName;

            // Process error string
            //
            // Format is -- Project name(0:c): error message

            // Parse location line and update column, line position etc. if possible
            Int32 start = 0;
            // start is the offset just past the second ':', so the message text excludes the
            // location prefix.
            if (ParseCodeLocation(line, errorNode, out start))
            {
                // Continue to update message source
                String errorMessage = ReplaceStrings(line.Substring(start));

                // The warning check scans the full raw line, location included. Anything that is
                // not an explicit warning is an Error, which later sets HasErrors.
                errorNode.EntryType = IsExplicitWarning(line) ? IECBuildEntryType.Warning : IECBuildEntryType.Error;
                errorNode.EntryInfo = errorMessage;
                // This is overwritten by AddEntry with the list position.
                errorNode.EntryIndex = start;

                return errorNode;
            }
            else
            {
                // No code location, use the whole line.
                errorNode.EntryType = IsExplicitWarning(line) ? IECBuildEntryType.Warning : IECBuildEntryType.Error;
                errorNode.EntryInfo = ReplaceStrings(line);
                errorNode.EntryIndex = 0;
                return errorNode;
            }
        }


        /// <summary>Parses the line according to the C center message specifications.</summary>
        /// <param name="line">The line to parse.</param>
        /// <returns>
        /// The next compiler node in the parse tree, if any changes needed to be made (the <see cref="CompilerNodeLoadingSymbols"/> node was added).
        /// If no changes were made in the tree, this instance is returned.
        /// </returns>
        public virtual CompilerNode ParseLine(
            string line)
        {
            // Look for loading symbols line (<Loading symbols...>).
            // The loading symbols line indicates that any messages
            // from the compiler that were printed after the CmpLoadingSymbols line
            // apply to general information (KindOfCompilerNode::CcCompileSymbols).
            if (string.Compare(line, s_CmpLoadingSymbols) == 0)
            {
                // Line found. The parse tree downward is constructed from here.
                return AddChild(new CompilerNodeLoadingSymbols());
            }
            else if (
                string.Compare(line, s_CmpErrors) == 0 ||
                string.Compare(line, s_CmpNoError) == 0)
            {
                // Status line, nothing to add.
                return this; 
            }
            else
            {
                // Lines that are not status lines and are not empty are logged at this node unless
                // they start with '<'. The node stays current.
                if (!string.IsNullOrEmpty(line))
                {
                    line = line.Trim();
                    if (!line.StartsWith("<"))
                    {
                        AddMessage(line);
                    }

                    return this;
                }
            }

            // No match found, return existing node
            return this;
        }

        private List<CompilerNode> _children = new List<CompilerNode>();
        private ObservableCollection<IECBuildEntry> _ownEntries = new ObservableCollection<IECBuildEntry>();
        private static List<string> _explicitWarnings = new List<string>();
        private static List<string> _keywords = new List<string>();
    }
}
