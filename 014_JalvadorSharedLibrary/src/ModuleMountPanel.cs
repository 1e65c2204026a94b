using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>The panel the controller's module views are mounted on, side by side; its resources are keyed on this type.</summary>
    public class ModuleMountPanel : StackPanel
    {
        public ModuleMountPanel()
        {
            Orientation = Orientation.Horizontal;
        }
    }
}
