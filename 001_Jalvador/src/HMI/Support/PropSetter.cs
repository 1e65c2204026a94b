/*
 * Pairs a reflected property with a value so the same assignment can be replayed onto any control
 * through ApplyTo.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace Jalvador.HMI.Support
{
    public class PropSetter
    {
        PropertyInfo _propInfo;

        public PropSetter(PropertyInfo propInfo, object val)
        {
            this.Value = val;
            this._propInfo = propInfo;
        }

        public void ApplyTo(Control control)
        {
            // The null index argument means a non-indexed property. Reflection throws if the
            // value's type does not fit the property.
            this._propInfo.SetValue(control, this.Value, null);
        }

        public override string ToString()
        {
            return String.Format("{0} {1}", this._propInfo.Name, (Value != null ? Value.ToString() : "null"));
        }

        public string PropName
        {
            get
            {
                return this._propInfo.Name;
            }
        }

        public PropertyInfo PropInfo
        {
            get
            {
                return _propInfo;
            }
        }

        public object Value;
    }
}
