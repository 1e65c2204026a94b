/*
 * Reads state from an XElement and writes it under a given element name; it is separate from
 * System.Xml.Serialization.IXmlSerializable.
 */
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
    public interface IXmlSerializable
    {
        void FromXml(XElement element);
        XElement ToXml(string elementName);
    }
}
