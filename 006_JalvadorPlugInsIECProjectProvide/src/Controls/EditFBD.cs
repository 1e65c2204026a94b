/*
 * Hosts a native function block diagram editor from W5EditFBD.dll inside a K5ControlBase control
 * and drives it only through string commands. Each request is packed into an argv array and sent
 * through ExecuteCommand. That call reaches the native window only once Hwnd is set, and it turns
 * any exception into 0, so a zero result can mean "false", "no window" or "failed". The editing
 * mode is state shared between the control and its ControlCommand_Mode toolbar commands. A command
 * sets CurrentMode, the setter sends "Check" and raises "CurrentMode", and every mode command then
 * re-announces IsChecked, whose getter asks the native editor again. After creation a default
 * block is made current, and the first UpdateControlState switches to select mode.
 */
using System;

namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    public class EditFBD : K5ControlBase, Jalvador.SharedLibrary.IToolBoxContentProvider
    {
        /// <summary>
        /// Opens a standalone FBD program.
        /// </summary>
        public EditFBD(Jalvador.PlugIns.IECProjectProvider.IEC61331.ProjectItemProgramFBD program)
            : base(program)
        {
        }
        protected override void OnControlCreated()
        {
            base.OnControlCreated();
            // Looks up the block registered under the name "&"; a result of 0 means it was not
            // found, and then no block is set.
            uint fbid_dummy = Jalvador.PlugIns.IECProjectProvider.Internal.DBReg.FindBlock("&");
            if (fbid_dummy != 0)
            {
                // Same argument layout as Execute_SetCurrentFB: name "&", its ID, 2 inputs, 1
                // output, not instanciable ("0"), not a DB object ("0").
                string[] argv = new string[]{ "SetCurrentFB", "&", fbid_dummy.ToString(), "2", "1","0","0" };
                // Runs after base.OnControlCreated; while Hwnd is still zero, ExecuteCommand
                // returns 0 without reaching the native editor, so the command would be dropped.
                this.ExecuteCommand(argv.Length , argv);
            }
        }
        /// <summary>
        /// Used when the FBD body is a child of an SFC program; the load/save delegates, parent
        /// editor, child kind and child ID go unchanged to the base constructor.
        /// </summary>
        public EditFBD(Jalvador.PlugIns.IECProjectProvider.IEC61331.ProjectItemProgramSFC program, LoadSaveSFCChildDelegate _sfcLoad, LoadSaveSFCChildDelegate _sfcSave,
                                 EditSFC sfcParent, EditSFC.Level2Item sfcChildType, int sfcChildID)
            : base(program, _sfcLoad, _sfcSave, sfcParent, sfcChildType, sfcChildID)
        {
        }      

        /// <summary>
        /// Mode numbers sent as the argument of IsCheck, CanCheck and Check; no constant has the
        /// value 14, and FBD_ADDRULE is 15.
        /// </summary>
        const int FBD_SELECT = 0;
        const int FBD_ADD_FB = 1;
        const int FBD_ADD_VAR = 2;
        const int FBD_ADD_COMMENT = 3;
        const int FBD_ADD_ARC = 4;
        const int FBD_ADD_CORNER = 5;
        const int FBD_ADD_BREAK = 6;
        const int FBD_ADD_LABEL = 7;
        const int FBD_ADD_JUMP = 8;
        const int FBD_ADD_LEFTRAIL = 9;
        const int FBD_ADD_CONTACT = 10;
        const int FBD_ADD_OR = 11;
        const int FBD_ADD_COIL = 12;
        const int FBD_ADD_RIGHTRAIL = 13;
        const int FBD_ADDRULE = 15;
        const int SYM_VERT = 1;
        const int SYM_HORZ = 2;

        /// <summary>
        /// Asks the native editor whether mode is active; it returns false both when the mode is
        /// off and when the window does not exist yet.
        /// </summary>
        private bool IsModeOn(uint mode)
        {
            string[] argv = new string[2];
            argv[0] = "IsCheck";
            argv[1] = mode.ToString();
            return this.ExecuteCommand(argv.Length, argv) != 0;
        }
        /// <summary>
        /// Asks whether mode can be entered right now; this feeds ControlCommand_Mode.IsEnabled.
        /// </summary>
        private bool CanTurnModeOn(uint mode)
        {
            string[] argv = new string[2];
            argv[0] = "CanCheck";
            argv[1] = mode.ToString();
            return this.ExecuteCommand(argv.Length, argv) != 0;
        }
        private void SetModeOn(uint mode)
        {
            string[] argv = new string[2];
            argv[0] = "Check";
            argv[1] = mode.ToString();
            // _currentMode is recorded before the native call and is kept even if the call returns
            // 0. CurrentMode therefore reports the requested mode, while IsModeOn reports what the
            // native editor actually holds.
            _currentMode = mode;
            this.ExecuteCommand(argv.Length, argv);
        }

        /// <summary>
        /// Last mode requested through SetModeOn; it starts at 0, which equals FBD_SELECT.
        /// </summary>
        uint _currentMode;

        /// <summary>
        /// Text reported for a program with no content and written when contents are cleared.
        /// </summary>
        public const string EmptyText = "#info=WSED1EDT\r\n#endinfo\r\n";

        /// <summary>
        /// Setting this sends the mode to the native editor and raises "CurrentMode". Every
        /// ControlCommand_Mode turns that into an IsChecked notification, so all mode buttons
        /// refresh, not just the one clicked.
        /// </summary>
        uint CurrentMode
        {
            get
            {
                return _currentMode;
            }
            set
            {
                SetModeOn(value);
                NotifyPropertyChanged("CurrentMode");
            }
        }

        /// <summary>
        /// Sends DISPLAYFBDORDER with two "0" arguments; ControlCommand_ShowOrder triggers it.
        /// </summary>
        private void ShowHideOrder()
        {
            this.ExecuteCommand(3, new string[]{  "DISPLAYFBDORDER",  "0",  "0" });
        }

        /// <summary>
        /// True until the first UpdateControlState, which uses it to enter select mode exactly
        /// once.
        /// </summary>
        bool _isFirstUpdate = true;

        public override void UpdateControlState()
        {
            base.UpdateControlState();
            if (_isFirstUpdate)
            {
                _isFirstUpdate = false;
                // Calls SetModeOn directly rather than the CurrentMode setter, so no "CurrentMode"
                // change is raised; the mode commands see the new state when their OnUpdateState
                // compares it against _wasOn.
                this.SetModeOn(FBD_SELECT);
            }
        }

        

        /// <summary>
        /// True for FBD programs, false for any other program type.
        /// </summary>
        protected override bool Execute_IsDefaultEditorFor(Jalvador.PlugIns.IECProjectProvider.IEC61331.ProjectItemProgram prog)
        {
            return (prog is Jalvador.PlugIns.IECProjectProvider.IEC61331.ProjectItemProgramFBD);
        }

        protected override void OnDispose(bool isDisposing)
        {
            base.OnDispose(isDisposing);
        }

        /// <summary>
        /// Reads the native class name; a null pointer becomes an empty string, otherwise the ANSI
        /// string at the pointer is copied into a managed string.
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
        /// Native entry points of the FBD editor library, using the cdecl convention and ANSI
        /// strings.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("W5EditFBD.dll", EntryPoint = "K5GetClassName", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal static extern IntPtr GetClassName();
        [System.Runtime.InteropServices.DllImport("W5EditFBD.dll", EntryPoint = "K5ExecuteCommand", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern Int32 K5ExecuteCommand(IntPtr hWnd, int argc, string[] argv);
        /// <summary>
        /// Binds the same K5ExecuteCommand entry point with raw pointers, for callers that marshal
        /// argv themselves.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("W5EditFBD.dll", EntryPoint = "K5ExecuteCommand", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern Int32 K5ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv);

        /// <summary>
        /// Any exception from the native call, such as a missing DLL or entry point, is swallowed
        /// and returned as 0, the same value as a "false" answer.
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
        /// Instance form used throughout the editor; it returns 0 without touching native code
        /// while Hwnd is zero, for example before the control is created.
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
        /// Packs the block into seven arguments: name, ID, input count, output count, then "1"/"0"
        /// flags for instanciable and DB object. For example, an instanciable block with 3 inputs
        /// and 2 outputs that is not a DB object sends "3", "2", "1", "0" after its name and ID.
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

        /// <summary>
        /// Opens help for the selected symbol when there is one, otherwise the general FBD editing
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
                helpFile.LaunchGeneralHelp("EditingFBDPrograms");
            }
        }

        /// <summary>
        /// Clears the selection in the native editor with a single-argument command.
        /// </summary>
        public override void Execute_SelectNone()
        {
            this.ExecuteCommand(1, new string[]{"DeselectAll"});
        }

        public override void WndProc(uint msg, IntPtr wParam, IntPtr lParam)
        {
            base.WndProc(msg, wParam, lParam);
        }

        protected override void InitCommands()
        {
            // Shared bindings and common edit commands are added first, so zoom and grid follow
            // them in _editCommands, and the common debug commands come after.
            this.InitCommandBindings();
            this.InitCommonEditCommands();

            this._editCommands.Add(new K5ControlBase.ControlCommand_ZoomIn(this)); 
            this._editCommands.Add(new K5ControlBase.ControlCommand_ZoomOut(this));
            this._editCommands.Add(new K5ControlBase.ControlCommand_Grid(this));

            this.InitCommonDebugCommands();

            this._toolCommands.Add(new K5ControlBase.ControlCommand_SelectVar(this));
            this._toolCommands.Add(new K5ControlBase.ControlCommand_SelectFunction(this));
            // A null entry is stored here, so any code that walks _toolCommands meets a null
            // between the selection commands and the rest.
            this._toolCommands.Add(null);
            this._toolCommands.Add(new K5ControlBase.ControlCommand_Variables(this));
            this._toolCommands.Add(new K5ControlBase.ControlCommand_Types(this));
            this._toolCommands.Add(new K5ControlBase.ControlCommand_ShowBreakpoints(this));
            this._toolCommands.Add(new K5ControlBase.ControlCommand_Toolbox(this));
            
            // Control commands are the order display command, the item style toggle, then one
            // ControlCommand_Mode per FBD_* mode constant, each with its localized label and
            // image.
            this._controlCommands.Add(new ControlCommand_ShowOrder(this));
            this._controlCommands.Add(new K5ControlBase.ControlCommand_Edit_ToggleItemStyle(this)); 

            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_SELECT, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDSelect,      ControlCommand_Mode.image_Select));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_FB, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddFB,          ControlCommand_Mode.image_FB));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_VAR, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddVar,        ControlCommand_Mode.image_Var));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_COMMENT, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddComment,  ControlCommand_Mode.image_Comment));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_ARC, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddArc,        ControlCommand_Mode.image_Arc));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_CORNER, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddCorner,    ControlCommand_Mode.image_Corner));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_BREAK, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddBreak,      ControlCommand_Mode.image_Break));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_LABEL, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddLabel,      ControlCommand_Mode.image_Label));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_JUMP, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddJump,       ControlCommand_Mode.image_Jump));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_LEFTRAIL, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddLeftRail,  ControlCommand_Mode.image_LRail));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_CONTACT, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddContact,  ControlCommand_Mode.image_Contact));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_OR, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddOr,            ControlCommand_Mode.image_Or));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_COIL, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddCoil,        ControlCommand_Mode.image_Coil));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADD_RIGHTRAIL, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddRightRail, ControlCommand_Mode.image_RRail));
            this._controlCommands.Add(new ControlCommand_Mode(this, FBD_ADDRULE, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FBDAddRule,         ControlCommand_Mode.image_Link));
        }

        /// <summary>
        /// Never returns null or empty: a program with no text yet is reported as EmptyText.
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
        /// Clearing writes EmptyText, so a cleared program reads back the same text that
        /// Execute_GetText gives for an empty one.
        /// </summary>
        public override void Execute_ClearContents()
        {
            Execute_SetText(EmptyText);
        }

        #region Jalvador.SharedLibrary.IToolBoxContentProvider Members

        /// <summary>
        /// Returns the shared DefaultToolBoxContent.Content instead of building editor-specific
        /// content.
        /// </summary>
        public System.Windows.UIElement ToolBoxContent
        {
            get
            {
                return DefaultToolBoxContent.Content;
            }
        }

        #endregion

        /// <summary>
        /// Toolbar command for one editing mode. Its checked and enabled states are both read live
        /// from the native editor, and _wasOn and _wasEnabled keep the last values so notifications
        /// fire only on a change.
        /// </summary>
        class ControlCommand_Mode : K5ControlBase.ControlCommand_Base
        {
            bool _wasOn;
            bool _wasEnabled;
            public ControlCommand_Mode(EditFBD control, uint mode, string text, System.Uri imageUri)
                : base(control, text, imageUri)
            {
                // Every mode except select is filed under the mhAdd context menu path.
                if (mode != FBD_SELECT)
                {
                    this.ContextMenuPath = Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.mhAdd;
                }
                _mode = mode;
                // Initial cached values; if the native window does not exist yet, both queries
                // read as false.
                _wasOn = IsChecked;
                _wasEnabled = IsEnabled;
            }
            protected override void OnControlPropertyChanged(string name)
            {
                // Any mode change makes this command re-announce IsChecked, since the change can
                // affect any mode's checked state, not only the one selected.
                if (String.Compare(name, "CurrentMode") == 0)
                {
                    NotifyPropertyChanged("IsChecked");
                }
            }
            uint _mode;
            public uint Mode
            {
                get
                {
                    return _mode;
                }
            }
            public override bool IsEnabled
            {
                get
                {
                    // Enabled only when the project is editable and the native editor accepts this
                    // mode, that is, CanCheck returns non-zero.
                    return _control.Context.IECProject.IsEditable && (_control as EditFBD).CanTurnModeOn(_mode);
                }
            }
            public override bool IsCheckable
            {
                get { return false; }
            }
            public override bool IsChecked
            {
                get
                {
                    return (_control as EditFBD).IsModeOn(_mode);
                }
                // The assigned value is ignored: assigning true or false runs the command through
                // Execute, which selects this mode.
                set
                {
                    Execute(null);
                    NotifyPropertyChanged("IsChecked");
                }
            }
            /// <summary>
            /// Goes through the CurrentMode setter so the mode reaches the native editor and the
            /// change is broadcast to all mode commands.
            /// </summary>
            protected override void DoExecute()
            {
                (_control as EditFBD).CurrentMode = _mode;
            }
            protected override void  OnUpdateState()
            {
                base.OnUpdateState();
                // Polls native state on each update; IsEnabled is queried once for the comparison
                // and again when caching, and each query is a native call.
                bool checkedState = (_control as EditFBD).IsModeOn(_mode);
                if (checkedState != _wasOn)
                {
                    _wasOn = checkedState;
                    NotifyPropertyChanged("IsChecked");
                }
                if (_wasEnabled != IsEnabled)
                {
                    _wasEnabled = IsEnabled;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
            #region images
            
            /// <summary>
            /// Pack URIs of the mode images that InitCommands passes to each constructor.
            /// </summary>
            public static System.Uri image_Select = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_Select.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_FB = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_FB.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_Var = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_Var.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_Comment = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_Comment.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_Arc = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_Arc.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_Corner = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_Corner.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_Break = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_Break.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_Label = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_Label.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_Jump = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_Jump.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_LRail = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_LRail.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_Contact = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_Contact.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_Or = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_OR.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_Coil = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_Coil.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_RRail = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_RRail.png", System.UriKind.RelativeOrAbsolute);
            public static System.Uri image_Link = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_Link.png", System.UriKind.RelativeOrAbsolute);
            #endregion
        }


        #region ControlCommand_ShowOrder
        /// <summary>
        /// Command that sends the order display request through ShowHideOrder; it reports itself
        /// enabled at all times, even when the project is not editable.
        /// </summary>
        class ControlCommand_ShowOrder : K5ControlBase.ControlCommand_Base
        {
            #region image Uris
            static System.Uri imageUri = new System.Uri("/IECProjectProvider.MPV3PlugIn;component/Images/FBD_Order.png", System.UriKind.RelativeOrAbsolute);
            #endregion
            public ControlCommand_ShowOrder(EditFBD control)
                : base(control, Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_ShowOrder, imageUri)
            {
            }
            public override bool IsEnabled
            {
                get
                {
                    return true;
                }
            }
            public override bool IsCheckable
            {
                get { return false; }
            }
           protected override void DoExecute()
            {
                (_control as EditFBD).ShowHideOrder();
            }
        }
        #endregion
    }
}
