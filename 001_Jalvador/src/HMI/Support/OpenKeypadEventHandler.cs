/*
 * Opens a popup keyboard for a named target control in a chosen input style. The constructor only
 * records the name; the control is looked up when Resolve is called, and until then
 * m_TargetControl is null. Any exception raised while displaying the keypad is logged and not
 * passed back to the event source.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalvador.HMI.Controls;

namespace Jalvador.HMI.Support
{
    public class OpenKeypadEventHandler : ITGDResolvable
    {
        TVBVirtKeyBoard m_PopupKeyBoard;
        TVBVKStyle m_Style;
        string m_ControlName;
        Control m_TargetControl;
        bool m_requiresResolution;

        internal OpenKeypadEventHandler(string z_InputType,
                                        string z_ControlName,
                                        TVBVirtKeyBoard z_PopupKeyBoard,
                                        List<ITGDResolvable> z_ResolutionList)
        {
            m_PopupKeyBoard = z_PopupKeyBoard;
            m_ControlName = z_ControlName;
            // Enum.Parse is case-sensitive here and throws ArgumentException when z_InputType
            // names no TVBVKStyle member.
            m_Style = (TVBVKStyle)Enum.Parse(typeof(TVBVKStyle), z_InputType, false);
            m_requiresResolution = true;
            // Always registers itself, because the target control can only be found by name later.
            z_ResolutionList.Add(this);
        }
        public void handleEvent(object sender, EventArgs e)
        {
            try
            {
                m_PopupKeyBoard.DisplayFor(m_TargetControl, m_Style);
            }
            catch (Exception err)
            {
                JalvadorLogger.WriteLine("Error '{0}' handling OpenKeypadEventHandler execution", err.Message);
            }
        }

        public bool Resolve(Control.ControlCollection controls)
        {
            // After a successful lookup, later calls skip the search and simply return true. A
            // failed lookup leaves the flag set, so a later call tries again.
            if (RequiresResolution)
            {
                m_TargetControl = TGD.FindControl(controls, m_ControlName);
                if (m_TargetControl != null)
                {
                    m_requiresResolution = false;
                }
                else
                {
                    JalvadorLogger.WriteLine("Control {0} not found when setting up OpenKeypadEventHandler for target control {1}", CompName, m_TargetControl);
                }
            }
            return (RequiresResolution == false);
        }

        public bool RequiresResolution
        {
            get
            {
                return m_requiresResolution;
            }
        }

        public string CompName
        {
            get
            {
                return m_ControlName;
            }
        }

        public string Description()
        {
            return string.Format("OpenKeypadEventHandler, ControlName={0}, Style={1}", m_ControlName, m_Style);
        }
    }
}
