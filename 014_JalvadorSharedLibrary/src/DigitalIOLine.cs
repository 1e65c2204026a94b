/*
 * Wraps one controller IO line for display in a bank, taking its number from the IO line and its
 * direction from the owning bank. State holds the last value read or set and raises a change
 * notification only when the value differs.
 */
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>One digital line shown in a DigitalIO bank: the controller's line and its last read state.</summary>
    public class DigitalIOLine : NotifyPropertyChangedBase
    {
        public DigitalIOLine(DigitalIOBank bank, IIOLine ioLine)
        {
            Bank = bank;
            IOLine = ioLine;
        }

        public DigitalIOBank Bank { get; private set; }
        public IIOLine IOLine { get; private set; }

        public int Index
        {
            get { return IOLine.Index; }
        }

        public bool IsOutput
        {
            // A line listed in both an input and an output bank has two DigitalIOLine objects, and
            // only the output one reports IsOutput.
            get { return !Bank.IsInput; }
        }

        bool _state;
        public bool State
        {
            get { return _state; }
            set
            {
                // The check keeps a repeated poll from raising change events when the value has
                // not changed.
                if (_state != value)
                {
                    _state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }
    }
}
