/*
 * Implements an in-place editor for a System.Drawing.Point. A TextBox is bound through a converter
 * to the control's own Value, and IsInEditMode switches editing on and off. Entering edit mode
 * snapshots Value. Enter, Tab, loss of keyboard focus, or Escape with ApplyOnEscape set end
 * editing by pushing the text to Value; Escape otherwise writes the snapshot back as text first.
 * Each time the text changes or the box is shown, a VerifyValue handler, if any, judges Value,
 * sets HasValue and shows its error text in a tooltip under the box.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Point = System.Drawing.Point;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Interaction logic for InPlacePointEditorControl.xaml
	/// </summary>
	public partial class InPlacePointEditorControl : UserControl
	{
		#region Fields

		#region Dependency Properties

		public static readonly DependencyProperty HasValueProperty = DependencyProperty.Register("HasValue", typeof(bool), typeof(InPlacePointEditorControl));
		/// <summary>
		/// Defaults to (0, 0) and binds two-way by default, so a binding on Value receives what the
		/// user commits.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(Point), typeof(InPlacePointEditorControl), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public static readonly DependencyProperty InvalidValueTextProperty = DependencyProperty.Register("InvalidValueText", typeof(string), typeof(InPlacePointEditorControl));
		/// <summary>
		/// Turning edit mode on runs IsInEditModeChanged, which records the value that Escape
		/// returns to.
		/// </summary>
		public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(InPlacePointEditorControl), new PropertyMetadata(false, IsInEditModeChanged));
		public static readonly DependencyProperty UpdateSourceTriggerProperty = DependencyProperty.Register("UpdateSourceTrigger", typeof(UpdateSourceTrigger), typeof(InPlacePointEditorControl), new PropertyMetadata(UpdateSourceTrigger.Default, UpdateSourceTriggerChanged));
		public static readonly DependencyProperty EditorBorderThicknessProperty = DependencyProperty.Register("EditorBorderThickness", typeof(Thickness), typeof(InPlacePointEditorControl), new PropertyMetadata(default(Thickness)));

		#endregion	//	Dependency Properties

		/// <summary>
		/// Last error text shown; each check compares against it so the tooltip is replaced only
		/// when the message changes.
		/// </summary>
		private string _lastValueErrorMessage;
		/// <summary>
		/// Stays null until edit mode is first entered; until then Escape has nothing to revert to
		/// and only ends editing.
		/// </summary>
		private Point? _originalValue = null;

		#endregion	//	Fields

		#region Constructor

		public InPlacePointEditorControl()
		{
			InitializeComponent();

			// The binding's source is the control itself, so the text box edits Value. The trigger
			// read here is whatever UpdateSourceTrigger holds during construction; later changes
			// go through UpdateSourceTriggerChanged.
			Binding valueBinding = new Binding("Value");
			valueBinding.UpdateSourceTrigger = UpdateSourceTrigger;
			// Exceptions while pushing text to Value mark the binding as in error, which
			// EndEditMode reads from HasError.
			valueBinding.ValidatesOnExceptions = true;
			valueBinding.NotifyOnValidationError = true;
			//	Custom converter to convert Point!
			valueBinding.Converter = new PointToStringConverter();
			valueBinding.Source = this;
			Editor.SetBinding(TextBox.TextProperty, valueBinding);
		}

		#endregion	//	Constructor

		#region Properties

		public bool HasValue
		{
			get { return (bool)GetValue(InPlacePointEditorControl.HasValueProperty); }
			set { SetValue(InPlacePointEditorControl.HasValueProperty, value); }
		}

		public Point Value
		{
			get { return (Point)GetValue(InPlacePointEditorControl.ValueProperty); }
			set { SetValue(InPlacePointEditorControl.ValueProperty, value); }
		}

		public string InvalidValueText
		{
			get { return (string)GetValue(InPlacePointEditorControl.InvalidValueTextProperty); }
			set { SetValue(InPlacePointEditorControl.InvalidValueTextProperty, value); }
		}

		public bool IsInEditMode
		{
			get { return (bool)GetValue(InPlacePointEditorControl.IsInEditModeProperty); }
			set { SetValue(InPlacePointEditorControl.IsInEditModeProperty, value); }
		}

		public UpdateSourceTrigger UpdateSourceTrigger
		{
			get { return (UpdateSourceTrigger)GetValue(InPlacePointEditorControl.UpdateSourceTriggerProperty); }
			set { SetValue(InPlacePointEditorControl.UpdateSourceTriggerProperty, value); }
		}

		public Thickness EditorBorderThickness
		{
			get { return (Thickness)GetValue(InPlacePointEditorControl.EditorBorderThicknessProperty); }
			set { SetValue(InPlacePointEditorControl.EditorBorderThicknessProperty, value); }
		}

		public TextBox Editor
		{
			get { return __Editor; }
		}

		/// <summary>
		/// When true, Escape commits like Enter instead of restoring the value held on entering
		/// edit mode.
		/// </summary>
		public bool ApplyOnEscape { get; set; }

		#endregion	//	Properties

		#region Event handlers

		private void Editable_Click(object sender, RoutedEventArgs e)
		{
			IsInEditMode = true;
		}

		/// <summary>
		/// Leaves edit mode, forces the text into Value even if nothing was edited, and closes and
		/// removes any error tooltip.
		/// </summary>
		private void EndEditMode()
		{
			IsInEditMode = false;

			BindingExpression expr = Editor.GetBindingExpression(TextBox.TextProperty);
			expr.UpdateSource(); // We need to update the source anyway in case the user hadn't modified the value.
			bool hasError = expr.HasError;
			// A failed update clears HasValue; on success HasValue stays as InvokeVerifyValue last
			// set it.
			if (hasError)
			{
				HasValue = false;
			}
			ToolTip toolTip = Editor.ToolTip as ToolTip;
			if (toolTip != null)
			{
				toolTip.IsOpen = false;
			}
			Editor.ToolTip = null;
		}

		private void Editable_TextBox_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			EndEditMode();
		}

		private void Editable_TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Use Enter/Tab to commit any text in the box to the source (and exit edit mode)
			if (e.Key == System.Windows.Input.Key.Return || (ApplyOnEscape && e.Key == System.Windows.Input.Key.Escape) || e.Key == System.Windows.Input.Key.Tab)
			{
				EndEditMode();
			}
			else if (e.Key == System.Windows.Input.Key.Escape && !ApplyOnEscape)
			{
				//   Revert to original value and exit edit mode
				if (_originalValue.HasValue)
				{
					BindingExpression expr = Editor.GetBindingExpression(TextBox.TextProperty);
					if (expr != null && expr.ParentBinding.Converter != null)
					{
						// The snapshot is turned back into text with the binding's own converter
						// under the invariant culture. EndEditMode then pushes that text, so Value
						// returns to the recorded point.
						Editor.SetValue(TextBox.TextProperty, expr.ParentBinding.Converter.Convert(_originalValue, typeof(Point), null, System.Globalization.CultureInfo.InvariantCulture));
					}
				}
				EndEditMode();
			}
		}

		/// <summary>
		/// Runs when the editing box appears: selects its whole text, gives it focus and checks the
		/// current value so an error tooltip shows at once.
		/// </summary>
		private void Editable_Activate(object sender)
		{
			TextBox tb = sender as TextBox;
			if (tb != null)
			{
				tb.SelectAll();
				tb.Focus();
			}

			InvokeVerifyValue();
		}

		private void Editable_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				Editable_Activate(sender);
			}
		}

		private void Editable_TextBox_Loaded(object sender, RoutedEventArgs e)
		{
			// Fallback activation if the TextBox is already visible.
			Editable_Activate(sender);
		}

		/// <summary>
		/// Checks Value, not the raw text. Value only follows the text once the binding has pushed
		/// it, which depends on UpdateSourceTrigger.
		/// </summary>
		private void Editable_TextChanged(object sender, TextChangedEventArgs args)
		{
			InvokeVerifyValue();
		}

		#region Aux methods

		/// <summary>
		/// Only the switch to true records a snapshot; leaving edit mode keeps the old one until
		/// the next entry.
		/// </summary>
		private static void IsInEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			InPlacePointEditorControl control = (InPlacePointEditorControl)d;
			if ((bool)e.NewValue == true)
			{
				control._originalValue = control.Value;
			}
		}

		private static void UpdateSourceTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			InPlacePointEditorControl control = (InPlacePointEditorControl)d;
			// The editor's text binding is already in use and cannot be modified, so it is
			// replaced with an equivalent binding carrying the new trigger.
			BindingExpression expr = control.Editor != null ? control.Editor.GetBindingExpression(TextBox.TextProperty) : null;
			// With no binding yet there is nothing to replace.
			if (expr != null)
			{
				Binding valueBinding = new Binding("Value");
				valueBinding.UpdateSourceTrigger = (UpdateSourceTrigger)e.NewValue;
				valueBinding.ValidatesOnExceptions = true;
				valueBinding.NotifyOnValidationError = true;
				// The new binding copies the converter and validation flags of the old one, so
				// only the trigger differs.
				valueBinding.Converter = expr.ParentBinding.Converter;
				valueBinding.Source = control;
				control.Editor.SetBinding(TextBox.TextProperty, valueBinding);
			}
		}

		/// <summary>
		/// Without a VerifyValue handler every value counts as valid. With one, its result becomes
		/// HasValue, and its error text (null or empty meaning none) drives a tooltip placed under
		/// the editor.
		/// </summary>
		private void InvokeVerifyValue()
		{
			if (VerifyValue != null)
			{
				ToolTip toolTip = __Editor.ToolTip as ToolTip;

				string errorText = null;
				HasValue = VerifyValue.Invoke(this, Value, ref errorText);

				// Update tool tip only when the error changed
				if (_lastValueErrorMessage != errorText || toolTip == null)
				{
					// A new message gets a new tooltip, with the previous one closed first; it
					// opens only while the editor is visible.
					if (!string.IsNullOrEmpty(errorText))
					{
						if (toolTip != null)
						{
							toolTip.IsOpen = false;
						}
						toolTip = new ToolTip();
						toolTip.Content = errorText;
						__Editor.ToolTip = toolTip;
						toolTip.PlacementTarget = __Editor;
						toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

						toolTip.IsOpen = __Editor.IsVisible;
					}
					else
					{
						if (toolTip != null)
						{
							toolTip.IsOpen = false;
						}
						__Editor.ToolTip = null;
					}
					// Example: the same error reported twice builds one tooltip, and the second
					// check only reaches the reopen step below.
					_lastValueErrorMessage = errorText;
				}

				toolTip = __Editor.ToolTip as ToolTip;
				// Reopens a tooltip that is still attached but closed, as long as the editor is
				// visible.
				if (toolTip != null && !toolTip.IsOpen)
				{
					toolTip.IsOpen = __Editor.IsVisible;
				}
			}
			else
			{
				HasValue = true;
			}
		}

		#endregion	//	Aux methods

		#endregion	//	Event handlers

		#region Events

		/// <summary>
		/// A handler returns true for a valid value and may set errorString, which arrives as null,
		/// to the message to show.
		/// </summary>
		public delegate bool VerifyValueHandler(object sender, Point value, ref string errorString);
		public event VerifyValueHandler VerifyValue;

		#endregion	//	Events
	}
}
