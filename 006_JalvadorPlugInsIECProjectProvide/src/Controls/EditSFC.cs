/*
 * Hosts the native SFC (Sequential Function Chart) editor from W5EditSFC.dll and drives it by
 * sending text commands, each with the window handle, through K5ExecuteCommand. Four static tables
 * map each Level2Item (a step's default, N, P0, P1 or notes text, or a transition's code or notes)
 * to the native commands that read or write its text and language. Double-click and level-2
 * notifications arrive in WndProc and lead to PopupChild. PopupChild builds an ST, LD or FBD child
 * editor whose load and save delegates move text between the child and this editor. Each open
 * child holds a reference-counted lock on its step or transition until it is disposed. The SFC
 * insert, reference, renumber and next-item toolbar commands are registered in InitCommands as
 * nested command classes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.PlugIns.IECProjectProvider.Windows;

namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    /// <summary>
    /// SFC program editor over a native window; it tracks its open child editors, and their count
    /// alone decides whether it can close.
    /// </summary>
    public class EditSFC : K5ControlBase
    {
        #region External functions imports

        /// <summary>
        /// Returns a pointer to an ANSI string with the native window class name;
        /// Execute_GetClassName turns it into a managed string.
        /// </summary>
        [DllImport("W5EditSFC.dll", EntryPoint = "K5GetClassName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern IntPtr GetClassName();

        /// <summary>
        /// Every call in this file passes argc equal to argv.Length. The Int32 result depends on
        /// the command: a flag, an item ID or language number, or a pointer to ANSI text.
        /// </summary>
        [DllImport("W5EditSFC.dll", EntryPoint = "K5ExecuteCommand", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 K5ExecuteCommand(IntPtr hWnd, Int32 argc, string[] argv);

        /// <summary>
        /// Binds the same native entry point a second time with an IntPtr array, so callers can
        /// pass arguments they have already marshaled.
        /// </summary>
        [DllImport("W5EditSFC.dll", EntryPoint = "K5ExecuteCommand", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 K5ExecuteCommandPtr(IntPtr hWnd, Int32 argc, IntPtr[] argv);

        #endregion

        #region Constants

        //  SFC Window
        public const int W5EDITSFCLV2_NONE = 0;    //  Don't support double-click
        public const int W5EDITSFCLV2_STIL = 1;    //  support double-click in STIL editor
        public const int W5EDITSFCLV2_LD = 2;       //  support double-click in LD editor
        public const int W5EDITSFCLV2_FBD = 3;       //  support double-click in FBD editor
        public const int W5EDITSFCLV2_FFLD = 4;     //  support double-click in FFLD editor

        /// <summary>
        /// Sent as the text "1" with SetSFCSettings2 once the native control exists.
        /// </summary>
        public const int SFC_NOTIFLVL2 = 1;                   //  LV2  notification
        /// <summary>
        /// The LV2_* values are offsets added to Const.W5EDITN_SFCOPENDEFAULT in WndProc. LV2_P1 is
        /// 2 and LV2_P0 is 4, the reverse of Level2Item, where L2I_STEP_P0 is 2 and L2I_STEP_P1 is
        /// 4. WndProc therefore maps them by name, never by numeric value.
        /// </summary>
        public const int LV2_DEFAULT = 0;          //  0
        public const int LV2_NOTE = 1;             //  1
        public const int LV2_P1 = 2;               //  2
        public const int LV2_N = 3;                //  3
        public const int LV2_P0 = 4;               //  4


        #endregion

        #region Enums

        /// <summary>
        /// Selects which sub-item of a step or transition is meant. It is the key into the four
        /// command tables. L2I_INVALID has no entry in any table, so a lookup with it throws
        /// KeyNotFoundException.
        /// </summary>
        public enum Level2Item
        {
            L2I_INVALID = -1,
            L2I_STEP_DEFAULT = 0,
            L2I_STEP_NOTES = 1,
            L2I_STEP_P0 = 2,
            L2I_STEP_N = 3,
            L2I_STEP_P1 = 4,
            L2I_TRAN_CODE = 5,
            L2I_TRAN_NOTES = 6
        };

        #endregion

        #region Private fields

        /// <summary>
        /// Child editors popped from this SFC; every add or remove refreshes CanClose through the
        /// CollectionChanged handler.
        /// </summary>
        private ObservableCollection<K5ControlBase> _childrenEditors = new ObservableCollection<K5ControlBase>();

        /// <summary>
        /// Native command that returns a pointer to a sub-item's text when given the item ID as its
        /// second argument.
        /// </summary>
        private static readonly Dictionary<Level2Item, string> _getCodeCommands =
            new Dictionary<Level2Item, string>();

        /// <summary>
        /// Native command that writes a sub-item's text, taking the item ID and the new text as
        /// arguments.
        /// </summary>
        private static readonly Dictionary<Level2Item, string> _setCodeCommands =
            new Dictionary<Level2Item, string>();

        /// <summary>
        /// Levels that carry no language (step default, step notes, transition notes) map to an
        /// empty string, and that empty command name is still sent as-is.
        /// </summary>
        private static readonly Dictionary<Level2Item, string> _getLangCommands =
            new Dictionary<Level2Item, string>();

        private static readonly Dictionary<Level2Item, string> _setLangCommands =
            new Dictionary<Level2Item, string>();

        /// <summary>
        /// Step ID mapped to the number of open child windows that hold its lock.
        /// </summary>
        private Dictionary<int, int> _lockedItems = new Dictionary<int, int>();

        /// <summary>
        /// Transition ID mapped to the number of open child windows that hold its lock.
        /// </summary>
        private Dictionary<int, int> _lockedTrans = new Dictionary<int, int>();

        #endregion

        #region Ctors

        /// <summary>
        /// Fills all four tables with one entry for every Level2Item except L2I_INVALID.
        /// </summary>
        static EditSFC()
        {
            _getCodeCommands.Add(Level2Item.L2I_STEP_DEFAULT, "GETSTEPCODE_DEF");
            _getCodeCommands.Add(Level2Item.L2I_STEP_NOTES, "GETSTEPNOTE");
            _getCodeCommands.Add(Level2Item.L2I_STEP_P0, "GETSTEPCODE_P0");
            _getCodeCommands.Add(Level2Item.L2I_STEP_N, "GETSTEPCODE_N");
            _getCodeCommands.Add(Level2Item.L2I_STEP_P1, "GETSTEPCODE_P1");
            _getCodeCommands.Add(Level2Item.L2I_TRAN_CODE, "GETTRANSCODE");
            _getCodeCommands.Add(Level2Item.L2I_TRAN_NOTES, "GETTRANSNOTE");

            _getLangCommands.Add(Level2Item.L2I_STEP_DEFAULT, "");
            _getLangCommands.Add(Level2Item.L2I_STEP_NOTES, "");
            _getLangCommands.Add(Level2Item.L2I_STEP_P0, "GETSTEPLANGUAGEP0");
            _getLangCommands.Add(Level2Item.L2I_STEP_N, "GETSTEPLANGUAGEN");
            _getLangCommands.Add(Level2Item.L2I_STEP_P1, "GETSTEPLANGUAGEP1");
            _getLangCommands.Add(Level2Item.L2I_TRAN_CODE, "GETTRANSLANGUAGE");
            _getLangCommands.Add(Level2Item.L2I_TRAN_NOTES, "");

            _setCodeCommands.Add(Level2Item.L2I_STEP_DEFAULT, "SETSTEPCODE_DEF");
            _setCodeCommands.Add(Level2Item.L2I_STEP_NOTES, "SETSTEPNOTE");
            _setCodeCommands.Add(Level2Item.L2I_STEP_P0, "SETSTEPCODE_P0");
            _setCodeCommands.Add(Level2Item.L2I_STEP_N, "SETSTEPCODE_N");
            _setCodeCommands.Add(Level2Item.L2I_STEP_P1, "SETSTEPCODE_P1");
            _setCodeCommands.Add(Level2Item.L2I_TRAN_CODE, "SETTRANSCODE");
            _setCodeCommands.Add(Level2Item.L2I_TRAN_NOTES, "SETTRANSNOTE");

            _setLangCommands.Add(Level2Item.L2I_STEP_DEFAULT, "");
            _setLangCommands.Add(Level2Item.L2I_STEP_NOTES, "");
            _setLangCommands.Add(Level2Item.L2I_STEP_P0, "SETSTEPLANGUAGEP0");
            _setLangCommands.Add(Level2Item.L2I_STEP_N, "SETSTEPLANGUAGEN");
            _setLangCommands.Add(Level2Item.L2I_STEP_P1, "SETSTEPLANGUAGEP1");
            _setLangCommands.Add(Level2Item.L2I_TRAN_CODE, "SETTRANSLANGUAGE");
            _setLangCommands.Add(Level2Item.L2I_TRAN_NOTES, "");
        }

        public EditSFC(ProjectItemProgramSFC program)
            : base(program)
        {
            // Every add or remove of a child editor runs UpdateControlState, so CanClose is raised
            // again.
            ChildrenEditors.CollectionChanged += ChildrenEditors_CollectionChanged;
        }

        #endregion

        #region Public properties

        //  Children Editors
        public ObservableCollection<K5ControlBase> ChildrenEditors
        {
            get { return _childrenEditors; }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Returns the native language number for one sub-item. Any exception, such as
        /// KeyNotFoundException for L2I_INVALID, gives 0, and 0 selects an EditST in
        /// CreatePopupEditorCodeCommon.
        /// </summary>
        public int GetItemLanguage(uint itemID, Level2Item itemLevel)
        {
            try
            {
                String nativeCommand = _getLangCommands[itemLevel];
                return ExecuteCommand(2, new string[] { nativeCommand, itemID.ToString() });

            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds a context only for a sub-item that has text: a null pointer or an empty string
        /// gives null, so ListChildContetxs skips it. The Int32 result is widened to IntPtr before
        /// it is read as ANSI.
        /// </summary>
        private SFCChildContext GetChildContext( uint itemID, Level2Item itemLevel )
        {
            String nativeCommand = _getCodeCommands[itemLevel];
            Int32 codePtr = ExecuteCommand(2, new string[] { nativeCommand, itemID.ToString() });
            IntPtr res = new IntPtr(codePtr);
            if (res == IntPtr.Zero)
                return null;

            String code = Marshal.PtrToStringAnsi(res);
            if( String.IsNullOrEmpty( code ) )
                return null;

            // The language is asked for only after the text is known to be non-empty.
            int langType = GetItemLanguage(itemID, itemLevel);

            return new SFCChildContext() { Parent = this, ItemID = itemID, Level = itemLevel, LangType = langType };
        }

        /// <summary>
        /// Walks every item in the chart by moving the caret, and returns one context per non-empty
        /// sub-item. Without a window handle it returns an empty list and leaves the caret alone.
        /// </summary>
        public List<SFCChildContext> ListChildContetxs()
        {
            List<SFCChildContext> res = new List<SFCChildContext>();

            if (Hwnd == IntPtr.Zero)
                return res;

            //  store current caret position
            PushCaret();

            //  go to the program start
            GoToBegginning();

            //  enum items
            uint currentStep, currentTrans, prevX, prevY, currX, currY;

            String[] cmd;
            // At each position a selected step wins over a selected transition. A step yields up
            // to five contexts in the order default, N, notes, P0, P1; a transition yields up to
            // two, code then notes.
            do
            {
                cmd = new string[1];

                cmd[0] = "IsSelStep";
                currentStep = (uint)ExecuteCommand(1, cmd);

                cmd[0] = "IsSelTrans";
                currentTrans = (uint)ExecuteCommand(1, cmd);

                SFCChildContext ctx = null;

                if ( currentStep != 0 )
                {
                    ctx = GetChildContext( currentStep, Level2Item.L2I_STEP_DEFAULT );
                    if( ctx != null )
                        res.Add( ctx );

                    ctx = GetChildContext( currentStep, Level2Item.L2I_STEP_N );
                    if( ctx != null )
                        res.Add( ctx );
                    
                    ctx = GetChildContext( currentStep, Level2Item.L2I_STEP_NOTES );
                    if( ctx != null )
                        res.Add( ctx );
                    
                    ctx = GetChildContext( currentStep, Level2Item.L2I_STEP_P0 );
                    if( ctx != null )
                        res.Add( ctx );
                    
                    ctx = GetChildContext( currentStep, Level2Item.L2I_STEP_P1 );
                    if( ctx != null )
                        res.Add( ctx );
                }
                else if( currentTrans != 0 )
                {
                    ctx = GetChildContext( currentTrans, Level2Item.L2I_TRAN_CODE );
                    if (ctx != null)
                        res.Add(ctx);

                    ctx = GetChildContext( currentTrans, Level2Item.L2I_TRAN_NOTES );
                    if( ctx != null )
                        res.Add( ctx );
                }

                //  advance to next item
                prevX = 0;
                prevY = 0;
                // The caret is read before and after NextItem(false). For example, (3,5) before
                // and (3,5) after stops the loop. The item at that last position has already been
                // collected, so each position is visited once.
                Execute_GetCaret(ref prevX, ref prevY);
                NextItem(false);
                
                //  new position
                currX = 0;
                currY = 0;
                Execute_GetCaret(ref currX, ref currY);
            }
            while (currX != prevX || currY != prevY);

            //  restore previous caret position
            PopCaret();

            return res;
        }

        /// <summary>
        /// Dispatches on the context level. Step default and step notes always get an EditST; the
        /// other levels use LangType. L2I_TRAN_NOTES and L2I_INVALID have no case and return null.
        /// </summary>
        public static IK5Control CreateControlFromContext( SFCChildContext context )
        {
            switch (context.Level)
            {
                case Level2Item.L2I_STEP_DEFAULT:
                   return context.Parent.CreatePopupEditor_Actions(context.ItemID);
               
                case Level2Item.L2I_STEP_N:
                    return context.Parent.CreatePopupEditor_N(context.ItemID, context.LangType);

                case Level2Item.L2I_STEP_NOTES:
                    return context.Parent.CreatePopupEditor_Notes(context.ItemID);
                
                case Level2Item.L2I_STEP_P0:
                    return context.Parent.CreatePopupEditor_P0(context.ItemID, context.LangType);
                
                case Level2Item.L2I_STEP_P1:
                    return context.Parent.CreatePopupEditor_P1(context.ItemID, context.LangType);
                
                case Level2Item.L2I_TRAN_CODE:
                    return context.Parent.CreatePopupEditor_Transition(context.ItemID, context.LangType);
            }

            return null;
        }

        #endregion

        #region Private functions

        #region Control event handlers

        /// <summary>
        /// The base creation runs first; the level-2 notification setting is then sent as the
        /// string form of SFC_NOTIFLVL2.
        /// </summary>
        protected override void OnControlCreated()
        {
            base.OnControlCreated();

            //  notify the control that we support item pops.
            ExecuteCommand(2, new String[] { "SetSFCSettings2", SFC_NOTIFLVL2.ToString() });
        }

        protected override void OnDispose(Boolean isDisposing)
        {
            base.OnDispose(isDisposing);
        }

        /// <summary>
        /// Any change to ChildrenEditors re-evaluates the control state so the close availability
        /// follows the child count.
        /// </summary>
        private void ChildrenEditors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.UpdateControlState();
        }

        /// <summary>
        /// Raises CanClose after the base update, because Execute_CanClose depends on the child
        /// editor count.
        /// </summary>
        public override void UpdateControlState()
        {
            base.UpdateControlState();

            NotifyPropertyChanged("CanClose");
        }

        #endregion

        /// <summary>
        /// Returns an empty string when the native library gives a null pointer.
        /// </summary>
        protected override string Execute_GetClassName()
        {
            IntPtr classNamePtr = GetClassName();
            if (classNamePtr == IntPtr.Zero)
                return string.Empty;

            return Marshal.PtrToStringAnsi(classNamePtr);
        }

        /// <summary>
        /// Any exception from the native call, for example a missing DLL or entry point, is turned
        /// into 0. Callers cannot tell a failure from a genuine 0 result.
        /// </summary>
        internal static Int32 ExecuteCommand(IntPtr hWnd, Int32 argc, string[] argv)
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

        /// <summary>
        /// Same exception-to-0 rule as ExecuteCommand, for the IntPtr argument form.
        /// </summary>
        internal static Int32 ExecuteCommandPtr(IntPtr hWnd, Int32 argc, IntPtr[] argv)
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
        /// A nonzero native reply means true; 0, including a swallowed failure or a missing window,
        /// means false.
        /// </summary>
        private Boolean CanInsert()
        {
            return (ExecuteCommand(1, new string[] { "CanInsert" }) != 0 ? true : false);
        }

        /// <summary>
        /// Asks the native editor whether the selected item's reference can be entered
        /// (CANENTERSELREF); nonzero means yes.
        /// </summary>
        private Boolean CanEditReference()
        {
            return (ExecuteCommand(1, new string[] { "CANENTERSELREF" }) != 0 ? true : false);
        }

        /// <summary>
        /// Asks the native editor whether renumbering is possible; nonzero means yes.
        /// </summary>
        private Boolean CanRenumber()
        {
           return (ExecuteCommand(1, new string[] { "CanRenumber"}) != 0 ? true : false);
        }

        /// <summary>
        /// The insert helpers send a single command word and ignore the result. The convergence
        /// helper sends INSERTCNV.
        /// </summary>
        private void InsertStep()
        {
            ExecuteCommand(1, new string[] { "InsertStep" });
        }

        private void InsertTrans()
        {
            ExecuteCommand(1, new string[] { "InsertTrans" });
        }

        private void InsertJump()
        {
            ExecuteCommand(1, new string[] { "InsertJump" });
        }

        private void InsertInitStep()
        {
            ExecuteCommand(1, new string[] { "InsertInitStep" });
        }

        private void InsertMainDiv()
        {
            ExecuteCommand(1, new string[] { "INSERTMAINDIV"});
        }

        private void InsertDiv()
        {
            ExecuteCommand(1, new string[] { "INSERTDIV" });
        }

        private void InsertCvg()
        {
            ExecuteCommand(1, new string[] { "INSERTCNV" });
        }

        /// <summary>
        /// Sends ENTERSELREF to enter the selected reference; the result is ignored.
        /// </summary>
        private void EditReference()
        {
            ExecuteCommand(1, new string[] { "ENTERSELREF" });
        }

        private void Renumber()
        {
            ExecuteCommand(1, new string[]{"Renumber"});
        }

        /// <summary>
        /// Sends bLoop through Boolean.ToString, so the argument is "True" or "False". The walk in
        /// ListChildContetxs ignores the result and compares caret positions instead.
        /// </summary>
        private UInt32 NextItem(Boolean bLoop)
        {
            return (UInt32)ExecuteCommand(2, new string[] { "NEXTPOSITEM", bLoop.ToString() });
        }

        /// <summary>
        /// True for the five step levels; the transition levels and L2I_INVALID give false.
        /// PopupChild uses this to choose between the step and transition lock counters.
        /// </summary>
        public static Boolean IsItemStep( Level2Item itemType )
        {
            switch (itemType)
            {
                case Level2Item.L2I_STEP_DEFAULT:
                case Level2Item.L2I_STEP_N:
                case Level2Item.L2I_STEP_NOTES:
                case Level2Item.L2I_STEP_P0:
                case Level2Item.L2I_STEP_P1:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sends nothing and returns 0 while Hwnd is zero, so every query helper reads as false or
        /// 0 before the window exists.
        /// </summary>
        public override int ExecuteCommand(int argc, string[] argv)
        {
	  	    if (Hwnd != IntPtr.Zero)
                return ExecuteCommand(Hwnd, argc, argv);

            return 0;
        }

 	    /// <summary>
 	    /// Returns 0 without calling the native library while no window handle exists.
 	    /// </summary>
 	    public override int ExecuteCommandPtr(int argc, IntPtr[] argv)
        {
            if (Hwnd != IntPtr.Zero)
                return ExecuteCommandPtr(Hwnd, argc, argv);

            return 0;
        }

        /// <summary>
        /// Opens programming help for the selected symbol, or the general SFC editing topic when no
        /// symbol is selected.
        /// </summary>
        protected override void Execute_ShowHelp(IECHelp helpFile)
        {
            String symbol = GetSelectedSymbol();
            if (!String.IsNullOrEmpty(symbol))
            {
                //  programming help about symbol
                helpFile.LaunchProgrammingHelp(symbol);
            }
            else
            {
                //  help about editing SFCs
                helpFile.LaunchGeneralHelp("EditingSFCPrograms");
            }
        }
        
        /// <summary>
        /// Closing is allowed only while no child editor is open.
        /// </summary>
        public override bool Execute_CanClose()
        {
            return (_childrenEditors.Count == 0);
        }

        public override void Execute_SelectNone()
        {
        }

        /// <summary>
        /// Does nothing unless the content is modified and RaiseSavingContents returns true. The
        /// native save runs before the project is marked dirty and before IsModified is raised.
        /// SaveSFC_Child calls this with null args.
        /// </summary>
        public override void SaveContents(CancelEventArgs args)
        {
            if (IsModified && RaiseSavingContents(args))
            {
                Execute_SaveContents();

                Context.IECProject.SetDirty();

                NotifyPropertyChanged("IsModified");
            }
        }

        /// <summary>
        /// This editor is the default only for SFC programs.
        /// </summary>
        protected override bool Execute_IsDefaultEditorFor(ProjectItemProgram prog)
        {
            return prog is ProjectItemProgramSFC;
        }

        /// <summary>
        /// Asks the native editor directly, independent of the local lock counters.
        /// </summary>
        public Boolean Execute_IsItemLocked(Boolean isStep, Int32 itemID)
        {
            return isStep ? (ExecuteCommand(2, new string[] { "IsStepLock", itemID.ToString() }) != 0)
                          : (ExecuteCommand(2, new string[] { "IsTransLock", itemID.ToString() }) != 0);
        }

        /// <summary>
        /// Locks are reference counted per item ID, so several child windows can hold the same
        /// item. The native LockStep/LockTrans call is sent only on the first lock and the last
        /// unlock. Steps and transitions keep separate counters.
        /// </summary>
        public void Execute_LockItem(Boolean isStep, Int32 itemID, Boolean lockItem)
        {
            Dictionary<int, int> locks = isStep ? _lockedItems : _lockedTrans;
            // Worked example with two windows on step 7: the first lock adds 7→1 and sends
            // "LockStep 1 7"; the second sets 7→2. Closing one sets 7→1, and closing the last
            // removes the key and sends "LockStep 0 7".
            if (lockItem)
            {
                if (!locks.Keys.Contains(itemID))
                {
                    //  first time lock
                    locks.Add(itemID, 1);

                    //  lock the item in editors
                    if (isStep)
                        ExecuteCommand(3, new string[] { "LockStep", "1", itemID.ToString() });
                    else
                        ExecuteCommand(3, new string[] { "LockTrans", "1", itemID.ToString() });
                }
                else
                {
                    //  already locked, increase lock counter
                    locks[itemID] = locks[itemID] + 1;
                }
            }
            else
            {
                // An unlock for an ID with no counter is ignored, so extra unlocks neither go
                // below zero nor send a native unlock.
                if (locks.Keys.Contains(itemID))
                {
                    //  decrease lock counter
                    int n = locks[itemID] - 1;

                    if (n == 0)
                    {
                        //  unlocked now - remove from lock list
                        locks.Remove(itemID);

                        //  unlock the item in editors
                        if (isStep)
                            ExecuteCommand(3, new string[] { "LockStep", "0", itemID.ToString() });
                        else
                            ExecuteCommand(3, new string[] { "LockTrans", "0", itemID.ToString() });
                    }
                    else
                    {
                        //  update the lock counter
                        locks[itemID] = n;
                    }
                }
            }
        }

        /// <summary>
        /// Closes the window that owns each child editor, passing forceClosing through. Editors
        /// whose Owner is not a K5EditorControl are skipped.
        /// </summary>
        public void CloseChildEditors(Boolean forceClosing)
        {
            //  close windows containing code editor controls
            List<K5ControlBase> l = new List<K5ControlBase>();
            // A snapshot is iterated, so the loop is not affected if closing a window changes
            // ChildrenEditors.
            l.AddRange( this.ChildrenEditors );
            
            foreach( K5ControlBase ed in l )
            {
                K5EditorControl win = ed.Owner as K5EditorControl;
                if (win != null)
                    win.Close(forceClosing);
            }
        }

        /// <summary>
        /// Runs as a child editor's load delegate. It gives the child the project path and the
        /// parent program's item ID, then reads the sub-item text from the parent's native window
        /// and pushes it with SetText.
        /// </summary>
        private static void LoadSFC_Child(EditSFC parent, K5ControlBase editor, Level2Item item, UInt32 id)
        {
            //  set child context
            editor.ExecuteCommand(2, new string[] { "SetProjectPath", parent.Context.IECProject.IECProjectPath });
            editor.ExecuteCommand(2, new string[] { "SetID", parent.Context.ItemID.ToString() });

            //  set code text
            String nativeCommand = _getCodeCommands[item];
            Int32 codePtr = parent.ExecuteCommand(2, new string[] { nativeCommand, id.ToString() });
            IntPtr res = new IntPtr(codePtr);
            String text = Marshal.PtrToStringAnsi(res);

            // A null pointer from the get-code command becomes empty text, so SetText always gets
            // a string.
            if (text == null)
                text = string.Empty;

            editor.ExecuteCommand(2, new string[] { "SetText", text });

            // Notes editors come from CreatePopupEditorCommon, which always builds an EditST, and
            // syntax checking is switched off for them.
            if (item == Level2Item.L2I_STEP_NOTES || item == Level2Item.L2I_TRAN_NOTES)
                (editor as EditST).EnableSyntax(false);

            // An FBD child gets the block named "&" as its current block when DBReg.FindBlock
            // returns a nonzero index; with 0 nothing is sent.
            if ((editor is EditFBD))
            {
                UInt32 blockIndex = DBReg.FindBlock("&");
                if (blockIndex != 0)
                    editor.ExecuteCommand(7, new string[] { "SetCurrentFB", "&", blockIndex.ToString(), "2", "1", "0", "0" });
            }
        }

        /// <summary>
        /// Runs as the save delegate. The child text is written into the parent's native SFC first,
        /// and only then is the parent saved, so the save includes the new text. The child is then
        /// marked unmodified.
        /// </summary>
        private static void SaveSFC_Child(EditSFC parent, K5ControlBase editor, Level2Item item, UInt32 itemID)
        {
            //  save code text
            parent.ExecuteCommand(3, new string[] { _setCodeCommands[item], itemID.ToString(), editor.Text});

            //  notify SFC builder
            parent.SaveContents(null);

            //  done editing
            editor.IsModified = false;
        }
        
        #endregion

        /// <summary>
        /// Always builds an EditST. The delegates capture id and level, so each child loads and
        /// saves only its own sub-item.
        /// </summary>
        private K5ControlBase CreatePopupEditorCommon(uint id, Level2Item level)
        {
            return new EditST(Context as ProjectItemProgramSFC,
                              delegate(K5ControlBase ed) { LoadSFC_Child(this, ed, level, id); },
                              delegate(K5ControlBase ed) { SaveSFC_Child(this, ed, level, id); },
                              this, level, (int) id);
        }

        private K5ControlBase CreatePopupEditor_Actions(uint id)
        {
            return CreatePopupEditorCommon(id, Level2Item.L2I_STEP_DEFAULT);
        }

        private K5ControlBase CreatePopupEditor_Notes(uint id)
        {
            return CreatePopupEditorCommon(id, Level2Item.L2I_STEP_NOTES);
        }

        /// <summary>
        /// Only builds a new editor for newLang; it sends no set-language command itself.
        /// </summary>
        public IK5Control ChangeItemLanguage(uint id, Level2Item level, int newLang)
        {
            return CreatePopupEditorCodeCommon(id, level, newLang);
        }

        /// <summary>
        /// Language 0 or 1 gives an EditST, 2 an EditLD and 3 an EditFBD. Any other value returns
        /// null. All three share the same captured load and save delegates.
        /// </summary>
        private K5ControlBase CreatePopupEditorCodeCommon(uint id, Level2Item level, int langType)
        {
            K5ControlBase ed = null;

            switch (langType)
            {
                case 0:
                case 1:
                    ed = new EditST((Context as ProjectItemProgramSFC),
                            delegate(K5ControlBase _ed) { LoadSFC_Child(this, _ed, level, id); },
                            delegate(K5ControlBase _ed) { SaveSFC_Child(this, _ed, level, id); },
                            this, level, (int)id);
                    break;
                case 2:
                    ed = new EditLD((Context as ProjectItemProgramSFC),
                            delegate(K5ControlBase _ed) { LoadSFC_Child(this, _ed, level, id); },
                            delegate(K5ControlBase _ed) { SaveSFC_Child(this, _ed, level, id); },
                            this, level, (int)id);
                    break;
                case 3:
                    ed = new EditFBD((Context as ProjectItemProgramSFC),
                            delegate(K5ControlBase _ed) { LoadSFC_Child(this, _ed, level, id); },
                            delegate(K5ControlBase _ed) { SaveSFC_Child(this, _ed, level, id); },
                            this, level, (int)id);
                    break;

                default:
                    break;
            }
            return ed;
        }

        private K5ControlBase CreatePopupEditor_N(uint id, int langType)
        {
            return CreatePopupEditorCodeCommon(id, Level2Item.L2I_STEP_N, langType);
        }

        private K5ControlBase CreatePopupEditor_P0(uint id, int langType)
        {
            return CreatePopupEditorCodeCommon(id, Level2Item.L2I_STEP_P0, langType);
        }

        private K5ControlBase CreatePopupEditor_P1(uint id, int langType)
        {
            return CreatePopupEditorCodeCommon(id, Level2Item.L2I_STEP_P1, langType);
        }

        private K5ControlBase CreatePopupEditor_Transition(uint id, int langType)
        {
            return CreatePopupEditorCodeCommon(id, Level2Item.L2I_TRAN_CODE, langType);
        }

        /// <summary>
        /// Opens a hibernated window for one sub-item and takes a lock for it. The language comes
        /// from the native editor, and the lock is released by a Disposing handler on the child
        /// control.
        /// </summary>
        public Hibernated PopupChild(Level2Item level, UInt32 id)
        {
            SFCChildContext ctx = new SFCChildContext()
            {
                Parent = this,
                Level = level,
                ItemID = id,
                LangType = GetItemLanguage(id, level)
            };

            Hibernated win = new Hibernated();
            win.OpenItemWindow(ctx);
            // The step or transition counter is chosen from the level, so L2I_TRAN_CODE locks
            // through LockTrans.
            Execute_LockItem(EditSFC.IsItemStep(level), (Int32)id, true);

            // Unlock the item in the SFC editor when the child window is closed.
            K5EditorControl kc = win.EditorWindow();

            if (kc != null)
            {
                if (kc.Control != null)
                {
                    K5ControlBase kcb = kc.Control as K5ControlBase;

                    if (kcb != null)
                    {
                        // The handler captures level and id, so it decrements the same counter
                        // that was incremented above.
                        kcb.Disposing +=
                            delegate(object s, EventArgs e)
                            {
                                Execute_LockItem(EditSFC.IsItemStep(level), (Int32)id, false);
                            };
                    }
                }
            }

            return win;
        }

      
        /// <summary>
        /// The base handler always runs first. Only WM_COMMAND messages whose low word equals this
        /// control's ID are handled here.
        /// </summary>
        public override void WndProc(UInt32 msg, IntPtr wParam, IntPtr lParam)
        {
            base.WndProc(msg, wParam, lParam);

            if (msg == (uint)WndMessage.COMMAND)	// WM_COMMAND
            {
                // Example: wParam 0x00020064 has a low word of 0x64 (100), compared with ID, and a
                // high word of 2, which is the notification code.
                uint wParam32 = (UInt32)((Int32)wParam);
                uint hwndID32 = wParam32 & 0x0000FFFF;	      

                if ((UInt16)hwndID32 == ID.ToInt32())
                {
                    // Both the selected step and the selected transition are read before any
                    // notification is dispatched; a zero result means none is selected.
                    String[] cmd1 = new string[] { "IsSelStep" };
                    uint currentStep = (uint)ExecuteCommand(1, cmd1);          
                    String[] cmd2 = new string[] { "IsSelTrans" };
                    uint currentTrans = (uint)ExecuteCommand(1, cmd2);                    

                    //  notification code is in the high word
                    uint infoId = wParam32 >> 16;                   
                                    
                    // On double-click a selected step opens its default actions. Otherwise a
                    // selected transition opens its code, and with neither selected nothing opens.
                    if (infoId == Const.W5EDITN_DBLCLK)
                    {
                        if (currentStep != 0)
                        {
                            //  open the child window of the selected step
                            PopupChild(Level2Item.L2I_STEP_DEFAULT, currentStep);
                           
                        }
                        else if (currentTrans != 0)
                            {
                               PopupChild(Level2Item.L2I_TRAN_CODE, currentTrans);
                            }
                    }
                    else
                    {
                        // Other codes are taken as offsets from W5EDITN_SFCOPENDEFAULT. For
                        // example, offset 4 (LV2_P0) opens L2I_STEP_P0. These cases always use the
                        // selected step ID, and offsets outside 0 to 4 are ignored.
                        switch ((int)infoId - Const.W5EDITN_SFCOPENDEFAULT)
                        {
                            case LV2_DEFAULT:
                                 PopupChild(Level2Item.L2I_STEP_DEFAULT, currentStep);
                                 break;

                            case LV2_NOTE:
                                PopupChild(Level2Item.L2I_STEP_NOTES, currentStep);
                                break;

                            case LV2_P1:
                                PopupChild(Level2Item.L2I_STEP_P1, currentStep);
                                break;

                            case LV2_N:
                                 PopupChild(Level2Item.L2I_STEP_N, currentStep);
                                 break;

                            case LV2_P0:
                                 PopupChild(Level2Item.L2I_STEP_P0, currentStep);
                                 break;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order: command bindings, common edit commands plus zoom and grid, debug commands, then
        /// tools. _controlCommands is cleared first so that it holds only the SFC list below.
        /// </summary>
        protected override void InitCommands()
        {
            InitCommandBindings();

            InitCommonEditCommands();
            _editCommands.Add(new ControlCommand_ZoomIn(this));
            _editCommands.Add(new ControlCommand_ZoomOut(this));
            _editCommands.Add(new ControlCommand_Grid(this));

            InitCommonDebugCommands();

            _toolCommands.Add(new ControlCommand_Variables(this));
            _toolCommands.Add(new ControlCommand_Types(this));
            _toolCommands.Add(new ControlCommand_ShowBreakpoints(this));
                       
            _controlCommands.Clear();

            _controlCommands.Add(new ControlCommand_Edit_ToggleItemStyle(this));
            _controlCommands.Add(new ControlCommand_InsStep(this));
            _controlCommands.Add(new ControlCommand_InsTrans(this));
            _controlCommands.Add(new ControlCommand_InsJump(this));
            _controlCommands.Add(new ControlCommand_InsInit(this));
            _controlCommands.Add(new ControlCommand_InsMainDiv(this));
            _controlCommands.Add(new ControlCommand_InsDiv(this));
            _controlCommands.Add(new ControlCommand_InsCvg(this));
            // A null entry sits between the insert commands and the reference, renumber and
            // next-item commands.
            _controlCommands.Add(null);
            _controlCommands.Add(new ControlCommand_EditReference(this));
            _controlCommands.Add(new ControlCommand_Renumber(this));
            _controlCommands.Add(new ControlCommand_NextItem(this));
        }

        #region ControlCommands
        //  K5ControlCommand implementation
	    private class ControlCommand_Insert : K5ControlBase.ControlCommand_Base
        {
            private Boolean _canInsert;
            private Boolean _isChecked;

            public ControlCommand_Insert(K5ControlBase control, String text, Uri imageUri)
                : this(control, text, imageUri, null)
            {
            }

            public ControlCommand_Insert(K5ControlBase control, String text, Uri imageUri, KeyGesture shortcut)
                : base(control, text, imageUri, shortcut)
            {
                // Seeds the cache from the current native state so the first OnUpdateState raises
                // nothing unless the state has changed.
                _canInsert = IsEnabled;
            }

            public override Boolean IsEnabled
            {
                get { return ((EditSFC)_control).CanInsert(); }
            }

            public override Boolean IsChecked
            {
                get { return _isChecked; }
                set 
                {
                    // Setting true runs the command before the flag is stored; setting false only
                    // stores it. IsChecked is raised in both cases.
                    if (value)
                        Execute(null);
                    _isChecked = value;
                    NotifyPropertyChanged("IsChecked");
                }
            }

            /// <summary>
            /// Does nothing here; each concrete insert command overrides it with its own native
            /// call.
            /// </summary>
            protected override void DoExecute()
            {
            }

            /// <summary>
            /// Called on state refresh; it re-queries the native editor and notifies only when the
            /// answer differs from the cached value.
            /// </summary>
            protected override void OnUpdateState()
            {
                Boolean canInsert = ((EditSFC)_control).CanInsert();
                if (_canInsert != canInsert)
                {
                    _canInsert = canInsert;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Inserts a step through InsertStep; it is enabled by CanInsert.
        /// </summary>
        private class ControlCommand_InsStep : ControlCommand_Insert
        {
            public ControlCommand_InsStep(EditSFC control) : base(control, Localizable.SFCInsertStep, imageUri) { }

            protected override void DoExecute()
            {
                ((EditSFC)_control).InsertStep();
            }
            
            /// <summary>
            /// Each command's icon is a relative URI into this plug-in assembly's Images folder.
            /// </summary>
            private static readonly Uri imageUri = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SFC_Step.png", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Inserts a transition through InsertTrans; it is enabled by CanInsert.
        /// </summary>
        private class ControlCommand_InsTrans : ControlCommand_Insert
        {
            public ControlCommand_InsTrans(EditSFC control)
                : base(control, Localizable.SFCInsertTransition, imageUri)
            {
            }

            protected override void DoExecute()
            {
                ((EditSFC) _control).InsertTrans();
            }

            private static readonly Uri imageUri = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SFC_Trans.png", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Inserts a jump through InsertJump; it is enabled by CanInsert.
        /// </summary>
        private class ControlCommand_InsJump : ControlCommand_Insert
        {
            public ControlCommand_InsJump(EditSFC control)
                : base(control, Localizable.SFCInsertJump, imageUri)
            {
            }

            protected override void DoExecute()
            {
                ((EditSFC) _control).InsertJump();
            }

            private static readonly Uri imageUri = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SFC_Jump.png", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Inserts an initial step through InsertInitStep; it is enabled by CanInsert.
        /// </summary>
        private class ControlCommand_InsInit : ControlCommand_Insert
        {
            public ControlCommand_InsInit(EditSFC control)
                : base(control, Localizable.SFCInsertInitStep, imageUri)
            {
            }

            protected override void DoExecute()
            {
                ((EditSFC)_control).InsertInitStep();
            }

            private static readonly Uri imageUri = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SFC_InitStep.png", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Inserts a main divergence by sending INSERTMAINDIV.
        /// </summary>
        private class ControlCommand_InsMainDiv : ControlCommand_Insert
        {
            public ControlCommand_InsMainDiv(EditSFC control)
                : base(control, Localizable.SFC_InsertMainDiv, imageUri)
            {
            }

            protected override void DoExecute()
            {
                ((EditSFC)_control).InsertMainDiv();
            }

            private static readonly Uri imageUri = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SFC_MainDiv.png", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Inserts a divergence by sending INSERTDIV.
        /// </summary>
        private class ControlCommand_InsDiv : ControlCommand_Insert
        {
            public ControlCommand_InsDiv(EditSFC control)
                : base(control, Localizable.SFC_InsertDiv, imageUri)
            {
            }

            protected override void DoExecute()
            {
                ((EditSFC)_control).InsertDiv();
            }

            private static readonly Uri imageUri = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SFC_Div.png", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Inserts a convergence by sending INSERTCNV.
        /// </summary>
        private class ControlCommand_InsCvg : ControlCommand_Insert
        {
            public ControlCommand_InsCvg(EditSFC control)
                : base(control, Localizable.SFC_InsertCvg, imageUri)
            {
            }

            protected override void DoExecute()
            {
                ((EditSFC)_control).InsertCvg();
            }

            private static readonly Uri imageUri = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SFC_Cvg.png", UriKind.RelativeOrAbsolute);
        }
        
        /// <summary>
        /// Reuses the insert command base but replaces its enabled rule with CanEditReference and
        /// adds a Ctrl+Return shortcut. It keeps its own cached state in _canEditReference.
        /// </summary>
        private class ControlCommand_EditReference : ControlCommand_Insert
        {
            private Boolean _canEditReference;
            
            public ControlCommand_EditReference(K5ControlBase control)
                : base(control, Localizable.SFCEditReference, imageUri, new KeyGesture(Key.Return, ModifierKeys.Control))
            {
                _canEditReference = IsEnabled;
            }

            public override Boolean IsEnabled
            {
                get { return ((EditSFC)_control).CanEditReference(); }
            }

            protected override void DoExecute()
            {
                ((EditSFC)_control).EditReference();
            }

            /// <summary>
            /// Raises IsEnabled only when the CANENTERSELREF answer differs from the cached value.
            /// </summary>
            protected override void OnUpdateState()
            {
                Boolean canEdit = ((EditSFC)_control).CanEditReference();
                if (_canEditReference != canEdit)
                {
                    _canEditReference = canEdit;
                    NotifyPropertyChanged("IsEnabled");
                }
            }

            private static readonly Uri imageUri = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SFC_EditReference.png", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Reuses the insert command base with CanRenumber as its enabled rule and its own cached
        /// state.
        /// </summary>
        private class ControlCommand_Renumber: ControlCommand_Insert
        {
            private Boolean _canRenumber;

            public ControlCommand_Renumber(K5ControlBase control)
                : base(control, Localizable.SFCRenumber, imageUri)
            {
                _canRenumber = IsEnabled;
            }

            public override Boolean IsEnabled
            {
                get { return ((EditSFC)_control).CanRenumber(); }
            }

            protected override void DoExecute()
            {
                ((EditSFC)_control).Renumber();
            }

            /// <summary>
            /// Raises IsEnabled only when the CanRenumber answer changes.
            /// </summary>
            protected override void OnUpdateState()
            {
                Boolean canRenumber = ((EditSFC)_control).CanRenumber();
                if (_canRenumber != canRenumber )
                {
                    _canRenumber = canRenumber;
                    NotifyPropertyChanged("IsEnabled");
                }
            }

            private static readonly Uri imageUri = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SFC_Renumber.png", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Always enabled. It calls NextItem with loop set to true, whereas the walk in
        /// ListChildContetxs passes false.
        /// </summary>
        private class ControlCommand_NextItem : ControlCommand_Base
        {
            public ControlCommand_NextItem(K5ControlBase control)
                : base(control, Localizable.SFCNextItem, imageUri, null)
            {
            }

            public override Boolean IsEnabled
            {
                get { return true; }
            }

            protected override void DoExecute()
            {
                ((EditSFC)_control).NextItem(true);
            }

            private static readonly Uri imageUri = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SFC_Next.png", UriKind.RelativeOrAbsolute);
        }

        #endregion
    }
}
