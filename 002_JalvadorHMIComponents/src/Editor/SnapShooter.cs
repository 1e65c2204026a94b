/*
 * Renders a control and its children into a reusable bitmap while leaving out chosen hosts, in two
 * ways. CreateSnapshot calls Control's non-public InvokePaintBackground and InvokePaint through
 * reflection to paint the parent, then draws each visible child that is not excluded at its
 * bounds. CreateSnapshotNative hides the excluded hosts, lets DrawToBitmap render everything, then
 * restores their visibility. Both replace result only when its size differs from the client area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>(class) SnapShooter</summary>
    internal static class SnapShooter
    {
		// specific API for the HMIEditorControl:
		private static MethodInfo
			_invokepaintbackground, _invokepaint;

		/// <summary>
		/// Looked up once; both are protected instance methods of Control that take the control to
		/// paint and the PaintEventArgs.
		/// </summary>
		static SnapShooter()
		{
			_invokepaintbackground = typeof(Control).GetMethod("InvokePaintBackground", BindingFlags.NonPublic|BindingFlags.Instance);
			_invokepaint = typeof(Control).GetMethod("InvokePaint", BindingFlags.NonPublic|BindingFlags.Instance);
		}

        /// <summary>(method) CreateSnapshot</summary>
		/// <exception cref="System.NullReferenceException"></exception>
		internal static void CreateSnapshot(Control forControl, IEnumerable<ControlHost> excludeList, ref Bitmap result)
		{
			if (forControl == null)
				throw new NullReferenceException("forControl");
			Rectangle Rect = forControl.ClientRectangle;
			if (result == null || result.Width != Rect.Width || result.Height != Rect.Height)
			{
				using (Graphics g = forControl.CreateGraphics())
				{
					result = new Bitmap(Rect.Width, Rect.Height, g);
				}
			}
			using (Graphics g = Graphics.FromImage(result)) 
			{
				PaintEventArgs pe = new PaintEventArgs(g, Rect);
				_invokepaintbackground.Invoke(
					forControl, new object[] { forControl, pe });
				_invokepaint.Invoke( forControl, new object[]{forControl, pe});
				Control[] ctrls = new Control[forControl.Controls.Count];
				forControl.Controls.CopyTo(ctrls, 0);
				// WinForms keeps the topmost child at index 0, so walking from the last index
				// draws lower children first and lets those above overdraw them.
				for (int i = ctrls.Length-1; i >= 0; i--)
				{
					Control ctrl = ctrls[i];
					if (Win32.HasVisibleStyle(ctrl.Handle))
						if (excludeList == null || false == excludeList.Contains(ctrl as ControlHost))
							ctrl.DrawToBitmap(result, ctrl.Bounds);
				}
			} // end of using
		}

		/// <summary>(method) CreateSnapshotNative</summary>
		internal static void CreateSnapshotNative(Control forControl, IEnumerable<ControlHost> excludeList, ref Bitmap result)
		{
			if (forControl == null)
				throw new NullReferenceException("forControl");
			Rectangle rect = forControl.ClientRectangle;
			if (result == null || result.Width != rect.Width || result.Height != rect.Height)
			{
				using (Graphics g = forControl.CreateGraphics())
				{
					result = new Bitmap(rect.Width, rect.Height, g);
				}
			}
			// DrawToBitmap's target rectangle is in bitmap coordinates, so it starts at the
			// origin.
			rect.X = rect.Y = 0;
			{   bool[] handleVisibility = null;
				if (excludeList!=null)
				{
					// excludeList is enumerated three times (count, hide, restore), so it must
					// yield the same hosts in the same order each time for each visibility to
					// return to its own host.
					handleVisibility = new bool[excludeList.Count()];
					int i=0;
					foreach (var src in excludeList)
					{
						handleVisibility[i++] = src.Visible;
						src.Hide();
					}
				}
				forControl.DrawToBitmap(result, rect);
				if (excludeList!=null)
				{
					int i=0;
					foreach (var src in excludeList)
					{
						src.Visible = handleVisibility[i++];
					}
				}
			}
		}
	}// end of class
} // end of ns
