using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Combo box whose list starts with an element standing for "no value" (NullElementContent): choosing it
    /// sets SelectedItem to null.
    /// </summary>
    public class ComboBoxWithNullElement : ComboBox
    {
        public static readonly DependencyProperty NullElementContentProperty =
            DependencyProperty.Register("NullElementContent", typeof(object), typeof(ComboBoxWithNullElement), new PropertyMetadata("(none)"));

        public object NullElementContent
        {
            get { return GetValue(NullElementContentProperty); }
            set { SetValue(NullElementContentProperty, value); }
        }

        readonly ComboBoxItem _nullItem = new ComboBoxItem();
        bool _wrapping;

        public ComboBoxWithNullElement()
        {
            _nullItem.SetBinding(ContentControl.ContentProperty, new Binding("NullElementContent") { Source = this });
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!_wrapping && newValue != null && !(newValue is CompositeCollection))
            {
                _wrapping = true;
                var items = new CompositeCollection { _nullItem, new CollectionContainer { Collection = newValue } };
                ItemsSource = items;
                _wrapping = false;
                return;
            }
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (ReferenceEquals(SelectedItem, _nullItem))
            {
                SelectedItem = null;
                return;
            }
            base.OnSelectionChanged(e);
        }
    }
}
