/*
 * Supplies the plug-in's descriptive data to its base class: resource keys for the name and
 * description, looked up through the localized resource manager, a delegate returning the plug-in
 * singleton, two settings pages and the editor settings object. Acknowledgements come from the
 * resource dictionary.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.Internal;

namespace Jalvador.PlugIns.IECProjectProvider
{
	/// <summary>
	/// Provide general information about this plug-in.
	/// </summary>
	internal class IECControllerItemPlugInInfo : PlugInInfoBase
	{
		/// <summary>
		/// Default constructor. 
		/// </summary>
		public IECControllerItemPlugInInfo() : 
				base(
					Properties.Localizable.ResourceManager,
					"FriendlyName",
					"DescriptionID",
					() => IECControllerItemPlugInAccessor.Instance,
					typeof(PageSettingsEditorGeneral),
                    typeof(PageSettingsEditorFontsAndColors),
				    EditorSettings.Default) { }

        public override IEnumerable<Block> Acknowledgements
        {
            get
            {
                return GetAcknowledgementsFromResources(IECResourceDictionary.Instance);
            }
        }
	}
}
