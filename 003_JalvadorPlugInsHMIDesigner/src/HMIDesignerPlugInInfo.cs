/*
 * Supplies the host with the HMI designer's plug-in metadata: resource keys for its name and
 * description, a deferred accessor for the shared plug-in instance, and a settings editor bound to
 * the default settings. It also supplies acknowledgements from the HMI resource dictionary and the
 * generic-platform client executable as its dependent file.
 */
using System.Windows;
using System.Windows.Documents;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
{
    class HMIDesignerPlugInInfo : PlugInInfoBase
    {
        public HMIDesignerPlugInInfo() 
            : base( Localizable.ResourceManager, "FriendlyName", "DescriptionID",
                    () => HMIDesignerPlugInAccessor.Instance, 
                    // Supply the settings property editor
                    typeof(PageSettingsEditor), Settings.Default ) 
        {
        }

        public override System.Collections.Generic.IEnumerable<Block> Acknowledgements 
        {
            get { return base.GetAcknowledgementsFromResources( HMIResourceDictionary.Instance ); }
        }

        /// <summary>
        /// List of full paths to the executable dependent files.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<string> DependantsAssemblyLocation
        {
            get 
            {
                ClientUpdates.Update? updateInfo = ClientUpdates.Find( TGDLib.Platform.Generic );
                // When no generic-platform update is found, the result is an empty list, not null.
                if( updateInfo == null || updateInfo.HasValue == false ) return new string[0];
                return new string[]{ updateInfo.Value._exe }; 
            }
        }
    }
}
