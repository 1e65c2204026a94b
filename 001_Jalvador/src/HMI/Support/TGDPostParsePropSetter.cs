/*
 * Defers assigning one control to a property of another until the named source control can be
 * found. The constructor only stores the property, the source name and the target. Each Resolve
 * call looks the source up among the given controls. On success it writes the control object
 * itself into the target's property and stops being pending.
 */
using System.Windows.Forms;
using System.Reflection;
using System;

namespace Jalvador.HMI.Support
{
    public class TGDPostParsePropSetter : ITGDResolvable
    {
        private PropertyInfo m_PropertyInfo = null;
        private String m_SourceControlName;
        private Control m_TargetControl;
        private bool m_RequiresResolution;

        public TGDPostParsePropSetter(PropertyInfo z_PropertyInfo, String z_SourceControlName, Control z_TargetControl)
        {
            m_PropertyInfo = z_PropertyInfo;
            m_SourceControlName = z_SourceControlName;
            m_TargetControl = z_TargetControl;
            m_RequiresResolution = true;
        }


        public bool Resolve(Control.ControlCollection controls)
        {
            if (RequiresResolution)
            {
                Control cValue = TGD.FindControl(controls, CompName);
                if (cValue != null)
                {
                    try
                    {
                        // The found control instance is the value itself; if the property's type
                        // cannot hold it, SetValue throws, the error is logged and the setter
                        // stays pending.
                        m_PropertyInfo.SetValue(m_TargetControl, cValue, null);
                        m_RequiresResolution = false;
                    }
                    catch (Exception e)
                    {
                        JalvadorLogger.WriteLine("Error {0} setting property {1} of control {2}", e.Message, m_PropertyInfo.Name, cValue.GetType());
                    }
                }
                else
                {
                    JalvadorLogger.WriteLine("Control {0} not found when setting up property setter for {1} property ", CompName, m_PropertyInfo.Name);
                }
            }
            // True once the assignment has succeeded; any failure leaves it false so a later pass
            // can try again.
            return !RequiresResolution;
        }

        public bool RequiresResolution
        {
            get { return m_RequiresResolution; }
        }

        public string CompName
        {
            get { return m_SourceControlName; }
        }

        public string Description()
        {
            return string.Format("TGDPostParsePropSetter({0}), SourceCtrl={1}, TargetCtrl={2}, Property={3}",
                GetType(),
                m_SourceControlName,
                (m_TargetControl==null)?"null": m_TargetControl.Name,
                (m_PropertyInfo==null)?"null":m_PropertyInfo.Name);
        }
    }
}
