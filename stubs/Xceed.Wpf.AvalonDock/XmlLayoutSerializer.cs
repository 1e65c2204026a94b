// Stand-in for the Xceed AvalonDock layout serializer (Xceed.Wpf.AvalonDock.Layout.Serialization): writes the
// docking manager's layout tree as XML and reads it back, asking the host (LayoutSerializationCallback) for
// the content of each restored anchorable and document. Only the members the IDE calls.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    /// <summary>Asks the host for the content of a restored layout content; Cancel drops it from the layout.</summary>
    public class LayoutSerializationCallbackEventArgs : CancelEventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutContent model, object previousContent)
        {
            Model = model;
            Content = previousContent;
        }

        public LayoutContent Model { get; private set; }
        public object Content { get; set; }
    }

    /// <summary>Saves and restores the layout of a docking manager as XML.</summary>
    public class XmlLayoutSerializer
    {
        private static readonly GridLengthConverter s_gridLength = new GridLengthConverter();

        public XmlLayoutSerializer(DockingManager manager)
        {
            Manager = manager;
        }

        public DockingManager Manager { get; private set; }

        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        #region Serialize
        /// <summary>
        /// Each element is written under its own type name, with only the attributes below. The
        /// library's serializer instead writes the LayoutRoot through XmlSerializer and keeps more
        /// properties, so the XML here does not follow the library's format.
        /// </summary>
        public void Serialize(XmlWriter writer) { ToXml(Manager.Layout).WriteTo(writer); }

        private static XElement ToXml(ILayoutElement element)
        {
            var xe = new XElement(element.GetType().Name);
            var root = element as LayoutRoot;
            if (root != null)
            {
                if (root.RootPanel != null) xe.Add(ToXml(root.RootPanel));
                foreach (var fw in root.FloatingWindows) xe.Add(ToXml(fw));
                if (root.Hidden.Count > 0) xe.Add(new XElement("Hidden", root.Hidden.Select(ToXml)));
                return xe;
            }
            var positionable = element as ILayoutPositionableElement;
            if (positionable != null)
            {
                xe.SetAttributeValue("DockWidth", s_gridLength.ConvertToInvariantString(positionable.DockWidth));
                xe.SetAttributeValue("DockHeight", s_gridLength.ConvertToInvariantString(positionable.DockHeight));
            }
            var panel = element as LayoutPanel;
            if (panel != null) xe.SetAttributeValue("Orientation", panel.Orientation);
            var group = element as LayoutAnchorablePaneGroup;
            if (group != null) xe.SetAttributeValue("Orientation", group.Orientation);
            var content = element as LayoutContent;
            if (content != null)
            {
                xe.SetAttributeValue("Title", content.Title);
                xe.SetAttributeValue("ContentId", content.ContentId);
                xe.SetAttributeValue("IsSelected", content.IsSelected);
                xe.SetAttributeValue("IsActive", content.IsActive);
                xe.SetAttributeValue("FloatingLeft", D(content.FloatingLeft));
                xe.SetAttributeValue("FloatingTop", D(content.FloatingTop));
                xe.SetAttributeValue("FloatingWidth", D(content.FloatingWidth));
                xe.SetAttributeValue("FloatingHeight", D(content.FloatingHeight));
            }
            var pane = element as LayoutAnchorablePane;
            if (pane != null)
            {
                xe.SetAttributeValue("FloatingLeft", D(pane.FloatingLeft));
                xe.SetAttributeValue("FloatingTop", D(pane.FloatingTop));
                xe.SetAttributeValue("FloatingWidth", D(pane.FloatingWidth));
                xe.SetAttributeValue("FloatingHeight", D(pane.FloatingHeight));
            }
            var container = element as ILayoutContainer;
            if (container != null)
                foreach (var child in container.Children) xe.Add(ToXml(child));
            return xe;
        }

        private static string D(double value) { return value.ToString("R", CultureInfo.InvariantCulture); }
        #endregion

        #region Deserialize
        public void Deserialize(XmlReader reader)
        {
            reader.MoveToContent();
            Restore((XElement)XNode.ReadFrom(reader));
        }

        public void Deserialize(Stream stream) { using (var r = XmlReader.Create(stream)) Deserialize(r); }

        private void Restore(XElement xe)
        {
            if (xe.Name.LocalName != "LayoutRoot")
                throw new XmlException("Layout root element expected, found " + xe.Name.LocalName + ".");
            LayoutRoot oldLayout = Manager.Layout;
            var layout = new LayoutRoot();
            layout.RootPanel = null;
            LayoutContent active = null;
            foreach (XElement child in xe.Elements())
            {
                if (child.Name.LocalName == "Hidden")
                {
                    foreach (XElement h in child.Elements())
                        layout.Hidden.Add((LayoutAnchorable)FromXml(h));
                    continue;
                }
                ILayoutElement element = FromXml(child);
                if (element is LayoutPanel) layout.RootPanel = (LayoutPanel)element;
                else if (element is LayoutFloatingWindow) layout.FloatingWindows.Add((LayoutFloatingWindow)element);
            }
            if (layout.RootPanel == null) layout.RootPanel = new LayoutPanel(new LayoutDocumentPane());

            // Each restored content gets its content from the host; the previous layout's content with the
            // same id is offered first.
            foreach (LayoutContent content in layout.Descendents().OfType<LayoutContent>().ToList())
            {
                object previous = null;
                if (oldLayout != null && !string.IsNullOrEmpty(content.ContentId))
                {
                    var match = oldLayout.Descendents().OfType<LayoutContent>().FirstOrDefault(c => c.ContentId == content.ContentId);
                    if (match != null)
                    {
                        previous = match.Content;
                        match.Content = null;
                    }
                }
                var args = new LayoutSerializationCallbackEventArgs(content, previous);
                LayoutSerializationCallback?.Invoke(this, args);
                if (args.Cancel)
                    content.RemoveFromParent();
                else
                {
                    content.Content = args.Content;
                    if (active == null && content.IsActive) active = content;
                }
            }
            foreach (LayoutContent content in layout.Descendents().OfType<LayoutContent>())
                content.SetIsActive(false);
            Manager.Layout = layout;
            if (active != null && active.Root == layout)
                layout.ActiveContent = active;
        }

        private static ILayoutElement FromXml(XElement xe)
        {
            ILayoutElement element;
            switch (xe.Name.LocalName)
            {
                case "LayoutPanel": element = new LayoutPanel { Orientation = Orient(xe) }; break;
                case "LayoutAnchorablePaneGroup": element = new LayoutAnchorablePaneGroup { Orientation = Orient(xe) }; break;
                case "LayoutDocumentPaneGroup": element = new LayoutDocumentPaneGroup { Orientation = Orient(xe) }; break;
                case "LayoutAnchorablePane": element = new LayoutAnchorablePane(); break;
                case "LayoutDocumentPane": element = new LayoutDocumentPane(); break;
                case "LayoutAnchorable": element = new LayoutAnchorable(); break;
                case "LayoutDocument": element = new LayoutDocument(); break;
                case "LayoutAnchorableFloatingWindow": element = new LayoutAnchorableFloatingWindow(); break;
                case "LayoutDocumentFloatingWindow": element = new LayoutDocumentFloatingWindow(); break;
                // A name that is not in this list throws an XmlException. The library reads
                // through XmlSerializer, which by default skips elements it does not know.
                default: throw new XmlException("Unknown layout element " + xe.Name.LocalName + ".");
            }
            var positionable = element as ILayoutPositionableElement;
            if (positionable != null)
            {
                positionable.DockWidth = Grid(xe, "DockWidth");
                positionable.DockHeight = Grid(xe, "DockHeight");
            }
            var content = element as LayoutContent;
            if (content != null)
            {
                content.Title = (string)xe.Attribute("Title");
                content.ContentId = (string)xe.Attribute("ContentId");
                content.FloatingLeft = Num(xe, "FloatingLeft");
                content.FloatingTop = Num(xe, "FloatingTop");
                content.FloatingWidth = Num(xe, "FloatingWidth");
                content.FloatingHeight = Num(xe, "FloatingHeight");
            }
            var pane = element as LayoutAnchorablePane;
            if (pane != null)
            {
                pane.FloatingLeft = Num(xe, "FloatingLeft");
                pane.FloatingTop = Num(xe, "FloatingTop");
                pane.FloatingWidth = Num(xe, "FloatingWidth");
                pane.FloatingHeight = Num(xe, "FloatingHeight");
            }
            foreach (XElement child in xe.Elements())
            {
                ILayoutElement c = FromXml(child);
                if (element is LayoutPanel) ((LayoutPanel)element).Children.Add((ILayoutPanelElement)c);
                else if (element is LayoutAnchorablePaneGroup) ((LayoutAnchorablePaneGroup)element).Children.Add((ILayoutAnchorablePane)c);
                else if (element is LayoutDocumentPaneGroup) ((LayoutDocumentPaneGroup)element).Children.Add((ILayoutDocumentPane)c);
                else if (element is LayoutAnchorablePane) ((LayoutAnchorablePane)element).Children.Add((LayoutAnchorable)c);
                else if (element is LayoutDocumentPane) ((LayoutDocumentPane)element).Children.Add((LayoutContent)c);
                else if (element is LayoutAnchorableFloatingWindow) ((LayoutAnchorableFloatingWindow)element).RootPanel = (LayoutAnchorablePaneGroup)c;
                else if (element is LayoutDocumentFloatingWindow) ((LayoutDocumentFloatingWindow)element).RootDocument = (LayoutDocument)c;
            }
            // Selection and activity are set once the content stands in its pane.
            if (content != null)
            {
                content.SetIsActive((bool?)xe.Attribute("IsActive") ?? false);
            }
            var container = element as ILayoutContainer;
            if (container != null)
            {
                var children = container.Children.ToList();
                var childElements = xe.Elements().ToList();
                for (int i = 0; i < children.Count && i < childElements.Count; i++)
                    if ((bool?)childElements[i].Attribute("IsSelected") == true && children[i] is LayoutContent)
                        ((LayoutContent)children[i]).IsSelected = true;
            }
            return element;
        }

        private static Orientation Orient(XElement xe)
        {
            var a = xe.Attribute("Orientation");
            return a == null ? Orientation.Horizontal : (Orientation)Enum.Parse(typeof(Orientation), a.Value);
        }

        private static GridLength Grid(XElement xe, string name)
        {
            var a = xe.Attribute(name);
            return a == null ? new GridLength(1, GridUnitType.Star) : (GridLength)s_gridLength.ConvertFromInvariantString(a.Value);
        }

        private static double Num(XElement xe, string name)
        {
            var a = xe.Attribute(name);
            return a == null ? 0 : double.Parse(a.Value, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
