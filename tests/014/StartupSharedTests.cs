using System.IO;
using System.Xml;
using System.Xml.Linq;
using Jalvador.SharedLibrary;
using Xunit;

namespace Jalvador.Tests.P014
{
    public class StartupSharedTests
    {
        /// <summary>
        /// The desktop layout file as MainWindow's LayoutSave writes it and LayoutLoad reads it: the registry of
        /// the hibernated documents, then the docking layout, inside the layout's root element.
        /// </summary>
        [Fact]
        public void RegistryReadsBackFromTheMiddleOfALayoutFile()
        {
            var saved = new XmlRegistry();
            saved.SetXmlContent("Doc_MAIN", new XElement("Document", new XAttribute("Line", 12)));
            var sw = new StringWriter();
            using (var wr = XmlWriter.Create(sw, new XmlWriterSettings { Indent = true }))
            {
                wr.WriteStartElement("MotionPerfectLayout");
                saved.WriteTo(wr);
                new XElement("LayoutRoot", new XElement("LayoutPanel")).WriteTo(wr);
                wr.WriteEndElement();
            }

            var loaded = new XmlRegistry();
            using (var rd = XmlReader.Create(new StringReader(sw.ToString()), new XmlReaderSettings { IgnoreWhitespace = true }))
            {
                rd.ReadStartElement("MotionPerfectLayout");
                loaded.ReadFrom(rd);
                rd.MoveToContent();
                Assert.Equal("LayoutRoot", ((XElement)XNode.ReadFrom(rd)).Name.LocalName);
                rd.ReadEndElement();
            }
            Assert.Equal("12", (string)loaded.GetXmlContent("Doc_MAIN").Element("Document").Attribute("Line"));
        }
    }
}
