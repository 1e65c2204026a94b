using System;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Describes a delegate to process commands coming from the HMI server
    /// </summary>
    public delegate void CommandStreamHandler(Object sender, string cmd);

}
