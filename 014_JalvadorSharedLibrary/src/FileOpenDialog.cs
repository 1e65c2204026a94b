/*
 * Wraps a Windows Forms OpenFileDialog in the generic FileDialog base together with keyFolder, and
 * adds the open-only options, which read and write the wrapped dialog held in _dialog and keep no
 * state of their own.
 */
using System.Windows.Forms;

namespace Jalvador.SharedLibrary
{
    public class FileOpenDialog : FileDialog<OpenFileDialog>
    {
        public FileOpenDialog(string keyFolder) : base(new OpenFileDialog(), keyFolder)
        {
        }

        public bool Multiselect
        {
            get { return _dialog.Multiselect; }
            set { _dialog.Multiselect = value; }
        }

        public bool ShowReadOnly
        {
            get { return _dialog.ShowReadOnly; }
            set { _dialog.ShowReadOnly = value; }
        }

        public bool ReadOnlyChecked
        {
            get { return _dialog.ReadOnlyChecked; }
            set { _dialog.ReadOnlyChecked = value; }
        }
    }
}
