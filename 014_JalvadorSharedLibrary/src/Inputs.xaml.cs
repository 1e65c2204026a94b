/*
 * Code-behind for the analogue I/O view, wiring thumb, editor text box and slider events to the
 * AnalogueOutputLine in each sender's DataContext. Dragging or focusing the editor sets IsEdited,
 * so readings do not move the value. Ending a drag, losing focus or pressing Return commits
 * through SetFromEditValue, while Escape restores EditValue from RawValue. Senders whose
 * DataContext is not an output line are ignored, so input lines stay read-only.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Interaction logic for AnalogIO.xaml
	/// </summary>
	public partial class AnalogIO : UserControl
	{
		public AnalogIO()
		{
			this.InitializeComponent();
		}

		private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
		{
			var thumb = sender as Thumb;
			var line = thumb == null ? null : thumb.DataContext as AnalogueOutputLine;
			if (line == null)
				return;

			// Set before any drag movement, so readings arriving mid-drag do not overwrite the
			// dragged value.
			line.IsEdited = true;
		}

		private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			var thumb = sender as Thumb;
			var line = thumb == null ? null : thumb.DataContext as AnalogueOutputLine;
			if (line == null)
				return;

			// Editing ends before the commit; SetFromEditValue then queues a write only if
			// EditValue differs from RawValue.
			line.IsEdited = false;
			line.SetFromEditValue();
		}

		private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			var thumb = sender as Thumb;
			if (thumb == null)
				return;
			var g = thumb.FindVisualParent<Grid>();
			if (g == null)
				return;
			// The popup is looked up by name in the nearest Grid ancestor of the thumb.
			var p = g.FindName("popup") as Popup;

			if (p == null)
				return;

			var line = thumb == null ? null : thumb.DataContext as AnalogueOutputLine;
			if (line == null)
				return;

			//Hack! These two lines adjust the location of the popup to be correct
			//relative to the thumb when dragging from the editor. It seems that
			//the location of the popup remains at the location of the thumb when
			//the slider is used from the keyboard.
			p.Placement = PlacementMode.Absolute;
			p.Placement = PlacementMode.Center;
		}

		private void Editor_KeyDown(object sender, KeyEventArgs e)
		{
			var textbox = sender as TextBox;
			var line = textbox == null ? null : textbox.DataContext as AnalogueOutputLine;
			if (line == null)
				return;
			if (e.Key == Key.Escape || e.Key == Key.Return || e.Key == Key.Return)
			{
				// Escape discards the edit and Return commits it; either way focus then returns to
				// the enclosing slider.
				if( e.Key == Key.Escape )
					line.EditValue = line.RawValue;
				if ( e.Key == Key.Return || e.Key == Key.Return)
					line.SetFromEditValue();
				e.Handled = true;
				var slider = textbox.FindVisualParent<Slider>();
				// Moving focus away makes the editor lose keyboard focus, so its focus handler
				// also calls SetFromEditValue; after Escape, EditValue equals RawValue and that
				// call queues nothing.
				slider.Focus();
			}
		}

		private void Editor_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var textbox = sender as TextBox;
			var line = textbox == null ? null : textbox.DataContext as AnalogueOutputLine;
			if (line == null)
				return;

			// IsEdited follows the editor's keyboard focus, pausing updates from readings while
			// the user types.
			line.IsEdited = textbox.IsKeyboardFocused;
			if (!textbox.IsKeyboardFocused)
				line.SetFromEditValue();
		}

		private void Slider_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var slider = sender as Slider;
			var line = slider == null ? null : slider.DataContext as AnalogueOutputLine;
			if (line == null)
				return;

			// Commits when the slider loses focus, which also covers value changes made with the
			// keyboard.
			if (!slider.IsKeyboardFocused)
				line.SetFromEditValue();
		}

		private void Slider_KeyDown(object sender, KeyEventArgs e)
		{ 

			var slider = sender as Slider;
			if (slider == null)
				return;

			var line = slider == null ? null : slider.DataContext as AnalogueOutputLine;
			if (line == null)
				return;
			if (e.Key == Key.Return)
			{
				// Return moves into the template's "editor" text box with its text selected, ready
				// for typing.
				var tb = slider.Template.FindName("editor", slider) as TextBox;
				if (tb == null)
					return;
				tb.SelectAll();
				tb.Focus();
			}
			if (e.Key == Key.Escape)
			{
				var track = slider.Template.FindName("PART_Track", slider) as Track;
				if (track == null)
					return;
				// Escape acts only during a drag. EditValue is reset before the drag is cancelled,
				// so any later commit finds it equal to RawValue.
				if( track.Thumb.IsDragging)
				{
					line.EditValue = line.RawValue;
					track.Thumb.CancelDrag();
				}
			}
		}
	}
}
