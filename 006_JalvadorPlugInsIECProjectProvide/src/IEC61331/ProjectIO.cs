/*
 * Moves an IEC project between its single packed file and its unpacked working folder. A version 1
 * packed file has an 8-byte header (version byte 1, flags byte, 4-byte executable length, 2
 * reserved bytes), then the executable bytes, then a zip of the project folder unless the NoSource
 * flag is set. Any other first byte means the whole file is read as a zip. Reading and stripping
 * both branch on that first byte, and each extraction closes the project and checks the zip entry
 * paths first. PackContent writes the current layout through StoreContentTo and Write_VCurrent,
 * while StripSources rewrites an existing file keeping only its header and executable.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using Jalvador.SharedLibrary;
using System.Reflection;
using System.Windows.Controls;
using Jalvador.PlugIns.IECProjectProvider.Properties;

using ICSharpCode.SharpZipLib.Zip;

using Jalvador.PlugIns.IECProjectProvider.Controls;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
	#region ProjectIO
	public static class ProjectIO
	{
		#region Create relevant content
		/// <summary>
		/// Resets the project folder from the embedded template archive. The project is closed and
		/// a shared folder is left untouched. Otherwise the folder is deleted and the archive is
		/// extracted over it, without restoring file times.
		/// </summary>
		public static void CreateContent(IECProject project)
		{
			var ass = Assembly.GetExecutingAssembly();
			
			using (var srcStream = ass.GetManifestResourceStream("Jalvador.PlugIns.IECProjectProvider.IEC.BIN"))
			{
				var filePath = project.IECProjectPath;

				project.CloseIECProject(true);
			
				if (project.IsIECProjectShared(filePath))
					return;

				DeleteFileObjectNoExceptions(filePath);

				var fileSystem = new ICSharpCode.SharpZipLib.Zip.FastZip();
				fileSystem.ExtractZip(srcStream, filePath, ICSharpCode.SharpZipLib.Zip.FastZip.Overwrite.Always, null,
					null, null, false, false);
			}
		}
		#endregion

		#region Extract relevant content
		private static string GetPathToReadFrom(IECProject project)
		{
			// When the packed file is missing, falls back to the extensionless name inside
			// ProjectFolder rather than the file's own folder; for example, a FileNameAndPath
			// ending in Main.prj gives ProjectFolder\Main.
			if (File.Exists(project.FileNameAndPath) == false)
			{
				//Try to read from the old style
				return GetPathToReadFromNoExtension(project);
			}

			return project.FileNameAndPath;
		}

		private static string GetPathToReadFromNoExtension(IECProject project)
		{
			var filePath = project.FileNameAndPath;
			var fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
			return System.IO.Path.Combine(project.ProjectFolder, fileName);
		}

		/// <summary>
		/// Closes the project before its folder is overwritten, then unpacks from whichever packed
		/// path exists. Returns false when the file holds no sources.
		/// </summary>
		public static bool ExtractContent(IECProject project)
		{
			var filePath = GetPathToReadFrom(project);
			var pathProject = project.IECProjectPath;

			project.CloseIECProject(true);

			return ExtractContentFrom(pathProject, filePath, project);
		}

		/// <summary>
		/// Reads only the header, because Read_V1 is called with dontLoad set, so nothing is
		/// extracted. A missing or unreadable file, or any version other than 1, yields false.
		/// </summary>
		public static bool IsSourceStripped(IECProject project)
		{
			bool isCompiled = false;
			bool excludeSources = false;
			
			try
			{
				using (Stream source = new FileInfo(GetPathToReadFrom(project)).Open(FileMode.Open, FileAccess.Read))
				{
					var version = (byte)source.ReadByte();

					switch (version)
					{
						case 1:
							{
								Read_V1(source, project.IECProjectPath, true, out isCompiled, out excludeSources);
								break;
							}
					}
				}
			}
			catch (Exception)
			{
			}

			return excludeSources;
		}
		#endregion

		#region Pack back items
		/// <summary>
		/// Only a loaded project is re-saved. The copy step runs either way, so the packed file
		/// ends up under path even when it currently lives elsewhere.
		/// </summary>
		public static void PackContent(string path, IECProject project)
		{
			if (project.IsContentLoaded)
			{
				DeleteOrRenameOldFileIfNeeded(path, project);
				StoreContentTo(path, project);
			}

			CopyFileIfNeeded(path, project);
		}
		#endregion

		#region public Utility functions
		/// <summary>
		/// Removes path whether it is a folder (recursively) or a file. Failures are ignored, and a
		/// path that is neither is a no-op.
		/// </summary>
		public static void DeleteFileObjectNoExceptions(string path)
		{
			if (Directory.Exists(path))
			{
				try
				{
					Directory.Delete(path, true);
				}
				catch (Exception)
				{
				}
			}

			if (File.Exists(path))
			{
				try
				{
					File.Delete(path);
				}
				catch (Exception)
				{

				}
			}
		}
		#endregion

		#region private Utility functions

		/// <summary>
		/// Copies up to length bytes in chunks of bufferSize and stops early at end of stream; for
		/// example, length 10 with bufferSize 4 reads 4, 4, then 2 bytes.
		/// </summary>
		public static void StreamCopy(Stream source, Stream destination, uint length, int bufferSize)
		{
			var buffer = new byte[bufferSize];

			for (int count = (int)length; count > 0; )
			{
				int decount = source.Read(buffer, 0, Math.Min(bufferSize, count));

				count -= decount;
				if (decount <= 0)
					break;

				destination.Write(buffer, 0, decount);
			}	
		}
		#endregion

		#region Delete sources from the project
		/// <summary>
		/// The stripped file is built in memory first because the source file is deleted before the
		/// new one is written to FileNameAndPath. Any failure, including a file that is not version
		/// 1, surfaces as ProjectItemLoadFailedException.
		/// </summary>
		public static void StripSources(IECProject project)
		{
			try
			{
				using (var destinationMemory = new MemoryStream())
				{
					//Copy the remaining items as they are
					using (Stream source = new FileInfo(GetPathToReadFrom(project)).Open(FileMode.Open, FileAccess.Read))
					{
						var version = (byte)source.ReadByte();

						switch (version)
						{
							case 1:
								{
									Strip_V1(source, destinationMemory);
									break;
								}

							default:
								throw new InvalidDataException("Sources can only be stripped from a version 1 project file.");
						}
					}

					DeleteFileObjectNoExceptions(GetPathToReadFrom(project));
					// Both the packed name and the extensionless fallback are removed, so only the
					// stripped file written next remains for GetPathToReadFrom to find.
					DeleteFileObjectNoExceptions(GetPathToReadFromNoExtension(project));
				
					using (var destination = new FileInfo(project.FileNameAndPath).OpenWrite())
					{
						uint length = (uint)destinationMemory.Length;
						// Rewinds, since the memory stream's position sits at its end after
						// Strip_V1 wrote into it.
						destinationMemory.Seek(0, SeekOrigin.Begin);
						StreamCopy(destinationMemory, destination, length, 256);
					}
				}
			}
			catch (Exception ex)
			{
				throw new ProjectItemLoadFailedException(project, ex.Message);
			}
		}
		#endregion

		#region Version 0
		/// <summary>
		/// Bits of the header's flags byte.
		/// </summary>
		private enum ProjectFlags
		{
			NoSource = 0x01,
			IsCompiled = 0x02
		}

		/// <summary>
		/// Rejects the archive if any entry path climbs above the extraction folder once a leading
		/// drive prefix is dropped. Segments are split on / or \; '..' lowers a depth counter and
		/// other non-empty, non-'.' segments raise it. So 'a/../../b' goes 1, 0, -1 and throws,
		/// while 'a/./b' ends at 2. Trailing spaces are trimmed, so '.. ' counts as '..'.
		/// </summary>
		private static void EnsureEntriesStayInTarget(Stream source)
		{
			long start = source.Position;

			using (var zipFile = new ZipFile(source))
			{
				// Stops disposal of the ZipFile from closing the caller's stream, which is still
				// needed for extraction.
				zipFile.IsStreamOwner = false;

				foreach (ZipEntry entry in zipFile)
				{
					var name = entry.Name ?? string.Empty;
					if (name.Length >= 2 && name[1] == ':')
						name = name.Substring(2);

					int depth = 0;
					foreach (var part in name.Split('/', '\\'))
					{
						var segment = part.TrimEnd(' ');
						if (segment == "..")
						{
							if (--depth < 0)
								throw new InvalidDataException("Archive entry '" + entry.Name + "' points outside the target folder.");
						}
						else if (segment.Length > 0 && segment != ".")
						{
							depth++;
						}
					}
				}
			}

			// ZipFile moved the stream while scanning, so it is rewound to where the archive
			// starts before FastZip reads it.
			source.Seek(start, SeekOrigin.Begin);
		}

		/// <summary>
		/// Old layout: the whole stream is a zip, extracted with file times restored and the stream
		/// left open for the caller.
		/// </summary>
		private static bool Read_V0(Stream source, string pathProject)
		{
			EnsureEntriesStayInTarget(source);
			var filesystem = new ICSharpCode.SharpZipLib.Zip.FastZip();
			filesystem.ExtractZip(source, pathProject, FastZip.Overwrite.Always, null,
				null, null, true, false);
			return true;
		}
		#endregion

		#region Version V1 - Stripping of sources
		/// <summary>
		/// Called after the version byte has been consumed. Copies the header with NoSource set
		/// plus the executable, and writes nothing of the trailing zip, so the output ends after
		/// the executable.
		/// </summary>
		private static void Strip_V1(Stream source, Stream destination)
		{
			//The version number
			byte versionIDInt = 1;
			destination.WriteByte(versionIDInt);
						
			//Pass through the flags
			var flags = (byte)source.ReadByte();
			flags |= (byte)ProjectFlags.NoSource;
			destination.WriteByte(flags);

			//Read the length of the item
			byte[] arr32 = new byte[4];
			source.Read(arr32, 0, 4);
			uint lengthOfItem = BitConverter.ToUInt32(arr32, 0);
			destination.Write(arr32, 0, 4);

			//Pass through the two reserved bytes
			source.Read(arr32, 0, 2);
			destination.Write(arr32, 0, 2);

			StreamCopy(source, destination, lengthOfItem, 4);
		}
		#endregion

		#region Version V1 - Extracting
		/// <summary>
		/// Called after the version byte. With dontLoad it stops after the length field, so only
		/// the flags are reported. Otherwise it skips the reserved bytes and the executable and
		/// extracts the zip, returning false without extracting when sources were stripped.
		/// </summary>
		private static bool Read_V1(Stream source, string pathProject, bool dontLoad, out bool isCompiled, out bool excludeSources)
		{
			//The project flags
			var flags = (byte)source.ReadByte();

			excludeSources = false;

			if ((flags & (byte)ProjectFlags.NoSource) != 0)
				excludeSources = true;

			if ((flags & (byte)ProjectFlags.IsCompiled) != 0)
				isCompiled = true;
			else
				isCompiled = false;

			//Read the length of the item
			byte[] arr32 = new byte[4];
			source.Read(arr32, 0, 4);
			uint lengthOfItem = BitConverter.ToUInt32(arr32, 0);

			if (dontLoad)
				return true;

			//Read the two reserved bytes
			source.Read(arr32, 0, 2);

			//Skip the executable
			source.Seek(lengthOfItem, SeekOrigin.Current);

			if (excludeSources == false)
			{
				EnsureEntriesStayInTarget(source);
				var filesystem = new ICSharpCode.SharpZipLib.Zip.FastZip();
				filesystem.ExtractZip(source, pathProject, FastZip.Overwrite.Always, null,
					null, null, true, false);
				return true;
			}

			return false;
		}
		#endregion
		
		#region ExtractContentFrom
		/// <summary>
		/// A shared project folder is never written: version 1 then only reads the flags, and the
		/// old layout reports success without reading. Exceptions become
		/// ProjectItemLoadFailedException, and the compiled flag is copied to IECTask projects
		/// only.
		/// </summary>
		private static bool ExtractContentFrom(string pathProject, string pathItem, IECProject project)
		{
			bool success = false;
			bool isCompiled = false;
			bool isSourceStripped = false;
			
			try
			{
				using (Stream source = new FileInfo(pathItem).Open(FileMode.Open, FileAccess.Read))
				{
					var version = (byte)source.ReadByte();

					switch (version)
					{
						case 1:
							{
								if (project.IsIECProjectShared(pathProject) == false)
									success = Read_V1(source, pathProject, false, out isCompiled,
										out isSourceStripped);
								else
									success = Read_V1(source, pathProject, true, out isCompiled,
										out isSourceStripped);
								break;
							}

						default:
							{
								isCompiled = false;

								if (project.IsIECProjectShared(pathProject) == false)
								{
									// The version probe consumed the first byte, which belongs to
									// the zip in this layout.
									source.Seek(0, SeekOrigin.Begin);
									success = Read_V0(source, pathProject);
								}
								else
								{
									success = true;
								}

								break;
							}
					}
				}
			}
			catch (Exception ex)
			{
				throw new ProjectItemLoadFailedException(project, ex.Message);
			}

			if (project is IECTask)
			{
				(project as IECTask).IsCompiled = isCompiled;
			}

			return success;
		}
		#endregion

		#region Version CURRENT - Packing
		/// <summary>
		/// Writes the version 1 layout, whose version, flags, length and reserved bytes total 8
		/// header bytes. A missing executable yields length 0 and no executable bytes, which
		/// Read_V1 skips with a zero seek.
		/// </summary>
		private static void Write_VCurrent(Stream destination, string pathProject, IECProject project, bool excludeSources)
		{
			//The version number
			byte versionIDInt = 1;
			destination.WriteByte(versionIDInt);
						
			byte flags = 0;

			//Flags
			if (excludeSources )
				flags |= (byte)ProjectFlags.NoSource;
			
			if (project is IECTask && (project as IECTask).IsCompiled)
				flags |= (byte)ProjectFlags.IsCompiled;

			destination.WriteByte(flags);

			//Generated init function
			var sizeOfExecutableInBytes = new byte[0];

			var execPath = project.IECExecutablePath;

			if (File.Exists(execPath))
			{
				FileStream open = new FileStream(execPath, FileMode.Open, FileAccess.Read, 
					FileShare.Read);

				open.Close();
				open.Dispose();
				open = null;

				sizeOfExecutableInBytes = File.ReadAllBytes(execPath);
			}

			//Write the length of the item
			var sizeOfExecutable = BitConverter.GetBytes((uint)sizeOfExecutableInBytes.Length);
			destination.Write(sizeOfExecutable, 0, sizeOfExecutable.Length);
			
			//Add a reserved 2 bytes for later uses - this is used in order to align our 8 bytes
			var buffer = new byte[2];
			destination.Write(buffer, 0, 2);

			destination.Write(sizeOfExecutableInBytes, 0, sizeOfExecutableInBytes.Length);
			
			if (!excludeSources)
			{
				var filesystem = new ICSharpCode.SharpZipLib.Zip.FastZip();
				// Entries are stamped with file creation time in UTC, and empty folders are kept
				// in the archive.
				filesystem.EntryFactory = new ZipEntryFactory(ZipEntryFactory.TimeSetting.CreateTimeUtc);
				filesystem.CreateEmptyDirectories = true;

				//Zip relative to the project, so that all relative paths are not affected
				filesystem.CreateZip(destination, pathProject, true, null, null);
			}
		}
		#endregion

		#region Delete or rename old file
		/// <summary>
		/// If a file named after ItemName exists under path, it is renamed to FileName when that
		/// name is free. Otherwise it is deleted and the project is marked so StoreContentTo
		/// rewrites FileName.
		/// </summary>
		private static void DeleteOrRenameOldFileIfNeeded(string path, IECProject project)
		{
			string fullName = System.IO.Path.Combine(path, project.ItemName);
			string fileName = System.IO.Path.Combine(path, project.FileName);

			if (File.Exists(fullName))
			{
				//Rename
				if (File.Exists(fileName) == false)
				{
					File.Move(fullName, fileName);
				}
				else
				{
					DeleteFileObjectNoExceptions(fullName);
					project.FileNeedsZipping = true;
				}
			}
		}

		private static void CopyFileIfNeeded(string path, IECProject project)
		{
			var fileName = Path.Combine(path, project.FileName);
			// Paths are compared case-insensitively, and nothing is copied when the packed file
			// already sits at path. Otherwise it is copied over any existing target, using the
			// extensionless fallback when the main file is missing.
			if (string.Compare(fileName, project.FileNameAndPath, true) != 0)
			{
				if (File.Exists(project.FileNameAndPath))
					File.Copy(project.FileNameAndPath, fileName, true);
				else
				{
					var filePath = project.FileNameAndPath;
					var fileNameNew = System.IO.Path.GetFileNameWithoutExtension(filePath);
					fileNameNew = System.IO.Path.Combine(project.ProjectFolder, fileNameNew);
					File.Copy(fileNameNew, fileName, true);
				}
			}
		}
		#endregion

		#region Store content to disk
		/// <summary>
		/// SaveContents runs first so the folder being zipped is current, and both target names are
		/// deleted so OpenWrite starts an empty file. Errors are only logged; the flag reset is
		/// then skipped, leaving FileNeedsZipping set for the next pack.
		/// </summary>
		private static void StoreContentTo(string path, IECProject project)
		{
			try
			{
				if (project.FileNeedsZipping)
				{
					project.SaveContents(path);

					var fileName = Path.Combine(path, project.FileName);
					var fullName = Path.Combine(path, project.ItemName);

					var pathProject = project.IECProjectPath;

					DeleteFileObjectNoExceptions(fileName);
					DeleteFileObjectNoExceptions(fullName);

					using (var destination = new FileInfo(fileName).OpenWrite())
					{
						Write_VCurrent(destination, pathProject, project, false);
					}
				}

				project.FileNeedsZipping = false;
			}
			catch (Exception ex)
			{
				Jalvador.SharedLibrary.Logger.LogMessage(LogMessageType.Error, ex.Message);
				return;
			}
		}
		#endregion
	}
	#endregion
}
