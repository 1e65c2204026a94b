using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>The diagram view model of an intelligent device (a drive or an IO device on a fieldbus module).</summary>
    public class IntelligentDeviceDiagramViewModel : DiagramModuleViewModel<IntelligentDeviceView>
    {
        public IntelligentDeviceDiagramViewModel(IDiagramViewModel diagramViewModel, IModuleControl device)
            : base(diagramViewModel, device, () => new IntelligentDeviceView())
        {
        }
    }
}
