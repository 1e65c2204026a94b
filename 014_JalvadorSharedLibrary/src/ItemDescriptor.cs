/*
 * Describes one kind of project item by adding a program type, a default storage, capability flags
 * and a test-order value to the naming base. IsDescriptorOfItem decides whether an item matches by
 * combining the overridable type and storage checks. Subclasses supply item creation, the CRC of a
 * serialized item and the tree view style. ThrowOnSingletoneCheck is a static guard to call before
 * adding an item whose kind allows only one per project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Describes a kind of project item: its program type, default storage and capabilities, and how its
    /// items are created and checked against the controller.
    /// </summary>
    public abstract class ItemDescriptor : ItemDescriptorBase, IProjectItemDescriptor
    {
        /// <summary>
        /// One static four-byte array of zeros is shared by every caller, so writing into it would
        /// change it for all of them.
        /// </summary>
        public static readonly byte[] ZeroCRC = new byte[4];

        protected ItemDescriptor(Uri smallIconUri, string explainerText, bool canBeDuplicated, string name, ProgramType_t type,
            ProgramStorage_t storage, ProjectItemTypeCapabilities capabilities, uint canCreateTestOrderId, List<string> fileExtensions)
            : base(smallIconUri, explainerText, canBeDuplicated, name, fileExtensions)
        {
            Type = type;
            DefaultStorage = storage;
            Capabilities = capabilities;
            CanCreateTestOrder = canCreateTestOrderId;
        }

        public ProgramType_t Type { get; private set; }
        public ProgramStorage_t DefaultStorage { get; private set; }
        public ProjectItemTypeCapabilities Capabilities { get; private set; }
        public uint CanCreateTestOrder { get; private set; }

        public virtual CheckOnUpload ActionOnUpload
        {
            get { return CheckOnUpload.Strict; }
        }

        /// <summary>A missing type matches any.</summary>
        public virtual bool IsTypeOK(ProgramType_t? type)
        {
            // For example, a descriptor of type T accepts null and T and rejects any other type.
            return !type.HasValue || type.Value == Type;
        }

        public virtual bool IsStorageOK(ProgramStorage_t? storage)
        {
            // The base accepts any storage, including none, and subclasses narrow it.
            return true;
        }

        public virtual bool IsDescriptorOfItem(string name, ProgramType_t? type, ProgramStorage_t? storage)
        {
            // The name argument is not checked here; only type and storage decide, so two
            // descriptors of the same type match the same items unless one of them overrides these
            // checks.
            return IsTypeOK(type) && IsStorageOK(storage);
        }

        public abstract IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage);

        public abstract byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder);

        public abstract Style GetTreeViewStyle { get; }

        public virtual void OnProjectSynchronized(IProject p)
        {
        }

        /// <summary>Throws when the descriptor allows a single item per project and the project already holds one.</summary>
        public static void ThrowOnSingletoneCheck(IProjectItemDescriptor descriptor, IProject project)
        {
            // Descriptors are compared by reference, so an item counts only when it holds this
            // same descriptor instance; a project whose Items is null passes the check.
            if ((descriptor.Capabilities & ProjectItemTypeCapabilities.SingleItem) == ProjectItemTypeCapabilities.SingleItem
                && project.Items != null && project.Items.Any(item => item.Descriptor == descriptor))
                throw new InvalidOperationException(String.Format("A project holds only one {0}.", descriptor.FriendlyName));
        }
    }
}
