using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    /// <summary>
    /// The editing context over the project's MC_CONFIG program that the MC_CONFIG editor pages, the
    /// STARTUP program panels and the plug-in pages share: it holds the parameters read from the file,
    /// records each add, delete and change for undo, and writes the complete ones back on Save.
    /// </summary>
    public class MCConfigParameterEditor : NotifyPropertyChangedBase, IMCConfigParameterEditor, IEditableObjectWithUndo
    {
        private readonly Project _project;
        private readonly List<IMCConfigParameter> _parameters = new List<IMCConfigParameter>();
        private readonly Stack<IMC_CONFIGEditAction> _undo = new Stack<IMC_CONFIGEditAction>();
        private readonly Stack<IMC_CONFIGEditAction> _redo = new Stack<IMC_CONFIGEditAction>();
        private bool _isModified;
        private bool _isReplaying;

        public MCConfigParameterEditor(IProject project)
        {
            _project = project as Project;
            Load();
        }

        private Program_MC_CONFIG File
        {
            get { return _project == null ? null : _project.FindItemByName<Program_MC_CONFIG>(NativeProjectItemFactory.MCConfigItemDescriptor.mcConfigName); }
        }

        public bool IsModified
        {
            get { return _isModified; }
            private set { if (_isModified != value) { _isModified = value; NotifyPropertyChanged("IsModified"); } }
        }

        public void Load()
        {
            foreach (var p in _parameters) Detach(p);
            _parameters.Clear();
            var file = File;
            if (file != null)
                foreach (var p in file.ReadParameters()) { Attach(p); _parameters.Add(p); }
            _undo.Clear();
            _redo.Clear();
            IsModified = false;
            ParametersUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Writes the parameters that have a name and a value to MC_CONFIG (created when the project has none), which
        /// sends it to the controller; as in the IP settings check, names the controller does not know are kept.</summary>
        public void Save()
        {
            var file = File;
            if (file == null)
                file = (Program_MC_CONFIG)_project.CreateAndAddItem(NativeProjectItemFactory.MCConfigItemDescriptor.mcConfigName, ProgramType_t.mcConfig, null, false, true);
            file.WriteParameters(_parameters.Where(p => p.IsComplete(null)).ToList());
            IsModified = false;
        }

        public IDocumentControl OpenEditor()
        {
            var file = File;
            return file == null ? null : MainWindow.Instance.OpenProgramEditor(file);
        }

        public IController Controller { get { return _project == null ? null : _project.Controller; } }

        /// <summary>Accepts a parameter whose name the controller allows in MC_CONFIG (any name while no token table is known).</summary>
        public IMCConfigParameterValidator DefaultValidator { get { return _validator ?? (_validator = new NameValidator(this)); } }
        private IMCConfigParameterValidator _validator;

        private class NameValidator : IMCConfigParameterValidator
        {
            private readonly MCConfigParameterEditor _owner;
            public NameValidator(MCConfigParameterEditor owner) { _owner = owner; }
            public bool Validate(IMCConfigParameter parameter)
            {
                var names = _owner.ParameterNames.ToList();
                string name;
                IEnumerable<string> indexers;
                if (!_owner.ParseParameterArrayIndexers(parameter, out name, out indexers)) name = parameter.Name;
                return names.Count == 0 || names.Any(n => string.Compare(n, name, true) == 0);
            }
        }

        public IEnumerable<IMCConfigParameter> Parameters { get { return _parameters; } }

        public event EventHandler ParametersUpdated;
        public event EventHandler<MCConfigEditorContextEventArgs> ParameterAdded;
        public event EventHandler<MCConfigEditorContextEventArgs> ParameterRemoved;

        private TokenTable Tokens
        {
            get { return _project != null && _project.Controller != null ? _project.Controller.TokenTable : null; }
        }

        /// <summary>The controller's system variables flagged for MC_CONFIG.</summary>
        public IEnumerable<string> ParameterNames
        {
            get
            {
                var tokens = Tokens;
                return tokens == null ? Enumerable.Empty<string>()
                    : tokens.FilterTokens<TokenSystemVariable_t>(v => v._isAvailableToMC_CONFIG).Select(v => v._name).ToList();
            }
        }

        /// <summary>The modifiers (AXIS, SLOT...) that share a modifier bit with the named variable.</summary>
        public IEnumerable<string> ModifiersForParameter(string parameterName)
        {
            var tokens = Tokens;
            var variable = tokens == null ? null : tokens.FilterTokens<TokenSystemVariable_t>(v => string.Compare(v._name, parameterName, true) == 0).FirstOrDefault();
            if (variable == null) return Enumerable.Empty<string>();
            return tokens.FilterTokens<TokenModifier_t>(m => (m._modifierSet & variable._modifierSet) != 0).Select(m => m._name).ToList();
        }

        /// <summary>Returns the parameter text in the form the file holds ("NAME MOD(x) = value"), or the text itself when it is no parameter.</summary>
        public string FormatParameterString(string parameter)
        {
            var parsed = MCConfigParameterBase.Parse(new LineIteratorText(parameter ?? string.Empty)).ToList();
            return parsed.Count == 0 ? parameter : string.Join("\r\n", parsed.Select(p => p.ToString()));
        }

        private static readonly Regex _regexIndexers = new Regex(@"^\s*(?<Name>[^\s\(]+)\s*\((?<Indexers>[^\)]*)\)\s*$", RegexOptions.CultureInvariant);

        public bool ParseParameterArrayIndexers(IMCConfigParameter p, out string name, out IEnumerable<string> values)
        {
            return ParseParameterArrayIndexers(p == null ? null : p.Name, out name, out values);
        }

        public bool ParseParameterArrayIndexers(string parameterName, out string name, out IEnumerable<string> values)
        {
            name = parameterName;
            values = null;
            var m = _regexIndexers.Match(parameterName ?? string.Empty);
            if (!m.Success) return false;
            name = m.Groups["Name"].Value;
            values = m.Groups["Indexers"].Value.Split(',').Select(v => v.Trim()).ToList();
            return true;
        }

        /// <summary>The parameter with this name and modifier, added (and reported) when the file has none yet.</summary>
        public IMCConfigParameter RequestParameter(string name, string modifier)
        {
            var p = FindParameter(name, modifier);
            if (p != null) return p;
            IMCConfigModifier mod = null;
            string modName, modValue;
            if (!string.IsNullOrWhiteSpace(modifier) && MCConfigParameterBase.ParseModifier(modifier, out modName, out modValue))
                mod = new MCConfigModifierBase(modName, modValue);
            p = new MCConfigParameterBase(name, mod);
            Attach(p);
            _parameters.Add(p);
            Record(new MC_CONFIGEditAction_Add(p));
            ParameterAdded?.Invoke(this, new MCConfigEditorContextEventArgs(p));
            return p;
        }

        /// <summary>Names compare ignoring case; a null modifier finds the parameter that has none.</summary>
        public IMCConfigParameter FindParameter(string name, string modifier = null)
        {
            string wanted = NormalizeModifier(modifier);
            return _parameters.FirstOrDefault(p => string.Compare(p.Name, name, true) == 0
                && string.Compare(NormalizeModifier(p.Modifier == null || string.IsNullOrWhiteSpace(p.Modifier.Name) ? null : p.Modifier.ToString()), wanted, true) == 0);
        }

        private static string NormalizeModifier(string modifier)
        {
            return string.IsNullOrWhiteSpace(modifier) ? string.Empty : Regex.Replace(modifier, @"\s", string.Empty);
        }

        public void ReleaseParameter(IMCConfigParameter parameter)
        {
            if (parameter == null || !_parameters.Remove(parameter)) return;
            Detach(parameter);
            Record(new MC_CONFIGEditAction_Delete(parameter));
            ParameterRemoved?.Invoke(this, new MCConfigEditorContextEventArgs(parameter));
        }

        /// <summary>Adds (or updates) every parameter the text holds, as one undo step.</summary>
        public IEnumerable<IMCConfigParameter> AddParameters(string fullParameterString)
        {
            var result = new List<IMCConfigParameter>();
            var group = new MC_CONFIGEditAction_Group();
            var undo = _undo.Count;
            foreach (var parsed in MCConfigParameterBase.Parse(new LineIteratorText(fullParameterString ?? string.Empty)))
            {
                var p = RequestParameter(parsed.Name, parsed.Modifier == null ? null : parsed.Modifier.ToString());
                p.Value = parsed.Value;
                if (!string.IsNullOrEmpty(parsed.Comment)) p.Comment = parsed.Comment;
                result.Add(p);
            }
            // The steps recorded above become one group, so a single undo removes the whole addition.
            var steps = new List<IMC_CONFIGEditAction>();
            while (_undo.Count > undo) steps.Insert(0, _undo.Pop());
            foreach (var s in steps) group.PushAction(s);
            if (group.HasActions) _undo.Push(group);
            return result;
        }

        #region Undo

        public bool CanUndo { get { return _undo.Count > 0; } }
        public bool CanRedo { get { return _redo.Count > 0; } }

        public void ExecuteUndo()
        {
            if (!CanUndo) return;
            var action = _undo.Pop();
            Replay(() => action.Undo(this));
            _redo.Push(action);
        }

        public void ExecuteRedo()
        {
            if (!CanRedo) return;
            var action = _redo.Pop();
            Replay(() => action.Redo(this));
            _undo.Push(action);
        }

        private void Replay(Action action)
        {
            _isReplaying = true;
            try { action(); }
            finally { _isReplaying = false; }
            IsModified = true;
        }

        private void Record(IMC_CONFIGEditAction action)
        {
            IsModified = true;
            if (_isReplaying) return;
            _undo.Push(action);
            _redo.Clear();
        }

        private void Attach(IMCConfigParameter p)
        {
            p.PropertyChanging += OnParameterChanging;
            p.PropertyChanged += OnParameterChanged;
        }

        private void Detach(IMCConfigParameter p)
        {
            p.PropertyChanging -= OnParameterChanging;
            p.PropertyChanged -= OnParameterChanged;
        }

        private void OnParameterChanging(object sender, PropertyChangingEventArgs e)
        {
            // The old comment and value are taken before the change, so undo puts them back.
            if (!_isReplaying) { _undo.Push(new MC_CONFIGEditAction_Modify((IMCConfigParameter)sender)); _redo.Clear(); }
        }

        private void OnParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            IsModified = true;
        }

        #endregion

        public void Dispose()
        {
            foreach (var p in _parameters) Detach(p);
        }
    }
}
