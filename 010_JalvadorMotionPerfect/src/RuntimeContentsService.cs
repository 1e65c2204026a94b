/*
 * Keeps one scratch folder per registered project under a shared runtime-contents root in common
 * application data. Register adds an entry for a project. GetRuntimeFolderFor registers on demand,
 * and the first read of the path creates a GUID-named folder. Unregister drops the entry and
 * deletes its folder tree. CleanUp empties the list and wipes every subfolder of the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalvador.SharedLibrary;


namespace Jalvador.MotionPerfect
{
	public static class RuntimeContentsService
	{
		private class RuntimeFolder
		{
			public RuntimeFolder(IProject project)
			{
				_project = project;
			}

			private string EnsureRuntimeContentsFolder()
			{
				// A creation failure is only logged, and the path is still returned even though
				// the folder may not exist.
				if (!Directory.Exists(_folderPath))
				{
					try
					{
						Directory.CreateDirectory(_folderPath);
					}
					catch (System.Exception ex)
					{
						Logger.LogMessage(LogMessageType.Error, ex.Message);
					}
				}

				return _folderPath;
			}

			public string FolderPath
			{
				get
				{
					// Once chosen, a path is reused, and each read re-creates the folder if it has
					// since been removed.
					if (!string.IsNullOrEmpty(_folderPath))
						return EnsureRuntimeContentsFolder();

					// A new GUID gives each project its own folder name, even when two projects
					// have the same name.
					string projectName = Guid.NewGuid().ToString();

					string root = RuntimeRootFolder;
					_folderPath = Path.Combine(root, projectName.ToString());

					return EnsureRuntimeContentsFolder();
				}
			}

			public void Delete()
			{
				if (!string.IsNullOrEmpty(_folderPath) && Directory.Exists(_folderPath))
				{
					try
					{
						// This is a recursive delete; any failure is silently ignored and leaves
						// the folder on disk.
						Directory.Delete(_folderPath, true);
					}
					catch (System.Exception)
					{
					}
				}
			}

			public IProject Project
			{
				get { return _project; }
			}

			private IProject _project;
			private string _folderPath;
		}

		private static List<RuntimeFolder> _folders = new List<RuntimeFolder>();

		private static string RuntimeRootFolder
		{
			get
			{
				var commonData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
				return Path.Combine(commonData, "BellaDex\\MotionPerfectV3\\RuntimeContents");
			}
		}

		public static void CleanUp()
		{
			try
			{
				// Clearing the list first means projects registered later get fresh GUID folders.
				// If the root is missing, GetDirectories throws and the outer catch swallows it.
				_folders.Clear();

				var dir = new DirectoryInfo(RuntimeRootFolder);
				var dirs = dir.GetDirectories();
				foreach(var d in dirs)
				{
					try
					{
						d.Delete(true);
					}
					catch(Exception)
					{
						// We don't really care too much about errors here.
					}
				}

			}
			catch(Exception)
			{
				// Don't really care
			}
		}

		public static void Register(IProject project)
		{
			var folder = GetFolderFor(project);
			// Projects are matched by reference, so registering the same project twice adds only
			// one entry.
			if (folder == null)
				_folders.Add(new RuntimeFolder(project));
		}

		public static void Unregister(IProject project)
		{
			var folder = GetFolderFor(project);
			if (folder != null)
			{
                _folders.Remove(folder);
                folder.Delete();
            }
                
		}

		public static string GetRuntimeFolderFor(IProject project)
		{
			// Registering first guarantees that GetFolderFor finds an entry, so folder is not null
			// here.
			Register(project);
			var folder = GetFolderFor(project);

			return folder.FolderPath;
		}

		private static RuntimeFolder GetFolderFor(IProject project)
		{
			return _folders.FirstOrDefault(p => p.Project == project);
		}
	}
}
