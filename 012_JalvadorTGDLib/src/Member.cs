/*
 * Holds what Property and Event share about one member of a component: its name, type name,
 * description, and the IsUsed and IsBrowsable flags. Load resets the text fields, then passes
 * attributes and child elements to the virtual ParseXmlAttribute and ParseXmlNode through
 * ReadXmlNode. Subclasses extend parsing by overriding these methods and falling back to the base
 * versions. Save mirrors the same split, writing attributes first and elements second. Setters
 * raise change notifications only when the value changes.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Xml;

namespace Jalvador.TGDLib
{
    public class Member : NotifyPropertyChangedBase
    {
        public const string s_KeyIsUsed = "IsUsed";
        public const string s_KeyIsBrowsable = "IsBrowsable";
        public const string s_KeyType = "Type";
        public const string s_KeyName = "Name";
        public const string s_KeyDescription = "Description";

        private bool _isUsed;
        private bool _isBrowsable;

        private string _name = string.Empty;
        private string _typeName = string.Empty;
        private string _description = string.Empty;

        public Member()
        {
        }
        /// <summary>
        /// Copies the fields directly, so no change notifications fire while the copy is built.
        /// </summary>
        public Member(Member source)
        {
            _name = source._name;
            _typeName = source._typeName;
            _isUsed = source._isUsed;
            _isBrowsable = source._isBrowsable;
            _description = source._description;
        }

        #region Properties
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (string.Compare(_name, value) != 0)
                {
                    _name = value;
                    NotifyPropertyChanged(s_KeyName);
                }
            }
        }
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (string.Compare(_description, value) != 0)
                {
                    _description = value;
                    NotifyPropertyChanged(s_KeyDescription);
                }
            }
        }
        public string TypeName
        {
            get
            {
                return _typeName;
            }
            set
            {
                if (string.Compare(_typeName, value) != 0)
                {
                    _typeName = value;
                    NotifyPropertyChanged("TypeName");
                }
            }
        }

        public bool IsUsed
        {
            get
            {
                return _isUsed;
            }
            set
            {
                if (value != _isUsed)
                {
                    _isUsed = value;
                    NotifyPropertyChanged(s_KeyIsUsed);
                }
            }
        }

        public bool IsBrowsable
        {
            get
            {
                return _isBrowsable;
            }
            set
            {
                if (value != _isBrowsable)
                {
                    _isBrowsable = value;
                    NotifyPropertyChanged(s_KeyIsBrowsable);
                }
            }
        }
        #endregion

        /// <summary>
        /// This is the same test Load uses to accept a member: both name and type must be
        /// non-empty.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(TypeName);
            }
        }

        #region Xml Parsing
        public virtual XmlNodeReadResult ParseXmlAttribute(string name, string value)
        {
            switch (name)
            {
                case s_KeyIsBrowsable:
                    // bool.Parse accepts "true" or "false" in any letter case, including what
                    // SaveAttributes writes, and throws FormatException for anything else.
                    IsBrowsable = bool.Parse(value);
                    return XmlNodeReadResult.Parsed;
                case s_KeyIsUsed:
                    IsUsed = bool.Parse(value);
                    return XmlNodeReadResult.Parsed;
                default:
                    return XmlNodeReadResult.Unknown;
            }
        }
        /// <summary>
        /// Consumes the element's text through ReadXmlNodeText and reports Parsed. An empty element
        /// yields null, which Load then rejects for Name or Type.
        /// </summary>
        public virtual XmlNodeReadResult ParseXmlNode(XmlReader reader)
        {
            switch (reader.Name)
            {
                case s_KeyName:
                    Name = reader.ReadXmlNodeText();
                    break;
                case s_KeyType:
                    TypeName = reader.ReadXmlNodeText();
                    break;
                case s_KeyDescription:
                    Description = reader.ReadXmlNodeText();
                    break;
                default:
                    return XmlNodeReadResult.Unknown;
            }
            return XmlNodeReadResult.Parsed;
        }

        /// <summary>
        /// IsUsed and IsBrowsable are not reset, so when an attribute is missing from the XML the
        /// instance keeps its earlier value. Returns false when the name or type ends up empty,
        /// after the element has been read through.
        /// </summary>
        public virtual bool Load(XmlReader reader)
        {
            // Reset to default configuration
            Name = string.Empty;
            TypeName = string.Empty;
            Description = string.Empty;
            // Load from Xml stream
            reader.ReadXmlNode(ParseXmlAttribute, ParseXmlNode);
            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(TypeName))
                return false;
            return true;
        }

        #endregion
        #region Serialization

        /// <summary>
        /// XmlWriter requires attributes before any element content, so subclasses override the two
        /// halves rather than Save itself.
        /// </summary>
        public virtual void Save(XmlWriter x)
        {
            SaveAttributes(x);
            SaveElements(x);
        }

        public virtual void SaveAttributes(XmlWriter x)
        {
            x.WriteAttributeString(s_KeyIsUsed, XmlConvert.ToString(IsUsed));
            x.WriteAttributeString(s_KeyIsBrowsable, XmlConvert.ToString(IsBrowsable));
        }

        public virtual void SaveElements(XmlWriter x)
        {
            // Type is written before Name, but parsing matches by element name, so the order does
            // not matter when reading.
            x.WriteElementString(s_KeyType, TypeName);
            x.WriteElementString(s_KeyName, Name);
            if (!string.IsNullOrEmpty(Description))
                x.WriteElementString(s_KeyDescription, Description);
        }

        /// <summary>
        /// This reduced form leaves out the attributes and the description.
        /// </summary>
        public virtual void SaveInTGM(XmlWriter x)
        {
            x.WriteElementString(s_KeyType, TypeName);
            x.WriteElementString(s_KeyName, Name);
        }
        #endregion
    }
}
