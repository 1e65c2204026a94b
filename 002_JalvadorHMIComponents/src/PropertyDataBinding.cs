namespace Jalvador.HMIComponents {
    
    
    /// <summary>
    /// Describes a binding between a property of a <see cref="T:Control"/> and some
    /// testable controller variable.
    /// </summary>
    public class PropertyDataBinding : ControlValidationBase, INameChangeDependant {
        
        private MCSourceBase _mcSource;
        
        private Jalvador.TGDLib.HMIBindingMode _mode;
        
        private bool _hasValidMode;
        
        private Jalvador.TGDLib.HMIBindingMode _allowedMode;
        
        private bool _hasValidRefreshTime;
        
        private bool _hasValidWriteEvent;
        
        /// <summary>
        /// Default refresh of 500 ms, which is checked later by
        /// IBindingAndEventActionValidator.IsRefreshTimeValid.
        /// </summary>
        private int _refreshTime = Jalvador.TGDLib.TGDData.Binding.DefaultRefreshTime;
        
        /// <summary>
        /// Default write event name; it is only checked against the control when Mode is ReadWrite.
        /// </summary>
        private string _writeEvent = "LostFocus";
        
        /// <summary>
        /// Global variable or SystemVariable being the source of this binding.
        /// </summary>
        public MCSourceBase MCSource {
            get {
                return this._mcSource;
            }
            set {
                if ((this._mcSource == value)) {
                    return;
                }
                // Detach from the old source so it stops raising validation events for a binding
                // it no longer belongs to.
                if ((this._mcSource != null)) {
                    this._mcSource.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.mcSource_PropertyChanged);
                }
                this._mcSource = value;
                this.NotifyPropertyChanged("MCSource");
                // Mode depends on the source's IsEditable, so a new source can change the
                // effective Mode without _mode changing.
                this.NotifyPropertyChanged("Mode");
                if ((this._mcSource != null)) {
                    // Removing before adding guarantees a single subscription even if the handler
                    // was already attached.
                    this._mcSource.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.mcSource_PropertyChanged);
                    this._mcSource.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.mcSource_PropertyChanged);
                }
                this.FireValidationEvent();
            }
        }
        
        private void mcSource_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // An editability change can flip the reported Mode between ReadOnly and _mode.
            if ((e.PropertyName == "IsEditable")) {
                this.NotifyPropertyChanged("Mode");
            }
            System.ComponentModel.PropertyChangedEventHandler handler = this.MCSourcePropertyChanged;
            if ((null != handler)) {
                handler(this, e);
            }
            // Validation itself raises IsValid changes; firing ValidationEvent again for them
            // would loop validation back on itself.
            if ((e.PropertyName != "IsValid")) {
                this.FireValidationEvent();
            }
        }
        
        /// <summary>
        /// PropertyChanged of <see cref="P:MCSource"/> object is bubbled up thanks to this event.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler MCSourcePropertyChanged;
        
        /// <summary>
        /// Indicates whether the Mode is read only, write only or read/write.
        /// </summary>
        public Jalvador.TGDLib.HMIBindingMode Mode {
            get {
                // A missing or non-editable source always reads as ReadOnly, whatever _mode holds;
                // the setter still stores the value for when the source becomes editable.
                if (((this._mcSource == null) 
                            || !this._mcSource.IsEditable)) {
                    return Jalvador.TGDLib.HMIBindingMode.ReadOnly;
                }
                return this._mode;
            }
            set {
                // Compares against the stored _mode, not the reported Mode, so setting ReadOnly on
                // a non-editable source still records it.
                if ((this._mode != value)) {
                    this._mode = value;
                    this.NotifyPropertyChanged("Mode");
                    this.FireValidationEvent();
                }
            }
        }
        
        public bool HasValidMode {
            get {
                return this._hasValidMode;
            }
            set {
                if ((this._hasValidMode != value)) {
                    this._hasValidMode = value;
                    this.NotifyPropertyChanged("HasValidMode");
                }
            }
        }
        
        public Jalvador.TGDLib.HMIBindingMode AllowedMode {
            get {
                return this._allowedMode;
            }
            set {
                if ((this._allowedMode != value)) {
                    this._allowedMode = value;
                    this.NotifyPropertyChanged("AllowedMode");
                    // Only the ReadOnly/ReadWrite clash is corrected here; other combinations are
                    // left for HasValidMode to flag.
                    if (((this._allowedMode == Jalvador.TGDLib.HMIBindingMode.ReadOnly) 
                                && (this._mode == Jalvador.TGDLib.HMIBindingMode.ReadWrite))) {
                        this.Mode = Jalvador.TGDLib.HMIBindingMode.ReadOnly;
                    }
                }
            }
        }
        
        /// <summary>
        /// Refresh time (in milliseconds) of this data binding.
        /// </summary>
        public int RefreshTime {
            get {
                return this._refreshTime;
            }
            set {
                if ((this._refreshTime != value)) {
                    this._refreshTime = value;
                    this.NotifyPropertyChanged("RefreshTime");
                    this.FireValidationEvent();
                }
            }
        }
        
        /// <summary>
        /// Indicates that the value of <see cref="P:RefreshTime"/> is valid as per HMI rules.
        /// </summary>
        public bool HasValidRefreshTime {
            get {
                return this._hasValidRefreshTime;
            }
            set {
                if ((this._hasValidRefreshTime != value)) {
                    this._hasValidRefreshTime = value;
                    this.NotifyPropertyChanged("HasValidRefreshTime");
                }
            }
        }
        
        /// <summary>
        /// Event of <see cref="P:UIControl"/> binding will write to <see cref="P:MCSource"/>
        /// upon.
        /// </summary>
        public string WriteEvent {
            get {
                return this._writeEvent;
            }
            set {
                if ((this._writeEvent != value)) {
                    this._writeEvent = value;
                    this.NotifyPropertyChanged("WriteEvent");
                    this.FireValidationEvent();
                }
            }
        }
        
        /// <summary>
        /// Indicates that the value of <see cref="P:WriteEvent"/> is a known event of
        /// this component.
        /// </summary>
        public bool HasValidWriteEvent {
            get {
                return this._hasValidWriteEvent;
            }
            set {
                if ((this._hasValidWriteEvent != value)) {
                    this._hasValidWriteEvent = value;
                    this.NotifyPropertyChanged("HasValidWriteEvent");
                }
            }
        }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="controlName"></param>
        /// <param name="propName"></param>
        /// <param name="mcSource"></param>
        /// <param name="mode"></param>
        /// <param name="allowedMode"></param>
        /// <param name="writeEvent"></param>
        /// <param name="refreshTime"></param>
        public PropertyDataBinding(string controlName, string propName, MCSourceBase mcSource, Jalvador.TGDLib.HMIBindingMode mode, Jalvador.TGDLib.HMIBindingMode allowedMode, string writeEvent, int refreshTime) {
            this.UIControl = controlName;
            this.UIMember = propName;
            this.MCSource = mcSource;
            // Clamps by enum ordering: a requested mode above allowedMode is lowered to
            // allowedMode, e.g. mode 2 with allowedMode 1 becomes 1.
            this.Mode = ((mode > allowedMode) 
                        ? allowedMode
                        : mode);
            this.WriteEvent = writeEvent;
            this.RefreshTime = refreshTime;
            // AllowedMode is set last, after Mode is already clamped, so its ReadWrite correction
            // rarely triggers here.
            this.AllowedMode = allowedMode;
        }
        
        /// <summary>
        /// Validates <see langword="this"/> against given <paramref name="validator"/>.
        /// </summary>
        /// <param name="validator"></param>
        protected override void ValidateCore(IBindingAndEventActionValidator validator) {
            // Captured before any flag changes so a single IsValid notification can be raised for
            // the whole pass.
            bool oldIsValid = this.IsValid;
            base.ValidateCore(validator);
            // Short-circuits on an unknown control, so the member lookup never runs with a bad
            // control name.
            this.HasValidUIMember = (this.HasValidUIControl 
                        && validator.HasControlProperty(this.UIControl, this.UIMember, true));
            if ((this._mcSource != null)) {
                this._mcSource.ValidateAgainst(validator);
            }
            // A write event is only required for ReadWrite bindings; read modes pass as long as
            // the control exists.
            this.HasValidWriteEvent = (this.HasValidUIControl 
                        && ((this.Mode != Jalvador.TGDLib.HMIBindingMode.ReadWrite) 
                            || validator.HasControlEvent(this.UIControl, this.WriteEvent)));
            this.HasValidRefreshTime = validator.IsRefreshTimeValid(this.RefreshTime);
            // Uses the stored _mode, not the Mode getter, so a mode is checked even while the
            // source forces ReadOnly.
            this.HasValidMode = (this._mode <= this.AllowedMode);
            if ((oldIsValid != this.IsValid)) {
                this.NotifyPropertyChanged("IsValid");
            }
        }
        
        /// <summary>
        /// Indicates that the binding is correctly set on a valid control and with a valid
        /// source.
        /// </summary>
        public override bool IsValid {
            get {
                return (((((base.IsValid 
                            && this.HasValidRefreshTime) 
                            && this.HasValidWriteEvent) 
                            && this.HasValidMode) 
                            && (this._mcSource != null)) 
                            && this._mcSource.IsValid);
            }
        }
        
        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns></returns>
        public PropertyDataBinding Clone() {
            // MemberwiseClone copies event fields too, so the clone starts with the original's
            // subscribers.
            PropertyDataBinding result = (this.MemberwiseClone() as PropertyDataBinding);
            // Going through the setter gives the clone its own source copy and subscribes the
            // clone to it; the old reference is unsubscribed first, which leaves the original's
            // own subscription in place.
            result.MCSource = ((this._mcSource == null) 
                        ? null
                        : this._mcSource.Clone());
            return result;
        }
        
        /// <summary>
        /// Called when a hosting control's name changed.
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public void ApplyControlNameChange(string oldName, string newName) {
            // Ordinal, case-sensitive match; an empty UIControl never gets renamed.
            if ((!string.IsNullOrEmpty(this.UIControl) 
                        && (string.CompareOrdinal(this.UIControl, oldName) == 0))) {
                this.UIControl = newName;
            }
            // The rename is passed on to the source so sources that refer to controls follow it
            // too.
            INameChangeDependant source = (this.MCSource as INameChangeDependant);
            if ((source != null)) {
                source.ApplyControlNameChange(oldName, newName);
            }
        }
    }
}
