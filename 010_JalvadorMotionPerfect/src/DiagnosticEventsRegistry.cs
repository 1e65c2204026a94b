using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// This class is intended for registering disgnostic events so that file "MotionPerfect/Resources/HelpTable.xml" will be
    /// regenerated and the help files enumerated in "MotionPerfect.chm" to be updated accordingly.
    /// </summary>
    public class DiagnosticEventsRegistry : Singleton<DiagnosticEventsRegistry>
    {
        private List<DiagnosticEvent> _events = new List<DiagnosticEvent>();

        /// <summary>
        /// Returns the live list, so events registered later appear in an enumeration that has
        /// already been obtained.
        /// </summary>
        public IEnumerable<DiagnosticEvent> Events
        {
            get { return _events; }
        }

        /// <summary>
        /// Event IDs must be unique: registering a null event or a duplicate ID throws, and the
        /// list is left unchanged.
        /// </summary>
        public void RegisterEvent(DiagnosticEvent diagnosticEvent)
        {
            if (diagnosticEvent == null)
                throw new ArgumentNullException("diagnosticEvent");

            // A linear scan over all events, so each registration costs time in proportion to the
            // number already held.
            if (_events.Any(c => c.EventID == diagnosticEvent.EventID))
                throw new ArgumentException(StringTable.StrEventWithSuchIDAlreadyRegistered, "diagnosticEvent");

            _events.Add(diagnosticEvent);
        }
    }
}
