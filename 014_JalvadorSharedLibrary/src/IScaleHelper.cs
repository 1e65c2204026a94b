/*
 * Gives the next higher or lower value and exposes a minimum and a maximum.
 */
namespace Jalvador.SharedLibrary
{
    public interface IScaleHelper
    {
        double Min { get; }
        double Max { get; }
        double Increase(double oldValue);
        double Decrease(double oldValue);
    }
}
