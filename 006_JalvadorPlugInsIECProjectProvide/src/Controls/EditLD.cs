/*
 * Hosts the native ladder diagram editor from W5EditLD.dll inside a K5ControlBase control and
 * talks to it only through string commands sent by ExecuteCommand. Its editing actions come from
 * the static string_cmds table, and InitCommands wraps each CmdPair entry in a ControlCommand_LD.
 * Such a command is enabled while the entry's query command returns non-zero, and it sends the
 * entry's action command when run. Adding an action therefore means adding a table entry whose two
 * commands the native editor accepts. Native calls return 0 while the window handle is unset or
 * when they throw, so every table command reads as disabled until the control is created.
 */
using System;

namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    public class EditLD : K5ControlBase, Jalvador.SharedLibrary.IToolBoxContentProvider
    {
        /// <summary>
        /// Text reported for a program with no content and written by Execute_ClearContents.
        /// </summary>
        public const string EmptyText = "#info=LDEDIT\r\nBOF\r\nEOF\r\n#endinfo\r\n";
        public EditLD(Jalvador.PlugIns.IECProjectProvider.IEC61331.ProjectItemProgramLD program)
            : base(program)
        {
        }
        /// <summary>
        /// Same startup step as the FBD editor: once the native window exists, the block registered
        /// as "&amp;" becomes current with 2 inputs, 1 output and both flags "0".
        /// </summary>
        protected override void OnControlCreated()
        {
            base.OnControlCreated();
            uint fbid_dummy = Jalvador.PlugIns.IECProjectProvider.Internal.DBReg.FindBlock("&");
            if (fbid_dummy != 0)
            {
                string[] argv = new string[] { "SetCurrentFB", "&", fbid_dummy.ToString(), "2", "1", "0", "0" };
                this.ExecuteCommand(argv.Length, argv);
            }
        }
        /// <summary>
        /// Constructor for an LD body that is a child of an SFC program; the delegates, parent
        /// editor, child kind and ID go unchanged to the base.
        /// </summary>
        public EditLD(Jalvador.PlugIns.IECProjectProvider.IEC61331.ProjectItemProgramSFC program, LoadSaveSFCChildDelegate _sfcLoad, LoadSaveSFCChildDelegate _sfcSave,
                                 EditSFC sfcParent, EditSFC.Level2Item sfcChildType, int sfcChildID)
            : base(program, _sfcLoad, _sfcSave, sfcParent, sfcChildType, sfcChildID)
        {
        }
        /// <summary>
        /// Table row for one ladder action: menu title, the command that asks whether the action is
        /// possible, the command that performs it, its image and its context menu path.
        /// </summary>
        class CmdPair
        {
            public string stringIsEnabled;
            public string stringExecute;
            public string title;
            public Uri imageUri;
            public string ContextMenuPath = string.Empty;
            public CmdPair(string _title, string _stringIsEnabled, string _stringExecute, Uri imagePath,string _contextMenuPath)
            {
                this.title = _title;
                this.stringIsEnabled = _stringIsEnabled;
                this.stringExecute = _stringExecute;
                this.ContextMenuPath = _contextMenuPath;
                try
                {
                    this.imageUri = imagePath;
                }
                catch (Exception)
                {
                }
            }
        };

        /// <summary>
        /// Twelve actions. The align coils entry has an empty context menu path, and the other
        /// eleven sit under mhInsert.
        /// </summary>
        private static CmdPair[] string_cmds = new CmdPair[]
                                {
                                    new CmdPair(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.LDAlignCoils,           "CANALIGNCOILS",        "ALIGNCOILS", new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/LD_AlignCoils.bmp", System.UriKind.RelativeOrAbsolute),string.Empty),
                                    new CmdPair(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.LDInsertContactBefore,  "CANINSERTCONTACTBEFORE", "INSERTCONTACTBEFORE", new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/LD_ContactBefore.bmp", System.UriKind.RelativeOrAbsolute),Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.mhInsert),
                                    new CmdPair(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.LDInsertContactAfter,   "CANINSERTCONTACTAFTER", "INSERTCONTACTAFTER", new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/LD_ContactAfter.bmp", System.UriKind.RelativeOrAbsolute),Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.mhInsert),
                                    new CmdPair(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.LDInsertContactParallel,"CANINSERTCONTACTPARALLEL", "INSERTCONTACTPARALLEL", new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/LD_ContactParallel.bmp", System.UriKind.RelativeOrAbsolute),Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.mhInsert),
                                    new CmdPair(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.LDInsertCoil,            "CANINSERTCOIL",        "INSERTCOIL", new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/LD_Coil.bmp", System.UriKind.RelativeOrAbsolute),Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.mhInsert),
                                    new CmdPair(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.LDInsertFBBefore,       "CANINSERTFBBEFORE",    "INSERTFBBEFORE", new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/LD_FBBefore.bmp", System.UriKind.RelativeOrAbsolute),Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.mhInsert),
                                    new CmdPair(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.LDInsertFBAfter,        "CANINSERTFBAFTER",     "INSERTFBAFTER", new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/LD_FBAfter.bmp", System.UriKind.RelativeOrAbsolute),Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.mhInsert),
                                    new CmdPair(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.LDInsertFBParallel,     "CANINSERTFBPARALLEL",  "INSERTFBPARALLEL", new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/LD_FBParallel.bmp", System.UriKind.RelativeOrAbsolute),Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.mhInsert),
                                    new CmdPair(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.LDInsertJump,           "CANINSERTJUMP",        "INSERTJUMP", new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/LD_Jump.bmp", System.UriKind.RelativeOrAbsolute),Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.mhInsert),
                                    new CmdPair(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.LDInsertRung,           "CANINSERTRUNG",        "INSERTRUNG", new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/LD_Rung.bmp", System.UriKind.RelativeOrAbsolute),Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.mhInsert),
                                    new CmdPair(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.LDInsertComment,        "CANINSERTCOMMENT",     "INSERTCOMMENT", new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/LD_Comment.bmp", System.UriKind.RelativeOrAbsolute),Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.mhInsert),
                                    new CmdPair(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.LDInsertHorizontalLine, "CANINSERTHORZ",        "INSERTHORZ", new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/LD_HorizontalLine.bmp", System.UriKind.RelativeOrAbsolute), Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.mhInsert)
                                };


        /// <summary>
        /// Generic command built from one CmdPair; its only state is a cached enabled flag.
        /// </summary>
        class ControlCommand_LD : K5ControlBase.ControlCommand_Base
        {
            bool _isEnabled;
            CmdPair _pair;
            public ControlCommand_LD(K5ControlBase control, CmdPair cmdPair)
                : base(control, cmdPair.title, cmdPair.imageUri)
            {
                _pair = cmdPair;
                // Caches the first answer so OnUpdateState raises IsEnabled only when the native
                // answer later changes.
                _isEnabled = IsEnabled;
                this.ContextMenuPath = _pair.ContextMenuPath;
            }
            public override bool IsEnabled
            {
                get
                {

                    // Sends the pair's query on its own, such as "CANINSERTCOIL"; non-zero means
                    // enabled, while zero also covers a missing window and a failed native call.
                    return _control.ExecuteCommand(1, new string[]{_pair.stringIsEnabled}) != 0;
                }
            }
            protected override void DoExecute()
            {
                // Sends the action on its own, such as "INSERTCOIL"; the native return value is
                // discarded.
                _control.ExecuteCommand(1, new string[]{_pair.stringExecute});
            }
            /// <summary>
            /// Re-queries the native editor on each update and raises IsEnabled only when the
            /// answer differs from the cached one.
            /// </summary>
            protected override void  OnUpdateState()
            {
                base.OnUpdateState();
                bool state = this.IsEnabled;
                if (_isEnabled != state)
                {
                    _isEnabled = state;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// True for LD programs, false for any other program type.
        /// </summary>
        protected override bool Execute_IsDefaultEditorFor(Jalvador.PlugIns.IECProjectProvider.IEC61331.ProjectItemProgram prog)
        {
            return ((prog is Jalvador.PlugIns.IECProjectProvider.IEC61331.ProjectItemProgramLD));
        }

        /// <summary>
        /// Opens help for the selected symbol when there is one, otherwise the general LD editing
        /// topic.
        /// </summary>
        protected override void Execute_ShowHelp(Jalvador.PlugIns.IECProjectProvider.IECHelp helpFile)
        {
            string symbol = this.GetSelectedSymbol();
            if (!String.IsNullOrEmpty(symbol))
            {
                helpFile.LaunchProgrammingHelp(symbol);
            }
            else
            {
                helpFile.LaunchGeneralHelp("EditingLDPrograms");
            }
        }

        public override void Execute_SelectNone()
        {
        }
        
        protected override void OnDispose(bool isDisposing)
        {
            base.OnDispose(isDisposing);
        }

        /// <summary>
        /// A null pointer from the native library becomes an empty string; otherwise the ANSI text
        /// at the pointer is copied.
        /// </summary>
        protected override string Execute_GetClassName()
        {
            IntPtr ptr = GetClassName();
            if (ptr == IntPtr.Zero)
            {
                return String.Empty;
            }
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(ptr);
        }

        /// <summary>
        /// Native entry points of the LD editor library; the pointer variant binds the same
        /// K5ExecuteCommand entry point.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("W5EditLD.dll", EntryPoint = "K5GetClassName", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal static extern IntPtr GetClassName();
        [System.Runtime.InteropServices.DllImport("W5EditLD.dll", EntryPoint = "K5ExecuteCommand", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern Int32 K5ExecuteCommand(IntPtr hWnd, int argc, string[] argv);
        [System.Runtime.InteropServices.DllImport("W5EditLD.dll", EntryPoint = "K5ExecuteCommand", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern Int32 K5ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv);

        /// <summary>
        /// Exceptions from the native call are swallowed and returned as 0, which callers cannot
        /// tell apart from a "false" answer.
        /// </summary>
        internal static int ExecuteCommand(IntPtr hWnd, int argc, string[] argv)
        {
            try
            {
                return K5ExecuteCommand(hWnd, argc, argv);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        internal static int ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv)
        {
            try
            {
                return K5ExecuteCommandPtr(hWnd, argc, argv);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns 0 without calling native code while Hwnd is zero, so queries made before
        /// creation read as false.
        /// </summary>
        public override int ExecuteCommand(int argc, string[] argv)
        {
            if (Hwnd != IntPtr.Zero)
                return ExecuteCommand(Hwnd, argc, argv);
            return 0;
        }
        public override int ExecuteCommandPtr(int argc, IntPtr[] argv)
        {
            if (Hwnd != IntPtr.Zero)
                return ExecuteCommandPtr(Hwnd, argc, argv);
            return 0;
        }

        /// <summary>
        /// Never returns null or empty: an empty program is reported as EmptyText.
        /// </summary>
        public override string Execute_GetText()
        {
            string text = base.Execute_GetText();
            if (String.IsNullOrEmpty(text))
            {
                text = EmptyText;
           }
            return text;
        }

        /// <summary>
        /// Clearing writes EmptyText, matching what Execute_GetText returns for an empty program.
        /// </summary>
        public override void Execute_ClearContents()
        {
            Execute_SetText(EmptyText);
        }


        /// <summary>
        /// Seven arguments in the same layout as OnControlCreated: name, ID, input count, output
        /// count, instanciable flag, DB object flag, with each flag sent as "1" or "0".
        /// </summary>
        public override void Execute_SetCurrentFB(FunctionBlockInfo bi)
        {
            string[] argv = new string[7];
            argv[0] = "SetCurrentFB";
            argv[1] = bi.DisplayName;
            argv[2] = bi.ID.ToString();
            argv[3] = bi.NumInputs.ToString();
            argv[4] = bi.NumOutputs.ToString();
            argv[5] = (bi.IsInstanciable) ? "1" : "0";
            argv[6] = (bi.IsDbObject) ? "1" : "0";
            int retVal = this.ExecuteCommand(argv.Length, argv);
        }

        

        public override void WndProc(uint msg, IntPtr wParam, IntPtr lParam)
        {
            base.WndProc(msg, wParam, lParam);
        }

        public override bool Execute_CanShowVarSelection()
        {
            return base.Execute_CanShowVarSelection();
        }
   

        protected override void InitCommands()
        {
            this.InitCommandBindings();
            this.InitCommonEditCommands();
            // Zoom and grid follow the common edit commands in _editCommands; the tool list below
            // matches the FBD editor, including its null entry.
            this._editCommands.Add(new K5ControlBase.ControlCommand_ZoomIn(this)); 
            this._editCommands.Add(new K5ControlBase.ControlCommand_ZoomOut(this));
            this._editCommands.Add(new K5ControlBase.ControlCommand_Grid(this));

            this.InitCommonDebugCommands();

            this._toolCommands.Add(new K5ControlBase.ControlCommand_SelectVar(this));
            this._toolCommands.Add(new K5ControlBase.ControlCommand_SelectFunction(this));
            this._toolCommands.Add(null);
            this._toolCommands.Add(new K5ControlBase.ControlCommand_Variables(this));
            this._toolCommands.Add(new K5ControlBase.ControlCommand_Types(this));
            this._toolCommands.Add(new K5ControlBase.ControlCommand_ShowBreakpoints(this));
            this._toolCommands.Add(new K5ControlBase.ControlCommand_Toolbox(this));

            // Cleared first, so anything the setup calls above placed in _controlCommands is
            // dropped, leaving the style toggle plus twelve table commands, 13 in all.
            this._controlCommands.Clear();

            this._controlCommands.Add(new K5ControlBase.ControlCommand_Edit_ToggleItemStyle(this));
            // One ControlCommand_LD per string_cmds entry, in table order.
            foreach (CmdPair pair in string_cmds)
            {
                this._controlCommands.Add(new ControlCommand_LD(this, pair));
            }
        }

        #region Jalvador.SharedLibrary.IToolBoxContentProvider Members

        /// <summary>
        /// Returns the shared DefaultToolBoxContent.Content rather than LD-specific content.
        /// </summary>
        public System.Windows.UIElement ToolBoxContent
        {
            get 
            {
                return DefaultToolBoxContent.Content;
            }
        }

        #endregion
    }
}
