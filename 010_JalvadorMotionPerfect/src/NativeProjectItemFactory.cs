/*
 * Sets up the fixed set of native project item types: basic, encrypted basic, text, MC config and
 * temp programs, together with the remote project data descriptor. They are registered with
 * ItemFactoryBase through a single shared instance. Each NativeItemDescription takes its
 * extension, icon and explainer text from its ProgramType_t and creates Program items. The MC
 * config descriptor also fixes the item name and creates Program_MC_CONFIG items. IsOwnerOf tells
 * whether a descriptor belongs to this factory by checking the instance's registered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using System.Windows;
using System.Xml;


namespace Jalvador.MotionPerfect
{
    class NativeProjectItemFactory : ItemFactoryBase
    {
        #region Construction
        /// <summary>
        /// The constructor is private; the only instance is _instance, whose descriptor list is
        /// exactly these six entries.
        /// </summary>
        private NativeProjectItemFactory() :base(new ItemDescriptor[]{
            _cidBAS, _cidEBAS, _cidTXT, _cidMCConfig, _cidTEMP, 
            RemoteProjectDataItem._descriptor})
        {
        }
        #endregion
        #region Features
        /// <summary>
        /// Anything that is not an ItemDescriptor, including null, returns false without touching
        /// the instance; anything else must be one of the registered descriptors.
        /// </summary>
        public static bool IsOwnerOf(IItemDescriptorBase descriptor)
        {
            if (!(descriptor is ItemDescriptor))
            {
                return false;
            }

            return Instance.ItemDescriptions.Contains( descriptor as ItemDescriptor);
        }
        public static NativeProjectItemFactory Instance
        {
            get { return _instance; }
        }
        #endregion
        #region ItemDescriptor
        /// <summary>What the user may do with a native program besides debugging it: create, rename, import and
        /// export it, in either storage.</summary>
        private const ProjectItemTypeCapabilities CreateOpenCompile = ProjectItemTypeCapabilities.UserCanCreate
            | ProjectItemTypeCapabilities.UserCanRename | ProjectItemTypeCapabilities.UserCanImport | ProjectItemTypeCapabilities.UserCanExport
            | ProjectItemTypeCapabilities.InternalStorageAllowed | ProjectItemTypeCapabilities.SDCardSorageAllowed;
        private const ProjectItemTypeCapabilities UploadDownload = ProjectItemTypeCapabilities.UploadDownload;
        public class NativeItemDescription : FixedSuffixItemDescriptor
        {
            /// <summary>
            /// Every native description uses internal storage, cannot be duplicated, and is named
            /// after its enum value. canCreateTestOrder is passed through as canCreateTestOrderId.
            /// </summary>
            public NativeItemDescription(
                ProgramType_t type,
                uint canCreateTestOrder,
                ProjectItemTypeCapabilities capabilities,
                List<string> fileExtensions) :
                base(
                    file_ext: Program.GetFileExtension(type),
                    smallIconUri: new System.Uri(FileIconConverter.IconFromProgramType(type), UriKind.RelativeOrAbsolute),
                    explainerText: FileIconConverter.DescriptionFromProgramType(type),
                    canBeDuplicated: false,
                    name: type.ToString(),
                    type: type,
                    storage: ProgramStorage_t.internalStorage,
                    capabilities: capabilities,
                    canCreateTestOrderId: canCreateTestOrder,
                    fileExtensions: fileExtensions)
            {
            }

            /// <summary>
            /// The storage argument is ignored. The project is cast with "as", so a project that is
            /// not a Project reaches the Program constructor as null.
            /// </summary>
            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program(project as Project, this, name);
            }
            public override byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
            {
                // The CRC is computed by Program, using this descriptor's program type.
                return Program.GetItemCRC(itemName, serializedItem, Type, projectFolder);
            }
            public override System.Windows.Style GetTreeViewStyle
            {
                get
                {
                    return ProgramTreeCommands.Instance["NativeItemTreeViewItemStyle"] as System.Windows.Style;
                }
            }
        }
        public class MCConfigItemDescriptor : FixedNameItemDescriptor
        {
            /// <summary>
            /// The one item name this descriptor allows; the constructor derives FixedItemName from
            /// it through the base class.
            /// </summary>
            public const string mcConfigName      = "MC_CONFIG";
            private const ProgramType_t mcConfigType = ProgramType_t.mcConfig;
            public MCConfigItemDescriptor() :
                base(
                    mcConfigName,
                    Program.GetFileExtension(mcConfigType),
                    new Uri(FileIconConverter.IconFromProgramType(mcConfigType)),
                    FileIconConverter.DescriptionFromProgramType(mcConfigType),
                    false,
                    mcConfigType.ToString(),
                    mcConfigType,
                    ProgramStorage_t.internalStorage,
                    ProjectItemTypeCapabilities.DebugOnController | CreateOpenCompile | ProjectItemTypeCapabilities.UploadDownload,
                    new List<string>() { Program.GetFileExtension(mcConfigType) })
            {
                FixedItemName = base.GetNameNoSuffix(mcConfigName);
            }
            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program_MC_CONFIG(project as Project, this, name);
            }
            public override byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
            {
                return Program.GetItemCRC(itemName, serializedItem, Type, projectFolder);
            }
            public override System.Windows.Style GetTreeViewStyle
            {
                get
                {
                    return ProgramTreeCommands.Instance["NativeItemTreeViewItemStyle"] as System.Windows.Style;
                }
            }
        }
        /// <summary>
        /// Basic and text programs get DebugOnController; encrypted basic and temp files get only
        /// the user capabilities plus upload/download.
        /// </summary>
        public static readonly ItemDescriptor _cidBAS = new NativeItemDescription(
                        Jalvador.CommunicationsLibrary.ProgramType_t.basic,
                        1,
                        ProjectItemTypeCapabilities.UploadDownload | ProjectItemTypeCapabilities.DebugOnController | CreateOpenCompile,
                        new List<string>() { Program.GetFileExtension(ProgramType_t.basic) }             // because extensions are fixed in item descriptor there is no possibility for conflict
                    );
        public static readonly ItemDescriptor _cidEBAS  = new NativeItemDescription(
                        CommunicationsLibrary.ProgramType_t.encryptedBasic,
                        1,
                        CreateOpenCompile | UploadDownload,
                        new List<string>() { Program.GetFileExtension(ProgramType_t.encryptedBasic) });

        public static readonly ItemDescriptor _cidTXT   = new NativeItemDescription(
                        CommunicationsLibrary.ProgramType_t.textFile,
                        1,
                        ProjectItemTypeCapabilities.UploadDownload | ProjectItemTypeCapabilities.DebugOnController | CreateOpenCompile,
                        new List<string>() { Program.GetFileExtension(ProgramType_t.textFile) });

        public static readonly ItemDescriptor _cidMCConfig = new MCConfigItemDescriptor( );

        /// <summary>
        /// Temp files share the same capabilities as encrypted basic: no debugging on the
        /// controller.
        /// </summary>
        public static readonly ItemDescriptor _cidTEMP = new NativeItemDescription(ProgramType_t.tempFile, 1, CreateOpenCompile | UploadDownload, new List<string>() { Program.GetFileExtension(ProgramType_t.tempFile) });
        /// <summary>
        /// Declared after the descriptors on purpose. Static initializers run in textual order, so
        /// the descriptors already exist when the private constructor passes them to the base;
        /// placed above them, it would register nulls.
        /// </summary>
        private static NativeProjectItemFactory _instance = new NativeProjectItemFactory();
        #endregion
    }
}
