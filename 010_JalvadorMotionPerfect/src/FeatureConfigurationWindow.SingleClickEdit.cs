using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class FeatureConfigurationWindow
    {
        /// <summary>
        /// A left press inside a feature row that did not come from a cell: the cell under it is
        /// focused and its row selected, so one click is enough to start editing.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = (e.OriginalSource as System.Windows.DependencyObject).TryFindParent<DataGridCell>();
            if (cell == null || cell.IsEditing || cell.IsReadOnly)
                return;
            if (!cell.IsFocused)
                cell.Focus();
            DataGridRow row = cell.TryFindParent<DataGridRow>();
            if (row != null && !row.IsSelected)
                row.IsSelected = true;
        }
    }
}
