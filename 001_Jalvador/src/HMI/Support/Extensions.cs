using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Runtime.InteropServices;
using System.Xml;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// This static class implements several extension methods to enhance functionality
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// These callbacks let each type parse its own piece of XML while ReadXmlNode handles the
        /// walk.
        /// </summary>
        public delegate void ParseTextContentDelegate(string value);        
        public delegate XmlNodeReadResult ReadAttributeDelegate(string name, string value);
        public delegate XmlNodeReadResult ReadChildNodeDelegate(XmlReader reader);
        
        /// <summary>
        /// This is a generic handler for XML-based serialization.
        /// It moves element by element parsing tags and passing the elements
        /// to the callback.
        /// </summary>
        /// <param name="reader">The reader being used to read the XML stream</param>
        /// <param name="attributeParser">The callback to pass element attributes to</param>
        /// <param name="nodeParser">The callback to pass child nodes to</param>
        /// <param name="textContentParser">The callback to hand text nodes to</param>
        public static void ReadXmlNode(this XmlReader reader,
                                       ReadAttributeDelegate attributeParser,
                                       ReadChildNodeDelegate nodeParser,
                                       ParseTextContentDelegate textContentParser)
        {            
            // Parse the attributes, if necessary
            if (attributeParser != null)
            {
                if (reader.MoveToFirstAttribute())
                {
                    // Attributes are handed over in order until the callback returns Cancel or
                    // none are left.
                    while (attributeParser(reader.Name, reader.Value) != XmlNodeReadResult.Cancel)
                    {
                        if (!reader.MoveToNextAttribute())
                            break;
                    }
                }
            }            

            // After the attribute walk the reader sits on an attribute, so it is moved back to the
            // element before IsEmptyElement and Depth are read.
            if (reader.NodeType != XmlNodeType.Element)
                reader.MoveToContent();
            // Discard current empty tag
            if (reader.IsEmptyElement)
            {
                // An empty element has no end tag, so a single Read consumes it.
                reader.Read();
                return;
            }
            // If this is not even a callback, move on.
            if (nodeParser == null)
            {
                reader.Skip();
                return;
            }
            bool ignore = false;
            // Name and depth are captured so that only this element's own end tag ends the loop,
            // even when nested elements share its name.
            var parentName = reader.Name;
            var depth = reader.Depth;
            var have_stuff_to_read = reader.Read();
            while (have_stuff_to_read && depth <= reader.Depth)
            {                
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (ignore)
                    {
                        reader.Skip();
                        continue;
                    }
                    // The callback must leave the reader past the child it consumed; Parsed
                    // continues with no further Read.
                    var res = nodeParser(reader);
                    switch (res)
                    {
                        case XmlNodeReadResult.Parsed:
                            continue;
                        case XmlNodeReadResult.Unknown:
                            reader.Skip(); // Skip unknown entries within the list
                            continue;
                        case XmlNodeReadResult.Cancel:
                            // After Cancel, later sibling elements are skipped without being
                            // passed on, but the loop still runs to the end tag.
                            ignore = true;
                            continue;                    
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && 
                         parentName == reader.Name && 
                         reader.Depth == depth)
                {
                    reader.Read(); // Skip the end element
                    return;
                }
                else if (reader.NodeType == XmlNodeType.Text && 
                         textContentParser != null)
                {
                    // Text ends the walk right away: the rest of the element, including its end
                    // tag, is left unread.
                    textContentParser(reader.Value);
                    reader.Read(); // Skip the text node
                    return;
                }
                // If we end up here, we entered a situation we don't understand
                if (reader.Depth > depth + 1)
                    reader.Skip();
                else
                    have_stuff_to_read = reader.Read();
            }
        }

        /// <summary>
        /// Fast-forwards to the next element and returns the contained element.
        /// </summary>
        /// <param name="reader">The reader to read from</param>
        /// <returns>The child element's text, or <code>null</code> if either the child isn't a text node, or reading failed.</returns>
        public static string ReadXmlNodeText(XmlReader reader)
        {
            // Expects to be called on a start tag; an element without text content returns null.
            if (!reader.Read()) // Get to the next node
                return null;

            if (reader.NodeType == XmlNodeType.Text)
            {
                string value = reader.Value;
                reader.Read(); // Skip the text node
                return value;                
            }
            return null;
        }
    }
    /// <summary>
    /// Used to detect a second running copy: alreadyExists is true when another process created a
    /// mutex with the same name first.
    /// </summary>
    public class NamedMutex
    {
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int CreateMutex(IntPtr lpMutexAttributes, bool bInitiaOwner, string lpName);

        const int ERROR_ALREADY_EXISTS = 183;

        [DllImport("coredll.dll")]
        public static extern int GetLastError();

        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(IntPtr handle);

        private IntPtr _handle = IntPtr.Zero;

        public NamedMutex(string name, out bool alreadyExists)
        {
            _handle = new IntPtr(CreateMutex(IntPtr.Zero, false, name));
            // The last error is read right after the call; SetLastError on the import is what
            // makes Marshal.GetLastWin32Error see it.
            alreadyExists = (Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS);
        }

        /// <summary>
        /// Close can be called more than once; the zeroed handle stops a second CloseHandle.
        /// </summary>
        public void Close()
        {
            if (_handle != IntPtr.Zero)
            {
                CloseHandle(_handle);
                _handle = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declaring this attribute locally lets extension-method syntax compile against a framework
    /// that does not provide it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class ExtensionAttribute : Attribute
    {
        public ExtensionAttribute()
        {
        }
    }
}
