using System;
using System.Linq;
using System.Text;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>Parse tree node for a program or type</summary>
    /// <remarks>From IEC (for appropriate compilers), this node is only added when the string loading symbols
    /// is encountered.</remarks>
    public class CompilerNodeProgramOrType : CompilerNode
    {
        /// <summary>Constructor for storing the program or type name.</summary>
        /// <param name="name">The name of the program or type.</param>
        public CompilerNodeProgramOrType(
            string name)
        {
            this.ProgramOrTypeName = name;
        }

        /// <summary>** Name of the program or type.</summary>
        public String ProgramOrTypeName { get; set; }

        /// <summary>
        /// Lines whose first word, stripped of ':', equals this node's name become warnings or
        /// errors here. Otherwise control moves up or to a sibling node.
        /// </summary>
        public override CompilerNode ParseLine(string line)
        {
            line = line.Trim();
            if (
                String.Compare(line, s_CmpErrors) == 0 ||
                String.Compare(line, s_CmpNoError) == 0)
            {
                // Status lines return to the parent, ending this program's scope.
                return Parent.ParseLine(line);
            }
            String[] split = line.Split(new Char[] { ' ' });

            // Get the program or type name, if any
            String token = (split.Length > 0) ? split[0] : String.Empty;
            token = token.Trim();
            token = token.Trim(new Char[] { ':' });
            token = token.Trim();

            if (String.Compare(token, ProgramOrTypeName) != 0)
            {
                // Known compiler messages are re-dispatched through the parent. The parent's
                // result becomes the current node.
                if (IsCompilerMessage(line))
                {
                    return Parent.ParseLine(line);
                }
                Int32 index = line.IndexOf(':');
                if (index > 0)
                {
                    split = line.Split(new Char[] { ':' });
                    if (split.Count() > 0)
                    {
                        // whole program within a tuple of errors?
                        CompilerNode programOrError;
                        if (this.Project.IsProjectSymbol(split[0]))
                        {
                            // Hook up the dots
                            programOrError = new CompilerNodeProgramOrType(split[0]);
                            // New program nodes are added as siblings under the parent, not nested
                            // under this node.
                            this.Parent.AddChild(programOrError);
                            return programOrError.ParseLine(line);
                        }
                        // Check for line number, errors starts with '(0)'
                        String variable = split[0].Trim(new Char[] { '(', ')' });
                        variable = variable.Trim();
                        int temp = 0;
                        if (int.TryParse(variable, out temp))
                        {
                            if (split.Count() > 1)
                            {
                                // Apply line parsing for program or type errors.
                                variable = split[1].Trim();
                                if (this.Project.IsProjectSymbol(variable))
                                {
                                    // Not possible to parse in from file.
                                    programOrError = new CompilerNodeProgramOrType(variable);
                                    this.Parent.AddChild(programOrError);
                                    return programOrError.ParseLine(line.Substring(split[0].Length + 1));
                                }
                            }
                        }
                        else if (variable == s_Error)
                        {
                            // Error in project context. Generic message one level up
                            AddWarningOrError(line, this.Project.DisplayName);
                            return this;
                        }
                    }
                }

                // No match found
                // Set the compiler node to program or type node and parse send to that node instead.

                // Add the generic load message otherwise (maybe it symbols will be loding and caused
                // this).
                AddMessage(Properties.Compiler.GetString(s_CmpLoadingSymbols) + " " + line);
                // An unrecognized line opens a sibling node named after the whole line, mirroring
                // the loading-symbols node.
                return this.Parent.AddChild(new CompilerNodeProgramOrType(line));


            }
            else
            {
                // Derive warning or error
                AddWarningOrError(line, ProgramOrTypeName);

                // Return this node, link the error to the parent
                return this;
            }
        }
    }
}
