namespace Jalvador.HMIComponents {
    using System.Text;
    using System.Globalization;
    
    
    /// <summary>
    /// A data source for a binding.
    /// </summary>
    public abstract class MCSourceBase : ValidationBase {
        
        /// <summary>
        /// Placeholder that UIString may return for an undefined source.
        /// </summary>
        protected const string StrUndefined = "(?)";
        
        protected const string FmtEqual = "{0}={1}";
        
        private Jalvador.CommunicationsLibrary.EDPROG.VariableType _valueType;
        
        private bool _hasValidValueType;

        /// <summary>
        /// Order matters: parsing tries these in turn and the first factory returning non-null
        /// wins, so more specific syntaxes must come before broader ones.
        /// </summary>
        private static MCSourceBase.Factory[] _mcSourceTypes = new MCSourceBase.Factory[] {
                new MCSourceBase.Factory(typeof(MCSourceToVR)),
                new MCSourceBase.Factory(typeof(MCSourceToTABLE)),
                new MCSourceBase.Factory(typeof(MCSourceToAxis)),
                new MCSourceBase.Factory(typeof(MCSourceToSlotVariable)),
                new MCSourceBase.Factory(typeof(MCSourceToProcessVariable)),
                new MCSourceBase.Factory(typeof(MCSourceToPortVariable)),
                new MCSourceBase.Factory(typeof(MCSourceToProgramVariable)),
                new MCSourceBase.Factory(typeof(MCSourceToIN_OUT)),
                new MCSourceBase.Factory(typeof(MCSourceToSystemVariable)),
                new MCSourceBase.Factory(typeof(MCSourceToControlProperty))
        };
        
        /// <summary>
        /// If <see langword="true"/> only instances of
        /// <see cref="T:StandardMCSourceBase"/> and its descendendants
        /// are valid <see cref="P:MCSource"/> values. In windows based on
        /// <see cref="T:BlockDescriptionTemplate"/> (both development
        /// time and deployment time) this property is <see langword="true"/>.
        /// In windows based on
        /// <see cref="T:HostingPage"/>, in development time
        /// we produce a warning for bindings with <see cref="T:MCSourceToProGlobal"/>
        /// and prevent runtime connection and value propagation.
        /// </summary>
        public bool EditableOnly {
            get;
            set;
        }
        
        /// <summary>
        /// Type of the value this source refers to.
        /// </summary>
        public Jalvador.CommunicationsLibrary.EDPROG.VariableType ValueType {
            get {
                return this._valueType;
            }
            protected set {
                if ((this._valueType != value)) {
                    // The old array flag is taken before the store so IsArrayValueType is only
                    // announced when it really flips.
                    bool oldIsArrayValueType = this.IsArrayValueType;
                    this._valueType = value;
                    this.NotifyPropertyChanged("ValueType");
                    if ((oldIsArrayValueType != this.IsArrayValueType)) {
                        this.NotifyPropertyChanged("IsArrayValueType");
                    }
                    this.FireValidationEvent();
                }
            }
        }
        
        public bool HasValidValueType {
            get {
                return this._hasValidValueType;
            }
            set {
                if ((this._hasValidValueType != value)) {
                    this._hasValidValueType = value;
                    this.NotifyPropertyChanged("HasValidValueType");
                }
            }
        }
        
        /// <summary>
        /// True if the <paramref name="value"/> is compatible with the
        /// <see cref="P:ValueType"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual bool IsValueValid(IBindingAndEventActionValidator validator, string value) {
            // A source that is invalid or has no valid type accepts no value.
            if (!this.IsValid || !this.HasValidValueType) {
                return false;
            }
            if ((this.ValueType == Jalvador.CommunicationsLibrary.EDPROG.VariableType.Numeric)) {
                return this.IsValueDouble(value);
            }
            // For non-DOUBLE types, any non-null string, including an empty one, is accepted here.
            return (value != null);
        }
        
        /// <summary>
        /// Notifies about specified property changed and, unless it is
        /// "TGDString", "UIString" or "IsValid", also of "TGDString" and "UIString" changes.
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void NotifyPropertyChanged(string propertyName) {
            base.NotifyPropertyChanged(propertyName);
            // Every ordinary property change also refreshes both string forms; the three names
            // excluded avoid infinite recursion and keep IsValid from re-announcing the strings.
            if (((propertyName != "TGDString") 
                        && ((propertyName != "UIString") && (propertyName != "IsValid")))) {
                base.NotifyPropertyChanged("TGDString");
                base.NotifyPropertyChanged("UIString");
            }
        }
        
        /// <summary>
        /// Returns whether this instance encapsulates a valid instance of
        /// <see cref="T:TGDObject"/> identifier that can be
        /// verified against a <see cref="T:ComponentAndEventActionValidator"/>.
        /// </summary>
        public override bool IsValid {
            get {
                return this.HasValidValueType;
            }
        }
        
        /// <summary>
        /// Indicates that <see cref="P:ValueType"/> is an array.
        /// </summary>
        public bool IsArrayValueType {
            get {
                return (this.ValueType == Jalvador.CommunicationsLibrary.EDPROG.VariableType.NumericArray);
            }
        }
        
        /// <summary>
        /// Indicates that <see cref="P:MCSource"/> value can be changed by user.
        /// Editable items are <see cref="T:GlobalVariable"/>,
        /// <see cref="T:SlotVariable"/> and <see cref="T:VRAccess"/>.
        /// </summary>
        public abstract bool IsEditable {
            get;
        }
        
        /// <summary>
        /// String representation as should that of a <see cref="P:MCSource"/>
        /// appear in the property editor. This property can return
        /// <see cref="F:StrUndefined"/> if the object is undefined;
        /// see also <see cref="P:TGDString"/>.
        /// </summary>
        public abstract string UIString {
            get;
        }
        
        /// <summary>
        /// String that defines this property binding's source in a TGD file.
        /// </summary>
        public abstract string TGDString {
            get;
        }
        
        /// <summary>
        /// Returns the 'exec' code that reads the value of this source.
        /// </summary>
        /// <returns></returns>
        public abstract string ToExecRead();
        
        /// <summary>
        /// Returns the 'exec' code that writes <paramref name="value"/> to this source.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public abstract string ToExecWrite(string value);
        
        /// <summary>
        /// Creates a copy of self.
        /// </summary>
        /// <returns></returns>
        public MCSourceBase Clone() {
            // Shallow copy: reference fields and event subscribers are shared with the original.
            return (this.MemberwiseClone() as MCSourceBase);
        }
        
        /// <summary>
        /// Creates an instance of this type from CREP's
        /// (actually TGD's) binding definition.
        /// </summary>
        /// <param name="mcSource"></param>
        /// <returns></returns>
        public static MCSourceBase FromTGDBinding(string mcSource) {
            MCSourceBase result = null;
            // Stops at the first factory that recognises the text; none matching means an
            // exception, never a null result.
            for (int i = 0; ((i < MCSourceBase._mcSourceTypes.Length) 
                        && (result == null)); i = (i + 1)) {
                if ((MCSourceBase._mcSourceTypes[i].FromTGDBinding != null)) {
                    result = MCSourceBase._mcSourceTypes[i].FromTGDBinding(mcSource);
                }
            }
            if ((result == null)) {
                // The message is the localized text with the raw source appended directly, without
                // a separator.
                throw new System.ApplicationException((Jalvador.HMIComponents.Properties.Localizable.StrUnknownMCSourceTGDSyntax + mcSource));
            }
            return result;
        }
        
        /// <summary>
        /// Creates an instance of this type from the binding definition
        /// in 'exec' code.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static MCSourceBase FromExecExpression(string source) {
            MCSourceBase result = null;
            for (int i = 0; ((i < MCSourceBase._mcSourceTypes.Length) 
                        && (result == null)); i = (i + 1)) {
                if ((MCSourceBase._mcSourceTypes[i].FromExecExpression != null)) {
                    result = MCSourceBase._mcSourceTypes[i].FromExecExpression(source);
                }
            }
            if ((result == null)) {
                throw new System.ApplicationException((Jalvador.HMIComponents.Properties.Localizable.StrUnknownMCSourceBASICSyntax + source));
            }
            return result;
        }
        
        /// <summary>
        /// Indicates whether a single character is an upper or lower-case
        /// Unicode letter or an underscore character used in a language expression.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private static bool IsLetterOrUnderscore(char c) {
            return (char.IsLetter(c) || (c == '_'));
        }
        
        /// <summary>
        /// Returns a compact representation of the given expression, with neither
        /// leading or trailing spaces and with single whitespace characters only between
        /// sequences of letters or underscore characters.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static string CompactExecExpression(string expression) {
            // Throws on null input. After Trim, index 0 cannot be whitespace, so the scan starts
            // at 1.
            string expr = expression.Trim();
            System.Text.StringBuilder sb = null;
            int i = 1;
            for (; i < expr.Length; i = (i + 1)) {
                if (char.IsWhiteSpace(expr[i])) {
                    sb = new System.Text.StringBuilder(expr);
                    break;
                }
            }
            if ((sb == null)) {
                // No inner whitespace means the trimmed string is already compact and no builder
                // is allocated.
                return expr;
            }
            int j = (i + 1);
            while ((j < expr.Length)) {
                char c = expr[j];
                if (char.IsWhiteSpace(c)) {
                    j = (j + 1);
                    continue;
                }
                // Keeps one space only between two word characters, e.g. "a  b" becomes "a b"
                // while "a + b" becomes "a+b".
                if ((IsLetterOrUnderscore(c) && IsLetterOrUnderscore(sb[(i - 1)]))) {
                    i = (i + 1);
                }
                while ((j < expr.Length)) {
                    c = expr[j];
                    j = (j + 1);
                    // Overwrites in place; the write position i never passes the read position j,
                    // so unread characters are not clobbered.
                    sb[i] = c;
                    if (char.IsWhiteSpace(c)) {
                        break;
                    }
                    i = (i + 1);
                }
            }
            // i is the compacted length; the tail of the builder is left-over input and is
            // dropped.
            return sb.ToString(0, i);
        }
        
        /// <summary>
        /// Tells whether given string contains a valid number format.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected bool IsValueDouble(string value) {
            double d = 0;
            // Invariant culture means "1.5" parses and "1,5" does not, regardless of the machine's
            // locale.
            return ((!string.IsNullOrEmpty(value) 
                        && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)));
        }
        
        /// <summary>
        /// Factory helper class. Instances of this class pair
        /// up to the static factory methods of descendants of <see cref="T:MCSourceBase"/>,
        /// which are used to return an instance of appropriate encapsulation.
        /// </summary>
        private class Factory {
            
            internal readonly MCSourceBase.Factory.CreateFromString FromTGDBinding;
            
            internal readonly MCSourceBase.Factory.CreateFromString FromExecExpression;
            
            /// <summary>
            /// The <see cref="T:Type"/> of object this instance corresponds with.
            /// </summary>
            public System.Type ResultType {
                get;
                private set;
            }
            
            /// <summary>
            /// Initializes a new instance of the <see cref="Factory"/>
            /// class. The given type should be a concrete descendant
            /// of <see cref="T:MCSourceBase"/> with static methods
            /// CreateFromTGDBinding and CreateFromExecExpression that take
            /// a single string argument; an exception is thrown if
            /// <paramref name="t"/> doesn't meet these conditions.
            /// </summary>
            /// <param name="t"></param>
            internal Factory(System.Type t) {
                this.ResultType = t;
                // CreateDelegate throws if the static method is absent or mismatched, so a bad
                // entry in _mcSourceTypes fails during the static initializer, on first use of
                // MCSourceBase.
                this.FromTGDBinding = (System.Delegate.CreateDelegate(typeof(MCSourceBase.Factory.CreateFromString), t, "CreateFromTGDBinding") as MCSourceBase.Factory.CreateFromString);
                this.FromExecExpression = (System.Delegate.CreateDelegate(typeof(MCSourceBase.Factory.CreateFromString), t, "CreateFromExecExpression") as MCSourceBase.Factory.CreateFromString);
            }
            
            /// <summary>
            /// Signature of the static factory methods that descendants of
            /// <see cref="T:MCSourceBase"/> implement.
            /// </summary>
            /// <param name="str"></param>
            /// <returns></returns>
            internal delegate MCSourceBase CreateFromString(string str);
        }
    }
}
