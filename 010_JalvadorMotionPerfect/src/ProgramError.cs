/*
 * Holds one program error (line, text and code) as bindable data. Each setter stores a new value
 * and raises a change notification named after the property, but only when the value differs, so
 * bound views refresh without redundant events.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class ProgramError : NotifyPropertyChangedBase
    {
        /// <summary>
        /// The constructor assigns the backing fields directly, so no change notifications fire
        /// during construction.
        /// </summary>
        public ProgramError(int line, string errorText, int errorCode)
        {
            _line = line;
            _errorText = errorText;
            _errorCode = errorCode;
        }
        
        private int _line;
        public int Line
        {
            get { return _line; }
            set
            {
                if (value != _line)
                {
                    _line = value;
                    NotifyPropertyChanged("Line");
                }
            }
        }

        private string _errorText;
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                // String inequality compares by value, so assigning an equal string raises
                // nothing.
                if (value != _errorText)
                {
                    _errorText = value;
                    NotifyPropertyChanged("ErrorText");
                }
            }
        }

        private int _errorCode;
        public int ErrorCode
        {
            get { return _errorCode; }
            set 
            {
                if (value != _errorCode)
                {
                    _errorCode = value;
                    NotifyPropertyChanged("ErrorCode");
                }
            }
        }

    }
}
