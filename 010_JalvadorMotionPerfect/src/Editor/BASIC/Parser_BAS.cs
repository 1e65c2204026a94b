/*
 * Static helpers that read one line of BASIC-style program text, where an apostrophe starts a
 * comment, double quotes delimit strings, round brackets group arguments and a colon ends a
 * statement. The editor uses them to ask whether a position lies in a comment, string or brackets,
 * which word or bracket is under the caret, and where a bracket is matched. CountParameters walks
 * a parameter list and reports each parameter through a callback. Its overload turns those reports
 * into spans and the parameter under the caret. Nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Jalvador.MotionPerfect.LocalResources;
namespace Jalvador.MotionPerfect.Editor.BASIC
{
    public class Parser_BAS
    {
        public struct Span
        {
            public int _pos;
            public int _length;

            public void Reset()
            {
                _pos = -1;
                _length = 0;
            }
        }

        /// <summary>
        /// Gets the parameter index, its span from just after the previous separator including
        /// leading whitespace, and its content with leading and trailing whitespace left out.
        /// </summary>
        public delegate void ParamDetectedHandler(string text, int parameterIndex, int startSpan, int spanLength, int startParam, int paramLength);

        /// <summary>
        /// Optional colon, optional whitespace, then either an identifier starting with a letter or
        /// a single bracket; the reverse copy scans from the right to find the last such token.
        /// </summary>
        public static readonly Regex RegexKeyword = new Regex(@"(|:)\s*([a-zA-Z]\w*|[\(\)])", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        public static readonly Regex RegexKeywordReverse = new Regex(@"(|:)\s*([a-zA-Z]\w*|[\(\)])", RegexOptions.Compiled | RegexOptions.RightToLeft | RegexOptions.CultureInvariant);
        public static readonly Regex RegexQuotedString = new Regex("\"[^\"]*\"", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// At least maxWordLength characters must follow the first letter, so only words longer
        /// than the limit match. With 256, the shortest match is 257 characters, the same test
        /// Item.CheckValid applies.
        /// </summary>
        public static Regex CreateStringOrLongWordRegex(int maxWordLength)
        {
            return new Regex(@"\b(?<longToken>[a-zA-Z]\w{" + maxWordLength + ",})\\b", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        }

        public static int CountLeadingSpaces(string text, int maxLength)
        {
            int n = 0;
            if (text.Length < maxLength)
            {
                maxLength = text.Length;
            }
            for (; n < maxLength && char.IsWhiteSpace(text[n]); ++n)
            {
            }
            return n;
        }

        /// <summary>
        /// Cuts the text at the first apostrophe; a line starting with one becomes empty, and a
        /// line without one comes back unchanged. With stripQuotes, each quoted string before the
        /// cut becomes one space, but if the first quote lies after the apostrophe only the cut is
        /// done. For example, A=1 ' note becomes "A=1 ".
        /// </summary>
        public static string StripText(string text, bool stripQuotes)
        {
            int pos = text.IndexOf('\'');
            if (pos == 0)
                return string.Empty;

            int length = pos >= 0 ? pos : text.Length;

            if (stripQuotes)
            {
                int posQuote = text.IndexOf('"');
                if (pos >= 0 && posQuote > pos)
                {
                    return text.Substring(0, length);
                }
                if (posQuote >= 0)
                {
                    return RegexQuotedString.Replace(pos >= 0 ? text.Substring(0, length) : text, " ");
                }
            }
            if (length != pos)
                return text;

            return text.Substring(0, length);
        }

        public static bool IsWordChar(char c)
        {
            return c == '_' || char.IsLetterOrDigit(c);
        }

        /// <summary>
        /// Only the first apostrophe and the first quote from startCheckPos are compared. pos is in
        /// a comment when it is at or after that apostrophe and no quote comes earlier, so any
        /// earlier quote yields false.
        /// </summary>
        public static bool IsInComment(string text, int startCheckPos, int pos)
        {
            int posComment = text.IndexOf('\'', startCheckPos);
            int posQuote = text.IndexOf('"', startCheckPos);

            if (posComment >= 0 && pos >= posComment && (posQuote < 0 || posQuote > posComment))
                return true;
            return false;
        }

        /// <summary>
        /// Counts quotes that lie before pos and are not the last character; an odd count means pos
        /// is inside a string. lastQuotePos is the index just after the last counted quote. For
        /// A="bc" with pos 4, the quote at 2 counts and the one at 5 ends the loop, so the result
        /// is true with lastQuotePos 3.
        /// </summary>
        public static bool IsInQuotedString(string text, int pos, out int lastQuotePos)
        {
            int length = text.Length;

            int count = 0;
            int posQuote = 0;
            lastQuotePos = -1;
            for (; (posQuote = text.IndexOf('"', posQuote)) >= 0; ++count)
            {
                if (++posQuote >= length || posQuote > pos)
                    break;
                lastQuotePos = posQuote;
            }


            return (count & 1) == 1;
        }

        /// <summary>
        /// A position past the first apostrophe is a comment at once. Otherwise only quotes before
        /// both pos and that apostrophe are counted, with the same odd/even rule as
        /// IsInQuotedString.
        /// </summary>
        public static bool IsInCommentOrQuotedString(string text, int pos)
        {
            int length;
            int posComment = text.IndexOf('\'');
            if (posComment >= 0)
            {
                length = posComment;
                if (length < pos)
                    return true;
            }
            else
            {
                length = text.Length;
            }

            int count = 0;
            int posQuote = 0;
            for (; (posQuote = text.IndexOf('"', posQuote)) >= 0; ++count)
            {
                if (++posQuote >= length || posQuote > pos)
                    break;
            }

            return (count & 1) == 1;
        }

        /// <summary>
        /// startPos may equal the length. At a line start or after whitespace, it first skips
        /// forward over whitespace, then takes a bracket at the position, then one just before it,
        /// and otherwise the word. In X (1), position 2 follows a space and holds a bracket, giving
        /// start 2 and length 1.
        /// </summary>
        public static bool GetBracketOrWordAtPos(string text, int startPos, out int wordStart, out int wordLength)
        {
            int length = text.Length;
            if (startPos < 0 || startPos > length)
                throw new ArgumentException(StringTable.StrStartPosIsOutsideTheBoundsOfSearchedString, "startPos");

            if (startPos == 0 || char.IsWhiteSpace(text[startPos - 1]))
            {
                while (startPos < length && char.IsWhiteSpace(text[startPos]))
                {
                    ++startPos;
                }
            }

            if (startPos >= 0 && startPos < length && IsBracket(text[startPos]))
            {
                wordStart = startPos;
                wordLength = 1;
                return true;
            }

            if (startPos > 0 && startPos <= length && IsBracket(text[startPos - 1]))
            {
                wordStart = startPos - 1;
                wordLength = 1;
                return true;
            }

            return GetWordAtPos(text, startPos, out wordStart, out wordLength);
        }

        private static bool IsBracket(char ch)
        {
            return ch == '(' || ch == ')';
        }

        /// <summary>
        /// Grows forward from startPos and backward from startPos - 1, so a caret just after a word
        /// still finds it. In AB CD with startPos 4, this gives start 3 and length 2. With no word
        /// character on either side, it returns false, -1 and 0.
        /// </summary>
        public static bool GetWordAtPos(string text, int startPos, out int wordStart, out int wordLength)
        {
            if (startPos < 0 || startPos > text.Length)
                throw new ArgumentException(StringTable.StrStartPosIsOutsideTheBoundsOfSearchedString, "startPos");

            int length = text.Length;
            int pos = startPos;
            while (pos < length && IsWordChar(text[pos]))
            {
                ++pos;
            }
            int start = startPos - 1;
            while (start >= 0 && IsWordChar(text[start]))
            {
                --start;
            }
            int wordLen = pos - start - 1;
            if (wordLen > 0)
            {
                wordStart = start + 1;
                wordLength = wordLen;
                return true;
            }

            wordStart = -1;
            wordLength = 0;
            return false;
        }
        /// <summary>
        /// Parses the parameter list in startPos..startPos+length, calling paramHandler for each
        /// parameter and returning the count. A leading opening bracket is skipped, and closed is
        /// set when its match is reached. Strings and nested brackets are stepped over, and a
        /// top-level colon ends the list. For (a, b) from 0, it reports parameter 0 with span (1,
        /// 1) and content (1, 1) and parameter 1 with span (3, 2) and content (4, 1), then returns
        /// 2 with closed set.
        /// </summary>
        public static int CountParameters(string text, char paramSeparator, int startPos, int length, out bool closed,
            ParamDetectedHandler paramHandler)
        {
            int paramCount = 0;
            bool closedCount = false;

            int whiteSpaceLength = 0;
            bool foundOpenedBracket = false;
            int endPos = startPos + length;
            int i = startPos;
            for (; i < endPos; ++i)
            {
                char ch = text[i];

                if (char.IsWhiteSpace(ch))
                {
                    ++whiteSpaceLength;
                    continue;
                }

                if (ch == '(')
                {
                    foundOpenedBracket = true;
                    whiteSpaceLength = 0;
                    ++i;
                }
                break;
            }

            // A whitespace separator never reaches the separator test, because whitespace is
            // counted and skipped first. Instead, a non-space character after a gap closes the
            // previous parameter and starts the next.
            bool updateStartOnNewContent = char.IsWhiteSpace(paramSeparator);
            int start = i - whiteSpaceLength;
            int contentStart = -1;
            int parenthesisCount = 0;
            int quotedStringCount = 0;
            for (; i < endPos; ++i)
            {
                // Inside a string, jump to the closing quote and let ++i step past it; with no
                // closing quote the scan ends.
                if ((quotedStringCount & 1) == 1)
                {
                    i = text.IndexOf('"', i);
                    if (i < 0)
                    {
                        i = endPos;
                        break;
                    }
                    --quotedStringCount;
                }
                else
                {
                    char ch = text[i];
                    if (ch == ')')
                    {
                        --parenthesisCount;
                        // A ')' closing a nested bracket, or any ')' when the list had no opening
                        // bracket, is stepped over.
                        if (!foundOpenedBracket || parenthesisCount >= 0)
                            continue;

                        closedCount = true;
                        // An empty last parameter, as in () or (a, ), is left to the report after
                        // the loop. With no earlier parameter its content start is -1, so () still
                        // counts one; otherwise its content is zero-length at the bracket.
                        if (contentStart < 0)
                        {
                            break;
                        }

                        if (paramHandler != null)
                        {
                            paramHandler(text, paramCount, start, i - start, contentStart,
                                i - contentStart - whiteSpaceLength);
                        }
                        ++paramCount;
                        contentStart = start = -1;
                        break;
                    }

                    if (char.IsWhiteSpace(ch))
                    {
                        ++whiteSpaceLength;
                        continue;
                    }

                    if (ch == '"')
                    {
                        ++quotedStringCount;
                        if (contentStart < 0)
                        {
                            contentStart = i;
                            whiteSpaceLength = 0;
                        }
                    }
                    else if (ch == '(')
                    {
                        ++parenthesisCount;
                    }
                    else if (parenthesisCount <= 0)
                    {
                        if (ch == paramSeparator)
                        {
                            if (contentStart < 0)
                            {
                                contentStart = i;
                                whiteSpaceLength = 0;
                            }
                            if (paramHandler != null)
                            {
                                paramHandler(text, paramCount, start, i - start, contentStart,
                                    i - contentStart - whiteSpaceLength);
                            }
                            ++paramCount;
                            contentStart = -1;
                            start = i + 1;
                            whiteSpaceLength = 0;
                            continue;
                        }

                        if (whiteSpaceLength > 0 && updateStartOnNewContent)
                        {
                            if (contentStart >= 0)
                            {
                                if (paramHandler != null)
                                {
                                    paramHandler(text, paramCount, start, i - start, contentStart,
                                        i - contentStart - whiteSpaceLength);
                                }
                                ++paramCount;
                            }

                            contentStart = start = i;
                        }

                        whiteSpaceLength = 0;
                        if (contentStart < 0)
                        {
                            contentStart = i;
                        }

                        if (ch == ':')
                        {
                            break;
                        }
                    }
                }
            }

            if (start >= 0)
            {
                if (paramHandler != null)
                {
                    // If we had multiple parameters and not detected a content start then take start as where we ended
                    if (paramCount > 0 && contentStart < 0)
                    {
                        contentStart = i;
                        whiteSpaceLength = 0;
                    }

                    paramHandler(text, paramCount, start, i - start, contentStart,
                        i - contentStart - whiteSpaceLength);
                }
                ++paramCount;
            }

            closed = closedCount;
            return paramCount;
        }

        /// <summary>
        /// Keeps the content span of each parameter that has one and picks the parameter under
        /// caretPos. Span ends are inclusive and later parameters win, so in (a, b) a caret at 2,
        /// on the comma, gives 0 and a caret at 3 gives 1. A result of -1 means no span holds the
        /// caret.
        /// </summary>
        public static void CountParameters(string text, char paramSeparator, int startPos, int length, int caretPos,
            out bool closed, out int caretOverParameter, List<Span> spans)
        {
            if (spans != null)
                spans.Clear();

            int activeParameter = -1;
            CountParameters(text, paramSeparator, startPos, length, out closed,
                ((txt, parameterIndex, startSpan, spanLength, startParam, paramLength) =>
                {
                    if (startParam >= 0 && spans != null)
                    {
                        spans.Add(new Span { _pos = startParam, _length = paramLength });
                    }

                    if (caretPos == startSpan || (caretPos >= startSpan && caretPos <= (startSpan + spanLength)))
                    {
                        activeParameter = parameterIndex;
                    }
                }));

            caretOverParameter = activeParameter;
        }

        /// <summary>
        /// Net count of '(' minus ')' over [startPos, endPos), ignoring strings and comments; it is
        /// negative when closers outnumber openers.
        /// </summary>
        public static int CountOpenedBrackets(string text, int startPos, int endPos)
        {
            int openBrackets = 0;
            for (int i = startPos; i < endPos; ++i)
            {
                if (text[i] == '(')
                    ++openBrackets;
                else if (text[i] == ')')
                    --openBrackets;
            }

            return openBrackets;
        }

        /// <summary>
        /// The character at pos is included: in f(x) from 0, pos 2 gives 1 and so true, while pos 3
        /// balances to 0.
        /// </summary>
        public static bool IsInBrackets(string text, int startPos, int pos)
        {
            return CountOpenedBrackets(text, startPos, pos + 1) != 0;
        }

        /// <summary>
        /// A '(' or quote at startPos seeds the count. Strings are skipped, and an apostrophe or
        /// endPos stops the scan. It returns the index of the ')' that balances the count, else -1;
        /// in (a(b)) from 0 that is 5.
        /// </summary>
        public static int MatchBracket(string text, int startPos, int endPos)
        {
            int openBrackets = text[startPos] == '(' ? 1 : 0;
            int quoteCount = text[startPos] == '"' ? 1 : 0;

            for (int i = startPos + 1; i < endPos; ++i)
            {
                char ch = text[i];

                if ((quoteCount & 1) == 1)
                {
                    i = text.IndexOf('"', i);
                    if (i < 0) break;
                    --quoteCount;
                }
                else
                {
                    if (ch == '\'')
                        break;

                    if (ch == '"')
                        ++quoteCount;
                    else if (ch == '(')
                        ++openBrackets;
                    else if (ch == ')')
                    {
                        if (--openBrackets == 0)
                            return i;
                    }
                }
            }

            return -1;
        }


        /// <summary>
        /// Returns true at the first non-whitespace character before any apostrophe, so only blank
        /// and comment-only lines give false. An apostrophe is only reached after pure whitespace,
        /// so quotes need no check.
        /// </summary>
        public static bool BasWillGenerateCode(string lineText)
        {
            int length = lineText.Length;
            for (int i = 0; i < length; ++i)
            {
                char ch = lineText[i];
                if (ch == '\'')
                    break;
                if (!char.IsWhiteSpace(ch))
                {
                    return true;
                }
            }

            return false;
        }
        private static Regex _regexINCLUDE = new Regex(@"INCLUDE\s*\""(.*?)\""", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        public static string ParseInclude(string lineText)
        {
            int posComment = lineText.IndexOf('\'');
            if (posComment == -1)
                posComment = lineText.Length;
            // Only the part before the first apostrophe is searched. The pattern is case-sensitive
            // and needs the upper-case word INCLUDE. The quoted name is returned upper-cased, or
            // null if there is no match; INCLUDE "lib" ' x gives LIB.
            Match m = _regexINCLUDE.Match(lineText, 0, posComment);
            if (m.Success)
            {
                return m.Groups[1].Value.ToUpper();
            }
            return null;
        }
    }
}
