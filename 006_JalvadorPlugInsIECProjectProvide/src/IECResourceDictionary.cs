/*
 * Defines the routed commands for an IEC project tree in a WPF host and a per-thread
 * ResourceDictionary that loads its markup and hands out keyed menu items, a toolbar button, tree
 * item styles and a command binding collection. Every handler first works out which project or
 * item it acts on. It reads the sender's DataContext through ItemFromEventSender or SafeDataCast,
 * and a few handlers also try the command parameter. CanExecute handlers gate on the item's
 * loaded, editable, protected, locked and running state, and Execute handlers show dialogs through
 * the main window before calling into the item. The static CreateItem and SelectItem let other
 * code create or pick a project item of given descriptors, and TreeViewItemLoadedHandler attaches
 * the keyed bindings to tree items as they load.
 */
namespace Jalvador.PlugIns.IECProjectProvider
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media.Imaging;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Text;
	using System.Windows.Controls;
	using System.Windows.Interop;

    using Sid.Windows.Controls;

	using Jalvador.CommunicationsLibrary;
	using Jalvador.PlugIns.IECProjectProvider.Controls;
	using Jalvador.PlugIns.IECProjectProvider.IEC61331;
	using Jalvador.PlugIns.IECProjectProvider.Windows;
	using Jalvador.SharedLibrary;
	using Button = System.Windows.Controls.Button;
	using Window = System.Windows.Window;

    public partial class IECResourceDictionary : ResourceDictionary
	{
        /// <summary>
        /// One help launcher shared by every thread, unlike _instance below; Cmd_IECHelp_Execute
        /// sends all help requests through it.
        /// </summary>
        public static IECHelp IECHelp = new IECHelp();

        /// <summary>
        /// Each command takes its display text from the localizable resources, its name, and this
        /// class as owner type, so the handlers below are matched to commands by these static
        /// objects.
        /// </summary>
        public static readonly RoutedUICommand Cmd_IECHelp = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_IECHelp, "Cmd_IECHelp", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_AddProgram = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_AddNewProgram, "Cmd_AddProgram", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_DeleteProgram = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_Delete, "Cmd_DeleteProgram", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_ProjectSettings = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_ProjectSettings, "Cmd_ProjectSettings", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_RemoveProject = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_RemoveProject, "Cmd_RemoveProject", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_OpenProgram = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_Edit, "Cmd_OpenProgram", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_ImportProgram = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_ImportProgram, "Cmd_ImportProgram", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_ExportProgram = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_ExportProgram, "Cmd_ExportProgram", typeof(IECResourceDictionary));
        public static readonly RoutedUICommand Cmd_Properties = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_Properties, "Cmd_Properties", typeof(IECResourceDictionary));
        public static readonly RoutedUICommand Cmd_RenameProgram = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_Rename, "Cmd_RenameProgram", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_OpenVariables = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_OpenVariables, "Cmd_OpenVariables", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_OpenTypesEditor = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_OpenTypesEditor, "Cmd_OpenTypesEditor", typeof(IECResourceDictionary));
        public static readonly RoutedUICommand Cmd_AddSpy = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_AddSpyList, "Cmd_AddSpy", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_Build = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_Build, "Cmd_Build", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_Start = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_Debug_Run, "Cmd_Start", typeof(IECResourceDictionary));
        public static readonly RoutedUICommand Cmd_RunOnProcess = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_RunOnProcess, "Cmd_RunOnProcess", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_SetAUTORUN = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_SetAUTORUN, "Cmd_SetAUTORUN", typeof(IECResourceDictionary));
		public static readonly RoutedUICommand Cmd_Stop = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_Debug_Stop, "Cmd_Stop", typeof(IECResourceDictionary));
		public static RoutedUICommand Cmd_ExecutableInfo = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_ExecutableInfo, "Cmd_ExecutableInfo", typeof(IECResourceDictionary));
		/// <summary>
		/// This command's display text is a fixed string rather than a localizable resource.
		/// </summary>
		public static RoutedUICommand Cmd_ExportBlocks = new RoutedUICommand("Export blocks", "Cmd_ExportBlocks", typeof(IECResourceDictionary));

        /// <summary>
        /// Each thread gets its own dictionary, because WPF elements belong to the thread that
        /// created them. A field initializer would run only once, so creation is left to the null
        /// check in Instance.
        /// </summary>
        [ThreadStatic]
        private static IECResourceDictionary _instance;

        /// <summary>
        /// Runs once before the type is first used. It registers help for every Window class-wide,
        /// so help works in any window even where the IECCommandBindings collection was never
        /// attached.
        /// </summary>
        static IECResourceDictionary()
        {
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_IECHelp, Cmd_IECHelp_Execute, Cmd_IECHelp_CanExecute));
        }

        /// <summary>
        /// InitializeComponent loads the markup half of this partial class. The keyed resources
        /// read below ("miIECHelp", "IECTreeViewItemStyle", "IECCommandBindings" and the others)
        /// must be defined there, or the getters return null.
        /// </summary>
        private IECResourceDictionary()
        {
            InitializeComponent();
        }
		
        /// <summary>
        /// Lazily creates the dictionary on first access from a thread. No lock is needed because
        /// the backing field is ThreadStatic, so each thread sees only its own copy.
        /// </summary>
        public static IECResourceDictionary Instance
        {
			get
			{
                if (_instance == null)
                {
                    _instance = new IECResourceDictionary();
                }
                return _instance;
            }
        }
		
		/// <summary>
		/// Like the getters below, this indexes the dictionary by key and casts with "as", so it
		/// returns null when the key is missing or the resource is of another type.
		/// </summary>
		public static MenuItem GetIECHelpMenuItem()
		{
			return Instance["miIECHelp"] as MenuItem;
		}
		
		public static System.Windows.Controls.MenuItem GetIECCommandsHelpMenuItem()
		{
			return Instance["miIECCommandsHelp"] as MenuItem;
		}
		
		public static System.Windows.Controls.MenuItem GetJalvadorFunctionBlocksHelpMenuItem()
		{
			return Instance["miJalvadorFunctionBlocksHelp"] as MenuItem;
		}
		
		public static System.Windows.Controls.Button GetIECHelpToolBarButton()
		{
			return Instance["ButtonIecHelp"] as Button;
		}

		/// <summary>
		/// Style for project tree items. GetLibraryTreeViewItemStyle below returns the one for
		/// library items; both are null if the key or type does not match.
		/// </summary>
		public static Style GetProgramTreeViewItemStyle()
		{
			return Instance["IECTreeViewItemStyle"] as Style;
		}
		
		public static System.Windows.Style GetLibraryTreeViewItemStyle()
		{
			return Instance["IECLibTreeViewItemStyle"] as Style;
		}
		
		/// <summary>
		/// Resolves the project a command acts on, trying three sources in order. First, a
		/// DataContext that is an IECProject is returned as is. Next, an IProjectItemRemoteState
		/// DataContext is mapped through IECControllerItemFactory. Last, an IECItem DataContext
		/// yields its owning IECProject. A sender that is not a FrameworkElement, including a null
		/// command parameter, yields null.
		/// </summary>
		private IECProject ItemFromEventSender(object sender)
		{
			IECProject item = SafeDataCast<IECProject>.From(sender);
			
			if (item != null)
			{
				return item;
			}

			// Reached only when the DataContext is not an IECProject, for example a remote state
			// shown in the tree.
			FrameworkElement element = sender as FrameworkElement;
			if (element != null)
			{
				IProjectItemRemoteState state = element.DataContext as IProjectItemRemoteState;
				if (state != null)
				{
					return IECControllerItemFactory.ItemFromRemoteState(state);
				}
			}

			// Program-level items such as programs resolve to their parent project, so
			// project-wide checks also apply to commands raised on them.
			IECItem iecItem = SafeDataCast<IECItem>.From(sender);
			if (iecItem != null)
			{
				return iecItem.IECProject;
			}
			return null;
		}

		/// <summary>
		/// True only when a project resolves, it is not running, and it is not protected; the add,
		/// delete and rename commands share this gate.
		/// </summary>
		private bool CommonItemCheck(object sender)
		{
			IECProject item = ItemFromEventSender(sender);
			return ((item != null) && !CommonIsDebugCheck(item) && !item.IsProtected);
		}
		
		/// <summary>
		/// False for a null project or one that is not an IRunnableItem; otherwise the project's
		/// IsRunning value.
		/// </summary>
		private bool CommonIsDebugCheck(IECProject item)
		{
			if (item == null)
			{
				return false;
			}
			IRunnableItem runnable = item as IRunnableItem;
			if (runnable == null)
			{
				return false;
			}
			return runnable.IsRunning;
		}

        /// <summary>
        /// Suggests a free name built from preferredDescriptor.ItemType, then lets the user confirm
        /// name, storage and descriptor. For example, with ItemType "Task" and items "Task" and
        /// "Task1" already present, the suggestion is "Task2". Returns null on cancel or when no
        /// descriptor is chosen. Any exception, including one from a null preferredDescriptor, is
        /// logged and shown in an error box, and null is returned.
        /// </summary>
        public static IProjectItem CreateItem(IMainWindow mw, List<IProjectItemDescriptor> possibleDescriptors, ProgramStorage_t? storage, bool canChangeStorage, string title, IProjectItemDescriptor preferredDescriptor)
        {
            try
            {
                int index = 1;
                string name = preferredDescriptor.ItemType;
                string original = name;
                while (mw.Project.HasItem(original))
                {
                    // The bare type name is tried first, then suffixes from 1 upward, because
                    // index is post-incremented.
                    original = name + (index++);
                }
                IItemDescriptorBase selected = preferredDescriptor;
                // The dialog can change the name, the storage and the selected descriptor through
                // the ref arguments; canChangeStorage tells it whether storage may be edited.
                if (mw.SelectNewItemUI(title, ref original, possibleDescriptors.OfType<IItemDescriptorBase>(), ref storage, canChangeStorage, ref selected))
                {
                    if (selected != null)
                    {
                        // The item is created with the name and storage as they stand after the
                        // dialog, not the initial suggestion.
                        IProjectItem newItem = mw.Project.CreateAndAddItem(original, selected as IProjectItemDescriptor, storage);

                        if (newItem != null)
                        {
                            // Only items created here get the user-added notification; a null
                            // result is passed back as is.
                            newItem.OnAddedByUser();
                        }

                        return newItem;
                    }
                }

                return null;
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogMessageType.Error, exception.Message);
                MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(mw as DependencyObject), Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleError, exception.Message);

                return null;
            }
        }

        /// <summary>
        /// Lists the current project items whose descriptor is in possibleDescriptors, filtered by
        /// storage when one is given, in a single-selection dialog. The returned item is the first
        /// selected element, or null on cancel. An empty list is rejected with the same
        /// ArgumentNullException as a null list.
        /// </summary>
        public static IProjectItem SelectItem(IMainWindow mw, List<IProjectItemDescriptor> possibleDescriptors, ProgramStorage_t? storage, bool canChangeStorage, bool allowCreateNew, string title, string topNote, string newButtonText, string newButtonTooltip, Uri newButtonImage, IProjectItemDescriptor preferredDescriptor)
        {
            if ((possibleDescriptors == null) || (possibleDescriptors.Count == 0))
            {
                throw new ArgumentNullException("possibleDescriptors");
            }

            ObservableCollection<SelectExistingItemWnd.Item> iecItems = new ObservableCollection<SelectExistingItemWnd.Item>();

            foreach (IProjectItem item in mw.Project.Items)
            {
                if (possibleDescriptors.Contains(item.Descriptor))
                {
                    // A null storage disables filtering; with a value, items stored elsewhere are
                    // left out entirely rather than shown disabled.
                    if (storage.HasValue && (storage != item.Storage))
                    {
                        continue;
                    }

                    SelectExistingItemWnd.Item theItem = new SelectExistingItemWnd.Item();
                    theItem.Name = item.DisplayName;
                    theItem.Image = new BitmapImage(item.Descriptor.IconUri);
                    theItem.Element = item;
                    theItem.IsEnabled = true;

                    // Protected projects and tasks whose content is not loaded stay visible but
                    // cannot be picked.
                    if (item is IECProject && (item as IECProject).IsProtected)
                        theItem.IsEnabled = false;

                    if (item is IECTask && !(item as IECTask).IsContentLoaded)
                        theItem.IsEnabled = false;

                    iecItems.Add(theItem);
                }
            }

            // We add a message for the user.
            TextBlock tb = new TextBlock();
            tb.Text = topNote;
            tb.TextWrapping = TextWrapping.WrapWithOverflow;

            // The TextBlock carrying topNote is handed to the window for display along with the
            // list.
            SelectExistingItemWnd wnd = new SelectExistingItemWnd(iecItems, SelectionMode.Single, tb);
            wnd.Width = 400;
            wnd.Title = title;

            // The new-item button runs CreateItem with newButtonText as the dialog title. On
            // success it appends the item, selects it and sets DialogResult to true, which closes
            // a modally shown WPF window. The new item then becomes the result, as if the user had
            // picked it.
            if (allowCreateNew)
            {
                wnd.EnableNewButton(new BitmapImage(newButtonImage), newButtonText, newButtonTooltip,
                    () =>
                        {
                            IProjectItem newItem = CreateItem(mw, possibleDescriptors, storage, canChangeStorage, newButtonText, preferredDescriptor);
                            if (newItem != null)
                            {
                                SelectExistingItemWnd.Item aProgram = new SelectExistingItemWnd.Item();
                                aProgram.Name = newItem.DisplayName;
                                aProgram.Image = new BitmapImage(newItem.Descriptor.IconUri);
                                aProgram.Element = newItem;
                                aProgram.IsEnabled = true;
                                iecItems.Add(aProgram);
                                wnd.List.SelectedItem = aProgram;
                                wnd.DialogResult = true;
                            }
                        }
                );
            }

            // ShowChildDialog returns a nullable result, and null counts as cancel; an empty
            // selection also yields null.
            if ((mw.ShowChildDialog(wnd) ?? false) && (wnd.Selected != null) && wnd.Selected.Count() > 0)
            {
                return (wnd.Selected.First().Element as IProjectItem);
            }
            return null;
        }
        
        /// <summary>
        /// Returns the sender's DataContext typed as T, or null when the sender is not a
        /// FrameworkElement or the DataContext is null or of another type. Unlike
        /// ItemFromEventSender, it does no mapping to the owning project.
        /// </summary>
        private class SafeDataCast<T> where T : class
        {
			public static T From(object o)
			{
				FrameworkElement fe = o as FrameworkElement;
				if (fe == null)
				{
					return null;
				}
				if (fe.DataContext is T)
				{
					return (fe.DataContext as T);
				}
				return null;
			}
        }

		/// <summary>
		/// Help is always available, regardless of sender or project state.
		/// </summary>
		private static void Cmd_IECHelp_CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			args.CanExecute = true;
		}

		/// <summary>
		/// With no parameter, general help opens with an empty string. Otherwise the parameter is
		/// taken as a help file name, and a non-string parameter reaches LaunchGeneralHelpFile as
		/// null.
		/// </summary>
		private static void Cmd_IECHelp_Execute(object sender, ExecutedRoutedEventArgs args)
		{
			if (args.Parameter == null)
            {
                IECHelp.LaunchGeneralHelp(string.Empty);
                return;
			}
            IECHelp.LaunchGeneralHelpFile(args.Parameter as string);
		}

        #region "Common File/Task/DB Commands"
        /// <summary>
        /// Adding a program requires a resolved project that is neither running nor protected.
        /// </summary>
        private void Cmd_AddProgram_CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			args.CanExecute = CommonItemCheck(sender);
		}

		/// <summary>
		/// A program is added only if the dialog returns true and ValidateProgramName passes; a
		/// failed validation ends the command silently. Exceptions from the dialog or from
		/// AddNewProgram are shown in an error box but not logged.
		/// </summary>
		private void Cmd_AddProgram_Execute(object sender, ExecutedRoutedEventArgs args)
		{
			IECProject item = ItemFromEventSender(sender);
			if (item == null)
			{
				return;
			}
			try
			{
				AddNewProgramWindow wnd = new AddNewProgramWindow(item);
				if (item.MainWindow.ShowChildDialog(wnd) ?? false)
				{
					if (wnd.ValidateProgramName())
					{
						item.AddNewProgram(wnd.ProgramName, wnd.ProgramDesc, wnd.ProgramLanguage, wnd.K5ExecStyle, null, wnd.OpenVariablesEditor);
					}
				}
			}
			catch (Exception exception)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow((sender as DependencyObject)), Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleError, exception.Message);
                return;
			}
		}

		private void Cmd_DeleteProgram_CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			args.CanExecute = CommonItemCheck(sender);
		}

        /// <summary>
        /// Needs the sender's DataContext to be an IECItem itself; a remote-state node does not
        /// resolve here. The confirmation defaults to No, and any answer other than Yes, including
        /// closing the dialog, cancels. Removal errors are only logged, so the user sees no
        /// message.
        /// </summary>
        private void Cmd_DeleteProgram_Execute(object sender, ExecutedRoutedEventArgs args)
		{
			IECItem item = SafeDataCast<IECItem>.From(sender);
			
			if (item == null)
			{
				return;
			}
			TaskDialog dialog = new TaskDialog();
			dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
			dialog.TaskDialogWindow.ShowInTaskbar = false;
			dialog.Header = Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleDeleteProgram;
			MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Information);
			dialog.Detail = null;
			// The native handle of the sender's window makes the task dialog modal to that window.
			dialog.ParentWindowHandle = new WindowInteropHelper(Window.GetWindow(sender as DependencyObject)).Handle;
			dialog.TaskDialogButton = TaskDialogButton.YesNo;
			dialog.DefaultResult = TaskDialogResult.No;
			DeleteProgramAction deleteAction = new DeleteProgramAction(dialog.TaskDialogWindow, item.DisplayName);
            deleteAction.AllowLocalFilesCheckbox = false; // Local Files will not be changed since we are dealing with RTS files.
            dialog.Content = deleteAction;
			
			if (dialog.Show() != Sid.Windows.Controls.TaskDialogResult.Yes)
			{
				return;
			}

			try
			{
                item.RemoveFromProject();
			}
			catch (Exception exception)
			{
				Logger.LogMessage(LogMessageType.Error, exception.Message);
			}
		}

		/// <summary>
		/// Project settings need a resolved project whose content is loaded and which is editable;
		/// protection and running state are not checked here.
		/// </summary>
		private void Cmd_ProjectSettings_CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			args.CanExecute = false;
			IECProject item = ItemFromEventSender(sender);
			if (((item != null) && item.IsContentLoaded) && item.IsEditable)
			{
				args.CanExecute = true;
			}
		}

		/// <summary>
		/// Repeats the CanExecute conditions, so a direct call on an unloaded or read-only project
		/// does nothing.
		/// </summary>
		private void Cmd_ProjectSettings_Execute(object sender, ExecutedRoutedEventArgs args)
		{
			IECProject item = ItemFromEventSender(sender);
            if ((item != null) && item.IsContentLoaded && item.IsEditable)
            {
                item.MainWindow.ShowChildDialog(new IECProjectSettings(item));
            }
		}

		/// <summary>
		/// Removing a project is allowed whenever a project resolves, even if it is running or
		/// protected.
		/// </summary>
		private void Cmd_RemoveProject_CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			args.CanExecute = ItemFromEventSender(sender) != null;
		}

		/// <summary>
		/// Uses the same confirmation layout as program deletion, but leaves the local-files
		/// checkbox in its default state. Its unanswered (null) value is treated as "keep local
		/// files".
		/// </summary>
		private void Cmd_RemoveProject_Execute(object sender, ExecutedRoutedEventArgs args)
		{
			IECProject item = ItemFromEventSender(sender);
			if (item == null)
			{
				return;
			}
			
            TaskDialog dialog = new TaskDialog();
			dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
			dialog.TaskDialogWindow.ShowInTaskbar = false;
			dialog.Header = Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleDeleteProject;
			MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Information);
			dialog.Detail = null;
			dialog.ParentWindowHandle = new WindowInteropHelper(Window.GetWindow(sender as DependencyObject)).Handle;
			dialog.TaskDialogButton = TaskDialogButton.YesNo;
			dialog.DefaultResult = TaskDialogResult.No;
			DeleteProgramAction deleteAction = new DeleteProgramAction(dialog.TaskDialogWindow, item.DisplayName);
			dialog.Content = deleteAction;
			
            if (dialog.Show() != Sid.Windows.Controls.TaskDialogResult.Yes)
            {
                return;
            }

            try
            {
                // A project not attached to a parent project is left untouched, with no message.
                if (item.Project != null)
                {
                    item.Project.RemoveItem(item, deleteAction.RemoveLocalFiles ?? false);
                }
            }
            catch (ApplicationException exception)
            {
                Logger.LogMessage(LogMessageType.Error, exception.Message);
            }
            // If blocks are in use in currently open programs then closing them errors; ignore.
            catch (Exception)
            {
            }
        }

		/// <summary>
		/// The command is enabled for any sender whose DataContext is not a ProjectItemProgram,
		/// including none at all; only a protected program disables it.
		/// </summary>
		private void Cmd_OpenProgram_CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			ProjectItemProgram item = SafeDataCast<ProjectItemProgram>.From(sender);
			if (item == null)
			{
				args.CanExecute = true;
				return;
			}
			args.CanExecute = !item.IsProtected;
		}

		/// <summary>
		/// Opens the item through the shared IECNavigator, and navigation errors are shown over the
		/// item's main window. The args parameter is never read, which lets MouseDoubleClickHandler
		/// pass null.
		/// </summary>
		private void Cmd_OpenProgram_Execute(object sender, ExecutedRoutedEventArgs args)
		{
			IECItem item = SafeDataCast<IECItem>.From(sender);
            
            if (item == null)
			{
				return;
			}
            try
            {
                Singleton<IECNavigator>.Instance.NavigateTo(item);
            }
			catch (Exception exception)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Error, item.MainWindow.Window, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleError, exception.Message);
			}
		}

		/// <summary>
		/// Import needs an editable, unprotected, loaded project as the DataContext itself;
		/// ItemFromEventSender's fallbacks are not used.
		/// </summary>
		private void Cmd_ImportProgram_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IECProject item = SafeDataCast<IECProject>.From(sender);
			e.CanExecute = ((item != null) && item.IsEditable) && (!item.IsProtected && item.IsContentLoaded);
		}

		/// <summary>
		/// Builds an open-file filter with one "FriendlyName|*ext|" pair per extension of each
		/// sub-item descriptor, then a final entry combining all extensions. For descriptors ST
		/// with ".st" and LD with ".ld", the filter is
		/// "ST|*.st|LD|*.ld|{StrAllSupported}|*.st;*.ld".
		/// </summary>
		private void Cmd_ImportProgram_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IECProject item = SafeDataCast<IECProject>.From(sender);
			if ((item == null) || !item.IsEditable)
			{
				return;
			}
			if (item.Descriptor.SubItemDescriptors == null)
			{
				return;
			}

            StringBuilder builder = new StringBuilder();
			StringBuilder allExtensions = new StringBuilder();
			
            foreach (IItemDescriptorBase descriptor in item.Descriptor.SubItemDescriptors)
			{
				if (descriptor.FileExtensions != null)
				{
					foreach (string str in descriptor.FileExtensions)
					{
						builder.Append(string.Format("{0}|*{1}|", descriptor.FriendlyName, str));
						allExtensions.Append(string.Format("*{0};", str));
					}
				}
			}


            string allSupported = string.Format("{0}|{1}", Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.StrAllSupported, allExtensions.ToString());
            // Trim drops the trailing semicolon left by the last "*ext;" entry, so the last
            // pattern is not followed by an empty one.
            allSupported = allSupported.Trim(new char[] { ';' });
			builder.Append(allSupported);
			FileOpenDialog dialog = new FileOpenDialog("Export");
			dialog.Title = Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleImportProgram;
			dialog.Filter = builder.ToString();
			dialog.Multiselect = true;
			
            if (!(dialog.ShowDialog() ?? false))
			{
				return;
			}

            try
            {
                // Each file is matched to the first ISubItemDescriptor that lists its extension,
                // comparing upper-cased and trimmed strings. Path.GetExtension keeps the leading
                // dot, so "Main.st" becomes ".ST" and matches only a descriptor extension written
                // as ".st". A failure stops the loop: files already imported stay, and the rest
                // are skipped and the error is shown.
                foreach (string fileName in dialog.FileNames)
                {
				    string extension = Path.GetExtension(fileName).Trim().ToUpper();

                    ISubItemDescriptor fileDescriptor = null;
                    foreach (ISubItemDescriptor subDescriptor in item.Descriptor.SubItemDescriptors.OfType<ISubItemDescriptor>())
                    {
                        foreach (string descriptorExtension in subDescriptor.FileExtensions)
                        {
                            if (string.Compare(extension, descriptorExtension.Trim().ToUpper()) == 0)
                            {
                                fileDescriptor = subDescriptor;
                                break;
                            }
                        }
                        if (fileDescriptor != null)
                        {
                            break;
                        }
                    }
					// An unmatched extension falls back to the first ISubItemDescriptor. With none
					// present, the indexer throws and the error box reports it.
					if (fileDescriptor == null)
					{
						fileDescriptor = item.Descriptor.SubItemDescriptors.OfType<ISubItemDescriptor>().ToList<ISubItemDescriptor>()[0];
					}
					// The program is named after the file without its extension; the user-added
					// notification goes through the program's SubItemContext.
					ProjectItemProgram theProgram = item.ImportProgram(fileName, Path.GetFileNameWithoutExtension(fileName), fileDescriptor);

                    if (theProgram != null)
                    {
                        theProgram.SubItemContext.OnAddedByUser();
                    }
                }
            }
            catch (Exception exception)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(sender as DependencyObject), Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleError, exception.Message);
            }
		}

		/// <summary>
		/// Export is offered for any IECItem. The Execute handler still does nothing when the
		/// item's descriptor has no file extensions.
		/// </summary>
		private void Cmd_ExportProgram_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IECItem item = SafeDataCast<IECItem>.From(sender);
			e.CanExecute = (item != null);
		}

		private void Cmd_ExportProgram_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IECItem item = SafeDataCast<IECItem>.From(sender);
			if (item == null)
			{
				return;
			}
			try
			{
				IItemDescriptorBase descriptor = item.InternalGetDescriptor();
				// With no descriptor or no extensions, no save dialog is shown and the command
				// ends silently.
				if (((descriptor != null) && (descriptor.FileExtensions != null)) && (descriptor.FileExtensions.Count() > 0))
				{
					StringBuilder builder = new StringBuilder();
					
                    if (descriptor.FileExtensions != null)
					{
						foreach (string str in descriptor.FileExtensions)
						{
							builder.Append(string.Format("{0}|*{1}|", descriptor.FriendlyName, str));
						}
					}
					// Each extension pair already ends in "|", so appending the all-files filter
					// completes a valid filter string.
					builder.Append(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FilterAllFiles);
					
                    FileSaveDialog dialog = new FileSaveDialog("Export");
					dialog.Title = Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleSaveProgram;
					dialog.AddExtension = true;
					// The item's display name is the default file name, and AddExtension appends
					// the selected filter's extension when the user types none.
					dialog.FileName = item.DisplayName;
					dialog.Filter = builder.ToString();
					
                    if (dialog.ShowDialog() ?? false)
					{
						item.ExportToFile(dialog.FileName);
					}
				}
			}
			catch (Exception exception)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(sender as DependencyObject), Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleError, exception.Message);
			}
		}

		private void Cmd_Properties_CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			IECItem item = SafeDataCast<IECItem>.From(sender);
			args.CanExecute = item != null;
		}

		/// <summary>
		/// The window opens read-only when the item is locked, its project is protected, or its
		/// project is an IRunnableItem that is running. Edits are written back only when the dialog
		/// returns true and the window was editable, inside the main window's RunTryCatchBlock.
		/// </summary>
		private void Cmd_Properties_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IECItem prog = SafeDataCast<IECItem>.From(sender);
            if (prog != null)
            {
                bool isReadonly = prog.IsLocked || prog.IECProject.IsProtected;

                IRunnableItem runnableItem = prog.IECProject as IRunnableItem;

                if (runnableItem != null)
                {
                    if (runnableItem.IsRunning)
                        isReadonly = true;
                }

                IECDescriptor desc = prog.EditableProperties;

                // A null return means valid. An unchanged name (case-insensitive) is accepted
                // before the emptiness check. Any other name must not match, ignoring case, a
                // display name in the project's AllItems.
                ValidateDescriptorCallback callback = new ValidateDescriptorCallback((IECDescriptor arg1) =>
                {
                    if (string.Compare(arg1.Name, prog.DisplayName, true) == 0)
                    {
                        return null;
                    }
                    if (string.IsNullOrEmpty(arg1.Name))
                    {
                        return Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.ErrNameCanNotBeEmpty;
                    }
                    foreach (IECItem aItem in prog.IECProject.AllItems)
                    {
                        if (string.Compare(aItem.DisplayName, arg1.Name, true) == 0)
                        {
                            return Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.ErrSuchItemExists;
                        }
                    }
                    return null;
                });
                IECPropertiesWindow props = new IECPropertiesWindow(desc, callback, isReadonly);

                prog.MainWindow.RunTryCatchBlock(() =>
                    {
                        if ((prog.IECProject.MainWindow.ShowChildDialog(props) ?? false) && !isReadonly)
                        {
                            // The same descriptor object that was handed to the window is assigned
                            // back to EditableProperties.
                            prog.EditableProperties = desc;
                        }
                    }
                );
            }
		}

        /// <summary>
        /// Rename requires the CommonItemCheck conditions, and additionally that an IECItem
        /// DataContext is not locked.
        /// </summary>
        private void Cmd_RenameProgram_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = this.CommonItemCheck(sender);
            if (args.CanExecute)
            {
                IECItem item = SafeDataCast<IECItem>.From(sender);
                if (item != null)
                {
                    args.CanExecute = !item.IsLocked;
                }
            }
        }
		
        /// <summary>
        /// Checks run on each name entered in the dialog. Empty names are rejected. A program or
        /// task condition must differ from every other item in its project's AllItems. A project
        /// must differ from every other top-level project item. Both comparisons are
        /// case-sensitive, unlike the properties window's check. Errors from the DisplayName setter
        /// are shown in an error box.
        /// </summary>
        private void Cmd_RenameProgram_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECItem prog = SafeDataCast<IECItem>.From(sender);
            if ((prog == null) || prog.IsLocked)
            {
                return;
            }

            string newName = RenameDlg.ShowRenameDlg(
                prog.DisplayName, 
                delegate(RenameDlg dlg, string name)
                {
		            if (string.IsNullOrEmpty(name))
                    {
                        dlg.ShowNameProblemTooltip(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.ErrNameCanNotBeEmpty);
                        return false;
                    }
		            if (!(prog is IECProject))
                    {
                        // Its a program or a task condition (so don't check with Project.FindItem, which only returns projectitems, like project).
                        foreach (IECItem item in prog.IECProject.AllItems)
                        {
                            if ((item != prog) && (string.Compare(item.DisplayName, name) == 0))
                            {
                                dlg.ShowNameProblemTooltip(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.ErrSuchItemExists);
                                return false;
                            }
                        }
                    }
		            else
                    {
                        foreach (IProjectItem item in prog.IECProject.Project.Items)
                        {
                            if ((item != prog.IECProject) && (string.Compare(item.DisplayName, name) == 0))
                            {
                                dlg.ShowNameProblemTooltip(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.ErrSuchItemExists);
                                return false;
                            }
                        }
                    }
                    return true;
                }, 
                prog.MainWindow);
            try
            {
                prog.DisplayName = newName;
            }
			catch (Exception exception)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(sender as DependencyObject), Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleError, exception.Message);
                return;
			}
            return;
        }

        /// <summary>
        /// The variables editor needs a resolved project that is unprotected and loaded. The
        /// Execute handler does not repeat these checks.
        /// </summary>
        private void Cmd_OpenVariables_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            IECProject item = ItemFromEventSender(sender);
            args.CanExecute = ((item != null) && !item.IsProtected) && item.IsContentLoaded;
        }

        private void Cmd_OpenVariables_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECProject prog = ItemFromEventSender(sender);
            if (prog != null)
            {
                IMainWindow mw = prog.Project.MainWindow;
                mw.RunTryCatchBlock(delegate
                {
                    // The tool window comes from the main window through the control's factory; if
                    // it is not an IECVariablesToolControl, no context is set.
                    IECVariablesToolControl control = mw.OpenToolWindow(IECVariablesToolControl.Factory) as IECVariablesToolControl;

                    if (control != null)
                        control.SetContext(prog);
                });
            }
        }

		private void Cmd_OpenTypesEditor_CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			IECProject item = ItemFromEventSender(sender);
			args.CanExecute = ((item != null) && !item.IsProtected) && item.IsContentLoaded;
		}

        /// <summary>
        /// Shows the type editor in a plain 300 by 400 window hosting IECTypesToolWindow, shown as
        /// a child dialog of the project's main window and kept out of the taskbar.
        /// </summary>
        private void Cmd_OpenTypesEditor_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECProject prog = ItemFromEventSender(sender);
            if (prog != null)
            {
                Window window = new Window();
                window.Title = Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleTypes;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.Width = 300.0;
                window.Height = 400.0;
                IECTypesToolWindow typesWindow = new IECTypesToolWindow(prog);
                window.Content = typesWindow;
                window.ShowInTaskbar = false;
                IMainWindow mw = prog.Project.MainWindow;
                mw.ShowChildDialog(window);
            }
        }
        #endregion

        #region SpyList Command Handlers
        /// <summary>
        /// Adding a spy list needs a resolved project that is unprotected and loaded; running state
        /// does not matter.
        /// </summary>
        private void Cmd_AddSpy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IECProject item = ItemFromEventSender(sender);
			e.CanExecute = ((item != null) && !item.IsProtected) && item.IsContentLoaded;
		}
		
        /// <summary>
        /// Returns an empty string for a valid name or a localized message otherwise. The name must
        /// be non-empty and contain no whitespace, and, when a project is given, must not equal
        /// (case-sensitively) the display name of any of its files. A null project skips only the
        /// uniqueness check.
        /// </summary>
        private string ValidateSpyListName(string name, IECProject context)
		{
			if (string.IsNullOrEmpty(name))
			{
				return Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.ErrNameCanNotBeEmpty;
			}
			foreach (char c in name)
			{
				if (char.IsWhiteSpace(c))
				{
					return Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.ErrNameCanNotContainSpaces;
				}
			}
			IECProject project = context;
			if (project == null)
			{
				return string.Empty;
			}
			foreach (ProjectItemFile file in project.Files)
			{
				if (string.Compare(name, file.DisplayName) == 0)
				{
					return Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.ErrSuchFileExists;
				}
			}
			return string.Empty;
		}
		
        /// <summary>
        /// Tries NewSpyList1, NewSpyList2 and so on, and returns the first candidate that
        /// validates. With files NewSpyList1 and NewSpyList2 present, the result is NewSpyList3.
        /// The pre-increment means numbering never starts at 0.
        /// </summary>
        private string MakeNewSpyListName(IECProject project)
		{
			string name = "NewSpyList";
			string candidate = string.Empty;
			int num = 0;
			do
			{
				candidate = string.Format("{0}{1}", name, ++num);
			}
			while (!string.IsNullOrEmpty(ValidateSpyListName(candidate, project)));
			return candidate;
		}
		
		/// <summary>
		/// The dialog rejects invalid names as they are entered, and its ref argument returns the
		/// accepted one. The name is validated once more after the dialog before the file is added
		/// with empty content.
		/// </summary>
		private void Cmd_AddSpy_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IECProject item = ItemFromEventSender(sender);
			if (item == null)
			{
				return;
			}
            try
            {
                string name = MakeNewSpyListName(item);
                
                if (RenameDlg.ShowRenameDlg(ref name, 
                    delegate(RenameDlg s, string n)
                    {
                        string problem = ValidateSpyListName(n, item);
                        if (!string.IsNullOrEmpty(problem))
                        {
                            s.ShowNameProblemTooltip(problem);
                            return false;
                        }
                        return true;
                    }, 
                    item.MainWindow, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.StrName) && string.IsNullOrEmpty(ValidateSpyListName(name, item)))
				{
					item.AddNewFile(name, string.Empty);
				}
			}
			catch (Exception exception)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(sender as DependencyObject), Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleError, exception.Message);
                return;
			}
		}
		#endregion

		#region Program/Task Command handlers
		
        /// <summary>
        /// Build needs a loaded project with at least one program, a debug manager that is not
        /// running, and a project that is not a library.
        /// </summary>
        private void Cmd_Build_CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			args.CanExecute = false;
            IECProject item = ItemFromEventSender(sender);
            // If the sender's DataContext gives no project, the command parameter is tried with
            // the same resolution rules, so the command can run from an element that does not
            // carry the project itself.
            item = item != null ? item : ItemFromEventSender(args.Parameter);

            args.CanExecute = ((item != null) && item.IsContentLoaded && (item.Programs.Count > 0)) && (!item.DebugManager.IsRunning && !item.IsLibrary);
		}

		/// <summary>
		/// Only an IECTask is compiled; other projects are ignored. Compile's result is discarded,
		/// and every exception is swallowed, so a failed build gives no message from here.
		/// </summary>
		private void Cmd_Build_Execute(object sender, ExecutedRoutedEventArgs args)
		{
			try
			{
				IECProject controller = ItemFromEventSender(sender);
                controller = controller != null ? controller : ItemFromEventSender(args.Parameter);
				if ((controller == null) || !(controller is IECTask))
				{
					return;
				}
				IECTask theTask = controller as IECTask;
				if (theTask != null)
				{
					theTask.Compile();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Start is enabled only when the resolved project, from the sender or else the parameter,
		/// is an IECTask that reports CanRun.
		/// </summary>
		private void Cmd_Start_CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			IECProject controller = ItemFromEventSender(sender);
			controller = controller != null ? controller : ItemFromEventSender(args.Parameter);
			args.CanExecute = (controller is IECTask) && (controller as IECTask).CanRun;
		}

		/// <summary>
		/// The task runs with its own ProcessAffinity. A CancelableOperationException ends the
		/// command silently, and any other error is shown in an error box.
		/// </summary>
		private void Cmd_Start_Execute(object sender, ExecutedRoutedEventArgs args)
		{
            try
            {
                IECProject controller = ItemFromEventSender(sender);
                controller = controller != null ? controller : ItemFromEventSender(args.Parameter);
                if (controller == null)
                {
                    return;
                }
                IECTask theTask = (controller as IECTask);
                if (theTask != null)
                {
                    theTask.Run(theTask.ProcessAffinity);
                }
            }
            catch (CancelableOperationException)
            {
            }
            catch (Exception exception)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(sender as DependencyObject), Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleError, exception.Message);
                return;
            }
		}

		/// <summary>
		/// Same gate as Start. The Execute handler below resolves the task from the sender alone.
		/// </summary>
		private void Cmd_RunOnProcess_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IECProject controller = ItemFromEventSender(sender);
			controller = controller != null ? controller : ItemFromEventSender(e.Parameter);
			e.CanExecute = (controller is IECTask) && (controller as IECTask).CanRun;
		}

		/// <summary>
		/// An uncompiled task is built first; when it is also running, the user must confirm
		/// stopping it, with Yes as the default. A failed compile shows a message and ends the
		/// command. Otherwise, or when already compiled, the run configuration window opens in
		/// run-on-process mode.
		/// </summary>
		private void Cmd_RunOnProcess_Execute(object sender, ExecutedRoutedEventArgs e)
		{
            IECProject controller = ItemFromEventSender(sender);
			IECTask theTask = controller as IECTask;
			
            if (theTask != null)
            {
                if (!theTask.IsCompiled)
                {
                    if (theTask.IsRunning)
                    {
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(sender as DependencyObject), Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleIECTask, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.PromptStopBeforeBuild, TaskDialogButton.YesNo, TaskDialogResult.Yes) != Sid.Windows.Controls.TaskDialogResult.Yes)
                        {
                            return;
                        }
                        theTask.Stop();
                    }
                    if (!theTask.Compile())
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(sender as DependencyObject), Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.TitleCompilationFailure, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.PromptRunPrevious, TaskDialogButton.OK, TaskDialogResult.OK);
                        return;
                    }
                }
                theTask.MainWindow.ShowRunnableCfgWindow(theTask, RunnableCFGWindow.RW_RUNONPROCESS, null);
			}
		}
		
		/// <summary>
		/// Enabled for any non-library project, but the Execute handler acts only when the project
		/// is also an IRunnableItem.
		/// </summary>
		private void Cmd_SetAUTORUN_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IECProject item = ItemFromEventSender(sender);
            e.CanExecute = ((item != null) && !item.IsLibrary);
        }

		private void Cmd_SetAUTORUN_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IECProject controller = ItemFromEventSender(sender);
			if (((controller != null) && controller is IRunnableItem))
			{
                controller.MainWindow.ShowRunnableCfgWindow(controller as IRunnableItem, RunnableCFGWindow.RW_AUTORUN, null);
			}
		}

		/// <summary>
		/// Stop is enabled only for an IECTask that is currently running.
		/// </summary>
		private void Cmd_Stop_CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			IECProject controller = ItemFromEventSender(sender);
			if (!(controller is IECTask))
			{
				args.CanExecute = false;
				return;
			}
			args.CanExecute = (controller as IECTask).IsRunning;
		}

		private void Cmd_Stop_Execute(object sender, ExecutedRoutedEventArgs args)
		{
			IECProject controller = ItemFromEventSender(sender);
			if ((controller != null) && controller is IECTask)
			{
				(controller as IECTask).Stop();
			}
		}

		/// <summary>
		/// Executable info needs a project with a debug manager that is connected. The Execute
		/// handler repeats each check before opening the window.
		/// </summary>
		private void Cmd_ExecutableInfo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IECProject item = ItemFromEventSender(sender);
			e.CanExecute = ((item != null) && (item.DebugManager != null)) && item.DebugManager.IsConnected;
		}

		private void Cmd_ExecutableInfo_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IECProject item = ItemFromEventSender(sender);
			if (item == null)
			{
				return;
			}
			if (item.DebugManager == null)
			{
				return;
			}
			if (!item.DebugManager.IsConnected)
			{
				return;
			}
			
            ExecutableInfo wnd = new ExecutableInfo();
			// The info window binds directly to the debug manager, so it reflects that manager
			// rather than a copy; it is shown only when the project has a main window.
			wnd.DataContext = item.DebugManager;

            IMainWindow mainWindow = item.MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ShowChildDialog(wnd);
            }
		}
		#endregion

		/// <summary>
		/// Always Collapsed. Cmd_ExportBlocks_Execute tests this value before doing anything else.
		/// </summary>
		public static Visibility ExportBlocksVisibility
		{
			get
			{
                return Visibility.Collapsed;
			}
		}
		
        private void Cmd_ExportBlocks_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The export proceeds only while ExportBlocksVisibility is Visible.
            if (ExportBlocksVisibility != Visibility.Visible)
            {
                return;
            }

            IECProject prog = ItemFromEventSender(sender);  // Any IECProject in the std lib will do, i.e. blocks are not per IECProject instance - they are static per process...
            if (prog == null)
            {
                return;
            }
            
            List<ToolBoxCategory> toolboxCategories = null;
            FunctionBlockToolBoxComponent.FunctionBlockComponentListener fbCompListener = null;
            ToolBoxCategory builtInBlocks = null;
            ToolBoxCategory customBlocks = null;
            // Fills the category list, the component listener, and the built-in and custom
            // categories through ref arguments, from every block the project reports as available.
            FunctionBlockToolBoxComponent.FillCategories(ref toolboxCategories, ref fbCompListener, prog.GetAllAvailableBlocks(true, false), true, ref builtInBlocks, ref customBlocks);

            // ToList copies the components first, so removing each one does not change the
            // collection being enumerated.
            foreach (IToolBoxComponent aComp in fbCompListener.Components.ToList())
            {
                fbCompListener.RemoveComponent(aComp);
            }

            // The export window receives the categories built above and is shown as a child dialog
            // of the project's main window.
            ExportFunctionBlocksWindow expWnd = new ExportFunctionBlocksWindow(toolboxCategories);
            prog.MainWindow.ShowChildDialog(expWnd);
        }

        #region ProgramTree Commands
        /// <summary>
        /// Runs the open handler directly with null args. That handler never reads args, and this
        /// path skips the Cmd_OpenProgram_CanExecute query.
        /// </summary>
        private void MouseDoubleClickHandler(object sender, MouseButtonEventArgs args)
        {
            Cmd_OpenProgram_Execute(sender, null);
        }

        /// <summary>
        /// Attaches the IEC commands to a task or library item of the project tree, once.
        /// </summary>
        private void TreeViewItemLoadedHandler(object sender, RoutedEventArgs args)
        {
            UIElement element = sender as UIElement;
            // The bindings come from the markup resource "IECCommandBindings". If the key is
            // missing or of another type, the cast yields null and nothing is attached.
            CommandBindingCollection bindings = this["IECCommandBindings"] as CommandBindingCollection;
            // Loaded can fire more than once for the same element, for example when it re-enters
            // the visual tree. Finding the first binding already present marks the element as
            // done, so the collection is not added twice; an empty collection attaches nothing.
            if (element != null && bindings != null && bindings.Count > 0 && !element.CommandBindings.Contains(bindings[0]))
                element.CommandBindings.AddRange(bindings);
        }
        #endregion
	}
}
