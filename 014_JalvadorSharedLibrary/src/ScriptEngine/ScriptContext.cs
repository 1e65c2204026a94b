using System;
using System.Collections.Generic;
using System.IO;

namespace Jalvador.SharedLibrary.ScriptEngine
{
    /// <summary>
    /// What a script runs against: its global variables, the functions the host gives it, where
    /// print writes, and whether the run is to stop.
    /// </summary>
    public class ScriptContext
    {
        internal readonly Dictionary<string, object> Globals = new Dictionary<string, object>();
        internal readonly Dictionary<string, Tuple<int, Func<object[], object>>> Functions = new Dictionary<string, Tuple<int, Func<object[], object>>>();

        /// <summary>Where print and println write.</summary>
        public TextWriter Output { get; set; }

        /// <summary>Asked before each statement; true stops the run with OperationCanceledException.</summary>
        public Func<bool> IsCancelled { get; set; }

        public ScriptContext()
        {
            Output = new StringWriter();
        }

        /// <summary>Defines (or redefines) a global variable. Values: null, bool, long, double, string, IList of values.</summary>
        public void SetVariable(string name, object value)
        {
            Globals[name] = ScriptValue.FromHost(value);
        }

        public object GetVariable(string name)
        {
            object value;
            return Globals.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>Gives the script a host function; paramCount -1 takes any number of arguments.</summary>
        public void AddFunction(string name, int paramCount, Func<object[], object> body)
        {
            Functions[name] = Tuple.Create(paramCount, body);
        }
    }
}
