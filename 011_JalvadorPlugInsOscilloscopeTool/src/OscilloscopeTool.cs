/*
 * Holds the single plug-in object, which the static constructor builds once from
 * OscilloscopeControl.Factory the first time the class is used.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    static class OscilloscopeTool
    {
        private static PlugInBase _instance;
        public static PlugInBase Instance { get { return _instance; } } 

        static OscilloscopeTool()
        {
            _instance = new PlugInBase(OscilloscopeControl.Factory);
        }
    }
}
