/*
 * Saves a scope cursor's visibility, position and trace index as attributes of a "CursorInfo" XML
 * element, and restores them onto the same wrapped ScopeView.ScopeCursor, which is set once in the
 * constructor.
 */
using System.Xml.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    public class CursorInfo : NotifyPropertyChangedBase
    {
        public const string _keyCursorInfo = "CursorInfo";
        private const string _keyIsVisible = "IsVisible";
        private const string _keyPosition = "Position";
        private const string _keyTraceIndex = "TraceIndex";

        public ScopeView.ScopeCursor Cursor { get; private set; }
        public double DefaultPosition { get; set; }

        public CursorInfo(ScopeView.ScopeCursor scopeCursor)
        {
            this.Cursor = scopeCursor;
        }

        public XElement ToXML()
        {
            return new XElement(_keyCursorInfo,
                new XAttribute(_keyIsVisible, Cursor.IsVisible),
                new XAttribute(_keyPosition, Cursor.Position),
                new XAttribute(_keyTraceIndex, Cursor.TraceIndex));
        }

        /// <summary>
        /// Elements with any other name are ignored. Each missing attribute falls back to the
        /// cursor's current value, so a partial element changes only the attributes it carries.
        /// </summary>
        public void FromXML(XElement element)
        {
            if (element.Name == _keyCursorInfo)
            {
                Cursor.IsVisible = element.GetAttributeValueOrDefault(_keyIsVisible, Cursor.IsVisible);
                Cursor.Position = element.GetAttributeValueOrDefault(_keyPosition, Cursor.Position);
                Cursor.TraceIndex = element.GetAttributeValueOrDefault(_keyTraceIndex, Cursor.TraceIndex);
            }
        }
    }
}
