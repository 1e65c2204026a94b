/*
 * Extends property notification with a static event: after the instance event, the same property
 * name is raised again on PropertyChangedStatic with the changed object as sender, so one
 * subscriber hears changes from every instance using this override.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public class NotifyPropertyChangedBaseEx : NotifyPropertyChangedBase
    {
        #region Static events

        public static event PropertyChangedEventHandler PropertyChangedStatic;
        
        #endregion

        #region Event handlers
        protected override void NotifyPropertyChanged(String propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
            PropertyChangedEventHandler handler = PropertyChangedStatic;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }
}
