using System;

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
    /// <summary>
    /// Defines the delegate used to receive window messages
    /// </summary>
    public delegate void WndProcCallback(uint msg, IntPtr wParam, IntPtr lParam);
}
