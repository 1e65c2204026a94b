using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// Pens, brushes and images the editor draws its frames, highlights and snap lines with. All of
    /// them follow one theme colour, set through ChangeColorSchemeTo.
    /// </summary>
    public static class UIElements
    {
        static Color _themeColor = Color.FromArgb(0, 120, 215);

        public static Pen PenBoundarySelection { get; private set; }
        public static Pen PenHighlightedComponent { get; private set; }
        public static Pen PenOutlineComponent { get; private set; }
        public static Pen PenSnapSideLine { get; private set; }
        public static Pen PenSnapCenterLine { get; private set; }
        public static Brush BrushHoverComponent { get; private set; }

        static Bitmap _gripperImage;
        static Bitmap _anchorImage;

        public static Bitmap GripperImage
        {
            get { return _gripperImage ?? (_gripperImage = LoadImage("Gripper.png")); }
        }

        public static Bitmap AnchorImage
        {
            get { return _anchorImage ?? (_anchorImage = LoadImage("Anchor.png")); }
        }

        static UIElements()
        {
            ChangeColorSchemeTo(_themeColor);
        }

        static Bitmap LoadImage(string name)
        {
            using (var s = typeof(UIElements).Assembly.GetManifestResourceStream("Jalvador.HMIComponents.Images." + name))
                return new Bitmap(s);
        }

        /// <summary>
        /// Rebuilds every pen and brush in the given colour; the hover brush is a translucent
        /// tint of it.
        /// </summary>
        public static void ChangeColorSchemeTo(Color color)
        {
            _themeColor = color;
            PenBoundarySelection = new Pen(color, 1) { DashStyle = DashStyle.Dot };
            PenHighlightedComponent = new Pen(color, 3);
            PenOutlineComponent = new Pen(Color.FromArgb(96, color), 1) { DashStyle = DashStyle.Dash };
            PenSnapSideLine = new Pen(color, 1);
            PenSnapCenterLine = new Pen(color, 1) { DashStyle = DashStyle.Dash };
            BrushHoverComponent = new SolidBrush(Color.FromArgb(48, color));
        }

        /// <summary>
        /// Returns <paramref name="reuse"/> while it already has the size; otherwise disposes it and
        /// returns a new bitmap of that size made for <paramref name="compatibility"/>. An empty
        /// size gives null.
        /// </summary>
        public static Bitmap ResizeBitmap(Size size, Bitmap reuse, Control compatibility)
        {
            if (size.Width <= 0 || size.Height <= 0)
            {
                if (reuse != null)
                    reuse.Dispose();
                return null;
            }
            if (reuse != null)
            {
                if (reuse.Size == size)
                    return reuse;
                reuse.Dispose();
            }
            if (compatibility != null && compatibility.IsHandleCreated)
            {
                using (Graphics g = compatibility.CreateGraphics())
                    return new Bitmap(size.Width, size.Height, g);
            }
            return new Bitmap(size.Width, size.Height);
        }
    }
}
