/*
 * Browses and edits the memory card of the connected controller as a folder tree, and moves single
 * programs and whole projects between the card and the open project. The tree is a model of Folder
 * and File objects that fills in lazily: ReadFolder changes to a folder's path on the controller,
 * lists it with mcDir, and parses each listing line with s_regexItem. Every controller exchange
 * runs inside a Controller.mcLocker scope. Each sequence of calls begins with mcChDir, because the
 * file and directory commands take names relative to the controller's current directory. Command
 * handlers read the selection from __viewFolders and __viewFiles and keep the model in step with
 * the card. They set ControllerError on failure and set UpdateNeeded for outside code to read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Sid.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ProgramProtocol;
using Jalvador.SharedLibrary;
using System.Collections.ObjectModel;
using System.Globalization;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	public partial class MemoryCardManagerWindow : Window, INotifyPropertyChanged
	{
		private readonly MainWindow _mainWindow;
		private Folder _rootFolder;
		private bool _controllerError = false;

		/// <summary>
		/// Groups: 1 is the timestamp in "d/MMM/yyyy H:m" form, 2 is either "&lt;DIR&gt;" or a byte
		/// size, 3 is a single token that nothing reads, and 4 is the rest of the line, taken as
		/// the entry name, so names may contain spaces.
		/// </summary>
		private static Regex s_regexItem = new Regex(@"(\d+\/\w+\/\d+\s+\d+:\d+)\s+(<DIR>|\d+)\s+(\S+)\s+([^\r\n]+)",
				RegexOptions.Compiled | RegexOptions.CultureInvariant);

		#region Command handlers
		public static RoutedCommand Cmd_DeleteFolder = new RoutedCommand();
		public static RoutedCommand Cmd_DeleteFile = new RoutedCommand();
		public static RoutedCommand Cmd_NewFolder = new RoutedCommand();
		public static RoutedCommand Cmd_LoadFile = new RoutedCommand();
		public static RoutedCommand Cmd_SaveFile = new RoutedCommand();
		public static RoutedCommand Cmd_LoadProject = new RoutedCommand();
		public static RoutedCommand Cmd_SaveProject = new RoutedCommand();

		/// <summary>
		/// Set by LoadFile every time it runs, and by DeleteFile when it deletes from the dedicated
		/// folder. This window never clears it.
		/// </summary>
		public bool UpdateNeeded { get; private set; }

		/// <summary>
		/// Shared CanExecute rule: a Folder must be selected in the tree. When includeDedicated is
		/// false, the MC_FILES folder directly under the root is also refused. Before the tree
		/// exists, the command is disabled.
		/// </summary>
		private void CanExecuteIfFolderSelected(CanExecuteRoutedEventArgs e, bool includeDedicated)
		{
			if (__viewFolders != null)
			{
				Folder folder = __viewFolders.SelectedValue as Folder;
				e.CanExecute = folder != null && (includeDedicated || !folder.IsDedicatedFolder);
			}
			else
			{
				e.CanExecute = false;
			}
		}

		private void Cmd_DeleteFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			CanExecuteIfFolderSelected(e, false);
		}

		private void Cmd_DeleteFolder_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Folder folder = __viewFolders.SelectedValue as Folder;
			if (folder != null)
			{
				// An empty folder is deleted without asking. If the user cancels the warning, the
				// method returns before e.Handled is set.
				if (!folder.IsEmpty)
				{
					if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Jalvador.MotionPerfect.LocalResources.StringTable.TitleDirectoryIsNotEmpty,
						string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrTheDirectory_0_IsNotEmptyAllOfItsContentWillBeLost, folder.Name),
						TaskDialogButton.OKCancel, TaskDialogResult.Cancel) != TaskDialogResult.OK)
					{
						return;
					}
				}
				DeleteFolder(folder);
			}
			e.Handled = true;
		}

		private void Cmd_DeleteFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			CanExecuteIfFolderSelected(e, true);
			// The folder rule alone is not enough; at least one File must also be selected in the
			// file list.
			e.CanExecute &= __viewFiles != null && __viewFiles.SelectedItems.OfType<File>().Count() > 0;
		}

		private void Cmd_DeleteFile_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Controller controller = _mainWindow.Controller;
			Folder folder = __viewFolders.SelectedValue as Folder;
			if (folder != null)
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, Jalvador.MotionPerfect.LocalResources.StringTable.TitleDeleteFiles,
					Jalvador.MotionPerfect.LocalResources.StringTable.StrDoYouWantToDeleteSelectedFiles,
					TaskDialogButton.YesNo, TaskDialogResult.No) == TaskDialogResult.Yes)
				{
					// The selection is copied first, because removing a file from folder.Files
					// changes the bound SelectedItems while the loop is still running.
					List<File> files = new List<File>(__viewFiles.SelectedItems.OfType<File>());
					using (new Controller.mcLocker(controller))
					{
						foreach (File file in files)
						{
							try
							{
								// The directory is set again before each removal, so every name is
								// taken relative to the selected folder. A failure on one file is
								// logged and the loop moves on to the rest.
								controller.mcChDir(folder.GetAbsolutePath());
								controller.mcRmFile(file.Name);
								// The model entry is removed only after the controller accepts
								// mcRmFile, so files that failed to delete stay in the list.
								folder.Files.Remove(file);
							}
							catch (Exception ex)
							{
								ControllerError = true;
								Logger.LogMessage(LogMessageType.Error, ex.Message);
							}
						}
					}
					// UpdateNeeded is OR-ed in: deleting in an ordinary folder leaves an earlier
					// true value in place.
					UpdateNeeded |= folder.IsDedicatedFolder;
				}
			}
			e.Handled = true;
		}

		private void Cmd_NewFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			CanExecuteIfFolderSelected(e, false);
		}

		private void Cmd_NewFolder_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Folder parentFolder = __viewFolders.SelectedValue as Folder;
			if (parentFolder != null)
			{
				NameDialog dlg = new NameDialog(Jalvador.MotionPerfect.LocalResources.StringTable.StrEnterANameForTheNewDirectory,
					(obj, name) =>
					{
						name = name == null ? string.Empty : name.Trim();
						if (name.Length == 0)
						{
							return Jalvador.MotionPerfect.LocalResources.StringTable.ErrEmptyName;
						}
						if (parentFolder.Folders != null && parentFolder.Folders.Any(f => SameNames(f.Name, name)))
						{
							return Jalvador.MotionPerfect.LocalResources.StringTable.StrAFolderWithSuchNameAlreadyExists;
						}
						if (parentFolder.Files != null && parentFolder.Files.Any(f => SameNames(f.Name, name)))
						{
							return Jalvador.MotionPerfect.LocalResources.StringTable.StrAFileWithSuchNameAlreadyExists;
						}
						return null;
					});
				dlg.Title = Jalvador.MotionPerfect.LocalResources.StringTable.TitleCreateDirectory;
				dlg.Icon = Icon;
				dlg.Owner = this;
				dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				if (dlg.ShowDialog() == true)
				{
					// The name is stored in upper case both on the controller and in the model.
					string newName = dlg.ItemName.Trim().ToUpper();
					Folder newFolder = CreateSubFolder(parentFolder, newName);
					if (newFolder != null)
					{
						// Deferred to ContextIdle so the tree has a chance to create the container
						// for the new node before ExpandFolderTreeTo looks it up.
						Dispatcher.BeginInvoke(new Action(() =>
						{
							ExpandFolderTreeTo(newFolder.GetAbsolutePath());
						}), System.Windows.Threading.DispatcherPriority.ContextIdle);
					}
				}
			}
			e.Handled = true;
		}

		private void Cmd_LoadFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			Folder folder = __viewFolders != null ? __viewFolders.SelectedValue as Folder : null;
			// Besides a selection outside the dedicated folder, the controller connection must be
			// Open.
			e.CanExecute = folder != null && !folder.IsDedicatedFolder && __viewFiles != null && __viewFiles.SelectedValue != null && 
				_mainWindow.Controller.ConnectionState == ConnectionState.Open;
		}

		private void Cmd_LoadFile_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Controller controller = _mainWindow.Controller;
			bool error = false;
			StringBuilder buf = new StringBuilder(256);
			List<IProjectItem> projectsToOverwrite = new List<IProjectItem>();
			// First pass: finds selected files whose base name matches an item already in the
			// project, so a single confirmation can cover every overwrite.
			foreach (File file in __viewFiles.SelectedItems)
			{
				string baseName = Path.GetFileNameWithoutExtension(file.Name);
				IProjectItem item = _mainWindow.Project.FindItemByName<IProjectItem>(baseName);
				if (item != null)
				{
					projectsToOverwrite.Add(item);
					buf.Append(item.FileName);
					buf.Append('\n');
				}
			}
			if (buf.Length > 0)
			{
				// ToString(0, Length - 1) drops the trailing '\n'. For example, "A.BAS\nB.BAS\n"
				// is shown as "A.BAS\nB.BAS".
				ContentStringList cf = new ContentStringList(Jalvador.MotionPerfect.LocalResources.StringTable.StrTheFollowingFilesAlreadyExistOnTheController,
					buf.ToString(0, buf.Length - 1),
					"Please confirm you want to overwrite these items");
				if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, Jalvador.MotionPerfect.LocalResources.StringTable.TitleOverwriteExistingFiles, cf,
					null, null, TaskDialogIcon.None, TaskDialogButton.OKCancel, TaskDialogResult.Cancel) == TaskDialogResult.Cancel)
					return;
			}
			Folder folder = __viewFolders.SelectedValue as Folder;
			if (folder == null)
			{
				return;
			}

			List<ProgramEntry> entries = new List<ProgramEntry>();
			using (new Controller.mcLocker(controller))
			{
				try
				{
					// If the directory change fails, the method returns inside the using block.
					// The locker is still disposed, but e.Handled is never set and nothing is
					// transferred.
					controller.mcChDir(folder.GetAbsolutePath());
				}
				catch (Exception ex)
				{
					ControllerError = true;
					Logger.LogMessage(LogMessageType.Error, ex.Message);
					return;
				}
				// buf is reused, now to collect the names of files whose extensions the project
				// cannot hold.
				buf.Length = 0;
				foreach (File file in __viewFiles.SelectedItems)
				{
					try
					{
						string ext = Path.GetExtension(file.Name);
						if (!Program.IsSupportedFileExtension(ext))
						{
							buf.Append(file.Name);
							buf.Append('\n');
							continue;
						}

						ProgramType_t pt = Program.GetProgramTypeFromExtension(ext);
						string baseName = Path.GetFileNameWithoutExtension(file.Name);
						// mcLoadFile prepares each file on the controller by base name. The
						// entries gathered here are fetched together by TransferFromController
						// further down.
						controller.mcLoadFile(baseName);
						// The local destination comes from the full file name, including its
						// extension, while the program is registered under the base name.
						ProgramEntry s = new ProgramEntry(_mainWindow.Project.GetProgramFullPath(file.Name), baseName, pt);
						entries.Add(s);
					}
					catch (Exception ex)
					{
						ControllerError = true;
						Logger.LogMessage(LogMessageType.Error, ex.Message);
						error = true;
						MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Jalvador.MotionPerfect.LocalResources.StringTable.StrError, ex.Message);

					}
				}
			}
			if (buf.Length > 0)
			{
				ContentStringList cf = new ContentStringList(Jalvador.MotionPerfect.LocalResources.StringTable.StrTheFollowingFilesAreNotSupportedByTheProject,
					buf.ToString(0, buf.Length - 1),
					"Those files will be ignored");
				MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Jalvador.MotionPerfect.LocalResources.StringTable.TitleUnsupportedFiles,
					cf, null, null, TaskDialogIcon.None, TaskDialogButton.OK, TaskDialogResult.OK);
			}
			if (entries.Count > 0)
			{
				try
				{
					// A false result marks the run as failed, but the program list refresh and
					// project updates below still go ahead.
					if (!controller.TransferFromController(entries))
					{
						error = true;
					}
					controller.UpdateControllerProgramList();
					foreach (ProgramEntry entry in entries)
					{
						// Only programs the project does not know yet are added. Programs that
						// already existed are told their code file changed instead, in the next
						// loop.
						if (_mainWindow.Project.FindItemByName<IProjectItem>(entry.programName) == null)
						{
							_mainWindow.Project.CreateAndAddItem(entry.programName, entry.programType, null, false, true);
						}
					}
					foreach (Program program in projectsToOverwrite.OfType<Program>())
					{
						program.OnCodeFileChanged(this);
					}
				}
				catch (ApplicationException ex)
				{
					Logger.LogMessage(LogMessageType.Error, ex.Message);
					error = true;
				}
			}

			if (error)
				MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Jalvador.MotionPerfect.LocalResources.StringTable.TitleCompletedWithErrors, Jalvador.MotionPerfect.LocalResources.StringTable.StrSomeOfRequestedOperationsHaveFailed);

			// Set even when some operations failed, since part of the load may still have changed
			// the project.
			UpdateNeeded = true;
			e.Handled = true;
		}

		private void Cmd_SaveFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			CanExecuteIfFolderSelected(e, false);
			// Saving also needs an Open connection, and the dedicated folder cannot be the target.
			e.CanExecute &= _mainWindow.Controller.ConnectionState == ConnectionState.Open;
		}

		private void Cmd_SaveFile_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Controller controller = _mainWindow.Controller;
			Folder folder = __viewFolders.SelectedValue as Folder;
			if (folder != null)
			{
				using (new Controller.mcLocker(controller))
				{
					try
					{
						// This directory change is the only one before mcSaveFile below. The saves
						// depend on the controller still being in this folder when the dialog
						// closes.
						controller.mcChDir(folder.GetAbsolutePath());
					}
					catch (Exception ex)
					{
						ControllerError = true;
						Logger.LogMessage(LogMessageType.Error, ex.Message);
						return;
					}
				}

				MemoryCardSaveProjectFilesWindow dlg = new MemoryCardSaveProjectFilesWindow(_mainWindow.Project);
				dlg.Owner = this;
				dlg.Icon = Icon;
				dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				if (dlg.ShowDialog() == true)
				{
					bool nameClash = false;
					if (folder.Files != null && folder.Files.Count > 0)
					{
						// The clash check compares each chosen item's FileName with the names in
						// the folder, ignoring case, and stops at the first match. One match is
						// enough to ask before overwriting.
						foreach (IProjectItem item in dlg._viewFiles.SelectedItems)
						{
							string filename = item.FileName;
							if (folder.Files.Any(f => SameNames(f.Name, filename)))
							{
								nameClash = true;
								break;
							}
						}
					}
					if (!nameClash ||
						MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Jalvador.MotionPerfect.LocalResources.StringTable.TitleOverwriteFiles,
						Jalvador.MotionPerfect.LocalResources.StringTable.StrSomeOfTheFilesAlreadyExistAndWillGetOverwritten,
						TaskDialogButton.OKCancel, TaskDialogResult.Cancel) == TaskDialogResult.OK)
					{
						using (new Controller.mcLocker(controller))
						{
							foreach (IProjectItem item in dlg._viewFiles.SelectedItems)
							{
								try
								{
									// Items are saved by ItemName. Each failure is reported on its
									// own and the remaining items are still saved.
									controller.mcSaveFile(item.ItemName);
								}
								catch (Exception ex)
								{
									ControllerError = true;
									Logger.LogMessage(LogMessageType.Error, ex.Message);
									MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Jalvador.MotionPerfect.LocalResources.StringTable.StrError, ex.Message);
								}
							}
						}
						// Only the file list is read again, so the subfolder nodes and their
						// loaded state are kept.
						ReadFolder(folder, FolderUpdate.Files);
					}
					else
					{
						// If the user cancels the overwrite, the method returns without setting
						// e.Handled.
						return;
					}
				}
			}
			e.Handled = true;
		}

		private void Cmd_LoadProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only when exactly one file is selected and the controller is connected. The
			// folder must not be the root, because loading changes to the folder's parent.
			// ContinueRouting is turned off on every path.
			if (__viewFiles != null && __viewFiles.SelectedItems.Count == 1 && _mainWindow.Controller.IsConnected)
			{
				Folder folder = __viewFolders.SelectedItem as Folder;
				File file = __viewFiles.SelectedValue as File;
				if (file != null && folder.Parent != null)
				{
					string ext = Path.GetExtension(file.Name);
					e.CanExecute = _mainWindow.ProjectManager.IsSupportedFormat(ext);
					e.ContinueRouting = false;
					return;
				}
			}
			e.ContinueRouting = false;
			e.CanExecute = false;
		}

		private void Cmd_LoadProject_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Controller controller = _mainWindow.Controller;
			File file = __viewFiles.SelectedValue as File;
			if (file != null)
			{
				try
				{
					string project = Path.GetFileNameWithoutExtension(file.Name);
					Folder parentFolder = __viewFolders.SelectedItem as Folder;
					// A project file must sit in a folder of the same name, ignoring case. For
					// example, ROBOT.<ext> inside \\ROBOT.
					if (!SameNames(parentFolder.Name, project))
					{
						MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Jalvador.MotionPerfect.LocalResources.StringTable.TitleNameMismatch,
							Jalvador.MotionPerfect.LocalResources.StringTable.StrProjectFileNameNeedsToMatchContainingFolderName);
						return;
					}
					if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Jalvador.MotionPerfect.LocalResources.StringTable.TitleEraseControllerContent,
						Jalvador.MotionPerfect.LocalResources.StringTable.StrProgramsOnTheControllerWillBeLost,
						TaskDialogButton.OKCancel, TaskDialogResult.Cancel) != TaskDialogResult.OK)
					{
						return;
					}
					using (new Controller.mcLocker(controller))
					{
						// The project is loaded from the parent folder by name, so the controller
						// looks up the folder and project file of that name.
						controller.mcChDir(parentFolder.Parent.GetAbsolutePath());
						controller.mcLoadProject(project);
					}
					// The window closes unless the user cancels creating the project from the
					// controller contents. Only ApplicationException from the controller calls is
					// shown as a load error.
					if (_mainWindow.ProjectCreate(method: ProjectCreateMethod.CreateFromController) != OperationResult.UserCancel)
					{
						Close();
					}
				}
				catch (ApplicationException ex)
				{
					MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Jalvador.MotionPerfect.LocalResources.StringTable.StrProjectLoadError, ex.Message);
				}
			}
			e.Handled = true;
		}

		private void Cmd_SaveProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			CanExecuteIfFolderSelected(e, false);
			e.CanExecute &= _mainWindow.Controller.IsConnected;
		}

		private void Cmd_SaveProject_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Controller controller = _mainWindow.Controller;
			Folder folder = __viewFolders.SelectedValue as Folder;
			if (folder != null)
			{
				// The warning appears only if the open project contains an encrypted program type.
				// Its default button is OK.
				if (_mainWindow.Project.Programs.FirstOrDefault(p => p.Type.IsEncrypted()) != null &&
					MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Jalvador.MotionPerfect.LocalResources.StringTable.TitleEncryptedContent,
					Jalvador.MotionPerfect.LocalResources.StringTable.StrThereAreEncryptedProgramsOnTheController,
					TaskDialogButton.OKCancel, TaskDialogResult.OK) != TaskDialogResult.OK)
				{
					return;
				}
				NameDialog dlg = new NameDialog(Jalvador.MotionPerfect.LocalResources.StringTable.StrEnterANameForTheProjectANewFolderWillBeCreated,
					(obj, name) =>
					{
						name = name == null ? string.Empty : name.Trim();
						if (name.Length == 0)
						{
							return Jalvador.MotionPerfect.LocalResources.StringTable.ErrEmptyName;
						}
						// A new project folder may not share a name with a file in the target
						// folder. At the root, it may not be called MC_FILES in any case, because
						// that name is kept for the dedicated folder.
						if (folder.Files != null && folder.Files.Any(f => SameNames(f.Name, name)))
						{
							return Jalvador.MotionPerfect.LocalResources.StringTable.StrAFileWithSuchNameAlreadyExists;
						}
						if (folder.Parent == null && "MC_FILES".Equals(name, StringComparison.InvariantCultureIgnoreCase))
						{
							return Jalvador.MotionPerfect.LocalResources.StringTable.StrDedicatedFolderName;
						}
						return null;
					});
				dlg.Title = Jalvador.MotionPerfect.LocalResources.StringTable.TitleSaveProject;
				dlg.Icon = Icon;
				dlg.Owner = this;
				dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				// The proposed name is the project's file name without its extension.
				dlg.ItemName = Path.GetFileNameWithoutExtension(_mainWindow.Project.FileName);
				if (dlg.ShowDialog() == true)
				{
					Folder existing = null;
					string folderName = dlg.ItemName.Trim().ToUpper();
					if (folder.Folders != null)
					{
						// If a folder with this name already exists, the user must agree to reuse
						// it. Answering anything but Yes ends the command.
						existing = folder.Folders.FirstOrDefault(f => SameNames(f.Name, folderName));
						if (existing != null)
						{
							if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, Jalvador.MotionPerfect.LocalResources.StringTable.TitleFolderExists,
								Jalvador.MotionPerfect.LocalResources.StringTable.StrAFolderWithSuchNameAlreadyExists,
								TaskDialogButton.YesNo, TaskDialogResult.No) != TaskDialogResult.Yes)
							{
								return;
							}
						}
					}
					try
					{
						using (new Controller.mcLocker(controller))
						{
							controller.mcChDir(folder.GetAbsolutePath());
							// mcSaveProject creates or fills the named subfolder of the folder
							// selected just before.
							controller.mcSaveProject(folderName);
						}

						if (existing == null)
						{
							// The model only gains a new node when no matching one exists; an
							// existing node is reused.
							existing = folder.AddFolder(folderName);
						}
						// Marking the folder as unsynchronized makes ExpandFolderTreeTo read it
						// again, so the contents the save just wrote show up.
						existing.IsSynchronized = false;
						ExpandFolderTreeTo(existing.GetAbsolutePath());
					}
					catch (Exception ex)
					{
						ControllerError = true;
						Logger.LogMessage(LogMessageType.Error, ex.Message);
						MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Jalvador.MotionPerfect.LocalResources.StringTable.StrError, ex.Message);
					}
				}
			}
			e.Handled = true;
		}
		#endregion


		#region Constructors
		public MemoryCardManagerWindow(MainWindow mw)
		{
			_mainWindow = mw;
			// DataContext is set before InitializeComponent, so bindings to this window, such as
			// ControllerError, resolve as soon as the XAML loads.
			DataContext = this;
			InitializeComponent();
			// The root node has no parent. GetAbsolutePath relies on that, returning the root path
			// for it, and IsDedicatedFolder relies on it to find first-level folders.
			_rootFolder = new Folder("\\", null);
			__viewFolders.ItemsSource = new List<Folder> { _rootFolder };
			ReadFolder(_rootFolder);
			// The root's tree container exists only after layout, so expanding and selecting it is
			// posted to the dispatcher instead of being done here.
			Dispatcher.BeginInvoke(new Action(() =>
				{
					TreeViewItem tvi = (TreeViewItem)__viewFolders.ItemContainerGenerator.ContainerFromItem(_rootFolder);
					tvi.IsExpanded = true;
					tvi.IsSelected = true;
				}));
		}
		#endregion


		#region Public properties
		/// <summary>
		/// Raises PropertyChanged only on a real change. In this window it is only ever set to
		/// true, once any controller call has failed.
		/// </summary>
		internal bool ControllerError
		{
			get { return _controllerError; }
			private set
			{
				if (value != _controllerError)
				{
					_controllerError = value;
					NotifyPropertyChanged("ControllerError");
				}
			}
		}
		#endregion


		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion


		#region File & Folder classes
		/// <summary>
		/// One entry from a card directory listing, filled by ReadFolder from the parsed size and
		/// timestamp.
		/// </summary>
		public class File
		{
			public string Name { get; set; }
			public int Size { get; set; }
			public DateTime Time { get; set; }
		}

		/// <summary>
		/// Flags saying which part of a folder ReadFolder should clear and reload; All covers both.
		/// </summary>
		[Flags]
		private enum FolderUpdate
		{
			Folders = 1,
			Files = 2,
			All = Folders | Files
		}

		/// <summary>
		/// Model node for one card directory. Its Folders and Files collections stay null until the
		/// first child is added. Callers check for null, and IsEmpty treats null as empty.
		/// </summary>
		public class Folder : INotifyPropertyChanged
		{
			private bool _isCurrent = false;
			private ObservableCollection<Folder> _folders;
			private ObservableCollection<File> _files;

			public string Name { get; private set; }
			public bool IsSynchronized { get; set; }
			public Folder Parent { get; private set; }
			/// <summary>
			/// True only for a folder named MC_FILES, in any case, whose parent is the root.
			/// </summary>
			public bool IsDedicatedFolder { get { return Parent != null && Parent.Parent == null && 
				"MC_FILES".Equals(Name, StringComparison.InvariantCultureIgnoreCase); } }
			/// <summary>
			/// Set by ExpandFolderTreeTo on the folder the walk ends at. Nothing in this window
			/// sets it back to false.
			/// </summary>
			public bool IsCurrent
			{
				get { return _isCurrent; }
				set
				{
					if (value != _isCurrent)
					{
						_isCurrent = value;
						NotifyPropertyChanged("IsCurrent");
					}
				}
			}
			public ObservableCollection<Folder> Folders
			{
				get { return _folders; }
				private set
				{
					if (value != _folders)
					{
						_folders = value;
						NotifyPropertyChanged("Folders");
					}
				}
			}
			public ObservableCollection<File> Files
			{
				get { return _files; }
				private set
				{
					if (value != _files)
					{
						_files = value;
						NotifyPropertyChanged("Files");
					}
				}
			}
			public Folder(string name, Folder parent)
			{
				Name = name;
				Parent = parent;
			}

			public bool IsEmpty
			{
				get { return (_folders == null || _folders.Count == 0) && (Files == null || Files.Count == 0); }
			}

			/// <summary>
			/// Builds the path from this node up to just below the root, putting a double-backslash
			/// separator before each name. For example, B under A under the root gives \\A\\B.
			/// ExpandFolderTreeTo splits paths on this same separator.
			/// </summary>
			public string GetAbsolutePath()
			{
				if (Parent == null)
					return @"\\";
				StringBuilder buf = new StringBuilder(256);
				for (Folder f = this; f != null && f.Parent != null; f = f.Parent)
				{
					buf.Insert(0, f.Name);
					buf.Insert(0, @"\\");
				}
				return buf.ToString();
			}

			/// <summary>
			/// Leaves Name and Parent null, so a node built this way counts as a root.
			/// </summary>
			public Folder()
			{
			}

			#region INotifyPropertyChanged Members
			public event PropertyChangedEventHandler PropertyChanged;
			protected void NotifyPropertyChanged(string propertyName)
			{
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
			#endregion

			/// <summary>
			/// Creates the child with this folder as its parent and creates the collection on first
			/// use. It does not check for duplicate names.
			/// </summary>
			public Folder AddFolder(string name)
			{
				Folder folder = new Folder(name, this);
				if (Folders == null)
					Folders = new ObservableCollection<Folder>();
				Folders.Add(folder);
				return folder;
			}

			/// <summary>
			/// Removes only from the model. DeleteFolderInternal calls it after the controller has
			/// removed the directory.
			/// </summary>
			public void RemoveFolder(Folder f)
			{
				Folders.Remove(f);
			}

			public void AddFile(File file)
			{
				if (Files == null)
					Files = new ObservableCollection<File>();
				Files.Add(file);
			}
		}

		#endregion

		/// <summary>
		/// Makes the directory on the controller first, then adds it to the model only if that
		/// worked. On failure it reports the error and returns null.
		/// </summary>
		private Folder CreateSubFolder(Folder parent, string newFolder)
		{
			Controller controller = _mainWindow.Controller;
			try
			{
				string path = parent.GetAbsolutePath();
				using (new Controller.mcLocker(controller))
				{
					controller.mcChDir(path);
					controller.mcMkDir(newFolder);
				}
				return parent.AddFolder(newFolder);
			}
			catch (Exception ex)
			{
				ControllerError = true;
				Logger.LogMessage(LogMessageType.Error, ex.Message);
				MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Jalvador.MotionPerfect.LocalResources.StringTable.StrError, ex.Message);
				return null;
			}
		}

		private void DeleteFolder(Folder folder)
		{
			try
			{
				DeleteFolderInternal(folder);
			}
			catch (Exception ex)
			{
				ControllerError = true;
				Logger.LogMessage(LogMessageType.Error, ex.Message);
				MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Jalvador.MotionPerfect.LocalResources.StringTable.StrError, ex.Message);
			}
		}

		/// <summary>
		/// Works depth-first: subfolders, then files, then the folder itself. Each loop takes index
		/// 0 because every step removes that entry from its collection. An exception stops the
		/// whole walk, and anything already deleted stays deleted. For the root, which has no
		/// parent, only its contents are removed.
		/// </summary>
		private void DeleteFolderInternal(Folder folder)
		{
			Controller controller = _mainWindow.Controller;
			using (new Controller.mcLocker(controller))
			{
				if (folder.Folders != null)
				{
					while (folder.Folders.Count > 0)
					{
						DeleteFolderInternal(folder.Folders[0]);
					}
				}
				if (folder.Files != null)
				{
					string path = folder.GetAbsolutePath();
					controller.mcChDir(path);
					while (folder.Files.Count > 0)
					{
						File file = folder.Files[0];
						controller.mcRmFile(file.Name);
						folder.Files.Remove(file);
					}
				}
				if (folder.Parent != null)
				{
					string path = folder.Parent.GetAbsolutePath();
					// mcRmDir takes a name relative to the current directory, so the parent
					// becomes current first.
					controller.mcChDir(path);
					controller.mcRmDir(folder.Name);
					folder.Parent.RemoveFolder(folder);
				}
			}
		}

		private void ReadFolder(Folder folder)
		{
			ReadFolder(folder, FolderUpdate.All);
		}

		private void ReadFolder(Folder folder, FolderUpdate update)
		{
			// Only the requested parts are cleared before reloading. Clearing Folders throws away
			// the child nodes along with any contents already loaded into them.
			if ((update & FolderUpdate.Folders) != 0 && folder.Folders != null)
				folder.Folders.Clear();
			if ((update & FolderUpdate.Files) != 0 && folder.Files != null)
				folder.Files.Clear();
			Controller controller = _mainWindow.Controller;
			try
			{
				string path = folder.GetAbsolutePath();
				string response;
				using (new Controller.mcLocker(controller))
				{
					controller.mcChDir(path);
					response = controller.mcDir();
				}
				for (Match match = s_regexItem.Match(response); match.Success; match = match.NextMatch())
				{
					string name = match.Groups[4].Value;
					// "<DIR>" is compared ignoring case. The "." and ".." entries are skipped, so
					// the model holds only real subfolders.
					if (string.Compare(match.Groups[2].Value, "<DIR>", true) == 0)
					{
						if ((update & FolderUpdate.Folders) != 0 && name != "." && name != "..")
						{
							folder.AddFolder(name);
						}
					}
					else if ((update & FolderUpdate.Files) != 0)
					{
						File file = new File();
						file.Name = name;
						// The size and timestamp are parsed strictly. A bad value jumps to the
						// catch and stops reading, leaving the folder only partly filled.
						file.Size = int.Parse(match.Groups[2].Value);
						file.Time = DateTime.ParseExact(match.Groups[1].Value, "d/MMM/yyyy H:m", _enUS, DateTimeStyles.AllowLeadingWhite);
						folder.AddFile(file);
					}
				}
				// A folder counts as synchronized only after a full read, not after a files-only
				// refresh.
				if (update == FolderUpdate.All)
				{
					folder.IsSynchronized = true;
				}
			}
			catch (Exception ex)
			{
				ControllerError = true;
				Logger.LogMessage(LogMessageType.Error, ex.Message);
				MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Jalvador.MotionPerfect.LocalResources.StringTable.StrError, ex.Message);
			}
		}

		/// <summary>
		/// Reads the expanded folder if needed, and also each of its direct subfolders. That way
		/// their own children are already known before the user expands them.
		/// </summary>
		private void FolderTreeViewItem_Expanded(object sender, RoutedEventArgs e)
		{
			if (sender is FrameworkElement)
			{
				Folder folder = (sender as FrameworkElement).DataContext as Folder;
				if (folder != null && !folder.IsSynchronized)
				{
					ReadFolder(folder);
				}
				if (folder.Folders != null)
				{
					foreach (Folder subfolder in folder.Folders)
					{
						if (!subfolder.IsSynchronized)
						{
							ReadFolder(subfolder);
						}
					}
				}
			}
		}

		/// <summary>
		/// Splitting \\A\\B on the double backslash gives "", "A", "B", so the walk starts at index
		/// 1 among the root's children. Names must match exactly here, unlike SameNames. The last
		/// folder on the path is marked IsCurrent but not expanded. The walk stops quietly if a
		/// name or a tree container cannot be found.
		/// </summary>
		private void ExpandFolderTreeTo(string path)
		{
			string[] pathElements = path.Split(new [] { @"\\" }, StringSplitOptions.None);
			ItemsControl startingPoint = (TreeViewItem)__viewFolders.ItemContainerGenerator.ContainerFromIndex(0);
			TreeViewItem item = null;
			IEnumerable<Folder> children = _rootFolder.Folders;
			for (int i = 1; i < pathElements.Length; ++i)
			{
				Folder folder = children.FirstOrDefault(fl => fl.Name == pathElements[i]);
				if (folder == null)
				{
					return;
				}
				if (!folder.IsSynchronized)
				{
					ReadFolder(folder);
				}
				if (i == pathElements.Length - 1)
				{
					folder.IsCurrent = true;
					return;
				}
				else
				{
					// The child container comes from the generator of the item reached so far.
					// That only works while each parent along the path is expanded.
					ItemContainerGenerator parent = startingPoint.ItemContainerGenerator;
					item = (TreeViewItem)parent.ContainerFromItem(folder);
					if (item == null)
					{
						return;
					}
					if (!item.IsExpanded)
					{
						item.IsExpanded = true;
					}
					startingPoint = item;
					children = folder.Folders;
				}
			}
		}

		/// <summary>
		/// The timestamps in the listing are parsed with en-US month abbreviations, whatever the
		/// user's culture is.
		/// </summary>
		private CultureInfo _enUS = new CultureInfo("en-US");

		/// <summary>
		/// Card names are compared ignoring case, using invariant culture rules.
		/// </summary>
		private static bool SameNames(string name1, string name2)
		{
			return string.Compare(name1, name2, true, CultureInfo.InvariantCulture) == 0;
		}
	}
}
