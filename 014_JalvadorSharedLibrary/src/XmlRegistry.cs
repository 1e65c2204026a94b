using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Named XML contents (tool settings, hibernated documents...) kept together and saved as one
    /// document: &lt;XmlRegistry&gt;&lt;Content name="..."&gt;element&lt;/Content&gt;...&lt;/XmlRegistry&gt;.
    /// Setting a name again replaces its content. Getting and finding give the Content element, whose
    /// child is the element set; getting a missing name adds an empty one, finding it gives null.
    /// </summary>
    public class XmlRegistry
    {
        private const string _rootName = "XmlRegistry";
        private const string _contentName = "Content";
        private const string _nameAttribute = "name";

        private readonly Dictionary<string, XElement> _contents = new Dictionary<string, XElement>();
        private readonly object _lock = new object();

        public XElement GetXmlContent(string name)
        {
            lock (_lock)
            {
                if (!_contents.ContainsKey(name))
                    SetXmlContent(name, null);
                return _contents[name];
            }
        }

        public XElement FindXmlContent(string name)
        {
            lock (_lock)
            {
                XElement content;
                return _contents.TryGetValue(name, out content) ? content : null;
            }
        }

        public void SetXmlContent(string name, XElement content)
        {
            lock (_lock)
                _contents[name] = new XElement(_contentName, new XAttribute(_nameAttribute, name), content);
        }

        public void RemoveXmlContent(string name)
        {
            lock (_lock)
                _contents.Remove(name);
        }

        /// <summary>A copy of the names, so that callers may remove contents while going through them.</summary>
        public IEnumerable<string> GetContentNames()
        {
            lock (_lock)
                return _contents.Keys.ToList();
        }

        public void Reset()
        {
            lock (_lock)
                _contents.Clear();
        }

        /// <summary>Replaces all contents with those of the registry element the reader is on, leaving the reader after it.</summary>
        public void ReadFrom(XmlReader reader)
        {
            reader.MoveToContent();
            XElement root = (XElement)XNode.ReadFrom(reader);
            lock (_lock)
            {
                _contents.Clear();
                foreach (XElement content in root.Elements(_contentName))
                {
                    XAttribute name = content.Attribute(_nameAttribute);
                    XElement element = content.Elements().FirstOrDefault();
                    if (name != null && element != null)
                        _contents[name.Value] = new XElement(content);
                }
            }
        }

        public void WriteTo(XmlWriter writer)
        {
            ToXml().WriteTo(writer);
        }

        public void Load(string fileName)
        {
            using (XmlReader reader = XmlReader.Create(fileName))
                ReadFrom(reader);
        }

        public void Save(string fileName)
        {
            ToXml().Save(fileName);
        }

        private XElement ToXml()
        {
            lock (_lock)
                return new XElement(_rootName,
                    _contents.Values.Select(c => new XElement(c)));
        }
    }
}
