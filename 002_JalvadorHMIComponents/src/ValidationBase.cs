namespace Jalvador.HMIComponents {
    
    
    /// <summary>
    /// Base class for items that perform validation against an <see cref="IBindingAndEventActionValidator"/>.
    /// </summary>
    public abstract class ValidationBase : Jalvador.TGDLib.NotifyPropertyChangedBase {
        
        /// <summary>
        /// Starts enabled; nothing in this class reads the flag, so FireValidationEvent raises
        /// ValidationEvent whether or not it is set.
        /// </summary>
        private bool _validationEventEnabled = true;
        
        /// <summary>
        /// Event raised after the <see cref="M:ValidateAgainst"/> method is called.
        /// </summary>
        public event System.EventHandler<ValidatedEventArgs> Validated;
        
        /// <summary>
        /// Returns true if this object's validation state is true. Must be easily calculatable,
        /// e.g. without evaluating expressions.
        /// </summary>
        public abstract bool IsValid {
            get;
        }
        
        /// <summary>
        /// Validates self, invoking <see cref="M:ValidateCore"/> and making sure that
        /// <see cref="E:Validated"/> is invoked afterwards.
        /// </summary>
        /// <param name="validator"></param>
        public void ValidateAgainst(IBindingAndEventActionValidator validator) {
            // ValidateCore runs to completion before Validated is raised, so handlers always see
            // the updated HasValid* flags.
            this.ValidateCore(validator);
            // Copying the delegate to a local keeps the null check and the call on the same list
            // even if a handler unsubscribes in between.
            System.EventHandler<ValidatedEventArgs> temp = this.Validated;
            if ((null != temp)) {
                temp(this, new ValidatedEventArgs(validator));
            }
        }
        
        /// <summary>
        /// Event indicating change of semantics of this binding/action.
        /// </summary>
        public event System.EventHandler ValidationEvent;
        
        /// <summary>
        /// Indicates whether validation events are enabled.
        /// </summary>
        public bool ValidationEventEnabled {
            get {
                return this._validationEventEnabled;
            }
            set {
                // Raises PropertyChanged only on a real change, so setting the same value twice is
                // silent.
                if ((this._validationEventEnabled != value)) {
                    this._validationEventEnabled = value;
                    this.NotifyPropertyChanged("ValidationEventEnabled");
                }
            }
        }
        
        /// <summary>
        /// Fires the validation event.
        /// </summary>
        public void FireValidationEvent() {
            // Reads the event field twice; a handler removed between the check and the call can
            // leave it null here.
            if ((null != this.ValidationEvent)) {
                this.ValidationEvent(this, System.EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Contract method for child classes to validated themselves against the owning component
        /// and its properties, methods and events. Called by
        /// <see cref="M:ValidateAgainst"/>.
        /// </summary>
        /// <param name="validator"></param>
        protected abstract void ValidateCore(IBindingAndEventActionValidator validator);
    }
}
