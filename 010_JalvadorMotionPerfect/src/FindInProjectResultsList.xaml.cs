using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// List of find-in-project results (IFindReplaceResult): document, location and the matching
    /// line. Double click or Return selects the match in its document.
    /// </summary>
    public partial class FindInProjectResultsList : ListBox
    {
        public FindInProjectResultsList()
        {
            InitializeComponent();
        }

        private void SelectCurrent()
        {
            IFindReplaceResult result = SelectedItem as IFindReplaceResult;
            if (result != null)
                result.Select();
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectCurrent();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SelectCurrent();
                e.Handled = true;
            }
        }
    }
}
