/*
 * Holds the board number of a PCI link, read once in the constructor from the defaults' parameter
 * item, which must be a pciParameters_t or an ArgumentException is thrown. The link cannot be
 * edited, and its display text joins the inherited name with the enum name of the link type.
 */
using System;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect
{
    public class ControllerCommsParameters_PCI : ControllerCommsParameters
    {
        /// <summary>
        /// Set only in the constructor, so it never changes after construction.
        /// </summary>
        private int _boardNumber;

        public ControllerCommsParameters_PCI(Controller controller, commsInterface_t defaults)
            : base(controller, defaults)
        {
            pciParameters_t defaultParameters = defaults.DefaultParameters.Item as pciParameters_t;
            if (defaultParameters == null)
                throw new ArgumentException("'defaults' argument is not for CommsParametersUSBType");

            this._boardNumber = defaultParameters.BoardNumber;
        }

        public int BoardNumber => this._boardNumber;

        public override bool IsEditable => false;

        public override String UIString => String.Format("{0} ({1})", Name, Enum.GetName(typeof(commsLink_t), Type));
    }
}
