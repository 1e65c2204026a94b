/*
 * Code-behind for an editor resource dictionary. It commits the enclosing DataGrid's edit when a
 * combo box selection is made while its drop-down is open.
 */
#region

using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

#endregion

namespace Jalvador.SharedLibrary
{
	public partial class MC_CONFIGEditorResourceDictionary
	{
		public MC_CONFIGEditorResourceDictionary()
		{
			InitializeComponent();
		}

		private void DataGridComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var combo = sender as ComboBox;
			var dataGrid = combo.FindVisualParent<DataGrid>();
			if (combo != null && combo.IsDropDownOpen && dataGrid != null)
			{
				// The commit is queued on the combo box's dispatcher instead of running inside the
				// selection change handler.
				combo.Dispatcher.BeginInvoke(new Func<bool>(dataGrid.CommitEdit));
			}
		}
	}
}
