/*
 * Models items as the controller's directory listing reports them. The base class keeps the
 * controller, name, descriptor and storage, derives Type and DisplayName from the descriptor, with
 * fallbacks when it is null, and removes or renames the item on the controller.
 * RemoteStateInternal adds a runnable surface whose defaults report nothing running and reject run
 * commands, for subclasses to override; RemoteStateSDCard adds the listed file size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// An item as it exists on the controller (program in its memory or file on its SD card), as
    /// the controller's directory listing reports it.
    /// </summary>
    public abstract class RemoteStateBase : NotifyPropertyChangedBase, IProjectItemRemoteState
    {
        private string _itemName;
        /// <summary>
        /// Starts true: an item counts as editable until it is reported open on the controller.
        /// </summary>
        private bool _isEditable = true;

        protected RemoteStateBase(Controller controller, string name, IProjectItemDescriptor descriptor, ProgramStorage_t storage)
        {
            Controller = controller;
            _itemName = name;
            Descriptor = descriptor;
            Storage = storage;
        }

        public Controller Controller { get; private set; }
        IController IProjectItemRemoteState.Controller { get { return Controller; } }
        public IProjectItemDescriptor Descriptor { get; private set; }
        public ProgramStorage_t Storage { get; private set; }

        public ProgramType_t Type
        {
            // A null descriptor yields invalid rather than throwing.
            get { return Descriptor == null ? ProgramType_t.invalid : Descriptor.Type; }
        }

        public string ItemName
        {
            get { return _itemName; }
            protected set
            {
                // Both names are raised because DisplayName is computed from _itemName; nothing is
                // raised when the value is unchanged.
                if (_itemName != value)
                {
                    _itemName = value;
                    NotifyPropertyChanged("ItemName");
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        public string DisplayName
        {
            get { return Descriptor == null ? _itemName : Descriptor.GetDisplayName(_itemName); }
        }

        /// <summary>
        /// False while the controller has the item open (a program running, a file opened).
        /// </summary>
        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    NotifyPropertyChanged("IsEditable");
                }
            }
        }

        public bool IsRunnableType { get { return Type.IsRunnableType(); } }
        public bool IsEditableType { get { return Type.IsEditableType(); } }
        public bool IsAutoRunnableType { get { return Type.IsAutoRunnableType(); } }

        /// <summary>
        /// Defaults for items without autorun: getters report no autorun and not running, and the
        /// setters drop the value.
        /// </summary>
        public virtual int AutorunProcess { get { return 0; } set { } }
        public virtual bool IsAutorun { get { return false; } set { } }
        public virtual bool IsRunning { get { return false; } }

        public void Remove()
        {
            // The item is found on the controller by its current ItemName and Storage.
            Controller.RemoveTmpFile(ItemName, Storage);
        }

        /// <summary>
        /// Renames the item on the controller; the caller refreshes the directory afterwards.
        /// </summary>
        public void Rename(string newName)
        {
            // The new name goes through the descriptor's GetItemName, so the name sent and the one
            // stored afterwards are in the same form.
            newName = Descriptor == null ? newName : Descriptor.GetItemName(newName);
            // Old name and controller are captured before the operation, since ItemName is
            // replaced once it finishes.
            string oldName = ItemName;
            Controller controller = Controller;
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                CancelableOperation.Progress.LogMessage(string.Format(StringTable.MsgRenamingProgramXtoY, oldName, newName));
                bool ok;
                // SD card files are renamed with FILE REN inside the project items folder while
                // the controller is locked; the using blocks undo the folder change before
                // releasing the lock. Internal items use RENAME.
                if (Storage == ProgramStorage_t.sdcardStorage)
                {
                    using (new Controller.mcLocker(controller))
                    using (new Controller.mcProjectItemsFolderChanger(controller, oc))
                        ok = FILE.ExecuteREN(controller.CommandQueue, oldName, newName, oc);
                }
                else
                {
                    ok = RENAME.Execute(controller.CommandQueue, oldName, newName, oc);
                }
                // A failed command surfaces as an ApplicationException carrying the controller's
                // error text.
                if (!ok)
                    throw new ApplicationException(oc.Error.ErrorString);
            }, new SimpleCommunicationsContext(), 100);
            // Reached only when ExecuteInThread returns normally, so the local name changes after
            // the controller has accepted the rename.
            ItemName = newName;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// An item in the controller's own memory. Items of a kind the IDE does not run (unknown types)
    /// are of this class itself; programs are <see cref="ProgramRemoteState"/>.
    /// </summary>
    public class RemoteStateInternal : RemoteStateBase, IRunnableItem
    {
        public RemoteStateInternal(Controller controller, string name, IProjectItemDescriptor descriptor)
            : base(controller, name, descriptor, ProgramStorage_t.internalStorage)
        {
        }

        public IProjectItemRemoteState RemoteState { get { return this; } }

        public virtual bool IsCompiled { get { return false; } }
        public virtual bool CanBeRunMoreThanOnce { get { return false; } }
        public virtual int ProcessAffinity { get { return -1; } set { } }
        public virtual IEnumerable<IRunningProcess> RunningInstances { get { return Enumerable.Empty<IRunningProcess>(); } }
        /// <summary>
        /// True as soon as one instance runs; the base class lists none, so it reports false until
        /// a subclass supplies instances.
        /// </summary>
        public override bool IsRunning { get { return RunningInstances.Any(); } }

        public virtual bool CanRun { get { return false; } }
        public virtual bool CanStop { get { return false; } }
        public virtual bool CanCompile { get { return false; } }
        public virtual bool CanStepRun(int processNumber) { return false; }

        public virtual bool IsInStepMode(int processNumber)
        {
            // A processNumber of -1 matches an instance on any process; otherwise only the
            // instance with that ProcessID counts.
            return RunningInstances.Any(p => p.InStepMode && (processNumber == -1 || p.ProcessID == processNumber));
        }

        /// <summary>
        /// These throw in the base class, consistent with CanRun, CanStop and CanStepRun returning
        /// false here.
        /// </summary>
        public virtual void Run(int processNumber) { throw new NotSupportedException(); }
        public virtual void Stop() { throw new NotSupportedException(); }
        public virtual void Resume(int processNumber) { throw new NotSupportedException(); }
        public virtual void StepRun(int processNumber) { throw new NotSupportedException(); }
        public virtual bool Compile() { return false; }
    }

    /// <summary>
    /// A file in the controller's SD card project folder (MC_FILES).
    /// </summary>
    public class RemoteStateSDCard : RemoteStateBase
    {
        public RemoteStateSDCard(Controller controller, string name, IProjectItemDescriptor descriptor, long fileSize)
            : base(controller, name, descriptor, ProgramStorage_t.sdcardStorage)
        {
            // Taken from the directory listing at construction and never changed afterwards.
            FileSize = fileSize;
        }

        public long FileSize { get; private set; }
    }
}
