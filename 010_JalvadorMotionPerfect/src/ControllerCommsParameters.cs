/*
 * Wraps a controller's static communications-interface description and exposes its fields as
 * read-only properties, leaving editability and UI text to subclasses. The static factory picks
 * the concrete subclass from the runtime type of the default-parameters item, and the constructor
 * ties each instance to one controller.
 */
using System;
using System.Collections;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;


namespace Jalvador.MotionPerfect
{
    public abstract class ControllerCommsParameters: NotifyPropertyChangedBase
    {
        protected commsInterface_t _defaults;
        #region accessors
        /// <summary>
        /// Yields this object as a one-element sequence, so a single parameter set can be handed to
        /// anything expecting a collection.
        /// </summary>
        public IEnumerable    CommParameters { get { yield return this; } }
        /// <summary>
        /// Name, Type, Supported and CommsSlot read straight through to the stored defaults rather
        /// than holding their own values.
        /// </summary>
        public string         Name { get { return _defaults.Name; } }
        public commsLink_t    Type { get { return _defaults.Type; } }
        public bool           Supported { get { return _defaults.Supported; } }
        public int            CommsSlot { get { return _defaults.CommsSlot; } }
        /// <summary>
        /// Only subclasses can set this, through the protected setter.
        /// </summary>
        public bool           CanBeReadFromController { get; protected set; }
        public Controller     Controller { get; private set; }
        public commsInterface_t  Defaults { get { return _defaults; } }
        public abstract bool   IsEditable { get; } 
        public abstract string UIString { get; }
        #endregion

        public ControllerCommsParameters(Controller controller, commsInterface_t defaults)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");
            if (defaults == null)
                throw new ArgumentNullException("defaults");
            this._defaults = defaults;
            this.Controller = controller;
        }


        public static ControllerCommsParameters FromStaticData(Controller controller, commsInterface_t defaults)
        {
            // The item's runtime type decides the subclass; for example, a serialParameters_t item
            // yields ControllerCommsParameters_Serial.
            if (defaults.DefaultParameters.Item is ethernetParameters_t)
            {
                return new ControllerCommsParameters_Ethernet(controller, defaults);
            }
            else if (defaults.DefaultParameters.Item is serialParameters_t)
            {
                return new ControllerCommsParameters_Serial(controller, defaults);
            }
            else if (defaults.DefaultParameters.Item is usbParameters_t)
            {
                return new ControllerCommsParameters_USB(controller, defaults);
            }
            else if (defaults.DefaultParameters.Item is pciParameters_t)
            {
                return new ControllerCommsParameters_PCI(controller, defaults);
            }
            else throw new ApplicationException(StringTable.StrControllerCommOfUnsupportedType);
        } 
    }
}
