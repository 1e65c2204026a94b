/*
 * Holds the base model for binding a project variable to a controller resource, and the checks
 * that validate such a binding. Each concrete binding borrows its image, title, profile name and
 * type from the factory given to the constructor. It saves and reloads itself as a space-separated
 * profile string such as "VERS=1 INDEX=5" through ApplyTo and LoadFrom, and ParseProfileValue is
 * the shared reader for those strings. CheckBinding runs the private VariableBindingCheck visitor
 * over a binding via Accept, then stores the result on that binding so HasIssues and Issues
 * reflect the latest check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    public abstract class VariableBinding : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Sentinel for an unset index. IsComplete compares against it, and LoadFrom falls back to
        /// it whenever the profile is empty or unreadable.
        /// </summary>
        public const int InvalidPointIndex = -1;

        /// <summary>
        /// Null means no issues. SetIssues never leaves an empty list here, so HasIssues can test
        /// for null alone.
        /// </summary>
        private List<CompatibilityIssue> _issues = null;
        /// <summary>
        /// Supplies the descriptive properties below. Subclass Clone methods may also call
        /// CreateBinding on it to get a binding of the same kind.
        /// </summary>
        protected VariableBindingFactory _factory;

        #region Visitor

        public abstract void Accept(IVariableBindingVisitor visitor);
        public abstract VariableBinding Clone();

        /// <summary>
        /// Called from CheckBinding with the checker's result. A non-empty sequence is copied into
        /// a new list, so later reuse of the checker's own list cannot alter it. A null or empty
        /// result resets the field to null.
        /// </summary>
        private void SetIssues(IEnumerable<CompatibilityIssue> issues)
        {
            if (issues != null && issues.Count() > 0)
            {
                _issues = new List<CompatibilityIssue>();
                _issues.AddRange(issues);
                NotifyPropertyChanged("HasIssues");
                NotifyPropertyChanged("Issues");
            }
            else
            {
                // On clearing, notifications fire only when issues were present before, so
                // repeated clean checks raise no events. A non-empty result notifies every time.
                if (_issues != null)
                {
                    _issues = null;
                    NotifyPropertyChanged("HasIssues");
                    NotifyPropertyChanged("Issues");
                }
            }
        }

        #endregion

        #region Attributes

        private int _index = InvalidPointIndex;
        protected VariableBinding(VariableBindingFactory factory)
        {
            _factory = factory;
        }
        /// <summary>
        /// These read through to the factory on each access, so all bindings made by one factory
        /// share them.
        /// </summary>
        public System.Uri Image { get { return _factory.Image; } }
        public string Title { get { return _factory.Title; } }
        public string ProfileName { get { return _factory.ProfileName; } }
        public BindingType VariableBindingType { get { return _factory.VariableBindingType; } }

        public int Index
        {
            get { return _index; }
            set {
                // IsComplete is derived from Index, so both notifications are raised together.
                // Setting the same value raises neither.
                if (value != _index)
                {
                    _index = value;
                    NotifyPropertyChanged("Index");
                    NotifyPropertyChanged("IsComplete");
                }
            }
        }

        #endregion

        #region Public inteface

        /**
         * Load binding data from variable
         */
        public virtual void LoadFrom(ProjectItemVar var)
        {
            // A null variable is treated like one with no embedded profile.
            string profile = (var != null) ? var.EmbeddedProfile : String.Empty;
            if (string.IsNullOrEmpty(profile))
            {
                Index = InvalidPointIndex;
                return;
            }

            try
            {
                // Reads the INDEX key that ApplyTo writes, so "VERS=1 INDEX=12" sets 12. A missing
                // key or a non-numeric value ends with the invalid index.
                Index = ParseProfileValue(profile, "INDEX");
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
        public virtual VariableBinding ApplyTo(ProjectItemVar var)
        {
            string profile = String.Empty;
            // An incomplete binding writes an empty profile, so a later LoadFrom yields the
            // invalid index again.
            if (IsComplete)
            {
                // Create a profile with current settings
                profile = String.Format("VERS=1 INDEX={0}", Index);
            }
            // apply profile to variable
            return var.ApplyBinding(this, ProfileName, profile);
        }

        /**
         * True if binding is complete
         */
        public virtual bool IsComplete
        {
            // The range is not checked here. VisitTable and VisitVR report out-of-range values.
            get { return (Index != VariableBinding.InvalidPointIndex); }
        }

        public bool HasIssues { get { return (_issues != null); } }
        public IEnumerable<CompatibilityIssue> Issues { get { return _issues; } }

        #endregion

        #region Utilities

        /// <summary>
        /// Returns the integer in the first space-separated token that starts with the key. Trace
        /// for "VERS=1 MODE=2 POINT=40" with key "POINT": the token "POINT=40" loses the key to
        /// give "=40", the trim removes "=" to give "40", and 40 is returned. An empty profile or
        /// an absent key throws ApplicationException, and int.Parse throws when the remainder is
        /// not a number; callers catch these.
        /// </summary>
        public static int ParseProfileValue(string profile, string value)
        {
            // Profile must not be empty
            if (String.IsNullOrEmpty(profile))
                throw new ApplicationException("Empty profile");

            // Parse profile
            var tokens = profile.Split(' ');
            foreach(var token in tokens)
            {
                // The first matching token wins; later tokens with the same key are ignored.
                if (token.StartsWith(value))
                {
                    string svalue = token.Substring(value.Length);
                    // Remove separator
                    svalue = svalue.Trim('=');
                    svalue = svalue.Trim();
                    return int.Parse(svalue);
                }
            }

            throw new ApplicationException("Token not found");
        }

        #endregion

        #region Binding Compatibility Check

        /// <summary>
        /// Overload that checks the variable's own Binding.
        /// </summary>
        public static IEnumerable<CompatibilityIssue> CheckBinding(ProjectItemVar var, IController controller)
        {
            return CheckBinding(var, var.Binding, controller);
        }

        /// <summary>
        /// Checks a binding that need not be attached to the variable yet. Returns null both for a
        /// null binding and for one with no issues. When b is null, nothing is checked and no
        /// issues are stored.
        /// </summary>
        public static IEnumerable<CompatibilityIssue> CheckBinding(ProjectItemVar var, VariableBinding b, IController controller)
        {
            IEnumerable<CompatibilityIssue> res = null;
            var check = new VariableBindingCheck(var, controller);
            if (b != null)
            {
                res = check.Check(b);
                // Stores the result on the binding, clearing earlier issues when the check came
                // back null.
                b.SetIssues(res);
            }

            return res;
        }

        /**
        * This class visit a binding object and check its compatibility with binded variable
        */
        private class VariableBindingCheck : IVariableBindingVisitor
        {
            /// <summary>
            /// Variable under check. When it is null, the general checks add nothing.
            /// </summary>
            private ProjectItemVar _var;
            /// <summary>
            /// Controller whose capacities bound the indexes. When it is null, only the checks that
            /// need no controller run.
            /// </summary>
            private IController _controller;
            private List<CompatibilityIssue> _issues = new List<CompatibilityIssue>();

            public VariableBindingCheck(ProjectItemVar var, IController controller)
            {
                _var = var;
                _controller = controller;
            }
            public IEnumerable<CompatibilityIssue> Check(VariableBinding binding)
            {
                // Cleared first, so one checker can run more than once without carrying issues
                // over.
                _issues.Clear();
                if (binding != null)
                    binding.Accept(this);

                // Returns its own list rather than a copy; SetIssues copies it before storing.
                return (_issues.Count > 0) ? _issues : null;
            }

            #region General Checks
            /// <summary>
            /// Reports a variable whose group is a structure, a UDFB group or a subprogram group,
            /// whatever the binding's index.
            /// </summary>
            private void CheckForStaticBinding()
            {
                if (_var != null)
                {
                    if ((_var.Group.IsStructure) || (_var.Group.IsUDFBGroup) || (_var.Group.IsSubProgGroup))
                    {
                        _issues.Add(new CI_StaticBinding(_var));
                    }
                }
            }

            private void CheckForComplexType()
            {
                // Reports a variable whose CanHaveBinding is false as an unsupported type.
                if ((_var != null) && (!_var.CanHaveBinding))
                {
                    _issues.Add(new CI_NotSupportedTypeForBinding(_var));
                }
            }

            private void GeneralCheck()
            {
                CheckForStaticBinding();
                CheckForComplexType();
            }
            #endregion

            #region IVariableBindingVisitor overrides
            /// <summary>
            /// Clearing a binding is never an issue, so not even the general checks run.
            /// </summary>
            void IVariableBindingVisitor.VisitNone(VariableBindingNone vb)
            {
            }

            /// <summary>
            /// General checks run for every IO binding; the mode and index checks run only for
            /// complete ones.
            /// </summary>
            void IVariableBindingVisitor.VisitIO(VariableBindingIO io)
            {
                GeneralCheck();
                if (io.IsComplete)
                {
                    // The readout-support check and the index check both need the controller, so
                    // without one they are skipped.
                    if (_controller!=null)
                    {
                        // Check for NDO
                        if (!_controller.SupportsFeature("IEC_DigitalOutputReadOut") && (io.Mode.Mode == VariableBindingIO.IOModeID.DigitalOutputReadout))
                        {
                            _issues.Add(new CI_NotSupportedIOMode(_var, io.Mode.ModeName));
                        }

                        // ValidateIndex returns null when the index maps to a line of the right
                        // direction.
                        var issue = io.Mode.ValidateIndex(_var, io, _controller);
                        if (issue!=null)
                        {
                            _issues.Add(issue);
                        }
                    }

                    // Check for unknown IO point type
                    if (io.Mode.Mode == VariableBindingIO.IOModeID.Unknown)
                    {
                        // Unlike the checks above, this one runs without a controller. The issue
                        // carries ModeValue, the numeric mode as text.
                        _issues.Add(new CI_NotSupportedIOMode(_var, io.ModeValue));
                    }

                }
            }

            void IVariableBindingVisitor.VisitTable(VariableBindingTable t)
            {
                GeneralCheck();

                if (t.IsComplete)
                {
                    if (_controller != null)
                    {
                        // Index range over MaxTableEntries
                        if ((t.Index < 0) || (t.Index >= _controller.StaticData.Memory.MaxTableEntries))
                        {
                            // Valid table indexes run from 0 to MaxTableEntries - 1. With 64
                            // entries, index 64 is reported with bounds 0 and 63.
                            _issues.Add(new CI_BindingIndexOutOfRange(_var, t, 0, (int)_controller.StaticData.Memory.MaxTableEntries -1));
                        }
                    }
                }
            }

            void IVariableBindingVisitor.VisitVR(VariableBindingVR vr)
            {
                GeneralCheck();

                if (vr.IsComplete)
                {
                    if (_controller != null)
                    {
                        // Index range over MaxVRs
                        if ((vr.Index<0) || (vr.Index >= _controller.StaticData.Memory.MaxVRs))
                        {
                            // Same bound rule using MaxVRs: with 100, the last accepted index is
                            // 99.
                            _issues.Add(new CI_BindingIndexOutOfRange(_var, vr, 0, _controller.StaticData.Memory.MaxVRs-1));
                        }
                    }
                }
            }

            void IVariableBindingVisitor.VisitVRBit(VariableBindingVRBit  vr)
            {
                // Explicit interface members are reachable only through an interface reference.
                // The cast lets VR_BIT bindings reuse the VR checks unchanged.
                IVariableBindingVisitor obj = this;
                obj.VisitVR(vr);
            }

            void IVariableBindingVisitor.VisitUnknown(VariableBindingUnknown u)
            {
                GeneralCheck();

                // Unknown bindings are always reported, naming the profile name found on the
                // variable.
                _issues.Add(new CI_UnknownBindingType(_var, u.EmbeddedProfileName));
            }
            #endregion
        }
        #endregion
    }
}
