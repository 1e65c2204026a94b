/*
 * Describes a device and its parameters as classes that XmlSerializer maps to and from the
 * triomotion:driveparams:unified namespace, with driveData_t adding drive-only settings to
 * deviceData_t. The value classes each hold a typed default and a permitted range. Each also gives
 * printable forms of both and an IsValidValue check that parses user text and tests it against the
 * range or the enum list. Numeric ranges start at the full span of their type, so an instance read
 * from XML without min or max accepts anything the type can hold. Range text is built on first
 * read and then kept.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD
{
	#region device data

	/// <summary>
	/// Serialized under the root element deviceData; the subclass below reuses every member under a
	/// driveData root.
	/// </summary>
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	[System.Xml.Serialization.XmlRootAttribute("deviceData", Namespace = "triomotion:driveparams:unified", IsNullable = false)]
	public class deviceData_t
	{
		/// <summary>
		/// Setting TypeNumber to 0 matches its DefaultValue, so a new object serializes without a
		/// TypeNumber element.
		/// </summary>
		public deviceData_t()
		{
			this.TypeNumber = 0;
		}

		public string Name { get; set; }

		public string manufacturer { get; set; }

		public string model { get; set; }

		public string series { get; set; }

		public images_t images { get; set; }

		public driveType_t Type { get; set; }

		[System.ComponentModel.DefaultValueAttribute(0)]
		public int TypeNumber { get; set; }

		/// <summary>
		/// Written as a parameters element wrapping one parameter element per array item.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItemAttribute("parameter", IsNullable = false)]
		public deviceParameter_t[] parameters { get; set; }

		public geometry_t geometry { get; set; }
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	[System.Xml.Serialization.XmlRootAttribute("driveData", Namespace = "triomotion:driveparams:unified", IsNullable = false)]
	public class driveData_t : deviceData_t
	{
		public driveData_t()
		{
			this.TypeNumber = 0;
		}

		public driveOperatingModes_t operatingModes { get; set; }

		public driveChecks_t driveChecks { get; set; }

		public bool extendedComms { get; set; }

		/// <summary>
		/// XmlSerializer writes extendedComms only when this flag is true and sets the flag on read
		/// when the element is present. A false extendedComms with this flag false means the
		/// element was absent, not that it said false.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute]
		public bool extendedCommsSpecified { get; set; }

		/// <summary>
		/// Left out of the XML when it is 0, which is also its starting value.
		/// </summary>
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int atOffset { get; set; }
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class images_t
	{
		public imageData_t image { get; set; }
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class imageData_t
	{
		public imageSize_t size { get; set; }

		public imageActualSize_t actualSize { get; set; }

		public string fileName { get; set; }

		public string location { get; set; }

		public intPoint_t inPoint { get; set; }

		public intPoint_t outPoint { get; set; }
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class imageActualSize_t
	{
		public uint h { get; set; }

		public uint v { get; set; }
	}

	#endregion

	#region values

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class enumList_t : valueInfo_i
	{
		/// <summary>
		/// Caches for the two text properties below. Null means not yet computed; an empty result
		/// is stored as an empty string, so it is not rebuilt on the next read.
		/// </summary>
		private string _defaultAsString;
		private string _rangeAsString;

		/// <summary>
		/// Entries appear as repeated enum elements directly under the parent, with no wrapper
		/// element.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("enum")]
		public enumEntry_t[] @enum { get; set; }

		[System.Xml.Serialization.XmlIgnoreAttribute]
		public string defaultAsString
		{
			get
			{
				if (_defaultAsString == null)
				{
					var enums = this.@enum;
					// The first entry flagged default wins. For entries 1, 2 (default), 5 the text
					// is 2; with none flagged, or no entries at all, it is empty.
					var def = enums == null ? null : enums.FirstOrDefault(e => e.@default);
					_defaultAsString = def == null ? string.Empty : def.value.ToString();
				}
				return _defaultAsString;
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute]
		public string rangeAsString
		{
			get
			{
				if (_rangeAsString == null)
				{
					// Joins every value with a comma and a space, so entries 1, 2, 5 give "1, 2,
					// 5"; a null or empty list gives an empty string.
					var range = new StringBuilder();
					bool nonfirst = false;
					if (this.@enum != null)
					foreach (var e in this.@enum)
					{
						if (nonfirst)
							range.Append(", ");
						nonfirst = true;
						range.Append(e.value);
					}
					_rangeAsString = range.ToString();
				}
				return _rangeAsString;
			}
		}

		public bool IsValidValue(string value)
		{
			int iValue;
			var enums = this.@enum;
			// Accepts only text that parses as an int equal to some entry's value, and names are
			// not matched. For entries 1 and 2, the text 2 passes while 3 or an entry's name
			// fails. A null list rejects everything.
			return enums != null && !string.IsNullOrWhiteSpace(value)
				&& int.TryParse(value, out iValue) && enums.Any(e => e.value == iValue);
		}
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class enumEntry_t
	{
		public enumEntry_t()
		{
			this.@default = false;
		}

		public int value { get; set; }

		public string name { get; set; }

		public string description { get; set; }

		/// <summary>
		/// Written as an attribute and left out when false.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool @default { get; set; }
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class stringListValue_t {

		public stringListValue_t()
		{
			this.@default = false;
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool @default { get; set; }

		/// <summary>
		/// The string is the element's text content rather than a child element.
		/// </summary>
		[System.Xml.Serialization.XmlTextAttribute()]
		public string Value { get; set; }
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class stringList_t
	{
		public stringListValue_t value { get; set; }
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class intListValue_t
	{
		public intListValue_t()
		{
			this.@default = false;
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool @default { get; set; }

		/// <summary>
		/// Held as a string but written as xs:integer text, so its content is not bounded by the
		/// range of int.
		/// </summary>
		[System.Xml.Serialization.XmlTextAttribute(DataType = "integer")]
		public string Value { get; set; }
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class intList_t
	{
		public intListValue_t value { get; set; }
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class stringValue_t
	{
		public stringValue_t()
		{
			this.minLength = 0;
			// maxLength starts at 16, matching its DefaultValue, so the element is omitted at that
			// length.
			this.maxLength = ((uint)(16));
		}

		[System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
		public uint minLength { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(uint), "16")]
		public uint maxLength { get; set; }

		public string @default { get; set; }
	}

	/// <summary>
	/// The numeric value classes from here on share one shape and differ only in the integer type
	/// they parse and bound.
	/// </summary>
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class ulongValue_t : valueInfo_i, valueRange_i<ulong>
	{
		/// <summary>
		/// Filled on the first read of rangeAsString; later changes to min or max do not alter it.
		/// </summary>
		private string _rangeAsString;

		public ulongValue_t()
		{
			this.min = ((ulong)(0));
			// This is ulong.MaxValue, so with no max in the XML the range reaches the top of the
			// type.
			this.max = ((ulong)(18446744073709551615));
			this.@default = ((ulong)(0));
		}

		[System.ComponentModel.DefaultValueAttribute(typeof(ulong), "0")]
		public ulong min { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(ulong), "18446744073709551615")]
		public ulong max { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(ulong), "0")]
		public ulong @default { get; set; }

		public string defaultAsString
		{
			get
			{
				return this.@default.ToString();
			}
		}

		public string rangeAsString
		{
			get
			{
				if (_rangeAsString == null)
				{
					// An untouched instance gives 0..18446744073709551615.
					_rangeAsString = string.Format("{0}..{1}", this.min, this.max);
				}

				return _rangeAsString;
			}
		}

		public bool IsValidValue(string value)
		{
			ulong _value;
			// Blank or null text is rejected first, and parsing runs before the range test. Text
			// outside the type, such as a negative number for this unsigned type, fails in
			// TryParse rather than wrapping. With min 10 and max 20, 15 passes and 21 fails; both
			// bounds are inclusive.
			return !string.IsNullOrWhiteSpace(value) && ulong.TryParse(value, out _value) && (_value >= this.min && _value <= this.max);
		}
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class longValue_t : valueInfo_i, valueRange_i<long>
	{
		private string _rangeAsString;

		public longValue_t()
		{
			// Both bounds start at the ends of long, so only parseability limits values until the
			// XML supplies bounds.
			this.min = long.MinValue;
			this.max = long.MaxValue;
			this.@default = ((long)(0));
		}

		[System.ComponentModel.DefaultValueAttribute(-9223372036854775808)]
		public long min { get; set; }

		[System.ComponentModel.DefaultValueAttribute(9223372036854775807)]
		public long max { get; set; }

		[System.ComponentModel.DefaultValueAttribute((long)0)]
		public long @default { get; set; }

		public string defaultAsString
		{
			get
			{
				return this.@default.ToString();
			}
		}

		public string rangeAsString
		{
			get
			{
				if (_rangeAsString == null)
				{
					_rangeAsString = string.Format("{0}..{1}", this.min, this.max);
				}

				return _rangeAsString;
			}
		}
		public bool IsValidValue(string value)
		{
			long _value;
			// TryParse here uses the current culture and allows a leading sign and surrounding
			// spaces, so " -5 " parses as -5 before the bounds are checked.
			return !string.IsNullOrWhiteSpace(value) && long.TryParse(value, out _value) && (_value >= this.min && _value <= this.max);
		}
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class uintValue_t : valueInfo_i, valueRange_i<uint>
	{
		private string _rangeAsString;

		public uintValue_t()
		{
			this.min = ((uint)(0));
			this.max = ((uint)(4294967295));
			this.@default = ((uint)(0));
		}

		[System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
		public uint min { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(uint), "4294967295")]
		public uint max { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
		public uint @default { get; set; }

		public string defaultAsString
		{
			get
			{
				return this.@default.ToString();
			}
		}

		public string rangeAsString
		{
			get
			{
				if (_rangeAsString == null)
				{
					_rangeAsString = string.Format("{0}..{1}", this.min, this.max);
				}

				return _rangeAsString;
			}
		}
		public bool IsValidValue(string value)
		{
			uint _value;
			// Text such as 4294967296 overflows uint, so TryParse returns false before any bound
			// is compared.
			return !string.IsNullOrWhiteSpace(value) && uint.TryParse(value, out _value) && (_value >= this.min && _value <= this.max);
		}
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class intValue_t : valueInfo_i, valueRange_i<int>
	{
		private string _rangeAsString;

		public intValue_t()
		{
			this.min = int.MinValue;
			this.max = int.MaxValue;
			this.@default = ((int)(0));
		}

		[System.ComponentModel.DefaultValueAttribute(-2147483648)]
		public int min { get; set; }

		[System.ComponentModel.DefaultValueAttribute(2147483647)]
		public int max { get; set; }

		[System.ComponentModel.DefaultValueAttribute(0)]
		public int @default { get; set; }

		public string defaultAsString
		{
			get
			{
				return this.@default.ToString();
			}
		}

		public string rangeAsString
		{
			get
			{
				if (_rangeAsString == null)
				{
					_rangeAsString = string.Format("{0}..{1}", this.min, this.max);
				}

				return _rangeAsString;
			}
		}
		public bool IsValidValue(string value)
		{
			int _value;
			// With min -10 and max 10, both -10 and 10 pass, since both comparisons are inclusive.
			return !string.IsNullOrWhiteSpace(value) && int.TryParse(value, out _value) && (_value >= this.min && _value <= this.max);
		}
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class ushortValue_t : valueInfo_i, valueRange_i<ushort>
	{
		private string _rangeAsString;

		public ushortValue_t()
		{
			this.min = ((ushort)(0));
			this.max = ((ushort)(65535));
			this.@default = ((ushort)(0));
		}

		[System.ComponentModel.DefaultValueAttribute(typeof(ushort), "0")]
		public ushort min { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(ushort), "65535")]
		public ushort max { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(ushort), "0")]
		public ushort @default { get; set; }

		public string defaultAsString
		{
			get
			{
				return this.@default.ToString();
			}
		}

		public string rangeAsString
		{
			get
			{
				if (_rangeAsString == null)
				{
					_rangeAsString = string.Format("{0}..{1}", this.min, this.max);
				}

				return _rangeAsString;
			}
		}
		public bool IsValidValue(string value)
		{
			ushort _value;
			// With min 0 and max 1000, 1001 fails the bound check, while 70000 already fails to
			// parse as a ushort.
			return !string.IsNullOrWhiteSpace(value) && ushort.TryParse(value, out _value) && (_value >= this.min && _value <= this.max);
		}
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class shortValue_t : valueInfo_i, valueRange_i<short>
	{
		private string _rangeAsString;

		public shortValue_t()
		{
			this.min = ((short)(-32768));
			this.max = ((short)(32767));
			this.@default = ((short)(0));
		}

		[System.ComponentModel.DefaultValueAttribute(typeof(short), "-32768")]
		public short min { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(short), "32767")]
		public short max { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(short), "0")]
		public short @default { get; set; }

		public string defaultAsString
		{
			get
			{
				return this.@default.ToString();
			}
		}

		public string rangeAsString
		{
			get
			{
				if (_rangeAsString == null)
				{
					_rangeAsString = string.Format("{0}..{1}", this.min, this.max);
				}

				return _rangeAsString;
			}
		}

		public bool IsValidValue(string value)
		{
			short _value;
			// Values past -32768..32767 fail in TryParse; tighter limits come only from min and
			// max.
			return !string.IsNullOrWhiteSpace(value) && short.TryParse(value, out _value) && (_value >= this.min && _value <= this.max);
		}
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class byteValue_t : valueInfo_i, valueRange_i<byte>
	{
		private string _rangeAsString;

		public byteValue_t()
		{
			this.min = ((byte)(0));
			this.max = ((byte)(255));
			this.@default = ((byte)(0));
		}

		[System.ComponentModel.DefaultValueAttribute(typeof(byte), "0")]
		public byte min { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(byte), "255")]
		public byte max { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(byte), "0")]
		public byte @default { get; set; }

		public string defaultAsString
		{
			get
			{
				return this.@default.ToString();
			}
		}

		public string rangeAsString
		{
			get
			{
				if (_rangeAsString == null)
				{
					_rangeAsString = string.Format("{0}..{1}", this.min, this.max);
				}

				return _rangeAsString;
			}
		}
		public bool IsValidValue(string value)
		{
			byte _value;
			// Text 256 or -1 cannot parse as a byte, so it fails whatever min and max are.
			return !string.IsNullOrWhiteSpace(value) && byte.TryParse(value, out _value) && (_value >= this.min && _value <= this.max);
		}
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "triomotion:driveparams:unified")]
	public class sbyteValue_t : valueInfo_i, valueRange_i<sbyte>
	{
		private string _rangeAsString;

		public sbyteValue_t()
		{
			this.min = ((sbyte)(-128));
			this.max = ((sbyte)(127));
			this.@default = ((sbyte)(0));
		}

		[System.ComponentModel.DefaultValueAttribute(typeof(sbyte), "-128")]
		public sbyte min { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(sbyte), "127")]
		public sbyte max { get; set; }

		[System.ComponentModel.DefaultValueAttribute(typeof(sbyte), "0")]
		public sbyte @default { get; set; }

		public string defaultAsString
		{
			get
			{
				return this.@default.ToString();
			}
		}

		public string rangeAsString
		{
			get
			{
				if (_rangeAsString == null)
				{
					_rangeAsString = string.Format("{0}..{1}", this.min, this.max);
				}

				return _rangeAsString;
			}
		}

		public bool IsValidValue(string value)
		{
			sbyte _value;
			// Under the starting range -128..127, any text that parses as an sbyte passes.
			return !string.IsNullOrWhiteSpace(value) && sbyte.TryParse(value, out _value) && (_value >= this.min && _value <= this.max);
		}
	}
	#endregion
}
