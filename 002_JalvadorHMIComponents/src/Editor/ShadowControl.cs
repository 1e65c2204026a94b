/*
 * Draws a soft drop shadow behind one hosted control. This picture box becomes the control's
 * parent, sizes itself to the control plus a shadow margin, and stretches a small semi-transparent
 * bitmap over its whole area. The hosted control sits at the margin's left/top offset, so the
 * strip of bitmap it does not cover reads as the shadow. Setters either rebuild the bitmap at once
 * or set _needsRebuild, which the next background paint acts on. Size changes of both the host and
 * this control go through ResizeControl.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Jalvador.HMIComponents.Editor
{
	/// <summary>Provides a shadow for a <see cref='System.Windows.Forms.Control'/> object.</summary>
	public class ShadowControl : PictureBox
	{
		private
			Control	_hostedControl;
		/// <summary>The <see cref="System.Windows.Forms.Control"/> object (and its children)</summary>
		public Control HostedControl
		{
			get
			{
				return _hostedControl;
			}
			set
			{
				// The old host's size handler is detached and the host is removed from Controls
				// before the new one is attached, so only the current host can trigger resizing.
				if ((_hostedControl != value))
				{
					if (_hostedControl != null)
					{
						_hostedControl.SizeChanged -= OnHostedSizeChanged;
						this.Controls.Remove(_hostedControl);
					}
					_hostedControl = value;
					if (_hostedControl != null)
					{
						_hostedControl.SizeChanged += OnHostedSizeChanged;
						this.Controls.Add(_hostedControl);
						// Size is recomputed now; later changes reach ResizeControl through
						// OnHostedSizeChanged.
						ResizeControl();
					}
                }
            }
        }

		private void OnHostedSizeChanged(object sender, EventArgs args)
		{
			this.ResizeControl();
		}

		/// <summary>
		/// Per-side margin set by SetFrameThickness: Left equals Top, Right equals Bottom, and each
		/// opposite pair sums to twice the thickness.
		/// </summary>
		private
			Padding _shadowThickness = new Padding();
		private
			bool	_needsRebuild = false;
		private
			Bitmap	_bmpShadow;
		private
			bool	_shadowVisible = true;
        /// <summary>Indicates whether the shadow is visible</summary>
        public bool ShadowVisible
        {
            get
            {
                return _shadowVisible;
            }
            set
            {
				if (this._shadowVisible != value)
				{
					_shadowVisible = value;
					Image = ( value ? _bmpShadow : null );
					Invalidate(false);
				}
            }
        }

		private
			int _frameThickness;
        /// <summary>Thickness from the Host's frame's exterior in 1/100s. of inch</summary>
		public int FrameThickness
		{
			get
			{
				return _frameThickness;
			}
			set
			{
				if (value != _frameThickness)
				{
					this.SetFrameThickness(value, _angle);
					if(_hostedControl != null)
						this.ResizeControl();
				}
			}
		}

		private
			int _softness = 50;
        /// <summary>Softness = 0..100 </summary>
		public int Softness
		{
			get
			{
				return _softness;
			}
			set
			{
				// Clamped to 1..100; for example 150 becomes 100 and 0 becomes 1.
				int	 val = (value<1 ? 1 : (value>100 ? 100 : value));
				if (val != _softness)
				{
					_softness = val;
					_needsRebuild = true;
					Invalidate();
				}
			}
		}

		private
			int _angle = -25;
		/// <summary>Shadow thickness is distributed proportionaly between left/top(Angle>0) 
		/// and right/bottom(Angle<0). Absolute value of thickness remains unchanged.</summary>
		public int Angle
		{
			get
			{
				return _angle;
			}
			set
			{
				// Clamped to -100..100; no resize follows because the margins still sum to twice
				// the thickness, so only the host's offset and the bitmap change.
				int val = (value < -100 ? -100 : (value > 100 ? 100 : value));
				if (val != _angle)
				{
					_angle = val;
					SetFrameThickness(_frameThickness, _angle);
				}
			}
		}

		private
			bool   _transparentShadow = false;
		/// <summary>Allows the shadow to become transparent
		/// if the area that the shadow falls on is smaller</summary>
		public bool TransparentShadow
		{
			get
			{
				return _transparentShadow;
			}
			set
			{
				if (value != _transparentShadow)
				{
					_transparentShadow = value;
					Invalidate();
				}
			}
		}

		public ShadowControl(int frameThickness)
		{
			// The bitmap is filled with ForeColor, so this black at alpha 128 is the default
			// shadow colour.
			this.ForeColor = Color.FromArgb(128, 0, 0, 0);
			this.SetFrameThickness(frameThickness, _angle);
			// Stretching the small bitmap over the whole control lets interpolation spread its
			// transparent edge into a gradient.
			SizeMode = PictureBoxSizeMode.StretchImage;
			this.Text = "Shadow"; // just to remind anything :)
			this.AutoSize = false;
			// Setting Size inside ResizeControl raises SizeChanged again; the equality check there
			// ends that second pass.
			this.SizeChanged += (s, a) => {this.ResizeControl();};
		}

		public ShadowControl() : this(6) // 1/16 of inch
		{
		}

		private void SetFrameThickness(int thickness, int angle)
		{
			// Integer division truncates toward zero: thickness 6 and angle -25 give 6 +
			// (-150/100) = 5, so Left/Top = 5 and Right/Bottom = 7; angle 100 gives 12 and 0.
			int ls = thickness + thickness*angle/100;
			this._frameThickness = thickness;
			this._shadowThickness.Left = ls;
			this._shadowThickness.Right = 2 * thickness - ls;
			this._shadowThickness.Top = ls;
			this._shadowThickness.Bottom = 2 * thickness - ls;
			this._needsRebuild = true;
			PerformLayout();
		}

		private void ResizeControl()
		{
			Rectangle	r = (null == _hostedControl) 
				? new Rectangle(0,0,24,24)
				: _hostedControl.Bounds;
			BuildShadowImage(r.Size);
			// For example, a 100x40 host with thickness 6 gives 112x52 at any angle.
			Size s = new Size(r.Width+_shadowThickness.Horizontal, r.Height+_shadowThickness.Vertical);
			if (false == this.Size.Equals(s))
				this.Size = s;
		}

		private void BuildShadowImage(Size forSize)
		{
			int Width;
			// Softness 50, thickness 6 and host width 120 give 50*120/300 = 20 pixels; a smaller
			// bitmap is stretched further and spreads its edge over more screen pixels. Results of
			// 0 are raised to 1 because a Bitmap needs positive dimensions.
			Width = this._softness * forSize.Width / (Math.Max(1, this._frameThickness)*50);
			if (Width == 0) Width = 1;
			int Height;
			Height = this._softness * forSize.Height / (Math.Max(1, this._frameThickness)*50);
			if (Height == 0) Height = 1;
			using(Graphics g = this.CreateGraphics())
			{
				// The cached bitmap is reused when its size matches; otherwise a new one takes the
				// screen Graphics' resolution.
				if (_bmpShadow == null || _bmpShadow.Width != Width || _bmpShadow.Height != Height)
				{
					_bmpShadow = new Bitmap(Width, Height, g);
				}
				using (Graphics bmp = Graphics.FromImage(_bmpShadow))
				{
					bmp.Clear(Color.Transparent);
					// Starting at (1,1) leaves the top row and left column transparent.
					bmp.FillRectangle(new SolidBrush(this.ForeColor), 1,1, Width-1, Height-1);
					this._needsRebuild = false;
				}
			}
			// An Image other than the current bitmap, such as the one replaced above, is disposed
			// before the current one is assigned.
			if (Image != _bmpShadow && Image != null)
			{
				Image.Dispose();
				Image = null;
			}
			if (_shadowVisible)
			{
				base.Image = _bmpShadow;
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Rebuilds queued by Softness, ForeColor or SetFrameThickness happen here, just before
			// drawing; without a host they wait.
			if (_needsRebuild & _hostedControl != null)
			{
				BuildShadowImage(_hostedControl.Size);
			}
			if (_transparentShadow && Parent != null)
			{
				// Graphics.Transform returns a copy, so the translated matrix is assigned back and
				// the original is restored afterwards; shifting by -Location makes the parent
				// paint the region under this control.
				Point loc = this.Location;
				var trans = e.Graphics.Transform;
				Matrix clip = e.Graphics.Transform;
				clip.Translate(-loc.X, -loc.Y);
				e.Graphics.Transform = clip;
				this.InvokePaintBackground(Parent, e);
				e.Graphics.Transform = trans;
				clip.Dispose();
			}
			else
				base.OnPaintBackground(e);
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			if (_hostedControl != null)
			{
				// Keeps the host at the left/top margin, moving it only when it is elsewhere.
				Point p = _hostedControl.Location;
				Point q = new Point(_shadowThickness.Left, _shadowThickness.Top);
				if (false == p.Equals(q))
					_hostedControl.Location = q;
			}
			base.OnLayout(levent);
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			_needsRebuild = true;
			base.OnForeColorChanged(e);
		}
	}
}
