using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// The host's view of an IEC program as a sub item of its task or library. Made either for an
    /// existing program, or (by the item factory) with a name only: the program is then created in
    /// the IEC project when the host reports the sub item as added by the user.
    /// </summary>
    public class ProgramSubItem : ISubItem
    {
        private readonly IECProject _project;
        private readonly IECControllerItemFactory.IECSubItemDescriptor _descriptor;
        private ProjectItemProgram _program;
        private readonly string _name;

        public ProgramSubItem(IECProject project, IECControllerItemFactory.IECSubItemDescriptor descriptor, ProjectItemProgram program)
        {
            _project = project;
            _descriptor = descriptor;
            _program = program;
        }

        public ProgramSubItem(IECProject project, IECControllerItemFactory.IECSubItemDescriptor descriptor, string name)
        {
            _project = project;
            _descriptor = descriptor;
            _name = name;
        }

        public ProjectItemProgram Program { get { return _program; } }

        public IECControllerItemFactory.IECSubItemDescriptor ProgramDescriptor { get { return _descriptor; } }

        public ISubItemDescriptor Descriptor { get { return _descriptor; } }

        IItemDescriptorBase IItemBase.Descriptor { get { return _descriptor; } }

        public IProjectItem Parent { get { return _project; } }

        public string DisplayName
        {
            get { return _program != null ? _program.DisplayName : _name; }
        }

        public string ItemName
        {
            get { return FileName; }
        }

        public string FileName
        {
            get { return _descriptor != null ? _descriptor.GetFileName(DisplayName) : DisplayName; }
        }

        public string FileNameAndPath
        {
            get { return Path.Combine(_project.IECProjectPath, FileName); }
        }

        public IEnumerable<IItemBase> ChildItems
        {
            get { return Enumerable.Empty<IItemBase>(); }
        }

        /// <summary>A sub item made from a name gets its program now, in the language of its descriptor.</summary>
        public void OnAddedByUser()
        {
            if (_program == null && _descriptor != null)
                _program = _project.AddNewProgram(_name, string.Empty, _descriptor.ProgramLanguage, ProgramExecutionType.Main, this, false);
        }

        public void RemoveItem(ISubItem item, bool deleteLocalFiles)
        {
            ProgramSubItem sub = item as ProgramSubItem;
            if (sub != null && sub.Program != null)
                _project.DeleteProgram(sub.Program);
        }

        public void OnDelete()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Dispose()
        {
        }
    }
}
