using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Jalvador.HMIComponents.Editor
{
	/// <summary>
	/// Resizes the selected hosts while a gripper is dragged: the edges the gripper stands for move
	/// with the pointer, by the same amount on every selected host, snapped to the grid when it is
	/// on. The whole drag is one undo step; releasing the gripper ends it, Escape restores the
	/// sizes.
	/// </summary>
	internal class Mode_Resize : IMode
	{
		const int MinSize = 1;

		HMIEditorControl _context;
		Gripper _gripper;
		Direction _direction;
		Point _start;
		Dictionary<ControlHost, Rectangle> _original = new Dictionary<ControlHost, Rectangle>();
		bool _groupOpened;
		bool _inStop;

		public Mode_Resize(HMIEditorControl context)
		{
			_context = context;
			IsEnded = true;
		}

		public IMode Start(Gripper gripper, Point mouseInGripper)
		{
			_gripper = gripper;
			_direction = gripper.GripDirection;
			_start = new Point(gripper.Left + mouseInGripper.X, gripper.Top + mouseInGripper.Y);
			_original.Clear();
			foreach (ControlHost h in _context.Selection.SelectedControls)
				_original[h] = h.Bounds;
			_groupOpened = _context.OpenUndoGroup("Resize");
			IsEnded = false;
			_gripper.MouseMove += OnGripperMouseMove;
			_gripper.MouseUp += OnGripperMouseUp;
			_gripper.MouseCaptureChanged += OnGripperCaptureChanged;
			_gripper.KeyDown += OnGripperKeyDown;
			return this;
		}

		/// <summary>
		/// Bounds of <paramref name="r"/> after moving the dragged edges by dx, dy.
		/// </summary>
		internal static Rectangle Resize(Rectangle r, Direction dir, int dx, int dy)
		{
			int left = r.Left, top = r.Top, right = r.Right, bottom = r.Bottom;
			if ((dir & Direction.West) != 0) left = Math.Min(left + dx, right - MinSize);
			if ((dir & Direction.East) != 0) right = Math.Max(right + dx, left + MinSize);
			if ((dir & Direction.North) != 0) top = Math.Min(top + dy, bottom - MinSize);
			if ((dir & Direction.South) != 0) bottom = Math.Max(bottom + dy, top + MinSize);
			return Rectangle.FromLTRB(left, top, right, bottom);
		}

		/// <summary>
		/// The gripper follows the edge it drags, so the pointer is taken on the page (the gripper's
		/// own coordinates shift under it) and measured from where the drag started.
		/// </summary>
		void OnGripperMouseMove(object sender, MouseEventArgs e)
		{
			Apply(_gripper.Left + e.X - _start.X, _gripper.Top + e.Y - _start.Y);
		}

		/// <summary>
		/// Sizes every host from its bounds at the start, so the steps of one drag never add up
		/// rounding or clipping.
		/// </summary>
		internal void Apply(int dx, int dy)
		{
			if (_context.UseGrid && _original.Count > 0)
			{
				// The dragged edge of the anchor lands on the grid; the others move by as much.
				Rectangle a = _original.Values.Last();
				Point edge = new Point(((_direction & Direction.West) != 0 ? a.Left : a.Right) + dx,
					((_direction & Direction.North) != 0 ? a.Top : a.Bottom) + dy);
				Point snapped = edge;
				_context.SnapToGrid(ref snapped);
				dx += snapped.X - edge.X;
				dy += snapped.Y - edge.Y;
			}
			var positions = _original.Select(kv => new ControlPosition(kv.Key, Resize(kv.Value, _direction, dx, dy))).ToList();
			_context.Selection.ApplyPositionChange(positions, true);
		}

		void OnGripperMouseUp(object sender, MouseEventArgs e)
		{
			Stop(false);
		}

		void OnGripperCaptureChanged(object sender, EventArgs e)
		{
			if (_gripper != null && !_gripper.Capture)
				Stop(false);
		}

		void OnGripperKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				Stop(true);
		}

		public event ModeEnded Ended;

		public bool IsEnded { get; private set; }

		public void Stop(bool cancel)
		{
			if (_inStop || IsEnded)
				return;
			try
			{
				_inStop = true;
				if (cancel)
					_context.Selection.ApplyPositionChange(_original.Select(kv => new ControlPosition(kv.Key, kv.Value)).ToList(), true);
				_gripper.MouseMove -= OnGripperMouseMove;
				_gripper.MouseUp -= OnGripperMouseUp;
				_gripper.MouseCaptureChanged -= OnGripperCaptureChanged;
				_gripper.KeyDown -= OnGripperKeyDown;
				_gripper = null;
				_original.Clear();
				if (_groupOpened)
					_context.CloseUndoGroup();
				_groupOpened = false;
				IsEnded = true;
				if (Ended != null)
					Ended(this, cancel);
			}
			finally
			{
				_inStop = false;
			}
		}

		public void Dispose()
		{
			Stop(true);
		}
	}
}
