using System;
using System.Linq;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Windows Forms components can derive from this class. (Not supported as an interface due to implementation limitations)
    /// </summary>
    public class ValidationHost<T> : NotifyPropertyChangedBase, IDisposable where T : ValidationBase
    {
        #region Properties
        /// <summary>
        /// Validator for the host to use
        /// </summary>
        public IBindingAndEventActionValidator Validator
        {
            get
            {
                return _validator;
            }
            set
            {
                if (_validator == value)
                    return;

                _validator = value;

                NotifyPropertyChanged("Validator");

                // Revalidates at once against the new validator. Nothing happens if either the
                // validator or the hosted object is null.
                SafeValidate(_hosted, false);
            }
        }


        /// <summary>
        /// Object being hosted.  This object will be called to validate agains the validator.
        /// </summary>
        public T Hosted
        {
            get
            {
                return _hosted;
            }
            set
            {
                if (_hosted == value)
                    return;

                if (_hosted != null)
                    _hosted.ValidationEvent -= HostedValidationEvent;

                _hosted = value;

                if (_hosted != null)
                {
                    // Removing before adding means the handler is never attached twice to the same
                    // object.
                    _hosted.ValidationEvent -= HostedValidationEvent;
                    _hosted.ValidationEvent += HostedValidationEvent;
                }

                NotifyPropertyChanged("Hosted");

                if (_hosted != null)
                    SafeValidate(_hosted, false);
            }
        }

        #endregion

        #region Private
        /// <summary>
        /// Once a hosted object calls Validate we need to auto validate it.
        /// </summary>
        void HostedValidationEvent(object sender, EventArgs args)
        {
            // Re-entrancy guard: a validation event raised while one is being handled is ignored.
            if (_isValidating)
                return;

            try
            {
                _isValidating = true;
                //use a -null- check since the hosted info may need to be cleared
                var vh = sender as ValidationBase;
                // Events from the hosted object are scheduled on the validator rather than run at
                // once. A sender that is not a ValidationBase becomes null and is ignored.
                SafeValidate(vh, true);
            }
            finally
            {
                _isValidating = false;
            }
        }

        /// <summary>
        /// Internal helper for trying to validate
        /// </summary>
        /// <param name="async">true to request validation, false to do it right away.</param>
        public void SafeValidate(ValidationBase vb, bool async)
        {
            if (_validator == null || vb == null)
                return;

            if (async)
                _validator.ScheduleValidation(vb);
            else
                vb.ValidateAgainst(_validator);
        }
        #endregion

        #region Public
        /// <summary>
        /// Default constructor, does not set any validator or host.
        /// </summary>
        public ValidationHost() { }

        /// <summary>
        /// Convenience constructor for pre-filling properties.
        /// </summary>
        public ValidationHost(T hosted, IBindingAndEventActionValidator validator)
        {
            // Hosted is set first while no validator exists, so its own validation does nothing.
            // The Validator setter then validates the hosted object.
            Hosted = hosted;
            Validator = validator;

            SafeValidate(_hosted, false);//revalidate
        }

        /// <summary>
        /// This class demands a dispose method since it places event handlers on hosted objects.
        /// </summary>
        public void Dispose()
        {
            if (_hosted != null)
            {
                _hosted.ValidationEvent -= HostedValidationEvent;
                _hosted = default(T);
            }
            // Assigning through the setter raises the Validator change notification. Validation is
            // skipped because the hosted object is already cleared.
            Validator = null;
        }
        #endregion

        #region Fields
        IBindingAndEventActionValidator _validator;
        T _hosted;
        bool _isValidating;
        #endregion
    }
}
