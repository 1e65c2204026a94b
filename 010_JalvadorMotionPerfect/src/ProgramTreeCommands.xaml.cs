/*
 * Routed command handlers for program items, plus the shared logic for opening a program editor.
 * The Properties command accepts either a RemoteStateBase or a project item whose RemoteState is
 * one, and opens a properties dialog as a child of the main window. A double-click on a program
 * passes the clicked element to OpenProgramEditorHelper. The helper resolves a project item from
 * the element's DataContext, either directly or through a running process, and opens the editor
 * only while the controller is connected and synchronized. Each refusal appears as a tooltip with
 * a prohibited icon under the clicked element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Jalvador.SharedLibrary;
using System.Windows.Controls.Primitives;
using Jalvador.UI;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    public partial class ProgramTreeCommands
    {
        #region Class statics
        /// <summary>
        /// ThreadStatic gives each thread its own field, so Instance lazily creates a separate
        /// ProgramTreeCommands on the first read from each thread.
        /// </summary>
        [ThreadStatic]
        private static ProgramTreeCommands _instance;
        public static ProgramTreeCommands Instance { get { if (_instance == null) _instance = new ProgramTreeCommands(); return _instance; } }

        #endregion

        public ProgramTreeCommands()
        {
            InitializeComponent();
        }

        #region Commands

        public static RoutedUICommand Cmd_ProgramProperties = new RoutedUICommand(StringTable.CmdProperties, "Cmd_ProgramProperties", typeof(ProgramTreeCommands));

        /// <summary>
        /// Setting ContinueRouting to false stops the query here, so outer command bindings are not
        /// consulted even when CanExecute is false.
        /// </summary>
        private void Cmd_ProgramProperties_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var state = e.Parameter as RemoteStateBase;
            if (state == null)
            {
                var item = e.Parameter as IProjectItem;
                state = item == null ? null : item.RemoteState as RemoteStateBase;
            }
            e.CanExecute = state != null;
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Resolves the state the same way as the CanExecute handler; with no state or no main
        /// window it does nothing.
        /// </summary>
        private void Cmd_ProgramProperties_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var state = e.Parameter as RemoteStateBase;
            if (state == null)
            {
                var item = e.Parameter as IProjectItem;
                state = item == null ? null : item.RemoteState as RemoteStateBase;
            }
            if (state != null)
            {
                MainWindow mainwin = Jalvador.MotionPerfect.MainWindow.Instance;
                if (mainwin != null)
                {
                    Jalvador.MotionPerfect.ProgramPropertiesWindow window = new Jalvador.MotionPerfect.ProgramPropertiesWindow(state);
                    mainwin.ShowChildDialog(window);
                }
            }
        }

        /// <summary>
        /// The popup opens below target, with the icon loaded from an image resource in the shared
        /// library assembly.
        /// </summary>
        internal static void ShowNoEditMsg(UIElement target, object content)
        {
            BitmapImage bmi = new BitmapImage(new Uri("/JalvadorSharedLibrary;component/Images/ProhibitedIcon.png", UriKind.RelativeOrAbsolute));
            var build = new TooltipPopup();
            build.Show(target, PlacementMode.Bottom, new IconAndMessage(bmi, content));
        }

        /// <summary>
        /// Accepts any object but acts only on a FrameworkElement, whose DataContext decides what
        /// opens.
        /// </summary>
        internal static void OpenProgramEditorHelper(object sender)
        {
            var window = MainWindow.Instance;
            if (window == null)
            {
                return;
            }
            var controller = window.Controller;
            var src = sender as FrameworkElement;
            if (src == null)
            {
                return;
            }

            if (controller.IsConnected && controller.IsSynchronized)
            {
                // Any exception from the lookup or from opening the editor is swallowed, so the
                // user sees neither an editor nor a message.
                try
                {
                    // pid is only set for currently running processes
                    int pid = -1;

                    // item could be a project item or a currently running process
                    var item = src.DataContext as IProjectItem;
                    if (item == null)
                    {
                        var model = src.DataContext as RunningProcess;
                        if (model == null)
                        {
                            ShowNoEditMsg(src, StringTable.ErrCannotOpenItemFromHere);
                            return;
                        }
                        // A running process contributes its ID, and its project item is looked up
                        // by the remote state's display name.
                        pid = model.ProcessID;
                        item = window.Project.FindItemByName<IProjectItem>(model.RemoteState.DisplayName);
                    }

                    // Cannot edit encrypted programs
                    if (item.Type.IsEncrypted())
                    {
                        ShowNoEditMsg(src, StringTable.ErrCannotEditEncryptedItems);
                        return;
                    }

                    // Cannot edit some item types
                    if (!item.Type.IsEditableType())
                    {
                        ShowNoEditMsg(src, StringTable.ErrCannotOpenItemFromHere);
                        return;
                    }

                    window.OpenProgramEditor(item, pid, null);
                }
                catch (Exception)
                {
                    // swallow exceptions here
                }
            }
            else
            {
                // Controller is not connected or not synchronized.
                string tooltip;
                // Without a project path, the outside-project message takes priority over the
                // not-synchronized one.
                if (!window.SolutionItem.HasProjectPath)
                    tooltip = StringTable.ErrCannotOpenProgramOutsideProject;
                else
                    tooltip = StringTable.ErrCannotOpenProgramWhenNotSynchronized;
                ShowNoEditMsg(src, tooltip);
            }
        }

        /// <summary>
        /// Only a double click (ClickCount 2) opens an editor. OriginalSource, the innermost
        /// element hit, is passed on so that its DataContext decides the item.
        /// </summary>
        private void OnMouseLeftButtonDown_Program(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                OpenProgramEditorHelper(e.OriginalSource);
                e.Handled = true;
            }
        }

        #endregion
    }
}
