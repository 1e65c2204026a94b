/*
 * Describes an enum type by its full name, whether it carries FlagsAttribute, and its member
 * names. The description can be built from a live Type or read from XML, and written back.
 * Load(Type) fills it by reflection. Load(XmlReader) and Save form an XML round trip: the flags
 * and name go in attributes, and the names go in Values/Value child elements. EnumValues hands out
 * the live list, so changes a caller makes to it show in the next Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Reflection;

namespace Jalvador.TGDLib
{
    public class EnumTypeDescriptor
    {
        #region Constants

        /// <summary>
        /// These names are used by both Load(XmlReader) and Save, so the two sides stay compatible
        /// only while they agree on them.
        /// </summary>
        public const string s_KeyName = "Name";
        public const string s_KeyIsFlags = "IsFlags";
        public const string s_KeyValue = "Value";
        public const string s_KeyValues = "Values";
        public const string s_KeyEnumDescriptor = "EnumDescriptor";

        #endregion //Constants

        #region Data members

        string _enumTypeName = string.Empty;
        bool _isEnumFlags = false;
        List<string> _enumValues = new List<string>();

        #endregion //Data members

        public EnumTypeDescriptor(string enumTypeName)
        {
            _enumTypeName = enumTypeName;
        }

        public EnumTypeDescriptor(Type enumType)
        {
            _enumTypeName = enumType.FullName;
        }

        public string EnumTypeName
        {
            get
            {
                return _enumTypeName;
            }
        }

        public bool IsEnumFlags
        {
            get
            {
                return _isEnumFlags;
            }
            set
            {
                _isEnumFlags = value;
            }
        }

        public List<string> EnumValues
        {
            get
            {
                return _enumValues;
            }
        }

        public void Load(Type enumType)
        {
            // Only a type whose full name matches the name held by the descriptor is loaded. Any
            // other type leaves the descriptor untouched and raises no error.
            if (string.Compare(enumType.FullName, this.EnumTypeName) == 0)
            {
                // Cleared first so that a reload replaces the names rather than appending to them.
                _enumValues.Clear();
                var enumValues = Enum.GetNames(enumType);
                _enumValues.AddRange(enumValues.OfType<string>());

                //determine whether the enum type is marked as flags
                var isFlagsEnum = false;
                // Reads attribute metadata without constructing attribute instances. The type
                // counts as flags when any attribute's constructor is declared by FlagsAttribute.
                var customAttributesList = CustomAttributeData.GetCustomAttributes(enumType);
                if (customAttributesList.Count > 0)
                {
                    //iterate all custom attributes
                    foreach (var customAttributes in customAttributesList)
                    {
                        //check if custom attribute is flags attribute
                        if (customAttributes.Constructor.DeclaringType.Equals(typeof(FlagsAttribute)))
                        {
                            isFlagsEnum = true;
                        }
                    }
                }

                this._isEnumFlags = isFlagsEnum;
            }
        }

        /// <summary>
        /// Reads the Name and IsFlags attributes and the Values child. The value list is not
        /// cleared, so names read here are added after any names already held.
        /// </summary>
        public void Load(XmlReader reader)
        {
            reader.ReadXmlNode((n, v) =>
            {
                switch (n)
                {
                    case s_KeyName:
                        this._enumTypeName = v;
                        break;
                    case s_KeyIsFlags:
                        // bool.Parse accepts True or False in any letter case, so the lowercase
                        // text Save writes reads back. Any other text throws FormatException.
                        this._isEnumFlags = bool.Parse(v);
                        break;
                    default: return XmlNodeReadResult.Unknown;
                }
                return XmlNodeReadResult.Parsed;
            },
            (r) =>
            {
                switch (r.Name)
                {
                    case s_KeyValues:
                        ReadEnumValues(r);
                        break;
                    default: return XmlNodeReadResult.Unknown;
                }

                return XmlNodeReadResult.Parsed;
            });
        }

        private void ReadEnumValues(XmlReader reader)
        {
            reader.ReadXmlNode(
                null, 
                (r) =>
                {
                    switch (r.Name)
                    {
                        case s_KeyValue:
                            this._enumValues.Add(reader.ReadXmlNodeText());
                            break;
                        default: return XmlNodeReadResult.Unknown;
                    }
                    return XmlNodeReadResult.Parsed;
                });
        }

        /// <summary>
        /// Writes onto an element the caller has already opened. The attributes must come before
        /// WriteStartElement, because XmlWriter rejects attributes once child content has begun.
        /// </summary>
        public void Save(XmlWriter x)
        {
            x.WriteAttributeString(s_KeyIsFlags, XmlConvert.ToString(this.IsEnumFlags));
            x.WriteAttributeString(s_KeyName, this.EnumTypeName);

            x.WriteStartElement(s_KeyValues);
            foreach (var value in this.EnumValues)
            {
                x.WriteElementString(s_KeyValue, value);
            }
            x.WriteEndElement();
        }
    }
}
