/*
 * Finds plug-in assemblies, creates their IPlugInInfo objects and keeps each one's enabled flag in
 * the PlugInsConfig user setting. The constructor scans each vendor subfolder of the PlugIns
 * folder for files named *.MPV3PlugIn.dll. It creates every concrete IPlugInInfo type in those
 * files and takes its IsUsed flag from the saved XML, matched by class name and location. Then it
 * writes the XML back from the plug-ins it found. Locations are stored relative to the PlugIns
 * folder and turned back into absolute paths for matching. Load failures are collected in
 * LoadExceptions instead of being thrown.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Jalvador.SharedLibrary;
using System.ComponentModel;
using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// PlugIns Manager, Class that load PlugIn asseblies and store user selections.
    /// </summary>
    internal class PlugInsManager : IEnumerable<PlugInsManager.PlugInInfo>
    {
        #region Local Classes
        /// <summary>
        /// Wraps one IPlugInInfo instance with the assembly data needed to find it again in the
        /// saved XML. It notifies listeners when IsUsed changes.
        /// </summary>
        internal class PlugInInfo : MarshalByRefObjectWithInfiniteLeasing, INotifyPropertyChanged
        {
            bool _isUsed;
            public string AssemblyLocation
            {
                get;
                private set;
            }
            public string AssemblyFileName
            {
                get;
                private set;
            }
            public IEnumerable<string> DependantsAssemblyLocation
            {
                get;
                private set;
            }
            public string InfoTypeName
            {
                get;
                private set;
            }
            public IPlugInInfo Info
            {
                get;
                private set;
            }
            public bool IsUsed
            {
                get
                {
                    return _isUsed;
                }
                set
                {
                    if (_isUsed != value)
                    {
                        _isUsed = value;
                        // The property name raised is "IsUsed", the same text used as the XML
                        // attribute name. It is raised only when the value actually changes.
                        NotifyPropertyChanged(_keyIsUsed);
                    }
                }
            }

            /// <summary>
            /// The location comes from the assembly that defines the info object's runtime type.
            /// The XML is matched against that path, so it must be the loaded plug-in file.
            /// </summary>
            public PlugInInfo(IPlugInInfo info, bool isUsed)
            {
                Info = info;
                Type typeInfo = Info.GetType();
                AssemblyLocation = typeInfo.Assembly.Location;
                AssemblyFileName = Path.GetFileName(AssemblyLocation);
                InfoTypeName = typeInfo.FullName;
                DependantsAssemblyLocation = info.DependantsAssemblyLocation;
                IsUsed = isUsed;
            }

            #region Events
            public event PropertyChangedEventHandler PropertyChanged;
            void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion
        } 
        #endregion

        #region Private consts
        /// <summary>
        /// Static readonly fields are initialized in textual order, so this must stay above
        /// uriPlugInsSubFolder, which reads it. The const folder name it uses is a compile-time
        /// constant, so its later position does not matter.
        /// </summary>
        static readonly string s_MPV3PlugInsSubFolder = Path.Combine(AppFolders.s_MainAssemblyFolder, s_PlugInsFolderName);
        /// <summary>
        /// The trailing separator is required. Without it MakeRelativeUri treats "PlugIns" as a
        /// file and yields paths like "PlugIns/Vendor/x.dll".
        /// </summary>
        static readonly Uri uriPlugInsSubFolder = new Uri(s_MPV3PlugInsSubFolder + Path.DirectorySeparatorChar);
        #endregion

        #region Public consts
        /// <summary>
        /// These keys are also the XML names, giving for example &lt;PlugInsConfig&gt;&lt;PlugIn
        /// Class="..." Location="Vendor\x.MPV3PlugIn.dll" IsUsed="true"
        /// /&gt;&lt;/PlugInsConfig&gt;.
        /// </summary>
        public const string _keyPlugInsConfig = "PlugInsConfig";
        public const string _keyPlugIn = "PlugIn";
        public const string _keyClass = "Class";
        public const string _keyLocation = "Location";
        public const string _keyIsUsed = "IsUsed";
        const string s_PlugInsFolderName = "PlugIns";
        #endregion
        #region Public
        /// <summary>
        /// Holds one exception per plug-in file that failed partway. Loading goes on with the next
        /// file.
        /// </summary>
        public List<Exception> LoadExceptions { get { return _loadExceptions; } }
        #endregion

        List<PlugInInfo> _plugIns = new List<PlugInInfo>();
        List<Exception> _loadExceptions = new List<Exception>();
        /// <summary>
        /// When constructed, the plugins are loaded and the user selections are restored.
        /// </summary>
        public PlugInsManager()
        {
            DirectoryInfo diPlugins = new DirectoryInfo(s_MPV3PlugInsSubFolder);
            // Without a PlugIns folder the list stays empty and the saved setting is left as it
            // is.
            if (!diPlugins.Exists) return;  // Nothing more to do...

            // Parse xml to retreive user selections
            var xeSetings = ParseXmlConfig();

            // Loop through all subfolders
            foreach (var diVendor in diPlugins.GetDirectories())
            {
                // Only files directly inside a vendor subfolder are scanned. DLLs placed directly
                // in PlugIns or nested deeper are ignored.
                foreach (var fiPlugIn in diVendor.GetFiles("*.MPV3PlugIn.dll"))
                {
                    Assembly assemblyPlugin = null;
                    // A failure stops work on the current file only. Possible failures include
                    // loading, GetTypes or a plug-in constructor throwing, or a missing public
                    // parameterless constructor. Plug-ins already added from that file stay in the
                    // list.
                    try
                    {
                        // ..., load it
                        assemblyPlugin = Assembly.LoadFrom(fiPlugIn.FullName);

                        // and look for a type that implements IPlugInInfo interface.
                        var setIPlugInInfo = from type in assemblyPlugin.GetTypes()
                                             where !type.IsAbstract && type.GetInterfaces().Contains(typeof(IPlugInInfo))
                                             select type;
                        foreach (var type in setIPlugInInfo)
                        {
                            IPlugInInfo info = Activator.CreateInstance(type) as IPlugInInfo;
                            if (info != null)
                            {
                                // An entry counts only if its class name matches, its location
                                // resolves to this exact file path (plain string equality) and it
                                // has an IsUsed attribute. If several entries match, the first
                                // wins.
                                var xePlugIn = xeSetings.FirstOrDefault(xeP => xeP.GetAttributeValueOrDefault(_keyClass, string.Empty) == type.FullName
                                                                      && GetAbsolutePath(xeP.GetAttributeValueOrDefault(_keyLocation, string.Empty)) == fiPlugIn.FullName
                                                                       && xeP.Attribute(_keyIsUsed) != null);
                                // A plug-in with no matching entry, such as one newly installed,
                                // starts out enabled.
                                bool isUsed = true;
                                if (xePlugIn != null)
                                {
                                    isUsed = xePlugIn.GetAttributeValueOrDefault(_keyIsUsed, true);
                                }
                                _plugIns.Add(new PlugInInfo(info, isUsed));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _loadExceptions.Add(ex);
                    }
                }
            }

            // Update user selections.
            string s = CreateXmlConfig().ToString();
            // The rebuilt XML keeps only plug-ins found in this scan, so entries for removed
            // plug-ins are dropped. Settings are saved only when the text differs.
            if (Settings.Default.PlugInsConfig != s)
            {
                Settings.Default.PlugInsConfig = s;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Returns an empty sequence if the setting cannot be parsed or its root is not
        /// PlugInsConfig, so every plug-in then falls back to the default flag.
        /// </summary>
        IEnumerable<XElement> ParseXmlConfig()
        {
            IEnumerable<XElement> xeSettings = Enumerable.Empty<XElement>();
            try
            {
                var xeRoot = XElement.Parse(Settings.Default.PlugInsConfig);
                if (xeRoot.Name == _keyPlugInsConfig) xeSettings = xeRoot.Elements(_keyPlugIn).ToList();
            }
            catch
            {
                // Nothing to do here... means that the setting is empty (or not Xml)...
            }
            return xeSettings;
        }

        /// <summary>
        /// Joins a relative stored location with the PlugIns folder, e.g. "Vendor\x.MPV3PlugIn.dll"
        /// becomes "&lt;app&gt;\PlugIns\Vendor\x.MPV3PlugIn.dll". An empty location becomes the
        /// folder itself, which matches no file.
        /// </summary>
        static string GetAbsolutePath(string path)
        {
            // Path is not Absolute, prepend the plugins path
            if (!Path.IsPathRooted(path)) return Path.Combine(s_MPV3PlugInsSubFolder, path);

            // Else return it unchanged.
            return path;
        }
        /// <summary>
        /// For "&lt;app&gt;\PlugIns\Vendor\x.dll" the relative URI is "Vendor/x.dll", which is
        /// unescaped and given native separators. A result starting with '.' (e.g.
        /// "../Other/x.dll") means the file lies outside the folder, so the absolute path is kept.
        /// </summary>
        static string GetRelativePath(string path)
        {
            // Create uri and make it relative to the uriPlugInsSubFolder
            string relativeUri = Uri.UnescapeDataString(uriPlugInsSubFolder.MakeRelativeUri(new Uri(path)).ToString());
            // Convert the URI separator to the file system's path separator
            if (relativeUri[0] != '.')
                return relativeUri.Replace('/', Path.DirectorySeparatorChar);
            else
                return path;
        }

        /// <summary>
        /// Create a xml hirearchy to save.
        /// </summary>
        /// <returns></returns>
        internal XElement CreateXmlConfig()
        {
            // Produces one PlugIn element per loaded plug-in, in load order. Its Location is
            // relative so it still matches if the application folder moves.
            return new XElement(_keyPlugInsConfig, from plugIn in _plugIns
                                                   select new XElement(_keyPlugIn, new XAttribute(_keyClass, plugIn.InfoTypeName),
                                                                                   new XAttribute(_keyLocation, GetRelativePath(plugIn.AssemblyLocation)),
                                                                                   new XAttribute(_keyIsUsed, plugIn.IsUsed)));
        }

        /// <summary>
        /// Update the isUsed flag of individual plugins.
        /// </summary>
        internal void UpdateIsUsedFlags()
        {
            // Re-reads the saved setting and copies its flags onto the loaded plug-ins. Plug-ins
            // without a matching entry keep their current flag, and entries for unknown plug-ins
            // are ignored.
            var xeSettings = ParseXmlConfig();

            // Update info
            foreach (var plugIn in _plugIns)
            {
                var xePlugIn = xeSettings.FirstOrDefault(xeP => xeP.GetAttributeValueOrDefault(_keyClass, string.Empty) == plugIn.InfoTypeName
                                                        && GetAbsolutePath(xeP.GetAttributeValueOrDefault(_keyLocation, string.Empty)) == plugIn.AssemblyLocation
                                                        && xeP.Attribute(_keyIsUsed) != null);
                if (xePlugIn != null)
                {
                    plugIn.IsUsed = xePlugIn.GetAttributeValueOrDefault(_keyIsUsed, true);
                }
            }
        }

        #region IEnumerable<PlugInsManager.PlugInInfo> Members

        /// <summary>
        /// Enumerates plug-ins in the order they were loaded.
        /// </summary>
        public IEnumerator<PlugInInfo> GetEnumerator()
        {
            return _plugIns.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
