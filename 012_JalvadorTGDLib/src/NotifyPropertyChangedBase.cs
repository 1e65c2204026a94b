/*
 * Gives subclasses one way to raise PropertyChanged for a named property, so bound views can
 * refresh.
 */
using System;
using System.ComponentModel;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// BASE CLASS FOR BINDABLE PROPERTIES
    /// </summary>
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            // Copying the handler first stops a subscriber removed after the null check from
            // causing a null invocation.
            PropertyChangedEventHandler p = this.PropertyChanged;
            if (p != null)
                p(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
