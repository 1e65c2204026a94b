/*
 * Draws a framed progress bar into an offscreen bitmap, then copies that bitmap to the screen in
 * one DrawImage call. Setting Value clamps it into the minimum..maximum range and triggers a
 * repaint. The bitmap and its Graphics are created on the first paint and dropped on every resize,
 * so the next paint rebuilds them at the new size. Orientation chooses whether the bar grows left
 * to right or from the bottom up.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// TVBA_ProgressBar control
    /// </summary>
    public class TVBProgressBar : Control
    {
        /// <summary>
        /// Buffer sized to the whole control; null until the first paint and again after each
        /// resize.
        /// </summary>
        Image offscreenImage;
        /// <summary>
        /// Drawing surface over offscreenImage, created and disposed together with it.
        /// </summary>
        Graphics offscreen;

        #region Properties

        private Orientation _orientation;
        public Orientation Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                _orientation = value;
            }
        }

        /// <summary>
        /// With minimum left at 0 and maximum at 100, the bar starts at 40 percent.
        /// </summary>
        int value = 40;
        public int Value
        {
            get
            {
                return value;
            }
            set
            {
                // Clamps against the current limits: with 0..100, a value of 150 becomes 100 and
                // -5 becomes 0. Changing Minimum or Maximum afterwards does not re-clamp the
                // stored value.
                this.value = Math.Min(this.maximum, Math.Max(this.minimum, value));
                Invalidate();
            }
        }

        int minimum;
        public int Maximum
        {
            get
            {
                return maximum;
            }
            set
            {
                maximum = value;
            }
        }

        int maximum = 100;
        public int Minimum
        {
            get
            {
                return minimum;
            }
            set
            {
                minimum = value;
            }
        }

        /// <summary>
        /// Gap in pixels between the frame and the bar, applied on every side.
        /// </summary>
        private int _padding = 2;
        public int Padding
        {
            get
            {
                return _padding;
            }
            set
            {
                _padding = value;
            }
        }

        #endregion

        Size _DefaultSize = new Size(150, 20);

        public TVBProgressBar()
        {
            InitializeComponent();
            BackColor = System.Drawing.SystemColors.Control;
            ForeColor = System.Drawing.Color.DarkBlue;

        }

        void InitializeComponent()
        {
            SuspendLayout();
            Resize += new EventHandler(ProgressBar_Resize);
            ResumeLayout(false);
        }

        /// <summary>
        /// Assigning null to the parameter clears only the local copy, so callers must store the
        /// returned value, which is always null.
        /// </summary>
        static IDisposable DisposeToNull(IDisposable disposable)
        {
            if (disposable != null)
            {
                disposable.Dispose();
                disposable = null;
            }
            return disposable;
        }

        private void ProgressBar_Resize(object sender, EventArgs e)
        {
            // Releasing the buffer here makes the next OnPaint allocate one that matches the new
            // Width and Height.
            offscreenImage = (Image)DisposeToNull(offscreenImage);
            offscreen = (Graphics)DisposeToNull(offscreen);
        }

        void CreateOffscreen()
        {
            offscreenImage = new Bitmap(Width, Height);
            offscreen = Graphics.FromImage(offscreenImage);
        }

        /// <summary>
        /// Left empty so the control is not erased before OnPaint. OnPaint fills the background
        /// itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Do nothing
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            if (offscreenImage == null)
            {
                CreateOffscreen();
            }

            // The area around the bar uses the system control colour. BackColor is used only for
            // the empty track inside the frame.
            Brush brush = new SolidBrush(SystemColors.Control);
            // The background fill follows the clip rectangle, the frame and bar follow the client
            // area, and the whole buffer is then copied to the screen.
            offscreen.FillRectangle(brush, e.ClipRectangle);
            brush.Dispose();

            Pen pen = new Pen(SystemColors.WindowFrame);
            offscreen.DrawRectangle(pen, ClientRectangle);
            pen.Dispose();

            // Draw the 'Progress'
            Rectangle rect = new Rectangle(ClientRectangle.Left + _padding, 
                                            ClientRectangle.Top + _padding, 
                                            ClientRectangle.Width - (_padding<<1),
                                            ClientRectangle.Height - (_padding<<1));
            // A value at or above the maximum draws a full bar. This branch also covers minimum
            // equal to maximum: Value clamps to that limit, so the fraction below never divides by
            // zero.
            if (this.value < this.maximum)
            {
                brush = new SolidBrush(this.BackColor);
                offscreen.FillRectangle(brush, rect);
                brush.Dispose();
                // Value can sit below minimum only when Minimum was raised after Value was set. In
                // that case only the empty track is drawn.
                if (this.value >= this.minimum)
                {
                    // Partial
                    int x = rect.Left;
                    int y = rect.Top;
                    double h = rect.Height;
                    double w = rect.Width;
                    // Fraction of the range covered. For example, value 40 in 0..100 gives 0.4. A
                    // 150x20 control with padding 2 has a 146x16 inner rect, so a horizontal bar
                    // comes out 58 pixels wide after truncation.
                    double v = (double)(this.value - this.minimum) / (double)(this.maximum - this.minimum);
                    if (_orientation == Orientation.Horizontal)
                    {
                        w *= v;
                    }
                    else
                    {
                        h *= v;
                        // Vertical bars grow up from the bottom edge. With height 16 at 0.4, h
                        // truncates to 6, and y is rect.Bottom (18) minus 6, which is 12.
                        y = rect.Bottom - (int)h;
                    }
                    brush = new SolidBrush(this.ForeColor);
                    offscreen.FillRectangle(brush, x, y, (int)w, (int)h);
                    brush.Dispose();
                }
            }
            else
            {
                Brush forcolorBrush = new SolidBrush(this.ForeColor);
                // Completed
                offscreen.FillRectangle(forcolorBrush, rect);
                forcolorBrush.Dispose();
            }
            // Copies the whole buffer to the screen, not just the clip rectangle.
            e.Graphics.DrawImage(offscreenImage, 0, 0);
        }
    }
}
