namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Extended string class
    /// </summary>
    public static class CharExtensions
    {
        /// <summary>
        /// Is ascii char support by motion perfect
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public static bool IsASCII(this char character)
        {
            // Code 127 (DEL) and everything above it are rejected. Control characters below 32
            // still count as ASCII here.
            return character < 127;
        }
    }
}
