using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The system print dialog, shown over an owner window.
    /// </summary>
    public class PrintDialog
    {
        readonly System.Windows.Controls.PrintDialog _dialog = new System.Windows.Controls.PrintDialog();

        public System.Printing.PrintQueue PrintQueue
        {
            get { return _dialog.PrintQueue; }
            set { _dialog.PrintQueue = value; }
        }

        public System.Printing.PrintTicket PrintTicket
        {
            get { return _dialog.PrintTicket; }
            set { _dialog.PrintTicket = value; }
        }

        /// <summary>
        /// The owner is activated again when the modal dialog closes.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            bool? result = _dialog.ShowDialog();
            if (owner != null) owner.Activate();
            return result;
        }

        public void PrintDocument(System.Windows.Documents.DocumentPaginator paginator, string description)
        {
            _dialog.PrintDocument(paginator, description);
        }
    }
}
