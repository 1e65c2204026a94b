/*
 * Picks a tree node's style from the descriptor of its project item, using one shared instance
 * reached through SingletonPerThread.
 */
using System.Windows.Controls;
using System.Windows;

namespace Jalvador.UI
{
    /// <summary>
    /// Selects style for the tree node
    /// </summary>
    public class TreeViewItemStyleSelector : StyleSelector
    {
        public static TreeViewItemStyleSelector Instance { get { return Jalvador.SharedLibrary.SingletonPerThread<TreeViewItemStyleSelector>.Instance; } }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            Jalvador.SharedLibrary.IProjectItem projItem = item as Jalvador.SharedLibrary.IProjectItem;
            if (projItem != null) return projItem.Descriptor.GetTreeViewStyle;

            // Any other item gets null, so the container keeps its default style.
            return null;
        }
    }
}
