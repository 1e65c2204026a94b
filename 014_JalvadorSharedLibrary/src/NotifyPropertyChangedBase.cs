using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base class for bindable properties. Without a name, the calling member's name is raised.
    /// </summary>
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName] String propertyName = null)
        {
            // Copy the handler first so an unsubscribe between the null check and the call cannot fail.
            PropertyChangedEventHandler p = this.PropertyChanged;
            if (p != null)
                p(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
