/*
 * Builds a localized, readable label for an I/O bank from its hardware kind and, when asked, its
 * direction. The direction text is picked first. Then a resource string is picked by hardware
 * kind, filled with details such as slot, axis, firmware version or address when the bank is the
 * matching subclass, or left generic otherwise. With direction requested, the chosen text becomes
 * a format template and the direction text is substituted into it as the last step. Without it,
 * the plain text is returned as is.
 */
using static Jalvador.CommunicationsLibrary.IOSPACE;

namespace Jalvador.SharedLibrary
{
    public static class IOHwToString
    {
        public static string ToString(Bank bank, bool includeDirection)
        {
            // Returns null for a null bank and for an instance of the base Bank type itself, so
            // only subclasses get a label.
            if (bank == null || bank.GetType() == typeof(Bank)) return null;
            //  determine IO Directions to prepend in any case
            string IODirections = string.Empty;
            // Direction text is only needed when it will be formatted into the label at the end;
            // otherwise it stays empty and is never used.
            if (includeDirection)
            {
                switch (bank.direction)
                {
                    case Direction.Input:
                        IODirections = Properties.Localizable.StrInputs;
                        break;
                    case Direction.Output:
                        IODirections = Properties.Localizable.StrOutputs;
                        break;
                    // Input_Output, BiDirectional and any unlisted direction all share the
                    // combined I/O text.
                    case Direction.Input_Output:
                    case Direction.BiDirectional:
                    default:
                        IODirections = Properties.Localizable.StrIOs;
                        break;
                }
            }
            // Get the building blocks for the string
            string plainString = string.Empty;
            // With includeDirection each branch takes the resource variant meant to receive the
            // direction text in the final string.Format; without it, the variant meant to be shown
            // as is.
            switch (bank.hardware)
            {
                case global::Jalvador.CommunicationsLibrary.IOSPACE.Hardware.BuiltIn:
                    plainString = includeDirection ? Properties.Localizable.StrBuiltIn_0_ : Properties.Localizable.StrBuiltIn;
                    break;
                case global::Jalvador.CommunicationsLibrary.IOSPACE.Hardware.Virtual:
                    plainString = includeDirection ? Properties.Localizable.StrVirtual_0_ : Properties.Localizable.StrVirtual;
                    break;
                case global::Jalvador.CommunicationsLibrary.IOSPACE.Hardware.Reserved:
                    plainString = includeDirection ? Properties.Localizable.StrReserved_0_ : Properties.Localizable.StrReserved;
                    break;
                case global::Jalvador.CommunicationsLibrary.IOSPACE.Hardware.Module:
                    // A bank whose hardware is Module but which is not a ModuleBank has no slot to
                    // show, so it gets the generic module text.
                    ModuleBank mb = bank as ModuleBank;
                    if (mb == null)
                    {
                        plainString = includeDirection ? Properties.Localizable.StrModule_0_ : Properties.Localizable.StrModule;
                    }
                    else
                    {
                        // When includeDirection is true this text is formatted twice: here with
                        // the slot, and again at the end with the direction text. Whatever the
                        // first pass leaves in braces is filled by the second.
                        plainString = includeDirection ? string.Format(Properties.Localizable.StrModule_0_Slot_0_, mb.slot) : string.Format(Properties.Localizable.StrModuleAt, mb.slot);
                    }
                    break;
                case global::Jalvador.CommunicationsLibrary.IOSPACE.Hardware.CANIO:
                    CANIOBank cb = bank as CANIOBank;
                    if (cb == null)
                    {
                        plainString = includeDirection ? Properties.Localizable.StrCAN_0_ : Properties.Localizable.StrCAN;
                    }
                    else
                    {
                        // The same three values fill both templates; the direction variant goes
                        // through the final string.Format again, as with the module slot text.
                        plainString = includeDirection ? string.Format(Properties.Localizable.StrCAN_0_P_0_ModuleFwV_1_Address_2_, cb.p_number, cb.firmware_version, cb.address) : string.Format(Properties.Localizable.StrCANIOAt, cb.p_number, cb.firmware_version, cb.address);
                    }
                    break;
                case global::Jalvador.CommunicationsLibrary.IOSPACE.Hardware.CANopen:
                    plainString = includeDirection ? Properties.Localizable.StrCANopen_0_ : Properties.Localizable.StrCANopen;
                    break;
                case global::Jalvador.CommunicationsLibrary.IOSPACE.Hardware.RTEX:
                    RTEXBank rb = bank as RTEXBank;
                    if (rb == null)
                    {
                        plainString = includeDirection ? Properties.Localizable.StrRTEX_0_ : Properties.Localizable.StrRTEX;
                    }
                    else
                    {
                        plainString = includeDirection ? string.Format(Properties.Localizable.StrRTEX_0_Axis_0_, rb.axis) : string.Format(Properties.Localizable.StrRTEXAt, rb.axis);
                    }
                    break;
                case global::Jalvador.CommunicationsLibrary.IOSPACE.Hardware.ECAT:
                    EtherCATBank eb = bank as EtherCATBank;
                    if (eb == null)
                    {
                        plainString = includeDirection ? Properties.Localizable.StrEtherCAT_0_ : Properties.Localizable.StrEtherCat;
                    }
                    else
                    {
                        //  get module type as string
                        string moduleType = string.Empty;
                        // The module type name is taken in its direction or plain variant, and
                        // that choice is what carries the direction placeholder into the label
                        // below.
                        switch (eb.module_type)
                        {
                            case EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Bus_Coupler:
                                moduleType = includeDirection ? Properties.Localizable.StrBusCoupler_0_ : Properties.Localizable.StrBusCoupler;
                                break;
                            case EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Servo:
                                moduleType = includeDirection ? Properties.Localizable.StrServo_0_ : Properties.Localizable.StrServo;
                                break;
                            case EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Inverter:
                                moduleType = includeDirection ? Properties.Localizable.StrInverter_0_ : Properties.Localizable.StrInverter;
                                break;
                            // Input_Output and Output modules are both labelled as a generic
                            // module.
                            case EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Input_Output:
                            case EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Output:
                                moduleType = includeDirection ? Properties.Localizable.Str_0_Module : Properties.Localizable.StrModule;
                                break;
                            case EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Slice:
                                moduleType = includeDirection ? Properties.Localizable.StrSlice_0_ : Properties.Localizable.StrSlice;
                                break;
                            case EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Unknown:
                            default:
                                moduleType = includeDirection ? Properties.Localizable.StrUnknown_0_ : Properties.Localizable.StrUnknown;
                                break;
                        }
                        // Formatted the same way in both modes, with moduleType, slot and
                        // auto-increment address as arguments. A {0} inside moduleType is copied
                        // as literal text, since string.Format does not reparse its arguments, so
                        // it survives to the final Format and receives the direction there.
                        plainString = string.Format(Properties.Localizable.StrEtherCAT_0_1_2_, moduleType, eb.slot, eb.auto_inc_address);
                    }
                    break;
                case global::Jalvador.CommunicationsLibrary.IOSPACE.Hardware.Unknown:
                default:
                    plainString = includeDirection ? Properties.Localizable.StrUnknown_0_ : Properties.Localizable.StrUnknown;
                    break;
            }

            if (!includeDirection) return plainString;
            // Example: direction Output with a template holding {0} gives that template with the
            // outputs text in place of {0}.
            return string.Format(plainString, IODirections);
        }
    }
}
