/*
 * Reads and writes controller system variables by assembling command text from Info_t
 * descriptions. Info_t carries a name and a value, InfoWithParam_t adds a bracketed argument list,
 * and Modifier_t appends an optional " NAME(n)" after the variable name. Set commands send "name
 * [modifier] = value" using Info_t.value, and get commands send "?name [modifier][digits];" and
 * write the reply back into value. The single-item gets funnel through the private ExecuteGet,
 * while the array overload parses a comma-joined reply itself.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Handler for the System var.
    /// </summary>
    public class SystemVariable : Command
    {
        #region Variable info
        /// <summary>
        /// value is the text sent by ExecuteSet and the field the get methods overwrite; it starts
        /// null.
        /// </summary>
        public class Info_t
        {
            public string name;
            public string value;

            public Info_t()
            {
                this.name = string.Empty;
            }

            public Info_t(string name)
            {
                this.name = name;
            }

            public virtual void AppendName(StringBuilder sb)
            {
                sb.Append(this.name);
            }
        }

        /// <summary>
        /// Parameters are rendered as text when set, so later changes to the source objects are not
        /// reflected until UpdateParameters is called again.
        /// </summary>
        public class InfoWithParam_t : Info_t
        {
            public IEnumerable<string> parameters;

            private static void AddParameters(List<string> parametersList, object[] source)
            {
                foreach (object o in source)
                    parametersList.Add(o.ToString());
            }

            public InfoWithParam_t(string name, params object[] param)
                : base(name)
            {
                this.UpdateParameters(param);
            }

            /// <summary>
            /// Replaces the whole list rather than adding to it; calling it with no arguments
            /// leaves an empty list.
            /// </summary>
            public void UpdateParameters(params object[] param)
            {
                var parametersList = new List<string>();
                AddParameters(parametersList, param);
                this.parameters = parametersList;
            }

            /// <summary>
            /// With no parameters the output is just the name, with no empty brackets;
            /// InfoWithParam_t("NAME", 3, "A") renders "NAME(3,A)".
            /// </summary>
            public override void AppendName(StringBuilder sb)
            {
                sb.Append(this.name);
                if (this.parameters.Count() > 0)
                {
                    sb.Append('(');
                    bool first = true;
                    foreach (string s in this.parameters)
                    {
                        if (!first)
                            sb.Append(',');
                        else
                            first = false;
                        sb.Append(s);
                    }
                    sb.Append(')');
                }
            }
        }

        /// <summary>
        /// The parameter is written as an integer in brackets after a leading space, for example "
        /// NAME(2)".
        /// </summary>
        public class Modifier_t
        {
            public readonly string name;
            public int param;

            public Modifier_t(string name, int param)
            {
                this.name = name;
                this.param = param;
            }

            public void AppendModifier(StringBuilder sb)
            {
                sb.Append(' ');
                sb.Append(this.name);
                sb.Append('(');
                sb.Append(this.param);
                sb.Append(')');
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// A null modifier is simply left out, and the value is appended verbatim with no quoting
        /// or number formatting.
        /// </summary>
        public static bool ExecuteSet(CommandQueue commandQueue, Info_t paramInfo, Modifier_t modifierInfo, ICommunicationsContext context)
        {
            var sb = new StringBuilder();
            paramInfo.AppendName(sb);
            if (modifierInfo != null)
                modifierInfo.AppendModifier(sb);
            sb.Append(" = ");
            sb.Append(paramInfo.value);
            string cmd = sb.ToString();
            return Command.Execute(commandQueue, cmd, context);
        }

        public static bool ExecuteSet(CommandQueue commandQueue, Info_t paramInfo, ICommunicationsContext context)
        {
            return SystemVariable.ExecuteSet(commandQueue, paramInfo, null, context);
        }

        /// <summary>
        /// Reads several variables in one round trip, all sharing the same modifier and
        /// fraction-digit count.
        /// </summary>
        public static bool ExecuteGet(CommandQueue commandQueue, SystemVariable.Info_t[] paramInfos, SystemVariable.Modifier_t modifierInfo, int numFractionDigits, ICommunicationsContext context)
        {
            var sb = new StringBuilder();
            sb.Append('?');
            for (int i = 0; i < paramInfos.Length; ++i)
            {
                var paramInfo = paramInfos[i];
                // A quoted comma is printed between items, so two items with 2 digits give
                // "?A[2];\",\";B[2];" and the reply comes back comma-separated.
                if (i > 0)
                    sb.Append("\",\";");

                paramInfo.AppendName(sb);
                if (modifierInfo != null)
                    modifierInfo.AppendModifier(sb);

                sb.Append('[');
                sb.Append(numFractionDigits);
                sb.Append("];");
            }

            string cmd = sb.ToString();
            string response;
            if (!Command.Execute(commandQueue, cmd, out response, context))
                return false;

            // The number of comma-separated parts must equal the number of items; if it does not,
            // false is returned and no value is written.
            string[] values = response.Split(new char[] { ',' });
            if (values.Length != paramInfos.Length)
                return false;

            for (int i = 0; i < values.Length; ++i)
                paramInfos[i].value = values[i];

            return true;
        }

        /// <summary>
        /// Same text as the array overload for a single item; the reply is stored through a ref to
        /// paramInfo.value.
        /// </summary>
        public static bool ExecuteGet(CommandQueue commandQueue, SystemVariable.Info_t paramInfo, SystemVariable.Modifier_t modifierInfo, int numFractionDigits, ICommunicationsContext context)
        {
            var sb = new StringBuilder();
            sb.Append('?');
            paramInfo.AppendName(sb);
            if (modifierInfo != null)
                modifierInfo.AppendModifier(sb);
            sb.Append('[');
            sb.Append(numFractionDigits);
            sb.Append("];");

            string cmd = sb.ToString();
            return SystemVariable.ExecuteGet(commandQueue, cmd, ref paramInfo.value, context);
        }

        /// <summary>
        /// Omits the bracketed digit count, so the controller chooses the reply's number format.
        /// </summary>
        public static bool ExecuteGet(CommandQueue commandQueue, SystemVariable.Info_t paramInfo, SystemVariable.Modifier_t modifierInfo, ICommunicationsContext context)
        {
            var sb = new StringBuilder();
            sb.Append('?');
            paramInfo.AppendName(sb);
            if (modifierInfo != null)
                modifierInfo.AppendModifier(sb);
            sb.Append(';');
            string cmd = sb.ToString();
            return SystemVariable.ExecuteGet(commandQueue, cmd, ref paramInfo.value, context);
        }

        /// <summary>
        /// paramInfo.value is passed by ref, so a successful reply updates the caller's Info_t
        /// object in place.
        /// </summary>
        private static bool ExecuteGet(CommandQueue commandQueue, string command, ref string value, ICommunicationsContext context)
        {
            string response;
            if (!Command.Execute(commandQueue, command, out response, context))
                return false;

            // An empty reply counts as failure, and value keeps its previous contents.
            if (string.IsNullOrEmpty(response))
                return false;

            value = response;
            return true;
        }
        #endregion
    }
}
