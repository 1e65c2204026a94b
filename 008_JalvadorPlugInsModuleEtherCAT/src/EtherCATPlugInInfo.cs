/*
 * Describes the EtherCAT plug-in to the host. Its friendly name and description are looked up by
 * resource key in the plug-in's localized resources, a factory returns the plug-in singleton, and
 * no acknowledgements are provided.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    class EtherCATPlugInInfo : PlugInInfoBase
    {
        public EtherCATPlugInInfo()
            : base(Localizable.ResourceManager, "PlugInFriendlyName", "PlugInDescription", 
                    () => EtherCATPlugIn.Instance)
        {
        }

        public override IEnumerable<Block> Acknowledgements
        {
            get
            {
                return null;
            }
        }
    }
}
