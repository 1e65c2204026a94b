/*
 * A named configuration parameter with a modifier, comment and value. It raises property-changing
 * and property-changed notifications, and a passed validator decides whether it is complete.
 */
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface IMCConfigParameter : INotifyPropertyChanged, INotifyPropertyChanging
    {
        string Name { get;  }
        IMCConfigModifier Modifier { get; set; }
        string Comment { get; set; }
        string Value { get; set; }
        bool IsComplete(IMCConfigParameterValidator validator);
        IMCConfigParameter Clone();
    }
}
