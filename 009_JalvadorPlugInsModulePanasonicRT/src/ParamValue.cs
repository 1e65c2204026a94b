/*
 * Adds the editable parameter, monitor and alarm-slot value types, each of which computes its
 * drive address from base constants. For a ParamValue, setting IsEditing to true copies Value into
 * EditValue, and the user then changes EditValue. WriteValue sends that text via
 * CommunicationsLibrary.DRIVE_WRITE to the same address that reads use. WriteAndUpdateValue reads
 * the value back only after a successful write, so Value, HexValue and IsValueDefault then show
 * what the drive holds.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    [DebuggerDisplay("G={Info.group}, N={Info.number}, V={_value}")]
    public class ParamValue : ParamDriveValue, IDriveParamValue
    {
        public const uint baseParams = 0x00000000;
        public const uint baseParamGroup = 0x0100;

        private bool _isEditing;

        private string _editValue = string.Empty;

        private bool _isValueDefault = true;

        /// <summary>
        /// Address is group * 0x100 + number; for example group 2, number 5 gives 0x205.
        /// </summary>
        public ParamValue(deviceParameter_t info)
            :base(info, (info.group * baseParamGroup) + info.number)
        {
        }

        public override string Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                if (base.Value != value)
                {
                    base.Value = value;
                    // Recomputed only when Value changes: empty or null counts as default,
                    // otherwise the text must equal DefaultValue exactly, e.g. "100" against a
                    // default of "100".
                    IsValueDefault = String.IsNullOrEmpty(Value) || Value == DefaultValue;
                }
            }
        }

        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            set
            {
                if (_isEditing != value)
                {
                    _isEditing = value;
                    // Only switching on copies Value into EditValue; switching off leaves the
                    // edited text in place.
                    if (value)
                    {
                        EditValue = Value;
                    }
                    NotifyPropertyChanged("IsEditing");
                }
            }
        }

        public virtual string EditValue
        {
            get
            {
                return _editValue;
            }
            set
            {
                if (_editValue != value)
                {
                    _editValue = value;
                    NotifyPropertyChanged("EditValue");
                    // Also notifies the name IsValueEdited so bindings to it re-evaluate whenever
                    // the edit text changes.
                    NotifyPropertyChanged("IsValueEdited");
                }
            }
        }

        public string DefaultValue
        {
            get
            {
                // Null when the parameter's Item is not a valueInfo_i; then only an empty Value
                // counts as default.
                var str = Info.Item as valueInfo_i;
                if (str != null)
                {
                    return str.defaultAsString;
                }
                return null;
            }
        }

        public string ValueRange
        {
            get
            {
                var str = Info.Item as valueInfo_i;
                if (str != null)
                {
                    return str.rangeAsString;
                }
                return null;
            }
        }

        public readonly SystemVariable.Info_t _infoWriteValue = new SystemVariable.Info_t();

        public bool IsValueDefault
        {
            get { return _isValueDefault; }
            private set
            {
                if (_isValueDefault != value)
                {
                    _isValueDefault = value;
                    NotifyPropertyChanged("IsValueDefault");
                }
            }
        }

        public bool WriteValue(CommandQueue commandQueue, int axis, ICommunicationsContext context)
        {
            // Sends EditValue, not Value; Value is left unchanged until a later read.
            if (CommunicationsLibrary.DRIVE_WRITE.Execute(commandQueue, (int)_valueAddress, axis, EditValue, context))
            {
                return true;
            }

            Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
            return false;
        }

        public void WriteAndUpdateValue(CommandQueue commandQueue, int axis, ICommunicationsContext context)
        {
            if (WriteValue(commandQueue, axis, context))
            {
                ReadValue(commandQueue, axis, context);
            }
        }
    }

    public class MonitorValue : ParamDriveValue
    {
        public const uint baseMonitors = 0x030000;
        public const uint baseMonitorIndex = 0x01000;

        /// <summary>
        /// Address is 0x30000 + index * 0x1000 + number; for example index 1, number 3 gives
        /// 0x31003.
        /// </summary>
        public MonitorValue(deviceParameter_t info)
            : base(info, baseMonitors + (info.index * baseMonitorIndex) + info.number)
        { }
    }

    public class AlarmValue : DriveValue
    {
        public const uint _maxAlarms = 15;
        public const uint baseAlarms    = 0x020000;
        public const uint baseAlarmIndex    = 0x001000;

        public uint Index { get; private set; }

        public AlarmValue(uint index)
            : base(baseAlarms + (index * baseAlarmIndex))
        {
            // Valid indices are 0 to 14; for example index 2 gives address 0x20000 + 2 * 0x1000 =
            // 0x22000, and 15 or more throws.
            if (index < 0 || index >= AlarmValue._maxAlarms)
                throw new IndexOutOfRangeException();

            Index = index;
        }
    }
}
