/*
 * Immutable event data naming the controller whose connection changed, together with its new and
 * old connection states, all fixed by the constructor.
 */
using System;
namespace Jalvador.SharedLibrary
{
	public class ConnectionStateChangeArgs : EventArgs
    {
		public ConnectionStateChangeArgs( IController c, ConnectionState newState, ConnectionState oldState )
        {
            Controller  = c;
            NewState    = newState;
            OldState    = oldState;
        }
        public IController Controller { get; private set; }

        public ConnectionState NewState { get; private set; }

        public ConnectionState OldState { get; private set; }
    }
}
