using System;

namespace Jalvador.SharedLibrary.ScriptEngine
{
    /// <summary>
    /// An error found while parsing or running a script, with the script's name and the place of
    /// the error in it.
    /// </summary>
    public class ScriptException : Exception
    {
        public string ScriptName { get; private set; }
        public int Line { get; private set; }
        public int Column { get; private set; }
        public string Error { get; private set; }

        public ScriptException(string error, string scriptName, int line, int column)
            : base(string.Format("{0}({1},{2}): {3}", scriptName, line, column, error))
        {
            Error = error;
            ScriptName = scriptName;
            Line = line;
            Column = column;
        }
    }
}
