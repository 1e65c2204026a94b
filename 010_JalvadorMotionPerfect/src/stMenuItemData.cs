/*
 * Plain data holder for one menu item: header, tooltip, image path, and the command with its
 * parameter.
 */
using System.Windows.Input;

namespace Jalvador.MotionPerfect
{
    public class stMenuItemData
    {
        public string Header { get; set; }
        public string ToolTip { get; set; }
        public string ImageUri { get; set; }
        public object CommandParameter { get; set; }
        public ICommand Command { get; set; }
    }
}
