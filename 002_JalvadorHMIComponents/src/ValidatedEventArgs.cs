using System;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Event data carrying the validator that an object has validated against.
    /// </summary>
    public class ValidatedEventArgs : EventArgs
    {
        /// <summary>
        /// Validator that the object has validated against.
        /// </summary>
        public IBindingAndEventActionValidator Validator
        {
            get
            {
                return _validator;
            }
        }
        /// <summary>
        /// Constructor requires a validator.
        /// </summary>
        public ValidatedEventArgs(IBindingAndEventActionValidator validator)
        {
            if(validator == null)
                throw new ArgumentNullException("validator");

            _validator = validator;
        }

        /// <summary>
        /// Assigned only in the constructor; the Validator property has no setter.
        /// </summary>
        IBindingAndEventActionValidator _validator;
    }
}
