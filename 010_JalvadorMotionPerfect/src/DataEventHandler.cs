namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Handler for a block of character data
    /// </summary>
    public delegate void DataEventHandler(char[] buffer, int offset, int length);
}
