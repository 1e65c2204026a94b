/*
 * Represents one property grid member across one or more selected objects, taking its name,
 * display name, description and category from the first entry in the descriptors array. In this
 * base the templates and Type return null and Dispose does nothing; derived classes override these
 * virtual members.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// One row of the property grid: a member shared by one or more selected objects, described by the
    /// first object's descriptor.
    /// </summary>
    public class MemberItemDescriptor : NotifyPropertyChangedBase, IMemberItemDescriptor, IDisposable
    {
        private readonly object[] _objects;
        private readonly MemberDescriptor[] _descriptors;

        public MemberItemDescriptor(object[] objects, MemberDescriptor[] descriptors)
        {
            _objects = objects;
            _descriptors = descriptors;
        }

        public object[] Objects { get { return _objects; } }

        public bool HasSingleInstance
        {
            // This is true only for exactly one object; a null array or several objects give
            // false.
            get { return _objects != null && _objects.Length == 1; }
        }

        public virtual string Name
        {
            // This needs a non-empty descriptors array, because reading index 0 of an empty one
            // throws.
            get { return _descriptors[0].Name; }
        }

        public virtual object DisplayName
        {
            get { return _descriptors[0].DisplayName; }
        }

        public virtual DataTemplate DisplayNameTemplate
        {
            get { return null; }
        }

        public virtual object Description
        {
            get { return _descriptors[0].Description; }
        }

        public virtual string Category
        {
            get { return _descriptors[0].Category; }
        }

        public virtual DataTemplate EditorTemplate
        {
            get { return null; }
        }

        public virtual Type Type
        {
            get { return null; }
        }

        public virtual void Dispose()
        {
        }
    }
}
