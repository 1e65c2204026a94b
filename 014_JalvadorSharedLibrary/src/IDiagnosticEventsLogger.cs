using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>Queues diagnostic events for logging; an event whose ID is not enabled is dropped.</summary>
    public interface IDiagnosticEventsLogger
    {
        void AsyncAddEvent(Guid eventID, String message);
        void AsyncAddEvent(Guid eventID, MessageGeneratorDelegate messageGenerator);
    }
}
