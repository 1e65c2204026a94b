/*
 * Maps the axis data XML, with elements in the belladex:axisData namespace, onto serializable
 * classes and exposes one shared instance. That instance is loaded once from AxisData\Axes.xml
 * under the repository's data folder, with a schema resource name passed alongside. Callers read
 * the whole set through Axes or look up a single axis by its ID.
 */
using System;
using System.IO;
using System.Linq;

namespace Jalvador.SharedLibrary.XSD
{
    [System.Serializable]
    [System.Xml.Serialization.XmlType(AnonymousType = true, Namespace = "belladex:axisData")]
    [System.Xml.Serialization.XmlRootAttribute("Axes", Namespace = "belladex:axisData", IsNullable = false)]
    public class Axes_t
    {
        [System.Xml.Serialization.XmlElement("Axis")]
        public Axis_t[] Axis { get; set; }

        [System.Serializable]
        [System.Xml.Serialization.XmlType(AnonymousType = true, Namespace = "belladex:axisData")]
        public class Axis_t
        {
            /// <summary>
            /// Setting both flags false matches their DefaultValue attributes, so XmlSerializer
            /// leaves them out when false and they stay false when the XML omits them.
            /// </summary>
            public Axis_t()
            {
                this.HasRegistration = false;
                this.UsesServoParameter = false;
            }

            public int ID
            {
                get;
                set;
            }

            public string Description
            {
                get;
                set;
            }

            public string ShortDescription
            {
                get;
                set;
            }

            public axisSelect_t AxisSelectType
            {
                get;
                set;
            }

            public axisOperatingMode_t OperatingMode
            {
                get;
                set;
            }

            [System.ComponentModel.DefaultValueAttribute(false)]
            public bool HasRegistration
            {
                get;
                set;
            }

            [System.ComponentModel.DefaultValueAttribute(false)]
            public bool UsesServoParameter
            {
                get;
                set;
            }
        }
    }

    public static class axisDataHelper
    {
        private static Axes_t _axes;
        /// <summary>
        /// Runs once, before the first use of Axes or GetAxis; if loading throws, that use fails
        /// with a TypeInitializationException.
        /// </summary>
        static axisDataHelper()
        {
            // init axes instance
            ParameterRepository.DeserializeFromXMLFile<Axes_t>(Path.Combine(ParameterRepository.FullXMLDataFolder, @"AxisData\Axes.xml"), "Jalvador.SharedLibrary.XMLData.AxisData.AxisData.xsd", out _axes);
        }

        public static Axes_t Axes { get { return _axes; } }

        /// <summary>
        /// Returns the first axis whose ID matches, so with duplicate IDs the earliest wins, and
        /// null when none matches.
        /// </summary>
        public static Axes_t.Axis_t GetAxis(int id)
        {
            return _axes.Axis.FirstOrDefault(a => a.ID == id);
        }
    }
}
