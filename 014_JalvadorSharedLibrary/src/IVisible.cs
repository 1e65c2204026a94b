/*
 * Exposes a settable visibility flag.
 */
namespace Jalvador.SharedLibrary
{
    public interface IVisible
    {
        bool IsVisible { get; set; }
    }
}
