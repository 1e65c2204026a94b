/*
 * Represents a spy list kept as a ".spl" file in the IEC project folder. Its name comes from the
 * constructor or is read once from the project database. The creating constructor writes an empty
 * file and then looks up its database ID by that file name. Renaming moves the file on disk and
 * raises a change notification.
 */
using System;
using System.IO;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.Properties;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// A spy list (".spl" file of the project folder): the variables watched together, one per line.
    /// </summary>
    public class ProjectItemFile : IECItem
    {
        private string _name;

        public ProjectItemFile(IECProject project, uint itemID)
            : base(project, itemID)
        {
        }

        /// <summary>Creates a new, empty spy list file in the project folder.</summary>
        public ProjectItemFile(IECProject project, string name, string desc)
            : base(project, uint.MaxValue)
        {
            _name = name;
            // FilePath already gives the new name here, because DisplayName returns the _name set
            // just above.
            File.WriteAllText(FilePath, string.Empty);
            ItemID = DBSrv.FindFile(project.DbClient, project.ProjectID, name + ".spl");
        }

        public string FilePath
        {
            get { return Path.Combine(IECProject.IECProjectPath, DisplayName + ".spl"); }
        }

        public override string DisplayName
        {
            get
            {
                // The name is read from the database once and cached. uint.MaxValue marks an item
                // with no database ID, which shows an empty name. For example, a description
                // "Watch1.spl" gives "Watch1".
                if (_name == null && ItemID != uint.MaxValue)
                {
                    uint section = 0, language = 0, location = 0;
                    _name = Path.GetFileNameWithoutExtension(PtrToString.PtrToStringAnsi(DBSrv.GetProgramDesc(IECProject.DbClient, IECProject.ProjectID, ItemID, ref section, ref language, ref location)) ?? string.Empty);
                }
                return _name ?? string.Empty;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || value == DisplayName)
                    return;
                // The old path must be taken before _name changes, since FilePath is built from
                // DisplayName. When no file exists yet, the move is skipped but the new name still
                // applies.
                string oldPath = FilePath;
                _name = value;
                if (File.Exists(oldPath))
                    File.Move(oldPath, FilePath);
                NotifyPropertyChanged("DisplayName");
            }
        }

        public override bool IsLocked
        {
            get { return false; }
            set { }
        }

        public override string ItemType
        {
            get { return Localizable.StrSpyList; }
        }
    }
}
