/*
 * A settings page placed by tree path that can save, reload or reset its values.
 */
namespace Jalvador.SharedLibrary
{
    public interface ISettingsPage
    {
        string TreePath { get; }

        void SaveValues();
        void ReloadValues();
        void ResetValues();
    }
}
