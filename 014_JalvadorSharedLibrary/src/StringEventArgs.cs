using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>Event data made of one string.</summary>
    public class StringEventArgs : EventArgs
    {
        public StringEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
