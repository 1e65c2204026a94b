// Stand-in for the SharpDevelop widgets library: the IDE's About box names this assembly by
// typeof(ColorPicker).Assembly; no caller uses a member of ColorPicker.
namespace ICSharpCode.SharpDevelop.Widgets
{
    /// <summary>A colour picker control; named only by typeof in the About box.</summary>
    public class ColorPicker : System.Windows.Controls.UserControl
    {
    }
}
