/*
 * Builds the syntax tree of a script from the lexer's tokens. ParseProgram returns the top-level
 * statements in order, while each function declaration goes into Functions under its name, where
 * one name can hold several variants. Parsing is recursive descent over the cursor _pos; the
 * cursor never moves past the final EndOfFile token, so Current is always valid. Expressions
 * descend through one method per precedence tier, from ParseExpression down to ParsePrimary.
 * _loopDepth, raised around loop bodies and reset for each function body, decides where break and
 * continue are allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.ScriptEngine
{
    public sealed partial class Script
    {
        /// <summary>Recursive-descent parser from tokens to the statements and functions of a script.</summary>
        private sealed class Parser
        {
            readonly List<Token> _tokens;
            readonly string _name;
            int _pos;
            /// <summary>
            /// Number of loops enclosing the statement being parsed, within the current function or
            /// the top-level code. break and continue need it above zero.
            /// </summary>
            int _loopDepth;
            bool _inFunction;

            /// <summary>
            /// Maps a function name to its variants; two variants of one name must differ in
            /// parameter count or in whether they take '...'.
            /// </summary>
            public readonly Dictionary<string, List<FunctionDecl>> Functions = new Dictionary<string, List<FunctionDecl>>();

            public Parser(List<Token> tokens, string name)
            {
                _tokens = tokens;
                _name = name;
            }

            Token Current { get { return _tokens[_pos]; } }

            ScriptException Error(Token t, string message)
            {
                return new ScriptException(message, _name, t.Line, t.Column);
            }

            bool Is(string text)
            {
                var t = Current;
                // Matches only symbols and keywords, so an identifier or a string literal whose
                // text happens to be 'if' never counts as the keyword.
                return (t.Kind == TokenKind.Symbol || t.Kind == TokenKind.Keyword) && t.Text == text;
            }

            bool Accept(string text)
            {
                if (!Is(text))
                    return false;
                _pos++;
                return true;
            }

            Token Expect(string text)
            {
                if (!Is(text))
                {
                    // Running out of tokens gets the end-of-file message. Any other mismatch names
                    // both the expected text and the token actually found.
                    if (Current.Kind == TokenKind.EndOfFile)
                        throw Error(Current, ScriptEngineRes.StrUnexpectedEndOfFile);
                    throw Error(Current, string.Format(ScriptEngineRes.Str_0_Expected, "'" + text + "'", "'" + Current + "'"));
                }
                return _tokens[_pos++];
            }

            string ExpectIdentifier()
            {
                if (Current.Kind != TokenKind.Identifier)
                    throw Error(Current, ScriptEngineRes.StrIdentifierExpected);
                return _tokens[_pos++].Text;
            }

            /// <summary>
            /// Copies the token's line and column onto the node and returns it, so a node can be
            /// created and positioned in one expression.
            /// </summary>
            T At<T>(T node, Token t) where T : Node
            {
                node.Line = t.Line;
                node.Column = t.Column;
                return node;
            }

            /// <summary>
            /// Function declarations at top level are pulled into Functions wherever they appear,
            /// so they never show up in the returned list. A 'function' inside a block is refused
            /// by ParseStatement as not a statement.
            /// </summary>
            public List<Stmt> ParseProgram()
            {
                var statements = new List<Stmt>();
                while (Current.Kind != TokenKind.EndOfFile)
                {
                    if (Is("function"))
                        ParseFunction();
                    else
                        statements.Add(ParseStatement());
                }
                return statements;
            }

            void ParseFunction()
            {
                var start = Expect("function");
                var decl = At(new FunctionDecl { Params = new List<string>() }, start);
                decl.Name = ExpectIdentifier();
                Expect("(");
                if (!Is(")"))
                {
                    do
                    {
                        // '...' must be the last parameter: in f(a, ..., b) this check fires on b.
                        // An empty list never enters the loop because of the Is(")") test above.
                        if (decl.HasEllipsis)
                            throw Error(Current, ScriptEngineRes.StrEllipsisShouldBeAtTheEndInTheParameterList);
                        if (Accept("..."))
                            decl.HasEllipsis = true;
                        else
                            decl.Params.Add(ExpectIdentifier());
                    }
                    while (Accept(","));
                }
                Expect(")");

                List<FunctionDecl> flavors;
                if (!Functions.TryGetValue(decl.Name, out flavors))
                    Functions[decl.Name] = flavors = new List<FunctionDecl>();
                // A clash is judged on the header alone, and the variant is registered before its
                // body is parsed. f(a) and f(b) clash, while f(a) and f(a, ...) may both exist.
                if (flavors.Any(d => d.Params.Count == decl.Params.Count && d.HasEllipsis == decl.HasEllipsis))
                    throw Error(start, string.Format(ScriptEngineRes.StrFunction_0_AlreadyDefined, decl.Name));
                flavors.Add(decl);

                // A function body starts with no enclosing loop, so a break there outside the
                // function's own loops is rejected. The outer depth is restored afterwards.
                int loopDepth = _loopDepth;
                _loopDepth = 0;
                _inFunction = true;
                decl.Body = ParseBlock();
                _inFunction = false;
                _loopDepth = loopDepth;
            }

            Block ParseBlock()
            {
                var block = At(new Block(), Expect("{"));
                while (!Accept("}"))
                {
                    if (Current.Kind == TokenKind.EndOfFile)
                        throw Error(Current, ScriptEngineRes.StrUnexpectedEndOfFile);
                    block.Statements.Add(ParseStatement());
                }
                return block;
            }

            Stmt ParseStatement()
            {
                var t = Current;
                if (Is("{"))
                    return ParseBlock();
                // A lone ';' becomes an empty Block, which does nothing.
                if (Accept(";"))
                    return At(new Block(), t);
                if (Accept("var"))
                {
                    var decl = ParseVarList(t);
                    Expect(";");
                    return decl;
                }
                if (Accept("if"))
                {
                    var s = At(new If(), t);
                    Expect("(");
                    s.Condition = ParseExpression();
                    Expect(")");
                    s.Then = ParseStatement();
                    if (Accept("else"))
                        s.Else = ParseStatement();
                    return s;
                }
                if (Accept("while"))
                {
                    var s = At(new Loop(), t);
                    Expect("(");
                    s.Condition = ParseExpression();
                    Expect(")");
                    s.Body = ParseLoopBody();
                    return s;
                }
                if (Accept("for"))
                    return ParseFor(t);
                if (Accept("break") || Accept("continue"))
                {
                    // t still holds the keyword token read before Accept, so its text tells which
                    // of the two words matched.
                    bool isBreak = t.Text == "break";
                    if (_loopDepth == 0)
                        throw Error(t, isBreak ? ScriptEngineRes.StrBreakWithoutSurroundingForOrWhile : ScriptEngineRes.StrContinueWithoutSurroundingForOrWhile);
                    Expect(";");
                    return At(new Jump { Kind = isBreak ? Flow.Break : Flow.Continue }, t);
                }
                if (Accept("return"))
                {
                    var s = At(new Jump { Kind = Flow.Return }, t);
                    if (!Is(";"))
                        s.Value = ParseExpression();
                    Expect(";");
                    return s;
                }
                if (t.Kind == TokenKind.EndOfFile)
                    throw Error(t, ScriptEngineRes.StrUnexpectedEndOfFile);
                // Keywords other than the literal words cannot start a statement. This catches,
                // for example, a stray 'else' or 'in', or a 'function' inside a block.
                if (t.Kind == TokenKind.Keyword && t.Text != "true" && t.Text != "false" && t.Text != "null")
                    throw Error(t, string.Format(ScriptEngineRes.StrStatementExpected, t));

                // Any other statement must be an assignment or a call, ended by ';'.
                var stmt = ParseSimpleStatement(false);
                Expect(";");
                return stmt;
            }

            VarDecl ParseVarList(Token t)
            {
                var decl = At(new VarDecl(), t);
                do
                {
                    var nameToken = Current;
                    string name = ExpectIdentifier();
                    Expr init = Accept("=") ? ParseExpression() : null;
                    // Each entry holds the name, the initializer or null when none is given, and a
                    // Literal node that only carries the name's position.
                    decl.Vars.Add(Tuple.Create(name, init, (Node)At(new Literal(), nameToken)));
                }
                while (Accept(","));
                return decl;
            }

            /// <summary>An assignment or an expression used as a statement (a call).</summary>
            Stmt ParseSimpleStatement(bool assignmentOnly)
            {
                var t = Current;
                // The left side is parsed as a full expression and checked afterwards: only
                // IAssignable nodes may take '=', '+=' or '-='. Since '=' is not an expression
                // operator, 'a = b = c' fails at the second '='.
                var expr = ParseExpression();
                if (Is("=") || Is("+=") || Is("-="))
                {
                    if (!(expr is IAssignable))
                        throw Error(t, ScriptEngineRes.StrLeftSideIsNotAssignable);
                    string op = _tokens[_pos++].Text;
                    return At(new Assign { Target = expr, Op = op, Value = ParseExpression() }, t);
                }
                // assignmentOnly is set for the init and step parts of a for loop, so a bare call
                // such as for (f(); ...) is refused there.
                if (assignmentOnly)
                    throw Error(Current, ScriptEngineRes.StrAssignmentOperatorExpected);
                // Without an assignment, only a call may stand alone, so 'x + 1;' is an error.
                if (!(expr is Call))
                    throw Error(t, string.Format(ScriptEngineRes.StrStatementExpected, t));
                return At(new ExprStmt { Expr = expr }, t);
            }

            Stmt ParseLoopBody()
            {
                // The depth is raised only around the body. break and continue are then accepted
                // anywhere inside it, nested blocks included, and nowhere once the loop ends.
                _loopDepth++;
                var body = ParseStatement();
                _loopDepth--;
                return body;
            }

            Stmt ParseFor(Token t)
            {
                Expect("(");
                // for ([var] x in collection)
                int save = _pos;
                bool declare = Accept("var");
                // Two-token lookahead: an identifier followed by the keyword 'in' makes a for-in
                // loop. Reading _pos + 1 is in range because Current is an identifier, so
                // EndOfFile still lies beyond it.
                if (Current.Kind == TokenKind.Identifier && _tokens[_pos + 1].Kind == TokenKind.Keyword && _tokens[_pos + 1].Text == "in")
                {
                    var s = At(new ForIn { Declare = declare }, t);
                    var v = Current;
                    s.Variable = At(new VarRef { Name = ExpectIdentifier(), Text = v.Text }, v);
                    Expect("in");
                    s.Collection = ParseExpression();
                    Expect(")");
                    s.Body = ParseLoopBody();
                    return s;
                }
                // Otherwise the cursor rewinds to before any 'var', so the classic form reads it
                // again as the start of its init part.
                _pos = save;

                // for (init; condition; step)
                var loop = At(new Loop(), t);
                if (!Is(";"))
                    loop.Init = Accept("var") ? ParseVarList(_tokens[_pos - 1]) : ParseSimpleStatement(true);
                Expect(";");
                // Each of the three parts may be empty; with no condition, Condition stays null.
                if (!Is(";"))
                    loop.Condition = ParseExpression();
                Expect(";");
                if (!Is(")"))
                    loop.Step = ParseSimpleStatement(true);
                Expect(")");
                loop.Body = ParseLoopBody();
                return loop;
            }

            #region Expressions

            /// <summary>
            /// Binary precedence tiers, weakest first. ParseBinary(level) handles one tier and
            /// defers to the next for its operands. So 1 + 2 * 3 is 1 + (2 * 3), and a &amp; b == c
            /// is a &amp; (b == c). Every tier binds tighter than &amp;&amp; and ||.
            /// </summary>
            static readonly string[][] _levels =
            {
                new[] { "|" }, new[] { "^" }, new[] { "&" }, new[] { "==", "!=" }, new[] { "<", "<=", ">", ">=" },
                new[] { "<<", ">>" }, new[] { "+", "-" }, new[] { "*", "/", "%" }
            };

            Expr ParseExpression()
            {
                return ParseLogical("||");
            }

            /// <summary>
            /// Handles '||' and, one level down, '&amp;&amp;'. The loop makes both
            /// left-associative, so a || b || c groups as (a || b) || c.
            /// </summary>
            Expr ParseLogical(string op)
            {
                int start = _pos;
                var left = op == "||" ? ParseLogical("&&") : ParseBinary(0);
                while (Is(op))
                {
                    var t = _tokens[_pos++];
                    var right = op == "||" ? ParseLogical("&&") : ParseBinary(0);
                    // start stays at the first operand, so each new node's Text spans the whole
                    // chain parsed so far.
                    left = Finish(At(new Logical { Op = op, Left = left, Right = right }, t), start);
                }
                return left;
            }

            Expr ParseBinary(int level)
            {
                if (level == _levels.Length)
                    return ParseUnary();
                int start = _pos;
                var left = ParseBinary(level + 1);
                while (_levels[level].Any(Is))
                {
                    var t = _tokens[_pos++];
                    // An operator directly followed by a closing bracket, ';', ',' or end of text
                    // gets a message naming that token; for example 'x = a + ;' fails at ';'.
                    if (Current.Kind == TokenKind.EndOfFile || (Current.Kind == TokenKind.Symbol && (Current.Text == ")" || Current.Text == ";" || Current.Text == "]" || Current.Text == ",")))
                        throw Error(Current, string.Format(ScriptEngineRes.StrSubExpressionExpected, Current));
                    var right = ParseBinary(level + 1);
                    // Folding into left makes each tier left-associative: 10 - 4 - 3 is (10 - 4) -
                    // 3, which is 3.
                    left = Finish(At(new Binary { Op = t.Text, Left = left, Right = right }, t), start);
                }
                return left;
            }

            Expr ParseUnary()
            {
                int start = _pos;
                // Prefix operators nest by recursion, as in - - x, and bind tighter than any
                // binary operator: -a * b is (-a) * b. A negative number is this Unary around a
                // positive literal.
                if (Is("-") || Is("!") || Is("~"))
                {
                    var t = _tokens[_pos++];
                    return Finish(At(new Unary { Op = t.Text, Operand = ParseUnary() }, t), start);
                }
                return ParsePostfix();
            }

            Expr ParsePostfix()
            {
                int start = _pos;
                // Indexing binds tighter than the unary operators, so -a[0] is -(a[0]). Repeated
                // brackets chain, as in a[i][j].
                var expr = ParsePrimary();
                while (Is("["))
                {
                    var t = _tokens[_pos++];
                    var index = ParseExpression();
                    Expect("]");
                    expr = Finish(At(new IndexExpr { Target = expr, Index = index }, t), start);
                }
                return expr;
            }

            Expr ParsePrimary()
            {
                var t = Current;
                int start = _pos;
                switch (t.Kind)
                {
                    case TokenKind.Integer:
                    case TokenKind.Real:
                    case TokenKind.String:
                        _pos++;
                        return Finish(At(new Literal { Constant = t.Value }, t), start);
                    case TokenKind.Keyword:
                        if (t.Text == "true" || t.Text == "false" || t.Text == "null")
                        {
                            _pos++;
                            return Finish(At(new Literal { Constant = t.Text == "null" ? null : (object)(t.Text == "true") }, t), start);
                        }
                        break;
                    case TokenKind.Identifier:
                        _pos++;
                        // An identifier directly followed by '(' is a call by name. Only named
                        // functions can be called, not the value of another expression.
                        if (Accept("("))
                        {
                            var call = At(new Call { Name = t.Text, Args = new List<Expr>() }, t);
                            if (!Is(")"))
                            {
                                do call.Args.Add(ParseExpression());
                                while (Accept(","));
                            }
                            Expect(")");
                            return Finish(call, start);
                        }
                        return Finish(At(new VarRef { Name = t.Text }, t), start);
                    case TokenKind.Symbol:
                        // Parentheses only group. The inner node is returned without its own
                        // Finish, so its Text leaves them out, while the Text of an enclosing node
                        // still includes them.
                        if (Accept("("))
                        {
                            var inner = ParseExpression();
                            Expect(")");
                            return inner;
                        }
                        if (Accept("["))
                        {
                            var list = At(new ListLiteral { Items = new List<Expr>() }, t);
                            // [] gives an empty list. A trailing comma, as in [1,], fails because
                            // ']' cannot start an expression.
                            if (!Is("]"))
                            {
                                do list.Items.Add(ParseExpression());
                                while (Accept(","));
                            }
                            Expect("]");
                            return Finish(list, start);
                        }
                        break;
                    case TokenKind.EndOfFile:
                        throw Error(t, ScriptEngineRes.StrUnexpectedEndOfFile);
                }
                // Reached for a keyword other than true, false or null, and for a symbol that
                // cannot begin an expression.
                throw Error(t, string.Format(ScriptEngineRes.StrExpressionExpected, t));
            }

            /// <summary>Keeps the expression's source text (its tokens joined) for messages.</summary>
            Expr Finish(Expr expr, int start)
            {
                // Joins the tokens from start up to the cursor with single spaces, so f(a,b) gets
                // the Text 'f ( a , b )' and string literals keep their quotes.
                expr.Text = string.Join(" ", _tokens.Skip(start).Take(_pos - start).Select(k => k.Text));
                return expr;
            }

            #endregion // Expressions
        }
    }
}
