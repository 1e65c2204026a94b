using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// A problem found when a project is checked against the controller (a binding the controller
    /// cannot serve, a missing library). The user may omit it; otherwise Resolve mends the project.
    /// </summary>
    public abstract class CompatibilityIssue
    {
        protected CompatibilityIssue(string description, string action)
        {
            Description = description;
            Action = action;
        }

        public string Description { get; protected set; }

        /// <summary>What Resolve does, as shown to the user.</summary>
        public string Action { get; protected set; }

        /// <summary>The issue does not stop the binding from being applied.</summary>
        public virtual bool CanBeOmitted { get { return false; } }

        /// <summary>The user chose to leave this issue as it is.</summary>
        public bool IsOmitted { get; set; }

        public abstract void Resolve();
    }

    /// <summary>An issue of a variable's binding; resolving it removes the binding.</summary>
    public abstract class CI_VariableBinding : CompatibilityIssue
    {
        protected CI_VariableBinding(ProjectItemVar var, string description, string action)
            : base(description, action)
        {
            Variable = var;
        }

        public ProjectItemVar Variable { get; private set; }

        public override void Resolve()
        {
            VariableBindingNone.Instance.ApplyTo(Variable);
        }
    }

    /// <summary>A binding fixed in the program, which the IDE cannot change.</summary>
    public class CI_StaticBinding : CI_VariableBinding
    {
        public CI_StaticBinding(ProjectItemVar var)
            : base(var, string.Format(Localizable.CI_StaticBinding_Description_Format, var.DisplayName), Localizable.CI_StaticBinding_Action)
        {
        }

        public override bool CanBeOmitted { get { return true; } }
    }

    /// <summary>The variable's type cannot be bound.</summary>
    public class CI_NotSupportedTypeForBinding : CI_VariableBinding
    {
        public CI_NotSupportedTypeForBinding(ProjectItemVar var)
            : base(var, string.Format("{0}: {1}", var.DisplayName, Localizable.CI_UnknownBindingType_Description), Localizable.CI_UnknownBindingType_Action)
        {
        }
    }

    /// <summary>The I/O mode of the binding is not supported by the controller.</summary>
    public class CI_NotSupportedIOMode : CI_VariableBinding
    {
        public CI_NotSupportedIOMode(ProjectItemVar var, object mode)
            : base(var, string.Format("{0} ({1}): {2}", var.DisplayName, mode, Localizable.CI_NotSupportedIOMode_Description), Localizable.CI_NotSupportedIOMode_Action)
        {
        }
    }

    /// <summary>The bound index is outside the controller's range.</summary>
    public class CI_BindingIndexOutOfRange : CI_VariableBinding
    {
        public CI_BindingIndexOutOfRange(ProjectItemVar var, VariableBinding binding, int min, int max)
            : base(var, string.Format("{0} ({1}): {2} [{3}..{4}]", var.DisplayName, binding.Index, Localizable.CI_BindingIndexOutOfRange_Description, min, max), Localizable.CI_BindingIndexOutOfRange_Action)
        {
        }
    }

    /// <summary>The bound I/O point does not exist on the controller.</summary>
    public class CI_IOPointNotFound : CI_VariableBinding
    {
        public CI_IOPointNotFound(ProjectItemVar var, VariableBinding binding)
            : base(var, string.Format("{0} ({1}): {2}", var.DisplayName, binding.Index, Localizable.CI_IOPointNotFound_Description), Localizable.CI_IOPointNotFound_Action)
        {
        }
    }

    /// <summary>The binding's profile names a binding kind this IDE does not know.</summary>
    public class CI_UnknownBindingType : CI_VariableBinding
    {
        public CI_UnknownBindingType(ProjectItemVar var, string profileName)
            : base(var, string.Format("{0} ({1}): {2}", var.DisplayName, profileName, Localizable.CI_UnknownBindingType_Description), Localizable.CI_UnknownBindingType_Action)
        {
        }
    }

    /// <summary>A library the task depends on is not in the project; resolving drops the dependency.</summary>
    public class CI_LibraryNotFound : CompatibilityIssue
    {
        private readonly IECTask _task;
        private readonly string _library;

        public CI_LibraryNotFound(IECTask task, string library)
            : base(string.Format(Localizable.StrLibrary_0_NotFound, library), Localizable.StrLibraryWillBeRemoved)
        {
            _task = task;
            _library = library;
        }

        public override void Resolve()
        {
            _task.RemoveLibraryDependency(_library);
        }
    }
}
