using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    /// <summary>
    /// The comparison of a project with the programs on its controller: one ProgramCheckItem per
    /// program found on either side, each with the action that brings both sides together.
    /// Build compares, the SetAction_ methods or the check window choose, Resolve carries out.
    /// </summary>
    public class ProjectCheckItem : NotifyPropertyChangedBase
    {
        private readonly ObservableCollection<ProgramCheckItem> _progChecks = new ObservableCollection<ProgramCheckItem>();
        private Controller _controller;
        private Project _project;

        public ProjectCheckItem()
        {
            RemoteProjectDataAction = ProjectItemSyncAction.Ignore;
        }

        public IEnumerable<ProgramCheckItem> ProgChecks
        {
            get { return _progChecks; }
        }

        /// <summary>
        /// What happens to the controller's project data (PROJECT_DATA) on Resolve.
        /// </summary>
        public ProjectItemSyncAction RemoteProjectDataAction { get; private set; }

        /// <summary>
        /// The keys of the encryption groups of encrypted programs sent to the controller.
        /// </summary>
        public ProjectKeyRegistry EncryptionKeys { get; set; }

        /// <summary>
        /// True when every program has an action (Ignore for those that already match).
        /// </summary>
        public bool HasAction
        {
            get { return _progChecks.All(p => p.Action != ProjectItemSyncAction.Undefined); }
        }

        /// <summary>
        /// Pairs the project's programs with the controller's by name and storage; a pair whose
        /// checksums match gets Ignore, every other entry is left Undefined.
        /// </summary>
        public void Build(Controller controller, Project project)
        {
            _controller = controller;
            _project = project;
            _progChecks.Clear();

            var both = new List<ProgramCheckItem>();
            foreach (IProjectItem item in project.Programs)
            {
                RemoteStateBase rs = controller.FindRemoteStateForItem(item);
                var pc = new ProgramCheckItem(this) { ProjectItem = item, RemoteState = rs, Action = ProjectItemSyncAction.Undefined };
                _progChecks.Add(pc);
                if (rs != null)
                    both.Add(pc);
            }

            foreach (RemoteStateBase rs in controller.RemoteStates.OfType<RemoteStateBase>())
            {
                if (rs.Type == ProgramType_t.project)
                    continue;
                if (_progChecks.Any(p => p.RemoteState == rs))
                    continue;
                _progChecks.Add(new ProgramCheckItem(this) { RemoteState = rs, Action = ProjectItemSyncAction.Undefined });
            }

            if (both.Count > 0)
            {
                var entries = both.Select(p => p.ProjectItem.Type.IsEncrypted()
                    ? new ProgramProtocol.ProgramEntry(p.ProjectItem.FileNameAndPath, p.ProjectItem.EncryptionCRC, p.ProjectItem.ItemName, p.ProjectItem.Type, p.ProjectItem.Storage)
                    : new ProgramProtocol.ProgramEntry(p.ProjectItem.FileNameAndPath, p.ProjectItem.ItemName, p.ProjectItem.Type, p.ProjectItem.Storage)).ToList();
                controller.ProgramCRCCheck(entries);
                for (int i = 0; i < both.Count; i++)
                {
                    if (entries[i].success)
                        both[i].Action = ProjectItemSyncAction.Ignore;
                }
            }
            NotifyPropertyChanged("ProgChecks");
        }

        /// <summary>
        /// Makes one side a copy of the other: to the controller (true) every project program is
        /// sent and every other controller program removed; to the project (false) the reverse.
        /// Programs that already match stay Ignore.
        /// </summary>
        public void SetAction_CopyAllTo(bool toController)
        {
            foreach (ProgramCheckItem pc in _progChecks)
            {
                if (pc.IsBothSides && pc.Action == ProjectItemSyncAction.Ignore)
                    continue;
                if (toController)
                    pc.Action = pc.ProjectItem != null ? ProjectItemSyncAction.CopyToController : ProjectItemSyncAction.Remove;
                else
                    pc.Action = pc.RemoteState != null ? ProjectItemSyncAction.CopyToProject : ProjectItemSyncAction.Remove;
            }
            NotifyPropertyChanged("HasAction");
        }

        public void SetAction_RemoteProjectData(ProjectItemSyncAction action)
        {
            RemoteProjectDataAction = action;
        }

        /// <summary>
        /// Carries out the chosen actions. Returns None when all went through, Error when a
        /// transfer failed (the rest is not attempted).
        /// </summary>
        public OperationResult Resolve(ProjectCreateMethod method)
        {
            foreach (ProgramCheckItem pc in _progChecks.ToList())
            {
                OperationResult result = pc.SpecialProcessing != null ? pc.SpecialProcessing(pc) : ResolveItem(pc);
                if (result != OperationResult.None && result != OperationResult.OK)
                    return result;
            }

            if (RemoteProjectDataAction == ProjectItemSyncAction.Remove)
            {
                RemoteStateBase rs = _controller.RemoteStates.OfType<RemoteStateBase>().FirstOrDefault(r => r.Type == ProgramType_t.project);
                if (rs != null)
                    rs.Remove();
                _controller.RemoteProjectData.Reset();
            }
            return OperationResult.None;
        }

        private OperationResult ResolveItem(ProgramCheckItem pc)
        {
            IProjectItem item = pc.ProjectItem;
            switch (pc.Action)
            {
                case ProjectItemSyncAction.CopyToController:
                    if (item.Type.IsEncrypted() && EncryptionKeys != null)
                        EncryptionKeys.SetControllerKeyForGroup(item.EncryptionGroup ?? string.Empty, _controller);
                    if (!_controller.TransferToControllerAndSync(item, true))
                        return OperationResult.Error;
                    break;

                case ProjectItemSyncAction.CopyToProject:
                    if (item == null)
                    {
                        item = pc.RemoteState.Descriptor.CreateProjectItem(_project, pc.RemoteState.ItemName, pc.RemoteState.Storage);
                        if (item == null)
                            return OperationResult.Error;
                        _project.AddItem(item);
                        pc.ProjectItem = item;
                    }
                    if (!_controller.TransferFromController(item))
                        return OperationResult.Error;
                    item.RemoteState = pc.RemoteState;
                    item.LoadContent();
                    break;

                case ProjectItemSyncAction.Merged:
                    if (!string.IsNullOrEmpty(pc.MergedFile) && File.Exists(pc.MergedFile))
                        File.Copy(pc.MergedFile, item.FileNameAndPath, true);
                    item.LoadContent();
                    if (!_controller.TransferToControllerAndSync(item, true))
                        return OperationResult.Error;
                    break;

                case ProjectItemSyncAction.Remove:
                    if (pc.RemoteState != null)
                        pc.RemoteState.Remove();
                    else if (item != null)
                        _project.RemoveItem(item, true);
                    return OperationResult.None;

                case ProjectItemSyncAction.Ignore:
                    if (item != null && pc.RemoteState != null)
                        item.RemoteState = pc.RemoteState;
                    break;

                default:
                    return OperationResult.None;
            }

            if (item != null)
                item.SynchronizeMetadata(_controller, pc.Action);
            return OperationResult.None;
        }
    }
}
