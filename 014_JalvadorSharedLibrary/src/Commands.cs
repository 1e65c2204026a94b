/*
 * Defines the application's routed UI commands as static fields, each with localized display text,
 * an identifying name, Commands as owner type and, for most, a keyboard gesture. Because they are
 * RoutedUICommand instances, a key press matching a gesture is routed as that command and runs
 * wherever an element on the route has a CommandBinding for it, so this class holds no behaviour
 * itself. All fields are created in declaration order when the class is first touched, reading
 * Properties.Localizable at that moment, so a UI culture change made afterwards does not alter
 * their Text.
 */
using System.Windows.Input;
namespace Jalvador.SharedLibrary
{
    // http://msdn.microsoft.com/en-us/library/system.windows.input.routeduicommand(v=vs.110).aspx

    public static class Commands
    {
        /// <summary>
        /// The program rename, delete and copy commands have no gesture collection, so no key
        /// triggers them; they run when a control or code invokes them.
        /// </summary>
        public static RoutedUICommand Cmd_ProgramRename     = new RoutedUICommand( Properties.Localizable.CmdRename, "Cmd_ProgramRename", typeof(Commands) );
        public static RoutedUICommand Cmd_ProgramDelete     = new RoutedUICommand( Properties.Localizable.CmdDelete, "Cmd_ProgramDelete", typeof(Commands) );
        public static RoutedUICommand Cmd_ProgramCopy       = new RoutedUICommand( Properties.Localizable.CmdProgramCopy, "Cmd_ProgramCopy", typeof(Commands) );

        //
        //File
        public static RoutedUICommand Cmd_Save               = new RoutedUICommand( Properties.Localizable.CmdSave, "Cmd_Save", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.S, ModifierKeys.Control)} );
        public static RoutedUICommand Cmd_Print              = new RoutedUICommand( Properties.Localizable.CmdPrint, "Cmd_Print", typeof(Commands),new InputGestureCollection(){ new KeyGesture(Key.P, ModifierKeys.Control)} );
        /// <summary>
        /// Passing null as the gesture collection leaves page setup and print preview without a
        /// shortcut, the same as omitting it.
        /// </summary>
        public static RoutedUICommand Cmd_PrintPageSetup     = new RoutedUICommand( Properties.Localizable.CmdPageSetup, "Cmd_PrintPageSetup", typeof(Commands), null );
        public static RoutedUICommand Cmd_PrintPreview       = new RoutedUICommand( Properties.Localizable.CmdPrintPreview, "Cmd_PrintPreview", typeof(Commands), null );

        //
        // Edit
        public static RoutedUICommand Cmd_SelectNone                    = new RoutedUICommand( Properties.Localizable.CmdSelectNone, "Cmd_SelectNone", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.A, ModifierKeys.Shift|ModifierKeys.Control)});
        /// <summary>
        /// Bookmarks use F2: Ctrl+F2 toggles, F2 goes forward and Shift+F2 goes backward, the same
        /// Shift-reverses rule used for F3 below.
        /// </summary>
        public static RoutedUICommand Cmd_ToggleBookmark                = new RoutedUICommand( Properties.Localizable.CmdToggleBookmark, "Cmd_ToggleBookmark", typeof(Commands),new InputGestureCollection(){ new KeyGesture(Key.F2, ModifierKeys.Control)} );
        public static RoutedUICommand Cmd_GotoBookmarkForward           = new RoutedUICommand( Properties.Localizable.CmdGotoNextBookmark, "Cmd_GotoBookmarkForward", typeof(Commands),new InputGestureCollection(){ new KeyGesture(Key.F2)} );
        public static RoutedUICommand Cmd_GotoBookmarkBackward          = new RoutedUICommand( Properties.Localizable.CmdGotoPrevBookmark, "Cmd_GotoBookmarkBackward", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F2, ModifierKeys.Shift)} );
        public static RoutedUICommand Cmd_ClearBookmarks                = new RoutedUICommand( Properties.Localizable.CmdClearAllBookmarks, "Cmd_ClearBookmarks", typeof(Commands),new InputGestureCollection(){ new KeyGesture(Key.A, ModifierKeys.Shift|ModifierKeys.Control)} );
        public static RoutedUICommand Cmd_GotoLine               = new RoutedUICommand( Properties.Localizable.CmdGotoLineLabel, "Cmd_GotoLine", typeof(Commands),new InputGestureCollection(){ new KeyGesture(Key.G, ModifierKeys.Control) } );

        /// <summary>
        /// F3 repeats the search forward and Shift+F3 backward; adding Ctrl gives the variants that
        /// search for the current selection.
        /// </summary>
        public static RoutedUICommand Cmd_FindForward                   = new RoutedUICommand( Properties.Localizable.CmdFindNext, "Cmd_FindForward", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F3)} );
        public static RoutedUICommand Cmd_FindBackward                  = new RoutedUICommand( Properties.Localizable.CmdFindPrev, "Cmd_FindBackward", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F3, ModifierKeys.Shift)} );
        public static RoutedUICommand Cmd_FindSelectedForward           = new RoutedUICommand( Properties.Localizable.CmdFindNextOccurrenceCurrentSelection, "Cmd_FindSelectedForward", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F3, ModifierKeys.Control)} );
        public static RoutedUICommand Cmd_FindSelectedBackward          = new RoutedUICommand( Properties.Localizable.CmdFindPrevOccurrenceCurrentSelection, "Cmd_FindSelectedBackward", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F3, ModifierKeys.Shift|ModifierKeys.Control)} );
        /// <summary>
        /// The three replace commands carry no gesture, so no key invokes them.
        /// </summary>
        public static RoutedUICommand Cmd_ReplaceForward                = new RoutedUICommand( Properties.Localizable.CmdReplaceNext, "Cmd_ReplaceForward", typeof(Commands) );
        public static RoutedUICommand Cmd_ReplaceBackward               = new RoutedUICommand( Properties.Localizable.CmdReplaceNext, "Cmd_ReplaceBackward", typeof(Commands) );
        public static RoutedUICommand Cmd_ReplaceAll                    = new RoutedUICommand( Properties.Localizable.CmdReplaceAll, "Cmd_ReplaceAll", typeof(Commands) );

        /// <summary>
        /// Ctrl+F and Ctrl+H open find and replace; adding Alt gives the same pair scoped to the
        /// whole project.
        /// </summary>
        public static RoutedUICommand Cmd_OpenFind                      = new RoutedUICommand( Properties.Localizable.CmdFind, "Cmd_OpenFind", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F, ModifierKeys.Control)} );
        public static RoutedUICommand Cmd_OpenReplace                   = new RoutedUICommand( Properties.Localizable.CmdReplace, "Cmd_OpenReplace", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.H, ModifierKeys.Control)} );
        public static RoutedUICommand Cmd_OpenFindInProject             = new RoutedUICommand( Properties.Localizable.CmdFindInProject, "Cmd_OpenFindInProject", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F, ModifierKeys.Alt|ModifierKeys.Control)} );
        public static RoutedUICommand Cmd_OpenReplaceInProject          = new RoutedUICommand( Properties.Localizable.CmdReplaceInProject, "Cmd_OpenReplaceInProject", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.H, ModifierKeys.Alt|ModifierKeys.Control)} );

        /// <summary>
        /// F9 toggles a breakpoint and Ctrl+F9 switches it between enabled and disabled; clearing
        /// all breakpoints has no key and takes its text from a Str resource rather than a Cmd one.
        /// </summary>
        public static RoutedUICommand Cmd_ToggleBreakPoint              = new RoutedUICommand( Properties.Localizable.CmdToggleBreakpoint, "Cmd_ToggleBreakPoint", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F9)} );
        public static RoutedUICommand Cmd_ClearBreakPoints              = new RoutedUICommand( Properties.Localizable.StrClearAllBreakpoints, "Cmd_ClearBreakPoints", typeof(Commands) );
        public static RoutedUICommand Cmd_ToggleBreakPointEnabled       = new RoutedUICommand( Properties.Localizable.CmdEnableDisableBreakpoint, "Cmd_ToggleBreakPointEnabled", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F9, ModifierKeys.Control)} );

        /// <summary>
        /// Key.Oem6 is a layout-dependent key (the closing bracket on a US layout), so the gesture
        /// is given the localized display string gsCtrl, which menus show in place of a generated
        /// key name.
        /// </summary>
        public static RoutedUICommand Cmd_MatchScope                    = new RoutedUICommand( Properties.Localizable.CmdMatchScope, "Cmd_MatchScope", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.Oem6, ModifierKeys.Control, Properties.Localizable.gsCtrl)} );

        //
        //Controller
        public static RoutedUICommand Cmd_ProgramPause          = new RoutedUICommand( Properties.Localizable.CmdPause, "Cmd_ProgramPause", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.Pause, ModifierKeys.Shift)} );
        /// <summary>
        /// For run control, F5 runs, Shift+F5 stops and Shift+Pause pauses.
        /// </summary>
        public static RoutedUICommand Cmd_ProgramRun            = new RoutedUICommand( Properties.Localizable.CmdRun, "Cmd_ProgramRun", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F5)} );
        public static RoutedUICommand Cmd_ProgramStop           = new RoutedUICommand( Properties.Localizable.CmdStop, "Cmd_ProgramStop", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F5, ModifierKeys.Shift)} );
        /// <summary>
        /// Stepping uses F10 to step, F11 to step in and Shift+F10 to step out.
        /// </summary>
        public static RoutedUICommand Cmd_ProgramStep           = new RoutedUICommand( Properties.Localizable.CmdStep, "Cmd_ProgramStep", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F10)} );
        public static RoutedUICommand Cmd_ProgramStepIn         = new RoutedUICommand( Properties.Localizable.CmdStepIn, "Cmd_ProgramStepIn", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F11)} );
        public static RoutedUICommand Cmd_ProgramStepOut        = new RoutedUICommand( Properties.Localizable.CmdStepOut, "Cmd_ProgramStepOut", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F10, ModifierKeys.Shift)} );
        /// <summary>
        /// F7 compiles and Ctrl+Shift+D starts debugging.
        /// </summary>
        public static RoutedUICommand Cmd_ProgramCompile        = new RoutedUICommand( Properties.Localizable.CmdCompile, "Cmd_ProgramCompile", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.F7)} );
        public static RoutedUICommand Cmd_ProgramDebug          = new RoutedUICommand( Properties.Localizable.CmdDebug, "Cmd_ProgramDebug", typeof(Commands), new InputGestureCollection(){ new KeyGesture(Key.D, ModifierKeys.Control|ModifierKeys.Shift)} );
		
        /// <summary>
        /// Ctrl+E opens the editor and Ctrl+W watches a variable; a plain letter key is a valid
        /// KeyGesture only with a modifier such as Ctrl.
        /// </summary>
        public static RoutedUICommand Cmd_OpenEditor                    = new RoutedUICommand( Properties.Localizable.CmdEdit, "Cmd_OpenEditor", typeof(Commands), new InputGestureCollection(){ new KeyGesture( Key.E, ModifierKeys.Control) } );
		        //
        //Debugger
        public static RoutedUICommand Cmd_WatchVariable         = new RoutedUICommand( Properties.Localizable.CmdWatchVariable,"Cmd_WatchVariable",typeof(Commands), new InputGestureCollection(){ new KeyGesture( Key.W, ModifierKeys.Control) } );

        /// <summary>
        /// A bare Delete is accepted as a gesture without modifiers, unlike letter keys, and gsDel
        /// supplies its displayed shortcut text; its Text resource is the same CmdDelete used by
        /// Cmd_ProgramDelete.
        /// </summary>
        public static RoutedUICommand Cmd_Delete                = new RoutedUICommand( Properties.Localizable.CmdDelete,"Cmd_Delete",typeof(Commands), new InputGestureCollection(){ new KeyGesture( Key.Delete, ModifierKeys.None, Properties.Localizable.gsDel ) } );
    }
}
