/*
 * Four log message kinds; none is numbered, so Message is zero and the default.
 */
namespace Jalvador.SharedLibrary
{
    public enum LogMessageType
    {
        Message,
        Error,
        Warning,
        RawMessage
    }
}
