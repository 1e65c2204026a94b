/*
 * Holds one value read from a drive at a fixed address and exposes it for data binding. ReadValue
 * asks CommunicationsLibrary.DRIVE_READ for the text at _valueAddress on the given axis. On
 * success it stores the text in Value and derives HexValue from it. On failure it logs the
 * context's error string and leaves both properties as they were. Each property setter raises a
 * change notification only when the new value differs from the stored one.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    public class DriveValue : NotifyPropertyChangedBase, IVisible
    {
        /// <summary>
        /// Drive address passed, cast to int, to every read; it is fixed at construction, and
        /// subclasses compute it from their own base constants.
        /// </summary>
        public readonly uint _valueAddress;

        private string _value = string.Empty;

        private string _hexValue;

        private bool _isSelected;

        private bool _isVisible;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="valueIndex"></param>
        public DriveValue(uint valueIndex)
        {
            _valueAddress = valueIndex;
        }

        /// <summary>
        /// Virtual so subclasses can react when a read stores a new value; ReadValue assigns
        /// through this property, so such overrides run on every changed read.
        /// </summary>
        public virtual string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        public string HexValue
        {
            get { return _hexValue; }
            set
            {
                if (_hexValue != value)
                {
                    _hexValue = value;
                    NotifyPropertyChanged("HexValue");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        public bool ForceUpdate { get; set; }

        /// <summary>
        /// Reads the value.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="axis">The axis.</param>
        /// <returns></returns>
        public bool ReadValue(CommandQueue commandQueue, int axis, ICommunicationsContext context)
        {
            // Same as the four-argument overload with numFractionDigits of 0.
            return ReadValue(commandQueue, axis, 0, context);
        }

        /// <summary>
        /// Reads the value.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="axis">The axis.</param>
        /// <returns></returns>
        public bool ReadValue(CommandQueue commandQueue, int axis, int numFractionDigits,
            ICommunicationsContext context)
        {
            string value;
            if (CommunicationsLibrary.DRIVE_READ.Execute(commandQueue, (int)_valueAddress, axis, numFractionDigits, out value, context))
            {
                Value = value;
                int intValue;

                // A reply that parses as Int32, such as "255", is formatted by HexStringConverter
                // with the "$" argument; any other reply, such as one with fraction digits, is
                // copied unchanged.
                if (Int32.TryParse(value, out intValue))
                {
                    HexValue = HexStringConverter.ConvertValueToString(intValue, "$");
                }
                else
                {
                    HexValue = value;
                }

                return true;
            }

            Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
            return false;
        }
    }
}
