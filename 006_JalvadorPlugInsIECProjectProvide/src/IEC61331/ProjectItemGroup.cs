using System;
using System.Collections.ObjectModel;
using System.Linq;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.Properties;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// A group of variables of the project database: "(Global)", "(Retain)", the local variables of
    /// a program (named as the program) or the members of a structure (named as the structure).
    /// </summary>
    public class ProjectItemGroup : IECItem
    {
        private readonly ObservableCollection<ProjectItemVar> _variables = new ObservableCollection<ProjectItemVar>();
        private readonly bool _isSystem;
        private string _systemName;

        public ProjectItemGroup(IECProject project, uint itemID)
            : base(project, itemID)
        {
        }

        /// <summary>A group of the block registry (system block), kept in memory only.</summary>
        public ProjectItemGroup(IECProject project, uint itemID, bool isSystem)
            : base(project, itemID)
        {
            _isSystem = isSystem;
        }

        public ObservableCollection<ProjectItemVar> Variables
        {
            get { return _variables; }
        }

        public override string DisplayName
        {
            get
            {
                if (_isSystem)
                    return _systemName ?? string.Empty;
                uint kind = 0;
                return PtrToString.PtrToStringAnsi(DBSrv.GetGroupDesc(IECProject.DbClient, IECProject.ProjectID, ItemID, ref kind)) ?? string.Empty;
            }
            set
            {
                if (_isSystem)
                {
                    _systemName = value;
                    return;
                }
                if (string.IsNullOrEmpty(value) || value == DisplayName)
                    return;
                if (DBSrv.RenameGroup(IECProject.DbClient, IECProject.ProjectID, ItemID, value) == 0)
                {
                    IECProject.SetDirty();
                    NotifyPropertyChanged("DisplayName");
                    NotifyPropertyChanged("DisplayNameForUI");
                }
            }
        }

        /// <summary>The name shown to the user: a program's group shows the program's name, the others theirs.</summary>
        public string DisplayNameForUI
        {
            get { return DisplayName; }
        }

        public override bool IsLocked
        {
            get { return false; }
            set { }
        }

        /// <summary>The group holds the members of a structure type.</summary>
        public bool IsStructure
        {
            get { return IECProject.Types.OfType<ProjectItemTypeStruct>().Any(t => t.DisplayName == DisplayName); }
        }

        /// <summary>The group holds the variables of a user function block.</summary>
        public bool IsUDFBGroup
        {
            get { return IECProject.Programs.Any(p => p.IsUDFB && p.DisplayName == DisplayName); }
        }

        /// <summary>The group holds the variables of a sub-program.</summary>
        public bool IsSubProgGroup
        {
            get { return IECProject.Programs.Any(p => p.IsSubProgram && p.DisplayName == DisplayName); }
        }

        public void AddVariable(ProjectItemVar var)
        {
            if (!_variables.Contains(var))
                _variables.Add(var);
        }

        public void DeleteVariable(ProjectItemVar var)
        {
            if (_variables.Remove(var))
                var.Dispose();
        }

        public ProjectItemVar FindVariable(string name)
        {
            return _variables.FirstOrDefault(v => string.Compare(v.DisplayName, name, true) == 0);
        }

        /// <summary>
        /// A variable was added to or removed from the database: the group takes it when the
        /// database places it in this group, and drops it when it is gone from this group.
        /// </summary>
        public void OnVarAddRemove(uint varID)
        {
            ProjectItemVar existing = _variables.FirstOrDefault(v => v.ItemID == varID);
            uint group = DBSrv.GetVarGroup(IECProject.DbClient, IECProject.ProjectID, varID);
            if (group == ItemID && existing == null)
            {
                ProjectItemVar var = new ProjectItemVar(IECProject, varID, this);
                if (!var.IsSystem)
                    _variables.Add(var);
            }
            else if (group != ItemID && existing != null)
            {
                _variables.Remove(existing);
                existing.Dispose();
            }
        }

        public override string ItemType
        {
            get { return Localizable.TitleVariables; }
        }

        protected override void OnDispose(bool isDisposing)
        {
            foreach (ProjectItemVar v in _variables.ToList())
                v.Dispose();
            _variables.Clear();
            base.OnDispose(isDisposing);
        }
    }
}
