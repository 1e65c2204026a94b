/*
 * Defines a project item with the fixed name PROJECT_DATA and the paired descriptor that registers
 * its type. The item's file name comes from the project's file, and a single static descriptor
 * gives the type its icon, display string, capabilities and allowed extension. The item has no
 * real content: creating it reports success, its CRC is always the shared zero value, and loading,
 * saving, erasing, syncing and deletion all do nothing.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Jalvador.CommunicationsLibrary;
using System.Xml;
using System.IO;
using Jalvador.MotionPerfect.LocalResources;


namespace Jalvador.MotionPerfect
{
    class RemoteProjectDataItem : ProjectItemBase
    {
        /// <summary>
        /// One static descriptor is shared by every instance and passed to the base constructor, so
        /// all these items report the same type data.
        /// </summary>
        public static readonly MyDescriptor _descriptor = new MyDescriptor();

        public RemoteProjectDataItem(IProject project)
            : base(project, "PROJECT_DATA", _descriptor, ProgramStorage_t.PROGRAM_INVALID)
        {
            // Only the file part of the project path is kept before the extension is swapped, so
            // the folder is dropped. For example, C:\Work\Demo.mpv3prj becomes Demo.mpv3rc.
            FileName = System.IO.Path.ChangeExtension(System.IO.Path.GetFileName(project.FileName), AppExtensions.s_extRemoteContentsFile);
        }

        public override void SaveAsXml(XmlWriter sw)
        {
        }

        public override void LoadFromXml(System.Xml.XmlElement element)
        {
        }

        public class MyDescriptor : FixedNameItemDescriptor
        {
            /// <summary>
            /// The capabilities combine SingleItem with InternalStorageAllowed, and the extension
            /// list holds only .mpv3rc.
            /// </summary>
            public MyDescriptor()
                : base("PROJECT_DATA", AppExtensions.s_extRemoteContentsFile,
                    new Uri(FileIconConverter.IconFromProgramType(ProgramType_t.project), UriKind.RelativeOrAbsolute), StringTable.StrRemoteProjectData,
                    false, "RemoteProjectData",
                    ProgramType_t.project, ProgramStorage_t.PROGRAM_INVALID,
                    ProjectItemTypeCapabilities.SingleItem | ProjectItemTypeCapabilities.InternalStorageAllowed, new List<string>() { AppExtensions.s_extRemoteContentsFile })
            {
            }

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                // The descriptor can't make items, so an instance can only come from the item's
                // own constructor.
                throw new NotSupportedException();
            }

            public override byte[] GetSerializedItemCRC(string itemName, System.Xml.XmlElement serializedItem, string projectFolder)
            {
                // Returning the shared zero CRC makes every serialized copy of this item report
                // the same checksum.
                return ItemDescriptor.ZeroCRC;
            }

            public override System.Windows.Style GetTreeViewStyle
            {
                get { return null; }
            }
        }

        /// <summary>
        /// Reports success without creating anything, because the item holds no content.
        /// </summary>
        public override bool CreateContent()
        {
            return true;
        }

        public override void LoadContent()
        {
        }

        public override byte[] GetCRC()
        {
            // Matches the descriptor's zero CRC, so the item's checksum never changes.
            return ItemDescriptor.ZeroCRC;
        }

        public override void SaveContentTo(string path)
        {
        }

        public override void EraseContent()
        {
        }

        public override void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
        }

        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
        }

        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
        }

        public override bool FileNeedsUpload { get; set; }

        public override void OnAddedByUser()
        {
        }

        public override void RemoveItem(ISubItem item, bool deleteLocalFiles)
        {
            // Don't let a user delete this
        }

        public override void OnDelete()
        {
            // Don't let a user delete this
        }
    }
}
