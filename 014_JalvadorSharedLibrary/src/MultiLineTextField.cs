/*
 * A templated text control whose template supplies an editable text box and a popup. Text binds
 * two-way by default. IsMultiline follows the line count of the template's text box.
 * IsDropDownOpen is set back to false by the control itself when the popup loses keyboard focus.
 * The handlers are wired in OnApplyTemplate, so they take effect only after a template with the
 * named parts has been applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvador.SharedLibrary {
	public class MultiLineTextField : Control {
		/// <summary>
		/// The setter skips SetValue when the value is unchanged, and the other writable properties
		/// below follow the same pattern.
		/// </summary>
		public string Text {
			get { return (string)GetValue(TextProperty); }
			set {
				if (Text != value) {
					SetValue(TextProperty, value);
				}
			}
		}
		public static readonly DependencyProperty TextProperty;


		public bool IsMultiline {
			get { return (bool)GetValue(IsMultilineProperty); }
			set {
				if (IsMultiline != value) {
					SetValue(IsMultilineProperty, value);
				}
			}
		}
		public static readonly DependencyProperty IsMultilineProperty;


		/// <summary>
		/// There is no public setter here, but outside code can still change the value through
		/// SetValue on the public IsDropDownOpenProperty field.
		/// </summary>
		public bool IsDropDownOpen {
			get { return (bool)GetValue(IsDropDownOpenProperty); }
		}
		public static readonly DependencyProperty IsDropDownOpenProperty;


		/// <summary>
		/// Defaults to positive infinity, so the height has no limit until it is set.
		/// </summary>
		public double MaxDropDownHeight {
			get { return (double)GetValue(MaxDropDownHeightProperty); }
			set {
				if (MaxDropDownHeight != value) {
					SetValue(MaxDropDownHeightProperty, value);
				}
			}
		}
		public static readonly DependencyProperty MaxDropDownHeightProperty;

		public bool IsReadOnly {
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set {
				if (IsReadOnly != value) {
					SetValue(IsReadOnlyProperty, value);
				}
			}
		}
		public static readonly DependencyProperty IsReadOnlyProperty;

		static MultiLineTextField() {
			TextProperty = DependencyProperty.Register("Text"
				, typeof(String)
				, typeof(MultiLineTextField)
				, new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

			IsMultilineProperty = DependencyProperty.Register("IsMultiline"
				, typeof(bool)
				, typeof(MultiLineTextField)
				, new FrameworkPropertyMetadata(false));

			IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen"
				, typeof(bool)
				, typeof(MultiLineTextField)
				, new FrameworkPropertyMetadata(false));

			MaxDropDownHeightProperty = DependencyProperty.Register("MaxDropDownHeight"
				, typeof(double)
				, typeof(MultiLineTextField)
				, new FrameworkPropertyMetadata(double.PositiveInfinity));

			IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly"
				, typeof(bool)
				, typeof(MultiLineTextField)
				, new FrameworkPropertyMetadata(false));

			// Makes WPF look up a theme style keyed on this type, not on the base Control type.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiLineTextField)
				, new FrameworkPropertyMetadata(typeof(MultiLineTextField)));
		}

		Popup _popup;
		TextBox _editableTextBox;
		public override void OnApplyTemplate() {
			this._popup = this.GetTemplateChild("PART_Popup") as Popup;
			this._editableTextBox = this.GetTemplateChild("PART_EditableTextBox") as TextBox;
			if (this._editableTextBox != null) {
				// Every text change sets IsMultiline: true when the text box reports more than one
				// line, false otherwise.
				this._editableTextBox.TextChanged += (s, a) => {
					TextBox tb = s as TextBox;
					this.IsMultiline = tb.LineCount > 1;
				};
			}


			this._popup.LostKeyboardFocus += (s, a) => {
				this.SetValue(IsDropDownOpenProperty, false);
			};

			this._popup.Opened += (s, e) => {
				// The multiline editor is looked up by name each time the popup opens and is given
				// focus, so typing goes straight into it. If no element with that name is found,
				// nothing happens.
				IInputElement ie = this._popup.FindName("PART_MultilineText") as IInputElement;
				if (ie != null) {
					ie.Focus();
				}
			};
		}


	}
}
