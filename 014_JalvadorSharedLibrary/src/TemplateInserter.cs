/*
 * Splices a XAML fragment, loaded from an application resource, into a control's existing
 * template. The template is serialized with XamlWriter, and a target node is located in both trees
 * by element type or by Name or x:Name. The fragment's main child takes the original node's place,
 * and the original node is moved to where the fragment's placeholder was, so the fragment ends up
 * wrapping it. ControlTemplate.* property elements are merged and missing namespace declarations
 * are copied before the result is parsed back with XamlReader and assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Linq;
using System.ComponentModel;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    internal static class TemplateInserter
    {
        private delegate XElement FindNodeDelegate(XElement root);

        [ThreadStatic]
        private static bool _weChangeTheTemplate = false;
        private static XNamespace x = @"http://schemas.microsoft.com/winfx/2006/xaml";

        public static void InsertTemplate(this Control control, Type elementType, string insertionXMLPath)
        {
            InsertTemplate(control, insertionXMLPath, root => FindNodeByType(root, elementType.Name));
        }
        public static void InsertTemplate(this Control control, string elementName, string insertionXMLPath)
        {
            InsertTemplate(control, insertionXMLPath, root => FindNodeByName(root, elementName));
        }

        private static void InsertTemplate(Control control, string insertionXMLPath, FindNodeDelegate findNode)
        {
            // In the designer the template is left untouched and no resource is read.
            if (DesignerProperties.GetIsInDesignMode(control))
                return;

            if (!_weChangeTheTemplate)
            {

                XElement insertionTemplate;

                //read passed XML template from an embeddable resource
                using (var st = Application.GetResourceStream(new Uri(insertionXMLPath, UriKind.RelativeOrAbsolute)).Stream)
                using (var reader = XmlReader.Create(st))
                {
                    insertionTemplate = XElement.Load(reader);
                }

                var newTemplate = InsertTemplate(control.Template, insertionTemplate, findNode);
                _weChangeTheTemplate = true;
                control.Template = newTemplate;
                _weChangeTheTemplate = false;
            }
        }

        private static ControlTemplate InsertTemplate(ControlTemplate original, XElement insertionTemplate, FindNodeDelegate findNode)
        {
            using (var ms = new MemoryStream())
            {
                //serialize original template to XML
                XElement orig;

                // Rewinding is needed because XamlWriter leaves the stream positioned at its end.
                XamlWriter.Save(original, ms); ms.Position = 0;
                using (var reader = XmlReader.Create(ms)) { orig = XElement.Load(reader); }

                //find the exact node to be replaced
                var nodeToBeReplaced = findNode(orig);
                if (nodeToBeReplaced == null)
                    throw new ApplicationException(Localizable.StrUnableToFindElementToBeReplacedInOriginalTemplate);

                var replacement = findNode(insertionTemplate);
                if (replacement == null)
                    throw new ApplicationException(Localizable.StrUnableToFindElementToBeReplacedInInsertedTemplate);

                //insert elements into new new template while taking care of possible <ControlTemplate.Triggers> clauses
                var replacementInserted = false;
                // ToList takes a snapshot because each element is removed from insertionTemplate
                // inside the loop.
                foreach (var el in insertionTemplate.Elements().ToList())
                {
                    // Detaching first matters, because LINQ to XML clones a node that still has a
                    // parent when it is added elsewhere, which would break the references used
                    // below.
                    el.Remove();
                    if (el.Name.LocalName.StartsWith("ControlTemplate."))
                    {//this is an element with trigger, setter or similar clause - don't replace what is selected
                        //insert/append to an existing <ControlTemplate. tag if one exisists
                        var parentOfReplacedElement = orig.Element(el.Name);
                        if (parentOfReplacedElement == null)
                            orig.Add(el);
                        else
                            parentOfReplacedElement.Add(el.Elements());
                    }
                    else
                    {//this is the target element to be substituted selection
                        if (replacementInserted)
                            throw new ApplicationException(Localizable.StrMoreThanOneMainChildElementsFoundInInsertedTemplate);

                        replacementInserted = true;

                        // If the placeholder is el itself, the second ReplaceWith just puts the
                        // original node back; otherwise the original ends up nested inside el at
                        // the placeholder's position.
                        nodeToBeReplaced.ReplaceWith(el);
                        replacement.ReplaceWith(nodeToBeReplaced);

                        //do the rest of wacky stuff
                        if (replacement.HasAttributes)
                        {
                            // The original's own attribute values win; for example, with a
                            // placeholder Margin="2" Name="a" and an original Name="b", only
                            // Margin is added.
                            nodeToBeReplaced.Add(replacement.Attributes().Where(attr => nodeToBeReplaced.Attribute(attr.Name) == null));
                        }
                    }
                }

                //add missing namespaces
                foreach (var attrib in insertionTemplate.Attributes())
                {//ensure that all namespaces are in new element
                    // The first test catches the default xmlns, and the second catches prefixed
                    // declarations such as xmlns:local.
                    if (attrib.Name.LocalName.StartsWith("xmlns") || attrib.Name.Namespace == XNamespace.Xmlns)
                    {
                        if (!orig.Attributes().Any(a => a.Name == attrib.Name))
                            orig.Add(attrib);
                    }
                }

                //finally let's reload the XML into the control template
                ms.SetLength(0);
                // SetLength(0) above discards the old serialization so the stream holds only the
                // rewritten XML.
                using (var writer = XmlWriter.Create(ms))
                    orig.Save(writer);
                ms.Position = 0;
                // If the root element does not parse as a ControlTemplate, the cast yields null
                // and that null is assigned.
                return XamlReader.Load(ms) as ControlTemplate;
            }
        }

        /// <summary>
        /// Direct children are searched first, then each child's subtree depth-first in document
        /// order, so a shallower match wins; the root itself is never tested.
        /// </summary>
        static XElement FindNodeByName(XElement root, string elementName)
        {
            foreach (var child in root.Elements())
            {
                var name = child.Attribute("Name");
                if (name != null && name.Value == elementName)
                    return child;
                name = child.Attribute(x + "Name");
                if (name != null && name.Value == elementName)
                    return child;
            }
            foreach (var child in root.Elements())
            {
                if (child.HasElements)
                {
                    var el = FindNodeByName(child, elementName);
                    if (el != null)
                        return el;
                }
            }
            return null;
        }
        /// <summary>
        /// This uses the same search order, matching only the local element name, so any namespace
        /// matches.
        /// </summary>
        static XElement FindNodeByType(XElement root, string elementTypeName)
        {
            foreach (var child in root.Elements())
            {
                if (child.Name.LocalName == elementTypeName)
                    return child;
            }
            foreach (var child in root.Elements())
            {
                if (child.HasElements)
                {
                    var el = FindNodeByType(child, elementTypeName);
                    if (el != null)
                        return el;
                }
            }
            return null;
        }
    }
}
