/*
 * Composes dotted path strings that name main window targets; most menu paths are built at compile
 * time from the Menu prefix.
 */
namespace Jalvador.SharedLibrary
{
    public static class MWTarget
    {
        /// <summary>
        /// Changing this prefix changes every path built from it, but not MenuHelp, which is
        /// written out in full.
        /// </summary>
        public const string Menu = "MainWindow.Menu";
        public const string MenuTools = Menu + ".Tools";
        public const string MenuProgram = Menu + ".Program";
        public const string MenuSearch = Menu + ".Search";
        /// <summary>
        /// The slash belongs to the segment text; only the dots added here separate path pieces.
        /// </summary>
        public const string MenuBuild = Menu + ".Build/Run";
        public const string MenuWindow = Menu + ".Window";
        public const string MenuHelp = "MainWindow.Help.Help";
        public const string MenuEdit = Menu + ".Edit";
        public const string MenuController = Menu + ".Controller";
        public const string MenuProject = Menu + ".Project";
        public const string ContextMenuProject = "MainWindow.ContextMenu.Project";
        public const string Toolbar = "MainWindow.ToolBar";

        public const string BreakpointNavigator = "MainWindow.Navigator.Breakpoints";


        public const string McConfigPage = "App.McConfigPage";

    }
}
