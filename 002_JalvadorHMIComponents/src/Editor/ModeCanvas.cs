/*
 * A hidden overlay control. Start takes a snapshot bitmap of the target control, leaving out the
 * hosts in the exclude list. It then covers the target's client area with that image and brings
 * itself to the front. Stop hides the overlay, returns focus to the parent, detaches from it, and
 * raises Ended with the cancel flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Jalvador.HMIComponents.Editor
{
	internal class ModeCanvas : Control, IMode
	{
		/// <summary>
		/// Passed by ref to SnapShooter.CreateSnapshot. After Start, subclasses paint over it.
		/// </summary>
		protected Bitmap _canvas;
		private ModeEnded _ended;
		private bool _inStop;

		public ModeCanvas()
		{
			Visible = false;
			IsEnded = true;
		}

		public void Start(Control forControl, IEnumerable<ControlHost> excludeList)
		{
			if (forControl == null) throw new NullReferenceException("forControl");
				
			// Start does nothing while the overlay is already shown, so a repeated call keeps the
			// first snapshot.
			if(!Visible) {
				SnapShooter.CreateSnapshot(forControl, excludeList, ref _canvas);

				BackgroundImage = _canvas;
				Parent = forControl;
				Rectangle rcBounds = forControl.ClientRectangle;
				// Bounds are in the parent's client coordinates, so the origin is reset to 0,0 to
				// cover the whole client area.
				rcBounds.X = rcBounds.Y = 0;
				Bounds = rcBounds;
				Show(); 
				BringToFront();
				IsEnded = false;
			}
		}

		public virtual event ModeEnded Ended
		{
			add
			{
				ModeEnded initialValue, newValue;
				do
				{
					// This retry loop with CompareExchange lets add and remove run concurrently
					// without a lock and without losing a handler.
					initialValue = _ended;
					newValue = initialValue + value;
				} while (System.Threading.Interlocked.CompareExchange(ref _ended, newValue, initialValue) != initialValue);		
			}

			remove
			{
				ModeEnded initialValue, newValue;
				do
				{
					initialValue = _ended;
					newValue = initialValue - value;
				} while (System.Threading.Interlocked.CompareExchange(ref _ended, newValue, initialValue) != initialValue);		
			}
		}

		public virtual bool IsEnded { get; protected set; }

		public virtual void Stop(bool cancel)
		{
			// Blocks re-entry when Parent.Select or an Ended handler calls Stop again.
			if(_inStop) return;

			try {
				_inStop = true;

				if(!IsEnded) {
					Hide();
					if (Parent != null) {
						Parent.Select();
						Parent = null;
					}
					IsEnded = true;
					if(_ended!=null) _ended(this, cancel);
				}
			} finally {
				_inStop = false;
			}

		}
	}
}
