using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>One axis of the controller (implemented by the IDE's Axis).</summary>
    public interface IAxis : INotifyPropertyChanged
    {
        int Index { get; }
        int Slot { get; }
        string FriendlyName { get; set; }
        string FriendlyNameWithIndex { get; }
        string TypeName { get; }
        int Type { get; }
    }
}
