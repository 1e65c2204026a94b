/*
 * Modal dialog that returns the text typed into its name box, closing with a true result when the
 * add button is clicked.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for NewPageWindow.xaml
    /// </summary>
    public partial class NewPageWindow : Window
    {
        public NewPageWindow()
        {
            InitializeComponent();
        }

        public string PageName
        {
            get
            {
                // Null before InitializeComponent has created the text box.
                if (__PageName == null)
                    return null;
                return __PageName.Text;
            }
        }

        private void __btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
