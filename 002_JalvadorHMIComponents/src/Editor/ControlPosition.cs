using System.Drawing;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// A host and the bounds it is to take, as handed to EditorSelection.ApplyPositionChange.
    /// </summary>
    internal class ControlPosition
    {
        public ControlHost Control;
        public Rectangle NewPos;

        public ControlPosition(ControlHost control, Rectangle newPos)
        {
            Control = control;
            NewPos = newPos;
        }
    }
}
