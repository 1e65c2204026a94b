/*
 * An item inside a project, with its descriptor, program type, storage, file location, optional
 * remote state and owning project. It saves its entry to XML and loads it from an XmlElement, and
 * manages its content: create, load, erase, rename, copy from another item and save to a path. It
 * joins editor closing and project checks through cancellable event args. A CRC, encryption
 * fields, metadata sync with a controller and an upload flag complete it.
 */
using System;
using System.Xml;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents a item inside the project.
    /// </summary>
    public interface IProjectItem : IItemBase, INamedItem, IDisposable
    {

        IProjectItemDescriptor Descriptor { get; }

        ProgramType_t Type { get; }
        bool IsRunnableType { get; }
        bool IsItemEncrypted { get; }

        ProgramStorage_t Storage { get; }
        string FileName { get; }
        string FileNameAndPath { get; }

        IProjectItemRemoteState RemoteState { get; set; }

        IProject Project { get; }

        void SaveAsXml(XmlWriter sw);
        void LoadFromXml(XmlElement element);

        bool CreateContent();
        void LoadContent();
        void EraseContent();
        void RenameContent(string newName);
        void CopyContentFrom(IProjectItem source);
        /// <summary>
        /// UserCancelEventArgs is shared with the caller, so the implementation can signal a cancel
        /// back through it.
        /// </summary>
        void CloseOpenedContentEditors(UserCancelEventArgs args);

        void PrepareForProjectCheck(UserCancelEventArgs args);

        void SaveContentTo(string path);
        void OnDelete();
        /// <summary>
        /// Called once the user has added the item to the project (created or imported).
        /// </summary>
        void OnAddedByUser();
        byte[] GetCRC();

        /// <summary>
        /// Stored as a ushort, whereas GetCRC returns a byte array.
        /// </summary>
        ushort EncryptionCRC { get; set; }
        string EncryptionGroup { get; set; }

        void SynchronizeMetadata(IController c, ProjectItemSyncAction action);

        bool FileNeedsUpload { get; set; }
    }
}
