/*
 * Models a binding of a variable to a digital or analogue IO point, together with the per-mode
 * rules for its index. The nested IOMode class holds a fixed set of mode descriptors, each with a
 * display name and a minimum index. It validates an index against the controller's IO lines and
 * channel counts. A VariableBindingIO takes its mode from its factory at construction and saves it
 * in the profile as "VERS=1 MODE=m POINT=p", so VariableBindingFactoryIO.MatchBinding can pick the
 * same factory again on reload. The compatibility checker reaches ValidateIndex from its VisitIO
 * call, made through Accept.
 */
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;
using System;
using System.Collections.Generic;

namespace Jalvador.PlugIns.IECProjectProvider
{
    public class VariableBindingIO : VariableBinding
    {
        public enum IOModeID
        {
            /// <summary>
            /// These integers are what ApplyTo writes as MODE: DigitalInput 0, DigitalOutput 1,
            /// AnalogInput 2, AnalogOutput 3, DigitalOutputReadout 4, and Unknown -1.
            /// </summary>
            Unknown = -1,
            DigitalInput = 0,                       
            DigitalOutput,
            AnalogInput,
            AnalogOutput,
            DigitalOutputReadout,

            /// <summary>
            /// For compatibility with older profiles
            /// </summary>
            Default = DigitalInput,
        }

        /**
         * IO modes specific properties
         */
        public class IOMode
        {
            private string _modeName;
            private int _minimumIndex;
            private IOModeID _mode;

            private IOMode()
            {

            }

            private IOMode(string modeName, int minimumIndex, IOModeID mode)
            {
                _modeName = modeName;
                _minimumIndex = minimumIndex;
                _mode = mode;
            }

            public string ModeName { get { return _modeName; } }
            public int MinimumIndex { get { return _minimumIndex; } }
            public IOModeID Mode { get { return _mode; } }

            #region Known IO Modes
            /// <summary>
            /// GetMode returns this for any mode not in its list, and ToString falls back to its
            /// name.
            /// </summary>
            public static IOMode UnknownMode = new IOMode(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleUnknown, 0, IOModeID.Unknown);

            private static IOMode IOMode_DigitalInput = new IOMode(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.DigitalInput, 0, IOModeID.DigitalInput);
            /// <summary>
            /// Digital output modes start at index 8 and analogue modes at 32. These minima offset
            /// the channel range in ValidateIndex and GetMaxIndex.
            /// </summary>
            private static IOMode IOMode_DigitalOutput = new IOMode(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.DigitalOutput, 8, IOModeID.DigitalOutput);
            private static IOMode IOMode_DigitalOutputReadout = new IOMode(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.DigitalOutputReadout, 8, IOModeID.DigitalOutputReadout);
            private static IOMode IOMode_AnalogInput = new IOMode(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.AnalogInput, 32, IOModeID.AnalogInput);
            private static IOMode IOMode_AnalogOutput = new IOMode(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.AnalogOutput, 32, IOModeID.AnalogOutput);
            #endregion

            /// <summary>
            /// Builds a new list on each call, in the order DigitalInput, DigitalOutput, optional
            /// DigitalOutputReadout, AnalogInput, AnalogOutput. A null controller includes the
            /// readout mode.
            /// </summary>
            public static IEnumerable<IOMode> GetIOModes(IController controller)
            {
                List<IOMode> res = new List<IOMode>();
                res.Add(IOMode_DigitalInput);
                res.Add(IOMode_DigitalOutput);
                
                if ((controller == null) || controller.SupportsFeature("IEC_DigitalOutputReadOut"))
                {
                    res.Add(IOMode_DigitalOutputReadout);
                }

                res.Add(IOMode_AnalogInput);
                res.Add(IOMode_AnalogOutput);

                return res;
            }

            /// <summary>
            /// Searches GetIOModes in order. With a controller lacking the readout feature, asking
            /// for DigitalOutputReadout yields UnknownMode.
            /// </summary>
            public static IOMode GetMode(IOModeID modeID, IController controller)
            {
                foreach (var m in GetIOModes(controller))
                {
                    if (m.Mode == modeID)
                        return m;
                }
                return UnknownMode;
            }

            /// <summary>
            /// Validate index considering this io mode.
            /// If the index is out of the controller's range for this mode, or no
            /// IO line is found for it, a CompatibilityIssue is returned.
            /// On success NULL is returned.
            /// </summary>
            public CompatibilityIssue ValidateIndex(ProjectItemVar var, VariableBindingIO io, IController controller)
            {
                // Starts as no issue. Null is also returned for a null controller, or for
                // UnknownMode, which enters neither branch.
                var res = (CompatibilityIssue)null;
                var index = io.Index;

                if (controller != null)
                {
                    // All three digital modes search DigitalIOLines; only the required bank
                    // direction differs.
                    if ((Mode == IOModeID.DigitalInput) || 
                        (Mode == IOModeID.DigitalOutput) ||
                        (Mode== IOModeID.DigitalOutputReadout))
                    {

                        IEnumerable<IIOLine> lines = controller.DigitalIOLines;
                        IIOLine currentLine = null;
                        if (lines != null)
                        {
                            // The first line with the same index and the right direction ends the
                            // search. A same-index line in the wrong direction is passed over.
                            foreach (var line in lines)
                            {
                                if (line.Index == index)
                                {
                                    bool error = false;

                                    switch (Mode)
                                    {
                                        case IOModeID.DigitalInput:
                                            error = (line.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.Input);
                                            break;
                                        case IOModeID.DigitalOutput:
                                            error = (line.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.Output);
                                            break;
                                        // Readout expects an output bank, the same as
                                        // DigitalOutput.
                                        case IOModeID.DigitalOutputReadout:
                                            error = (line.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.Output);
                                            break;
                                    }

                                    // currentLine is set only when a line with this index is in a
                                    // bank of the right direction. A line in the wrong direction
                                    // leaves it null, and the range and not-found checks follow.
                                    if (!error)
                                    {
                                        currentLine = line;
                                        break;
                                    }
                                }
                            }
                        }

                        // Was a matching IO Line in proper mode found?
                        if (currentLine == null)
                        {
                            // No
                            if (index < MinimumIndex || index >= (MinimumIndex + controller.StaticData.IO.Digital.TotalChannels))
                            {
                                // Example for DigitalOutput with 16 digital channels: valid
                                // indexes are 8 to 23. Index 30 reports bounds 8 and 23, while
                                // index 10 with no matching line reports the point as not found.
                                res = new CI_BindingIndexOutOfRange(var, io, MinimumIndex, MinimumIndex + controller.StaticData.IO.Digital.TotalChannels - 1); // Index out of range
                            }
                            else
                            {
                                res = new CI_IOPointNotFound(var, io); // Still not found
                            }
                        }
                    }
                    else if ((Mode == IOModeID.AnalogInput) || (Mode == IOModeID.AnalogOutput))
                    {
                        // Analogue modes repeat the digital search over AnalogueIOLines, using
                        // minimum index 32 and the analogue channel count.
                        IEnumerable<IIOLine> lines = controller.AnalogueIOLines;
                        IIOLine currentLine = null;
                        if (lines != null)
                        {
                            foreach (var line in lines)
                            {
                                if (line.Index == index)
                                {
                                    bool error = false;
                                    switch (Mode)
                                    {
                                        case IOModeID.AnalogInput:
                                            error = (line.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.Input);
                                            break;
                                        case IOModeID.AnalogOutput:
                                            error = (line.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.Output);
                                            break;
                                    }

                                    if (!error)
                                    {
                                        currentLine = line;
                                        break;
                                    }
                                }
                            }

                        }

                        // Was a matching IO Line in proper mode found?
                        if (currentLine == null)
                        {
                            // No
                            if (index < MinimumIndex || index >= (MinimumIndex + controller.StaticData.IO.Analogue.TotalChannels))
                            {
                                // With 4 analogue channels, the accepted range is 32 to 35.
                                res = new CI_BindingIndexOutOfRange(var, io, MinimumIndex, MinimumIndex + controller.StaticData.IO.Analogue.TotalChannels - 1); // Index out of range
                            }
                            else
                            {
                                res = new CI_IOPointNotFound(var, io); // Still not found
                            }
                        }
                    }
                }

                return res;
            }

            /// <summary>
            /// Returns one past the highest valid index, not the highest itself: DigitalOutput with
            /// 16 channels gives 24, and UnknownMode gives its minimum, 0. For IO modes the
            /// controller's static data is read directly.
            /// </summary>
            public int GetMaxIndex(IController controller)
            {
                if ((Mode == IOModeID.DigitalInput) || (Mode == IOModeID.DigitalOutput) || (Mode== IOModeID.DigitalOutputReadout))
                    return (MinimumIndex + controller.StaticData.IO.Digital.TotalChannels);

                if ((Mode == IOModeID.AnalogInput) || (Mode == IOModeID.AnalogOutput))
                    return (MinimumIndex + controller.StaticData.IO.Analogue.TotalChannels);

                return MinimumIndex;
            }
        }

        #region Attributes
        private readonly IOMode _mode;
        /// <summary>
        /// Holds the numeric mode as text, which the checker's unknown-mode issue reports.
        /// </summary>
        private readonly string _modeValue = string.Empty; // To store MODE value if not a standard one

        #endregion


        /// <summary>
        /// Passing a null controller to GetMode lists every mode, so any real IOModeID is found
        /// whatever the controller supports. An unlisted value yields UnknownMode and ModeValue
        /// "-1".
        /// </summary>
        public VariableBindingIO(VariableBindingFactoryIO factory, IOModeID modeID) : base(factory)
        {
            // Ceate known or unknown mode
            var mode = IOMode.GetMode(modeID, null); // Called from all modes
            _modeValue = ((int)mode.Mode).ToString();
            _mode = mode;
        }

        #region Attributes

        public IOMode Mode { get { return _mode; } }

        public string ModeValue {  get { return _modeValue; } }

        #endregion


        #region Public Interface
        /**
         * Load binding data from variable
         */
        public override void LoadFrom(ProjectItemVar var)
        {
            string profile = (var != null) ? var.EmbeddedProfile : String.Empty;
            // Same empty-profile rule as the base class.
            if (string.IsNullOrEmpty(profile))
            {
                Index = InvalidPointIndex;
                return;
            }

            try
            {
                // Check for mode: a missing mode does not invalidate the point
                ParseProfileValue(profile, "MODE");
            }
            catch (Exception )
            {
            }

            // The point is stored under POINT, not INDEX as in the base class. The mode stays the
            // one set from the factory at construction.
            try
            {
                // Get point index
                Index = ParseProfileValue(profile, "POINT");
            }
            catch (Exception )
            {
                // In case of error set index to INVALID index
                // This could occurr if profile was not the correct one
                Index = InvalidPointIndex;
            }
        }

        /**
         * Apply binding data to variable
         */
        public override VariableBinding ApplyTo(ProjectItemVar var)
        {
            string profile = String.Empty;
            // An incomplete binding still writes its MODE, so the factory for this mode matches
            // the variable again on reload. For example, "VERS=1 MODE=3" comes back as an analogue
            // output binding with the invalid index.
            if (IsComplete)
            {
                // Supported mode
                profile = String.Format("VERS=1 MODE={0} POINT={1}", ((int)Mode.Mode).ToString(), Index);
            }
            else
            {
                profile = String.Format("VERS=1 MODE={0}", ((int)Mode.Mode).ToString());
            }
            // apply profile to variable
            return var.ApplyBinding(this, ProfileName, profile);
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitIO(this);
        }

        public override VariableBinding Clone()
        {
            // Creating through the factory gives the clone the same mode, since the mode is
            // readonly and set only in the constructor; only Index is copied.
            var res = (_factory.CreateBinding() as VariableBindingIO);

            // Get pointindex
            res.Index = this.Index;
            return res;
        }

        public override string ToString()
        {
            // Produces text such as "<mode name>(12)", or the not-set text when the index is
            // invalid.
            return string.Format("{0}({1})", (Mode != null) ? Mode.ModeName : IOMode.UnknownMode.ModeName, (IsComplete) ? Index.ToString() : Properties.Localizable.StrNotSet);
        }


        #endregion
    }
}
