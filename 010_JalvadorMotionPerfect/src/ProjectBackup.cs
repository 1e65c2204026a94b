/*
 * Creates, describes, renames and restores snapshot copies of a project kept in a "Backup" folder
 * beside the project file. BackupProject saves the project into a new timestamped subfolder and
 * computes a CRC of the saved project file. It then writes an XML info file with the .bckp
 * extension, which ReadFromFolder and LoadFromXml read back. Rename marks a backup as user-made,
 * moves its folder to the "user-" prefix and rewrites the info file. RestoreBackup copies a backup
 * folder over the project folder, then renames or deletes the copied component files according to
 * the selected components. ProjectBackupCollection holds these objects and finds the newest.
 */
using System;
using System.IO;
using System.Xml;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
   public class ProjectBackupCollection : ObservableCollectionEx<ProjectBackup>
   {
      /// <summary>
      /// Linear scan for the greatest Time; returns null on an empty collection, and on equal times
      /// the earlier entry in the list is kept because the comparison is strict.
      /// </summary>
      public ProjectBackup GetLatest()
      {
         if (Count == 0)
         {
            return null;
         }

         ProjectBackup result = this[0];
         foreach (var b in this)
         {
            if (b.Time > result.Time)
            {
               result = b;
            }
         }

         return result;
      }
   }

   public class ProjectBackup : NotifyPropertyChangedBase
   {
      #region PUBLIC METHODS

      public string FolderName { get; private set; }
      public DateTime Time { get; private set; }

      public string Name
      {
         get
         {
            // Without a note the name falls back to Time's default string form, so every backup
            // has something to display.
            if (string.IsNullOrEmpty(_name))
            {
               return Time.ToString();
            }
            return _name;
         }
         private set
         {
            if (_name != value)
            {
               _name = value;
               NotifyPropertyChanged(_keyName);
               // NameAndTime is built from Name, so it is announced as changed too.
               NotifyPropertyChanged("NameAndTime");
            }
         }
      }

      public string NameAndTime { get { return string.Format(StringTable.FormatTwoFields, Name, Time.ToString(StringTable.StrDateAndTimeFormat)); } }
      public Project Project { get; private set; }
      public UInt16 TotalCRC { get; private set; }

      public bool IsUserBackup
      {
         get { return _isUserBackup; }
         set
         {
            if (_isUserBackup != value)
            {
               _isUserBackup = value;
               NotifyPropertyChanged("IsUserBackup");
            }
         }
      }

      #endregion PUBLIC METHODS

      #region ctors

      /// <summary>
      /// IsUserBackup and Name are assigned through their setters, which raise change
      /// notifications.
      /// </summary>
      private ProjectBackup(Project project, string folderName, DateTime dateTime, bool isUserBackup, string note)
      {
         Project = project;
         FolderName = folderName;
         IsUserBackup = isUserBackup;
         Time = dateTime;
         Name = note;
      }

      /// <summary>
      /// Creates in current project path a folder called Backup and modifies sources and backup configuration
      /// </summary>
      public static ProjectBackup BackupProject(Project p, string note, bool userInvoked)
      {
         // Returns null without touching the disk when p is not a project.
         if (!p.IsProject)
         {
            return null;
         }

         var now = DateTime.Now;
         // The folder name carries the "user-" or "auto-" prefix and a timestamp to the
         // millisecond, e.g. auto-2024.03.05-14.07.09.381, so the backups before and after a sync
         // get folders of their own.
         var backupFolderName = now.ToString(userInvoked ? _userFolderFormat : _autoFolderFormat);
         var result = new ProjectBackup(p, backupFolderName, now, userInvoked, note);
         // The path is built from Project.FileName, so the project must already have a file name.
         var folderPath = result.GetBackupFolderPath();

         try
         {
            var wasDirty = p.IsDirty;
            // Backups are left out of the saved components so the Backup folder is not copied into
            // one of its own backups.
            p.SaveContentToFolder(folderPath, (ProjectComponent.All & ~ProjectComponent.Backups), FolderCleanupMode.DeleteAllFiles);
            // Saving into the backup folder is not the user's save, so the project's dirty flag is
            // put back to what it was before.
            p.IsDirty = wasDirty;
            // The CRC is taken from the project file written inside the backup folder, not from
            // the live project.
            result.TotalCRC = Project.GetProjectCRC(Project.FileFromFolder(folderPath));
            // Must run after TotalCRC is set, because the info file stores it.
            result.UpdateInfo();
            return result;
         }
         catch (Exception e)
         {
            // Any failure removes the partly written folder, logs the message and makes the method
            // return null.
            DeleteBackup(folderPath);
            Logger.LogMessage(LogMessageType.Error, string.Format(StringTable.StrCannotCreateBackup_0_, e.Message));
         }
         return null;
      }

      public static ProjectBackup ReadFromFolder(Project p, string projectFolder)
      {
         try
         {
            var backupInfoFile = GetBackupInfoFile(projectFolder);
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(backupInfoFile);

            // The backup's FolderName is the last segment of the folder path passed in.
            var backupFolderName = Path.GetFileName(projectFolder);

            // The time, empty name and false user flag given here are replaced by LoadFromXml from
            // the info file.
            var result = new ProjectBackup(p, backupFolderName, DateTime.Now, false, null);
            result.LoadFromXml(xmlDoc.DocumentElement);

            return result;
         }
         catch (Exception ex)
         {
            // Every failure, such as a missing info file or a bad attribute, surfaces as an
            // ApplicationException carrying the original message.
            throw new ApplicationException(string.Format(StringTable.StrErrorInBackupRead_0_, ex.Message));
         }
      }

      public void LoadFromXml(XmlElement element)
      {
         // check
         if (element == null || element.Name != _keyBackup)
         {
            throw new ApplicationException(StringTable.ErrUnexpectedXmlContent);
         }

         // read
         Name = element.GetAttribute(_keyName);
         // Read with RoundtripKind, matching UpdateInfo, so the DateTime Kind written is the Kind
         // read back.
         Time = XmlConvert.ToDateTime(element.GetAttribute(_keyTime), XmlDateTimeSerializationMode.RoundtripKind);
         // A missing or non-numeric TotalCRC makes Parse throw, unlike the user flag below.
         TotalCRC = UInt16.Parse(element.GetAttribute(_keyTotalCRC));
         string boolText = element.GetAttribute(_keyUserBackup);
         bool isUserBackup = false;
         if (!string.IsNullOrEmpty(boolText))
         {
            // The user flag is tolerant: an absent or unparseable value leaves it false, since
            // TryParse sets false on failure.
            Boolean.TryParse(boolText, out isUserBackup);
         }
         IsUserBackup = isUserBackup;
      }

      /// <summary>
      /// True only when the folder existed and was deleted with all its content; delete errors are
      /// swallowed so the error path in BackupProject cannot throw again.
      /// </summary>
      public static bool DeleteBackup(string path)
      {
         if (Directory.Exists(path))
         {
            try
            {
               Directory.Delete(path, true);
               return true;
            }
            catch (Exception)
            {
               // can't delete backup: ignored
            }
         }
         return false;
      }

      public const string s_BackupFolder = "Backup";
      public const string s_BackupExtension = ".bckp";

      public string GetBackupFolderPath()
      {
         // Gives <project folder>\Backup\<FolderName>.
         return Path.Combine(GetBackupsFolderPath(Project), FolderName);
      }

      public string GetBackupFolderPath(string pathProject)
      {
         return Path.Combine(GetBackupsFolderPath(pathProject), FolderName);
      }

      public static string GetBackupsFolderPath(string pathProject)
      {
         return Path.Combine(pathProject, s_BackupFolder);
      }

      public static string GetBackupsFolderPath(Project project)
      {
         if (project == null)
         {
            throw new ArgumentNullException("project");
         }
         // The project folder is derived from the project's file name; a null project throws.
         return GetBackupsFolderPath(Project.FolderFromFile(project.FileName));
      }

      #endregion ctors

      #region PRIVATE METHODS

      /// <summary>
      /// Overwrites the info file (FileMode.Create truncates) with one Backup element whose four
      /// attributes are the keys LoadFromXml reads.
      /// </summary>
      public void UpdateInfo()
      {
         var xmlFileName = GetBackupInfoFile();

         using (var s = new FileStream(xmlFileName, FileMode.Create, FileAccess.ReadWrite))
         {
            using (var w = new XmlTextWriter(s, System.Text.Encoding.UTF8)) // default encoding - but enforced
            {
               w.Formatting = Formatting.Indented;
               w.Indentation = 4;

               w.WriteStartDocument();

               w.WriteStartElement(_keyBackup);

               w.WriteAttributeString(_keyName, Name);
               w.WriteAttributeString(_keyTime, XmlConvert.ToString(Time, XmlDateTimeSerializationMode.RoundtripKind));
               w.WriteAttributeString(_keyTotalCRC, TotalCRC.ToString());

               // bool.ToString writes "True" or "False", which Boolean.TryParse accepts when the
               // file is read back.
               w.WriteAttributeString(_keyUserBackup, IsUserBackup.ToString());

               // end project node
               w.WriteEndElement(); // Backup 

               w.WriteEndDocument();
            }// using
         }//using
      }

      private string GetBackupInfoFile()
      {
         return GetBackupInfoFile(GetBackupFolderPath());
      }

      private static string GetBackupInfoFile(string backupFolder)
      {
         // The info file sits in the backup folder, with the project file name derived from that
         // folder and the extension changed to .bckp.
         return Path.ChangeExtension(Project.FileFromFolder(backupFolder), s_BackupExtension);
      }

      private bool _isUserBackup;
      private string _name;

      #endregion PRIVATE METHODS

      #region XML info file

      private const string _keyBackup = "Backup";
      private const string _keyName = "Name";
      private const string _keyTime = "Time";
      private const string _keyTotalCRC = "TotalCRC";
      private const string _keyUserBackup = "UserBackup";

      ////-----------

      private const string _timeFormat = @"yyyy.MM.dd-HH.mm.ss.fff";
      /// <summary>
      /// Each letter is escaped so DateTime.ToString writes it literally instead of treating it as
      /// a format specifier, such as s for seconds.
      /// </summary>
      private const string _userFolderFormat = @"\u\s\e\r-" + _timeFormat;
      private const string _autoFolderFormat = @"\a\u\t\o-" + _timeFormat;

      /// <summary>
      /// CorrectFolderName runs before UpdateInfo because the info file path follows FolderName, so
      /// the info is written into the renamed folder.
      /// </summary>
      public void Rename(string name)
      {
         if (string.IsNullOrEmpty(name))
         {
            throw new ArgumentNullException("name");
         }
         Name = name;
         IsUserBackup = true;
         CorrectFolderName();
         UpdateInfo();
      }

      /// <summary>
      /// backupFileName is the backup folder's name; the backup folder's content is copied into the
      /// project folder with overwriting, then the copied files are sorted out.
      /// </summary>
      public static void RestoreBackup(string projectFilePath, string backupFileName, ProjectComponent components)
      {
         if (!File.Exists(projectFilePath))
         {
            throw new ArgumentException(StringTable.StrInvalidProjectPath, "projectFilePath");
         }
         if (string.IsNullOrEmpty(backupFileName))
         {
            throw new ArgumentException(StringTable.StrInvalidBackupFileName, "backupFileName");
         }

         ////-----------

         var dir = Path.GetDirectoryName(projectFilePath);
         Path.GetFileName(projectFilePath);
         var backupFolder = Path.Combine(GetBackupsFolderPath(dir), backupFileName);

         if (!Project.CopyDirectory(backupFolder, dir, true, false)) // tried also without overwriting but files disappear on backups
         {
            throw new ApplicationException(StringTable.StrCannotCopyFolderContent);
         }

         // Files inside a backup folder carry the folder's name, as MoveBackupFolder also keeps
         // them, e.g. auto-2024.03.05-14.07.09.381.mpv3prj.
         var backupProjectPath = Path.Combine(dir, backupFileName + ".mpv3prj");

         // The main project file is always moved over the project file; each component file
         // replaces the project's one only when its flag is set in components, and is deleted
         // otherwise.
         ProcessFileFromBackup(backupProjectPath, projectFilePath, null, true);
         ProcessFileFromBackup(backupProjectPath, projectFilePath, ".mpv3ic", Project.IsSet(components, ProjectComponent.ItemContentsFile));
         ProcessFileFromBackup(backupProjectPath, projectFilePath, ".mpv3rc", Project.IsSet(components, ProjectComponent.RemoteContentsFile));
         ProcessFileFromBackup(backupProjectPath, projectFilePath, ".mpv3dlt", Project.IsSet(components, ProjectComponent.DesktopLayoutFile));

         var backupInfoPath = Path.ChangeExtension(backupProjectPath, s_BackupExtension);
         // The copied backup info file is removed so it does not stay in the project folder.
         File.Delete(backupInfoPath);
      }

      /// <summary>
      /// Renames the folder, then renames each file inside from the old folder name to the new one,
      /// the .bckp info file included.
      /// </summary>
      private static void MoveBackupFolder(string oldFolderPath, string newFolderName)
      {
         var oldFolder = oldFolderPath;
         var newFolder = Path.Combine(Path.GetDirectoryName(oldFolder), newFolderName);

         Directory.Move(oldFolder, newFolder);

         var oldProjectFileBaseName = Path.GetFileName(oldFolder);

         // The folder was already moved, so the old-named files are looked up inside the new
         // folder.
         var oldFile = Path.Combine(newFolder, oldProjectFileBaseName + ".mpv3prj");
         var newFile = Path.Combine(newFolder, newFolderName + ".mpv3prj");

         ProcessFileFromBackup(oldFile, newFile, null, true);
         ProcessFileFromBackup(oldFile, newFile, ".mpv3ic", true);
         ProcessFileFromBackup(oldFile, newFile, ".mpv3rc", true);
         ProcessFileFromBackup(oldFile, newFile, ".mpv3dlt", true);
         ProcessFileFromBackup(oldFile, newFile, s_BackupExtension, true);
      }

      /// <summary>
      /// With newExt both paths take that extension. With move true, an existing source replaces
      /// the destination; with move false, the source is deleted. A missing source does nothing in
      /// either case.
      /// </summary>
      private static void ProcessFileFromBackup(string srcFile, string dstFile, string newExt, bool move)
      {
         if (!string.IsNullOrEmpty(newExt))
         {
            srcFile = Path.ChangeExtension(srcFile, newExt);
            dstFile = Path.ChangeExtension(dstFile, newExt);
         }
         if (move)
         {
            if (File.Exists(srcFile))
            {
               if (File.Exists(dstFile))
               {
                  File.Delete(dstFile);
               }
               File.Move(srcFile, dstFile);
            }
         }
         else
         {
            if (File.Exists(srcFile))
            {
               File.Delete(srcFile);
            }
         }
      }

      private void CorrectFolderName()
      {
         string currentFolderName = FolderName;
         string correctPrefix = GetFolderPrefix(!IsUserBackup);
         // checkPrefix matches the current IsUserBackup and correctPrefix is the other one. A user
         // backup in "auto-2024..." becomes "user-2024..."; a folder with neither prefix gets
         // checkPrefix in front.
         string checkPrefix = GetFolderPrefix(IsUserBackup);

         if (currentFolderName.StartsWith(checkPrefix, StringComparison.InvariantCultureIgnoreCase))
         {
            return;
         }

         string newFolderName;
         if (currentFolderName.StartsWith(correctPrefix, StringComparison.InvariantCultureIgnoreCase))
         {
            newFolderName = currentFolderName.Replace(correctPrefix, checkPrefix);
         }
         else
         {
            newFolderName = checkPrefix + currentFolderName;
         }

         // Moves using the old FolderName through GetBackupFolderPath, and only then stores the
         // new name.
         MoveBackupFolder(GetBackupFolderPath(), newFolderName);
         FolderName = newFolderName;
      }

      private string GetFolderPrefix(bool isUserBackup)
      {
         return isUserBackup ? "user-" : "auto-";
      }

      #endregion PRIVATE METHODS
   }
}
