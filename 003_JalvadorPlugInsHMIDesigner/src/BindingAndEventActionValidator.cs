/*
 * Answers the HMI designer's checks on whether a name, index or value used in a binding or event
 * action refers to something real. It checks controls, properties and events on the open editor
 * page, compatible pages, controller programs and their variables, system variables, and device
 * limits. The constructor takes one snapshot of the controller's token table, grouped into system
 * variable lists per modifier and axis parameter groups, and builds the fixed source-type list and
 * the keypad input types. Program variables come from a controller command and are kept per
 * program for a short time. ScheduleValidation runs a ValidationBase against this object on a
 * thread pool thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Jalvador.CommunicationsLibrary;
using VariableEntry = Jalvador.CommunicationsLibrary.EDPROG.VariableEntry;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.SharedLibrary;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.TGDLib;
using System;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class BindingAndEventActionValidator : IBindingAndEventActionValidator
    {
        /// <summary>
        /// The fields must be assigned before the Init calls, because InitTokenTable reads
        /// _controller.TokenTable and InitTGIData reads _editor.TGTFilter.ParentTGT.
        /// </summary>
        public BindingAndEventActionValidator(RootItem rootItem, HMIEditorControl editor)
        {
            _rootItem = rootItem;
            _controller = rootItem.Project.Controller;
            _editor = editor;
            InitTokenTable();
            InitMCSourceTypes();
            InitTGIData();
        }

        public HMIEditorControl EditorControl {
          get { return _editor; }
        }

        public bool HasControl(string controlName)
        {
            // The match is on the exact, case-sensitive Content.Name of each hosted control, and
            // the result is false when the editor has no hosts.
            return _editor.Hosts.Any(h => h.Content.Name == controlName);
        }

        public IEnumerable<Control> Controls
        {
            get
            {
                // Yields the content control of every editor host, ordered by control Name; the
                // host in each anonymous pair is carried along but never selected.
                return from ctrl in
                           (_editor.Hosts.Select(host => new {host, ctrl = host.Content})
                           .OrderBy(a => a.ctrl.Name)
                           )
                       select ctrl.ctrl;
            }
        }

        public bool HasControlProperty(string controlName, string propertyName, bool bindableOnly)
        {
            var ctrlHost = GetControlHostByName(controlName);
            // Returns false when the control is absent; with bindableOnly set, the property must
            // also have TGTInfo.IsBindable.
            return ctrlHost != null && ctrlHost.PropertyHosts.Any(
                ph => ph.Descriptor.Name == propertyName && (!bindableOnly || ph.TGTInfo.IsBindable));
        }

        public bool HasControlEvent(string controlName, string eventName)
        {
            var ctrlHost = GetControlHostByName(controlName);
            return ctrlHost != null && ctrlHost.EventHosts.Any(eh => eh.Descriptor.Name == eventName);
        }

        public HMIBindingMode GetAllowedBindingMode(string controlName, string propertyName)
        {
            // GetPropertyHostByName throws ArgumentException for an unknown control or property,
            // so a caller should confirm the name with HasControlProperty first.
            ContentHost.PropertyHost tgtFilter = GetPropertyHostByName(controlName, propertyName);
            return tgtFilter.TGTInfo.BindingMode;
        }

        public string GetDefaultWriteEvent(string controlName, string propertyName)
        {
            // Same lookup and throwing rule as GetAllowedBindingMode, reading the write event
            // named in the property's TGT info instead.
            ContentHost.PropertyHost tgtFilter = GetPropertyHostByName(controlName, propertyName);
            return tgtFilter.TGTInfo.DefaultWriteEvent;
        }

        private ContentHost GetControlHostByName(string controlName)
        {
            return _editor.Hosts.FirstOrDefault(hc => hc.Content.Name == controlName);
        }

        public bool IsValueValidForControlProperty(string value, string controlName, string propertyName)
        {
            // Checking existence first means an unknown name returns false instead of reaching the
            // ArgumentException thrown by GetPropertyHostByName.
            if (!HasControlProperty(controlName, propertyName, false))
                return false;
            var propertyHost = GetPropertyHostByName( controlName, propertyName );
            if (propertyHost == null)
                return false;

            try
            {
                // The text is parsed with the property's TypeConverter using the invariant
                // culture; a conversion exception or a null result both count as invalid, so "abc"
                // for an integer property gives false.
                return propertyHost.Descriptor.Converter.ConvertFromInvariantString( value ) != null;
            }
            catch
            {
                return false;
            }
        }

        private ContentHost.PropertyHost GetPropertyHostByName( string controlName, string propertyName )
        {
            var ctrlHost = GetControlHostByName(controlName);
            if (ctrlHost == null)
                throw new ArgumentException( string.Format(Localizable.StrControlWithName_0_NotFound, controlName), "controlName" );
            // When several property hosts share a name, the first one wins, matching the rule used
            // by HasControlProperty.
            var propertyHost = ctrlHost.PropertyHosts.FirstOrDefault(ph_ => ph_.Descriptor.Name == propertyName);
            if (propertyHost == null)
                throw new ArgumentException(
                    string.Format(Localizable.StrPropertyWithName_0_DoesNotExistForTheControl, propertyName), "propertyName");
            return propertyHost;
        }

        public bool HasPage(string pageName)
        {
            return PageNames.Any(pn => pn == pageName);
        }

        public IEnumerable<string> PageNames
        {
            get
            {
                // Only pages whose first using device is compatible with the device that uses the
                // page being edited are listed; if the current page has no user, no page is listed
                // at all.
                DesignItem dev = _rootItem.FirstUserOf(_editor.Page);
                if (dev != null)
                {
                    // Pages with no using device are dropped before the compatibility test, and
                    // the names are sorted alphabetically.
                    return from a in _rootItem.Pages.Select(p => new {p, d = _rootItem.FirstUserOf(p)}).
                               Where(a => a.d != null && a.d.Device.IsCompatibleTo(dev.Device))
                               orderby a.p.Name
                           select a.p.Name;
                }
                return Enumerable.Empty<string>();
            }
        }

        public bool HasProgram(string programName)
        {
            return ProgramNames.Any(pn => pn == programName);
        }

        public bool HasVariable(string programName, string variableName)
        {
            // May send a list-variables command to the controller when the cached list for this
            // program is missing or expired.
            return GetProgramVariables(programName).Any(v => v.name == variableName);
        }

        /// <summary>
        /// The name must be a basic program on the controller, checked through ProgramNames, and
        /// also an item of the main window's project, matched by ordinal ItemName comparison.
        /// </summary>
        public bool IsProgramCompiled(string programName, bool compile)
        {
            if (!HasProgram(programName))
                return false;
            if (_controller.MainWindow == null || _controller.MainWindow.Project == null)
                return false;
            IRunnableItem ri =
                _controller.MainWindow.Project.Items.FirstOrDefault(
                    p => p.Type == ProgramType_t.basic &&
                         string.CompareOrdinal(p.ItemName, programName) == 0) as IRunnableItem;
            if (ri == null)
                return false;
            // With compile set, an uncompiled program that can compile is compiled synchronously
            // on the calling thread before IsCompiled is read.
            if (compile && !ri.IsCompiled && ri.CanCompile)
            {
                ri.Compile();
            }
            return ri.IsCompiled;
        }

        public bool IsAxisIndexValid(int number)
        {
            // The range is half-open: with MaxAxes 16, numbers 0 through 15 pass and 16 fails. The
            // AXIS_COUNT constant is not used here.
            return number >= 0 && number < GetMaxAxisNumber();
        }

        public bool IsVRIndexValid(int index)
        {
            return index >= 0 && index < GetMaxVRIndex();
        }

        public bool IsTABLEIndexValid(int index)
        {
            return index >= 0 && index < GetMaxTableIndex();
        }

        public bool IsINIndexValid(int index)
        {
            return index >= 0 && index < GetMaxINIndex();
        }

        /// <summary>
        /// The start must be a valid input index and the span endIndex - index must be 1 to
        /// GetMaxINRange. With a maximum of 16, (0, 16) passes, (0, 17) fails, and (5, 5) fails.
        /// The end index is not compared with the channel count.
        /// </summary>
        public bool IsINRangeValid(int index, int endIndex)
        {
            if (!IsINIndexValid(index))
                return false;
            int range = endIndex - index;
            return range > 0 && range <= GetMaxINRange();
        }

        public bool IsRefreshTimeValid(int milliseconds)
        {
            return milliseconds > 0;
        }

        public IEnumerable<string> ProgramNames
        {
            get
            {
                // Built from the controller's remote states rather than the project, keeping only
                // basic programs, ordered by DisplayName.
                return from p in _controller.RemoteStates
                       where p.Type == ProgramType_t.basic
                       orderby p.DisplayName
                       select p.DisplayName;
            }
        }

        /// <summary>
        /// Results are served from _progVarsCache while the entry is fresh. Otherwise a
        /// list-variables command is sent with a 2000 ms timeout, and a successful reply replaces
        /// the cache entry with a new one that lives for the same number of milliseconds.
        /// </summary>
        public IEnumerable<VariableEntry> GetProgramVariables(string progName)
        {
            ExpiringVarList varData = null;
            // The dictionary is created on first use, and that first call skips the lookup because
            // the new dictionary is empty.
            if (_progVarsCache == null)
                _progVarsCache = new Dictionary<string, ExpiringVarList>();
            else
                _progVarsCache.TryGetValue(progName, out varData);
            if (varData != null && !varData.IsExpired)
                return varData.Vars;
            IEnumerable<VariableEntry> vars;
            if (Jalvador.CommunicationsLibrary.EDPROG.ExecuteListVariables(_controller.CommandQueue, progName, out vars,
                                                                       new TimeoutCommunicationsContext(
                                                                           _timeoutCmdExecution)))
            {
                varData = new ExpiringVarList();
                _progVarsCache[progName] = varData;
                varData.RefreshState(vars, _timeoutCmdExecution);
                return varData.Vars;
            }
            // A failed command gives an empty sequence and leaves any expired entry in the cache,
            // so the next call tries the controller again.
            return Enumerable.Empty<VariableEntry>();
        }

        public bool IsSlotValid(int slot)
        {
            // Accepts -1 as well as 0 to CommsSlots - 1; with 4 slots, the values -1, 0, 1, 2 and
            // 3 pass.
            return (slot >= -1 && slot < _controller.StaticData.CommsBus.CommsSlots);
        }

        public bool IsProcessIDValid(int processID)
        {
            // Unlike the other index checks, the upper bound is inclusive: with MaxProcesses 8,
            // values 0 through 8 pass.
            return (processID >= 0 && processID <= _controller.StaticData.Programs.MaxProcesses);
        }

        public bool IsPortValid(int port)
        {
            return port >= 0;
        }

        public bool IsSystemVariableNameValid(string sysVariableName, string modifier, bool editableOnly)
        {
            IEnumerable<string> systemVariables = GetSystemVariables(modifier, editableOnly);
            // GetSystemVariables returns null for a modifier with no list, which this turns into
            // false.
            return systemVariables != null && systemVariables.Contains(sysVariableName);
        }

        public IEnumerable<string> GetSystemVariables(string modifier, bool editableOnly)
        {
            // Keys are "Global" for variables with no modifier bits, or the names of modifier
            // tokens from the token table. ContainsKey throws if modifier is null.
            if (_systemVariableLists.ContainsKey(modifier))
            {
                var systemVariableList = _systemVariableLists[modifier];
                // The query is deferred, so it filters the stored list each time it is enumerated;
                // without editableOnly every name is returned.
                var systemVaribles =
                    from sv in systemVariableList
                    where (editableOnly ? sv._isWritable : true)
                    select sv._name;
                return systemVaribles;
            }
            return null;
        }

        /// <summary>
        /// Input is trimmed and upper-cased before matching, so the keypad enum values are expected
        /// in upper case. If InitTGIData found no enum, _keyPadInputTypes is null and every input
        /// type is rejected.
        /// </summary>
        public bool IsKeyPadInputTypeValid(string inputType)
        {
            if (String.IsNullOrEmpty(inputType))
                return false;
            inputType = inputType.Trim().ToUpper();
            return KeyPadInputTypes != null && KeyPadInputTypes.Contains(inputType);
        }

        public IEnumerable<string> KeyPadInputTypes
        {
            get { return _keyPadInputTypes; }
        }

        public bool IsCommandValid(string command)
        {
            if (string.IsNullOrEmpty(command))
                return false;
            // The controller parses the command through the command queue, with the same 2000 ms
            // timeout used for variable listing.
            return Jalvador.CommunicationsLibrary.EXECUTE.ExecuteParse(_controller.CommandQueue, command, true, new TimeoutCommunicationsContext(_timeoutCmdExecution));
        }

        public Dictionary<string, List<string>> GetAxisParameterGroups(bool writableOnly)
        {
            // Returns the dictionaries built in InitTokenTable themselves, so any change a caller
            // makes to them is seen by every later caller.
            if (!writableOnly)
                return _axisParameterGroups;
            return _axisParameterGroupsWritableOnly;
        }

        public bool CanInputText(string controlTypeName)
        {
            // Returns false when the editor's TGT filter has no parent TGT, and otherwise lets
            // that TGT decide.
            TGT parTGT = _editor.TGTFilter.ParentTGT;
            if (parTGT == null)
                return false;
            return parTGT.CheckCanInputText(controlTypeName);
        }

        static void AsyncValidation(object obj)
        {
            // Unpacks the validator and validation pair packed by ScheduleValidation, then runs
            // the validation on the thread pool thread.
            KeyValuePair<IBindingAndEventActionValidator, ValidationBase> pair = (KeyValuePair<IBindingAndEventActionValidator, ValidationBase>)obj;
            pair.Value.ValidateAgainst(pair.Key);
        }

        public void ScheduleValidation(ValidationBase obj)
        {
            // Returns at once, without waiting for the validation to run; ValidationBase receives
            // this validator as the object to check against.
            ThreadPool.QueueUserWorkItem(AsyncValidation, new KeyValuePair<IBindingAndEventActionValidator, ValidationBase>(this, obj));
        }

        #region Token table
        private void InitTokenTable()
        {
            // Clearing the lists first means running this again rebuilds them from the current
            // token table.
            _systemVariableLists.Clear();
            ITokenTable tokenTable = _controller.TokenTable;

            var allModifiers = tokenTable.Tokens.OfType<TokenModifier_t>();
            // System variables are visited in name order, so every per-modifier list ends up
            // sorted by name.
            foreach (TokenSystemVariable_t sysVar in tokenTable.Tokens.OfType<TokenSystemVariable_t>().OrderBy(
                tt_ => tt_._name))
            {
                if (sysVar._modifierSet == 0)
                {
                    AddSysVariable(sysVar, "Global");
                }
                else
                {
                    foreach (TokenModifier_t modifier in allModifiers)
                    {
                        // A variable joins a modifier's list only when it has all of that
                        // modifier's bits. With a set of 0b0110, a modifier of 0b0010 matches but
                        // 0b1010 does not, so one variable can appear under several modifiers.
                        if ((sysVar._modifierSet & modifier._modifierSet) == modifier._modifierSet)
                        {
                            AddSysVariable(sysVar, modifier._name);
                        }
                    }
                }
            }

            _axisParameterGroups = new Dictionary<string,List<string>>();
            _axisParameterGroupsWritableOnly = new Dictionary<string, List<string>>();
            // The AXIS mask selects the axis parameters from each token group, using the same
            // all-bits test as the modifier lists.
            uint axisModifier = _controller.TokenTable.GetModifierMask("AXIS");
            foreach (var group in _controller.TokenTable.TokenGroups)
            {
                // Each token group gets a sorted list of its axis system variable names; the
                // writable-only copy below applies the same filter plus _isWritable.
                _axisParameterGroups.Add(group.Key, new List<string>((from t in @group.Value.OfType<TokenSystemVariable_t>()
                                                                      where (t._modifierSet & axisModifier) == axisModifier
                                                                      select t._name).OrderBy( tn => tn)
                    ));
                _axisParameterGroupsWritableOnly.Add(group.Key, new List<string>((from t in @group.Value.OfType<TokenSystemVariable_t>()
                                                                      where (t._modifierSet & axisModifier) == axisModifier && t._isWritable
                                                                      select t._name).OrderBy( tn => tn)
                    ));
            }
        }

        private void AddSysVariable(TokenSystemVariable_t sysVar, string modifier)
        {
            // A null modifier is stored under the empty string.
            modifier = modifier == null ? string.Empty : modifier;
            List<TokenSystemVariable_t> varList;
            // A new list is created when the key is missing or holds null; otherwise the variable
            // is appended to the existing list.
            if (!_systemVariableLists.ContainsKey(modifier) || _systemVariableLists[modifier] == null)
                _systemVariableLists[modifier] = varList = new List<TokenSystemVariable_t>();
            else
                varList = _systemVariableLists[modifier];
            varList.Add(sysVar);
        }

        #endregion

        public IEnumerable<TypeUIInfo> GetMCSourceTypes(IList<Type> ignore)
        {
            // With nothing to ignore, the program entries come first and the fixed entries follow;
            // Union drops any entries that compare equal.
            if (ignore == null || ignore.Count == 0)
                return ProgramSourceTypes.Union(_mcSourceTypes);
            List<TypeUIInfo> list = new List<TypeUIInfo>();
            // Every program entry has the type MCSourceToProgramVariable, so ignoring that type
            // removes all of them together.
            if (!ignore.Contains(typeof(MCSourceToProgramVariable)))
                list.AddRange(ProgramSourceTypes);
            foreach (TypeUIInfo tt in _mcSourceTypes)
            {
                if (!ignore.Contains(tt.Type))
                    list.Add(tt);
            }
            return list;
        }

        private IEnumerable<TypeUIInfo> ProgramSourceTypes
        {
            // The first ten programs take key binding commands 0 to 9 from
            // KeyBinding_Cmd_BindToProgramXVar, and later programs get null. The counter is local
            // to each property read and advances as the sequence is enumerated.
            get { int i = 0; return from progName in ProgramNames select new TypeUIInfo(progName, _iconProgram, typeof(MCSourceToProgramVariable), i < 10 ? Jalvador.SharedLibrary.BindingCommands.KeyBinding_Cmd_BindToProgramXVar[i++] : null); }
        }

        #region Image refs
        private static Uri _iconProgram = new Uri("/JalvadorSharedLibrary;component/Images/ProgramBASIC.png", UriKind.RelativeOrAbsolute);
        #endregion

        /// <summary>
        /// Builds the nine fixed source types in display order (axis, system, port, process, slot,
        /// TABLE, VR, digital IO, UI property), each with a resource icon URI, a localized label,
        /// its binding source type and a key binding command.
        /// </summary>
        private void InitMCSourceTypes()
        {
            List<TypeUIInfo> types = new List<TypeUIInfo>();

            Uri uri = new Uri("/JalvadorSharedLibrary;component/Images/ServoMotor16.png", UriKind.RelativeOrAbsolute);
            TypeUIInfo axis = new TypeUIInfo(Localizable.StrAXIS, uri, typeof(MCSourceToAxis), Jalvador.SharedLibrary.BindingCommands.KeyBinding_Cmd_BindToAxis);
            types.Add(axis);

            Uri uri2 = new Uri("/HMIDesigner.MPV3PlugIn;component/Images/SystemParameter_16.png", UriKind.RelativeOrAbsolute);
            TypeUIInfo sys = new TypeUIInfo(Localizable.StrSystem, uri2, typeof(MCSourceToSystemVariable), Jalvador.SharedLibrary.BindingCommands.KeyBinding_Cmd_BindToSystemVariable);
            types.Add(sys);

            Uri uri4 = new Uri("/JalvadorSharedLibrary;component/Images/Port_16.png", UriKind.RelativeOrAbsolute);
            TypeUIInfo port = new TypeUIInfo( Localizable.StrPORT, uri4, typeof( MCSourceToPortVariable ),
                                              Jalvador.SharedLibrary.BindingCommands.KeyBinding_Cmd_BindToPortVariable );
            types.Add( port );

            Uri uri5 = new Uri("/JalvadorSharedLibrary;component/Images/Process_16.png", UriKind.RelativeOrAbsolute);
            TypeUIInfo proc = new TypeUIInfo( Localizable.StrPROC, uri5, typeof( MCSourceToProcessVariable ),
                                               Jalvador.SharedLibrary.BindingCommands.KeyBinding_Cmd_BindToProcessVariable );
            types.Add( proc );

            Uri uri6 = new Uri("/JalvadorSharedLibrary;component/Images/Slot_16.png", UriKind.RelativeOrAbsolute);
            TypeUIInfo slot = new TypeUIInfo( Localizable.StrSLOT, uri6, typeof( MCSourceToSlotVariable ),
                                                Jalvador.SharedLibrary.BindingCommands.KeyBinding_Cmd_BindToSlotVariable );
            types.Add( slot );

            Uri uri7 = new Uri("/JalvadorSharedLibrary;component/Images/TableViewer_16.png", UriKind.RelativeOrAbsolute);
            TypeUIInfo table = new TypeUIInfo( Localizable.StrTABLE, uri7, typeof( MCSourceToTABLE ),
                                                 Jalvador.SharedLibrary.BindingCommands.KeyBinding_Cmd_BindToTABLE );
            types.Add( table );

            Uri uri8 = new Uri("/JalvadorSharedLibrary;component/Images/VR16.png", UriKind.RelativeOrAbsolute);
            TypeUIInfo vr = new TypeUIInfo( Localizable.StrVR, uri8, typeof( MCSourceToVR ),
                                            Jalvador.SharedLibrary.BindingCommands.KeyBinding_Cmd_BindToVr );
            types.Add(vr);

            Uri uri9 = new Uri("/JalvadorSharedLibrary;component/Images/DigitalIO_16.png", UriKind.RelativeOrAbsolute);
            TypeUIInfo io = new TypeUIInfo( Localizable.StrDigitalIO, uri9, typeof( MCSourceToIN_OUT ),
                                            Jalvador.SharedLibrary.BindingCommands.KeyBinding_Cmd_BindToDigitalInput );
            types.Add(io);

            Uri uri10 = new Uri("/JalvadorSharedLibrary;component/Images/PropertiesIcon.png", UriKind.RelativeOrAbsolute);
            TypeUIInfo prop = new TypeUIInfo( Localizable.StrUIProperty, uri10, typeof( MCSourceToControlProperty ),
                                              Jalvador.SharedLibrary.BindingCommands.KeyBinding_Cmd_BindToControlProperty );
            types.Add(prop);

            _mcSourceTypes = types;
        }

        private void InitTGIData()
        {
            // The keypad enum is found by its full type name in the parent TGT; if it is absent,
            // _keyPadInputTypes stays null and KeyPadInputTypes returns null.
            EnumTypeDescriptor keyPadEnum = _editor.TGTFilter.ParentTGT.Enums.FirstOrDefault(
                en => en.EnumTypeName == "Jalvador.HMI.Controls.TVBVKStyle");
            if (keyPadEnum != null)
            {
                _keyPadInputTypes = keyPadEnum.EnumValues.ToArray();
            }
        }

        #region Axis limits
        public int AxisCount
        {
            // A fixed 64, independent of the controller's MaxAxes value that IsAxisIndexValid
            // uses.
            get { return AXIS_COUNT; }
        }

        internal int GetMaxAxisNumber()
        {
            return _controller.StaticData.Axes.MaxAxes;
        }

        internal int GetMaxVRIndex()
        {
            return _controller.StaticData.Memory.MaxVRs;
        }

        internal int GetMaxTableIndex()
        {
            // MaxTableEntries is cast to int so it can be compared with the int index in
            // IsTABLEIndexValid.
            return (int)_controller.StaticData.Memory.MaxTableEntries;
        }

        internal int GetMaxINIndex()
        {
            return _controller.StaticData.IO.Digital.TotalChannels;
        }

        internal int GetMaxINRange()
        {
            // The largest span accepted by IsINRangeValid: NumBanksToFetchAtOnce times 8, so 2
            // gives 16.
            return _controller.StaticData.IO.Digital.NumBanksToFetchAtOnce * 8;
        }
        #endregion

        #region Variable retrieval


        /// <summary>
        /// Holds one program's variables, sorted by name, together with the TickCount millisecond
        /// value after which they count as expired.
        /// </summary>
        private class ExpiringVarList
        {
            public ExpiringVarList()
            {
                // Starts empty, and RefreshState sets the real end tick.
                _validityEndTicks = -1;
                _vars = new List<VariableEntry>();
            }

            public bool IsExpired
            {
                get { return Environment.TickCount > _validityEndTicks; }
            }

            public void RefreshState(IEnumerable<VariableEntry> vars, int lifeTimeTicks)
            {
                // Copies the entries into a new list instead of keeping the caller's sequence,
                // then sorts them by ordinal name comparison.
                _vars = new List<VariableEntry>();
                foreach (VariableEntry ve in vars)
                {
                    _vars.Add(ve);
                }
                _vars.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
                // With TickCount at 10000 and a lifetime of 2000, IsExpired becomes true once
                // TickCount passes 12000.
                _validityEndTicks = Environment.TickCount + lifeTimeTicks;
            }

            int _validityEndTicks;
            List<VariableEntry> _vars;

            public IEnumerable<VariableEntry> Vars
            {
                get { return _vars; }
            }
        }
        #endregion
        /// <summary>
        /// Used both as the command timeout in milliseconds and as the lifetime in milliseconds of
        /// cached program variable lists.
        /// </summary>
        const int _timeoutCmdExecution = 2000;
        const int AXIS_COUNT = 64;

        /// <summary>
        /// Keyed by modifier name ("Global" for unmodified variables), and filled only by
        /// AddSysVariable during InitTokenTable.
        /// </summary>
        private Dictionary<string, List<TokenSystemVariable_t>> _systemVariableLists = new Dictionary<string,List<TokenSystemVariable_t>>();
        private IController _controller;
        private HMIEditorControl _editor;
        private RootItem _rootItem;
        /// <summary>
        /// Created on the first GetProgramVariables call and keyed by program name.
        /// </summary>
        private Dictionary<string, ExpiringVarList> _progVarsCache;
        private Dictionary<string, List<string>> _axisParameterGroups;
        private Dictionary<string, List<string>> _axisParameterGroupsWritableOnly;
        private List<TypeUIInfo> _mcSourceTypes;
        /// <summary>
        /// Null until InitTGIData finds the keypad enum, in which case IsKeyPadInputTypeValid
        /// rejects every input type.
        /// </summary>
        string[] _keyPadInputTypes;
    }
}
