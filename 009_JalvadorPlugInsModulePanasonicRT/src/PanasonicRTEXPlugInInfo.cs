/*
 * Describes the plug-in through resource keys for its friendly name and description, plus a
 * delegate that returns the shared plug-in instance.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    class PanasonicRTEXPlugInInfo : PlugInInfoBase
    {
        public PanasonicRTEXPlugInInfo()
            :base(Localizable.ResourceManager, "PlugInFriendlyName", "PlugInDescription", ()=>PanasonicRTEXPlugIn.Instance)
        { }

        public override IEnumerable<Block> Acknowledgements
        {
            get
            {
                // No acknowledgement blocks are supplied.
                return null;
            }
        }
    }
}
