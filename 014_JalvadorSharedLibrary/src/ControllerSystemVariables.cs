/*
 * Mirrors the controller system variables WDOG, MOTION_ERROR, SYSTEM_ERROR and SERVO_PERIOD as
 * change-notifying properties. Initialize allocates one parameter block for them, subscribes
 * OnParamUpdated and requests a first update. Each reported value is parsed as a double and routed
 * by its alias to the matching property. ImmediateUpdate requests another refresh, and Reset
 * unsubscribes and releases the block, after which Initialize allocates a fresh block. These three
 * methods take the same lock, so they never overlap on one instance.
 */
using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Controller system variables
    /// </summary>
    public class ControllerSystemVariables : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Guards only _blockSystemVariables; OnParamUpdated and the property setters run without
        /// taking this lock.
        /// </summary>
        private object _blockSystemVariablesLock = new object();

        #region Public Properties

        private bool _wDog;
        /// <summary>
        /// Each setter compares before storing, so repeated identical reports raise no
        /// PropertyChanged.
        /// </summary>
        public bool WDog
        {
            get { return _wDog; }
            set
            {
                if (_wDog != value)
                {
                    _wDog = value;
                    NotifyPropertyChanged("WDog");
                }
            }
        }

        private ulong _motionError;
        public ulong MotionError
        {
            get { return _motionError; }
            set
            {
                if (_motionError != value)
                {
                    _motionError = value;
                    NotifyPropertyChanged("MotionError");
                }
            }
        }

        private uint _servoPeriod;
        public uint ServoPeriod
        {
            get { return _servoPeriod; }
            set
            {
                if (_servoPeriod != value)
                {
                    _servoPeriod = value;
                    NotifyPropertyChanged("ServoPeriod");
                }
            }
        }

        private SystemError _systemError;
        public SystemError SystemError
        {
            get { return _systemError; }
            set
            {
                if (_systemError != value)
                {
                    _systemError = value;
                    NotifyPropertyChanged("SystemError");
                }
            }
        }

        #endregion

        #region Private Members

        private IParamBlock _blockSystemVariables;

        #endregion

        #region Public Interface

        public void Initialize(IParamBlockHandler paramBlockHandler, ICommunicationsContext oc)
        {
            if (paramBlockHandler == null)
            {
                throw new ArgumentNullException("paramBlockHandler");
            }

            // A handler that reports NotInitialised is rejected before the lock is taken, so no
            // block is ever requested from it.
            if (paramBlockHandler.NotInitialised)
            {
                throw new ArgumentException("paramBlockHandler");
            }

            lock (_blockSystemVariablesLock)
            {
                // Further calls keep the existing block; only the first call after construction or
                // after Reset allocates one.
                if (_blockSystemVariables == null)
                {
                    // Initialise parameters for monitoring
                    PRMBLK.ItemsList_t listVars = new Jalvador.CommunicationsLibrary.PRMBLK.ItemsList_t(
                        PRMBLK.BlockType_t.System,
                        new string[] { "WDOG", "MOTION_ERROR", "SYSTEM_ERROR", "SERVO_PERIOD" });

                    _blockSystemVariables = paramBlockHandler.AllocateBlock(listVars, oc);
                    // The handler is attached before UpdateValues; if this order were reversed,
                    // any update raised during that call would be missed.
                    _blockSystemVariables.ParamUpdated += new ParamUpdatedDelegate(OnParamUpdated);
                    _blockSystemVariables.UpdateValues(true, oc);
                }
            }
        }

        public void Reset(ICommunicationsContext oc)
        {
            lock (_blockSystemVariablesLock)
            {
                if (_blockSystemVariables != null)
                {
                    // A new delegate over the same method and target compares equal to the one
                    // added in Initialize, so this line removes that handler.
                    _blockSystemVariables.ParamUpdated -= new ParamUpdatedDelegate(OnParamUpdated);

                    // A failed release is logged rather than rethrown, and the field is still
                    // cleared afterwards, so a later Initialize starts clean.
                    try
                    {
                        _blockSystemVariables.ReleaseBlock(oc);
                    }
                    catch (Exception e)
                    {
                        Logger.LogMessage(LogMessageType.Error, string.Format(Localizable.StrFailedToReleaseBlockForUpdatingSystemVariables_0_, e.Message));
                    }

                    _blockSystemVariables = null;
                }
            }
        }

        private void OnParamUpdated(IParamBlock block, ParamInfo param)
        {
            double value;
            // When parsing fails, the error is logged but the switch still runs with value 0, the
            // out value TryParse sets. For example, unparsable MOTION_ERROR text stores 0 and
            // unparsable WDOG text stores false.
            if (!double.TryParse(param.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                Logger.LogMessage(LogMessageType.Error, string.Format(Localizable.StrErrorParsing_0_Value_1_, param.Alias, param.Value));
            }

            switch (param.Alias)
            {
                case "WDOG":
                    // Any nonzero reading, such as 1 or -1, counts as true.
                    this.WDog = value != 0;
                    break;
                case "MOTION_ERROR":
                    // The cast truncates any fraction, so a reading of 12.7 is stored as 12.
                    this.MotionError = (ulong)value;
                    break;
                case "SYSTEM_ERROR":
                    // The double is converted through the enum's underlying type, so a number with
                    // no named member is still stored as a SystemError value.
                    this.SystemError = (SystemError)value;
                    break;
                case "SERVO_PERIOD":
                    this.ServoPeriod = (uint)value;
                    break;
                // Aliases other than the four requested in Initialize are ignored.
                default:
                    break;
            }
        }

        public void ImmediateUpdate(ICommunicationsContext oc)
        {
            lock (_blockSystemVariablesLock)
            {
                if (_blockSystemVariables != null)
                {
                    // Cancellation is swallowed silently and other failures are logged, so neither
                    // reaches the caller; before Initialize or after Reset, the null block makes
                    // this method do nothing.
                    try
                    {
                        _blockSystemVariables.UpdateValues(false, oc);
                    }
                    catch (CancelableOperationException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message);
                    }
                }
            }
        }

        #endregion
    }
}
