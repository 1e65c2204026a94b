namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// Operating mode of a trace. The trace menu names Normal, Frozen, Hidden and Disabled; the code
    /// that applies a state (TraceInfo.State) tests Freeze, Off and Automatic, so Frozen is Freeze
    /// and Hidden and Disabled are Off: the trace is not shown and not captured.
    /// </summary>
    public enum TraceState
    {
        /// <summary>Shown and captured at its own range.</summary>
        Normal,
        /// <summary>Shown, keeps its samples while the others are captured.</summary>
        Freeze,
        /// <summary>Not shown and not captured.</summary>
        Off,
        /// <summary>Shown and captured, the range follows the samples.</summary>
        Automatic,

        Frozen = Freeze,
        Hidden = Off,
        Disabled = Off,
    }
}
