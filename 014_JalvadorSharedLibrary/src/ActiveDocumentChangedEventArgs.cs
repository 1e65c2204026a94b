/*
 * Event data holding an old and a new document container, both set by the constructor and
 * read-only from outside.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public class ActiveDocumentChangedEventArgs : EventArgs
    {
        public IDocumentContainer Old { get; private set; }

        public IDocumentContainer New { get; private set; }

        public ActiveDocumentChangedEventArgs(IDocumentContainer old, IDocumentContainer @new)
        {
            Old = old;
            New = @new;
        }
    }
}
