using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls
{
	/// <summary>
	/// Virtual keyboard with a display strip at top for showing user input
	/// </summary>
	public class TVBVirtKeyBoard : TVBVKPad
	{
		/// <summary>
		/// Allows callers to check if keyboard closed itself. Useful
		/// when it was showed on "on_show" type events.
		/// </summary>
		public bool JustClosed;
		private int _buttonWidth = 32;
		private int _buttonHeight = 32;
		/// <summary>
		/// Re-entry counter for ResizeFromButtonSize; setting Size can trigger layout that calls
		/// back in, and any nonzero value makes the nested call return at once.
		/// </summary>
		private int _inResizeFromButtonSize;
		private Pen _framePen = new Pen(SystemColors.ControlDark);
		/// <summary>
		/// Style to be applied to keypad and target control on display
		/// </summary>
		public List<PropSetter> DefaultPropertySetters;

		private TextBox _textDisplay;
		private Control _targetControl;
		private string _targetOriginalText;

		public TVBVirtKeyBoard()
		{
			_textDisplay = new TextBox();
			_textDisplay.ForeColor = this.ForeColor;
			_textDisplay.Font = this.Font;
			this.Controls.Add(_textDisplay);
			// The display strip is the base pad's input control, so typed keys edit the copy and
			// the target keeps its text until ENTER.
			InputControl = _textDisplay;
			ResizeFromButtonSize();
		}

		private bool _disposed;
		public bool IsDisposed
		{
			get { return _disposed; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) _disposed = true;
			base.Dispose(disposing);
		}

		//========================
		// Here on are various custom functions really-specific to this
		// Virtual Keyboard implementation

		protected override bool InputCommand(string cmd)
		{
			// ENTER copies the edited text to the target before Close, because Close nulls
			// _targetControl; the local c keeps the target so the key command can still be
			// forwarded to it.
			if (cmd.Length > 2 && cmd[0] == '{' && cmd.StartsWith("{ENTER}", StringComparison.OrdinalIgnoreCase))
			{
				_targetControl.Text = _textDisplay.Text;
				Control c = _targetControl;
				Close();
				// fire off any and all keypress events
				InputCommand(cmd, c);

				return true;
			}
			// ESC only reloads the text saved in SetControl; the keyboard stays open and the
			// target is untouched.
			if (cmd.StartsWith("{ESC}", StringComparison.OrdinalIgnoreCase))
			{
				// revert/escape/cancel
				LoadOriginalText();
				return true;
			}
			if (cmd.StartsWith("{CLEAR}", StringComparison.OrdinalIgnoreCase))
			{
				// reset/clear any and all changes
				_textDisplay.Text = string.Empty;
				return true;
			}
			// --------------
			// dont understand? see if base understands
			if (base.InputCommand(cmd))
				return true;

			return false;
		}

		private void LoadOriginalText()
		{
			_textDisplay.Text = _targetOriginalText;
			_textDisplay.SelectAll();
			_textDisplay.Focus();
		}

		//==========
		// Events! Huzzah!!

		public event EventHandler Closed;
		/// <summary>
		/// Saves the target's text at open time; ESC reverts to this snapshot, not to what the
		/// target holds later.
		/// </summary>
		public void SetControl(Control c, TVBVKStyle z_Style)
		{
			JustClosed = false;
			_targetControl = c;
			_targetOriginalText = c.Text;
			KeyboardStyle = z_Style;
			LoadOriginalText();
		}

		public int ButtonWidth
		{
			get { return _buttonWidth; }
			set
			{
				if (_buttonWidth != value)
				{
					_buttonWidth = value;
				}
				// Runs even when the value is unchanged, and the changed event fires on every set.
				ResizeFromButtonSize();
				if (ButtonWidthChanged != null)
					ButtonWidthChanged(this, EventArgs.Empty);
			}
		}
		public event EventHandler ButtonWidthChanged;

		public int ButtonHeight
		{
			get { return _buttonHeight; }
			set
			{
				if (_buttonHeight != value)
				{
					_buttonHeight = value;
				}
				ResizeFromButtonSize();
				if (ButtonHeightChanged != null)
					ButtonHeightChanged(this, EventArgs.Empty);
			}
		}
		public event EventHandler ButtonHeightChanged;

		public Color FrameColor
		{
			get { return _framePen.Color; }
			set
			{
				if (!_framePen.Color.Equals(value))
				{
					_framePen.Color = value;
					if (FrameColorChanged != null)
						FrameColorChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler FrameColorChanged;

		// For the popup version, we *always* want targets (input ctrls)
		// to be signaled, so always force this.
		public override TVBVKStyle KeyboardStyle
		{
			get { return base.KeyboardStyle; }
			set
			{
				// The enter flag is OR-ed into every style, so the getter can differ from the
				// value last set; DisplayFor adds the flag before comparing against the getter, so
				// a style with or without the flag matches.
				TVBVKStyle z_Style = value | TVBVKStyle.INT_NUMPAD_ENTER;
				base.KeyboardStyle = z_Style;
			}
		}

		protected override void OnHBorderChanged(int value)
		{
			base.OnHBorderChanged(value);
			ResizeFromButtonSize();
		}
		protected override void OnVBorderChanged(int value)
		{
			base.OnVBorderChanged(value);
			ResizeFromButtonSize();
		}
		protected override void OnHGapChanged(int value)
		{
			base.OnHGapChanged(value);
			ResizeFromButtonSize();
		}
		protected override void OnVGapChanged(int value)
		{
			base.OnVGapChanged(value);
			ResizeFromButtonSize();
		}

		/// <summary>
		/// Move layout of control around
		/// </summary>
		public void ResizeFromButtonSize()
		{
			// Nested calls during a resize return at once; the finally block keeps the counter
			// balanced if CalculateSizeFromButtonSize throws.
			if (_inResizeFromButtonSize > 0)
				return;
			try
			{
				// launder recursions due to resize chains
				_inResizeFromButtonSize++;
				// start with just the width, areas
				Size newSize = CalculateSizeFromButtonSize(_buttonWidth, _buttonHeight);
				// Extra needed by virtual kbd iself, areas
				newSize.Width += (2 * this.VBorder);
				newSize.Height += (2 * this.HBorder) + _textDisplay.Height + HGap;
				// total
				if (!Size.Equals(newSize))
					Size = newSize;
			}
			finally
			{
				_inResizeFromButtonSize--;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle clipRect = ClientRectangle;
			// DrawRectangle draws one pixel past width and height, so shrinking by one keeps the
			// frame inside the client area.
			clipRect.Width--;
			clipRect.Height--;
			e.Graphics.DrawRectangle(_framePen, clipRect);
		}

		protected override Rectangle GetKeypadArea()
		{
			// Ensures Size matches the current button size before the keypad area is taken from
			// ClientRectangle.
			ResizeFromButtonSize();

			Rectangle clientRect = ClientRectangle;
			clientRect.X += VBorder;
			clientRect.Width -= (2 * VBorder);
			clientRect.Y += HBorder + _textDisplay.Height + HGap;
			// Height minus the top offset and the bottom border; clamped at zero below when the
			// control is smaller than its chrome.
			clientRect.Height -= clientRect.Y + HBorder;
			if (clientRect.Width < 0)
				clientRect.Width = 0;
			if (clientRect.Height < 0)
				clientRect.Height = 0;
			return clientRect;
		}

		protected override void DoLayout(bool forced)
		{
			// Under Mono the base constructor's handle creation resizes the pad before the strip exists.
			if (_textDisplay == null) return;
			Rectangle textDispRect = ClientRectangle;
			textDispRect.X += VBorder;
			textDispRect.Width -= (2 * VBorder);
			textDispRect.Y += HBorder;
			// The strip keeps the TextBox's own height, which follows its font, so font changes
			// move the keypad down.
			textDispRect.Height = _textDisplay.Height;
			_textDisplay.Bounds = textDispRect;
			Renderer.RecalcLayout(GetKeypadArea(), forced);
		}

		public override Font Font
		{
			get { return base.Font; }
			set
			{
				_textDisplay.Font = value;
				base.Font = value;
				_Refresh(true);	// must recalc layout, is font that is being messed with
			}
		}

		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set
			{
				_textDisplay.ForeColor = value;
				base.ForeColor = value;
			}
		}

		public void Close()
		{
			_targetControl = null;
			JustClosed = true;
			this.Visible = false;
			if (Closed != null)
				Closed(this, EventArgs.Empty);
		}

		public void DisplayFor(Control c, TVBVKStyle kbdStyle)
		{
			// Reopening for the same control and style while visible is a no-op, so repeated focus
			// events don't reset the edited text.
			if (ReferenceEquals(_targetControl, c) &&
				KeyboardStyle == (kbdStyle | TVBVKStyle.INT_NUMPAD_ENTER) &&
				Visible
				)
				return;

			// Hidden while font, style and position change so the move is not drawn in between.
			Visible = false;
			bool wasSmooth = EnableSmoothLayoutTransition;
			// Place size & position directly in way that's invisible
			_textDisplay.Font = c.Font;
			// Smooth layout transition is off while SetControl applies the style, then restored,
			// so the layout jumps straight to the new size.
			EnableSmoothLayoutTransition = false;	// It is being restored
			SetControl(c, kbdStyle);
			EnableSmoothLayoutTransition = wasSmooth;
			SetPlacementAround(c);
			Visible = true;
			this.BringToFront();
			_textDisplay.Focus();
		}

		/// <summary>
		/// Requires c and this keyboard to both have parents; coordinates pass through screen space
		/// because they may differ.
		/// </summary>
		private void SetPlacementAround(Control c)
		{
			// We want to place the client area of this control, map it to the client of the
			// parent, since that's what it has been set as. Once the mapping positions the
			// client area, calculate the client-to-bounds offset, and apply it.
			Rectangle fieldRect = c.Parent.RectangleToScreen(c.Bounds);
			fieldRect = this.Parent.RectangleToClient(fieldRect);
			// Start with positioning the input display over the target control
			Point position = new Point(fieldRect.Left - _textDisplay.Left, fieldRect.Top - _textDisplay.Top);
			Size mySize = this.Size;
			Size parentClientSize = this.Parent.ClientSize;
			bool placedRight = true;
			// too far right, move it left
			if (position.X + mySize.Width > parentClientSize.Width)
			{
				position.X -= position.X + mySize.Width - parentClientSize.Width;
				// If shifting left pushes past the left edge, the keyboard is wider than the
				// parent and the fallback placement below is used.
				placedRight = position.X >= 0;
			}
			if (placedRight)
			{
				// too far down, move it up
				if (position.Y + mySize.Height > parentClientSize.Height)
				{
					position.Y -= position.Y + mySize.Height - parentClientSize.Height;
				}
			}
			// outside; slide around onto edge on clear side, while allowing
			// small rounding.
			else
			{
				// at bottom
				position.X = fieldRect.Left;
				if (position.X + mySize.Width > parentClientSize.Width)
					position.X = 0;
				position.Y = fieldRect.Bottom + 1;
				int vOverlap = position.Y + mySize.Height - parentClientSize.Height;
				if (vOverlap > 0)
				{
					// No room below: try above the field, one pixel clear of it.
					position.Y = fieldRect.Top - mySize.Height - 1;
					// nonsense fixup, too large for display
					if (position.Y < 0 && vOverlap < Math.Abs(position.Y))
					{
						position.Y = fieldRect.Bottom + 1;
					}
				}
			}
			this.Location = position;
		}

		/// <summary>
		/// Apply defaults, and optionally return overwrites of changed values.
		/// </summary>
		/// <param name="overwrites">Values to apply, in priority.</param>
		/// <param name="changed">Values that changed. (No need to pass what's already in defaults.)</param>
		public void ApplyDefaults(IEnumerable<PropSetter> overwrites, List<PropSetter> changed)
		{
			// Keyed by PropInfo, so an overwrite replaces the default for the same property
			// instead of applying both.
			ListDictionary combined = new ListDictionary();
			// Get back current value, if it is default, just put default back on
			if (DefaultPropertySetters != null)
				foreach (PropSetter z in DefaultPropertySetters)
					combined[z.PropInfo] = z;

			if (overwrites != null)
				foreach (PropSetter z in overwrites)
					combined[z.PropInfo] = z;

			foreach (PropSetter setter in combined.Values)
			{
				object z_OldValue = setter.PropInfo.GetValue(this, null);
				// Only differing values are applied and recorded; changed gets the old values, so
				// passing it back as overwrites undoes this call.
				if (!object.Equals(z_OldValue, setter.Value))
				{
					// Remember, should return undo/overwrite way
					if (changed != null)
						changed.Add(new PropSetter(setter.PropInfo, z_OldValue));
					setter.ApplyTo(this);
				}
			}
		}

		protected override string TargetKeyboardLocale
		{
			get
			{
				// The target's preferred locale wins when non-empty; with no target or none set,
				// the layout default is used.
				ILocaleProvider z_ILocaleProvider = _targetControl as ILocaleProvider;
				if (z_ILocaleProvider != null && !string.IsNullOrEmpty(z_ILocaleProvider.PreferredLocale))
				{
					return z_ILocaleProvider.PreferredLocale;
				}
				else
				{
					return LayoutResource.DefaultLocale;
				}
			}
		}
	}
}
