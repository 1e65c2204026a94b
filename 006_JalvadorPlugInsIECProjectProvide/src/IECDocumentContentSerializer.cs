using System;
using System.Xml.Linq;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Keeps the state of the IEC editors in the host's registry under
    /// "Document_IEC_{project}.{item}", so programs of different IEC projects never share a key.
    /// </summary>
    public class IECDocumentContentSerializer : DocumentContentSerializerBase
    {
        public const string HibernationKey = "IEC";

        public IECDocumentContentSerializer()
            : base(HibernationKey)
        {
        }

        private static string ItemName(IECItem item)
        {
            if (item == null)
                return null;
            if (item is IECProject)
                return item.DisplayName;
            // Example: program "Main" of project "Plant" gives "Plant.Main". The same program name
            // in another project therefore gets a different key.
            return string.Format("{0}.{1}", item.IECProject.DisplayName, item.DisplayName);
        }

        protected override string GenerateHibernationIdFor(IDocumentControl content)
        {
            K5EditorControl editor = content as K5EditorControl;
            // Editors without a control fall back to the base key.
            if (editor != null && editor.Control != null)
                return GenerateHibernationIdFor(ItemName(editor.Control.Context));
            return base.GenerateHibernationIdFor(content);
        }

        public override void RenameItemsContent(XmlRegistry registry, IItemBase item, string newName)
        {
            IECItem iecItem = item as IECItem;
            // Projects and non-IEC items keep the base handling.
            if (iecItem == null || iecItem is IECProject)
            {
                base.RenameItemsContent(registry, item, newName);
                return;
            }
            // The old key comes from the item's current DisplayName, so this must run while the
            // item still has its old name.
            string key = GenerateHibernationIdFor(ItemName(iecItem));
            XElement root = registry.GetXmlContent(key);
            // Nothing stored under the old key, so nothing moves.
            if (root == null)
                return;
            // Removed before writing, so when old and new keys are equal the content is written
            // back, not lost.
            registry.RemoveXmlContent(key);
            // Only the _keyDocument child of the old content is stored under the new key.
            registry.SetXmlContent(GenerateHibernationIdFor(string.Format("{0}.{1}", iecItem.IECProject.DisplayName, newName)), root.Element(_keyDocument));
        }

        public override void DeleteItemsContent(XmlRegistry registry, IItemBase item)
        {
            IECItem iecItem = item as IECItem;
            if (iecItem == null || iecItem is IECProject)
            {
                base.DeleteItemsContent(registry, item);
                return;
            }
            registry.RemoveXmlContent(GenerateHibernationIdFor(ItemName(iecItem)));
        }
    }
}
