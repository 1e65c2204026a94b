/*
 * Adds binding and default data to a component member: a default value, whether it is bindable,
 * the binding mode, the default write event, and an optional enum descriptor. It plugs into
 * Member's parsing and saving by overriding the attribute, element and TGM hooks, handling its own
 * keys and passing the rest to the base class. Binding mode and write event are written only when
 * they differ from their initial values, ReadOnly and "LostFocus".
 */
using System;
using System.Xml;

namespace Jalvador.TGDLib
{
    public class Property : Member
    {
        public const string s_KeyDefaultValue       = "DefaultValue";
        public const string s_KeyIsBindable         = "IsBindable";
        public const string s_KeyBindingMode        = "BindingMode";
        public const string s_KeyDefaultWriteEvent  = "DefaultWriteEvent";
    
        protected string            _defaultValue       = string.Empty;
        protected bool              _isBindable         = false;
        /// <summary>
        /// The initial values double as the file defaults. SaveAttributes omits them, so a newly
        /// created Property read from a file without those attributes gets them back.
        /// </summary>
        protected HMIBindingMode    _bindingMode        = HMIBindingMode.ReadOnly;
        protected string            _defaultWriteEvent  = "LostFocus"; // Defaults to "LostFocus"
        
        public string DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                if ( _defaultValue != value )
                {
                    _defaultValue = value;
                    NotifyPropertyChanged(s_KeyDefaultValue);
                }
            }
        }

        public bool IsBindable
        {
            get { return _isBindable; }
            set 
            { 
                if ( _isBindable != value )
                {
                    _isBindable = value;
                    NotifyPropertyChanged(s_KeyIsBindable);
                }
            }
        }
    
        public HMIBindingMode    BindingMode
        {
            get { return _bindingMode; }
            set 
            { 
                if ( _bindingMode != value )
                {
                    _bindingMode = value;
                    NotifyPropertyChanged(s_KeyBindingMode);
                }
            }
        }

        public string DefaultWriteEvent
        {
            get{ return _defaultWriteEvent; }
            set
            {
                if ( _defaultWriteEvent != value )
                {
                    _defaultWriteEvent = value;
                    NotifyPropertyChanged(s_KeyDefaultWriteEvent);
                }
            }
        }
        public Property()
        {
        }
        /// <summary>
        /// Copies the base fields and the binding settings but not EnumDescriptor, so the copy's
        /// IsEnumType is false until a descriptor is assigned.
        /// </summary>
        public Property(Property src)
            :base(src)
        {
            _defaultValue = src.DefaultValue;
            _isBindable = src.IsBindable;
            _bindingMode = src.BindingMode;
            _defaultWriteEvent = src.DefaultWriteEvent;
        }

        public bool IsEnumType
        {
            get{ return _enumDescriptor != null; }
        }

        /// <summary>
        /// Component sets this while reflecting or in UpdatePropertyTypes; it is never read from or
        /// written to XML.
        /// </summary>
        EnumTypeDescriptor _enumDescriptor = null;

        public EnumTypeDescriptor EnumDescriptor
        {
            get{ return _enumDescriptor ; }
            set{ _enumDescriptor = value; }
        }
        #region Xml Parsing

        public override XmlNodeReadResult ParseXmlAttribute(string name, string value)
        {
            switch (name)
            {
                case s_KeyIsBindable:
                    IsBindable = bool.Parse(value);
                    break;
                case s_KeyBindingMode:
                    // Enum.Parse needs an exact HMIBindingMode member name and throws on anything
                    // else.
                    BindingMode = (HMIBindingMode)Enum.Parse(typeof(HMIBindingMode), value);
                    break;
                case s_KeyDefaultWriteEvent:
                    DefaultWriteEvent = value;
                    break;
                default:
                    return base.ParseXmlAttribute(name, value);
            }
            return XmlNodeReadResult.Parsed;
        }

        public override XmlNodeReadResult ParseXmlNode(XmlReader reader)
        {
            XmlNodeReadResult res = base.ParseXmlNode(reader);
            // DefaultValue is tried only after the base rejects the element, and its name is
            // matched case-insensitively.
            if (res == XmlNodeReadResult.Unknown && string.Compare(reader.Name,s_KeyDefaultValue, true) == 0)
            {
                DefaultValue = reader.ReadXmlNodeText();
                res = XmlNodeReadResult.Parsed;
            }
            return res;
        }

        #endregion
        #region Serialization
        public override void SaveAttributes(XmlWriter x)
        {
            base.SaveAttributes(x);
            x.WriteAttributeString(s_KeyIsBindable, XmlConvert.ToString(IsBindable));
            if (BindingMode != HMIBindingMode.ReadOnly)
                x.WriteAttributeString(s_KeyBindingMode, BindingMode.ToString());
            if (DefaultWriteEvent != "LostFocus")
                x.WriteAttributeString(s_KeyDefaultWriteEvent, DefaultWriteEvent);
        }

        public override void SaveElements(XmlWriter x)
        {
            base.SaveElements(x);
            if (!string.IsNullOrEmpty(DefaultValue))
                x.WriteElementString(s_KeyDefaultValue, DefaultValue);
        }

        public override void SaveInTGM(XmlWriter x)
        {
            base.SaveInTGM(x);
            if (!string.IsNullOrEmpty(DefaultValue))
                x.WriteElementString(s_KeyDefaultValue, DefaultValue);
        }

        #endregion

        /// <summary>
        /// Returns the text after the last dot. For example, "System.Drawing.Color" gives "Color",
        /// a name without dots comes back unchanged, and null or empty input is returned as is.
        /// </summary>
        public static string ShortTypeName(string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;
            string result = str;
            int index = result.LastIndexOf('.');
            if (index >= 0)
                result = result.Substring(index + 1);

            return result;
        }
    }
}
