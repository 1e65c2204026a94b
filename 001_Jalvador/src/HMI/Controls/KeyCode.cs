/*
 * Character constants for the soft-key control codes; the keyword table in KeyDisdpatcher maps
 * several keywords, such as {ENTER} and {LEFT}, onto them.
 */
namespace Jalvador.HMI.Controls
{
    internal class KeyCode
    {
        public const char Clear = '\u0002';
        public const char BackSpace = '\b';
        public const char Esc = '\u001B';
        public const char Enter = '\r';
        public const char CaretLeft = '\u0011';
        public const char CaretRight = '\u0012';
        public const char CaretUp = '\u0013';
        public const char CaretDown = '\u0014';
    }
}
