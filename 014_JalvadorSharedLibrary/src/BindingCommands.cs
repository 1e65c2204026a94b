/*
 * Defines routed UI commands for binding to different kinds of item (VR values and bits, TABLE,
 * digital and analog I/O, digital output readout, axes, system, port, process and slot variables,
 * control properties and per-program variables), each paired with a ready-made KeyBinding. Every
 * command takes its display text from Localizable, uses its own field name as Name and
 * BindingCommands as owner type. The bindings only map a key gesture to a command, so a view must
 * add them to an element's InputBindings and supply CommandBindings that handle the commands
 * before a key press has any effect. All members are static readonly and are built once, in
 * textual order, when the class is first used.
 */
using System.Windows.Input;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Routed commands hold no handling logic of their own; CanExecute is false along a route that
    /// has no matching CommandBinding, so on such a route these keys do nothing.
    /// </summary>
    public static class BindingCommands
    {
        /// <summary>
        /// The first argument is the Text shown in menus and tooltips, and the second is the
        /// command's Name, kept equal to the field name so that lookups by name find the matching
        /// field.
        /// </summary>
        public static readonly RoutedCommand Cmd_BindToVr = new RoutedUICommand(Localizable.Cmd_BindToVr, "Cmd_BindToVr", typeof(BindingCommands));
        /// <summary>
        /// Plain V with no modifier: only the Shift on the VR-bit binding below tells the two VR
        /// commands apart, so dropping that Shift would put both commands on one gesture.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToVr = new KeyBinding { Command = Cmd_BindToVr, Key = Key.V };

        public static readonly RoutedCommand Cmd_BindToVrBit = new RoutedUICommand(Localizable.Cmd_BindToVrBit, "Cmd_BindToVrBit", typeof(BindingCommands));
        /// <summary>
        /// Shift+V is the only binding in this class with a modifier; every other binding is a bare
        /// key.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToVrBit = new KeyBinding { Command = Cmd_BindToVrBit, Key = Key.V, Modifiers = ModifierKeys.Shift };

        /// <summary>
        /// Apart from V and Shift+V, every binding in this class uses a different key, so a new
        /// command must pick a key not yet listed here.
        /// </summary>
        public static readonly RoutedCommand Cmd_BindToTABLE = new RoutedUICommand(Localizable.Cmd_BindToTABLE, "Cmd_BindToTABLE", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToTABLE = new KeyBinding { Command = Cmd_BindToTABLE, Key = Key.T };

        public static readonly RoutedCommand Cmd_BindToDigitalInput = new RoutedUICommand(Localizable.Cmd_BindToDigitalInput, "Cmd_BindToDigitalInput", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToDigitalInput = new KeyBinding { Command = Cmd_BindToDigitalInput, Key = Key.I };

        public static readonly RoutedCommand Cmd_BindToDigitalOutput = new RoutedUICommand(Localizable.Cmd_BindToDigitalOutput, "Cmd_BindToDigitalOutput", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToDigitalOutput = new KeyBinding { Command = Cmd_BindToDigitalOutput, Key = Key.O };

        public static readonly RoutedCommand Cmd_BindToAnalogInput = new RoutedUICommand(Localizable.Cmd_BindToAnalogInput, "Cmd_BindToAnalogInput", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToAnalogInput = new KeyBinding { Command = Cmd_BindToAnalogInput, Key = Key.N };

        public static readonly RoutedCommand Cmd_BindToAnalogOutput = new RoutedUICommand(Localizable.Cmd_BindToAnalogOutput, "Cmd_BindToAnalogOutput", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToAnalogOutput = new KeyBinding { Command = Cmd_BindToAnalogOutput, Key = Key.B };

        public static readonly RoutedCommand Cmd_BindToDigitalOutputReadout = new RoutedUICommand(Localizable.Cmd_BindToDigitalOutputReadout, "Cmd_BindToDigitalOutputReadout", typeof(BindingCommands));
        /// <summary>
        /// R is used for the readout of digital outputs and is kept apart from O, which the digital
        /// output binding already holds.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToDigitalOutputReadout = new KeyBinding { Command = Cmd_BindToDigitalOutputReadout, Key = Key.R };

        public static readonly RoutedCommand Cmd_BindToAxis = new RoutedUICommand(Localizable.Cmd_BindToAxis, "Cmd_BindToAxis", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToAxis = new KeyBinding { Command = Cmd_BindToAxis, Key = Key.A };

        public static readonly RoutedCommand Cmd_BindToSystemVariable = new RoutedUICommand(Localizable.Cmd_BindToSystemVariable, "Cmd_BindToSystemVariable", typeof(BindingCommands));
        /// <summary>
        /// Y rather than S, since S is taken by the slot-variable binding further down.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToSystemVariable = new KeyBinding { Command = Cmd_BindToSystemVariable, Key = Key.Y };

        public static readonly RoutedCommand Cmd_BindToPortVariable = new RoutedUICommand(Localizable.Cmd_BindToPortVariable, "Cmd_BindToPortVariable", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToPortVariable = new KeyBinding { Command = Cmd_BindToPortVariable, Key = Key.P };

        public static readonly RoutedCommand Cmd_BindToProcessVariable = new RoutedUICommand(Localizable.Cmd_BindToProcessVariable, "Cmd_BindToProcessVariable", typeof(BindingCommands));
        /// <summary>
        /// C, because P is already taken by the port-variable binding just above.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToProcessVariable = new KeyBinding { Command = Cmd_BindToProcessVariable, Key = Key.C };

        public static readonly RoutedCommand Cmd_BindToSlotVariable = new RoutedUICommand(Localizable.Cmd_BindToSlotVariable, "Cmd_BindToSlotVariable", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToSlotVariable = new KeyBinding { Command = Cmd_BindToSlotVariable, Key = Key.S };

        public static readonly RoutedCommand Cmd_BindToControlProperty = new RoutedUICommand(Localizable.Cmd_BindToControlProperty, "Cmd_BindToControlProperty", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToControlProperty = new KeyBinding { Command = Cmd_BindToControlProperty, Key = Key.L };

        /// <summary>
        /// All ten program-variable commands share the one Localizable.Cmd_BindToProgramVar text,
        /// so they look the same in a menu; only the Name, which carries the program digit, and the
        /// digit key tell them apart.
        /// </summary>
        public static readonly RoutedCommand Cmd_BindToProgram0Var = new RoutedUICommand(Localizable.Cmd_BindToProgramVar, "Cmd_BindToProgram0Var", typeof(BindingCommands));
        /// <summary>
        /// Key.D0 to Key.D9 are the digit keys on the main keyboard row, not NumPad0 to NumPad9, so
        /// digits typed on the numeric keypad do not trigger these bindings.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram0Var = new KeyBinding { Command = Cmd_BindToProgram0Var, Key = Key.D0 };
        public static readonly RoutedCommand Cmd_BindToProgram1Var = new RoutedUICommand(Localizable.Cmd_BindToProgramVar, "Cmd_BindToProgram1Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram1Var = new KeyBinding { Command = Cmd_BindToProgram1Var, Key = Key.D1 };
        public static readonly RoutedCommand Cmd_BindToProgram2Var = new RoutedUICommand(Localizable.Cmd_BindToProgramVar, "Cmd_BindToProgram2Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram2Var = new KeyBinding { Command = Cmd_BindToProgram2Var, Key = Key.D2 };
        public static readonly RoutedCommand Cmd_BindToProgram3Var = new RoutedUICommand(Localizable.Cmd_BindToProgramVar, "Cmd_BindToProgram3Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram3Var = new KeyBinding { Command = Cmd_BindToProgram3Var, Key = Key.D3 };
        public static readonly RoutedCommand Cmd_BindToProgram4Var = new RoutedUICommand(Localizable.Cmd_BindToProgramVar, "Cmd_BindToProgram4Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram4Var = new KeyBinding { Command = Cmd_BindToProgram4Var, Key = Key.D4 };
        public static readonly RoutedCommand Cmd_BindToProgram5Var = new RoutedUICommand(Localizable.Cmd_BindToProgramVar, "Cmd_BindToProgram5Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram5Var = new KeyBinding { Command = Cmd_BindToProgram5Var, Key = Key.D5 };
        public static readonly RoutedCommand Cmd_BindToProgram6Var = new RoutedUICommand(Localizable.Cmd_BindToProgramVar, "Cmd_BindToProgram6Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram6Var = new KeyBinding { Command = Cmd_BindToProgram6Var, Key = Key.D6 };
        public static readonly RoutedCommand Cmd_BindToProgram7Var = new RoutedUICommand(Localizable.Cmd_BindToProgramVar, "Cmd_BindToProgram7Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram7Var = new KeyBinding { Command = Cmd_BindToProgram7Var, Key = Key.D7 };
        public static readonly RoutedCommand Cmd_BindToProgram8Var = new RoutedUICommand(Localizable.Cmd_BindToProgramVar, "Cmd_BindToProgram8Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram8Var = new KeyBinding { Command = Cmd_BindToProgram8Var, Key = Key.D8 };
        public static readonly RoutedCommand Cmd_BindToProgram9Var = new RoutedUICommand(Localizable.Cmd_BindToProgramVar, "Cmd_BindToProgram9Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram9Var = new KeyBinding { Command = Cmd_BindToProgram9Var, Key = Key.D9 };
        /// <summary>
        /// Index n holds the binding for program n (index 3 gives KeyBinding_Cmd_BindToProgram3Var
        /// on D3), so a caller can pick a binding by program number; any index outside 0 to 9
        /// throws IndexOutOfRangeException. Static initializers run in textual order, so this array
        /// has to stay after the ten fields it lists, or it would capture nulls.
        /// </summary>
        public static readonly KeyBinding[] KeyBinding_Cmd_BindToProgramXVar = new KeyBinding[] { KeyBinding_Cmd_BindToProgram0Var, KeyBinding_Cmd_BindToProgram1Var, KeyBinding_Cmd_BindToProgram2Var, KeyBinding_Cmd_BindToProgram3Var,
            KeyBinding_Cmd_BindToProgram4Var, KeyBinding_Cmd_BindToProgram5Var, KeyBinding_Cmd_BindToProgram6Var, KeyBinding_Cmd_BindToProgram7Var,
            KeyBinding_Cmd_BindToProgram8Var, KeyBinding_Cmd_BindToProgram9Var};
    }
}
