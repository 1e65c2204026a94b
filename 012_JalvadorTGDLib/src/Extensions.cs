using System;
using System.Linq;
using System.Xml;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Helpers that read XML with a reader positioned on an element, leaving it past that element's
    /// end.
    /// </summary>
    public static  class Extensions    
    {
        public delegate XmlNodeReadResult ReadAttributeDelegate( string name , string value );
        public delegate XmlNodeReadResult ReadChildNodeDelegate( XmlReader reader );
        public static void  ReadXmlNode( this XmlReader reader , ReadAttributeDelegate attributeParser  , ReadChildNodeDelegate  nodeParser )
        {
            ReadXmlNode( reader , attributeParser , nodeParser , null );
        }
        /// <summary>
        /// This method takes an XmlReader and reads the Xml node it is currently positioned at
        /// It calls the supplied callback methods to read attributes and child nodes.
        /// If a callback returns Parsed, the method is calld related to the end of the Node. If a callback returns Unknown, 
        /// the last item read will automatically skip to the end of the element (which might require multiple reads). 
        /// It it returns cancel, ReadXmlNode will skip over elements until the end of the Node being parsed.
        /// Basically, if the XmlReader is not null, we will finally be positioned to parse the next element after leaving this method.
        /// We also support a text parser which gets called when a text node fragment is found.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attributeParser"></param>
        /// <param name="nodeParser"></param>
        public static void ReadXmlNode(this XmlReader reader, ReadAttributeDelegate attributeParser, ReadChildNodeDelegate nodeParser, Action<string> textNodeHandler)
        {
            if (attributeParser != null && reader.MoveToFirstAttribute())
            {
                while (attributeParser(reader.Name, reader.Value) != XmlNodeReadResult.Cancel)
                    if (!reader.MoveToNextAttribute())
                        break;
            }
            if (reader.NodeType != XmlNodeType.Element)
                reader.MoveToContent();

             // An empty element has no end tag, so one Read moves past it.
             if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            if (nodeParser == null)
            {
                reader.Skip();
                return;
            }
            bool skip = false;
            string nodeName = reader.Name;
            int nodeDepth = reader.Depth;

            bool res = reader.Read();
            // Each callback must leave the reader past the child it handled, because Parsed
            // continues without reading further.
            while (res && nodeDepth <= reader.Depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (skip)
                    {
                        reader.Skip();
                        continue;
                    }
                    switch (nodeParser(reader))
                    {
                        case XmlNodeReadResult.Cancel:
                            skip = true;
                            continue;
                        case XmlNodeReadResult.Parsed:
                            continue;
                        case XmlNodeReadResult.Unknown:
                            reader.Skip();
                            continue;
                    }
                }
                else if ( reader.NodeType == XmlNodeType.Text )
                {
                    if ( textNodeHandler != null )
                        textNodeHandler( reader.Value );
                }
                else if ( reader.NodeType == XmlNodeType.EndElement && nodeName == reader.Name && reader.Depth == nodeDepth)
                {
                    reader.Read();
                    return;
                }
            
                // Nodes deeper than direct children are skipped whole, so text nested inside them
                // never reaches textNodeHandler.
                if ( reader.Depth > nodeDepth + 1)
                    reader.Skip();
                else
                   res = reader.Read();
            }

        }
        /// <summary>
        /// Call this method to extract the String content of an Xml Node that is known to contain  only text.
        /// We call this method for nodes like "Name" "Type" or "Default Value" etc...
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static string ReadXmlNodeText( this XmlReader reader )
        {
            // Expects the reader on the start tag. It returns null for an empty text node, for
            // CDATA, or for a comment before the text, and in those cases the end tag is left for
            // ReadXmlNode to consume.
            if (!reader.Read())
                return null;
            if ( reader.NodeType == XmlNodeType.Text)
            {
                string val = reader.Value;
                reader.Read();
                return val;
            }
            return null;
        }

    }

}
