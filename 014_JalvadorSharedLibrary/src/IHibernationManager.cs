using System;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// An editor's entry in the hibernation registry: it says which items and documents it edits
    /// and recreates their hibernated contents (implemented by each editor's HibernationManager).
    /// </summary>
    public interface IHibernationManager
    {
        string EditorTitle { get; }
        Uri EditorIcon { get; }
        IHibernatedContent CreateHibernation(XElement element);
        IHibernatedContent CreateHibernation(IDocumentControl document);
        IHibernatedContent CreateHibernation(IItemBase item, object parameter);
        bool IsHibernatorOf(IDocumentControl doc);
        bool IsDefaultEditorFor(IItemBase item);
        bool IsEditorFor(IItemDescriptorBase item);
        IDocumentContentSerializer GetSerializer();
    }
}
