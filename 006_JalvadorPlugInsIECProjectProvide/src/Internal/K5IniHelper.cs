using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
    /// <summary>
    /// K5API Wrapper Class for K5IniHelper.dll.
    /// </summary>
    /// <remarks>
    /// K5IniHelper.dll contains functions that need to be called when K5 doesn't
    /// save errors. Otherwise we can the K5API functions handle the problem when
    /// they attempt to find the Localization file as well.
    /// We use C-style PINVOKE calls, because there is no such thing as
    /// COM-Apartment EDIT-and-CONTINUE.
    /// For further details see the K5IniHelper project
    /// </remarks>
    public class K5IniHelper
    {
        /// <summary>
        /// Force K5API findig the localization and ini paths
        /// </summary>
        /// <param name="unused">Nothing passed (unused)</param>
        /// <returns>The number of bit set indicates the stuff it found in the registry or overriddem by environment </returns>
        [DllImport(@"K5INIHelper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "K5_Install_K5ROOT")]
        private static extern uint K5_Install_K5ROOT(IntPtr unused);

        /// <summary>
        /// Change the locaization used by CoPalP and MAP.EXE
        /// </summary>
        /// <param name="language">Name of the new localization, eg. "Deutsch"</param>
        /// <param name="languageExtension">Name of the default extension to find the localizations file, eg. ".LDE"</param>
        /// <returns>New value of K5API Version (3.60 = 0x000003CC000003CC) to report successful operation, 0 if nothing happend because the new setting os the same as the old one</returns>
        [DllImport(@"K5INIHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "K5_ChangeLanguage")]
        private static extern uint K5_ChangeLanguage(string language, string languageExtension);

        /// <summary>
        /// Find the directory of CoposData folder
        /// </summary>
        /// <param name="path">A string buffer to get the directory path</param>
        /// <returns>Nothing usefull, value shows the return value of the K5API function, not K5IniHelpers value</returns>
        [DllImport(@"K5INIHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "K5_GetDataPath")]
        private static extern uint K5_GetDataPath(StringBuilder path);

        /// <summary>
        /// Writes an entry in a section in the MAP project file, when K5API is unable to do (project file unsaved)
        /// </summary>
        /// <param name="projectPath">The path to the project file. Must be the full path. Does intelligent things if set to NULL</param>
        /// <param name="section">Likekly a name of a program</param>
        /// <param name="name">Key name</param>
        /// <param name="value">A value to store. Empty strings or NULL will delete the Key</param>
        /// <returns>Return value is not valid, because result is void, see value parameter</returns>
        [DllImport(@"K5INIHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "K5_WriteProjectSetting")]
        private static extern uint K5_WriteProjectSetting(string projectPath, string section, string name, string value);


        /// <summary>
        /// Reads a value from a section in the MAP project file, when K5API is unable to do (project file unsaved)
        /// </summary>
        /// <param name="projectPath">The path to the project file. Must be the full path. Does intelligent things if set to NULL</param>
        /// <param name="section">Likekly a name of a program</param>
        /// <param name="name">Key name</param>
        /// <param name="value">Buffer to store the key value in</param>
        /// <returns>Return value is not valid, because result is void, see value parameter</returns>
        [DllImport(@"K5INIHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "K5_ReadProjectSetting")]
        private static extern uint K5_ReadProjectSetting(string projectPath, string section, string name, StringBuilder value);

        /// <summary>
        /// Find the directory of locked language
        /// </summary>
        /// <param name="path">A string buffer to get the directory path</param>
        /// <returns>Nothing usefull, value shows the return value of the K5API function, not K5IniHelpers value</returns>
        [DllImport(@"K5INIHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "K5_GetLocPath")]
        private static extern uint K5_GetLocPath(StringBuilder path);



        /// <summary>
        /// The argument is passed straight through to the native call; the plug-in passes
        /// IntPtr.Zero.
        /// </summary>
        internal static uint Install_K5ROOT(IntPtr unused)
        {
            return K5_Install_K5ROOT(unused);
        }



        internal static uint ChangeLanguage(string language, string languageExtension)
        {
            return K5_ChangeLanguage(language, languageExtension);
        }

        internal static uint GetDataPath(StringBuilder path)
        {
            return K5_GetDataPath(path);
        }

        /// <summary>
        /// Nothing is written until the project content is loaded; 0 is returned then. A null value
        /// throws on ToString.
        /// </summary>
        internal static uint WriteProjectSetting(IECProject project, string section, string name, object value)
        {
            if (project.IsContentLoaded)
                return K5_WriteProjectSetting(project.IECProjectPath, section, name, value.ToString());
            else return 0;
        }

        /// <summary>
        /// The value is always reset to empty first, so callers get an empty string when the
        /// content is not loaded; the native return value is ignored and 0 is always returned.
        /// </summary>
        internal static uint ReadProjectSetting(IECProject project, string section, string name, ref string value)
        {
            value = string.Empty;

            if (project.IsContentLoaded)
            {
                // The buffer holds 260 characters, so longer values are cut off by the native
                // side.
                StringBuilder buffer = new StringBuilder(260);
                K5_ReadProjectSetting(project.IECProjectPath, section, name, buffer);
                value = buffer.ToString(); 
            }
            return 0;
        }


        internal static uint GetLocPath(StringBuilder path)
        {
            return K5_GetLocPath(path);
        }
    }
}
