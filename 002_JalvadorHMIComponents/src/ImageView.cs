/*
 * Shows a bitmap in a scrollable panel with a drop shadow: the image box is a child of a larger
 * shadow box, whose stretched semi-transparent bitmap shows around the image. Load sizes both
 * boxes from the image. UpdateSize keeps the shadow box centred in the panel, or pinned to the
 * top-left when it does not fit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Jalvador.HMIComponents
{
    public class ImageView : Panel
    {
        private const
		int _shadowFrameThickness = 6; // 1/16"

        private
		PictureBox _view;
        private
		PictureBox _shadow;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public ImageView()
		{
			this.SetStyle(ControlStyles.ContainerControl|ControlStyles.FixedWidth|ControlStyles.FixedHeight|ControlStyles.Selectable, true);
			_view = new PictureBox();
			_view.Dock = DockStyle.None;
			// AutoSize makes the box take the image's size, which Load reads back through Bounds.
			_view.SizeMode = PictureBoxSizeMode.AutoSize;

			_shadow = new PictureBox();
			_shadow.Visible = false;
			_shadow.SizeMode = PictureBoxSizeMode.StretchImage;

            _view.Anchor = AnchorStyles.Left | AnchorStyles.Top;
			this.Controls.Add(_shadow);
			_shadow.Controls.Add(_view);

			this.UpdateSize(this.Size);
			_view.Visible = true;
			this.AutoScroll = true;
		}

		public void Load(Bitmap image)
		{
			_shadow.Visible = false;
			_view.Image = image;
			Rectangle r = _view.Bounds;
			int shadowW, shadowH;
			// The shadow bitmap is a tenth of the image: a 200x100 image gives 20x10, stretched
			// over a 215x115 shadow box with the image at (6,6).
			shadowW = r.Width / 10;
			shadowH = r.Height / 10;
			// Images of 16 pixels or less in either dimension get no shadow bitmap.
			if (r.Width > 16 && r.Height > 16)
			{
				using (Graphics g = _shadow.CreateGraphics())
				{
					Bitmap img = new Bitmap(shadowW, shadowH, g);
					using (Graphics myg = Graphics.FromImage(img))
					{
						myg.Clear(Color.Transparent);
						myg.FillRectangle(new SolidBrush(Color.FromArgb(128, 0, 0,0)), 1, 1, shadowW-1, shadowH-1);
						_shadow.Image = img;
					}
				}
			}
			else
				_shadow.Image = null;
			Size s = new Size(r.Width+2*_shadowFrameThickness+3, r.Height+2*_shadowFrameThickness+3);
			_view.Location = new Point(_shadowFrameThickness, _shadowFrameThickness);
			_shadow.Size = s;
	        this.UpdateSize(this.Size);

			_shadow.Visible = true;
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			try
			{
				// Any exception from the base handler or the repositioning is discarded.
				base.OnSizeChanged(e);
				this.UpdateSize(this.Size);
			}
			catch(Exception)
			{}
		}

        private void UpdateSize(Size newSize)
		{
			Size ss = this._shadow.Size;
			// For example, a 215x115 shadow box in a 400x300 panel lands at (92,92); negative
			// offsets are clamped to 0, and adding AutoScrollPosition (zero or negative) moves the
			// box with the scrolled content.
			Point po = new Point((newSize.Width-ss.Width)/2, (newSize.Height-ss.Height)/2);
			if (po.X < 0) po.X = 0;
			if (po.Y < 0) po.Y = 0;
			po.X += this.AutoScrollPosition.X;
			po.Y += this.AutoScrollPosition.Y;
			this._shadow.Location = po;
		}
	}// end of class
}// end of NS
