/*
 * Represents the absence of a binding as one shared instance. Applying it passes an empty profile
 * name and an empty profile to the variable, and IsComplete is always true. LoadFrom reads
 * nothing, and the checker's VisitNone adds no issues.
 */
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    public class VariableBindingNone : VariableBinding
    {
        private VariableBindingNone()
            : base(VariableBindingFactory.FactoryNone)
        {
        }

        #region Public Interface
        /// <summary>
        /// The only instance, since the constructor is private.
        /// </summary>
        public static VariableBindingNone Instance
        {
            get { return _instance; }
        }

        /**
         * Load binding data from variable
         */
        public override void LoadFrom(ProjectItemVar var)
        {
            // No embedded profile
            // No index to load
        }

        /**
         * Apply binding data to variable
         */
        public override VariableBinding ApplyTo(ProjectItemVar var)
        {
            string profile = string.Empty;
            if (IsComplete)
            {
                profile = string.Empty;
            }
            // apply profile to variable
            return var.ApplyBinding(this, string.Empty, profile);
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitNone(this);
        }

        /// <summary>
        /// Returns the same object, which keeps the single instance.
        /// </summary>
        public override VariableBinding Clone()
        {
            return this;
        }

        public override string ToString()
        {
            return string.Empty;
        }
        #endregion

        #region Public Properties

        public override bool IsComplete { get { return true; } } // None is always complete -> variable will be unbinbded

        #endregion

        static VariableBindingNone _instance = new VariableBindingNone();

    }
}
