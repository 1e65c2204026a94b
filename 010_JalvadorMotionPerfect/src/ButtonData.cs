using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// One macro button of the terminal's macro toolbar: its caption, the command line it sends and
    /// whether it is shown. Kept in TerminalMacroButtons.def.
    /// </summary>
    public class ButtonData : NotifyPropertyChangedBase
    {
        private string _title;
        private string _command;
        private bool _isVisible;

        public ButtonData(string title, string command, bool isVisible)
        {
            _title = title;
            _command = command;
            _isVisible = isVisible;
        }

        public string Title
        {
            get { return _title; }
            set { if (_title != value) { _title = value; NotifyPropertyChanged("Title"); } }
        }

        public string Command
        {
            get { return _command; }
            set { if (_command != value) { _command = value; NotifyPropertyChanged("Command"); } }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { if (_isVisible != value) { _isVisible = value; NotifyPropertyChanged("IsVisible"); } }
        }
    }
}
