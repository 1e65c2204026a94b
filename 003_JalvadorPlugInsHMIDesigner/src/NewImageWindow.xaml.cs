/*
 * Dialog that asks for a name: the Add button closes it with DialogResult true, and ImageName then
 * returns the text of the __ImageName box, or null if that element has not been created.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for NewImageWindow.xaml
    /// </summary>
    public partial class NewImageWindow : Window
    {
        public NewImageWindow()
        {
            InitializeComponent();
        }

        public string ImageName
        {
            get
            {
                if (__ImageName == null)
                {
                    return null;
                }
                return(__ImageName.Text);
            }
        }

        private void __btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
