/*
 * Turns script source into a flat list of tokens, each stamped with its 1-based line and column,
 * for the parser to consume. Tokenize runs one loop. Each pass first skips whitespace and comments
 * while counting newlines, then reads one token chosen by its first character: a letter or
 * underscore, a digit or '$', a double quote, or else a symbol from a fixed table. The list always
 * ends with exactly one EndOfFile token, which the parser uses as its stop marker. Malformed input
 * raises ScriptException with the position of the offending token or comment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.ScriptEngine
{
    /// <summary>
    /// Keyword covers true, false and null as well as the statement words; the parser tells them
    /// apart by Text.
    /// </summary>
    internal enum TokenKind
    {
        EndOfFile,
        Identifier,
        Keyword,
        Integer,
        Real,
        String,
        Symbol
    }

    internal sealed class Token
    {
        public TokenKind Kind;
        /// <summary>
        /// Source text as written: a string keeps its quotes and escapes, and a hex number keeps
        /// its $ or 0x. Text is empty for EndOfFile.
        /// </summary>
        public string Text;
        /// <summary>
        /// Parsed value: long for Integer, double for Real, and the unescaped content for String;
        /// left null for other kinds.
        /// </summary>
        public object Value;
        /// <summary>
        /// 1-based position of the token's first character. The column counts characters from the
        /// last '\n', so a tab counts as one.
        /// </summary>
        public int Line;
        public int Column;

        public override string ToString()
        {
            // Used in error messages; EndOfFile has empty Text, so it is shown by name instead.
            return Kind == TokenKind.EndOfFile ? "end of file" : Text;
        }
    }

    /// <summary>
    /// Splits a script into tokens: identifiers and keywords, decimal and $/0x hexadecimal integers,
    /// real numbers, double-quoted strings with C escapes, operators, and // and /* */ comments.
    /// </summary>
    internal static class ScriptLexer
    {
        /// <summary>
        /// Words in this set lex as Keyword instead of Identifier, so the parser's ExpectIdentifier
        /// refuses them as variable, parameter or function names.
        /// </summary>
        static readonly HashSet<string> _keywords = new HashSet<string>
        {
            "var", "function", "if", "else", "while", "for", "in", "break", "continue", "return", "true", "false", "null"
        };

        /// <summary>
        /// Symbols are tried in order and the first match wins, so longer symbols come first:
        /// '&lt;=' is read whole rather than as '&lt;' then '='. A character with no entry here,
        /// such as '.' or ':', makes Tokenize throw.
        /// </summary>
        static readonly string[] _symbols =
        {
            "...", "<<", ">>", "==", "!=", "<=", ">=", "&&", "||", "+=", "-=",
            "+", "-", "*", "/", "%", "<", ">", "=", "!", "~", "&", "|", "^", "(", ")", "{", "}", "[", "]", ",", ";"
        };

        public static List<Token> Tokenize(string text, string scriptName)
        {
            var tokens = new List<Token>();
            // lineStart is the index just after the most recent newline, and a column is pos -
            // lineStart + 1.
            int pos = 0, line = 1, lineStart = 0;
            while (true)
            {
                // Blanks and comments.
                while (pos < text.Length)
                {
                    char c = text[pos];
                    // Only '\n' advances the line, so the '\r' of a CRLF pair is skipped as plain
                    // whitespace.
                    if (c == '\n') { pos++; line++; lineStart = pos; }
                    else if (char.IsWhiteSpace(c)) pos++;
                    else if (c == '/' && pos + 1 < text.Length && text[pos + 1] == '/')
                    {
                        while (pos < text.Length && text[pos] != '\n') pos++;
                    }
                    else if (c == '/' && pos + 1 < text.Length && text[pos + 1] == '*')
                    {
                        int end = text.IndexOf("*/", pos + 2, StringComparison.Ordinal);
                        if (end < 0)
                            throw new ScriptException(ScriptEngineRes.StrUnexpectedEndOfFile, scriptName, line, pos - lineStart + 1);
                        for (int i = pos; i < end; i++)
                            if (text[i] == '\n') { line++; lineStart = i + 1; }
                        pos = end + 2;
                    }
                    else break;
                }

                // The token is added before its kind is known and is filled in below. Reaching the
                // end of text here makes it the final EndOfFile token and ends the scan.
                var token = new Token { Line = line, Column = pos - lineStart + 1 };
                tokens.Add(token);
                if (pos >= text.Length)
                {
                    token.Kind = TokenKind.EndOfFile;
                    token.Text = string.Empty;
                    return tokens;
                }

                int start = pos;
                char ch = text[pos];
                if (char.IsLetter(ch) || ch == '_')
                {
                    while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
                    token.Text = text.Substring(start, pos - start);
                    token.Kind = _keywords.Contains(token.Text) ? TokenKind.Keyword : TokenKind.Identifier;
                }
                else if (char.IsDigit(ch) || (ch == '$' && pos + 1 < text.Length && Uri.IsHexDigit(text[pos + 1])))
                {
                    // '$' starts a number only when a hex digit follows it. '0x' or '0X' marks hex
                    // after a leading 0. Hex digits parse as a two's-complement long, so
                    // $FFFFFFFFFFFFFFFF gives -1.
                    bool hex = ch == '$' || (ch == '0' && pos + 1 < text.Length && (text[pos + 1] == 'x' || text[pos + 1] == 'X'));
                    if (hex)
                    {
                        pos += (ch == '$') ? 1 : 2;
                        int digits = pos;
                        while (pos < text.Length && Uri.IsHexDigit(text[pos])) pos++;
                        token.Kind = TokenKind.Integer;
                        token.Value = long.Parse(text.Substring(digits, pos - digits), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        while (pos < text.Length && char.IsDigit(text[pos])) pos++;
                        // A real needs digits on both sides of the point, so 3.5 is Real. '3.'
                        // leaves a lone '.', which is no symbol and fails. There is no exponent
                        // form: 1e5 lexes as 1 followed by the identifier e5.
                        if (pos + 1 < text.Length && text[pos] == '.' && char.IsDigit(text[pos + 1]))
                        {
                            pos++;
                            while (pos < text.Length && char.IsDigit(text[pos])) pos++;
                            token.Kind = TokenKind.Real;
                            token.Value = double.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            token.Kind = TokenKind.Integer;
                            // A decimal value beyond the long range makes long.Parse throw
                            // OverflowException here, not ScriptException.
                            token.Value = long.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
                        }
                    }
                    token.Text = text.Substring(start, pos - start);
                }
                else if (ch == '"')
                {
                    var sb = new StringBuilder();
                    pos++;
                    while (true)
                    {
                        // A string must close on its own line. Reaching a newline or the end of
                        // text first throws, with the error reported at the opening quote.
                        if (pos >= text.Length || text[pos] == '\n')
                            throw new ScriptException(ScriptEngineRes.StrUnexpectedEndOfFile, scriptName, token.Line, token.Column);
                        char s = text[pos++];
                        if (s == '"') break;
                        // Only \n, \r, \t and \0 are translated; any other escaped character
                        // stands for itself, which is how \" and \\ work. A backslash as the very
                        // last character is kept, and then the end-of-text check fails.
                        if (s == '\\' && pos < text.Length)
                        {
                            char e = text[pos++];
                            switch (e)
                            {
                                case 'n': sb.Append('\n'); break;
                                case 'r': sb.Append('\r'); break;
                                case 't': sb.Append('\t'); break;
                                case '0': sb.Append('\0'); break;
                                default: sb.Append(e); break;
                            }
                        }
                        else
                            sb.Append(s);
                    }
                    token.Kind = TokenKind.String;
                    token.Value = sb.ToString();
                    token.Text = text.Substring(start, pos - start);
                }
                else
                {
                    string symbol = null;
                    foreach (string s in _symbols)
                    {
                        // Compares a substring at pos. Near the end of text, a longer symbol
                        // compares unequal and the search moves on to shorter ones.
                        if (string.CompareOrdinal(text, pos, s, 0, s.Length) == 0)
                        {
                            symbol = s;
                            break;
                        }
                    }
                    if (symbol == null)
                        throw new ScriptException(string.Format(ScriptEngineRes.StrUnexpectedToken_0_, ch), scriptName, token.Line, token.Column);
                    pos += symbol.Length;
                    token.Kind = TokenKind.Symbol;
                    token.Text = symbol;
                }
            }
        }
    }
}
