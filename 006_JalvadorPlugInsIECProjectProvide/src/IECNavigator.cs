/*
 * Opens the code element, program or breakpoint that other parts of the UI point at.
 * NavigateToCode chooses one of three routes from the entry: variables go to the variables tool
 * window, types to a small dialog that lists project types, and anything else opens the program's
 * editor. In that last route it moves to the code location once the dispatcher is idle, going
 * through an SFC child popup when the entry needs it. The breakpoint members match or open an
 * editor by the breakpoint's file name, reusing the name-based NavigateTo overloads.
 */
using System;
using System.Linq;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    internal class IECNavigator : Singleton<IECNavigator>, INavigator<IBreakpoint>
    {
        public bool NavigateToCode(CodeElement entry)
        {
            IECProject project = entry.Project;
            // An entry without a project can't be shown anywhere, so the method returns false.
            if (project == null) return false;

            if (entry.IsVariable)
            {
                IECVariablesToolControl variablesPanel = project.MainWindow.OpenToolWindow(IECVariablesToolControl.Factory) as IECVariablesToolControl;
                if (variablesPanel != null)
                {
                    variablesPanel.SetContext(project);
                    ProjectItemGroup group = null;
                    // The group is matched by a culture-sensitive, case-sensitive string.Compare
                    // of its UI display name against entry.ProgramName, and the first match wins.
                    // With no match the panel stays open with nothing selected.
                    foreach (var item in project.Groups)
                    {
                        if (string.Compare(item.DisplayNameForUI, entry.ProgramName) == 0)
                        {
                            group = item;
                            break;
                        }
                    }
                    if (group != null)
                    {
                        variablesPanel.Select(group.FindVariable(entry.VariableName));
                    }
                }
            }
            else if (entry.IsType)
            {
                // The types view is hosted in a plain Window built in code and handed to the main
                // window's ShowChildDialog.
                System.Windows.Window dialog = new System.Windows.Window();
                dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                dialog.Title = Properties.Localizable.TitleTypes;
                dialog.Width = 300;
                dialog.Height = 400;

                var typesPanel = new IECTypesToolWindow(entry.Project);
                typesPanel.Select(entry.Project.FindType<ProjectItemType>(entry.ProgramName));
                dialog.Content = typesPanel;
                dialog.ShowInTaskbar = false;
                var mainWindow = entry.Project.Project.MainWindow;
                mainWindow.ShowChildDialog(dialog);
            }
            else
            {
                // Picks the first program whose DisplayName equals entry.ProgramName. With no
                // match, control falls through to false.
                var program = project.Programs.FirstOrDefault(p => string.Compare(p.DisplayName, entry.ProgramName) == 0);
                if (program != null)
                {
                    // The item is opened through a Hibernated object. EditorWindow may return
                    // null, in which case no location is sought, but true is still returned
                    // because the program was found.
                    Hibernated hibernated = new Hibernated();
                    hibernated.OpenItemWindow(program);
                    var editor = hibernated.EditorWindow();
                    if (editor != null)
                    {
                        //
                        // NOTE! : The error is located once the editor has become idle
                        // 
                        if (!entry.IsSFCChild)
                        {
                            // LocateError is queued at ApplicationIdle, so it runs only after
                            // higher-priority dispatcher work is done, including the layout and
                            // rendering of the newly opened editor.
                            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    editor.Control.LocateError(entry.CodeLocation);
                                }),
                                System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                        }
                        else
                        {
                            var sfcEditor = editor.Control as EditSFC;
                            if (sfcEditor != null)
                            {
                                // For an SFC child, the editor is replaced by the popup opened for
                                // the child type and ID. The location is then sought in that child
                                // editor instead of the SFC chart.
                                hibernated = sfcEditor.PopupChild(entry.SFCChildType, (uint)entry.SFCChildID);
                                if (hibernated != null)
                                {
                                    editor = hibernated.EditorWindow();
                                    if (editor != null)
                                    {
                                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                            {
                                                editor.Control.LocateError(entry.CodeLocation);
                                            }),
                                            System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                                    }
                                }
                            }
                        }
                    }
                    // True here means only that the program was found. Variable and type entries
                    // fall through to false even after a window has been opened.
                    return true;
                }
            }
            return false;
        }

        public Hibernated NavigateTo(IECProject targetProject, string programName)
        {
            // With no matching item, null is passed on and the IECItem overload returns null.
            return NavigateTo(targetProject.AllItems.FirstOrDefault(p => string.Compare(p.DisplayName, programName) == 0));
        }

        public Hibernated NavigateTo(IECItem target)
        {
            if (target != null)
            {
                var hibernated = new Hibernated();
                // Returns the Hibernated used to open the window, so callers can reach its editor.
                hibernated.OpenItemWindow(target);
                return hibernated;
            }
            return null;
        }

        public bool IsTarget(object container, IBreakpoint target)
        {
            // Each check short-circuits to false: the target must be an IECBreakpoint, and the
            // container an IDocumentContainer whose content is a K5EditorControl.
            var bkp = target as IECBreakpoint;
            if (bkp == null) return false;
            var parent = container as IDocumentContainer;
            if (parent == null) return false;
            var editor = parent.Content as K5EditorControl;
            if (editor == null) return false;
            // A match requires the program's display name to equal the breakpoint's BkpFile.
            // Contexts other than ProjectItemProgram never match.
            if (editor.Control.Context is ProjectItemProgram && string.Compare((editor.Control.Context as ProjectItemProgram).DisplayName, bkp.BkpFile) == 0) return true;
            return false;
        }

        public bool NavigateTo(IBreakpoint target)
        {
            var bkp = target as IECBreakpoint;
            if (bkp == null) return false;
            var manager = bkp.BkpProvider as BreakpointManager;
            // Without a debug manager there is no project to search, so nothing is opened.
            if (manager.DebugManager == null) return false;
            var window = NavigateTo(manager.DebugManager.Project, bkp.BkpFile);
            if (window != null)
            {
                var editor = window.EditorWindow();
                if (editor != null)
                {
                    // As in NavigateToCode, the position is located once the editor has gone idle.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            editor.Control.LocateError(bkp.CodeLocation);
                        }),
                        System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                    // Returns true as soon as an editor exists, before the queued LocateError has
                    // run.
                    return true;
                }
            };
            return false;
        }
    }
}
