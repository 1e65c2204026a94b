using System.Text.RegularExpressions;

namespace Jalvador.SharedLibrary
{
    /// <summary>What a find or replace looks for, and the regular expression that search comes to.</summary>
    public interface IFindReplaceTextParams
    {
        string SearchString { get; }
        string ReplaceString { get; }
        bool MatchCase { get; }
        bool MatchWholeWord { get; }
        bool UseRegularExpressions { get; }
        string ToRegexSearchString();
        RegexOptions ToRegexOptions(bool multiline);
    }
}
