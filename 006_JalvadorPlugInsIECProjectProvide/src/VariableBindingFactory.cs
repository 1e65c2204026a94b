/*
 * Describes each kind of binding that can be offered and builds new binding objects of that kind.
 * A fixed set of static factory instances carries the image, title, profile name, binding type,
 * command and key binding for each kind. The Get...BindingTypes methods list these in a fixed
 * order, dropping kinds the controller does not support. MatchBinding picks the factory for a
 * stored variable by case-insensitive profile name, and the IO factories also compare the MODE
 * value in the embedded profile. CreateBinding returns a fresh binding, or the shared None
 * instance.
 */
using System;
using System.Collections.Generic;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    public abstract class VariableBindingFactory
    {
        /// <summary>
        /// The creator lambda reads VariableBindingNone.Instance only when CreateBinding runs, not
        /// while this field is initialised. Its empty profile name, like FactoryUnknown's, matches
        /// any variable whose profile name is null or empty.
        /// </summary>
        public static readonly VariableBindingFactory FactoryNone = new VariableBindingFactoryImpl(() => VariableBindingNone.Instance, new Uri("/JalvadorSharedLibrary;component/Images/Delete16.png", UriKind.RelativeOrAbsolute), Localizable.StrClearBinding, String.Empty, BindingType.None, null, null);
        /// <summary>
        /// All five IO factories share the profile name "IO" and differ only in mode, so the MODE
        /// in the embedded profile tells them apart.
        /// </summary>
        public static readonly VariableBindingFactory FactoryDigitalInput = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.DigitalInput, new Uri("/JalvadorSharedLibrary;component/Images/DigitalIO_16.png", UriKind.RelativeOrAbsolute), Localizable.DigitalInput, BindingCommands.Cmd_BindToDigitalInput, BindingCommands.KeyBinding_Cmd_BindToDigitalInput);
        public static readonly VariableBindingFactory FactoryDigitalOutput = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.DigitalOutput, new Uri("/JalvadorSharedLibrary;component/Images/DigitalIO_16.png", UriKind.RelativeOrAbsolute), Localizable.DigitalOutput, BindingCommands.Cmd_BindToDigitalOutput, BindingCommands.KeyBinding_Cmd_BindToDigitalOutput);
        public static readonly VariableBindingFactory FactoryAnalogInput = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.AnalogInput, new Uri("/JalvadorSharedLibrary;component/Images/AnalogueIO_16.png", UriKind.RelativeOrAbsolute), Localizable.AnalogInput, BindingCommands.Cmd_BindToAnalogInput, BindingCommands.KeyBinding_Cmd_BindToAnalogInput);
        public static readonly VariableBindingFactory FactoryAnalogOutput = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.AnalogOutput, new Uri("/JalvadorSharedLibrary;component/Images/AnalogueIO_16.png", UriKind.RelativeOrAbsolute), Localizable.AnalogOutput, BindingCommands.Cmd_BindToAnalogOutput, BindingCommands.KeyBinding_Cmd_BindToAnalogOutput);
        public static readonly VariableBindingFactory FactoryDigitalOutputReadout = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.DigitalOutputReadout, new Uri("/JalvadorSharedLibrary;component/Images/DigitalIO_16.png", UriKind.RelativeOrAbsolute), Localizable.DigitalOutputReadout, BindingCommands.Cmd_BindToDigitalOutputReadout, BindingCommands.KeyBinding_Cmd_BindToDigitalOutputReadout);
        /// <summary>
        /// VR and VR_BIT bindings are told apart by their profile names alone.
        /// </summary>
        public static readonly VariableBindingFactory FactoryVR = new VariableBindingFactoryImpl(() => new VariableBindingVR(), new Uri("/JalvadorSharedLibrary;component/Images/VR16.png", UriKind.RelativeOrAbsolute), Localizable.TitleVR, "VR", BindingType.VR, BindingCommands.Cmd_BindToVr, BindingCommands.KeyBinding_Cmd_BindToVr);
        public static readonly VariableBindingFactory FactoryVRBit = new VariableBindingFactoryImpl(() => new VariableBindingVRBit(), new Uri("/JalvadorSharedLibrary;component/Images/VR16.png", UriKind.RelativeOrAbsolute), Localizable.TitleVRBit, "VR_BIT", BindingType.VR_BIT, BindingCommands.Cmd_BindToVrBit, BindingCommands.KeyBinding_Cmd_BindToVrBit);
        public static readonly VariableBindingFactory FactoryTABLE = new VariableBindingFactoryImpl(() => new VariableBindingTable(), new Uri("/JalvadorSharedLibrary;component/Images/TableViewer_16.png", UriKind.RelativeOrAbsolute), Localizable.TitleTABLE, "TABLE", BindingType.Table, BindingCommands.Cmd_BindToTABLE, BindingCommands.KeyBinding_Cmd_BindToTABLE);
        /// <summary>
        /// Has no command or key binding. CreateBinding yields an empty VariableBindingUnknown
        /// until LoadFrom fills it.
        /// </summary>
        public static readonly VariableBindingFactory FactoryUnknown = new VariableBindingFactoryImpl(() => new VariableBindingUnknown(), new Uri("/JalvadorSharedLibrary;component/Images/Unknown_16.png", UriKind.RelativeOrAbsolute), Localizable.TitleUnknown, String.Empty, BindingType.Unknown, null, null);

        /// <summary>
        /// Order is digital input, digital output, optional readout, analog input, analog output,
        /// VR, optional VR_BIT, TABLE. A null controller counts as supporting every feature, so all
        /// eight known kinds are listed. FactoryNone and FactoryUnknown are never included.
        /// </summary>
        public static IEnumerable<VariableBindingFactory> GetKnownBindingTypes(IController controller)
        {
            var res = new List<VariableBindingFactory>();

            // Add digital and analog ios
            res.AddRange(GetIOPointBindingTypes(controller));

            // VR
            res.Add(FactoryVR);

            if ((controller == null) || controller.SupportsFeature("IEC_VR_BIT_Profile"))
            {
                // VR_BIT
                res.Add(FactoryVRBit);
            }

            // TABLE
            res.Add(FactoryTABLE);

            return res;
        }

        /// <summary>
        /// Lists the IO kinds in the same order as IOMode.GetIOModes, with the readout kind present
        /// under the same feature test.
        /// </summary>
        public static IEnumerable<VariableBindingFactory> GetIOPointBindingTypes(IController controller)
        {
            var res = new List<VariableBindingFactory>();
            
            // Digital
            res.Add(FactoryDigitalInput);
            res.Add(FactoryDigitalOutput);

            if ((controller == null) || controller.SupportsFeature("IEC_DigitalOutputReadOut"))
            {
                res.Add(FactoryDigitalOutputReadout); // NDO
            }

            // Analog
            res.Add(FactoryAnalogInput);
            res.Add(FactoryAnalogOutput);

            return res;
        }

        /// <summary>
        /// Appends FactoryUnknown last. This gives nine entries when the controller is null or
        /// supports both optional features.
        /// </summary>
        public static IEnumerable<VariableBindingFactory> GetAllBindingTypes(IController controller)
        {
            var res = new List<VariableBindingFactory>();
            res.AddRange(GetKnownBindingTypes(controller));

            // Just 1 unkwown
            res.Add(FactoryUnknown);
            return res;
        }

        /// <summary>
        /// The base rule compares profile names only; VariableBindingFactoryIO narrows it further.
        /// The variable is dereferenced directly.
        /// </summary>
        public virtual bool MatchBinding(ProjectItemVar variable)
        {
            return MatchProfileName(variable.ProfileName);
        }

        public bool MatchProfileName(string profileName)
        {
            // A null name is compared as empty, so it matches a factory whose profile name is
            // empty. Case is ignored, so "vr" matches "VR".
            profileName = (profileName != null) ? profileName : String.Empty;
            return (String.Compare(profileName, ProfileName, true)==0);
        }

        /// <summary>
        /// May return null when a VariableBindingFactoryImpl was built without a creator.
        /// </summary>
        public abstract VariableBinding CreateBinding();

        public abstract System.Uri Image { get; }
        public abstract string Title { get; }
        public abstract string ProfileName { get; } 
        public abstract BindingType VariableBindingType { get; }
        public abstract System.Windows.Input.RoutedCommand Command { get; }
        public abstract KeyBinding KeyBinding { get; }
    }

    /// <summary>
    /// Stores the values passed in and exposes them unchanged; none is reassigned after
    /// construction.
    /// </summary>
    public class VariableBindingFactoryImpl : VariableBindingFactory
    {
        private Func<VariableBinding> _creator;
        private Uri _image;
        private string _title;
        private string _profileName;
        private BindingType _bindingType;
        private RoutedCommand _command;
        private KeyBinding _keyBinding;
        
        public VariableBindingFactoryImpl(Func<VariableBinding> creator, 
                                          Uri image, 
                                          string title, 
                                          string profileName,
                                          BindingType bindingType,
                                          RoutedCommand command,
                                          KeyBinding keyBinding
                                          )
        {
            _creator = creator;
            _image = image;
            _title = title;
            _profileName = profileName;
            _bindingType = bindingType;
            _command = command;
            _keyBinding = keyBinding;
        }

        public override VariableBinding CreateBinding()
        {
            // A null creator yields null. VariableBindingFactoryIO passes null here but overrides
            // CreateBinding.
            if (_creator == null)
                return null;
            return _creator();
        }
        
        public override Uri Image 
        { 
            get { return _image; }
        }

        public override string Title 
        { 
            get { return _title; }
        }

        public override string ProfileName 
        {
            get { return _profileName; }
        }

        public override BindingType VariableBindingType
        {
            get { return _bindingType; }
        }

        public override RoutedCommand Command
        {
            get { return _command; }
        }

        public override KeyBinding KeyBinding
        {
            get { return _keyBinding; }
        }
    }

    /**
     * Factory for an IO binding and a specific mode
     */
    public class VariableBindingFactoryIO : VariableBindingFactoryImpl
    {
        /// <summary>
        /// Mode that every binding from this factory receives. MatchBinding also compares it
        /// against MODE.
        /// </summary>
        private VariableBindingIO.IOModeID _mode = VariableBindingIO.IOModeID.Unknown;

        /// <summary>
        /// Fixes the profile name "IO" and BindingType.IO, and passes no creator to the base.
        /// </summary>
        public VariableBindingFactoryIO(VariableBindingIO.IOModeID mode,
                                        Uri image,
                                        string title,
                                        RoutedCommand command,
                                        KeyBinding keyBinding)
            : base(null, image, title, "IO", BindingType.IO, command, keyBinding)
        {
            _mode = mode;
        }

        public override bool MatchBinding(ProjectItemVar variable)
        {
            // The profile name must be "IO" (any case) before the mode is looked at.
            if (!base.MatchBinding(variable))
                return false;

            // Match mode in variable dynamic data
            try 
            {
                // An empty or whitespace profile is taken as digital input, matching
                // IOModeID.Default, so only FactoryDigitalInput accepts such a variable.
                if (string.IsNullOrWhiteSpace(variable.EmbeddedProfile))
                {
                    return _mode == VariableBindingIO.IOModeID.DigitalInput;
                }
                // Example: profile "VERS=1 MODE=3 POINT=40" gives 3, which is AnalogOutput, so
                // only FactoryAnalogOutput matches. A profile without MODE throws and ends in
                // false.
                return VariableBinding.ParseProfileValue(variable.EmbeddedProfile, "MODE") == (int)_mode;
            }
            catch(Exception )
            {
                return false;
            }
        }

        public override VariableBinding CreateBinding()
        {
            // New IO bindings start incomplete, with the mode taken from this factory.
            return new VariableBindingIO(this, _mode) { Index = VariableBinding.InvalidPointIndex };
        }
        
    }

}
