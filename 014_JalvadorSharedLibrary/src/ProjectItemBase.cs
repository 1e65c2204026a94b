using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;
using System.Globalization;
using System.Windows;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base class for all the project item types - it defines all the common member data and implements all the common logic in a virtual
    /// manner.
    /// </summary>
    public abstract class ProjectItemBase: NotifyPropertyChangedBase, IProjectItem
    {
        private string _displayName;

        /// <summary>
        /// Names are compared without regard to case, so a case-only rename neither stores the new
        /// spelling nor raises a change notice.
        /// </summary>
        public virtual string DisplayName
        {
            get { return _displayName; }
            protected set
            {
                if (MatchName(_displayName, value))
                    return;

                _displayName = value;
                NotifyPropertyChanged("DisplayName");
            }
        }

        private string _itemName;

        public virtual string ItemName
        {
            get { return _itemName; }
            protected set
            {
                if (MatchName(_itemName, value))
                    return;

                _itemName = value;
                NotifyPropertyChanged("ItemName");
            }
        }

        private string _fileName;

        public virtual string FileName
        {
            get { return _fileName; }
            // FileNameAndPath is derived from FileName, so both change notices are raised.
            protected set
            {
                if (MatchName(_fileName, value))
                    return;

                _fileName = value;
                NotifyPropertyChanged("FileName");
                NotifyPropertyChanged("FileNameAndPath");
            }
        }

        public ProgramType_t Type
        {
            get;
            private set;
        }

        public ProgramStorage_t Storage
        {
            get;
            private set;
        }

        public ItemDescriptor Descriptor
        {
            get;
            private set;
        }

        IProjectItemDescriptor IProjectItem.Descriptor
        {
            get { return this.Descriptor; }
        }

        IItemDescriptorBase IItemBase.Descriptor
        {
            get { return this.Descriptor; }
        }

        private readonly IProject _project;

        public IProject Project { get { return this._project; } }

        /// <summary>
        /// Abstract method - MUST be overriden by the inheriting classes. 
        /// Saves item as an item belonging to main department (as XML).
        /// </summary>
        public abstract void SaveAsXml(XmlWriter sw);

        /// <summary>
        /// Abstract method - MUST be overriden by the inheriting classes. 
        /// Loads item from an xml element (call when loading whole project!)
        /// </summary>
        public abstract void LoadFromXml(XmlElement element);

        /// <summary>
        /// Abstract method - MUST be overriden by the inheriting classes. 
        /// It creates content specific to the inheriting item, i.e. it can create new basic file, bootmm, put there the default bitmap etc.
        /// This method works along <see cref="CopyContentFrom"/> method, which copies one of the IProjectItem elements which all define the
        /// <see cref="IProjectItem.FileNameAndPath"/> property, and hence "FileName" too.
        /// </summary>
        public abstract bool CreateContent();

        /// <summary>
        /// Overwrites any existing destination file and wraps any copy failure in an
        /// ApplicationException naming both paths.
        /// </summary>
        public virtual void CopyContentFrom(IProjectItem source)
        {
            var sourcePathAndFile = source.FileNameAndPath;
            var destPathAndFile = this.FileNameAndPath;
            try
            {
                File.Copy(sourcePathAndFile, destPathAndFile, true);
                return;
            }
            catch (Exception err)
            {
                throw new ApplicationException(string.Format(Localizable.StrCannotCopyLocalFile_0_To_1_, sourcePathAndFile, destPathAndFile), err);
            }
        }

        /// <summary>Returns relative filename for item.</summary>
        public string FileNameAndPath
        {
            // Throws rather than returning null when the item has no project, so callers must not
            // read this on a detached item.
            get
            {
                if (this.Project == null)
                    throw new Exception(Localizable.StrCannotBuildItemFilePathWithoutAValidProject);
                return this.Project.GetItemFileAndPath(this);
            }
        }

        protected virtual IProjectItemRemoteState RemoteStateInternal
        {
            get { return this._remoteItem; }
            // Compares by reference and raises notices under both the interface name and the
            // internal name, so bindings to either are refreshed.
            set
            {
                if (object.ReferenceEquals(this._remoteItem, value))
                    return;

                this._remoteItem = value;
                this.NotifyPropertyChanged("RemoteState");
                this.NotifyPropertyChanged("RemoteStateInternal");
            }
        }

        private IProjectItemRemoteState _remoteItem;

        IProjectItemRemoteState IProjectItem.RemoteState
        {
            get { return this.RemoteStateInternal; }
            set { this.RemoteStateInternal = value; }
        }

        /// <summary>
        /// Abstract method for loading the item content from the (disk) image file to the screen.
        /// </summary>
        public abstract void LoadContent();

        /// <summary>Could be overriden, if we want to rename the underlying data as we rename the item.</summary>
        public virtual void RenameContent(string newName)
        {
            SetNames(newName);
        }

        /// <summary>
        /// All three names are derived from one base name by the descriptor, keeping them in step
        /// on create and rename.
        /// </summary>
        private void SetNames(string newName)
        {
            var desc = this.Descriptor;
            this.ItemName = desc.GetItemName(newName);
            this.DisplayName = desc.GetDisplayName(newName);
            this.FileName = desc.GetFileName(newName);
        }

        /// <summary>Abstract method for computation of the item XML or file CRC.</summary>
        public abstract byte[] GetCRC();

        /// <summary>Abstract method that writes the content of the item to a new path.</summary>
        public abstract void SaveContentTo(string path);

        /// <summary>Abstract method that erases the file/content of item.</summary>
        public abstract void EraseContent();

        /// <summary>Abstract method that closes all the opened editors (if any).</summary>
        public abstract void CloseOpenedContentEditors(UserCancelEventArgs args);

        /// <summary>Abstract method that prepares for the "push" of the item - performing a runtime check before actually doing the upload.</summary>
        public abstract void PrepareForProjectCheck(UserCancelEventArgs args);

        /// <summary>Abstract method that synchronizes the value of the remote metadata (BUD MDF) for an item that is being uploaded.</summary>
        public abstract void SynchronizeMetadata(IController c, ProjectItemSyncAction action);

        /// <summary>Normally it should not be set to FALSE by the logic; this must be done before we upload the content.</summary>
        public abstract bool FileNeedsUpload { get; set; }

        ushort _encryptionCRC;

        public ushort EncryptionCRC
        {
            get { return this._encryptionCRC; }
            set
            {
                if (_encryptionCRC != value)
                {
                    _encryptionCRC = value;
                    NotifyPropertyChanged("EncryptionCRC");
                }
            }
        }

        private string _encryptionGroup;

        public string EncryptionGroup
        {
            get { return _encryptionGroup; }
            set
            {
                if (_encryptionGroup != value)
                {
                    _encryptionGroup = value;
                    NotifyPropertyChanged("EncryptionGroup");
                }
            }
        }

        /// <summary>
        /// Descriptor must be set before SetNames, which reads it; a null storage falls back to the
        /// descriptor default.
        /// </summary>
        protected ProjectItemBase(IProject project, string itemName, ItemDescriptor descriptor, ProgramStorage_t? storage = null)
        {
            _project = project;
            Descriptor = descriptor;

            SetNames(itemName);
            this.Type = descriptor.Type;
            this.Storage = storage ?? descriptor.DefaultStorage;
        }

        /// <summary>
        /// Special compare method to compare the item names or file names 
        /// (they would normally both be relative paths, and file systems are not case sensitive but we must be!)
        /// </summary>
        /// <param name="myName">My item name</param>
        /// <param name="otherName">The other item name</param>
        /// <returns>True when item names match</returns>
        protected static bool MatchName(string myName, string otherName)
        {
            // Uses an ordinal-like invariant culture compare; two nulls match, and null never
            // matches a non-null name.
            return (string.Compare(myName, otherName, true, CultureInfo.InvariantCulture) == 0);
        }

        /// <summary>
        /// Finalizer path passes false, so Disposing listeners are never raised from the finalizer
        /// thread.
        /// </summary>
        ~ProjectItemBase()
        {
            OnDispose(false);
        }

        /// <summary>
        /// This method is called when universal item is unloaded, since the item can
        /// have associated separate external content or editor. 
        /// </summary>
        public virtual void Dispose()
        {
            OnDispose(true);
        }

        /// <summary>
        /// This flag signals that the item is currently being disposed
        /// (<see cref="Dispose()"/> method).
        /// </summary>
        protected bool IsDisposing { get; private set; }

        /// <summary>Flag thats signals that an item has been disposed.</summary>
        public bool IsDisposed { get; private set; }

        #region IDisposing

        /// <summary>
        /// This event is invoked when the item is being disposed.
        /// </summary>
        public event DisposingItemEventHandler Disposing;

        /// <summary>
        /// Overriden by inheritants.
        /// </summary>
        protected virtual void OnDispose(bool isDisposing)
        {
            // don't dispose more than once
            if (IsDisposed)
                return;

            // The finally block marks the item disposed even when a Disposing handler throws, so
            // later Dispose calls return early.
            try
            {
                // we don't want to get into dispose loop
                if (isDisposing && !IsDisposing)
                {
                    // notify that we are disposing
                    IsDisposing = true;

                    // notify listeners (i.e. editors)
                    if (Disposing != null)
                        Disposing(this, EventArgs.Empty);
                }
            }
            finally
            {
                // we are no longer disposing
                IsDisposing = false;

                // we're disposed
                IsDisposed = true;
            }
        }

        #endregion

        #region Utility methods and properties

        public bool IsRunnableType { get { return this.Type.IsRunnableType(); } }
        /// <summary>
        /// Virtual so a subclass can report encryption per item, while IsEncrypted stays a fixed
        /// property of the type.
        /// </summary>
        public virtual bool IsItemEncrypted { get { return this.IsEncrypted; } }
        public bool IsEditableType { get { return this.Type.IsEditableType(); } }
        public bool IsEncrypted { get { return this.Type.IsEncrypted(); } }
        public bool IsSupportedType { get { return this.Type.IsSupportedType(); } }

        /// <summary>Returns the file checksum of a given ProjectItem.</summary>
        public static byte[] GetFileCRC(string pathAndFile)
        {
            // Hashes the whole file in memory with a 16-bit CRC over polynomial 0x8005, so memory
            // use grows with file size.
            var crc = new CRC16(CRC16.DefaultPolynomial);
            var fileBytes = File.ReadAllBytes(pathAndFile);
            return crc.ComputeHash(fileBytes);
        }

        public abstract void RemoveItem(ISubItem item, bool deleteLocalFiles);

        #endregion

        public abstract void OnAddedByUser();

        public virtual IEnumerable<IItemBase> ChildItems { get { return null; } }

        public abstract void OnDelete();
    }
}
