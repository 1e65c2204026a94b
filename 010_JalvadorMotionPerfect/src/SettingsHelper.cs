using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Reloads, in the current domain, the settings changed in another domain
    /// (Solution.PropagateSettingsChangesCrossDomains): the IDE's own and the plug-ins' settings.
    /// </summary>
    internal static class SettingsHelper
    {
        private static IEnumerable<ApplicationSettingsBase> OwnSettings
        {
            get
            {
                return new ApplicationSettingsBase[] { Settings.Default, ApplicationSettings.Default, DiagnosticSettings.Default,
                    EditorSettings.Default, ProjectBackupSettings.Default, TerminalSettings.Default, Jalvador.SharedLibrary.Properties.SharedLibSettings.Default };
            }
        }

        /// <summary>
        /// typeName is the full name of the settings class that changed; a base class name
        /// (ApplicationSettingsBase) reloads them all.
        /// </summary>
        public static void ReloadSettings(IEnumerable<IPlugInInfo> plugIns, string typeName)
        {
            var plugInSettings = plugIns.SelectMany(pi => pi.SettingsDefaults ?? Enumerable.Empty<ApplicationSettingsBase>());
            foreach (var settings in OwnSettings.Concat(plugInSettings))
            {
                if (IsOfType(settings.GetType(), typeName))
                    settings.Reload();
            }
        }

        private static bool IsOfType(Type type, string typeName)
        {
            for (; type != null; type = type.BaseType)
            {
                if (type.FullName == typeName)
                    return true;
            }
            return false;
        }
    }
}
