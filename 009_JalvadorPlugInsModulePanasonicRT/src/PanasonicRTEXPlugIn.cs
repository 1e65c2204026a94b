/*
 * Provides the Panasonic RTEX plug-in as one shared instance that passes its drive-control factory
 * to the base class and loads its XAML resource dictionary. It adds its module descriptor to the
 * registry during initialization and removes it during disposal.
 */
using System;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    class PanasonicRTEXPlugIn : PlugInBase
    {
        public const int ID = 37;
        /// <summary>
        /// This field is created eagerly with the type, and the private constructor keeps it the
        /// only instance.
        /// </summary>
        private static PanasonicRTEXPlugIn _instance = new PanasonicRTEXPlugIn();
        public static PanasonicRTEXPlugIn Instance
        {
            get { return _instance; }
        }

        private ResourceDictionary _resources;
        public ResourceDictionary Resources { get { return _resources; } }

        private PanasonicRTEXDescriptor _descriptor = new PanasonicRTEXDescriptor();

        private PanasonicRTEXPlugIn()
            : base(new IFactoryBase[] { PanasonicRTEXDriveControl.Factory })
        {
            // initialize our resource
            _resources = new ResourceDictionary();
            // This is a component URI into the plug-in assembly, and the dictionary loads its XAML
            // when Source is set.
            _resources.Source = new Uri("/ModulePanasonicRTEX.MPV3PlugIn;component/PanasonicRTEXResourceDictionary.xaml", UriKind.RelativeOrAbsolute);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // add our module descriptor to the registry
            ModuleDescriptorRegistry.Add(_descriptor);
        }

        protected override void OnDispose()
        {
            // remove our module descriptor from the registry
            ModuleDescriptorRegistry.Remove(_descriptor);
            // call base implementation which calls our factory's dispose method
            base.OnDispose();
        }
    }
}
