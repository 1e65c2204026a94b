using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Jalvador.HMI.Support;

namespace UpdaterApp
{
	class HMIUpdaterCE
	{
		#region Native Code

		enum ShowWindowCommands
		{
			Hide = 0,
			Normal = 1,
			ShowMinimized = 2,
			Maximize = 3, 
			ShowMaximized = 3,
			ShowNoActivate = 4,
			Show = 5,
			Minimize = 6,
			ShowMinNoActive = 7,
			ShowNA = 8,
			Restore = 9,
			ShowDefault = 10,
			ForceMinimize = 11
		}

		[DllImport("coredll.dll", SetLastError=true)]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool EnableWindow(IntPtr hwnd, bool bEnable);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow);

		#endregion

		#region Constants

		const string HMI_FIRMWARE_FILENAME = "HMIClientCE.exe";
		const string HMI_STARTUP_FILENAME = "HMIStartup.exe";
		const string HMI_STARTUP_LINK = "HMIStartup.lnk";
		const string ZIP_DLL_FILENAME = "ICSharpCode.SharpZipLib.dll";

		static readonly string UNIPLAY_DIR;
		static readonly string STARTUP_DIR;

		/// <summary>
		/// Derives the storage root from the first non-empty segment of this assembly's path. For
		/// "\Storage Card\x.exe" the first chunk is empty, so the root becomes "\Storage Card".
		/// With no segments at all it falls back to the device root.
		/// </summary>
		static HMIUpdaterCE()
		{
			// Splits on the directory separator, so a leading separator always yields an empty
			// first chunk.
			string[] chunks = Assembly.GetExecutingAssembly().Location.Split(Path.DirectorySeparatorChar);
			string sdCard;
			if (chunks.Length > 0)
				if (chunks[0].Length > 0)
					sdCard = Path.DirectorySeparatorChar + chunks[0];
				else
					sdCard = Path.DirectorySeparatorChar + chunks[1];
			else
				sdCard = @"\";
			UNIPLAY_DIR = Path.Combine(sdCard, "Uniplay");
			STARTUP_DIR = Path.Combine(sdCard, "Startup");
		}

		#endregion

		#region Entry Point

		[MTAThread]
		static int Main(string[] args)
		{
			JalvadorLogger.Mode = JalvadorLogger.LoggingMode.None;

			string restartMsg = null;			// Restart message, if reset condition encounterd.
			MemoryStream logFile = null;		// Update.log

			try
			{
				#region Initialization

				// The log is buffered in memory and only written to Update.log in the finally
				// block, so it is saved on every exit path, including the restart path.
				JalvadorLogger.OutStream = logFile = new MemoryStream(16384);

				JalvadorLogger.WriteLine("{0} started on {1}",
					Assembly.GetExecutingAssembly().GetName().CodeBase,
					DateTime.Now.ToString("G"));

				bool restartFlag = Device.IsRestartFlagOn(UNIPLAY_DIR);
				JalvadorLogger.WriteLine("Reset flag present: {0}", restartFlag);

				//
				// kill any running instances of the client firmware, so
				// that the firmware file can be replaced.
				//
				JalvadorLogger.WriteLine("Killing running processes...");
				// Runs before either branch, so the startup program and the client are stopped
				// before any of their files is moved or overwritten. KillProcess skips this
				// process when one of the names matches it.
				KillProcess(HMI_STARTUP_FILENAME, HMI_FIRMWARE_FILENAME);

				#endregion

				// First pass: this branch always ends by throwing RestartDeviceException, so the
				// code after it runs only when the restart flag was already set.
				if (!restartFlag)
				{
					#region Normal Installation

					//
					// Note: Only the start-up program in My-Device\Uniplay
					// can be replaced normally. 
					//

					if (Payload.HMIStartupEXE.Length > 0)
					{
						#region Update Program Files\Uniplay\HMIStartup.exe

						string path = Path.Combine(UNIPLAY_DIR, HMI_STARTUP_FILENAME);
						JalvadorLogger.WriteLine("Updating {0}", path);
						CopyWithBackup(Payload.HMIStartupEXE, path);

						#endregion

						#region Update Startup\HMIStartup.lnk

						//
						// Old style Startup display: This can only deal with
						// the Teabreak uninstallation condition, and not the
						// second stage TGI uninstallation.
						//
						// The new style Startup display relies on the HMI
						// Client to remove existing HMIStartup.exe from the
						// Startup directory. Also known as GMP Mode, this
						// prevents the Internal GUI from spawning HMIClient
						// during the second stage uninstallation.
						//
						// Until such time the installer CAB files no longer
						// refer to the legacy HMIStartup.exe in Startup
						// folder, we'll silently remove it.
						//

						string oldStartupEXE = Path.Combine(STARTUP_DIR, HMI_STARTUP_FILENAME);
						if (File.Exists(oldStartupEXE))
						{
							File.Delete(oldStartupEXE);
							JalvadorLogger.WriteLine("Removed legacy {0}", oldStartupEXE);
						}

						path = Path.Combine(STARTUP_DIR, HMI_STARTUP_LINK);
						using (StreamWriter writer = File.CreateText(path))
						{
							// Writes the shortcut in the CE text format, a character count, '#',
							// then the quoted target. The count is written as a fixed 39 and is
							// not computed from the path.
							writer.Write(string.Format("39#\"{0}\"", Path.Combine(UNIPLAY_DIR, HMI_STARTUP_FILENAME)));
							writer.Close();
						}
						JalvadorLogger.WriteLine("Updated start-up {0}", path);

						#endregion
					}

					#region Upate Program Files\Uniplay\HMIClientCE.exe

					//
					// To guarantee that the client can be replaced,
					// replace Client with ourselves (contents of
					// Client will be overwritten in case we get killed)
					//
					ReplaceClientWithInstaller();

					#endregion

					//
					// Put up a message requesting "power off -> power on" (be
					// really kind and ask the shell to put up a message box),
					// and setup for restart. If this is the preInstall stage
					// i.e. we aren't called from within Startup, setting the
					// flag is not required.
					//
					Device.SetRestartFlag(UNIPLAY_DIR);

					JalvadorLogger.WriteLine("Restarting device...");
					// The exception carries the text shown full-screen after the log is saved.
					// Main then returns -2.
					throw new RestartDeviceException("Please switch the device OFF and then ON \r\nin order to complete the installation process");

					#endregion
				}

				#region Restart from Reset condition

				//
				// Come here when restarting device from an abort condition
				//

				UpdateHmiClient(UNIPLAY_DIR);

				//
				// Remove the reset flag. After a successful update, the HMI
				// client will overwrite non-modal HMI messages with a modal
				// message. Even if the server is inactive, this will catch
				// the attention of a field co-ordinator, who can then actu-
				// on the modal message by taking corrective action.
				//
				Device.ClearRestartFlag(UNIPLAY_DIR);
				// Runs only after the flag is cleared. If patching throws, the general handler
				// returns -1 and no restart is requested.
				UpdateTGI(UNIPLAY_DIR);

				JalvadorLogger.WriteLine("Update completed.");		

				//
				// HMI Startup has a crash recovery feature built into
				// it. If the user clicks cancel on the Update message,
				// and restarts the device, then HMI Startup cooks up
				// a crash recovery. Since the installation process is
				// complete, the updater applicaiton kicks off HMI Sta-
				// rtup, although it seems counter-intuitive.
				//
				Process startUpProcess = ProcessCE.FindProcessByName(HMI_STARTUP_FILENAME);
				if (startUpProcess == null)
				{
					string targetPath = Path.Combine(UNIPLAY_DIR, HMI_STARTUP_FILENAME);
					// Starts the startup program only when it is not already running, so it is
					// never launched twice. The 3 s sleep gives it time to come up before this
					// process exits.
					startUpProcess = Process.Start(targetPath, "");
					if (startUpProcess == null)
						throw new ApplicationException(string.Format("Cannot start {0}", targetPath));
					JalvadorLogger.WriteLine("Spawned {0}", targetPath);
					System.Threading.Thread.Sleep(3000);
				}

				#endregion
			}
			catch (RestartDeviceException e)
			{
				restartMsg = e.Message;
			}
			catch (Exception e)
			{
					// Any failure other than a restart request is logged together with the process
					// list, and Main returns -1.
					JalvadorLogger.WriteLine(e);
					DumpRunningProcesses("Running Processes:");
					return -1;
			}
			finally
			{
				try
				{
					if (logFile != null)
					{
						// Failures while saving the log are swallowed, so they cannot replace the
						// exit code already decided.
						using (FileStream fs = File.Create(Path.Combine(UNIPLAY_DIR, "Update.log")))
						{
							byte[] buffer = logFile.ToArray();
							fs.Write(buffer, 0, buffer.Length);
						}
					}
				}
				catch (Exception){}
			}

			if(!String.IsNullOrEmpty(restartMsg))
			{
				#region Restart Dialog

				IntPtr hwnd = IntPtr.Zero;

				// Hides and disables the shell taskbar while the full-screen dialog is up. It
				// tries the CE class name first, then the desktop tray class. If neither is found,
				// the taskbar is left as is.
				hwnd = FindWindow("HHTaskBar", null);

				if (hwnd == IntPtr.Zero)
				{
					hwnd = FindWindow("Shell_TrayWnd", null);
				}

				if (hwnd != IntPtr.Zero)
				{
					EnableWindow(hwnd, false);
					ShowWindow(hwnd, ShowWindowCommands.Hide);
				}

				RestartMsg dlg = new RestartMsg(restartMsg);
				dlg.Size = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size;
				dlg.ShowDialog();

				// Restores the taskbar after the dialog closes.
				if (hwnd != IntPtr.Zero)
				{
					EnableWindow(hwnd, true);
					ShowWindow(hwnd, ShowWindowCommands.Show);
				}

				#endregion

				return -2;
			}

			return 0;		// No errors encountered.
		}

		#region Client Update

		/// <summary>
		/// An empty zip payload means the client is left untouched and no backup is made.
		/// </summary>
		static void UpdateHmiClient(string path)
		{
			GC.Collect();
			JalvadorLogger.WriteLine("Updating client software in {0}...", path);

			if (Payload.HMIClientZIP.Length == 0)
			{
				JalvadorLogger.WriteLine("Nothing to do.");
				return;
			}

			string destFilePath = Path.Combine(path, HMI_FIRMWARE_FILENAME);
			string destFileBackup = destFilePath + ".old";

			try
			{
				//
				// Place SharpZipLib in It's Own Sandbox
				//
				// Although it seems wasteful to dump assembly out to disk, the method
				// is absolutely safe. We can't call UnzipFile directly, since both the
				// client firmware and SharpZip think they are the same file, with the
				// same version number. It doesn't matter if the sandbox is in the same
				// folder as the client firmware, or any other folder, as SharpZipLib
				// is referenced explicitly by the Zip API classes.
				//

				string Zip_DLL_Path = Path.Combine(path, "Zip.dll.tmp");
				// The embedded SharpZipLib bytes are written to a temporary file and loaded from
				// there. FastZip is then reached only through reflection, so no compile-time
				// reference to the library is needed.
				using (FileStream fs = File.Create(Zip_DLL_Path))
				{
					byte[] assembly = Resource1.ICSharpCode_SharpZipLib;
					fs.Write(assembly, 0, assembly.Length);
				}

				Assembly sharpZip = Assembly.LoadFrom(Zip_DLL_Path);

				//
				// Backup old exe
				//
				if (File.Exists(destFileBackup))
				{
					File.Delete(destFileBackup);
					JalvadorLogger.WriteLine("Old backup removed{0}", destFileBackup);
				}
				// The current client is moved aside to ".old" before extraction. The catch block
				// moves it back only if extraction left no new file in its place.
				if (File.Exists(destFilePath))
				{
					File.Move(destFilePath, destFileBackup);
					JalvadorLogger.WriteLine("Backup created {0}", destFileBackup);
				}

				DumpRunningProcesses("Running processes:");
				GC.Collect();

				//
				// Unzip
				//
				using (MemoryStream zip = new MemoryStream(Payload.HMIClientZIP))
				{
					#region Dynamic Invocation

					object zipFile = sharpZip.CreateInstance("ICSharpCode.SharpZipLib.Zip.FastZip");
					Type fzType = zipFile.GetType();
					Type overwrite = fzType.GetNestedType("Overwrite", BindingFlags.Public); // Nested enum.
					Type confirmDelegate = fzType.GetNestedType("ConfirmOverwriteDelegate", BindingFlags.Public); // delegate.
					// The types must match this ExtractZip overload exactly. If it is not found,
					// extractZip is null and Invoke throws, which leads to the revert path.
					Type[] paramTypes = new Type[] { typeof(Stream), typeof(String), overwrite, confirmDelegate, typeof(String), typeof(String), typeof(bool), typeof(bool), typeof(bool) };
					MethodInfo extractZip = fzType.GetMethod("ExtractZip", paramTypes);
					object over = overwrite.GetField("Always").GetValue(zipFile);

					// Extracts to path and overwrites existing files, with no confirm callback and
					// no file or directory filters. The three booleans map to the overload's
					// trailing flags in order (restore dates, stream owner, parent traversal).
					object[] args =	new object[] { zip, path, over, null, null, null, true, false, false };
					extractZip.Invoke(zipFile, args);

					//
					// Done
					//

					#endregion

					JalvadorLogger.WriteLine("Client extracted.");					
				}
			}
			catch (Exception e)
			{
				JalvadorLogger.WriteLine(e);

				//
				// Revert to backup
				//
				if (File.Exists(destFileBackup) && !File.Exists(destFilePath))
				{
					File.Move(destFileBackup, destFilePath);
					JalvadorLogger.WriteLine("Reverted to backup {0}", destFileBackup);
				}

				//
				// Make the HMI Startup application restart us on the next boot.
				//
				ReplaceClientWithInstaller();
				
				//
				// Notify the user that we must restart on next boot.
				//
				throw new RestartDeviceException("An error occurred during installation process.\r\nPlease switch device OFF and ON.");
			}
		}

		static void UpdateTGI(string path)
		{
			TGIPatcher.PatchFile(path);
		}

		#endregion

		#region Utility Stuff

		static void DumpRunningProcesses(string title)
		{
			JalvadorLogger.WriteLine(title);

			ProcessCE[] dangerousProcesses = ProcessCE.GetProcesses();
			foreach (ProcessCE pro in dangerousProcesses)
				JalvadorLogger.WriteLine(pro.ProcessName);
		}

		/// <summary>
		/// Returns how many processes were killed. Only the last match per name is kept, because
		/// each later match overwrites processes[i]. Names with no match stay null and are skipped.
		/// </summary>
		static int KillProcess(params string[] names)
		{
			ProcessCE[] dangerousProcesses = ProcessCE.GetProcesses();

			Process[] processes = new Process[names.Length];
			foreach (ProcessCE pro in dangerousProcesses)
				for(int i = 0; i < names.Length; i++)
					if (0 == string.Compare(pro.ProcessName, names[i], true))
						processes[i] = Process.GetProcessById(pro.Handle.ToInt32());

			//
			// Destroy the dangerous processes ...
			// ... but none of ours, of course!
			//
			int nKilled = 0;
			int myPid = Process.GetCurrentProcess().Id;
			for (int i = 0; i < processes.Length; i++)
			{
				if (processes[i] == null || processes[i].Id == myPid)
					continue;
				Process p = processes[i];
				if (p.HasExited)
					continue;
				p.Kill();
				p.WaitForExit();
				JalvadorLogger.WriteLine("Killed process {0}", names[i]);
				nKilled++;
			}
			return nKilled;
		}

		#endregion

		#region File Copy

		/// <summary>
		/// src is either a file path or raw bytes. Any other type only moves the existing file to
		/// ".old" and writes nothing new.
		/// </summary>
		static void CopyWithBackup(object src, string destFile)
		{
			//
			// Backup :
			//
			string destFileBackup = destFile + ".old";
			if (File.Exists(destFileBackup))
			{
				File.Delete(destFileBackup);
				JalvadorLogger.WriteLine("Old backup removed {0}", destFileBackup);
			}
			if (File.Exists(destFile))
			{
				File.Move(destFile, destFileBackup);
				JalvadorLogger.WriteLine("Backup created {0}", destFileBackup);
			}

			//
			// Update
			//
			if (src is string)
			{
				File.Copy(src as string, destFile, true);
			}
			else if (src is byte[])
			{
				// OpenOrCreate does not truncate, but the prior file was just moved away, so the
				// target is new.
				using (BinaryWriter bw = new BinaryWriter(File.Open(destFile, FileMode.OpenOrCreate)))
				{
					bw.Write(src as byte[]);
				}
			}
			JalvadorLogger.WriteLine("Updated {0}", destFile);
		}

		static void  ReplaceClientWithInstaller()
		{
			string installerPath = Assembly.GetExecutingAssembly().Location;
			string clientPath = Path.Combine(UNIPLAY_DIR, HMI_FIRMWARE_FILENAME);
			// Compares paths ignoring case, so the copy is skipped when this process is already
			// running as the client.
			if (0 != string.Compare(installerPath, clientPath, true))
				CopyWithBackup(installerPath, clientPath);		// We always seem to be the old exe.
		}

		#endregion

		#endregion
	}

}
