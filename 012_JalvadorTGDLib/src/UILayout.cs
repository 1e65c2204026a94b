/*
 * Keeps the display order and optional group of property and event names, keyed by name, and
 * stores them as UILayout/PropertyOrder/Entry XML. Every Order is meant to be a distinct index
 * from 0 to Count-1. Writing and syncing place entries into an array sized by Count and indexed by
 * Order. SychWith reconciles the map with the current components, keeping surviving names in their
 * old relative order and appending new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// < UILayout/>
    /// </summary>
    public class UILayout
    {
        public const string s_keyUILayout = "UILayout";

        const string s_keyPropertyOrder = "PropertyOrder";
        const string s_keyEntry = "Entry";

        public Dictionary<string, OrderInfo> PropertyOrder { get; private set; }

        public UILayout()
        {
            this.PropertyOrder = new Dictionary<string, OrderInfo>();
        }

        public void Clear()
        {
            this.PropertyOrder.Clear();
        }

        public void ReadFromXml(XmlReader reader)
        {
            // Cleared before reading, so a layout with no PropertyOrder element ends up empty.
            this.Clear();
            reader.ReadXmlNode(null,
            (xmlReader) =>
            {
                switch (xmlReader.Name)
                {
                    case s_keyPropertyOrder:
                        ReadPropertyOrderFromXml(xmlReader);
                        break;
                    default: 
                        return XmlNodeReadResult.Unknown;
                }
                return XmlNodeReadResult.Parsed;
            });
        }

        /// <summary>
        /// Order follows document order; a repeated Entry name overwrites the earlier one and
        /// keeps its slot, so no gap is left.
        /// </summary>
        void ReadPropertyOrderFromXml(XmlReader reader)
        {
            PropertyOrder.Clear();
            int order = 0;
            reader.ReadXmlNode(null, (r) =>
            {
                switch (r.Name)
                {
                    case s_keyEntry:
                        var orderInfo = OrderInfo.FromXml(r, order++);
                        OrderInfo earlier;
                        if (this.PropertyOrder.TryGetValue(orderInfo.Name, out earlier))
                        {
                            orderInfo.Order = earlier.Order;
                            // Trace for Entry names A, B, A: A takes 0 and B takes 1. The second A
                            // is read with 2 but is given A's 0, and the counter drops back to 2.
                            // That leaves orders 0 and 1 for two entries.
                            order--;
                        }
                        this.PropertyOrder[orderInfo.Name] = orderInfo;
                        break;
                    default: return XmlNodeReadResult.Unknown;
                }
                return XmlNodeReadResult.Parsed;
            });
        }

        public void WriteToXml(XmlWriter x)
        {
            // An empty layout writes nothing at all, not even an empty UILayout element.
            if (this.PropertyOrder.Count == 0)
            {
                return;
            }

            x.WriteStartElement(s_keyUILayout);

            if (this.PropertyOrder.Count > 0)
            {
                x.WriteStartElement(s_keyPropertyOrder);

                var array = new OrderInfo[this.PropertyOrder.Count];
                foreach (var item in this.PropertyOrder.Values)
                {
                    // Relies on the orders being 0 to Count-1; an Order outside that range throws
                    // IndexOutOfRangeException here. Empty slots are skipped when writing.
                    array[item.Order] = item;

                }

                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i] != null)
                    {
                        array[i].WriteToXml(x);
                    }
                }

                x.WriteEndElement();
            }

            x.WriteEndElement();
        }

        /// <summary>
        /// < OrderInfo/>
        /// </summary>
        public class OrderInfo
        {
            const string s_keyGroup = "Group";

            /// <summary>
            /// The key under which the entry sits in PropertyOrder; it is fixed once the entry is
            /// built.
            /// </summary>
            public readonly string Name;

            public int Order { get; set; }

            public string Group { get; set; }

            public OrderInfo(string name, int order, string group)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("Argument cannot be null or empty: name");
                }

                this.Name = name;
                this.Order = order;
                this.Group = group;
            }

            public static OrderInfo FromXml(XmlReader reader, int order)
            {
                string groupName = null;
                string name = null;
                // Only a non-empty Group attribute, matched ignoring case, is kept, and no child
                // element is recognized. The text callback supplies the name. If it never assigns
                // one, name stays null and the constructor throws ArgumentException.
                reader.ReadXmlNode((n, v) =>
                {
                    if (string.Compare(n, s_keyGroup, StringComparison.OrdinalIgnoreCase) == 0 && !string.IsNullOrEmpty(v))
                    {
                        groupName = v;
                        return XmlNodeReadResult.Parsed;
                    }
                    return XmlNodeReadResult.Unknown;
                },
                (n) => XmlNodeReadResult.Unknown,
                (t) => name = t);
                return new OrderInfo(name, order, groupName);
            }

            public void WriteToXml(XmlWriter x)
            {
                x.WriteStartElement(UILayout.s_keyEntry);
                // Group is omitted when empty, matching FromXml, which ignores an empty Group.
                if (!string.IsNullOrEmpty(this.Group))
                {
                    x.WriteAttributeString(OrderInfo.s_keyGroup, this.Group);
                }
                x.WriteString(this.Name);
                x.WriteEndElement();
            }
        }

        public static bool IsValidComponent(Component c)
        {
            return c.IsUsed;
        }

        public static bool IsValid(Member p)
        {
            return p.IsUsed;
        }

        /// <summary>
        /// Keeps the target entries whose names are in newNames, renumbered densely in their old
        /// order, then appends the remaining names with no group. Matched names are removed from
        /// newNames, so the caller's set is consumed. Example: target A=0, B=1, C=2 and names {C,
        /// A, D} give slots [A, -, C], which become A=0 and C=1, and then D=2.
        /// </summary>
        static void SyncInternal(HashSet<string> newNames, Dictionary<string, OrderInfo> target)
        {
            var targetOrderArray = new OrderInfo[target.Count];
            foreach (var p in target.Values)
            {
                if(newNames.Contains(p.Name))
                {
                    newNames.Remove(p.Name);
                    targetOrderArray[p.Order] = p;
                }
            }
            target.Clear();
            {
                var newOrder = 0;
                for (int i = 0; i < targetOrderArray.Length; i++)
                {
                    if (targetOrderArray[i] != null)
                    {
                        targetOrderArray[i].Order = newOrder++;
                        target[targetOrderArray[i].Name] = targetOrderArray[i];
                    }
                }
                foreach (var newPropertyName in newNames)
                {
                    // New names are appended in whatever order the HashSet enumerates them.
                    target[newPropertyName] = new OrderInfo(newPropertyName, newOrder++, null);
                }
            }
        }

        public void SychWith(IList<Component> components)
        {
            // One set covers the properties and events of every used component. A name shared by
            // two components, or by a property and an event, yields a single entry.
            var namesInGroup = new HashSet<string>();

            foreach (var c in components)
            {
                if (!IsValidComponent(c))
                {
                    continue;
                }

                foreach (var p in c.Properties)
                {
                    if (!IsValid(p))
                    {
                        continue;
                    }

                    namesInGroup.Add(p.Name);
                }

                foreach (var e in c.Events)
                {
                    if (!IsValid(e))
                    {
                        continue;
                    }

                    namesInGroup.Add(e.Name);
                }
            }

            SyncInternal(namesInGroup, this.PropertyOrder);
        }
    }
}
