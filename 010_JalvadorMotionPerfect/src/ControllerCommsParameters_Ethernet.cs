using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERNET;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// An Ethernet interface of the controller (its own port, slot -1, or a module's), whose
    /// settings are read from and written back to the controller with the ETHERNET command.
    /// </summary>
    public class ControllerCommsParameters_Ethernet : ControllerCommsParameters
    {
        private readonly Dictionary<Function_t, Value_t> _values = new Dictionary<Function_t, Value_t>();

        public ControllerCommsParameters_Ethernet(Controller controller, commsInterface_t defaults)
            : base(controller, defaults)
        {
            if (!(defaults.DefaultParameters.Item is ethernetParameters_t))
                throw new ArgumentException("'defaults' argument is not for ethernetParameters_t");

            CanBeReadFromController = true;

            // Functions the controller does not know (older firmware) are left out of Values.
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                foreach (Function_t func in Enum.GetValues(typeof(Function_t)))
                {
                    Value_t value;
                    string rawValue;
                    if (ETHERNET.ExecuteGet(controller.CommandQueue, CommsSlot, func, out value, out rawValue, oc))
                        _values[func] = value;
                }
            }, new SimpleCommunicationsContext(), 1000);
        }

        /// <summary>
        /// The interface's settings by function, as last read or set.
        /// </summary>
        public Dictionary<Function_t, Value_t> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// Writes the given functions' values (from Values) to the controller's flash.
        /// </summary>
        public void StoreValues(IEnumerable<Function_t> functions)
        {
            var toStore = functions.ToList();
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                foreach (Function_t func in toStore)
                {
                    Value_t value = _values[func];
                    if (!ETHERNET.ExecuteSet(Controller.CommandQueue, CommsSlot, func, false, ref value, oc))
                        throw new ApplicationException(oc.Error.ErrorString);
                    _values[func] = value;
                }
            }, new SimpleCommunicationsContext(), 1000);
            NotifyPropertyChanged("Values");
        }

        public override bool IsEditable => true;

        public override String UIString => String.Format("{0} ({1})", Name, Enum.GetName(typeof(commsLink_t), Type));
    }
}
