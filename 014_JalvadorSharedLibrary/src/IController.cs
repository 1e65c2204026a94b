using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The controller the IDE is attached to, as the shared library and the plug-ins see it (implemented
    /// by the IDE's Controller).
    /// </summary>
    public interface IController : INotifyPropertyChanged
    {
        IMainWindow MainWindow { get; }
        CommandQueue CommandQueue { get; }
        XSD.controllerStaticData_t StaticData { get; }
        int ProductId { get; }
        double FirmwareVersion { get; }
        ITokenTable TokenTable { get; }
        ControllerSystemVariables SysVars { get; }
        bool IsInChannelMode { get; }
        int RealIN { get; }
        int RealIO { get; }

        IEnumerable<IAxis> Axes { get; }
        IEnumerable<ControllerModule> Modules { get; }
        IEnumerable<IIOLine> DigitalIOLines { get; }
        IEnumerable<IIOLine> AnalogueIOLines { get; }

        void UpdateAxes(ICommunicationsContext context);
        void UpdateIOLines(ICommunicationsContext context);

        event OnConnectionStateChange ConnectionStateChanged;
        event ProgramStateChangedHandler ProgramStateChanged;
        event EventHandler IOLinesChanged;
        event AsyncControllerMessageHandler AsyncMessage;

        IParamBlockHandler ParamBlockHandler { get; }
        IEnumerable<IProjectItemRemoteState> RemoteStates { get; }

        /// <summary>Copies the item to the controller and brings its remote state up to date; false on failure.</summary>
        bool TransferToControllerAndSync(IProjectItem item, bool force);
        /// <summary>Copies the given files to the controller; false on failure.</summary>
        bool TransferToController(IEnumerable<ProgramProtocol.ProgramEntry> programs);
        /// <summary>Copies the given files from the controller; false on failure.</summary>
        bool TransferFromController(IEnumerable<ProgramProtocol.ProgramEntry> programs);
        /// <summary>The settings of the current connection by name (e.g. "IP").</summary>
        Dictionary<string, string> GetConnectionParameters();
        void RunProgram(IProjectItemRemoteState prs);
        void RunProgram(IProjectItemRemoteState prs, int process);
        void StopProgram(IProjectItemRemoteState prs);
        CommEvents Events { get; }
        ConnectionState ConnectionState { get; }
        bool IsConnected { get; }
        bool IsSynchronized { get; }
        bool IsSDCardPresent { get; }
        int RealAIN { get; }
        int RealAOUT { get; }

        string GetSecurityCode();
        bool CanBeItemName(string name, bool mustBeNew, out string error);
    }
}
