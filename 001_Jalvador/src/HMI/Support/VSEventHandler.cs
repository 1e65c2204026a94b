/*
 * Handles an event that writes a value either to a controller variable or to a UI property. The
 * constructor parses the variable spec once. A spec starting with % becomes a TGDTarget. Anything
 * else is a colon-separated controller reference, turned into program, variable-name, process and
 * value data items; those needing resolution go onto the shared resolve list. handleEvent either
 * reads the items, picks the typed value by the stored DataFormat and sends it with VarSet, or
 * hands the control to the target.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalvador.TECP;
using Jalvador.HMI.Controls;
using System.Globalization;


namespace Jalvador.HMI.Support
{
    public class VSEventHandler
    {
        private Control m_Control;
        private TGDDataItem<string> m_Program;
        private TGDDataItem<string> m_VarName;
        private TGDDataItem<int> m_ProcNum;
        private object m_Val;
        private DataFormat m_Format;
        private TECPClient m_Client;
        private ulong m_Timeout;
        private TGDTarget m_Target;
        private bool m_RequiresFormatting;

        public VSEventHandler(string z_VarString, string z_Val, Control z_Control,
                              ref List<ITGDResolvable> z_ResolveList, TECPClient z_Client,
                              ulong z_Timeout, bool z_RequiresFormatting, CultureInfo z_CultureInfo)
        {
            

            m_Client = z_Client;
            m_Target = null;
            m_Control = null;
            m_Timeout = z_Timeout;
            m_RequiresFormatting = z_RequiresFormatting;
            string ProgramName = "";
            string VarName = "";
            // Used unchanged for every spec except PROGRAM: no program name and process -1.
            string ProcNum = "-1";

            // m_Target stays null in the controller path, which is how handleEvent tells the two
            // modes apart.
            if (z_VarString.StartsWith("%"))
            {
                m_Control = z_Control;
                m_Target = new TGDTarget(z_VarString);
                z_ResolveList.Add(m_Target);

                if (!z_Val.StartsWith("%") && !z_Val.EndsWith("%"))
                {
                    throw new System.ArgumentException("UI property value must be of the form %<propertyname>%");
                }

                string src = z_Val.Substring(1, z_Val.Length - 2);
            }
            else
            {

                // Only PROGRAM specs replace this format, so SYSTEM, VR, AXIS and TABLE values are
                // always built and sent as numbers.
                m_Format = DataFormat.DF_NUMBER;

                // Fields are read by position, so a spec with fewer fields than its prefix needs
                // throws IndexOutOfRangeException. An unrecognised prefix leaves VarName empty.
                string[] split = z_VarString.Split(':');

                // The form is PROGRAM:<variable>:<program>:<process>. The value type comes from
                // the controller's variable definition, so the client must be able to answer
                // VarInfo while this handler is built.
                if (split[0] == "PROGRAM")
                {
                    VarName = split[1];
                    ProgramName = split[2];
                    ProcNum = split[3];

                    System.Collections.ArrayList progVarDefinition = new System.Collections.ArrayList();

                    TECPErrorCode defErr = m_Client.VarInfo(VarName, ProgramName, ref progVarDefinition, TECPClient.SyncMode.SYNC_TIMEOUT, z_Timeout);
                    if (defErr != TECPErrorCode.NO_ERROR || progVarDefinition.Count < 1)
                    {
                        throw new System.ArgumentException(string.Format("Couldn't get the definition for variable {0} of program {1} on process {2}.\r\n\r\nPlease make sure that the program is compiled correctly on the Motion Coordinator", VarName, ProgramName, ProcNum));
                    }

                    // The first entry of the definition is the numeric DataFormat code.
                    m_Format = (DataFormat)Convert.ToInt32(progVarDefinition[0]);
                }
                else if (split[0] == "SYSTEM")
                {
                    VarName = split[1];
                }
                else if (split[0] == "VR")
                {
                    // For example, "VR:10" becomes "VR(10)".
                    VarName = "VR(" + split[1] + ")";
                }
                else if (split[0] == "AXIS")
                {
                    // For example, "AXIS:SPEED:2" becomes "SPEED AXIS(2)".
                    VarName = split[1] + " AXIS(" + split[2] + ")";
                }
                else if (split[0] == "TABLE")
                {
                    VarName = "TABLE(" + split[1] + ")";
                }


                ITGDResolvable tmpVal = null;
                m_Program = new TGDDataItem<string>(ProgramName, z_Control, z_CultureInfo);
                m_VarName = new TGDDataItem<string>(VarName, z_Control, z_CultureInfo);
                m_ProcNum = new TGDDataItem<int>(ProcNum, z_Control, z_CultureInfo);

                // m_Val holds the typed item as object for the matching cast in handleEvent, while
                // tmpVal holds the same item as ITGDResolvable for registration. Both switches
                // must handle the same formats.
                switch (m_Format)
                {
                    case DataFormat.DF_NUMBER:
                        {
                            TGDDataItem<double> tmp = new TGDDataItem<double>(z_Val, z_Control, z_CultureInfo);
                            tmpVal = tmp;
                            m_Val = tmp;
                            break;
                        }
                    case DataFormat.DF_TRIOSTRING:
                        {
                            TGDDataItem<string> tmp = new TGDDataItem<string>(z_Val, z_Control, z_CultureInfo);
                            tmpVal = tmp;
                            m_Val = tmp;
                            break;
                        }
                    case DataFormat.DF_BOOL:
                        {
                            TGDDataItem<bool> tmp = new TGDDataItem<bool>(z_Val, z_Control, z_CultureInfo);
                            tmpVal = tmp;
                            m_Val = tmp;
                            break;
                        }
                    case DataFormat.DF_INT32:
                        {
                            TGDDataItem<int> tmp = new TGDDataItem<int>(z_Val, z_Control, z_CultureInfo);
                            tmpVal = tmp;
                            m_Val = tmp;
                            break;
                        }
                    // Reachable only when a PROGRAM definition reports a format other than the
                    // four handled here.
                    default:
                        {
                            throw new System.ArgumentException(string.Format("Variable {0} of program {1} on process {2} is of unknown type", VarName, ProgramName, ProcNum));
                        }
                }

                if (m_Program.RequiresResolution)
                {
                    z_ResolveList.Add(m_Program);
                }
                if (m_ProcNum.RequiresResolution)
                {
                    z_ResolveList.Add(m_ProcNum);
                }
                if (m_VarName.RequiresResolution)
                {
                    z_ResolveList.Add(m_VarName);
                }
                if (tmpVal.RequiresResolution)
                {
                    z_ResolveList.Add(tmpVal);
                }
            }
        }

        public void handleEvent(object sender, EventArgs e)
        {
            JalvadorLogger.WriteLine("handling VS event");

            if (m_RequiresFormatting)
            {
                // With formatting enabled, the sender must be a TVBTextBox, or the cast throws
                // InvalidCastException. A false result from FormatInput cancels the write.
                TVBTextBox textBox = (TVBTextBox)sender;
                if (textBox.FormatInput() == false)
                {
                    return;
                }
            }

            if (m_Target == null)
            {
                TECPErrorCode setErr = TECPErrorCode.NO_ERROR;

                // Values are read from the data items on every event, not captured at
                // construction.
                string program = m_Program.getVal();
                int procNum = m_ProcNum.getVal();
                string varName = m_VarName.getVal();
                object newVal = null;
                switch (m_Format)
                {
                    case DataFormat.DF_NUMBER:
                        newVal = ((TGDDataItem<double>)m_Val).getVal();
                        break;
                    case DataFormat.DF_TRIOSTRING:
                        newVal = ((TGDDataItem<string>)m_Val).getVal();
                        break;
                    case DataFormat.DF_BOOL:
                        newVal = ((TGDDataItem<bool>)m_Val).getVal();
                        break;
                    case DataFormat.DF_INT32:
                        newVal = ((TGDDataItem<int>)m_Val).getVal();
                        break;
                }


                // The other formats box value types, so only the string item can leave newVal
                // null, and in that case nothing is sent.
                if (newVal != null)
                {
                    // Errors returned by the controller are logged rather than thrown, so the
                    // event source never sees a failure.
                    setErr = m_Client.VarSet(varName, program, procNum, newVal, m_Format, TECPClient.SyncMode.SYNC_TIMEOUT, m_Timeout);
                    if (setErr != TECPErrorCode.NO_ERROR)
                    {
                        JalvadorLogger.WriteLine("Error {0} returned by TECP server when attempting to set variable {1} of program {2} to value {3}", setErr, varName, program, newVal);
                    }
                }
            }
            else
            {
                // Passes the control given at construction, not the event sender.
                m_Target.setValue(m_Control);
            }
        }
    }
}
