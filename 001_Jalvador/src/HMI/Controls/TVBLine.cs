/*
 * Draws a single straight line across a control, either horizontal through the vertical middle or
 * vertical through the horizontal middle, in ForeColor with a pen width of Thickness. Changing
 * either property repaints the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvador.HMI.Controls
{
    public class TVBLine : Control
    {

        private Orientation _orientation;
        private Size _DefaultSize = new Size(150, 20);
        private int _thickness = 1;

        public TVBLine()
        {
            InitializeComponent();
            BackColor = System.Drawing.SystemColors.Control;
            ForeColor = System.Drawing.Color.Black;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Disposes a non-null object and returns null in every case, so OnPaint can release and
        /// clear its pen in one assignment.
        /// </summary>
        private static IDisposable DisposeToNull(IDisposable disposable)
        {
            if (disposable != null)
            {
                disposable.Dispose();
                disposable = null;
            }
            return disposable;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Pen p = new Pen(ForeColor, (float)_thickness);

            if (Orientation == Orientation.Horizontal)
            {
                // Integer division centres the line: a height of 20 puts it at y = 10, and a
                // height of 5 puts it at y = 2.
                int i = this.Height / 2;
                e.Graphics.DrawLine(p, 0, i, this.Width, i);
            }
            else
            {
                int i = this.Width / 2;
                e.Graphics.DrawLine(p, i, 0, i, this.Height);
            }

            p = (Pen)DisposeToNull(p);
        }

        public Orientation Orientation
        {
            get { return _orientation; }
            set
            {
                // Invalidate only on a real change, so setting the same value causes no repaint.
                if (_orientation != value)
                {
                    _orientation = value;
                    Invalidate();
                }
            }
        }

        public int Thickness
        {
            get { return _thickness; }
            set
            {
                if (_thickness != value)
                {
                    _thickness = value;
                    Invalidate();
                }
            }
        }
    }
}
