/*
 * An exception type with only a parameterless constructor and no message.
 */
namespace Jalvador.MotionPerfect
{
    using System;

    public class ControllerException : Exception
    {
        public ControllerException()
        {
        }
    }
}
