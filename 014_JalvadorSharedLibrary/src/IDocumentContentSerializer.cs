/*
 * Saves and restores a document control's state in an XmlRegistry, and renames or deletes the
 * entries kept for an item.
 */
namespace Jalvador.SharedLibrary
{
    public interface IDocumentContentSerializer
    {
        void Serialize(XmlRegistry registry, IDocumentControl document);
        void Deserialize(XmlRegistry registry, IDocumentControl document);
        void RenameItemsContent(XmlRegistry registry, IItemBase item, string newName);
        void DeleteItemsContent(XmlRegistry registry, IItemBase item);
    }
}
