/*
 * Holds one entry in a project check, pairing a local project item with a remote state, either of
 * which may be null. Name, display name, type, storage, descriptor and encryption are read from
 * the local item when there is one and from the remote state otherwise. Each entry keeps a link to
 * its parent ProjectCheckItem and a sync Action that starts as Ignore. MergedFile and
 * SpecialProcessing are slots for other code to fill.
 */
using System;
using Jalvador.SharedLibrary;
using CommunicationsLibrary = Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    public class ProgramCheckItem : NotifyPropertyChangedBase
    {
        private ProjectItemSyncAction _action;

        public ProjectItemSyncAction Action
        {
            get { return _action; }
            set
            {
                if (_action != value)
                {
                    _action = value;
                    NotifyPropertyChanged("Action");
                }
            }
        }

        /// <summary>
        /// This is false for a new item, because the constructor sets Ignore.
        /// </summary>
        public bool HasAction
        {
            get { return Action != ProjectItemSyncAction.Ignore; }
        }

        public ProjectCheckItem Parent { get; set; }

        public IProjectItem ProjectItem { get; set; }

        /// <summary>
        /// The three side predicates below never hold together. When both sides are null, none of
        /// them is true.
        /// </summary>
        public bool IsLocalSideOnly
        {
            get { return ProjectItem != null && RemoteState == null; }
        }

        public bool IsRemoteSideOnly
        {
            get { return ProjectItem == null && RemoteState != null; }
        }

        public bool IsBothSides
        {
            get { return ProjectItem != null && RemoteState != null; }
        }

        public String Name
        {
            // At least one side must be set, because the remote state is used whenever the local
            // item is null. The same rule holds for every accessor down to IsEncrypted.
            get { return (ProjectItem == null) ? RemoteState.ItemName : ProjectItem.ItemName; }
        }

        public String DisplayName
        {
            get { return (ProjectItem == null) ? RemoteState.DisplayName : ProjectItem.DisplayName; }
        }

        public CommunicationsLibrary.ProgramType_t Type
        {
            get { return (ProjectItem == null) ? RemoteState.Type : ProjectItem.Type; }
        }

        public CommunicationsLibrary.ProgramStorage_t Storage
        {
            get { return (ProjectItem == null) ? RemoteState.Storage : ProjectItem.Storage; }
        }

        public IProjectItemDescriptor Descriptor
        {
            get { return (ProjectItem == null) ? RemoteState.Descriptor : ProjectItem.Descriptor; }
        }

        public bool IsEncrypted
        {
            get
            {
                // Encryption is judged only from the program type, taken from the local item when
                // there is one.
                CommunicationsLibrary.ProgramType_t itemType = ProjectItem != null
                                                                   ? ProjectItem.Type
                                                                   : RemoteState.Type;
                return itemType.IsEncrypted();
            }
        }

        public RemoteStateBase RemoteState { get; set; }

        public String MergedFile { get; set; }

        /// <summary>
        /// This is an optional callback that takes the item and returns an OperationResult. It
        /// stays null unless something assigns it.
        /// </summary>
        public Func<ProgramCheckItem, OperationResult> SpecialProcessing { get; set; }

        public ProgramCheckItem(ProjectCheckItem parent)
        {
            Parent = parent;
            Action = ProjectItemSyncAction.Ignore;
        }
    }
}
