/*
 * The plug-in contract is split in two. IPlugInInfo describes a plug-in, its settings, settings
 * pages, acknowledgements, diagnostics and dependent assemblies. IPlugIn is the object that is
 * initialized and later disposed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Documents;

namespace Jalvador.SharedLibrary
{
    public interface IPlugIn : IDisposable
    {
        void Initialize();
    }

    public interface IPlugInInfo
    {
        string FriendlyName { get; }
        string Description { get; }
        IEnumerable<ApplicationSettingsBase> SettingsDefaults { get; }
        IEnumerable<Type> SettingsPageTypes { get; }
        /// <summary>
        /// A delegate rather than an instance, so a plug-in object exists only once this delegate
        /// is invoked.
        /// </summary>
        Func<IPlugIn> InstanceCreator { get; }
        IEnumerable<Block> Acknowledgements { get; }
        IEnumerable<DiagnosticEvent> DiagnosticsCategories { get; }
        IEnumerable<string> DependantsAssemblyLocation { get; }
    }
}
