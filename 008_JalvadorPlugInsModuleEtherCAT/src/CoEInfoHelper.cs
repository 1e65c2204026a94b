/*
 * Declares the XmlSerializer classes for a CoE info XML document in the belladex coeinfo
 * namespace. The root holds a list of object descriptions (index, subindex, data type, access,
 * name) and a list of named categories, and each category refers to objects only by index and
 * subindex. Object_t converts implicitly from ObjectInfo_t, so a described object can be stored in
 * a category without copying its other fields. All three element classes use value equality, and
 * their == and != operators route through Object.Equals, so comparing two nulls or a null with an
 * instance never calls an instance Equals.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /* CoEInfo hierarchy */

    [XmlRoot("CoEInfo", Namespace = "belladex:device:ethercat:coeinfo")]
    public class CoEInfo_t
    {
        /// <summary>
        /// XmlArrayItem gives a wrapper element named after the property, so the XML reads
        /// &lt;ObjectInfos&gt;&lt;ObjectInfo .../&gt;&lt;/ObjectInfos&gt;; Categories below works
        /// the same way.
        /// </summary>
        [XmlArrayItem("ObjectInfo")]
        public ObjectInfo_t[] ObjectInfos { get; set; }

        [XmlArrayItem("Category")]
        public Category_t[] Categories { get; set; }
    }

    [XmlType(Namespace = "belladex:device:ethercat:coeinfo")]
    [DebuggerDisplay("I={Index}, SI={SubIndex}, DT={DataType}, A={Access}, N={Name}")]
    public class ObjectInfo_t : IEquatable<ObjectInfo_t>
    {
        [XmlAttribute]
        public uint Index { get; set; }

        /// <summary>
        /// XmlSerializer leaves the attribute out when SubIndex is 0, and a missing attribute reads
        /// back as 0, so index-only objects round-trip without it.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(uint), "0")]
        public uint SubIndex { get; set; }

        [XmlAttribute]
        public int DataType { get; set; }

        [XmlAttribute]
        [DefaultValue(0)]
        public int Access { get; set; }

        /// <summary>
        /// Under XmlSerializer's Specified pattern, a false value here stops Access from being
        /// written; Equals and GetHashCode also count this flag.
        /// </summary>
        [XmlIgnore]
        public bool AccessSpecified { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Two instances are equal only when all six properties match, AccessSpecified included.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(object.ReferenceEquals(this, obj))
                return true;

            ObjectInfo_t temp = obj as ObjectInfo_t;
            // The overloaded == calls Object.Equals(temp, null), which returns false for a
            // non-null temp without calling back into this method, so there is no recursion.
            if (temp == default(ObjectInfo_t))
                return false;

            return Index == temp.Index &&
                SubIndex == temp.SubIndex &&
                DataType == temp.DataType &&
                Access == temp.Access &&
                AccessSpecified == temp.AccessSpecified &&
                Name == temp.Name;
        }

        /// <summary>
        /// Uses the same fields as Equals, so equal objects hash alike. XOR cancels matching
        /// values, though: Index 0x10 with SubIndex 0x10 contributes 0, the same as Index 0 with
        /// SubIndex 0.
        /// </summary>
        public override int GetHashCode()
        {
            return Index.GetHashCode() ^ SubIndex.GetHashCode() ^ DataType.GetHashCode() ^ Access.GetHashCode() ^ AccessSpecified.GetHashCode() ^ (Name == null ? 0 : Name.GetHashCode());
        }

        public static bool operator ==(ObjectInfo_t left, ObjectInfo_t right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(ObjectInfo_t left, ObjectInfo_t right)
        {
            return !Object.Equals(left, right);
        }

        #region Implementation of IEquatable<ObjectInfo_t>

        bool IEquatable<ObjectInfo_t>.Equals(ObjectInfo_t other)
        {
            return Equals(other);
        }
        #endregion
    }

    /// <summary>
    /// A named, selectable group of object references, exposed through ICategory.
    /// </summary>
    [XmlType(Namespace = "belladex:device:ethercat:coeinfo")]
    [DebuggerDisplay("N={Name}, OC={Objects.Length}")]
    public class Category_t : ICategory, IEquatable<Category_t>
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// IsSelected is left out of Equals and GetHashCode, so a selected category and an
        /// unselected copy compare equal.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsSelected { get; set; }

        [XmlArrayItem("Object")]
        public Object_t[] Objects { get; set; }

        /// <summary>
        /// Categories are flat. The getter returns null, not an empty sequence, so ICategory
        /// callers must check for null before they enumerate.
        /// </summary>
        [XmlIgnore]
        public System.Collections.Generic.IEnumerable<ICategory> SubCategories
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same Objects array. Replacing an
        /// element in one is visible through the other.
        /// </summary>
        public Category_t Clone()
        {
            return (Category_t)this.MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            if(object.ReferenceEquals(this, obj))
                return true;
            Category_t temp = obj as Category_t;
            if(temp == default(Category_t))
                return false;

            // Two null arrays are equal. Otherwise SequenceEqual matches element by element in
            // order through Object_t's value equality, so [A,B] and [B,A] differ.
            return Name == temp.Name &&
                ((Objects == null && temp.Objects == null) ||
                  (Objects != null && temp.Objects != null && Objects.SequenceEqual(temp.Objects)));
        }

        public override int GetHashCode()
        {
            // Null elements are skipped. XOR ignores order, which is consistent with the
            // order-sensitive Equals, because equal sequences still hash alike.
            return (Name == null ? 0 : Name.GetHashCode()) ^ 
                (Objects == null || Objects.Length == 0 ? 0 : Objects.Aggregate(0, (s, o) => o == null ? s : s ^ o.GetHashCode()));
        }

        public static bool operator ==(Category_t left, Category_t right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(Category_t left, Category_t right)
        {
            return !Object.Equals(left, right);
        }

        #region Implementation of IEquatable<Category_t>

        bool IEquatable<Category_t>.Equals(Category_t other)
        {
            return Equals(other);
        }
        #endregion
    }

    [XmlType(Namespace = "belladex:device:ethercat:coeinfo")]
    [DebuggerDisplay("I={Index}, SI={SubIndex}")]
    public class Object_t : IEquatable<Object_t>
    {
        [XmlAttribute]
        public uint Index { get; set; }

        [XmlAttribute]
        [DefaultValue(typeof(uint), "0")]
        public uint SubIndex { get; set; }

        public Object_t()
        {
        }

        /// <summary>
        /// The optional subIndex mirrors the XML default, so new Object_t(0x1000) refers to
        /// subindex 0.
        /// </summary>
        public Object_t(uint index, uint subIndex = 0)
        {
            Index = index;
            SubIndex = subIndex;
        }

        /// <summary>
        /// Keeps only Index and SubIndex, dropping type, access and name. A null ObjectInfo_t
        /// throws NullReferenceException here.
        /// </summary>
        public static implicit operator Object_t(ObjectInfo_t objectInfo)
        {
            return new Object_t(objectInfo.Index, objectInfo.SubIndex);
        }

        public override bool Equals(object obj)
        {
            if(object.ReferenceEquals(this, obj))
                return true;
            Object_t temp = obj as Object_t;
            if(temp == default(Object_t))
                return false;

            return Index == temp.Index &&
                SubIndex == temp.SubIndex;
        }

        public override int GetHashCode()
        {
            return Index.GetHashCode() ^ SubIndex.GetHashCode();
        }

        public static bool operator ==(Object_t left, Object_t right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(Object_t left, Object_t right)
        {
            return !object.Equals(left, right);
        }

        #region Implementation of IEquatable<Object_t>

        bool IEquatable<Object_t>.Equals(Object_t other)
        {
            return Equals(other);
        }
        #endregion

        public override string ToString()
        {
            // Index is printed as at least four uppercase hex digits and SubIndex in decimal, so
            // Index 0x6040 with SubIndex 2 gives "$6040:2".
            return string.Format("${0:X4}:{1}", Index, SubIndex);
        }
    }
}
