/*
 * Receives a notification through OnSettingsReloaded.
 */
namespace Jalvador.SharedLibrary
{
    public interface ISettingsEvents
    {
        void OnSettingsReloaded();
    }
}
