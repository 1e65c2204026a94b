/*
 * Binds a typed, UI-facing value to a named parameter held by an editor context, and to a live
 * system variable read and written through the context's controller. BindToContext subscribes to
 * the context's events and finds the matching parameter. That parameter's text is parsed by the
 * subclass and matched against the offered values list, and parameter change events re-read it.
 * Setting Value notifies listeners and writes the printed text back, with a flag suppressing the
 * echoed read. A shared NotSetValue instance marks absence, and applying it releases the
 * parameter. Subclasses supply parsing, printing and comparison, and the array and modifier
 * variants build indexed names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary {

    /// <summary>
    /// Subclasses must implement ParseValue, PrintValue and CompareValues; all value matching in
    /// this class goes through CompareValues, not Equals.
    /// </summary>
    public abstract class TypedMCConfigParameter<T>: NotifyPropertyChangedBase, ITypedMCConfigParameter {

        /// <summary>
        /// An immutable value paired with its display title and description.
        /// </summary>
        public class ParameterValue {
            public T Value { get; private set; }
            public String Title { get; private set; }
            public String Description { get; private set; }

            /// <summary>
            /// With no title given, both title and description are the value's ToString text, or
            /// empty for a null value.
            /// </summary>
            public ParameterValue(T value) : this(value, (value != null) ? value.ToString() : string.Empty, (value != null) ? value.ToString() : string.Empty) {
            }

            public ParameterValue(T value, String title) : this(value, title, title) {
            }

            public ParameterValue(T value, String title, String description) {
                Value = value;
                Title = title;
                Description = description;
            }
        }

        /// <summary>
        /// Sentinel for "no value". It is always compared by reference, so another ParameterValue
        /// holding the same value does not count as not set.
        /// </summary>
        public static readonly ParameterValue NotSetValue;

        readonly bool _isEnumerated;
        public readonly T FallbackValue;
        readonly String _parameterName;
        readonly String _modifierName;
        readonly ParameterValuesProvider _parameterValues;
        protected IMCConfigParameterEditor _context;
        IMCConfigParameter _mcConfigparameter;
        ParameterValue _parameterValue;
        bool _writingMCConfigParameter;
        IEnumerable<ParameterValue> _values;
        IEnumerable<ParameterValue> _solidValues;

        /// <summary>
        /// For int the sentinel holds -1 rather than 0, so RawValue of an unset integer parameter
        /// reads as -1. Every other T uses default(T).
        /// </summary>
        static TypedMCConfigParameter() {
            if (typeof(T) == typeof(int)) {
                NotSetValue = new ParameterValue((T)(object)(-1), Localizable.StrNotSet);
            } else {
                NotSetValue = new ParameterValue(default(T), Localizable.StrNotSet);
            }
        }

        public TypedMCConfigParameter(String parameterName, String modifierName, T fallbackValue, ParameterValuesProvider parameters, bool isEnumerated) {
            _parameterName = parameterName;
            _modifierName = modifierName;
            FallbackValue = fallbackValue;
            _parameterValues = parameters;
            _isEnumerated = isEnumerated;
        }

        public abstract bool ParseValue(string valueToParse, out T parsedValue);
        public abstract String PrintValue(T value);
        public abstract bool CompareValues(T value1, T value2);

        /// <summary>
        /// Values calls the provider with false and SolidValues calls it with true.
        /// </summary>
        public delegate IEnumerable<ParameterValue> ParameterValuesProvider(bool skipUnSetValues);

        public bool IsEnumerated {
            get {
                return _isEnumerated;
            }
        }

        protected IMCConfigParameter MCConfigParameter {
            get { return _mcConfigparameter; }

            // The change-event subscription moves from the old parameter to the new one. The old
            // parameter is released to the context only after the field has been swapped.
            set {
                if (value != _mcConfigparameter) {
                    if(_mcConfigparameter != null) {
                        _mcConfigparameter.PropertyChanged -= OnMCConfigParameterPropertyChanged;
                    }

                    var oldENI = _mcConfigparameter;
                    _mcConfigparameter = value;

                    if (_mcConfigparameter != null) {
                        _mcConfigparameter.PropertyChanged += OnMCConfigParameterPropertyChanged;
                    }

                    if (oldENI != null && _context != null)
                        _context.ReleaseParameter(oldENI);

                    NotifyPropertyChanged("MCConfigParameter");
                }
            }
        }

        // this is for copying parameter when shifting between the configs.
        // let always cast to the appropriate type
        public void CopyValueTo(ITypedMCConfigParameter other) {
            // Any TypedMCConfigParameter<T> with the same T, including subclasses, accepts the
            // value; other types are ignored. Assigning through the target's Value setter makes it
            // apply the value to its own bound parameter.
            var typedMCConfigParam = other as TypedMCConfigParameter<T>;
            if (typedMCConfigParam != null)
                typedMCConfigParam.Value = Value;
        }

        /// <summary>
        /// Unhooks the previous context's events before hooking the new one. It then rebinds, so
        /// passing null clears MCConfigParameter.
        /// </summary>
        public void BindToContext(IMCConfigParameterEditor context) {
            if (_context != null) {
                _context.ParametersUpdated -= OnCollectionChanged;
                _context.ParameterAdded -= OnParameterAdded;
                _context.ParameterRemoved -= OnParameterRemoved;
            }
            
            _context = context;
                
            if (_context != null) {
                _context.ParametersUpdated += OnCollectionChanged;
                _context.ParameterAdded += OnParameterAdded;
                _context.ParameterRemoved += OnParameterRemoved;
            }
            
            UpdateMCConfigParameter();
        }

        /// <summary>
        /// Builds the system-variable request from the formatted names. It fails only when the
        /// context reports no modifier list for the name. A modifier is attached only if its name
        /// is in that list and its first indexer parses as an int; otherwise sysModifier stays
        /// null. A name with indexers becomes an InfoWithParam_t carrying all of them.
        /// </summary>
        bool FormatSystemVariable(IMCConfigParameterEditor context, String name, string modifier,
             out SystemVariable.Info_t sysVariable, out SystemVariable.Modifier_t sysModifier) {
            sysVariable = null;
            sysModifier = null;
            name = context.FormatParameterString(name);
            modifier = context.FormatParameterString(modifier);
            var modifiers = context.ModifiersForParameter(name);
            if (modifiers == null)
                return false;

            string nameOnly, modifierNameOnly = "";
            IEnumerable<string> modifierParams;

            if (!string.IsNullOrEmpty(modifier)) {
                // If the modifier cannot be split into a name and indexers, the whole string is
                // used as its name.
                if (!context.ParseParameterArrayIndexers(modifier, out modifierNameOnly, out modifierParams))
                    modifierNameOnly = modifier;
                int sysModifierParam = 0;
                if (modifiers.Contains(modifierNameOnly) && modifierParams != null && modifierParams.Count() > 0 && int.TryParse(modifierParams.ElementAt(0), out sysModifierParam))
                    sysModifier = new SystemVariable.Modifier_t(modifierNameOnly, sysModifierParam);
            }

            // modifierParams is reused here, so it now holds the parameter name's indexers, not
            // the modifier's.
            if (context.ParseParameterArrayIndexers(name, out nameOnly, out modifierParams))
                sysVariable = new SystemVariable.InfoWithParam_t(nameOnly, modifierParams.ToArray());
            else
                sysVariable = new SystemVariable.Info_t(name);
            
            return true;
        }

        /// <summary>
        /// Returns null when the request cannot be formatted or the threaded get reports failure,
        /// with 500 as its limit. Otherwise it returns the value that ExecuteGet stored on
        /// sysVariable.
        /// </summary>
        String ReadSystemVariable(IMCConfigParameterEditor context, String name, string modifier) {
            SystemVariable.Info_t sysVariable = null;
            SystemVariable.Modifier_t sysModifier = null;
            if (!FormatSystemVariable(context, name, modifier, out sysVariable, out sysModifier))
                return null;

            if (!CancelableOperation.ExecuteWithResultInThread((SimpleCommunicationsContext oc) => SystemVariable.ExecuteGet(context.Controller.CommandQueue, sysVariable, sysModifier, oc), new SimpleCommunicationsContext(), 500))
                return null;
            
            return sysVariable.value;
        }

        /// <summary>
        /// The outcome of the threaded set is not checked; formatting failure just returns without
        /// writing.
        /// </summary>
        void WriteSystemVariable(IMCConfigParameterEditor context, String name, String modifier, String value) {
            SystemVariable.Info_t sysVariable = null;
            SystemVariable.Modifier_t sysModifier = null;
            if (!FormatSystemVariable(context, name, modifier, out sysVariable, out sysModifier))
                return;
                
            sysVariable.value = value;
            CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) => SystemVariable.ExecuteSet(context.Controller.CommandQueue, sysVariable, sysModifier, oc), new SimpleCommunicationsContext(), 500);
        }

        /// <summary>
        /// Reads the startup value from the context without binding to it or subscribing. A missing
        /// parameter reads as an empty string and so becomes NotSetValue.
        /// </summary>
        public void ReadStartupValue(IMCConfigParameterEditor context) {
            if(context != null) {
                IMCConfigParameter parameter = FindMCConfigParameter(context);
                ReadMCConfigValue(parameter);
            }
        }

        /// <summary>
        /// A failed or empty read becomes NotSetValue through ReadParameterValue.
        /// </summary>
        public void ReadCurrentValue(IMCConfigParameterEditor context) {
            if(context != null) {
                var eniValue = ReadSystemVariable(context, PARAMETER_NAME, MODIFIER_NAME);
                ReadParameterValue(eniValue);
            }
        }

        /// <summary>
        /// Expects a current value to exist, because its Value is taken before the NotSet test. The
        /// flag makes ReadParameterValue ignore the change event raised by writing parameter.Value.
        /// The finally block clears it even if the write throws.
        /// </summary>
        public void ApplyStartupValue(IMCConfigParameterEditor context) {
            if(context != null) {
                try {
                    _writingMCConfigParameter = true;
                    var tempValue = _parameterValue.Value;
                    IMCConfigParameter parameter = null;
                    // NotSet releases any existing matching parameter instead of writing a value.
                    if (_parameterValue == NotSetValue) {
                        parameter = FindMCConfigParameter(context);
                        if (parameter != null) {
                            context.ReleaseParameter(parameter);
                        }
                    } else {
                        parameter = RequestMCConfigParameter(context);
                        if (parameter != null) {
                            parameter.Value = PrintValue(tempValue);
                        }
                    }
                } finally {
                    _writingMCConfigParameter = false;
                }
            }
        }

        /// <summary>
        /// NotSet writes nothing, so the controller variable keeps whatever value it had.
        /// </summary>
        public void ApplyCurrentValue(IMCConfigParameterEditor context) {
            if (context != null)
            {
                var tempValue = _parameterValue.Value;
                if (_parameterValue != NotSetValue)
                {
                    WriteSystemVariable(context, PARAMETER_NAME, MODIFIER_NAME, PrintValue(tempValue));
                }
            }
        }

        /// <summary>
        /// Forces the change through even when the value is already NotSet, so listeners are
        /// notified and the bound parameter is released.
        /// </summary>
        public void Clear() {
            ForceApplyValue(NotSetValue);
        }

        public bool IsInitialized { get { return _context != null; } }

        /// <summary>
        /// An added parameter triggers a lookup only when nothing is bound, and never when it is
        /// the bound one.
        /// </summary>
        void OnParameterAdded(object sender, MCConfigEditorContextEventArgs e) {
            if (e.Parameter == MCConfigParameter)
                return;

            if (MCConfigParameter == null) {
                ReadMCConfigParameter();
            }
        }

        /// <summary>
        /// After the bound parameter is removed, the lookup may find another match or none; none
        /// makes the value NotSet.
        /// </summary>
        void OnParameterRemoved(object sender, MCConfigEditorContextEventArgs e) {
            if (e.Parameter == MCConfigParameter) {
                ReadMCConfigParameter();
            }
        }

        void OnCollectionChanged(object sender, EventArgs e) {
            UpdateMCConfigParameter();
        }

        void UpdateMCConfigParameter() {
            if (_context != null) {
                ReadMCConfigParameter();
            } else {
                MCConfigParameter = null;
            }
        }

        public String ParameterName {
            get { return _parameterName; }
        }

        /// <summary>
        /// Subclasses override these to add indexers. ParameterName and Match keep using the plain
        /// base name.
        /// </summary>
        protected virtual String PARAMETER_NAME { get { return _parameterName; } }

        protected virtual String MODIFIER_NAME { get { return _modifierName; } }

        public bool Match(String parameterName) {
            return String.Compare(ParameterName, parameterName, true) == 0;
        }

        /// <summary>
        /// Names match case-insensitively. An empty modifierName matches any modifier, including
        /// none; otherwise the parameter's Modifier text must equal it, ignoring case.
        /// </summary>
        protected bool MatchParameter(IMCConfigParameter p, String parameterName, String modifierName) {
            if (String.Compare(p.Name, parameterName, true) == 0) {
                if (String.IsNullOrEmpty(modifierName))
                    return true;
                else if (p.Modifier != null && String.Compare(p.Modifier.ToString(), modifierName, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first match in the context's enumeration order, or null when there is no
        /// context or no match.
        /// </summary>
        protected virtual IMCConfigParameter FindMCConfigParameter(IMCConfigParameterEditor context) {
            if(context != null) {
                foreach (var p in context.Parameters) {
                    if (MatchParameter(p, PARAMETER_NAME, MODIFIER_NAME))
                        return p;
                }
            }
            return null;
        }

        IMCConfigParameter RequestMCConfigParameter(IMCConfigParameterEditor context)
        {
            return context.RequestParameter(PARAMETER_NAME, MODIFIER_NAME);
        }

        /// <summary>
        /// Rebinds first, then reads the value from whatever parameter was found; null reads as
        /// NotSet.
        /// </summary>
        void ReadMCConfigParameter() {
            MCConfigParameter = FindMCConfigParameter(_context);
            ReadMCConfigValue(MCConfigParameter);
        }

        /// <summary>
        /// Skipped while this object is writing its own parameter, so the echoed change does not
        /// overwrite the value being applied. The value is always stored with apply false, so
        /// reading never writes back.
        /// </summary>
        protected void ReadParameterValue(string stringValue) {
            ParameterValue parameterValue;
            if (_writingMCConfigParameter)
                return;

            parameterValue = null;
            T value;
            // Trimmed text is parsed and matched against Values by CompareValues. If an enumerated
            // parameter's value is not listed, the entry equal to FallbackValue is used instead.
            // For example, with integers "$1F" parses to 31; if 31 is not listed but the fallback
            // 0 is, the 0 entry is chosen. An unlisted value for a non-enumerated parameter gets a
            // fresh ParameterValue whose title is its own text.
            if (!String.IsNullOrWhiteSpace(stringValue) && ParseValue(stringValue.Trim(), out value)) {
                if (Values != null) {
                    parameterValue = Values.FirstOrDefault(s => CompareValues(s.Value, value));
                    if ((parameterValue == null) && IsEnumerated) {
                        parameterValue = Values.FirstOrDefault(s => CompareValues(s.Value, FallbackValue));
                    }
                }
                if (parameterValue == null) {
                    parameterValue = new ParameterValue(value);
                }
            } else {
                parameterValue = NotSetValue;
            }

            InternalSetParameterValue(parameterValue, false);
        }

        protected void ReadMCConfigValue(IMCConfigParameter parameter) {
            ReadParameterValue((parameter != null) ? parameter.Value : string.Empty);
        }

        /// <summary>
        /// Does nothing without a context. The write happens inside an EditableObjectScopeHelper
        /// scope, with the echo flag set until the finally block runs.
        /// </summary>
        void ApplyMCConfigParameterValue() {
            if (_context == null)
                return;

            try {
                using(var changeScope = new EditableObjectScopeHelper(_context)) {
                    _writingMCConfigParameter = true;

                    // Setting MCConfigParameter to null releases the old parameter through the
                    // setter.
                    if (_parameterValue == NotSetValue) {
                        MCConfigParameter = null;
                    } else {
                        var oldMCConfigParameter = MCConfigParameter;
                        var newENI = RequestMCConfigParameter(_context);
                        // If the context returns the parameter already bound, it is released once
                        // right away. A different parameter replaces the binding through the
                        // setter, which releases the previous one.
                        if (oldMCConfigParameter == newENI) {
                            if (oldMCConfigParameter != null)
                                _context.ReleaseParameter(oldMCConfigParameter);
                        } else {
                            MCConfigParameter = newENI;
                        }
                        if(MCConfigParameter != null) {
                            var tempValue = _parameterValue.Value;
                            MCConfigParameter.Value = PrintValue(tempValue);
                        }
                    }
                }
            } finally {
                _writingMCConfigParameter = false;
            }
        }

        /// <summary>
        /// Only changes to the parameter's Value property cause a re-read.
        /// </summary>
        void OnMCConfigParameterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "Value") {
                ReadMCConfigValue(MCConfigParameter);
            }
        }

        /// <summary>
        /// An incoming value is first swapped for the Values entry with an equal value, so list
        /// titles are kept. Example: setting new ParameterValue(5) when Values lists 5 as "Five"
        /// stores that entry. A different instance with an equal value is ignored, so no
        /// notifications fire and nothing is applied.
        /// </summary>
        void InternalSetParameterValue(ParameterValue value, bool apply) {
            ParameterValue refinedValue;

            if (Values != null && value != null) {
                refinedValue = Values.FirstOrDefault(v => CompareValues(v.Value, value.Value));
                if (refinedValue != null)
                    value = refinedValue;
            }

            if (_parameterValue != value)
            {
                if ((_parameterValue != null) && (value != null) && CompareValues(_parameterValue.Value, value.Value))
                {
                    return;
                }

                _parameterValue = value;
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("IsSet");
                NotifyPropertyChanged("RawValue");

                if (apply)
                    ApplyMCConfigParameterValue();
            }
        }

        /// <summary>
        /// Clearing the current value first defeats both equality checks in
        /// InternalSetParameterValue. Notifications and the apply step therefore always run, even
        /// for an unchanged value.
        /// </summary>
        public void ForceApplyValue(ParameterValue value) {
            _parameterValue = null; // hack to ensure proper change notification and apply
            InternalSetParameterValue(value, true);
        }

        public ParameterValue Value {
            get { return _parameterValue; }
            set {
                InternalSetParameterValue(value, true);
            }
        }

        /// <summary>
        /// Before any value is stored, RawValue returns the sentinel's value: -1 for int,
        /// default(T) otherwise.
        /// </summary>
        public T RawValue {
            get {
                if(_parameterValue == null)
                    return NotSetValue.Value;
                return _parameterValue.Value;
            }
        }

        /// <summary>
        /// This is a reference test, so a null value, before anything is read, counts as set.
        /// </summary>
        public bool IsSet { get { return _parameterValue != NotSetValue; } }

        /// <summary>
        /// The provider is called at most once and the result is cached. Later changes in its
        /// output are not seen, and with no provider this stays null.
        /// </summary>
        public IEnumerable<ParameterValue> Values {
            get {
                if(_values == null && _parameterValues != null)
                    _values = _parameterValues(false);
                return _values;
            }
        }

        public IEnumerable<ParameterValue> SolidValues {
            get {
                if(_solidValues == null && _parameterValues != null)
                    _solidValues = _parameterValues(true);
                return _solidValues;
            }
        }
    }

    /// <summary>
    /// Targets an indexed parameter: the name becomes "Name(slot,slave)", so "P" with slot 1 and
    /// slave 2 matches "P(1,2)". The modifier is always empty.
    /// </summary>
    public abstract class TypedMCConfigParameter_Array<T>: TypedMCConfigParameter<T> {
        int _slotIndex;
        int _slaveIndex;

        protected override String PARAMETER_NAME { get { return String.Format("{0}({1},{2})", base.PARAMETER_NAME, Slot, Slave); } }

        public TypedMCConfigParameter_Array(String parameterName, int slot, int slave, T fallbackValue, ParameterValuesProvider parameters, bool isEnumerated)
            : base(parameterName, string.Empty, fallbackValue, parameters, isEnumerated) {
            _slotIndex = slot;
            _slaveIndex = slave;
        }

        public int Slot {
            get { return _slotIndex; }
            // A new index points this object at a different parameter. The current value is
            // force-applied there only when both indices are non-negative and a context is bound;
            // otherwise only the name changes.
            set {
                if (_slotIndex != value) {
                    _slotIndex = value;
                    NotifyPropertyChanged("Slot");
                    if (_slotIndex >= 0 && _slaveIndex >= 0 && IsInitialized)
                        ForceApplyValue(Value);
                }
            }
        }

        public int Slave {
            get { return _slaveIndex; }
            set {
                if (_slaveIndex != value) {
                    _slaveIndex = value;
                    NotifyPropertyChanged("Slave");
                    if (_slotIndex >= 0 && _slaveIndex >= 0 && IsInitialized)
                        ForceApplyValue(Value);
                }
            }
        }
    }

    /// <summary>
    /// Appends an index to the modifier name, so modifier "M" with index 3 is matched as "M(3)"
    /// against the parameter's Modifier text.
    /// </summary>
    public abstract class TypedMCConfigParameter_WithModifier<T>: TypedMCConfigParameter<T> {
        int _modifierIndex;

        protected override String MODIFIER_NAME { get { return String.Format("{0}({1})", base.MODIFIER_NAME, Modifier); } }

        public TypedMCConfigParameter_WithModifier(String parameterName, String modifierName, int modifier, T fallbackValue, ParameterValuesProvider parameters, bool isEnumerated)
            : base(parameterName, modifierName, fallbackValue, parameters, isEnumerated) {
            _modifierIndex = modifier;
        }

        public int Modifier {
            get { return _modifierIndex; }
            // A non-negative index with a bound context re-applies the current value under the new
            // modifier; a negative one only updates the name.
            set {
                if (_modifierIndex != value) {
                    _modifierIndex = value;
                    NotifyPropertyChanged("Modifier");
                    if (_modifierIndex >= 0 && IsInitialized)
                        ForceApplyValue(Value);
                }
            }
        }
    }

    /// <summary>
    /// Integer parameter whose printed form is either decimal or "$"-prefixed hex, chosen per
    /// instance.
    /// </summary>
    public class TypedMCConfigParameter_Integer: TypedMCConfigParameter<Int32> {
        readonly bool _printInHex;

        public TypedMCConfigParameter_Integer(String parameterName, String modifierName, Int32 fallbackValue, ParameterValuesProvider parameters, bool printInHex, bool isEnumerated)
            : base(parameterName, modifierName, fallbackValue, parameters,isEnumerated) {
            _printInHex = printInHex;
        }

        /// <summary>
        /// ON and TRUE parse as 1 and OFF and FALSE as 0, ignoring case. A leading "$" switches to
        /// hex, so "$FF" gives 255 and "$FFFFFFFF" gives -1. A lone "$" fails because the remaining
        /// text is empty.
        /// </summary>
        public static bool ParseIntValue(string valueToParse, out int parsedValue) {
            if (string.Compare(valueToParse, "ON", true) == 0 || string.Compare(valueToParse, "TRUE", true) == 0) {
                parsedValue = 1;
                return true;
            } else if (string.Compare(valueToParse, "OFF", true) == 0 || string.Compare(valueToParse, "FALSE", true) == 0) {
                parsedValue = 0;
                return true;
            }
            
            bool isHex = false;
            if (valueToParse.StartsWith("$")) {
                valueToParse = valueToParse.Substring(1);
                isHex = true;
            }

            if (isHex) {
                return Int32.TryParse(valueToParse, System.Globalization.NumberStyles.HexNumber, null, out parsedValue);
            } else  {
                return Int32.TryParse(valueToParse, out parsedValue);
            }
        }

        public override bool ParseValue(string valueToParse, out int parsedValue) {
            return ParseIntValue(valueToParse, out parsedValue);
        }

        /// <summary>
        /// Hex uses uppercase digits with no padding: 26 prints as "$1A" and -1 as "$FFFFFFFF".
        /// Both parse back to the same number through ParseIntValue.
        /// </summary>
        public static string PrintIntValue(int value, bool printInHex) {
            if (!printInHex) {
                return value.ToString();
            } else {
                return "$" + value.ToString("X");
            }
        }

        public override String PrintValue(Int32 value) {
            return PrintIntValue(value, _printInHex);
        }

        /// <summary>
        /// Plain equality, so the -1 sentinel equals any parsed -1.
        /// </summary>
        public override bool CompareValues(int value1, int value2) {
            return value1 == value2;
        }
    }
}
