using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Derive from this for remoting objects that must stay connected however long they sit idle.
    /// </summary>
    public class MarshalByRefObjectWithInfiniteLeasing : MarshalByRefObject
    {
        /// <summary>
        /// By returning null from InitializeLifetimeService() tells to CLR that this object should have infinite life time while the app is running.
        /// </summary>
        /// <returns>Null to grant infinite lease each time the object is de-serialized by CLR.</returns>
        public override Object InitializeLifetimeService()
        {
            // Return `null` to live infinitely.
            return null;
        }
    }
}
