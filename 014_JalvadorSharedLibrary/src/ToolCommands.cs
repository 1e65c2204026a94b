/*
 * Defines a routed command that opens a tool window, and the static constructor binds it at class
 * level to every Window. Execute first treats the parameter as a tool name. If that is not a
 * string, or opens nothing, it tries the parameter as a ToolFactory. CanExecute requires a main
 * window whose controller is in channel mode, plus one of those parameter kinds.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Class ToolCommands contains a number of commands specific to plugins.
    /// </summary>
    public static class ToolCommands
    {
        public static RoutedUICommand Cmd_OpenTool;

        static ToolCommands()
        {
            Cmd_OpenTool = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.CmdOpenTool, "Cmd_OpenTool", typeof(ToolCommands));
            // Because of the class binding, the sender is the Window that handles the command, and
            // it is cast to IMainWindow.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_OpenTool, Cmd_OpenTool_Execute, Cmd_OpenTool_CanExecute));
        }

        public static void Cmd_OpenTool_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IMainWindow mw = sender as IMainWindow;
            MainWindowExtensions.RunTryCatchBlock(mw, () =>
            {
                string toolName = e.Parameter as string;
                if (!String.IsNullOrEmpty(toolName))
                {
                    // A non-null window ends handling. Otherwise control falls through, and a
                    // string parameter then fails the ToolFactory cast, so nothing more opens.
                    if (mw.OpenToolWindow(toolName) != null)
                    { return; /* handled */}
                }

                ToolFactory factory = e.Parameter as ToolFactory;
                if (factory != null)
                {
                    mw.OpenToolWindow(factory);
                }
            });
        }

        public static void Cmd_OpenTool_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IMainWindow mw = sender as IMainWindow;
            e.CanExecute = (mw != null && mw.Controller != null && mw.Controller.IsInChannelMode
              && (e.Parameter is ToolFactory || !String.IsNullOrEmpty(e.Parameter as string)));
            // Routing stops here, so enclosing elements are not asked.
            e.ContinueRouting = false;
        }
    }
}
