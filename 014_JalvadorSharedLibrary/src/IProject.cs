/*
 * Project model covering the items it holds and their creation, copying, renaming, removal,
 * protection and lookup by name. It also exposes the file name, product name, file version on disk
 * and runtime contents folder. Arbitrary objects can be attached under a string key. It creates
 * configuration editing contexts.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IProject : INotifyPropertyChanged
    {
        IController Controller { get;  }
        IMainWindow MainWindow { get; }
        bool IsProject { get; }
        string FileName { get; }
        void SetDirty();

        IEnumerable<IProjectItem> Items { get; }

        /// <summary>
        /// Storage is nullable here, so a caller may leave it out.
        /// </summary>
        IProjectItem CreateAndAddItem(string name, IProjectItemDescriptor descriptor, ProgramStorage_t? storage);

        void AddItem(IProjectItem item);
        void RemoveItem(IProjectItem item, bool deleteLocalFiles);
        void RenameItem(IProjectItem item, string newName);

        /// <summary>
        /// Storage is not nullable here, unlike CreateAndAddItem, so a copy always states its
        /// storage.
        /// </summary>
        IProjectItem CopyItem(IProjectItem existingItem, string name, ProgramStorage_t storage);

        string GetItemFileAndPath(IProjectItem item);

        /// <summary>
        /// CanProtectItem answers the same question for a given item before this call is made.
        /// </summary>
        void ProtectItem(IProjectItem item, IEncryptionService srvc);

        bool CanProtectItem(IProjectItem item);

        bool HasItem(string itemName);
        T FindItemByName<T>(string name) where T : class, IProjectItem;

        object GetAttachedObject(string name);
        void SetAttachedObject(string name, object obj);

        string ProductName { get; }
        uint ProjectFileVersionOnDisk { get; }

        string RuntimeContentsFolder { get; }

        IMCConfigParameterEditor CreateConfigurationContext();
    }
}
