using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
    /// <summary>A device on a fieldbus module, drawn in the diagram with the pins its connector info gives.</summary>
    public interface IIntelligentDevice
    {
        IEnumerable<connectorInfo_t> ConnectorsInfo { get; }
        void OpenToolWindow();
        Uri UriSmallImage { get; }
        string ProductName { get; }
    }
}
