using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base of the pages of the settings tree: a page places itself with TreePath and overrides the
    /// value handling it has.
    /// </summary>
    public class PageSettingsBase : UserControl, ISettingsPage
    {
        public string TreePath { get; protected set; }

        public virtual void SaveValues()
        {
        }

        public virtual void ReloadValues()
        {
        }

        public virtual void ResetValues()
        {
        }
    }
}
