using System.ComponentModel;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// Method for handling a property change.
    /// </summary>
    public delegate void PropertyChangedHandler(object sender, PropertyDescriptor propertyInfo, object oldValue, object newValue);
}
