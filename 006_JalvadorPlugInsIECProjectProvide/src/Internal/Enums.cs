using System;

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
    /// <summary>
    /// Codes of the project database server, as the callers name them. The native headers are not
    /// part of the code; the values follow the callers' order.
    /// </summary>
    public enum DbSrvMessage : uint
    {
        PROG_ADD_post = 1,
        PROG_DEL_post,
        PROG_REN_post,
        PROG_SCORE_post,
        TYPE_ADD_post,
        TYPE_DEL_post,
        TYPE_REN_post,
        TYPE_CHANGE_post,
        GROUP_ADD_post,
        GROUP_DEL_post,
        GROUP_REN_post,
        GROUP_SCORE_post,
        GROUP_USE_post,
        VAR_ADD_post,
        VAR_DEL_post,
        VAR_REN_post,
        VAR_PROP_post,
        VAR_SCORE_post,
        VAR_MOVE_GLOBALTOLOCAL_post,
        VAR_MOVE_LOCALTOGLOBAL_post,
        FILE_CHANGE_post,
        BINDING_CHANGE_post,
        LIB_CHANGED_post,
        TASK_COMPACT_post,
        TASK_EMPTY_post,
        CLOSEPROJECT_post,
        DNL_post,
        UPL_post,
        ERA_post,
    }

    /// <summary>Property numbers of programs and of the project in the database server.</summary>
    public enum PropertyID : uint
    {
        UserType = 2,
        NeedBuild = 9,
        LibraryName = 10,
    }

    /// <summary>Program languages as the database server stores them.</summary>
    public enum ProgramLanguage : uint
    {
        SFC = 1,
        ST,
        FBD,
        LD,
        IL,
    }

    /// <summary>Nature flags of a registered block.</summary>
    [Flags]
    public enum RegParamType : uint
    {
        FBNature_Fbd = 0x01,
        FBNature_Lad = 0x02,
        FBNature_CONFIG = 0x04,
    }

    /// <summary>Flags of a type description.</summary>
    [Flags]
    public enum TypeDescriptions : uint
    {
        TYP_TYPE_DESC_TYPE_ENUM = 0x0100,
        TYP_TYPE_DESC_TYPE_BITFIELD = 0x0200,
    }

    /// <summary>Kinds of database objects.</summary>
    public enum KindOfObject : uint
    {
        KIND_TYPE = 3,
    }

    /// <summary>Window messages the database server posts to its clients.</summary>
    public enum GlobalMsg : uint
    {
        WM_IECDBSRV = 0x0400 + 0x0500,
    }

    /// <summary>Error codes returned by the database server.</summary>
    public enum ErrorCode : int
    {
        DBSRV_Project_Already_Opened = 1,
    }

    /// <summary>Drawing styles.</summary>
    public enum DrawType
    {
        Outline = 0,
        Filled,
    }
}

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
    /// <summary>
    /// Sections of the project database that GetNbProgram/GetPrograms list: sub-programs (section 4,
    /// as ProjectItemProgram stores them) and the programs that hold structure types.
    /// </summary>
    public enum ProgramSection : uint
    {
        SubProgramType_TYPE = 4,
        ProgramType_TYPE = 8,
    }
}

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
    /// <summary>Windows messages the native editors send to their host.</summary>
    public enum WndMessage : uint
    {
        COMMAND = 0x0111,
    }
}
