namespace Jalvador.MotionPerfect
{
using System.Windows;
using System.Windows.Input;

public partial class JogAxesControl
{
	/// <summary>
	/// A jog button held down jogs its row's axis (Tag "Forward" or "Reverse") until released.
	/// </summary>
	private void JogButton_Down(object sender, MouseButtonEventArgs e)
	{
		FrameworkElement button = sender as FrameworkElement;
		JogAxisInfo jai = button != null ? button.DataContext as JogAxisInfo : null;
		if (jai == null) { return; }
		button.CaptureMouse();
		_tool.JogAxis(jai, true, (string)button.Tag == "Forward");
	}

	private void JogButton_Up(object sender, MouseEventArgs e)
	{
		FrameworkElement button = sender as FrameworkElement;
		JogAxisInfo jai = button != null ? button.DataContext as JogAxisInfo : null;
		if (jai == null) { return; }
		// The stop is queued after the start, which decides on its own whether a jog runs.
		button.ReleaseMouseCapture();
		_tool.JogAxis(jai, false, (string)button.Tag == "Forward");
	}
}
}
