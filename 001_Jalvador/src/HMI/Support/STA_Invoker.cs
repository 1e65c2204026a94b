using System.Threading;
using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Runs the given action on the calling thread.
    /// </summary>
    public static class STA_Invoker
    {
        /// <summary>
        /// Runs the action synchronously on the calling thread, with no marshalling.
        /// </summary>
        public static void Invoke(ThreadStart action)
        {
            action();
        }
    }
}
