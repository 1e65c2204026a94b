using System;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// The editable properties of an IEC item (name, comment, description) with its kind and icon,
    /// as the properties window shows them.
    /// </summary>
    public class IECDescriptor
    {
        public IECDescriptor(string itemType, string itemSubType, Uri icon)
        {
            ItemType = itemType;
            ItemSubType = itemSubType;
            Icon = icon;
        }

        public string ItemType { get; private set; }
        public string ItemSubType { get; private set; }
        public Uri Icon { get; private set; }
        public string Name { get; set; }
        public string Comment { get; set; }
        public string Description { get; set; }
    }
}
