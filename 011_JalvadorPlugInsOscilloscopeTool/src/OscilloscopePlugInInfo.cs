/*
 * Registers the oscilloscope plug-in's localized name and description by resource key, and gives
 * the base a lambda that returns the shared OscilloscopeTool instance when it is called.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    class OscilloscopePlugInInfo : PlugInInfoBase
    {
        public OscilloscopePlugInInfo()
            : base(Localizable.ResourceManager, "PlugInFriendlyName", "PlugInDescription", () => OscilloscopeTool.Instance)
        {

        }

        public override IEnumerable<Block> Acknowledgements
        {
            get { return null; }
        }
    }
}
