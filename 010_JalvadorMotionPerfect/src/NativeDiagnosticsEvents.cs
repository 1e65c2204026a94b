/*
 * Registers this application's diagnostic events with the shared registry. RegisterAll adds the
 * comms transmit/receive event, which is keyed by a fixed GUID and paired with a localised name.
 */
using System;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    internal static class NativeDiagnosticsEvents
    {
        public static void RegisterAll()
        {
            DiagnosticEventsRegistry reg = Singleton<DiagnosticEventsRegistry>.Instance;

            reg.RegisterEvent(new DiagnosticEvent(IDDiagCommsTransmitReceive, LocalResources.StringTable.StrDiagCommsTransmitReceive));
        }

        #region SharedLibrary Basic Diagnostic Events
        public static readonly Guid IDDiagCommsTransmitReceive = new Guid("{FFECFCBA-53B9-4E8C-A1E1-640178915551}");
        #endregion
    }
}
