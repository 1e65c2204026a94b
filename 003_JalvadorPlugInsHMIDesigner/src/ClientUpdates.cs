/*
 * Finds HMI client executables shipped beside this assembly and exposes them by platform. The
 * static constructor runs once and scans each subfolder of the Client folder next to the assembly,
 * recording the first HMIClient.exe it finds there as an Update keyed by that subfolder's name.
 * Find looks up an entry by the name of a Platform value. CurrentHMIComponentsVersion returns the
 * WindowsCE entry captured during that scan.
 */
namespace Jalvador.PlugIns.HMIDesigner
{
	using System;
	using System.Linq;
	using System.IO;
	using System.Diagnostics;
	using System.Collections.Generic;
	using Jalvador.TGDLib;

	static class ClientUpdates
	{
		#region Constants

		public const string HmiExeSearchPattern = "HMIClient.exe";
		private const string _repositoryFolder = "Client";
		#endregion

		private static Update _editorHMIComponentsAssembly;

		public struct Update
		{
			/// <summary>
			/// Folder and file physical file name of valid client executable.
			/// </summary>
			public string _location;
			public string _exe;

			public Version _version;
			public string _id;

			public Update(string exeFileAndPath)
			{
				_exe = exeFileAndPath;
				_location = Path.GetDirectoryName(_exe);
				// The id is the name of the folder that holds the exe, so a client in
				// Client\WindowsCE gets the id WindowsCE, which Find compares with the enum name.
				_id = Path.GetFileName(_location);

				FileVersionInfo info = FileVersionInfo.GetVersionInfo(_exe);
				_version = new Version(info.FileVersion);
			}
		};

		static List<Update> _updates;

		static ClientUpdates()
		{
			_updates = new List<Update>();
			_updates.Clear();

			string folder = Path.GetDirectoryName(typeof(ClientUpdates).Assembly.Location);
			string repository = Path.Combine(folder, _repositoryFolder);
			DirectoryInfo dirRepository = new DirectoryInfo(repository);


			// If the Client folder is missing, the list stays empty and Find returns null for
			// every platform.
			DirectoryInfo[] platformFolders = dirRepository.Exists ? dirRepository.GetDirectories() : new DirectoryInfo[0];

			// loop over all platform folders and stash away one HMI Client found in each folder
			foreach (DirectoryInfo platformFolder in platformFolders)
			{
				var files = platformFolder.GetFiles(ClientUpdates.HmiExeSearchPattern);
				if (files.Length > 0)
				{
					_updates.Add(new Update(files[0].FullName));
				}
			}


			// If there is no WindowsCE client, this stores a default Update whose fields are all
			// null.
			_editorHMIComponentsAssembly = ClientUpdates.Find(Platform.WindowsCE).GetValueOrDefault();
		}

		public static Update? Find(Platform platform)
		{
			string id = Enum.GetName(typeof(Platform), platform);
			Update? result = _updates.FirstOrDefault<Update>(u => string.CompareOrdinal(id, u._id) == 0);
			// When nothing matches, FirstOrDefault gives a default Update with a null _exe, and
			// wrapping it still sets HasValue. Only the empty _exe marks the case as not found.
			if (!string.IsNullOrEmpty(result.Value._exe))
			{
				return result;
			}
			return null;
		}

    /// <summary>
    /// Access to the compoent 
    /// </summary>
		public static Update CurrentHMIComponentsVersion
		{
			get
			{
				return _editorHMIComponentsAssembly;
			}
		}
	}
}
