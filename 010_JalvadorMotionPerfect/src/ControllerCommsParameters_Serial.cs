/*
 * Keeps a serial port's settings in a serialParameters_t, starting with the port number from the
 * defaults. When the controller's token table has a SETCOM command that takes one numeric
 * argument, the constructor also reads the live settings from the controller. Reads and writes
 * both go through SETCOM on the controller's command queue, each run by
 * CancelableOperation.ExecuteInThread with a fresh context and 1000 as its last argument.
 * CopySerialData maps the controller's CommunicationsParameters_t onto the stored settings, and
 * ToSerialData maps them back.
 */
using System;
using System.Linq;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using static Jalvador.CommunicationsLibrary.SETCOM;

namespace Jalvador.MotionPerfect
{
    public class ControllerCommsParameters_Serial : ControllerCommsParameters
    {
        /// <summary>
        /// Only PortNumber comes from the defaults; the other settings keep their initial values
        /// until a controller read or StoreChanges fills them.
        /// </summary>
        private serialParameters_t _params = new serialParameters_t();

        public ControllerCommsParameters_Serial(Controller controller, commsInterface_t defaults)
            : base(controller, defaults)
        {
            // This is a direct cast, so a defaults item of another type throws
            // InvalidCastException here instead of the ArgumentException used by the USB and PCI
            // types.
            serialParameters_t defaultParameters = (serialParameters_t)defaults.DefaultParameters.Item;

            // The port number has to be stored before the read below, because it tells SETCOM
            // which port to query.
            this._params.PortNumber = defaultParameters.PortNumber;

            // This is to protect against version 1.x smartscene projects.
            var tokenSetcom = controller.TokenTable.FindToken<TokenNormal_t>(token => token._type == TokenType_t.Normal && String.Compare(token._name, "SETCOM") == 0);

            // Apart from the argument count check, the code below replicates the RCM_Com_CommandTable test. The problem is the command is being opened
            // by MotionPerfect so the property _Comm is always 0.
            CanBeReadFromController = tokenSetcom != null && tokenSetcom._isCommand && tokenSetcom._minNumeric == 1;

            if (CanBeReadFromController)
            {
                void getSERCOM(SimpleCommunicationsContext oc)
                {
                    // A failed get throws ApplicationException with the context's error text, so
                    // CopySerialData runs only when the get succeeds.
                    CommunicationsParameters_t serialParameters = default(CommunicationsParameters_t);

                    if (!SETCOM.ExecuteGet(controller.CommandQueue, this._params.PortNumber, out serialParameters, oc))
                        throw new ApplicationException(oc.Error.ErrorString);

                    CopySerialData(this._params, serialParameters);
                }

                CancelableOperation.ExecuteInThread(getSERCOM, new SimpleCommunicationsContext(), 1000);
            }
        }

        public int PortNumber => _params.PortNumber;

        public serialParameters_t Current => this._params;

        public override bool IsEditable => true;

        public void StoreChanges(CommunicationsParameters_t parms)
        {
            // The settings are written to the controller first; if that throws out of
            // ExecuteInThread, the local copy and the change notice below never happen.
            void setSERCOM(SimpleCommunicationsContext oc)
            {
                if (!SETCOM.ExecuteSet(this.Controller.CommandQueue, this._params.PortNumber, parms, oc))
                    throw new ApplicationException(oc.Error.ErrorString);
            }

            CancelableOperation.ExecuteInThread(setSERCOM, new SimpleCommunicationsContext(), 1000);

            CopySerialData(this._params, parms);

            // The same settings object is changed in place, so listeners bound to Current have to
            // be told explicitly.
            this.NotifyPropertyChanged("Current");
        }

        /// <summary>
        /// Each field is cast straight across, and C# enum casts do not check their range, so
        /// undefined controller values are stored unchanged; note the pairings mode→OperatingMode,
        /// variable→ModbusTarget and portMode→LineType.
        /// </summary>
        private static void CopySerialData(serialParameters_t @out, CommunicationsParameters_t @in)
        {
            @out.Speed = (serialBaudeRate_t)@in.baudRate;
            @out.DataBits = (serialDataBits_t)@in.dataBits;
            @out.Parity = (serialParity_t)@in.parity;
            @out.StopBits = (serialStopBits_t)@in.stopBits;
            @out.OperatingMode = (serialPortMode_t)@in.mode;
            @out.ModbusTarget = (dataArea_t)@in.variable;
            @out.Timeout_ms = @in.timeout;
            @out.LineType = (serialLine_t)@in.portMode;
        }

        public CommunicationsParameters_t ToSerialData()
        {
            // This mirrors CopySerialData field by field, so the result can go back to
            // StoreChanges or SETCOM.
            return new CommunicationsParameters_t
            {
                baudRate = (int)_params.Speed,
                dataBits = (int)_params.DataBits,
                stopBits = (int)_params.StopBits,
                parity = (int)_params.Parity,
                mode = (CommunicationsMode_t)_params.OperatingMode,
                variable = (CommunicationsModbusDestination_t)_params.ModbusTarget,
                timeout = _params.Timeout_ms,
                portMode = (CommunicationsRS485Mode_t)_params.LineType
            };
        }

        public override String UIString => String.Format(StringTable.StrSerialPortX, PortNumber);
    }
}
