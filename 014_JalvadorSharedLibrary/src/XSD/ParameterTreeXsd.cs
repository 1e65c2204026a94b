/*
 * Models a named tree of categories whose leaves refer to device parameters by group, number and
 * index, as serialized in the triomotion:deviceparams:tree namespace. deviceParamTree_t reads a
 * tree from a file and can append a top-level entry built from a set of device parameters. Each
 * node exposes its name and children through ICategory. Parameter references compare by value, so
 * two references to the same group, number and index are equal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD {

	#region deviceParamTree XMl interface
	//======================================================================
	// deviceParameterTree XMl interface.
	//======================================================================

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:deviceparams:tree")]
	public class deviceParamRef_t {
		/// <summary>
		/// group and index start at 0, matching their DefaultValue, so they are omitted from the
		/// XML when 0; number has no default and is always written.
		/// </summary>
		public deviceParamRef_t() {
			this.group = ((uint)(0));
			this.index = ((uint)(0));
		}

		[System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
		public uint group { get; set; }

		public uint number { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
		public uint index { get; set; }

		public override int GetHashCode() 
		{
			// XOR of the three fields, and a uint hashes to its own value. Group 1, number 2,
			// index 0 gives 3, as does group 2, number 1, so Equals settles such collisions. The
			// fields are settable, so changing one after the object is used as a hash key leaves
			// it filed under the old hash.
			return group.GetHashCode() ^ number.GetHashCode() ^ index.GetHashCode();
		}

		public override bool Equals(object obj) {
			// Requires an exact type match, so an instance of a derived type never equals a base
			// instance.
			if (obj == null || GetType() != obj.GetType()) 
			{
				return false;
			}

			var p = obj as deviceParamRef_t; // safe because of the GetType check
			return (number == p.number) && (group == p.group) && (index == p.index);
		}
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:deviceparams:tree")]
	public class deviceParamTreeNode_t : ICategory {
		[System.Xml.Serialization.XmlArrayItemAttribute("param", IsNullable=false)]
		public deviceParamRef_t[] @params { get; set; }

		[System.Xml.Serialization.XmlArrayItemAttribute("entry", IsNullable=false)]
		public deviceParamTreeNode_t[] entries { get; set; }

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string name { get; set; }

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool isDefault { get; set; }

		string ICategory.Name {  get {  return name;} }
		/// <summary>
		/// Returns the raw array, so SubCategories is null for a node with no entries element.
		/// </summary>
		IEnumerable<ICategory> ICategory.SubCategories { get { return entries; } }
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:deviceparams:tree")]
	[System.Xml.Serialization.XmlRootAttribute("deviceParamTree", Namespace="triomotion:deviceparams:tree", IsNullable=false)]
	public class deviceParamTree_t {

		[System.Xml.Serialization.XmlArrayItemAttribute("entry", IsNullable=false)]
		public deviceParamTreeNode_t[] entries { get; set; }

		public static void Read(string fileName, out deviceParamTree_t driveParamTree) {
			// Passes the file and the resource name of the embedded tree schema to the shared
			// deserializer; the result comes back through driveParamTree.
			ParameterRepository.DeserializeFromXMLFile(fileName, "Jalvador.SharedLibrary.XMLData.RefSchemas.DeviceParamTree.xsd", out driveParamTree);
		}

		public void AddNewEntry(string entryName, IEnumerable<deviceParameter_t> driveParameters) {
			// The new node has no children and copies only group, number and index from each
			// parameter. driveParameters must not be null, since Select throws on null.
			var newDefault = new deviceParamTreeNode_t { name = entryName, isDefault = true, entries = null, 
				@params = driveParameters.Select(dp => new deviceParamRef_t {group = dp.group, number = dp.number, index = dp.index}).ToArray()};
			// The array is rebuilt one element longer with the new node placed last, so 3 entries
			// become 4 with the new one at index 3. A null or empty array is replaced by a
			// one-element array.
			if (entries != null && entries.Length > 0) {
				var oldEntries = this.entries;
				var n = oldEntries.Length;
				this.entries = new deviceParamTreeNode_t[n + 1];
				Array.Copy(oldEntries, this.entries, n);
				this.entries[n] = newDefault;
			}
			else
				this.entries = new[] { newDefault };
		}
	}

	#endregion
}
