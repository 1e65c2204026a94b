using System;
using System.Linq;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// A user data type of the project: a structure (kept in the database as a program of the type
    /// section, with its members in a group of the same name), an enumeration or a bit field.
    /// </summary>
    public abstract class ProjectItemType : IECItem
    {
        protected ProjectItemType(IECProject project, uint itemID)
            : base(project, itemID)
        {
        }

        public override bool IsLocked
        {
            get { return DBSrv.IsObjectLocked(ItemID) != 0; }
            set { }
        }
    }

    /// <summary>A structure type; its members are the variables of the group named as the type.</summary>
    public class ProjectItemTypeStruct : ProjectItemType
    {
        public ProjectItemTypeStruct(IECProject project, uint itemID)
            : base(project, itemID)
        {
        }

        /// <summary>
        /// Creates the structure in the database: a program of the type section marked by its
        /// user-type property; the database then reports it (and its member group) as added.
        /// </summary>
        public ProjectItemTypeStruct(IECProject project, string name, string desc)
            : base(project, uint.MaxValue)
        {
            ItemID = DBSrv.CreateProgram(project.DbClient, project.ProjectID, (uint)ProgramLanguage.ST, (uint)ProgramSection.ProgramType_TYPE, 0, name);
            if (ItemID == 0)
                throw new ApplicationException(string.Format(Properties.Localizable.FormatCantCreateProgram, name));
            DBSrv.SetProperty(project.DbClient, project.ProjectID, ItemID, (uint)PropertyID.UserType, "1");
            if (!string.IsNullOrEmpty(desc))
                Description = desc;
        }

        public override string DisplayName
        {
            get
            {
                uint section = 0, language = 0, location = 0;
                return PtrToString.PtrToStringAnsi(DBSrv.GetProgramDesc(IECProject.DbClient, IECProject.ProjectID, ItemID, ref section, ref language, ref location)) ?? string.Empty;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || value == DisplayName)
                    return;
                if (DBSrv.RenameProgram(IECProject.DbClient, IECProject.ProjectID, ItemID, value) == 0)
                    NotifyPropertyChanged("DisplayName");
            }
        }

        public ProjectItemGroup Members
        {
            get { return IECProject.FindGroup(DisplayName); }
        }
    }

    /// <summary>A type of the database's type list (enumeration or bit field).</summary>
    public abstract class ProjectItemTypeListed : ProjectItemType
    {
        protected ProjectItemTypeListed(IECProject project, uint itemID)
            : base(project, itemID)
        {
        }

        /// <summary>Creates the type in the database with the given kind flag and definition.</summary>
        protected ProjectItemTypeListed(IECProject project, string name, TypeDescriptions kind, string definition)
            : base(project, uint.MaxValue)
        {
            ItemID = DBSrv.CreateType(project.DbClient, project.ProjectID, name, (uint)kind, definition);
            if (ItemID == 0)
                throw new ApplicationException(string.Format(Properties.Localizable.FormatCantCreateProgram, name));
        }

        public override string DisplayName
        {
            get
            {
                uint flags = 0;
                return PtrToString.PtrToStringAnsi(DBSrv.GetTypeDesc(IECProject.DbClient, IECProject.ProjectID, ItemID, ref flags)) ?? string.Empty;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || value == DisplayName)
                    return;
                if (DBSrv.RenameType(IECProject.DbClient, IECProject.ProjectID, ItemID, value) == 0)
                    NotifyPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// The definition text (property 1): the elements separated by tabs and enclosed in
        /// parentheses, e.g. "(RED\tGREEN)".
        /// </summary>
        public string Definition
        {
            get { return DBSrv.GetProperty(IECProject.DbClient, IECProject.ProjectID, ItemID, 1) ?? string.Empty; }
            set
            {
                DBSrv.SetProperty(IECProject.DbClient, IECProject.ProjectID, ItemID, 1, value);
                IECProject.SetDirty();
                NotifyPropertyChanged("Definition");
            }
        }

        /// <summary>The elements of the definition.</summary>
        public string[] Elements
        {
            get { return Definition.Trim('(', ')').Split(new char[] { '\t', ',' }, StringSplitOptions.RemoveEmptyEntries); }
            set { Definition = "(" + string.Join("\t", value ?? new string[0]) + ")"; }
        }
    }

    /// <summary>An enumeration type.</summary>
    public class ProjectItemTypeEnum : ProjectItemTypeListed
    {
        public ProjectItemTypeEnum(IECProject project, uint itemID)
            : base(project, itemID)
        {
        }

        public ProjectItemTypeEnum(IECProject project, string name, System.Collections.Generic.List<string> values)
            : base(project, name, TypeDescriptions.TYP_TYPE_DESC_TYPE_ENUM, "(" + string.Join("\t", values) + ")")
        {
        }

        public string[] EnumValues
        {
            get { return Elements; }
        }
    }

    /// <summary>A bit field type; each element names one bit, in order from bit 0.</summary>
    public class ProjectItemTypeBitField : ProjectItemTypeListed
    {
        public ProjectItemTypeBitField(IECProject project, uint itemID)
            : base(project, itemID)
        {
        }

        /// <summary>A new bit field over a BOOL-compatible base type, with no named bits yet.</summary>
        public ProjectItemTypeBitField(IECProject project, string name, string baseName)
            : base(project, name, TypeDescriptions.TYP_TYPE_DESC_TYPE_BITFIELD, "()")
        {
            DBSrv.SetProperty(project.DbClient, project.ProjectID, ItemID, (uint)PropertyID.UserType, baseName);
        }

        /// <summary>One named bit of the field.</summary>
        public class Bit
        {
            public Bit(int index, string name)
            {
                Index = index;
                Name = name;
            }

            public int Index { get; private set; }
            public string Name { get; set; }
        }

        public Bit[] Bits
        {
            get { return Elements.Select((n, i) => new Bit(i, n)).ToArray(); }
        }
    }
}
