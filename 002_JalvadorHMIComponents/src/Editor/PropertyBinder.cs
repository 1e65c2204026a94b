/*
 * Keeps the last value it read and, on each change notification from the descriptor, reads again,
 * compares with that value and calls the handler only when the two differ. The constructor
 * subscribes only when the descriptor supports change events, so other descriptors never call
 * back. A getter that throws counts as null. Dispose unsubscribes and drops the component and
 * handler.
 */
using System;
using System.ComponentModel;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// Watches one property of a component through its descriptor and reports each change with the
    /// old and the new value. Dispose stops the watch.
    /// </summary>
    internal class PropertyBinder : IDisposable
    {
        object _component;
        PropertyDescriptor _descriptor;
        PropertyChangedHandler _handler;
        object _lastValue;

        public PropertyBinder(object component, PropertyDescriptor descriptor, PropertyChangedHandler handler)
        {
            if (component == null) throw new ArgumentNullException("component");
            if (descriptor == null) throw new ArgumentNullException("descriptor");
            _component = component;
            _descriptor = descriptor;
            _handler = handler;
            // The baseline is read before subscribing, so the first notification already has an
            // old value to compare against.
            _lastValue = ReadValue();
            if (_descriptor.SupportsChangeEvents)
                _descriptor.AddValueChanged(_component, OnValueChanged);
        }

        object ReadValue()
        {
            try
            {
                return _descriptor.GetValue(_component);
            }
            catch (Exception)
            {
                return null;
            }
        }

        void OnValueChanged(object sender, EventArgs e)
        {
            object oldValue = _lastValue;
            object newValue = ReadValue();
            _lastValue = newValue;
            // The stored value is updated even when nothing changed, and object.Equals treats two
            // nulls as equal.
            if (Equals(oldValue, newValue))
                return;
            if (_handler != null)
                _handler(_component, _descriptor, oldValue, newValue);
        }

        public void Dispose()
        {
            // After the first Dispose the component is null, so a second call skips the removal.
            if (_component != null && _descriptor.SupportsChangeEvents)
                _descriptor.RemoveValueChanged(_component, OnValueChanged);
            _component = null;
            _handler = null;
        }
    }
}
