/*
 * A draggable toolbox entry with name, icon, comment, selection and enabled state. Setting Filter
 * lets MatchesFilter report whether it matches.
 */
using System.ComponentModel;
using System.Windows.Media;
using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IToolBoxComponent : IDragDropSource, INotifyPropertyChanged
    {
        string Name { get; }
        ImageSource Icon { get; }
        bool IsSelected { get; set; }
        bool IsEnabled { get; }
        string Comment { get; }

        IFindReplaceTextParams Filter { get; set; }
        bool MatchesFilter { get;}
    }
}
