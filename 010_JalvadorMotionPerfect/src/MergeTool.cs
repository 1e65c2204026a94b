using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// An external program used to merge a program with its controller copy: the executable and
    /// its argument line. Settings.ProgramMergeProvider holds the Name of the one in use.
    /// </summary>
    public class MergeTool
    {
        public MergeTool(string name, string exe, string args)
        {
            Name = name;
            Exe = exe;
            Args = args;
        }

        public string Name { get; private set; }
        public string Exe { get; private set; }
        public string Args { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The merge tools offered on the Project settings page: the custom tool the user defines
    /// there, kept in a file in the application data folder.
    /// </summary>
    public class MergeToolList : List<MergeTool>
    {
        private const string _keyMergeTools = "MergeTools";
        private const string _keyMergeTool = "MergeTool";
        private const string _keyName = "Name";
        private const string _keyExe = "Exe";
        private const string _keyArgs = "Args";

        private readonly string _fileName;

        public MergeToolList()
            : this(Path.Combine(AppFolders.s_AppDataAbsFolder, "MergeTools.xml"))
        {
        }

        public MergeToolList(string fileName)
        {
            _fileName = fileName;
            try
            {
                if (File.Exists(_fileName))
                {
                    var root = XElement.Load(_fileName);
                    foreach (var xe in root.Elements(_keyMergeTool))
                        Add(new MergeTool(xe.GetAttributeValueOrDefault(_keyName, string.Empty),
                                          xe.GetAttributeValueOrDefault(_keyExe, string.Empty),
                                          xe.GetAttributeValueOrDefault(_keyArgs, string.Empty)));
                }
            }
            catch (Exception ex)
            {
                // An unreadable file leaves the list empty, as on the first run.
                AppLog.LogException(_fileName, ex);
            }
        }

        public static string CustomToolName
        {
            get { return LocalResources.StringTable.StrCustom; }
        }

        public MergeTool FindByName(string name)
        {
            return this.FirstOrDefault(mt => mt.Name == name);
        }

        /// <summary>Replaces the custom tool, or adds it, and returns it.</summary>
        public MergeTool SetCutomTool(string exe, string args)
        {
            var mt = new MergeTool(CustomToolName, exe, args);
            int index = FindIndex(t => t.Name == CustomToolName);
            if (index < 0)
                Add(mt);
            else
                this[index] = mt;
            return mt;
        }

        public void SaveCustom()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
            new XElement(_keyMergeTools, this.Where(mt => mt.Name == CustomToolName).Select(mt =>
                new XElement(_keyMergeTool, new XAttribute(_keyName, mt.Name), new XAttribute(_keyExe, mt.Exe ?? string.Empty), new XAttribute(_keyArgs, mt.Args ?? string.Empty))))
                .Save(_fileName);
        }
    }
}
