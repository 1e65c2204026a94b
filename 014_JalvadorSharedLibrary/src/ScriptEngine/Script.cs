/*
 * Runs a small scripting language as a tree of nodes built by the parser. Parse tokenizes and
 * parses the text into top-level statements plus a table of function declarations, and Execute
 * walks those statements. Statements return a Flow value that carries break, continue and return
 * upward until a loop or a call uses it. Expressions return plain objects (long, double, string,
 * bool, List<object> or null), alongside the Void and Uninitialized markers. A Frame holds one
 * call's variables: top-level code writes to the context's globals, while each call gets its own
 * dictionary and can still read globals. Errors become ScriptException with the node's line and
 * column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.ScriptEngine
{
    /// <summary>
    /// A parsed script. The language: statements end with ';'; 'var a = 1, b;' declares variables
    /// (top-level ones are global); 'function f(a, b, ...) { ... return x; }' defines a function,
    /// one flavor per number of parameters, with the arguments past the named ones in 'args';
    /// 'if (c) s else s', 'while (c) s', 'for (i = 0; i &lt; n; i += 1) s', 'for (var x in list) s',
    /// 'break', 'continue', '{ ... }'; values are integers (decimal, $hex or 0xhex), reals,
    /// "strings", true, false, null and collections [a, b]; operators || &amp;&amp; | ^ &amp; == != &lt; &lt;= &gt; &gt;=
    /// &lt;&lt; &gt;&gt; + - * / % ! ~ and indexing x[i]. Built-in functions: print(...), println(...),
    /// len(x), str(x), int(x), hex(n, digits); the host adds its own through <see cref="ScriptContext"/>.
    /// </summary>
    public sealed partial class Script
    {
        public string Name { get; private set; }

        private readonly List<Stmt> _statements;
        /// <summary>
        /// Keyed by function name; each list holds that name's flavors, which are told apart at
        /// call time by parameter count and ellipsis.
        /// </summary>
        private readonly Dictionary<string, List<FunctionDecl>> _functions;

        private Script(string name, List<Stmt> statements, Dictionary<string, List<FunctionDecl>> functions)
        {
            Name = name;
            _statements = statements;
            _functions = functions;
        }

        /// <summary>Parses a script; a syntax error throws <see cref="ScriptException"/>.</summary>
        public static Script Parse(string text, string name)
        {
            // A null text is parsed as an empty one. The parser fills its Functions table while
            // parsing, so the table is read only after ParseProgram.
            var parser = new Parser(ScriptLexer.Tokenize(text ?? string.Empty, name), name);
            var statements = parser.ParseProgram();
            return new Script(name, statements, parser.Functions);
        }

        /// <summary>
        /// Runs the script against the context: its global statements in order. A run-time error
        /// throws <see cref="ScriptException"/>; a cancel throws <see cref="OperationCanceledException"/>.
        /// </summary>
        public void Execute(ScriptContext context)
        {
            // Null locals make this the global frame, whose Scope is the context's globals.
            var frame = new Frame(this, context, null);
            foreach (var s in _statements)
            {
                // A break, continue or return at top level stops the run without an error.
                if (s.Exec(frame) != Flow.Normal)
                    break;
            }
        }

        #region Run time

        internal enum Flow { Normal, Break, Continue, Return }

        internal sealed class Frame
        {
            public readonly Script Script;
            public readonly ScriptContext Context;
            public readonly Dictionary<string, object> Locals;
            /// <summary>
            /// Stays Void unless a return with a value runs, which is how a call without such a
            /// return is told apart from one that returns null.
            /// </summary>
            public object ReturnValue = ScriptValue.Void;
            /// <summary>Which declaration made each variable of this frame, so that a loop may run its own 'var' again.</summary>
            public readonly Dictionary<string, Node> DeclaredBy = new Dictionary<string, Node>();

            public Frame(Script script, ScriptContext context, Dictionary<string, object> locals)
            {
                Script = script;
                Context = context;
                Locals = locals;
            }

            public Dictionary<string, object> Scope
            {
                // Declarations go here: function locals during a call, otherwise globals. Reads,
                // by contrast, look in both (see VarRef).
                get { return Locals ?? Context.Globals; }
            }

            public ScriptException Error(Node node, string message)
            {
                return new ScriptException(message, Script.Name, node.Line, node.Column);
            }

            public void CheckCancel()
            {
                // Checked at each statement, call and loop pass, so a long-running script stops at
                // the next of these.
                if (Context.IsCancelled != null && Context.IsCancelled())
                    throw new OperationCanceledException();
            }
        }

        internal abstract class Node
        {
            public int Line;
            public int Column;
        }

        internal abstract class Expr : Node
        {
            public string Text;
            public abstract object Eval(Frame f);

            /// <summary>The value of the expression, which must be a value (not a function without return).</summary>
            public object Value(Frame f)
            {
                object v = Eval(f);
                // Void is what a user function without a return value, or a host function
                // returning Void, gives back; using it as a value is an error.
                if (v == ScriptValue.Void)
                    throw f.Error(this, string.Format(ScriptEngineRes.StrFunctionShouldReturnValue, Text));
                return v;
            }

            /// <summary>The Boolean value of the expression; the message (read only on error) tells what else it was.</summary>
            public bool Bool(Frame f, Func<string> message)
            {
                // The message delegate is called only on failure, and the expression's source text
                // is formatted into its text as argument {0}.
                object v = Value(f);
                if (!(v is bool))
                    throw f.Error(this, string.Format(message(), Text));
                return (bool)v;
            }
        }

        internal interface IAssignable
        {
            void Assign(Frame f, object value);
        }

        internal sealed class Literal : Expr
        {
            public object Constant;
            public override object Eval(Frame f) { return Constant; }
        }

        internal sealed class ListLiteral : Expr
        {
            public List<Expr> Items;
            /// <summary>
            /// Each evaluation builds a new list, so a list literal inside a loop gives a fresh
            /// list on every pass.
            /// </summary>
            public override object Eval(Frame f) { return Items.Select(i => i.Value(f)).ToList(); }
        }

        internal sealed class VarRef : Expr, IAssignable
        {
            public string Name;

            public override object Eval(Frame f)
            {
                object v;
                // Locals shadow globals of the same name. A variable that is declared but never
                // set holds Uninitialized, and reading it fails.
                if (!(f.Locals != null && f.Locals.TryGetValue(Name, out v)) && !f.Context.Globals.TryGetValue(Name, out v))
                    throw f.Error(this, string.Format(ScriptEngineRes.StrVariable_0_NotDefined, Name));
                if (v == ScriptValue.Uninitialized)
                    throw f.Error(this, string.Format(ScriptEngineRes.StrVariable_0_NotInitialized, Name));
                return v;
            }

            public void Assign(Frame f, object value)
            {
                // Assignment never creates a variable; the name must already be declared in the
                // locals or the globals.
                if (f.Locals != null && f.Locals.ContainsKey(Name))
                    f.Locals[Name] = value;
                else if (f.Context.Globals.ContainsKey(Name))
                    f.Context.Globals[Name] = value;
                else
                    throw f.Error(this, string.Format(ScriptEngineRes.StrVariable_0_NotDefined, Name));
            }
        }

        internal sealed class IndexExpr : Expr, IAssignable
        {
            public Expr Target;
            public Expr Index;

            int GetIndex(Frame f, int count)
            {
                object i = Index.Value(f);
                if (!(i is long))
                    throw f.Error(Index, ScriptEngineRes.StrIndexExpressionIsNotAnInteger);
                long index = (long)i;
                // Indexes run from 0 to count minus 1; a negative index is rejected rather than
                // counted from the end.
                if (index < 0 || index >= count)
                    throw f.Error(Index, string.Format(ScriptEngineRes.StrIndex_0_OutOfRange, index));
                return (int)index;
            }

            public override object Eval(Frame f)
            {
                object t = Target.Value(f);
                var list = t as List<object>;
                if (list != null)
                    return list[GetIndex(f, list.Count)];
                var s = t as string;
                // Indexing a string gives a one-character string. Strings cannot be assigned into;
                // only lists can (see Assign).
                if (s != null)
                    return s[GetIndex(f, s.Length)].ToString();
                throw f.Error(Target, string.Format(ScriptEngineRes.StrExpressionIsNotCollection, Target.Text));
            }

            public void Assign(Frame f, object value)
            {
                var list = Target.Value(f) as List<object>;
                if (list == null)
                    throw f.Error(Target, string.Format(ScriptEngineRes.StrExpressionIsNotCollection, Target.Text));
                list[GetIndex(f, list.Count)] = value;
            }
        }

        internal sealed class Unary : Expr
        {
            public string Op;
            public Expr Operand;

            public override object Eval(Frame f)
            {
                object v = Operand.Value(f);
                switch (Op)
                {
                    case "!":
                        if (!(v is bool)) throw f.Error(Operand, ScriptEngineRes.StrInnerValueIsNotBoolean);
                        return !(bool)v;
                    case "~":
                        if (!(v is long)) throw f.Error(Operand, ScriptEngineRes.StrInnerValueIsNotInteger);
                        return ~(long)v;
                    default:
                        // Any other operator is unary minus, which keeps an integer as long and a
                        // real as double.
                        if (v is long) return -(long)v;
                        if (v is double) return -(double)v;
                        throw f.Error(Operand, ScriptEngineRes.StrInnerValueIsNotNumber);
                }
            }
        }

        internal sealed class Logical : Expr
        {
            public string Op;
            public Expr Left, Right;

            public override object Eval(Frame f)
            {
                bool l = Left.Bool(f, () => ScriptEngineRes.StrLeftOperandIsNotBoolean);
                // && stops on false and || stops on true, returning the left value without
                // evaluating the right. Otherwise the result is the right operand, which must also
                // be Boolean.
                if (Op == "&&" ? !l : l)
                    return l;
                return Right.Bool(f, () => ScriptEngineRes.StrRightOperandIsNotBoolean);
            }
        }

        internal sealed class Binary : Expr
        {
            public string Op;
            public Expr Left, Right;

            public override object Eval(Frame f)
            {
                // Both operands are evaluated, left first, before the operator is examined, so
                // equality and the typed branches below always have two values.
                object a = Left.Value(f), b = Right.Value(f);
                switch (Op)
                {
                    // Equality is defined for any pair of values, unlike the other operators.
                    case "==": return ScriptValue.AreEqual(a, b);
                    case "!=": return !ScriptValue.AreEqual(a, b);
                }
                // Example: "n=" + 5 joins the text forms of both sides; it is enough for either
                // operand to be a string.
                if (Op == "+" && (a is string || b is string))
                    return ScriptValue.ToText(a) + ScriptValue.ToText(b);
                if (Op == "+" && a is List<object> && b is List<object>)
                    return ((List<object>)a).Concat((List<object>)b).ToList();
                // Two integers give an integer: 7 / 2 gives 3 and -7 % 2 gives -1, following C#
                // long division. Only the integer / and % check for zero.
                if (a is long && b is long)
                {
                    long x = (long)a, y = (long)b;
                    switch (Op)
                    {
                        case "+": return x + y;
                        case "-": return x - y;
                        case "*": return x * y;
                        case "/":
                        case "%":
                            if (y == 0) throw f.Error(this, ScriptEngineRes.StrNotDefinedForCombinationOfInputValues);
                            return Op == "/" ? x / y : x % y;
                        case "&": return x & y;
                        case "|": return x | y;
                        case "^": return x ^ y;
                        case "<<": return x << (int)y;
                        case ">>": return x >> (int)y;
                        case "<": return x < y;
                        case "<=": return x <= y;
                        case ">": return x > y;
                        case ">=": return x >= y;
                    }
                }
                else if ((a is long || a is double) && (b is long || b is double))
                {
                    // A mix of long and double is computed in double, so 7 / 2.0 gives 3.5. % and
                    // the bitwise operators are not handled here and fall through to the error
                    // below.
                    double x = Convert.ToDouble(a), y = Convert.ToDouble(b);
                    switch (Op)
                    {
                        case "+": return x + y;
                        case "-": return x - y;
                        case "*": return x * y;
                        case "/": return x / y;
                        case "<": return x < y;
                        case "<=": return x <= y;
                        case ">": return x > y;
                        case ">=": return x >= y;
                    }
                }
                else if (a is string && b is string)
                {
                    // Strings compare ordinally, by character code, so "B" < "a" holds.
                    int c = string.CompareOrdinal((string)a, (string)b);
                    switch (Op)
                    {
                        case "<": return c < 0;
                        case "<=": return c <= 0;
                        case ">": return c > 0;
                        case ">=": return c >= 0;
                    }
                }
                else if (a is bool && b is bool)
                {
                    // Booleans take & | ^ without short-circuit; && and || are handled by Logical.
                    bool x = (bool)a, y = (bool)b;
                    switch (Op)
                    {
                        case "&": return x & y;
                        case "|": return x | y;
                        case "^": return x ^ y;
                    }
                }
                // Reached for any operator and type combination not handled above; the message
                // names only the left operand's type.
                throw f.Error(this, string.Format(ScriptEngineRes.StrFailedToApply_0_Operator_1_, ScriptValue.TypeName(a), Op));
            }
        }

        internal sealed class Call : Expr
        {
            public string Name;
            public List<Expr> Args;

            public override object Eval(Frame f)
            {
                f.CheckCancel();
                // All arguments are evaluated, left to right, before a function is chosen.
                object[] args = Args.Select(a => a.Value(f)).ToArray();

                List<FunctionDecl> flavors;
                // Lookup goes to script functions first, then host functions, then built-ins, so a
                // script function named print hides the built-in one.
                if (f.Script._functions.TryGetValue(Name, out flavors))
                {
                    // An exact-count flavor without ellipsis wins; otherwise the ellipsis flavor
                    // with the most named parameters that still fit is chosen. Example: with f(a),
                    // f(a, ...) and f(a, b, ...) declared, f(1) picks f(a), f(1, 2, 3) picks f(a,
                    // b, ...) with args [3], and f() fails.
                    var decl = flavors.FirstOrDefault(d => !d.HasEllipsis && d.Params.Count == args.Length)
                        ?? flavors.Where(d => d.HasEllipsis && d.Params.Count <= args.Length).OrderByDescending(d => d.Params.Count).FirstOrDefault();
                    if (decl == null)
                        throw f.Error(this, string.Format(ScriptEngineRes.StrParametersCountMismatch, Text));
                    return decl.Invoke(f, args);
                }

                Tuple<int, Func<object[], object>> native;
                if (f.Context.Functions.TryGetValue(Name, out native))
                {
                    // A negative declared count accepts any number of arguments.
                    if (native.Item1 >= 0 && native.Item1 != args.Length)
                        throw f.Error(this, string.Format(ScriptEngineRes.StrParametersCountMismatch, Text));
                    try
                    {
                        object result = native.Item2(args);
                        // A Void result is passed through so the caller can detect a missing
                        // value; any other result goes through ScriptValue.FromHost.
                        return result == ScriptValue.Void ? result : ScriptValue.FromHost(result);
                    }
                    catch (ScriptException) { throw; }
                    catch (OperationCanceledException) { throw; }
                    catch (ArgumentException ex)
                    {
                        // A host function's complaint about its arguments is reported at the call.
                        throw f.Error(this, ex.Message);
                    }
                }

                object builtIn;
                if (BuiltIn(f, args, out builtIn))
                    return builtIn;

                throw f.Error(this, string.Format(ScriptEngineRes.StrFunction_0_NotDefined, Name, Text));
            }

            long IntArg(Frame f, object[] args, int i)
            {
                if (!(args[i] is long))
                    throw f.Error(Args[i], string.Format(ScriptEngineRes.StrExpectingIntegerParameter, Name));
                return (long)args[i];
            }

            bool BuiltIn(Frame f, object[] args, out object result)
            {
                // Stays Void for print and println, so using their result as a value fails.
                result = ScriptValue.Void;
                switch (Name)
                {
                    case "print":
                    case "println":
                        // print and println take any number of arguments and write them with no
                        // separator.
                        foreach (object a in args)
                            f.Context.Output.Write(ScriptValue.ToText(a));
                        if (Name == "println")
                            f.Context.Output.WriteLine();
                        return true;
                    case "str":
                        CheckCount(f, args, 1);
                        result = ScriptValue.ToText(args[0]);
                        return true;
                    case "len":
                        CheckCount(f, args, 1);
                        if (args[0] is string)
                            result = (long)((string)args[0]).Length;
                        else if (args[0] is List<object>)
                            result = (long)((List<object>)args[0]).Count;
                        else
                            throw f.Error(Args[0], string.Format(ScriptEngineRes.StrExpressionIsNotCollection, Args[0].Text));
                        return true;
                    case "int":
                        CheckCount(f, args, 1);
                        result = ToInteger(f, args[0]);
                        return true;
                    case "hex":
                        if (args.Length != 1 && args.Length != 2)
                            throw f.Error(this, string.Format(ScriptEngineRes.StrParametersCountMismatch, Text));
                        long n = IntArg(f, args, 0);
                        // digits defaults to 1 and sets the minimum width: hex(255) gives FF and
                        // hex(255, 4) gives 00FF.
                        int digits = args.Length > 1 ? (int)IntArg(f, args, 1) : 1;
                        if (digits < 0)
                            throw f.Error(Args[1], ScriptEngineRes.StrNotDefinedForCombinationOfInputValues);
                        result = n.ToString("X" + digits, CultureInfo.InvariantCulture);
                        return true;
                }
                return false;
            }

            void CheckCount(Frame f, object[] args, int count)
            {
                if (args.Length != count)
                    throw f.Error(this, string.Format(ScriptEngineRes.StrParametersCountMismatch, Text));
            }

            object ToInteger(Frame f, object v)
            {
                if (v is long) return v;
                // Reals are truncated toward zero: 3.7 gives 3 and -3.7 gives -3.
                if (v is double) return (long)(double)v;
                if (v is bool) return (bool)v ? 1L : 0L;
                long l;
                var s = v as string;
                if (s != null)
                {
                    s = s.Trim();
                    // Text is tried as $hex, then 0xhex, then a decimal integer, then a real that
                    // gets truncated. Example: " $1F " is trimmed to $1F and gives 31.
                    if (s.StartsWith("$") && long.TryParse(s.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out l))
                        return l;
                    if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && long.TryParse(s.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out l))
                        return l;
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                        return l;
                    double d;
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        return (long)d;
                }
                // Null, lists and text that cannot be parsed all end here.
                throw f.Error(Args[0], ScriptEngineRes.StrUnableToConvertValueToInteger);
            }
        }

        internal sealed class FunctionDecl : Node
        {
            public string Name;
            public List<string> Params;
            public bool HasEllipsis;
            public Block Body;

            public object Invoke(Frame caller, object[] args)
            {
                var locals = new Dictionary<string, object>();
                // The chosen flavor never has more named parameters than there are arguments, so
                // args[i] exists for every named parameter.
                for (int i = 0; i < Params.Count; i++)
                    locals[Params[i]] = args[i];
                if (HasEllipsis)
                    locals["args"] = args.Skip(Params.Count).ToList();
                // A fresh frame, so the callee sees globals but not the caller's locals.
                var frame = new Frame(caller.Script, caller.Context, locals);
                // The body's Flow is dropped, so a break or continue outside a loop simply ends
                // the call.
                Body.Exec(frame);
                return frame.ReturnValue;
            }
        }

        internal abstract class Stmt : Node
        {
            public abstract Flow Exec(Frame f);
        }

        internal sealed class Block : Stmt
        {
            public List<Stmt> Statements = new List<Stmt>();

            public override Flow Exec(Frame f)
            {
                foreach (var s in Statements)
                {
                    Flow flow = s.Exec(f);
                    // A flow other than normal ends the block at once and is passed up to the
                    // enclosing loop, function or script.
                    if (flow != Flow.Normal)
                        return flow;
                }
                return Flow.Normal;
            }
        }

        internal sealed class VarDecl : Stmt
        {
            public List<Tuple<string, Expr, Node>> Vars = new List<Tuple<string, Expr, Node>>();

            public override Flow Exec(Frame f)
            {
                f.CheckCancel();
                foreach (var v in Vars)
                {
                    // The initializer runs before the variable is stored. Without an initializer,
                    // the variable holds Uninitialized until it is assigned.
                    object value = v.Item2 == null ? ScriptValue.Uninitialized : v.Item2.Value(f);
                    Node by;
                    // Redeclaring a name in the same scope fails unless this same declaration made
                    // it, which lets a declaration inside a loop body run on every pass. Example:
                    // while (c) { var i = 0; ... } rebinds i on each pass, but a second 'var i'
                    // elsewhere throws.
                    if (f.Scope.ContainsKey(v.Item1) && !(f.DeclaredBy.TryGetValue(v.Item1, out by) && by == v.Item3))
                        throw f.Error(v.Item3, string.Format(ScriptEngineRes.StrVariable_0_AlreadyDefined, v.Item1));
                    f.Scope[v.Item1] = value;
                    f.DeclaredBy[v.Item1] = v.Item3;
                }
                return Flow.Normal;
            }
        }

        internal sealed class ExprStmt : Stmt
        {
            public Expr Expr;
            public override Flow Exec(Frame f)
            {
                f.CheckCancel();
                Expr.Eval(f);
                return Flow.Normal;
            }
        }

        internal sealed class Assign : Stmt
        {
            public Expr Target;
            public string Op;
            public Expr Value;

            public override Flow Exec(Frame f)
            {
                f.CheckCancel();
                object v;
                if (Op == "=")
                    v = Value.Value(f);
                else
                    v = new Binary { Op = Op.Substring(0, 1), Left = Target, Right = Value, Line = Line, Column = Column, Text = Target.Text }.Eval(f);
                ((IAssignable)Target).Assign(f, v);
                return Flow.Normal;
            }
        }

        internal sealed class If : Stmt
        {
            public Expr Condition;
            public Stmt Then, Else;

            public override Flow Exec(Frame f)
            {
                f.CheckCancel();
                if (Condition.Bool(f, () => ScriptEngineRes.StrExpressionIsNotBoolean))
                    return Then.Exec(f);
                // Whichever branch runs, its flow is returned, so break, continue and return reach
                // the enclosing loop or call.
                return Else == null ? Flow.Normal : Else.Exec(f);
            }
        }

        internal sealed class Loop : Stmt
        {
            public Stmt Init;
            public Expr Condition;
            public Stmt Step;
            public Stmt Body;

            public override Flow Exec(Frame f)
            {
                // Init runs once, in the current scope, so a variable it declares remains after
                // the loop ends.
                if (Init != null)
                    Init.Exec(f);
                while (true)
                {
                    f.CheckCancel();
                    // A missing condition keeps looping until a break, a return or a cancel.
                    if (Condition != null && !Condition.Bool(f, () => ScriptEngineRes.StrExpressionIsNotBoolean))
                        break;
                    Flow flow = Body.Exec(f);
                    if (flow == Flow.Break)
                        break;
                    // Continue falls through to Step like a normal pass; return is handed up so
                    // the function can stop.
                    if (flow == Flow.Return)
                        return flow;
                    if (Step != null)
                        Step.Exec(f);
                }
                return Flow.Normal;
            }
        }

        internal sealed class ForIn : Stmt
        {
            public bool Declare;
            public VarRef Variable;
            public Expr Collection;
            public Stmt Body;

            public override Flow Exec(Frame f)
            {
                f.CheckCancel();
                // Only lists can be iterated; strings and other values fail with a message that
                // names either a variable or an expression.
                object c = Collection.Value(f);
                var list = c as List<object>;
                if (list == null)
                {
                    string message = Collection is VarRef
                        ? string.Format(ScriptEngineRes.StrVariable_0_NotCollection, Collection.Text)
                        : string.Format(ScriptEngineRes.StrExpressionIsNotCollection, Collection.Text);
                    throw f.Error(Collection, message);
                }
                if (Declare)
                {
                    Node by;
                    // The same redeclaration rule as VarDecl, keyed by this loop, so the same for
                    // (var x in ...) can run again.
                    if (f.Scope.ContainsKey(Variable.Name) && !(f.DeclaredBy.TryGetValue(Variable.Name, out by) && by == this))
                        throw f.Error(Variable, string.Format(ScriptEngineRes.StrVariable_0_AlreadyDefined, Variable.Name));
                    // Stays Uninitialized until the first item is assigned, so over an empty list
                    // the variable cannot be read.
                    f.Scope[Variable.Name] = ScriptValue.Uninitialized;
                    f.DeclaredBy[Variable.Name] = this;
                }
                // Iterates a snapshot copy, so the body may add to or remove from the list without
                // changing which items are visited.
                foreach (object item in list.ToList())
                {
                    f.CheckCancel();
                    // Without var, the variable must already exist, since Assign never creates
                    // one; the variable keeps the last item after the loop.
                    Variable.Assign(f, item);
                    Flow flow = Body.Exec(f);
                    if (flow == Flow.Break)
                        break;
                    if (flow == Flow.Return)
                        return flow;
                }
                return Flow.Normal;
            }
        }

        internal sealed class Jump : Stmt
        {
            public Flow Kind;
            public Expr Value;

            public override Flow Exec(Frame f)
            {
                if (Kind == Flow.Return)
                    f.ReturnValue = Value == null ? ScriptValue.Void : Value.Value(f);
                return Kind;
            }
        }

        #endregion // Run time
    }
}
