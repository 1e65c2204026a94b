/*
 * Describes a polygon by its points together with colours, text, border thickness and a pressed
 * flag, and paints it with GDI+. Points live in a lazily built PointList whose change callback
 * clears the cached bounding box and forwards to OnShapeChanged, and the bounds are recomputed on
 * the next read. The operators build transformed copies that take the source's style from
 * initialise but get their own points and no change handler. Fill fills from (0,0) to the bounds'
 * size, so it lines up with the polygon when the points are relative to the drawing surface's
 * origin.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvador.HMI.Controls
{
    class Shape
    {
        public Shape() { initialise(null); }
        public Shape(Shape s) { initialise(s); }
        public Shape(Point[] points) { initialise(null); this.points.AddRange(points); }
        public Shape(Shape s, Point[] points) { initialise(s); this.points.AddRange(points); }
        /// <summary>
        /// Adds the rectangle's corners clockwise on screen from the top-left: for (10,20,30,40)
        /// they are (10,20), (40,20), (40,60), (10,60).
        /// </summary>
        public Shape(Rectangle r)
        {
            initialise(null);
            points.AddRange(new Point[] { new Point(r.X, r.Y), new Point(r.X + r.Width, r.Y), new Point(r.X + r.Width, r.Y + r.Height), new Point(r.X, r.Y + r.Height) });
        }
        public Shape(Shape s, Rectangle r)
        {
            initialise(s);
            points.AddRange(new Point[] { new Point(r.X, r.Y), new Point(r.X + r.Width, r.Y), new Point(r.X + r.Width, r.Y + r.Height), new Point(r.X, r.Y + r.Height) });
        }
        public Shape(int CornerRadius, int BorderThickness)
        {
            initialise(null);
            this.CornerRadius = CornerRadius;
            this.BorderThickness = BorderThickness;
        }
        public Shape(int CornerRadius, int BorderThickness, Point[] points) 
        { 
            initialise(null);
            this.CornerRadius = CornerRadius;
            this.BorderThickness = BorderThickness;
            this.points.AddRange(points); 
        }
        public Shape(int CornerRadius, int BorderThickness, Rectangle r)
        {
            initialise(null);
            this.CornerRadius = CornerRadius;
            this.BorderThickness = BorderThickness;
            points.AddRange(new Point[] { new Point(r.X, r.Y), new Point(r.X + r.Width, r.Y), new Point(r.X + r.Width, r.Y + r.Height), new Point(r.X, r.Y + r.Height) });
        }

        // automatically resize when points are changed
        PointList _points;
        /// <summary>
        /// Creates the list on first access and hands it OnPointsChanged, so every Add or AddRange
        /// through this property clears the cached bounds.
        /// </summary>
        PointList points
        {
            get
            {
                if (_points == null)
                {
                    _points = new PointList(new EventHandler(OnPointsChanged));
                }
                return _points;
            }
        }

        /// <summary>
        /// Resetting _bounds to Rectangle.Empty marks the cache stale, and bounds recalculates on
        /// its next read. The sender passed on is the PointList, not this shape.
        /// </summary>
        protected void OnPointsChanged(object s, EventArgs e)
        {
            _bounds = Rectangle.Empty;
            if (OnShapeChanged != null)
                OnShapeChanged(s, e);
        }
        /// <summary>
        /// Grows a rectangle from the first point to cover each later one: points (5,5), (2,8),
        /// (9,1) give (5,5,0,0), then (2,5,3,3), then (2,1,7,7). With no points _bounds stays
        /// Empty.
        /// </summary>
        private void CalculateBounds()
        {
            if (points.Count > 0)
            {
                bool first = true;
                foreach (Point p in points)
                {
                    if (first)
                    {
                        first = false;
                        _bounds = new Rectangle(p.X, p.Y, 0, 0);
                    }
                    else
                    {
                        int x = Math.Min(p.X, _bounds.X),
                            y = Math.Min(p.Y, _bounds.Y),
                            width = Math.Max(p.X, _bounds.X + _bounds.Width),
                            height = Math.Max(p.Y, _bounds.Y + _bounds.Height);

                        _bounds.X = x;
                        _bounds.Y = y;
                        _bounds.Width = width - x;
                        _bounds.Height = height - y;
                    }
                }
            }
        }

        Rectangle _bounds = Rectangle.Empty;
        public Rectangle bounds
        {
            get 
            {
                // Empty doubles as the not-yet-computed marker, so a shape whose true bounds are
                // (0,0,0,0), such as a single point at the origin, is recomputed on each read.
                if (_bounds.Equals(Rectangle.Empty))
                    CalculateBounds();
                return _bounds;
            }
        }


        public static implicit operator Point[](Shape me)
        {
            return me.points.ToArray();
        }

        /// <summary>
        /// Scales every coordinate about the origin and truncates toward zero: (5,7) times 1.5
        /// gives (7,10).
        /// </summary>
        public static Shape operator *(Shape rhs, double scale)
        {
            Shape s = new Shape(rhs);
            foreach (Point p in rhs.points)
            {
                s.points.Add(new Point((int)(p.X * scale), (int)(p.Y * scale)));
            }
            return s;
        }
        /// <summary>
        /// Treats scale and each point as vectors from the origin, adding their angles and
        /// multiplying their lengths, which rotates and scales the shape about (0,0). Example:
        /// (10,0) times (0,2) gives angle π/2 and length 20, so about (0,20) after truncation.
        /// </summary>
        public static Shape operator *(Shape rhs, Point scale)
        {
            double offset_angle = Math.Atan2(scale.Y, scale.X);
            double magnitude = Math.Sqrt(scale.X*scale.X + scale.Y*scale.Y);

            Shape s = new Shape(rhs);
            foreach (Point p in rhs.points)
            {
                double angle = Math.Atan2(p.Y, p.X) + offset_angle;
                double mag = Math.Sqrt(p.X * p.X + p.Y * p.Y) * magnitude;

                s.points.Add(new Point((int)(mag * Math.Cos(angle)), (int)(mag * Math.Sin(angle))));
            }
            return s;
        }
        public static Shape operator +(Shape rhs, Point offset)
        {
            Shape s = new Shape(rhs);
            foreach (Point p in rhs.points)
            {
                s.points.Add(new Point(p.X + offset.X, p.Y + offset.Y));
            }
            return s;
        }
        public static Shape operator -(Shape rhs, Point offset)
        {
            Shape s = new Shape(rhs);
            foreach (Point p in rhs.points)
            {
                s.points.Add(new Point(p.X - offset.X, p.Y - offset.Y));
            }
            return s;
        }

        /// <summary>
        /// With fewer than three points nothing is painted; otherwise the whole clip rectangle is
        /// filled with this shape's BackColor.
        /// </summary>
        public void FillBackground(PaintEventArgs e, Color out_colour)
        {
            if (points.Count <= 2)
            {
                out_colour = Color.Wheat;
                return;
            }
            using (Brush brush = new SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(brush, e.ClipRectangle);
            }
        }

		public void Fill(PaintEventArgs e, Color fore_colour, Color back_colour, Color out_colour)
		{
			// Zero or one point draws nothing, two points draw a single line in fore_colour, and
			// three or more fill a polygon.
			switch(points.Count)
			{
				case 0:
					return;
				case 2: using(Pen p = new Pen(fore_colour))
					{
						Point p1 = points[0], p2 = points[1];
						e.Graphics.DrawLine(p, p1.X, p1.Y, p2.X, p2.Y);
					} break;
				case 1:
					break;
				default:
					using (Brush
						main = new SolidBrush(back_colour), 
						backbrush = new SolidBrush(out_colour )) // colour to fill outside of object
					{
						// The outside colour first covers the bounds-sized area from (0,0), then
						// the polygon is painted over it, so out_colour shows only where the
						// polygon does not reach.
						e.Graphics.FillRectangle(backbrush, 0, 0, bounds.Width, bounds.Height);
						e.Graphics.FillPolygon(main, this);
					}

					// Draw 3d borders
					if (BorderThickness > 0)
					{
						int width = BorderThickness;
						// Half the pen width, so a thick line centred on the edge stays mostly
						// inside the area; thickness 5 gives an offset of 2.
						int BorderOffset = (BorderThickness / 2);
						Pen left_top_pen, right_bottom_pen;
						Rectangle rect;
				
						// When pressed, the right and bottom edges turn white and the frame shifts
						// by the offset, giving a sunken look. When released, all four edges are
						// black.
						if (ButtonDown)
						{
							left_top_pen = new Pen(Color.Black, width);
							right_bottom_pen = new Pen(Color.White, width);

							rect = new Rectangle(BorderOffset, BorderOffset, bounds.Width - BorderOffset, bounds.Height - BorderOffset);
						}
						else
						{
							left_top_pen = new Pen(Color.Black, width);
							right_bottom_pen = new Pen(Color.Black, width);
							rect = new Rectangle(0, 0, bounds.Width - BorderOffset, bounds.Height - BorderOffset);
						}

						e.Graphics.DrawLine(left_top_pen, rect.Left, rect.Top, rect.Right, rect.Top); // top edge
						e.Graphics.DrawLine(right_bottom_pen, rect.Right, rect.Top, rect.Right, rect.Bottom); // right edge
						e.Graphics.DrawLine(right_bottom_pen, rect.Right, rect.Bottom, rect.Left, rect.Bottom); // bottom edge
						e.Graphics.DrawLine(left_top_pen, rect.Left, rect.Bottom, rect.Left, rect.Top); // left edge
					}
					break;
			}
		}
	
        public Color ForeColor;
        public Color BackColor;
        public Color OutsideColor;
        public Color BorderColor;
        public String Text;
        int CornerRadius;
        public int BorderThickness;
        public bool ButtonDown;

        public EventHandler OnShapeChanged;

        /// <summary>
        /// Copies text, corner radius, border thickness and the four colours from s, or sets
        /// system-colour defaults when s is null. Points, ButtonDown, the text alignments and
        /// OnShapeChanged are not copied.
        /// </summary>
        private void initialise(Shape s)
        {
            Text = s == null ? "" : s.Text;
            CornerRadius = s == null ? 0 : s.CornerRadius;
            BorderThickness = s == null ? 0 : s.BorderThickness;
            OutsideColor = s == null ? SystemColors.Control : s.OutsideColor;
            BackColor = s == null ? SystemColors.Control : s.BackColor;
            BorderColor = s == null ? SystemColors.ControlLight : s.BorderColor;
            ForeColor = s == null ? SystemColors.ControlLight : s.ForeColor;
        }

        public enum TextHorizontalAlignments
        {
            TextHorizontalAlignLeft,
            TextHorizontalAlignMiddle,
            TextHorizontalAlignRight,
            TextHorizontalAlignStretch
        }
        public TextHorizontalAlignments TextHorizontalAlignment = TextHorizontalAlignments.TextHorizontalAlignMiddle;
        public enum TextVerticalAlignments
        {
            TextVerticalAlignTop,
            TextVerticalAlignCentre,
            TextVerticalAlignBottom,
            TextVerticalAlignStretch
        }
        public TextVerticalAlignments TextVerticalAlignment = TextVerticalAlignments.TextVerticalAlignTop;
    }
}
