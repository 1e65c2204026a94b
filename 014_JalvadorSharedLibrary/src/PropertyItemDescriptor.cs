/*
 * Serves one property row for several selected objects, pairing object i with descriptor i. It
 * subscribes to each pair's value-change notification at construction and raises a Value change
 * whenever any of them changes. The row must be disposed to drop those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A property row of the property grid. Value shows the common value of all the selected objects
    /// (null when they differ) and sets it on all of them; a change made elsewhere raises Value again.
    /// </summary>
    public class PropertyItemDescriptor : MemberItemDescriptor, IPropertyItemDescriptor
    {
        private readonly PropertyDescriptor[] _descriptors;

        public PropertyItemDescriptor(object[] objects, PropertyDescriptor[] descriptors)
            : base(objects, descriptors)
        {
            _descriptors = descriptors;
            // The loop stops at the shorter of the two arrays, and Dispose walks the same pairs to
            // unsubscribe.
            for (int i = 0; i < objects.Length && i < descriptors.Length; i++)
                descriptors[i].AddValueChanged(objects[i], PropertyChangedHandler);
        }

        public IEnumerable<PropertyDescriptor> PropertyDescriptors { get { return _descriptors; } }

        public override Type Type
        {
            get { return _descriptors[0].PropertyType; }
        }

        public bool IsReadOnly
        {
            // True as soon as any one descriptor is read-only, so the row is editable only when
            // all of them are writable.
            get
            {
                foreach (var d in _descriptors)
                    if (d.IsReadOnly)
                        return true;
                return false;
            }
        }

        public virtual object Value
        {
            get
            {
                // Example: values 3, 3, 4 give null, and 3, 3, 3 give 3. A shared null also gives
                // null, so null alone does not tell agreement from difference.
                object value = _descriptors[0].GetValue(Objects[0]);
                for (int i = 1; i < Objects.Length; i++)
                    if (!Equals(value, _descriptors[i].GetValue(Objects[i])))
                        return null;
                return value;
            }
            set
            {
                for (int i = 0; i < Objects.Length; i++)
                    _descriptors[i].SetValue(Objects[i], value);
                NotifyPropertyChanged("Value");
            }
        }

        protected void PropertyChangedHandler(object sender, EventArgs e)
        {
            NotifyPropertyChanged("Value");
        }

        public override void Dispose()
        {
            for (int i = 0; i < Objects.Length && i < _descriptors.Length; i++)
                _descriptors[i].RemoveValueChanged(Objects[i], PropertyChangedHandler);
            base.Dispose();
        }
    }
}
