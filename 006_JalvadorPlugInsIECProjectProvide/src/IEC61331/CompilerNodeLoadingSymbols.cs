using System;
using System.Linq;
using System.Text;
using System.Windows;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// Parse tree node for the symbol loader class.
    /// </summary>
    public class CompilerNodeLoadingSymbols : CompilerNode
    {
        /// <summary>Method for parsing a line given the symbol loader context.</summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public override CompilerNode ParseLine(String line)
        {
            // The line is trimmed before the status compare, unlike the base ParseLine, so padded
            // status lines are still recognized.
            line = line.Trim();
            // Check for status messages
            if (String.Compare(line, s_CmpErrors) == 0 || 
                String.Compare(line, s_CmpNoError) == 0)
            {
                // Status lines are handed to the parent, which returns itself and so makes the
                // parent the current node again.
                return this.Parent.ParseLine(line);
            }

            if (!string.IsNullOrEmpty(line))
            {
                // A line whose first word is a known resource identifier is logged here, and
                // parsing stays at this node.
                if (IsCompilerMessage(line))
                {
                    line = line.Trim();
                    if (!line.StartsWith("<"))
                    {
                        AddMessage(line);
                    }

                    // Return this node, link the new node to the parent.
                    return this;
                }

                Int32 index = line.IndexOf(':');
                if (index > 0)
                {
                    String[] split = line.Split(new Char[] { ':' });
                    if (split.Count() > 0)
                    {
                        // whole program within a tuple of errors?
                        CompilerNode programOrError;
                        // A "Program:..." line opens a program node below this one, and the same
                        // line is parsed again there as its first message.
                        if (this.Project.IsProjectSymbol(split[0]))
                        {
                            // Hook up the dots
                            programOrError = new CompilerNodeProgramOrType(split[0]);  
                            this.AddChild(programOrError);
                            return programOrError.ParseLine(line);
                        }
                        // Check for line number, errors starts with '(0)'
                        String variable = split[0].Trim(new Char[]{'(', ')'});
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
                                    this.AddChild(programOrError);
                                    // The prefix and its ':' are removed, so ProgramOrType sees
                                    // "Prog: ...".
                                    return programOrError.ParseLine(line.Substring(split[0].Length + 1).TrimStart());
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
                // Any unrecognized line becomes the name of a new program node, which then becomes
                // the current node.
                return this.AddChild(new CompilerNodeProgramOrType(line));
            }

            // Empty line, nothing to do
            return this;
        }
    }
}
