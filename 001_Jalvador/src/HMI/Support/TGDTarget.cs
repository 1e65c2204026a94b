/*
 * Names a control property as a write target and binds it after parsing. The constructor splits
 * the spec into control and property names, and Resolve finds the control and its property.
 * setValue and getValue then write and read that property through reflection.
 */
using System.Windows.Forms;
using System.Reflection;
using System;

namespace Jalvador.HMI.Support
{
    public class TGDTarget : ITGDResolvable
    {
        private PropertyInfo m_PropInfo;
        private Control m_Control;
        private bool m_RequiresResolution;
        private String m_ControlName;
        private String m_PropertyName;

        public TGDTarget(String z_spec)
        {
            // The first and last characters are dropped whatever they are, and only the first two
            // dot-separated parts are kept. For example, "%lblOut.Text%" gives "lblOut" and
            // "Text", and "%a.b.c%" gives "a" and "b". A spec with no dot throws
            // IndexOutOfRangeException here.
            String target = z_spec.Substring(1, z_spec.Length - 2);
            String[] tstrings = target.Split('.');

            m_ControlName = tstrings[0];
            m_PropertyName = tstrings[1];
            m_RequiresResolution = true;
        }

        public Control getControl()
        {
            return m_Control;
        }
        
        /// <summary>
        /// Logs the control and property state, then assigns. Resolve must have found both the
        /// control and the property first; otherwise the final call throws.
        /// </summary>
        public void setValue(Object z_Val)
        {
            JalvadorLogger.WriteLine("Setting the input control");
            if (m_Control == null)
            {
                JalvadorLogger.WriteLine("M_control is null!!");
            }
            else
            {
                JalvadorLogger.WriteLine("M_control is "+m_Control.Name);
            }
            if(m_PropInfo == null)
            {
                JalvadorLogger.WriteLine("m_PropInfo is null!!");
            }
            else
            {
                JalvadorLogger.WriteLine("m_PropInfo is "+m_PropInfo.PropertyType.ToString());
            }
            m_PropInfo.SetValue(m_Control, z_Val, null);

            
        }

        /// <summary>
        /// Same precondition as setValue.
        /// </summary>
        public Object getValue()
        { 
            return m_PropInfo.GetValue(m_Control, null); 
        }

        /// <summary>
        /// A missing property is logged but the target still counts as resolved, so later setValue
        /// calls fail. A missing control or an exception keeps it pending for another try.
        /// </summary>
        public bool Resolve(Control.ControlCollection controls)
        {
            if (RequiresResolution)
            {
                m_Control = TGD.FindControl(controls, CompName);
                if (m_Control != null)
                {
                    try
                    {
                    m_PropInfo = m_Control.GetType().GetProperty(m_PropertyName);
                        if (m_PropInfo == null)
                        {
                            JalvadorLogger.WriteLine("Property {0} of control {1}({2}) not found when setting up DataItem", m_PropertyName, CompName, m_Control.GetType());
                        }
                        m_RequiresResolution = false;
                    }
                    catch (Exception e)
                    {
                        JalvadorLogger.WriteLine("Error {0} setting DataItem for property {1} of control {2}", e.Message, m_PropertyName, m_Control.GetType());
                    }
                }
                else
                {
                    JalvadorLogger.WriteLine("Control {0} not found when setting up TGDTarget for property {1}", CompName, m_PropertyName);
                }
            }
            return !RequiresResolution;
        }

        public bool RequiresResolution
        {
            get { return m_RequiresResolution; }
        }

        public string CompName
        {
            get { return m_ControlName;  }
        }

        public string Description()
        {
            return string.Format("TGDTarget, ControlName={0}, Property={1}", m_ControlName, m_PropertyName);
        }
    }
}
