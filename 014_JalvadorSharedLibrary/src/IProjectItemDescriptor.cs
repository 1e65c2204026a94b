/*
 * Describes one kind of project item: its type name, program type, default storage and
 * capabilities. It checks which nullable types and storages it accepts and creates items. It can
 * compute a CRC for a serialized item from its XML element and project folder, and it supplies a
 * tree-view style, an upload check action and a project-synchronized callback.
 */
using System.Xml;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    ///<summary>
    ///Describes a specific project item.
    ///</summary>
    public interface IProjectItemDescriptor : IItemDescriptorBase
    {
        string ItemType { get; }
        ProgramType_t Type { get; }
        ProgramStorage_t DefaultStorage { get; }
        ProjectItemTypeCapabilities Capabilities { get; }

        bool IsTypeOK(ProgramType_t? type);
        bool IsStorageOK(ProgramStorage_t? storage);

        IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage);

        bool IsDescriptorOfItem(string name, ProgramType_t? type, ProgramStorage_t? storage);

        uint CanCreateTestOrder { get; }

        byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder); 

        System.Windows.Style GetTreeViewStyle { get; }

        CheckOnUpload ActionOnUpload { get; }

        void OnProjectSynchronized(IProject p);
    }
}
