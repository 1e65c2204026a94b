using System;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// Event data of ProjectItemEventHandler; the events carry no data beyond their sender.
    /// </summary>
    public class ProjectItemEventArgs : EventArgs
    {
        public static new readonly ProjectItemEventArgs Empty = new ProjectItemEventArgs();
    }
}
