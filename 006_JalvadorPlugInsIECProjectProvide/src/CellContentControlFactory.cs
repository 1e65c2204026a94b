/*
 * Two shared ICellContentControlFactoryBase implementations, each obtained as a Singleton. One
 * drives an EditableCell and hooks its IsEditingChanged event to the owning CellContentControl.
 * The other drives a ComboBox, where an open drop-down counts as editing and no event is hooked to
 * the cell.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;


namespace Jalvador.PlugIns.IECProjectProvider
{
	public class EditableCellContentControlFactory : Singleton<EditableCellContentControlFactory>, ICellContentControlFactoryBase
	{
		public object CreateEditingElement (Style editingElementStyle, CellContentControl control)
		{
			EditableCell cell = new EditableCell();
			cell.Style = editingElementStyle;
			cell.IsEditingChanged += control.OnEditingElementEndEditing;
			return cell;
		}

		public void BeginEdit (object editingElement)
		{
			var cell = editingElement as EditableCell;
			if (cell != null)
			{
				// Editing starts on Loaded because BeginEdit runs as soon as the cell becomes
				// Content, possibly before it is loaded. The handler stays subscribed, so every
				// later Loaded calls BeginEdit again.
				cell.Loaded += delegate(object o, RoutedEventArgs e)
				{
					cell.BeginEdit();
				};
			}
		}

		public void EndEdit (object editingElement, bool commit)
		{
			var cell = editingElement as EditableCell;
			// A cell that has already left editing is not ended a second time, so commit is
			// ignored then.
			if (cell != null && cell.IsEditing)
			{
				cell.EndEdit (commit);
			}
		}

		
		public bool IsEditing (object editingElement)
		{
			var cell = editingElement as EditableCell;
			return (cell != null && cell.IsEditing);
		}
		
	}

	public class ComboBoxCellEditingContentControlFactory : Singleton<ComboBoxCellEditingContentControlFactory>, ICellContentControlFactoryBase
	{
		public object CreateEditingElement (Style editingElementStyle, CellContentControl control)
		{
			return new ComboBox(){ Style = editingElementStyle };
		}
		public void BeginEdit (object editingElement)
		{
			ComboBox comboBox = editingElement as ComboBox;
			if (comboBox != null)
			{
				comboBox.IsDropDownOpen = true;			
			}
		}

		public void EndEdit (object editingElement, bool commit)
		{
			ComboBox comboBox = editingElement as ComboBox;
			if (comboBox != null)
			{
				// Only the drop-down is closed; commit is not used, and the combo box keeps
				// whatever is selected.
				comboBox.IsDropDownOpen = false;
			}
		}

		public bool IsEditing (object editingElement)
		{
			ComboBox comboBox = editingElement as ComboBox;
			// An open drop-down is the only sign of editing this factory checks.
			return (comboBox != null && comboBox.IsDropDownOpen);
		}
	}
}
