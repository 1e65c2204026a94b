/*
 * Hosts a Shape as a Windows Forms control whose colour, text and alignment properties read and
 * write the shape and then repaint. The constructor attaches the control as the shape's change
 * handler and runs it once. From then on the control's size and location follow the shape's
 * bounds, and a copy shifted to local coordinates, offset_shape, is what gets painted. Mouse
 * presses flip the pressed flag on both shapes to redraw the border.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;


namespace Jalvador.HMI.Controls
{
    class ShapeControl : Control
    {
        Shape shape;
        Shape offset_shape;

        public override Color BackColor
        {
            get
            {
                return shape.BackColor;
            }
            set
            {
                shape.BackColor = value;
                Invalidate();
            }
        }
        public override Color ForeColor
        {
            get
            {
                return shape.ForeColor;
            }
            set
            {
                shape.ForeColor = value;
                Invalidate();
            }
        }
        public Color OutsideColor
        {
            get
            {
                return shape.OutsideColor;
            }
            set
            {
                shape.OutsideColor = value;
                Invalidate();
            }
        }

        public Color BorderColor
        {
            get
            {
                return shape.BorderColor;
            }
            set
            {
                shape.BorderColor = value;
                Invalidate();
            }
        }
        public override string Text
        {
            get
            {
                return shape.Text;
            }
            set
            {
                shape.Text = value;
                Invalidate();
            }
        }
        public Shape.TextVerticalAlignments TextVerticalAlignment
        {
            get
            {
                return shape.TextVerticalAlignment;
            }
            set
            {
                shape.TextVerticalAlignment = value;
                Invalidate();
            }
        }
        public Shape.TextHorizontalAlignments TextHorizontalAlignment
        {
            get
            {
                return shape.TextHorizontalAlignment;
            }
            set
            {
                shape.TextHorizontalAlignment = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Bounds (30,50,100,40) give a 100×40 client area at (30,50) and an offset_shape whose
        /// bounds start at (0,0), matching the control's own coordinates.
        /// </summary>
        protected void OnShapeChanged(object s, EventArgs e)
        {
            ClientSize = shape.bounds.Size;
            this.Location = new Point(shape.bounds.X, shape.bounds.Y);
            offset_shape = shape - this.Location;

            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
			// offset_shape is built by OnShapeChanged; until that has run nothing is painted.
			if(offset_shape != null)
			{
				offset_shape.Fill(e, this.ForeColor, this.BackColor, OutsideColor);

				if (Text.Length > 0)
				{
					using (Brush textbrush = new SolidBrush(this.ForeColor))
					{
						SizeF size = e.Graphics.MeasureString(Text, this.Font);
						// Rounded up so the measured text is not clipped by integer truncation.
						Rectangle TextRect = new Rectangle(0, 0, (int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
						Rectangle r = this.ClientRectangle;

						switch (this.TextVerticalAlignment)
						{
							case Shape.TextVerticalAlignments.TextVerticalAlignCentre:
								Rectangle shapebounds = shape.bounds;
								// Centred on the shape's height with integer division: height 40
								// and text height 15 give Y = 12.
								TextRect.Y = (shapebounds.Height - TextRect.Height) / 2;
								break;
							case Shape.TextVerticalAlignments.TextVerticalAlignTop:
								TextRect.Y = 0;
								break;
							case Shape.TextVerticalAlignments.TextVerticalAlignBottom:
								break;
							case Shape.TextVerticalAlignments.TextVerticalAlignStretch:
								break;
						}
						switch (this.TextHorizontalAlignment)
						{
							case Shape.TextHorizontalAlignments.TextHorizontalAlignMiddle:
								// Same centring across the width: width 100 and text width 31 give
								// X = 34.
								TextRect.X = (shape.bounds.Width - TextRect.Width) / 2;
								break;
							case Shape.TextHorizontalAlignments.TextHorizontalAlignLeft:
								TextRect.X = 0;
								break;
							case Shape.TextHorizontalAlignments.TextHorizontalAlignRight:
								break;
							case Shape.TextHorizontalAlignments.TextHorizontalAlignStretch:
								break;
						}

						e.Graphics.DrawString(this.Text, this.Font, textbrush, TextRect);
					}
				}
			}
        }
		
		 protected override void OnPaintBackground(PaintEventArgs e)
        {
		   // Background painting is left to the shape, which paints only when it has three or more
		   // points.
		   shape.FillBackground(e, OutsideColor);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Only shapes with a border have a pressed look, so borderless ones skip the repaint.
            if (shape.BorderThickness > 0)
            {
                shape.ButtonDown = true;
                // Both copies need the flag, because offset_shape is the one painted and it is
                // built from shape by the - operator, which does not carry ButtonDown over.
                offset_shape.ButtonDown = true;
                Invalidate();
            }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (shape.BorderThickness > 0)
            {
                shape.ButtonDown = false;
                offset_shape.ButtonDown = false;
                Invalidate();
            }
        }

        public ShapeControl(Control Parent, Shape shape)
        {
            this.shape = shape;
            this.Parent = Parent;

            // Assigns rather than adds, so this control replaces any earlier handler on the shape.
            shape.OnShapeChanged = new EventHandler(OnShapeChanged); // so the control automatically resizes if an event is changed
            // Runs the handler once to size and place the control and build offset_shape before
            // the first paint.
            OnShapeChanged(Parent, null);
        }
    }
}
