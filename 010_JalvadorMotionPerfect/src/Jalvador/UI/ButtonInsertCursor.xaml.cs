using System.Windows;
using System.Windows.Controls;

namespace Jalvador.UI
{
    /// <summary>
    /// Interaction logic for ButtonInsertCursor.xaml
    /// </summary>
    public partial class ButtonInsertCursor : UserControl
    {
        /// <summary>
        /// Layout is defined in the XAML: an image above a line whose length DragAdorner sets.
        /// </summary>
        public ButtonInsertCursor()
        {
            InitializeComponent();
        }
    }
}
