using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Jalvador.HMIComponents.Editor
{
	/// <summary>
	/// Drags the selected hosts with the mouse. While the button is held the page is frozen in a
	/// snapshot without the selection, and the selection's image follows the pointer, snapped to
	/// the grid or to the other hosts. On release the hosts take the new place as one undo step;
	/// Escape or a lost capture cancels.
	/// </summary>
	internal class Mode_Move : ModeCanvas, IMode
	{
		HMIEditorControl _context;
		Point _startMouse;
		Point _origin;
		Point _position;
		Size _size;
		Bitmap _image;
		PosSnapper _snapper;
		List<ControlHost> _moved = new List<ControlHost>();
		bool _inStop;

		public Mode_Move(HMIEditorControl context)
		{
			_context = context;
			DoubleBuffered = true;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.Selectable, true);
		}

		/// <summary>
		/// Object snapping applies only when it is switched on and the grid is not.
		/// </summary>
		public static bool GetSnapToObjectEnabled(HMIEditorControl context)
		{
			return context != null && context.UseObjectSnap && !context.UseGrid;
		}

		public IMode Start(Point mouseInContext)
		{
			EditorSelection selection = _context.Selection;
			_moved.Clear();
			_moved.AddRange(selection.SelectedControls);
			Rectangle bounds = selection.Bounds;
			_origin = _position = bounds.Location;
			_size = bounds.Size;
			_startMouse = mouseInContext;
			_image = selection.GetImage(_image, null, false, _context);
			_snapper = _context.InitSnapper(false);
			selection.Visible = false;
			base.Start(_context, _moved);
			Capture = true;
			return this;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (IsEnded)
				return;
			Point p = new Point(_origin.X + e.X - _startMouse.X, _origin.Y + e.Y - _startMouse.Y);
			if (_context.UseGrid)
				_context.SnapToGrid(ref p);
			else if (GetSnapToObjectEnabled(_context))
				_snapper.SnapRect(ref p, _size, PosSnapper.RectAnchor.SidesAndCenter, PosSnapper.SearchRangle, PosSnapper.Side.Any);
			// The selection stays inside the page while it fits.
			Rectangle area = ClientRectangle;
			if (p.X + _size.Width > area.Right) p.X = area.Right - _size.Width;
			if (p.Y + _size.Height > area.Bottom) p.Y = area.Bottom - _size.Height;
			if (p.X < 0) p.X = 0;
			if (p.Y < 0) p.Y = 0;
			if (p != _position)
			{
				_position = p;
				_context.FireMousePosChanged(p.X, p.Y);
				Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			Stop(false);
		}

		protected override void OnMouseCaptureChanged(EventArgs e)
		{
			base.OnMouseCaptureChanged(e);
			if (!Capture && !IsEnded && !_inStop)
				Stop(false);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Escape)
				Stop(true);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_image != null)
				e.Graphics.DrawImageUnscaled(_image, _position.X, _position.Y);
			if (GetSnapToObjectEnabled(_context) && _snapper != null)
				_snapper.Draw(e.Graphics, new Rectangle(_position, _size));
			e.Graphics.DrawRectangle(UIElements.PenBoundarySelection, new Rectangle(_position.X - 1, _position.Y - 1, _size.Width + 1, _size.Height + 1));
		}

		public override void Stop(bool cancel)
		{
			if (_inStop)
				return;
			try
			{
				_inStop = true;
				if (!IsEnded)
				{
					Capture = false;
					int dx = _position.X - _origin.X;
					int dy = _position.Y - _origin.Y;
					if (!cancel && (dx != 0 || dy != 0))
					{
						var positions = _moved.Select(h =>
						{
							Rectangle r = h.Bounds;
							r.Offset(dx, dy);
							return new ControlPosition(h, r);
						}).ToList();
						using (new Undo.UndoGroupScope(_context, "Move"))
						{
							_context.Selection.ApplyPositionChange(positions, true);
						}
					}
					if (!_context.Selection.IsEmpty)
						_context.Selection.Visible = true;
					_moved.Clear();
					base.Stop(cancel);
				}
			}
			finally
			{
				_inStop = false;
			}
		}
	}
}
