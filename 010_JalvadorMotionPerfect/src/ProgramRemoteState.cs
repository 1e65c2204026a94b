/*
 * Holds the controller-side state of one program: its code and compiled sizes, autorun and
 * affinity process numbers, and the collection of processes currently running it. Run, stop, step
 * and compile requests are forwarded to the owning controller, and the Can* properties gate them
 * on the connection and run state. Derived flags such as IsCompiled, IsAutorun and IsRunning are
 * announced only when the underlying value moves to or from zero. Changes to the process
 * collection also update editability and tell the controller whether programs are running.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using static Jalvador.CommunicationsLibrary.ErrorContext;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    public class ProgramRemoteState : RemoteStateInternal
    {


        /// <summary>
        /// Last process count recorded when the collection moved to or from empty; it is used only
        /// to detect those transitions.
        /// </summary>
        private int _processCount = 0;
        private int _autorunProcess = 0;
        private int _codeSize = 0;
        private int _compiledSize = 0;
        /// <summary>
        /// -1 means no preferred process; StepRun falls back to this value when no process is
        /// given.
        /// </summary>
        private int _processAffinity = -1;

		public ProgramRemoteState(Controller controller, string name, IProjectItemDescriptor descriptor)
			:base(controller, name, descriptor)
		{
            this.Processes = new ObservableCollectionEx<RunningProcess>();
            this.Processes.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.Processes_CollectionChanged);
			// The check runs after the base constructor and after the collection is set up, so a
			// null controller still reaches the base class first.
			if (controller == null)
			{
				throw new ArgumentNullException("controller");
			}
		}

        public override int AutorunProcess
        {
            get
            {
                return this._autorunProcess;
            }
            set
            {
                if (this._autorunProcess != value)
                {
                    this._autorunProcess = value;
                    NotifyPropertyChanged("AutorunProcess");
                    // IsAutorun is derived from this value (0 means not autorun), so its
                    // notification is raised alongside.
                    NotifyPropertyChanged("IsAutorun");
                }
            }
        }

        public override bool IsAutorun
        {
            get
            {
                return this._autorunProcess != 0;
            }
        }

        public override bool IsCompiled
        {
            get
            {
                return this._compiledSize > 0;
            }
        }

        public override bool CanBeRunMoreThanOnce
        {
            get
            {
                return true;
            }
        }

        public int CodeSize
        {
            get
            {
                return this._codeSize;
            }
            set
            {
                if (this._codeSize != value)
                {
                    this._codeSize = value;
                    NotifyPropertyChanged("CodeSize");
                }
            }
        }

        public int CompiledSize
        {
            get
            {
                return _compiledSize;
            }
            set
            {
                if (_compiledSize != value)
                {
                    var preChange = _compiledSize;
                    _compiledSize = value;
                    NotifyPropertyChanged("CompiledSize");
                    // Because the old and new values differ, the product is zero when one of them
                    // is zero, which is when IsCompiled flips. For example, 0 to 120 notifies, but
                    // 120 to 80 gives 9600 and does not.
                    if (preChange * value == 0)
                    {
                        NotifyPropertyChanged("IsCompiled");

                    }
                }
            }
        }
        // We need to avoid calling notify for a zero -> zero change
        // Only call it if there is an actul change of state


        public ObservableCollectionEx<RunningProcess> Processes { get; set; }

        public override System.Collections.Generic.IEnumerable<IRunningProcess> RunningInstances
        {
            get
            {
                return Processes;
            }
        }

        public override void Run(int processNumber)
        {
            this.Controller.RunProgram(this, processNumber);
        }

        public override bool CanRun
        {
            get
            {
                if (this.Controller == null || !this.Controller.IsConnected)
                {
                    return false;
                }
                return true;
            }
        }

        public override void Resume(int processNumber)
        {
            this.Controller.ProgramContinueRun(this, processNumber);
        }

        public override void StepRun(int processNumber)
        {
            Controller controller = this.Controller;
            // An unspecified process (-1) on a program that is not running uses the
            // ProcessAffinity value, which may itself be -1.
            if (!this.IsRunning && processNumber == -1)
            {
                processNumber = this.ProcessAffinity;
            }
            controller.ProgramStepRun(this, processNumber);
        }

        public override bool CanStepRun(int processNumber)
        {
            // A specific process number is always allowed; the connection and type checks apply
            // only to the unspecified case.
            if (processNumber != -1)
            {
                return true;
            }
            Controller controller = this.Controller;
            if (controller == null || !this.IsRunnableType || !this.IsEditableType || controller.IsConnected == false || controller.IsSynchronized == false)
            {
                return false;
            }
            return true;
        }
        public override bool IsInStepMode(int processNumber)
        {
            return base.IsInStepMode(processNumber);
        }
        public override void Stop()
        {
            Controller controller = this.Controller;
            try
            {
                // -1 asks the controller to stop the program without naming a process; a failure
                // is logged and then rethrown to the caller.
                controller.StopProgram(this, -1);
            }
            catch (Exception exception1)
            {
                Exception exception = exception1;
                Logger.LogMessage(LogMessageType.Error, string.Format(StringTable.ErrStopXErrorY, RemoteState.DisplayName, exception.Message));
                throw;
            }
        }

        public override bool CanStop
        {
            get
            {
                Controller controller = this.Controller;
                if (controller == null || !controller.IsConnected)
                {
                    return false;
                }
                // A controller that is still syncing may stop programs even though it is not yet
                // synchronized.
                if (!controller.IsSynchronized && controller.ConnectionState != ConnectionState.Syncing)
                {
                    return false;
                }
                return base.IsRunning;
            }
        }

        public override bool Compile()
        {
            Controller controller = this.Controller;
            try
            {
                // A null result means success. Otherwise the error is logged against the include
                // program and its line when the error names one, or against this program's line
                // when it does not. Exceptions are logged too and reported as false.
                MinoLinError minoLinError = controller.CompileProgram(this);
                if (minoLinError != null)
                {
                    if (string.IsNullOrEmpty(minoLinError.includeProgramName))
                    {
                        Logger.LogMessage(LogMessageType.Error, string.Format(StringTable.ErrCompileXLineYErrorZ, DisplayName, minoLinError.lineNumber, minoLinError.errorText));
                    }
                    else
                    {
                        Logger.LogMessage(LogMessageType.Error, string.Format(StringTable.ErrCompileXLineYErrorZ, minoLinError.includeProgramName, minoLinError.includeProgramLine, minoLinError.errorText));
                    }
                    return false;
                }
                else
                {

                    return true;
                }
            }
            catch (Exception exception1)
            {
                Exception exception = exception1;
                Logger.LogMessage(LogMessageType.Error, exception.Message);
                return false;
            }
        }

        public override bool CanCompile
        {
            get
            {
                Controller controller = this.Controller;
                if (controller == null || !controller.IsConnected || !controller.IsInChannelMode || base.IsRunning)
                {
                    return false;
                }
                return true;
            }
        }

        public override bool IsRunning
        {
            get
            {
                return (this.Processes.Count <= 0 ? false : true);
            }
        }


        private ProgramError _compileError;

        public ProgramError CompileError
        {
            get
            {
                return this._compileError;
            }
            set
            {
                if (value != this._compileError)
                {
                    this._compileError = value;
                    NotifyPropertyChanged("CompileError");
                    if (value != null)
                    {
                        // Recording a compile error marks the program as uncompiled, which also
                        // raises IsCompiled when the size was non-zero.
                        this.CompiledSize = 0;
                    }
                }
            }
        }

        public override int ProcessAffinity
        {
            get
            {
                return this._processAffinity;
            }
            set
            {
                if (this._processAffinity != value)
                {
                    this._processAffinity = value;
                    NotifyPropertyChanged("ProcessAffinity");
                }
            }
        }

        /// <summary>
        /// Resets all controller-side values to their defaults; clearing Processes goes through
        /// Processes_CollectionChanged, so a running program also announces it has stopped.
        /// </summary>
        public void Invalidate()
        {
            this.ProcessAffinity = -1;
            this.AutorunProcess = 0;
            this.CodeSize = 0;
            this.CompiledSize = 0;
            this.Processes.Clear();
        }

        /// <summary>
        /// Linear search that returns the first process with a matching ID, or null.
        /// </summary>
        internal RunningProcess FindProcess(int pid)
        {
            foreach (RunningProcess process in this.Processes)
            {
                if (process.ProcessID == pid)
                {
                    return process;
                }
            }
            return null;
        }

        private void Processes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Acts only when the count moves between zero and non-zero, in either direction. For
            // example, 0 to 1 and 2 to 0 pass the test, but 1 to 2 does not, and then
            // _processCount keeps 1. The program becomes uneditable while any process runs.
            if (this.Processes.Count * this._processCount == 0 && this.Processes.Count + this._processCount != 0)
            {
                this._processCount = this.Processes.Count;
                this.IsEditable = this._processCount == 0;
                NotifyPropertyChanged("IsRunning");
                NotifyPropertyChanged("RunningInstances");
                this.Controller.NotifyProgramsRunningChanged(this._processCount != 0);
            }
        }

        public class ProgramDebugCommandExecutionEventArgs : EventArgs
        {
            public DebugProgramCommandID CommandID { get; set; }
            public DebugProgramCommandStage CommandStage { get; set; }
            public int ProcessID { get; set; }
            public int CurrentLine { get; set; }
        }


        public event ProgramRemoteStateEventHandler NotifyApplyCodeChanges;

        public void RaiseNotifyApplyCodeChangesEvent(object sender)
        {
            if (NotifyApplyCodeChanges != null)
            {
                NotifyApplyCodeChanges(sender, this);
            }
        }

        public delegate void ProgramDebugCommandExecutionEventHandler (ProgramRemoteState p, ProgramDebugCommandExecutionEventArgs args);

        public event ProgramDebugCommandExecutionEventHandler NotifyDbgCommandExecution;
        public void RaiseProgramDebugCommandExecution(ProgramDebugCommandExecutionEventArgs args)
        {
            if (NotifyDbgCommandExecution != null)
            {
                NotifyDbgCommandExecution(this, args);
            }
        }
        public enum DebugProgramCommandID
        {
            Run,
            Stop,
            Step,
        }
        public enum DebugProgramCommandStage
        {
            Starting,
            Started,
            Failed
        }
        public delegate void ProgramRemoteStateEventHandler(object sender, ProgramRemoteState p);
    }
}
