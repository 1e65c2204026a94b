using System.Windows.Controls;
using Jalvador.SharedLibrary;


namespace Jalvador.MotionPerfect
{
    // An object with one property that is used to allow bindings to return the grid's ScrollViewer
    public class AxisParametersHelper : NotifyPropertyChangedBase
    {
        public ScrollViewer ScrollViewer 
        {
            get => _scrollViewer;
            set
            {
                // The notification lets bindings pick up the ScrollViewer once it is assigned
                // after load.
                _scrollViewer = value;
                this.NotifyPropertyChanged( "ScrollViewer");
            }
        }

        ScrollViewer _scrollViewer;
    }
}
