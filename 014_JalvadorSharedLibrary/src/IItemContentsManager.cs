namespace Jalvador.SharedLibrary
{
    /// <summary>Stores and restores the state of open documents by item (implemented by the IDE's main window).</summary>
    public interface IItemContentsManager
    {
        void Serialize(IDocumentControl item);
        void Deserialize(IDocumentControl item);
        void RenameItemsContent(IItemBase item, string newName);
        void DeleteItemsContent(IItemBase item);
    }
}
