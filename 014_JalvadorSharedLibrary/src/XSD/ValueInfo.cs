/*
 * Declares two value contracts: one works with strings for the default, the range and a validity
 * test, and one gives typed min, max and default.
 */
using Jalvador.SharedLibrary.XSD;
namespace Jalvador.SharedLibrary.XSD
{
    public interface valueInfo_i
    {
        string defaultAsString { get; }
        string rangeAsString { get; }
        bool IsValidValue( string value );
    }
    
    public interface valueRange_i<T>
    {
        T min { get; }
        T max { get; }
        /// <summary>
        /// The @ prefix lets the keyword default serve as a member name.
        /// </summary>
        T @default { get; }
    }
}
