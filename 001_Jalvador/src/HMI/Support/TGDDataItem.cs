/*
 * Holds one typed value for event data, given either as literal text or as a reference to a
 * control property. Literal text is converted to T once, in the constructor. "%Prop%" binds at
 * once to a property of the passed control. "%Comp.Prop%" is stored by name and bound later, when
 * Resolve finds the named control. getVal then reads the bound property on each call, or returns
 * the stored literal.
 */
using System.Windows.Forms;
using System.Reflection;
using System;
using System.Globalization;

namespace Jalvador.HMI.Support
{
    public class TGDDataItem<T> : ITGDResolvable
    {
        private T m_val;
        private PropertyInfo m_PropertyInfo = null;
        private Control m_Control;
        private String m_ResolutionCompName;
        private String m_ResolutionPropName;
        private bool m_RequiresResolution;
        private CultureInfo m_CultureInfo;

        public TGDDataItem(String z_Value, Control z_Control, CultureInfo z_CultureInfo)
        {
            m_CultureInfo = z_CultureInfo;
            m_RequiresResolution = false;
            // Example: "%Text%" gives spec "Text" with no dot, while "%txtA.Text%" splits at the
            // first dot into "txtA" and "Text".
            if (z_Value.StartsWith("%") && z_Value.EndsWith("%"))
            {
                //This value is a control property
                String spec = z_Value.Substring(1, z_Value.Length - 2);
                int locof_Dot = spec.IndexOf('.');
                if (locof_Dot < 0)
                {
                    //Resolve now
                    m_Control = z_Control;
                    // An unknown property name fails construction here instead of at read time.
                    m_PropertyInfo = z_Control.GetType().GetProperty(spec);
                    if (m_PropertyInfo == null)
                    {
                        throw new System.ArgumentException(string.Format("Property name {0} could not be found in type {1}", z_Value, z_Control.GetType().Name));
                    }
                }
                else
                {
                    //Post-Resolution needed
                    m_ResolutionCompName = spec.Substring(0, locof_Dot);
                    m_ResolutionPropName = spec.Substring(locof_Dot + 1);
                    m_RequiresResolution = true;
                }
            }
            else
            {
                //This is a static value
                try
                {
                    // The text is parsed with m_CultureInfo.
                    m_val = (T)Convert.ChangeType(z_Value, typeof(T), m_CultureInfo);
                }
                catch (System.FormatException)
                {
                    // Only FormatException reaches this fallback; other conversion errors from
                    // ChangeType pass to the caller. For bool, text that fails normal parsing is
                    // read as a 16-bit integer: "0" gives false, and "1" or "-5" gives true.
                    bool converted = false;
                    //Try to convert a bool
                    if (typeof(T) == typeof(Boolean))
                        try
                        {
                            m_val = (T)Convert.ChangeType((Int16.Parse(z_Value) == 0) ? false : true, typeof(T), null);
                            converted = true;
                        }
                        catch (Exception) { }
                    // If neither conversion worked, the error is logged and construction fails
                    // with ArgumentException.
                    if (!converted)
                    {
                        JalvadorLogger.WriteLine("z_Value was" + z_Value);
                        JalvadorLogger.WriteLine("Error setting up event data: Cannot covert {0} to {1}", z_Value, typeof(T).ToString());
                        throw new System.ArgumentException(string.Format("Error setting up event data: Cannot covert {0} to {1}", z_Value, typeof(T).ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Bound items read the property now and convert it with the stored culture. If that
        /// conversion throws FormatException, the error is logged and the stored value is returned,
        /// which for a property-bound item is default(T). Unbound items, including deferred ones
        /// not yet resolved, also return the stored value.
        /// </summary>
        public T getVal()
        {
            if (m_PropertyInfo != null)
            {
                try
                {
                    return (T)Convert.ChangeType(m_PropertyInfo.GetValue(m_Control, null), typeof(T), m_CultureInfo);
                }
                catch (System.FormatException)
                {
                    JalvadorLogger.WriteLine("Error converting event data: Cannot convert property {0} of {1} to {2}", m_PropertyInfo.Name, m_Control.GetType().Name, typeof(T).ToString());
                }
            }
            return m_val;
        }

        public string CompName { get { return m_ResolutionCompName; } }

        
        /// <summary>
        /// Binds a deferred reference by finding the named control and then looking up the
        /// property. A missing property is logged but still counts as resolved, which leaves getVal
        /// on the stored value. A missing control or an exception keeps the item pending, so a
        /// later call can retry. The result is true once nothing is pending.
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
                        m_PropertyInfo = m_Control.GetType().GetProperty(m_ResolutionPropName);
                        if (m_PropertyInfo == null)
                        {
                            JalvadorLogger.WriteLine("Property {0} of control {1}({2}) not found when setting up DataItem", m_ResolutionPropName, CompName, m_Control.GetType());
                        }
                        m_RequiresResolution = false;
                    }
                    catch (Exception e)
                    {
                        JalvadorLogger.WriteLine("Error {0} setting DataItem for property {1} of control {2}", e.Message, m_ResolutionPropName, m_Control.GetType());
                    }
                }
                else
                {
                    JalvadorLogger.WriteLine("Control {0} not found when setting TGDDataItem for {1}", CompName, m_ResolutionPropName);
                }
            }
            return !RequiresResolution;
        }

        public bool RequiresResolution
        {
            get { return m_RequiresResolution; }
        }

        public string Description()
        {
            // Reports the stored value's runtime type, or "null" when it holds none.
            return string.Format("TGDDataItem({0}), ComName={1}, PropName={2}", (m_val==null)?"null":m_val.GetType().ToString(), m_ResolutionCompName, m_ResolutionPropName);
        }
    }
}
