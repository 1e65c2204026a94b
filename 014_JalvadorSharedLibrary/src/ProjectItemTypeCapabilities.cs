using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Capabilities are single bits, so a type's permissions are combined with OR and tested with
    /// AND.
    /// </summary>
    [Flags]
    public enum ProjectItemTypeCapabilities
    {
        None = 0,
        UserCanCreate = 1,
        InternalStorageAllowed = 2,
        SDCardSorageAllowed = 4,
        UserCanMerge = 8,
        UserCanRename = 16,
        UserCanImport = 32,
        UserCanExport = 64,
        /// <summary>
        /// SingleItem limits a project to one item of this type.
        /// </summary>
        SingleItem = 128,
        /// <summary>Items of the type can be run on the controller.</summary>
        Run = 256,
        /// <summary>Items of the type have a listing.</summary>
        HasListing = 512,
        /// <summary>Items of the type have parameters.</summary>
        HasParameters = 1024,
        /// <summary>Items of the type have a layout.</summary>
        HasLayout = 2048,
        /// <summary>Items of the type have a copy on the controller.</summary>
        HasRemote = 4096,
        DebugOnController = 8192,
        HasSubItems = 16384,
        InTreeOfPrograms = 32768,
        UploadDownload = 65536
    }
}
