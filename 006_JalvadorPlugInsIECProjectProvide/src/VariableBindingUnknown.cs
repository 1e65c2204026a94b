/*
 * Keeps a binding whose profile matches no known factory. It stores the variable's profile name
 * and embedded profile exactly as read, so ApplyTo writes them back unchanged.
 */
using System.Linq;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
    public class VariableBindingUnknown : VariableBinding
    {
        private string _profileName;
        private string _profile;

        public string EmbeddedProfileName
        {
            get {
                return _profileName;
            }
        }

        public string EmbeddedProfile
        {
            get {
                return _profile;
            }
        }
        
        public VariableBindingUnknown() : base(VariableBindingFactory.FactoryUnknown)
        {
        }

        #region Public Interface
        /**
         * Load binding data from variable
         */
        public override void LoadFrom(ProjectItemVar var)
        {
            // A null variable leaves both strings empty.
            _profileName = (var != null) ? var.ProfileName : string.Empty;
            _profile = (var != null) ? var.EmbeddedProfile : string.Empty;
        }

        /**
         * Apply binding data to variable
         */
        public override VariableBinding ApplyTo(ProjectItemVar var)
        {
            return var.ApplyBinding(this, _profileName, _profile);
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitUnknown(this);
        }

        public override VariableBinding Clone()
        {
            VariableBindingUnknown res = new VariableBindingUnknown();
            // Copies both stored strings, so the clone needs no LoadFrom.
            res._profile = EmbeddedProfile;
            res._profileName = EmbeddedProfileName;
            return res;
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", ProfileName, EmbeddedProfile);
        }

        /// <summary>
        /// Always complete, so it is never treated as unset, although the checker still reports it
        /// as an issue.
        /// </summary>
        public override bool IsComplete { get { return true; } }
        #endregion
    }
}
