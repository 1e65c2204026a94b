using System;
using System.Windows;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Singleton plug-in: registers the module descriptor and refreshes the controller's EtherCAT
    /// feature flags each time a controller connection is made.
    /// </summary>
    internal class EtherCATPlugIn : PlugInBase
    {
        private ResourceDictionary _resources;

        public static EtherCATPlugIn Instance
        {
            get { return EtherCATPlugIn._instance; }
        }

        // The module ID
        public const int ID = 42;

        //keep track of our module descriptor, so it can be registered with the module descriptor registry
        private EtherCATModuleDescriptor _descriptor;

        // The singleton instance of this plug-in
        private static EtherCATPlugIn _instance = new EtherCATPlugIn();

        /// <summary>
        /// These three flags are set only when a connection is made, so before the first connection
        /// they stay false.
        /// </summary>
        public static bool IsSupported { get; private set; }

        public static bool IsUsingNewFormat { get; private set; }

        public static bool HasAsyncMessages { get; private set; }

        public ResourceDictionary Resources
        {
            get { return _resources; }
        }

        // Private constructor(only called our singleton initialization above)
        private EtherCATPlugIn()
            : base(EtherCATDeviceControl.Factory, MCConfigEditorPage_EtherCAT.Factory)//array of plugin factories this plugin exports
        {
            _resources = new ResourceDictionary();
            _resources.Source = new Uri("/ModuleEtherCAT.MPV3PlugIn;component/EtherCATResourceDictionary.xaml", UriKind.RelativeOrAbsolute);
            _descriptor = new EtherCATModuleDescriptor();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            //register our module descriptor
            ModuleDescriptorRegistry.Add(_descriptor);

            //need to watch for controller connection state changes
            IController controller = MPSingletons.Controller;
            if (controller != null)
            {
                // Removing the handler first keeps a single subscription if OnInitialize runs more
                // than once.
                controller.ConnectionStateChanged -= OnControllerConnectionStateChanged;
                controller.ConnectionStateChanged += OnControllerConnectionStateChanged;
            }
        }

        protected override void OnDispose()
        {
            //deregister ourselves from the controller connection state process
            IController controller = MPSingletons.Controller;
            if (controller != null)
            {
                controller.ConnectionStateChanged -= OnControllerConnectionStateChanged;
            }

            //remove our module descriptor
            ModuleDescriptorRegistry.Remove(_descriptor);

            base.OnDispose();
        }


        private void OnControllerConnectionStateChanged( object sender, ConnectionStateChangeArgs e )
        {
            IController controller = MPSingletons.Controller;
            // Enum ordering is used: states at or above DirectMode (the first connected state) count as connected. Only changes
            // that cross that boundary act; moves between connected states are ignored.
            if( e.NewState < ConnectionState.DirectMode && e.OldState >= ConnectionState.DirectMode )
            {
                //we just disconnected from the controller
                EtherCATStaticData.SaveCachedData();
                // Cached data is saved before the reset, so what is written is the data from the
                // session that just ended.
                EtherCATStaticData.Reset();
            }
            else if(e.NewState >= ConnectionState.DirectMode && e.OldState < ConnectionState.DirectMode)
            {
                //we just connected to the controller...determine whether or not the controller supports ECAT
                IsSupported = controller.TokenTable.HasToken<TokenNormal_t>("ETHERCAT");
                IsUsingNewFormat = controller.SupportsFeature("ETHERCAT_New_Format");
                HasAsyncMessages = controller.SupportsFeature("ETHERCAT_Async_Messages");

                // Loaded only after the support flags above are set for the new controller.
                EtherCATStaticData.LoadCachedData();
            }
        }
    }
}
