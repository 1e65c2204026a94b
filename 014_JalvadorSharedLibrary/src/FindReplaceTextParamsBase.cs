/*
 * Holds find and replace options as change-notifying properties and turns them into a .NET regex
 * pattern and RegexOptions. The pattern is taken as written in regex mode and escaped otherwise,
 * then wrapped for a whole-word search. Case sensitivity and the multiline flag come from
 * ToRegexOptions, so callers need both results to match as the options describe.
 */
using System.Text.RegularExpressions;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Find and replace settings. Plain text is escaped before it becomes a pattern, and a
    /// whole-word search puts word boundaries around it.
    /// </summary>
    public class FindReplaceTextParamsBase : NotifyPropertyChangedBase, IFindReplaceTextParams
    {
        private string _searchString;
        private string _replaceString;
        private bool _matchCase;
        private bool _matchWholeWord;
        private bool _useRegularExpressions;

        public string SearchString
        {
            get { return _searchString; }
            // Each setter raises a notification only when the value actually changes.
            set { if (_searchString != value) { _searchString = value; NotifyPropertyChanged(); } }
        }

        public string ReplaceString
        {
            get { return _replaceString; }
            set { if (_replaceString != value) { _replaceString = value; NotifyPropertyChanged(); } }
        }

        public bool MatchCase
        {
            get { return _matchCase; }
            set { if (_matchCase != value) { _matchCase = value; NotifyPropertyChanged(); } }
        }

        public bool MatchWholeWord
        {
            get { return _matchWholeWord; }
            set { if (_matchWholeWord != value) { _matchWholeWord = value; NotifyPropertyChanged(); } }
        }

        public bool UseRegularExpressions
        {
            get { return _useRegularExpressions; }
            set { if (_useRegularExpressions != value) { _useRegularExpressions = value; NotifyPropertyChanged(); } }
        }

        /// <summary>An empty string when there is nothing to search for.</summary>
        public string ToRegexSearchString()
        {
            if (string.IsNullOrEmpty(SearchString))
                return string.Empty;
            // Plain text "a.b" becomes a\.b, so the dot matches only a literal dot.
            string pattern = UseRegularExpressions ? SearchString : Regex.Escape(SearchString);
            // The non-capturing group keeps alternation inside the boundaries: cat|dog becomes
            // \b(?:cat|dog)\b, not \bcat|dog\b.
            return MatchWholeWord ? @"\b(?:" + pattern + @")\b" : pattern;
        }

        public RegexOptions ToRegexOptions(bool multiline)
        {
            // Case is ignored unless MatchCase is set.
            RegexOptions options = MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase;
            // Multiline makes ^ and $ match at each line's start and end instead of only at the
            // ends of the whole text.
            return multiline ? options | RegexOptions.Multiline : options;
        }
    }
}
