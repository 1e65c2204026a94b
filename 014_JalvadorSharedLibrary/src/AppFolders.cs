using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Central location to all application level storage folders
    /// </summary>
    public static class AppFolders
    {
        /// <summary>
        /// The folder (relative to the roaming application data folder) used for all Motion Perfect data
        /// </summary>
        public const string s_AppDataSubFolder = @"JalvadorMotion\MotionPerfectV3";

        /// <summary>
        /// The subfolder under Motion Perfect's application documents folder for default values and templates
        /// </summary>
        public const string s_DefaultSubFolderName = "Default";

        /// <summary>
        /// The folder where the main Motionperfect assembly resides
        /// </summary>
        public static readonly string s_MainAssemblyFolder = System.IO.Path.GetDirectoryName(typeof(AppFolders).Assembly.Location);

        /// <summary>
        /// The folder used for all Motion Perfect data
        /// </summary>
        public static readonly string s_AppDataAbsFolder = System.IO.Path.Combine
            (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), s_AppDataSubFolder);

        /// <summary>
        /// The folder for default values and templates
        /// </summary>
        public static readonly string s_DefaultAbsFolder = System.IO.Path.Combine(s_AppDataAbsFolder, s_DefaultSubFolderName);
    }
}
