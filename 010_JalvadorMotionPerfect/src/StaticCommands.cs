/*
 * Defines two routed commands, open-in-editor and debug. Their checks turn a loosely typed
 * parameter into project items: a single item, a remote state looked up by name in the project, or
 * a nested list of these, flattened. Both commands require the main window to be connected,
 * synchronized and holding a project. A Controller parameter opens a program selector, filtered to
 * eligible items, which runs the same command on the user's selection through class bindings. The
 * class also restores the open project from a backup by closing it, copying back the chosen
 * components and reloading it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Sid.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Commands shared by the main window, the project tree and the controller tree. The parameter
    /// is a project item, a remote state of one, a list of them, or the Controller, which lets the
    /// user pick the programs first.
    /// </summary>
    public static class StaticCommands
    {
        /// <summary>
        /// Field initialisers run before the static constructor, so both commands exist when their
        /// bindings are registered.
        /// </summary>
        public static RoutedUICommand Cmd_OpenEditor = new RoutedUICommand(StringTable.StrEdit, "Cmd_OpenEditor", typeof(StaticCommands));
        public static RoutedUICommand Cmd_ProgramDebug = new RoutedUICommand(StringTable.mh_Debug, "Cmd_ProgramDebug", typeof(StaticCommands));

        /// <summary>
        /// The program selector executes the command it is given from inside its own window, so
        /// that window class gets the bindings.
        /// </summary>
        static StaticCommands()
        {
            CommandManager.RegisterClassCommandBinding(typeof(ProgramSelectorWnd), new CommandBinding(Cmd_OpenEditor,
                (s, e) => OpenEditor_Execute(e.Parameter), (s, e) => e.CanExecute = OpenEditor_CanExecute(e.Parameter)));
            CommandManager.RegisterClassCommandBinding(typeof(ProgramSelectorWnd), new CommandBinding(Cmd_ProgramDebug,
                (s, e) => ProgramDebug_Execute(e.Parameter), (s, e) => e.CanExecute = ProgramDebug_CanExecute(e.Parameter)));
        }

        private static bool IsSynchronized(MainWindow mw)
        {
            return mw != null && mw.Controller != null && mw.Controller.IsConnected && mw.Controller.IsSynchronized && mw.Project != null;
        }

        private static IEnumerable<IProjectItem> ItemsOf(object parameter, Project project)
        {
            // Unknown parameter types and names the project cannot find yield no items. That makes
            // both CanExecute methods return false, since they need at least one item.
            if (parameter is IProjectItem)
                return new[] { (IProjectItem)parameter };
            var state = parameter as IProjectItemRemoteState;
            if (state != null)
            {
                var item = project.FindItemByName<IProjectItem>(state.ItemName);
                return item == null ? Enumerable.Empty<IProjectItem>() : new[] { item };
            }
            // A string is itself an IEnumerable of chars, so it is excluded. Other sequences are
            // flattened recursively, so lists of lists or of remote states also work.
            if (parameter is IEnumerable && !(parameter is string))
                return ((IEnumerable)parameter).Cast<object>().SelectMany(o => ItemsOf(o, project)).ToList();
            return Enumerable.Empty<IProjectItem>();
        }

        private static bool IsEditable(IProjectItem item)
        {
            return item.Type.IsEditableType() && !item.Type.IsEncrypted();
        }

        private static void SelectPrograms(MainWindow mw, string title, string header, ICommand command, Func<IProjectItem, bool> filter)
        {
            var wnd = new ProgramSelectorWnd(title, header, null, title, command, mw.Project, SelectionMode.Extended,
                (s, e) => e.Accepted = e.Item is IProjectItem && filter((IProjectItem)e.Item));
            mw.ShowChildDialog(wnd);
        }

        public static bool OpenEditor_CanExecute(object parameter)
        {
            var mw = MainWindow.Instance;
            if (!IsSynchronized(mw))
                return false;
            // For a Controller the only check is whether the project has any editable item; the
            // user picks the actual programs in the selector.
            if (parameter is Controller)
                return ((IProject)mw.Project).Items.Any(IsEditable);
            var items = ItemsOf(parameter, mw.Project).ToList();
            return items.Count > 0 && items.All(IsEditable);
        }

        public static void OpenEditor_Execute(object parameter)
        {
            var mw = MainWindow.Instance;
            // Re-checked because the method is public and can be called without a prior
            // CanExecute.
            if (!OpenEditor_CanExecute(parameter))
                return;
            if (parameter is Controller)
            {
                SelectPrograms(mw, StringTable.TitleEdit, StringTable.StrSelectAProgramToEdit, Cmd_OpenEditor, IsEditable);
                return;
            }
            foreach (var item in ItemsOf(parameter, mw.Project))
                mw.OpenProgramEditor(item);
        }

        public static bool ProgramDebug_CanExecute(object parameter)
        {
            var mw = MainWindow.Instance;
            if (!IsSynchronized(mw))
                return false;
            if (parameter is Controller)
                return ((IProject)mw.Project).Items.OfType<Program>().Any(p => IsEditable(p) && p.CanStepRun(-1));
            var items = ItemsOf(parameter, mw.Project).ToList();
            return items.Count > 0 && items.All(i => i is Program && IsEditable(i) && ((Program)i).CanStepRun(-1));
        }

        /// <summary>Opens each program's editor and starts it in step mode.</summary>
        public static void ProgramDebug_Execute(object parameter)
        {
            var mw = MainWindow.Instance;
            if (!ProgramDebug_CanExecute(parameter))
                return;
            if (parameter is Controller)
            {
                SelectPrograms(mw, StringTable.TitleDebug, StringTable.StrSelectItemsToDebug, Cmd_ProgramDebug,
                    i => i is Program && IsEditable(i) && ((Program)i).CanStepRun(-1));
                return;
            }
            // The Program cast is valid only because ProgramDebug_CanExecute has just required
            // every item to be a Program. Each editor is opened before its step run starts.
            foreach (Program p in ItemsOf(parameter, mw.Project))
            {
                mw.OpenProgramEditor(p);
                p.StepRun(-1);
            }
        }

        /// <summary>
        /// Restores the open project from one of its backups, after the user confirms and chooses
        /// (in BackupRestoreWarning) whether the desktop and the tool contents come back too.
        /// </summary>
        public static void ProjectRestoreBackup(ProjectBackup backup)
        {
            var mw = MainWindow.Instance;
            if (backup == null || mw == null || mw.Project == null || !mw.Project.IsProject)
                return;

            var result = MPMessageBox.Show(MPMessageBox.Outlook.Question, mw, StringTable.StrRestoreProjectFromBackup,
                StringTable.MsgThisOperationWillRestoreProjectContentToPreviousState___, new BackupRestoreWarning(),
                null, TaskDialogIcon.None, TaskDialogButton.OKCancel, TaskDialogResult.Cancel);
            if (result != TaskDialogResult.Ok)
                return;

            var settings = ProjectBackupSettings.Default;
            // Starts from every component and clears the ones the user switched off. With both
            // options off, the desktop layout and the item and remote contents files are left out.
            var components = ProjectComponent.All;
            if (!settings.RestoreFromBackupDesktopLayout)
                components &= ~ProjectComponent.DesktopLayoutFile;
            if (!settings.RestoreFromBackupItemsContents)
                components &= ~(ProjectComponent.ItemContentsFile | ProjectComponent.RemoteContentsFile);

            // The path is read before closing, because the project is closed next; if closing does
            // not report OK, nothing is restored.
            string path = mw.Project.FileName;
            if (mw.ProjectClose(true) != OperationResult.OK)
                return;
            try
            {
                ProjectBackup.RestoreBackup(path, backup.FolderName, components);
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, mw, StringTable.StrError, ex.Message);
            }
            // The project is reloaded from the same path even when the restore threw, so the user
            // gets it back in whatever state its files are in.
            mw.ProjectLoad(path, true, ProjectCreateMethod.SyncExisting);
        }
    }
}
