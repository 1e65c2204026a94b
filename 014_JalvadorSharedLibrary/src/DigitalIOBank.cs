using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Eight consecutive digital lines of one direction, shown together; Index is the first line's
    /// number divided by eight.
    /// </summary>
    public class DigitalIOBank : NotifyPropertyChangedBase
    {
        public const int LinesPerBank = 8;

        public DigitalIOBank(int index, bool isInput, IOSPACE.Bank hwBank)
        {
            Index = index;
            IsInput = isInput;
            HwBank = hwBank;
            // Virtual banks stay hidden until the user shows them (DigitalIOControl.ToXml saves only the exceptions).
            _isVisible = !IsVirtual;
        }

        public int Index { get; private set; }
        public bool IsInput { get; private set; }
        public IOSPACE.Bank HwBank { get; private set; }

        public bool IsVirtual
        {
            get { return HwBank == null || HwBank.hardware == IOSPACE.Hardware.Virtual; }
        }

        public int FirstLine
        {
            get { return Index * LinesPerBank; }
        }

        readonly List<DigitalIOLine> _lines = new List<DigitalIOLine>();
        public IList<DigitalIOLine> Lines
        {
            get { return _lines; }
        }

        bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>Sets each line's state from a bit pattern whose bit 0 is the bank's first line.</summary>
        public void SetStates(long pattern)
        {
            foreach (var line in _lines)
                line.State = ((pattern >> (line.Index - FirstLine)) & 1) != 0;
        }
    }
}
