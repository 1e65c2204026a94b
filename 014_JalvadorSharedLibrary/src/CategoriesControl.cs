using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Picks one of the categories of its data context: the list comes from "Categories", the
    /// choice goes to "SelectedCategory", and CategoryChanged tells of a new choice.
    /// </summary>
    public class CategoriesControl : ComboBox
    {
        public event EventHandler CategoryChanged;

        public CategoriesControl()
        {
            DisplayMemberPath = "Name";
            SetBinding(ItemsSourceProperty, new Binding("Categories"));
            SetBinding(SelectedItemProperty, new Binding("SelectedCategory") { Mode = BindingMode.TwoWay });
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var handler = CategoryChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
