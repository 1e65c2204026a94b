namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Axis types (ATYPE values) the IDE tests for. An axis with no drive hardware is type 0, the
    /// type every Axis starts with.
    /// </summary>
    public static class HardwareType
    {
        public const int VIRTUAL = 0;
    }
}
