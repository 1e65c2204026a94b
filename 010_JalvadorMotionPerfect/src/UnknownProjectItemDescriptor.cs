/*
 * Describes controller items whose program type has no dedicated handler. The class keeps one
 * descriptor per program type in a static cache, built on first request. Each descriptor takes its
 * icon and description from the type and gets a name derived from the type's number. It creates no
 * project items, always reports the zero CRC, and does nothing when the project is synchronized.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using System.Windows;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Used for items in controller that we can't deal with
    /// </summary>
    internal class UnknownProjectItemDescriptor : ItemDescriptor
    {

        /// <summary>
        /// Holds one cached descriptor per program type for Instance; the dictionary has no
        /// locking.
        /// </summary>
        private static Dictionary<ProgramType_t, UnknownProjectItemDescriptor> _instances = new Dictionary<ProgramType_t, UnknownProjectItemDescriptor>();
        /// <summary>
        /// Returns the cached descriptor for the type, or builds one and stores it, so later calls
        /// for that type get the same object. Calling the public constructor directly skips this
        /// cache.
        /// </summary>
        public static UnknownProjectItemDescriptor Instance(ProgramType_t type)
        {
            if (_instances.ContainsKey(type)) return _instances[type];
            return _instances[type] = new UnknownProjectItemDescriptor(type);
        }

        /// <summary>
        /// The name embeds the type's integer value. For example, a type whose value is 7 is named
        /// _UnknownType7.
        /// </summary>
        public UnknownProjectItemDescriptor(ProgramType_t type)
            : base(new Uri(FileIconConverter.IconFromProgramType(type), UriKind.RelativeOrAbsolute),
                    FileIconConverter.DescriptionFromProgramType(type), false, string.Format("_UnknownType{0}", (int)type), type, ProgramStorage_t.PROGRAM_INVALID,
                    ProjectItemTypeCapabilities.InternalStorageAllowed | ProjectItemTypeCapabilities.SDCardSorageAllowed, 0u, null)
        {
        }

        /// <summary>
        /// Callers receive null instead of an item.
        /// </summary>
        public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
        {
            // Don't let everything be an unknown type
            return null;
        }

        public override byte[] GetSerializedItemCRC(string itemName, System.Xml.XmlElement serializedItem, string projectFolder)
        {
            // Every serialized item of an unknown type reports the same zero checksum.
            return ItemDescriptor.ZeroCRC;
        }

        public override System.Windows.Style GetTreeViewStyle
        {
            get { return null; }
        }

        public override void OnProjectSynchronized(IProject p)
        {
            // Don't do anything
        }
    }
}
