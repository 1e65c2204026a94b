using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A program item that can be compiled, run, stepped and stopped on the controller.
    /// </summary>
    public interface IRunnableItem : INamedItem, INotifyPropertyChanged
    {
        bool IsCompiled { get; }
        bool IsRunning { get; }
        /// <summary>
        /// When false, a program that is already running must not be started on a second process.
        /// </summary>
        bool CanBeRunMoreThanOnce { get; }
        bool IsAutorun { get; }
        /// <summary>
        /// Process number the program is bound to when it is run.
        /// </summary>
        int ProcessAffinity { get; set; }
        int AutorunProcess { get; set; }
        /// <summary>
        /// This one can be null.
        /// </summary>
        IProjectItemRemoteState RemoteState { get; }

        IEnumerable<IRunningProcess> RunningInstances { get; }

        bool CanRun { get; }
        /// <summary>
        /// Step operations target one process by number, because an item can run on several.
        /// </summary>
        bool CanStepRun(int processNumber);
        bool CanStop { get; }
        bool CanCompile { get; }
        void Stop();
        void Resume(int processNumber);
        void StepRun(int processNumber);
        bool IsInStepMode(int processNumber);

        /// <summary>
        /// Compile source code. It is optional whether compiled code will be downloaded
        /// and run automatically
        /// </summary>
        bool Compile();

        /// <summary>
        /// For subroutines, it "runs" the subroutine. For other compilable items,
        /// it downloads the compiled code and autostarts it
        /// </summary>
        void Run(int processNumber);
    }

    public interface IRunningProcess : INotifyPropertyChanged
    {
        bool InStepMode { get; set; }
        int ProcessID { get; }
        int CurrentLine { get; set; }
    }
}
