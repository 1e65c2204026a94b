/*
 * Event data carrying one boolean state, set by the constructor.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public class MPEStateEventArgs : EventArgs
    {
        public bool State { get; private set; }

        public MPEStateEventArgs(bool state)
        {
            State = state;
        }
    }
}
