namespace Jalvador.HMIComponents {
    
    
    /// <summary>
    /// Allows validation of a component on a <see cref="T:Control"/>
    /// </summary>
    public abstract class ControlValidationBase : ValidationBase {
        
        /// <summary>
        /// Holds a control name, not a reference, so a renamed control has to be pushed in through
        /// UIControl.
        /// </summary>
        private string _uiControl;
        
        private bool _hasValidUIControl;
        
        private string _uiMember;
        
        private bool _hasValidUIMember;
        
        /// <summary>
        /// Name of the <see cref="T:Control"/> this component handles.
        /// </summary>
        public string UIControl {
            get {
                return this._uiControl;
            }
            set {
                // String inequality here is by value, so assigning an equal string raises no
                // PropertyChanged.
                if ((this._uiControl != value)) {
                    this._uiControl = value;
                    this.NotifyPropertyChanged("UIControl");
                }
            }
        }
        
        /// <summary>
        /// Indicates that the value of <see cref="P:UIControl"/> names an existing control.
        /// </summary>
        public bool HasValidUIControl {
            get {
                return this._hasValidUIControl;
            }
            // The HasValid* setters are public and only report a change; validation code is what
            // keeps them in step with the names.
            set {
                if ((this._hasValidUIControl != value)) {
                    this._hasValidUIControl = value;
                    this.NotifyPropertyChanged("HasValidUIControl");
                }
            }
        }
        
        /// <summary>
        /// Name of the member of <see cref="P:UIControl"/> <see langword="this"/> is bound to.
        /// </summary>
        public string UIMember {
            get {
                return this._uiMember;
            }
            set {
                if ((this._uiMember != value)) {
                    this._uiMember = value;
                    this.NotifyPropertyChanged("UIMember");
                }
            }
        }
        
        /// <summary>
        /// Indicates that the value of <see cref="P:UIMember"/> names an existing member
        /// of <see cref="P:UIControl"/>.
        /// </summary>
        public bool HasValidUIMember {
            get {
                return this._hasValidUIMember;
            }
            // Set by descendants during ValidateCore; this base class never sets it, so it stays
            // false unless a derived class checks the member.
            set {
                if ((this._hasValidUIMember != value)) {
                    this._hasValidUIMember = value;
                    this.NotifyPropertyChanged("HasValidUIMember");
                }
            }
        }
        
        /// <summary>
        /// Validates self against <paramref name="validator"/>.
        /// </summary>
        /// <param name="validator"></param>
        protected override void ValidateCore(IBindingAndEventActionValidator validator) {
            // Only the control name is checked here; UIMember is left to derived classes, which
            // must call this first because they depend on HasValidUIControl.
            this.HasValidUIControl = validator.HasControl(this.UIControl);
        }
        
        /// <summary>
        /// Returns true if <see cref="P:UIControl"/> and <see cref="P:UIMember"/> are valid and
        /// map to actual properties on the component.
        /// </summary>
        public override bool IsValid {
            // A member cannot count as valid on its own; both flags must be true, so an unset
            // UIMember makes the whole item invalid.
            get {
                return (this.HasValidUIControl && this.HasValidUIMember);
            }
        }
    }
}
