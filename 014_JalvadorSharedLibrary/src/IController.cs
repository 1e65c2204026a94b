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
        bool IsInChannelMode { get; }
        int RealIN { get; }
        int RealIO { get; }

        IEnumerable<IAxis> Axes { get; }
        IEnumerable<IIOLine> DigitalIOLines { get; }
        IEnumerable<IIOLine> AnalogueIOLines { get; }

        void UpdateAxes(ICommunicationsContext context);
        void UpdateIOLines(ICommunicationsContext context);

        event OnConnectionStateChange ConnectionStateChanged;
        event ProgramStateChangedHandler ProgramStateChanged;
        event EventHandler IOLinesChanged;
    }
}
