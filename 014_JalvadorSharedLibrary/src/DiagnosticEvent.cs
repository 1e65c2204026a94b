/*
 * Record pairing a GUID identifier with description text; both are set by the constructor and
 * read-only from outside.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public class DiagnosticEvent
    {
        public Guid EventID { get; private set; }

        public string Description { get; private set; }

        public DiagnosticEvent(Guid eventID, string description)
        {
            EventID = eventID;
            Description = description;
        }
    }
}
