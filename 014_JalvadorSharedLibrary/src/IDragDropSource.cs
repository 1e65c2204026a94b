using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>Something that can be dragged out of the element showing it (tool box items, variables...).</summary>
    public interface IDragDropSource
    {
        void DoDragDrop(DependencyObject source);
    }
}
