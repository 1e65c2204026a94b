/*
 * Builds on ModeCanvas to focus editing on the one ControlHost supplied by an
 * IFocusedModeProvider. Start snapshots the whole editor and dims it with a translucent fill. It
 * hosts the edited control inside a ShadowControl, makes that control the only active element, and
 * turns clipboard commands off. Escape on the edited control or on any ancestor of the overlay
 * ends the mode as cancelled, and so does a mouse-down on an ancestor. A click on the overlay
 * itself ends it without cancel. Stop unhooks these handlers and restores the previous selection
 * and clipboard flag.
 */
using Jalvador.HMIComponents.Properties;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalvador.HMIComponents.Editor
{
	/// <summary>
	/// Обеспечивает приглашение к продолжению редактирования в связи с изменениями
	///	в одном из элементов, который может иметь булдинги или кастомный редактор
	/// </summary>
    internal class Mode_FocusedEdit : ModeCanvas, IMode
	{
		private ControlHost _controlToEdit;
		private List<ControlHost> _highlighted = new List<ControlHost>();
		private List<Control> _parentChain = new List<Control>();
		private HMIEditorControl _context;
		private ToolTip _toolTip;
		private bool _wasClipboardCommandAllowed;
		public const int shadowFrameThickhess = 6;
		private ShadowControl _shadow;
		/// <summary>
		/// A copy of the active elements taken before Start replaces them. Stop restores it.
		/// </summary>
		private List<object> _originalSelection;
		/// <summary>
		/// Guards this override separately from the private flag of the base class.
		/// </summary>
		private bool _inStop;

		public Mode_FocusedEdit(HMIEditorControl context)
		{
			DoubleBuffered = true;
			SetStyle( ControlStyles.UserPaint | 
						ControlStyles.Selectable |
						ControlStyles.AllPaintingInWmPaint | 
						ControlStyles.OptimizedDoubleBuffer,
						true);
			_context = context;
		}

		public ControlHost EditedControl
		{
			get {
				return _controlToEdit;
			}
		}


		public IEnumerable<ControlHost> HighlightedControls
		{
			get {
				return _highlighted;
			}
			// The value is copied into the internal list, and Invalidate makes OnPaint redraw the
			// new set.
			set {
				_highlighted.Clear();
				if(value != null)
					_highlighted.AddRange(value);
				Invalidate();
			}
		}

		protected override void OnMouseDown(MouseEventArgs args)
		{
			// A click on the dimmed overlay passes cancel = false, unlike Escape or a click on an
			// ancestor.
			Stop(false);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if(e.KeyCode==Keys.Escape) 
				Stop(true);
		}

		private void OnTopLevelMouseDown(object sender, MouseEventArgs e)
		{
			Stop(true);
		}

		protected void OnKeyDownCheckClose(object sender, KeyEventArgs e) 
		{
			if(e.KeyCode == Keys.Escape) 
				Stop(true);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Point pt;
			// Each highlighted host is drawn at its own Location over the dimmed snapshot.
			foreach(ControlHost ctl in _highlighted) {
				pt = ctl.Location;
				ctl.DrawToGraphics(e.Graphics, pt.X, pt.Y, true);
			}
		}

		public IMode Start(HMIEditorControl context, IFocusedModeProvider provider)
		{
			if (provider == null) throw new ArgumentNullException("provider");

			ControlHost controlToEdit = provider.Control;

			if (controlToEdit == null) throw new ArgumentNullException("controlToEdit");

			provider.PrepareForDisplay();

			try
			{
				SuspendLayout();

				_context.Selection.Visible = false;
				// Targeting the editor makes the overlay cover all of it and creates _canvas
				// before it is dimmed below.
				base.Start(_context, null);

				using (Graphics g = Graphics.FromImage(_canvas))
				{
					Color clr = BackColor;
					// Alpha 196 of 255 lays BackColor over the snapshot at about 77% opacity,
					// leaving it faintly visible.
					g.FillRectangle(new SolidBrush(Color.FromArgb(196, clr.R, clr.G, clr.B)),
							0, 0, _canvas.Width, _canvas.Height);
				}

				_controlToEdit = controlToEdit;
				// Clears the editor's frame and highlight effects on the edited control.
				_controlToEdit.AllowedVisualEffects &= ~(ContentHost.VisualEffect.Frame | ContentHost.VisualEffect.BorderHighlight | ContentHost.VisualEffect.ContentHighlight);
				_controlToEdit.KeyDown += OnKeyDownCheckClose;
				if (_toolTip == null)
					_toolTip = new ToolTip();
				_toolTip.RemoveAll();
				_toolTip.SetToolTip(_controlToEdit, Localizable.StrRightClickToEdit);

				_shadow = new ShadowControl(shadowFrameThickhess);
				_shadow.ForeColor = Color.FromArgb(164, 0, 0, 0);
				_shadow.Top = 0;
				_shadow.Left = 0;
				_shadow.HostedControl = _controlToEdit;
				_shadow.TransparentShadow = true;
				_controlToEdit.Content.Visible = true;
				Controls.Add(_shadow);

				// Runs after the shadow is set up, so the provider can add its own UI to the
				// overlay.
				provider.ExtendUI(this, _shadow);
			}
			finally
			{
				ResumeLayout();
			}
			Invalidate(false);

			// The active elements are copied before SetActiveElements replaces them.
			_originalSelection = new List<Object>(_context.GetActiveElements);
			_context.SetActiveElements(new Object[] {_controlToEdit});
			_context.Selection.Visible = false;
			_wasClipboardCommandAllowed = _context.IsClipboardCommandAllowed;
			_context.IsClipboardCommandAllowed = false;

			// активность родительских контролов (если вдруг окажется что чайлд это форма)
			Control ch, cp;
			// Walks from the overlay's parent up through every ancestor, hooking Escape and
			// mouse-down on each. Stop unhooks them and clears the list.
			cp = this.Parent;
			while(cp != null) {
				_parentChain.Add(cp);
				ch = cp;
				cp = cp.Parent;
				
				ch.KeyDown += OnKeyDownCheckClose;
				ch.MouseDown += OnTopLevelMouseDown;
			}

			// A separate ToolTip shows the hint at once for 1500 ms.
			new ToolTip().Show(_toolTip.GetToolTip(_controlToEdit), _controlToEdit, 1500);
			
			return this;
		}

		/// <summary>
		/// Завершает режим редактирования.
		/// </summary>
		/// <param name="cancel">Признак отмены редактирования, передается подписчикам события <see cref="ModeCanvas.Ended"/>.</param>
		public override void Stop(bool cancel)
		{
            if (_inStop) return;

			bool hasUndoGroup = false;
			// The undo-collection flag is captured here and written back in finally.
			bool wasCollectingUndo = _context.IsCollectingUndo;
			try {
				_inStop = true;

				if (!IsEnded) {
					_shadow.HostedControl = null;
					_toolTip.RemoveAll();
					_controlToEdit.KeyDown -= OnKeyDownCheckClose;
					// The selection is restored before base.Stop raises Ended, so handlers see it.
					_context.SetActiveElements(_originalSelection);
					base.Stop(cancel);

					foreach (Control c in _parentChain) {
						c.KeyDown -= OnKeyDownCheckClose;
						c.MouseDown -= OnTopLevelMouseDown;
					}
					_parentChain.Clear();
					_controlToEdit = null;
				}
			} finally {
				_inStop = false;

				if(hasUndoGroup) _context.CloseUndoGroup();

				_context.IsCollectingUndo = wasCollectingUndo;
				// Restoring the flag in finally means it holds even if a step above throws.
				_context.IsClipboardCommandAllowed = _wasClipboardCommandAllowed;
			}
		}
	}
}
