/*
 * Opens the plug-in's compiled HTML help file (HMIHelp.chm), which is looked for in the folder of
 * the assembly that holds HMIHelp. The static constructor builds the viewer once, and
 * LaunchGeneralHelp passes it a trimmed topic keyword.
 */
using System;
using System.Reflection;
using System.IO;

using Jalvador.SharedLibrary.Help;

namespace Jalvador.PlugIns.HMIDesigner
{
    public static class HMIHelp
    {
        static DisplayHelp HMIGeneralHelp;
 
        // Load our Help,.. etc.
        static HMIHelp()
        {
            HMIGeneralHelp = new DisplayHelp(
                Path.Combine(GetHelpFilesFolder(), "HMIHelp.chm")
                        , null
                        );
        }
        /// <summary>
        /// Takes the directory part of the assembly's Location. If there is no assembly, it returns
        /// an empty string, and the help path then becomes just the file name.
        /// </summary>
        static string GetHelpFilesFolder()
        {
            Assembly a = typeof(HMIHelp).Assembly;
            if (a == null)
                return string.Empty;
            string assemblyLocation = a.Location;
            return Path.GetDirectoryName(assemblyLocation);
        }
        public static void LaunchGeneralHelp(string topic = null)
        {
            HMIGeneralHelp.LaunchHelp(PrepareKeyword(topic));
        }
        /// <summary>
        /// A null or empty topic becomes an empty keyword, and any other topic only has surrounding
        /// whitespace removed.
        /// </summary>
        static string PrepareKeyword(string topic)
        {
            if (string.IsNullOrEmpty(topic))
                return string.Empty;
            return topic.Trim();
        }

    }
}
