using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Describes the format and layout of a set of <see cref="ParameterItem"/> items.
    /// </summary>
    [XmlRoot(Namespace = "belladex:axisparameterslayout")]
    // Does not inherit ParameterCollection because it serializes the <Groups/> element, not <ParameterCollection/>
    [Serializable]
    public class AxisParametersLayout
    {
        /// <summary>
        /// Defines the format of a <see cref="ParameterItem"/> for presentation
        /// </summary>
        [Serializable]
        public enum DisplayAs
        {
            /// <summary>
            /// The member names are stored as the DisplayAs attribute text. Renaming a member
            /// breaks existing layout files.
            /// </summary>
            Double,
            Int,
            Uint,
            String,
            Bool
        }

        /// <summary>
        /// A presentation group within the <see cref="AxisParametersLayout"/>
        /// </summary>
        [Serializable]
        public class Group
        {
            /// <summary>
            /// Written as a Params element that wraps the Param items. Null entries are not
            /// allowed.
            /// </summary>
            [XmlArrayItem("Param", IsNullable = false)]
            public Param[] Params { get; set; }

            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute]
            [DefaultValue(true)]
            public bool ShowTitle { get; set; }

            [XmlAttribute]
            [DefaultValue(true)]
            public bool IsVisible { get; set; }

            [XmlAttribute]
            [DefaultValue(true)]
            public bool IsEnabled { get; set; }

            [XmlAttribute]
            [DefaultValue(true)]
            public bool IsExpanded { get; set; }

            /// <summary>
            /// Must agree with the DefaultValue(true) attributes. Attributes equal to true are
            /// omitted when writing, so an attribute missing on read has to come back true from
            /// here.
            /// </summary>
            public Group() {
                this.ShowTitle = true;
                this.IsVisible = this.IsEnabled = this.IsExpanded = true;
            }
        }

        /// <summary>
        /// A parameter within a <see cref="AxisParametersLayout"/> group
        /// </summary>
        [Serializable]
        public class Param
        {
            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute]
            [DefaultValue(DisplayAs.Double)]
            public DisplayAs DisplayAs { get; set; }

            [XmlAttribute]
            [DefaultValue(false)]
            public bool IsReadOnly { get; set; }

            [XmlAttribute]
            [DefaultValue(true)]
            public bool IsVisible { get; set; }

            [XmlAttribute]
            [DefaultValue(true)]
            public bool IsEnabled { get; set; }

            [XmlAttribute]
            [DefaultValue(0)]
            public int SortIndex { get; set; }

            /// <summary>
            /// Keeps the same values as the DefaultValue attributes, so omitted attributes read
            /// back the way they were written.
            /// </summary>
            public Param() {
                this.DisplayAs = DisplayAs.Double;
                this.IsReadOnly = false;
                this.IsVisible = true;
                this.IsEnabled = true;
                this.SortIndex = 0;
            }
        }

        /// <summary>
        /// Written as a Groups element that wraps the Group items.
        /// </summary>
        [XmlArrayItem("Group", IsNullable = false)]
        public Group[] Groups { get; set; }

        static AxisParametersLayout _instance;

        public static AxisParametersLayout Instance { get { return _instance; } }

        /// <summary>
        /// Reads the layout once, on first access. Instance holds whatever ReadLayout produced.
        /// </summary>
        static AxisParametersLayout()
        {
            ReadLayout(@"AxisParametersLayout\AxisParametersLayout.xml", out _instance);
        }

        /// <summary>
        /// Read a layout from an XML file, validated against the embedded schema.
        /// </summary>
        /// <param name="fileName">The layout file to read</param>
        /// <param name="layout">AxisParametersLayout or a derivation</param>
        public static void ReadLayout(string fileName, out AxisParametersLayout layout)
        {
            // Validates against the schema named by this embedded resource before returning the
            // layout through the out parameter.
            ParameterRepository.DeserializeFromXMLFile(fileName, "Jalvador.SharedLibrary.XMLData.AxisParametersLayout.AxisParametersLayout.xsd", out layout);
        }
    }
}
