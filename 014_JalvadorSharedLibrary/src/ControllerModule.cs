/*
 * Wraps one module reported by a controller. The constructor fills the module's identity, display
 * names and product number from localized resources and static module data. It then asks
 * ModuleDescriptorRegistry for a control object, passing itself. The product image loads on first
 * access, and Dispose releases the control.
 */
using System;
using Jalvador.SharedLibrary.XSD;
using System.Windows.Media.Imaging;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public class ControllerModule : IDisposable
    {
        public ControllerModule(IController ctrl, int id, string versionFPGA, int slot, int position)
        {
            if (ctrl == null)
                throw new ArgumentNullException("ctrl");

            Controller = ctrl;
            // When the returned entry's ID differs from the requested one, the mismatch is only
            // logged and construction continues using that entry.
            StaticData = moduleDataHelper.GetModuleByType(ctrl.ProductId, id);
            if (StaticData.ID != id)
                Logger.LogMessage(LogMessageType.Message, String.Format(Properties.Localizable.StrNoStaticModuleInfoForModuleWithID_0_, id));
            Id = id;
            Slot = slot;
            VersionFPGA = versionFPGA;
            Position = position;
            // Names resolve in three steps: the resource module_{id} (module_12 for id 12), then
            // the static Description if it is specified, then the module_Unknown resource;
            // ShortName below does the same with an _s suffix.
            Name = ControllerModules.ResourceManager.GetString(String.Format("module_{0}", id));
            if(Name == null)
            {
                if (StaticData.DescriptionSpecified)
                    Name = StaticData.Description;
                else
                    Name = ControllerModules.ResourceManager.GetString("module_Unknown");
            }
            ShortName = ControllerModules.ResourceManager.GetString(String.Format("module_{0}_s", id));
            if (ShortName == null)
            {
                if (StaticData.ShortDescriptionSpecified)
                    ShortName = StaticData.ShortDescription;
                else
                    ShortName = ControllerModules.ResourceManager.GetString("module_Unknown_s");
            }
            // Only a specified, positive product number yields text, padded to at least three
            // digits: 7 gives P007 and 1234 gives P1234; otherwise the property stays null.
            ProductNumber = StaticData.ProductNumberSpecified && StaticData.ProductNumber > 0 ? String.Format("P{0:d3}", StaticData.ProductNumber) : null;
            // Runs last because the registry reads Id and hands this instance to a descriptor; the
            // result is never null, since the registry falls back to UnknownModuleControl.
            Control = ModuleDescriptorRegistry.SafeCreateModuleControl(this);
        }

        public IController Controller
        {
            get; private set;
        }

        public String Name
        {
            get; private set;
        }

        public String ShortName
        {
            get; private set;
        }

        public String ProductNumber
        {
            get; private set;
        }

        public Int32 Id
        {
            get; private set;
        }

        public Int32 Slot
        {
            get; private set;
        }

        public Int32 Position
        {
            get; private set;
        }

        public String VersionFPGA
        {
            get; private set;
        }

        public IControllerModuleControl Control
        {
            get; private set;
        }

        public Modules_t.Module_t StaticData
        {
            get; private set;
        }

        private BitmapImage _productImage;

        public BitmapImage ProductImage
        {
            get
            {
                // Cached after the first non-null load; a null result is retried on the next
                // access.
                if (_productImage == null)
                {
                    _productImage = ParameterRepository.LoadControllerModuleImage(Controller.ProductId, Id, true);
                }
                return _productImage;
            }
        }

        #region IDisposable

        /// <summary>
        /// Simply disposes the module-control if it implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            var ctrl = Control;
            // Clearing the property before disposing means a second Dispose call finds null and
            // does nothing.
            Control = null;
            if (ctrl != null)
            {
                ctrl.Dispose();
            }
        }

        #endregion
    }
}
