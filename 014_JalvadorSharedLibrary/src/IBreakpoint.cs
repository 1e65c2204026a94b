using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>A breakpoint set on a line of a program.</summary>
    public interface IBreakpoint : INotifyPropertyChanged
    {
        int BkpLine { get; }
    }
}
