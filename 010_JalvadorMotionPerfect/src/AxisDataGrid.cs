/*
 * Makes Return (without Control) leave the grid on the row and column that was being edited: the
 * cell is found before the base DataGrid handles the key, and afterwards it is made the selected
 * item and the current cell again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;


namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// A DataGrid with revised Key handling for Tab and Return and data content selection
    /// </summary>
    public class AxisDataGrid : DataGrid
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            DataGridCell dataGridCell = e.OriginalSource as DataGridCell;

            if (dataGridCell == null)
            {
                // While a cell is being edited the key comes from the editing TextBox, so its
                // owning cell is found up the visual tree.
                TextBox textBox = e.OriginalSource as TextBox;
                if (textBox != null)
                    dataGridCell = textBox.FindVisualParent<DataGridCell>();
            }

            base.OnKeyDown(e);
            //#MPBUG058 fix...
            if (e.Key == Key.Return && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) == 0)
            {
                if (dataGridCell != null)
                {
                    object item = dataGridCell.DataContext;
                    SelectedItem = item;
                    CurrentCell = new DataGridCellInfo(item, dataGridCell.Column);
                }
            }
        }
    }
}
