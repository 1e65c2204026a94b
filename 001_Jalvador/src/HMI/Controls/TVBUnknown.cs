/*
 * A control that paints a red-framed, textured box with its Name centred and an optional Message
 * in the bottom-right corner. Each text sits on a white patch. The brushes, the pen and the
 * texture are static, so every instance shares them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Jalvador.HMI.Controls
{
    public class TVBUnknown : Control
    {
        private static Color _color = Color.Red;
        private static TextureBrush _bkgBrush;
        private static Pen _framePen;
        private static SolidBrush _nameBrush = new SolidBrush(Color.Black);
        private static SolidBrush _messageBrush = new SolidBrush(Color.DarkGray);
	    private static SolidBrush _whiteBrush = new SolidBrush(Color.White);

        private string _message;
        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                _message = value;
                // MessageChanged is raised on every assignment, even when the value is unchanged.
                // The setter does not repaint the control.
                if (MessageChanged != null)
                {
                    MessageChanged(this, System.EventArgs.Empty);
                }
            }
        }

        public event System.EventHandler MessageChanged;

        /// <summary>
        /// Builds the 4x4 tile that the texture brush repeats over the background. Both the frame
        /// and the pattern use _color.
        /// </summary>
        static TVBUnknown()
        {
            _framePen = new Pen(_color, 1);

            Bitmap dot = new Bitmap(4, 4);

            using (Graphics graphics = Graphics.FromImage(dot))
            {
                graphics.Clear(Color.White);
                graphics.DrawLine(_framePen, 0, 1, 2, 3); // draw " \ " shape
                graphics.DrawLine(_framePen, 3, 0, 3, 0); // draw  " ."
            }

            _bkgBrush = new TextureBrush(dot);
        }

        public TVBUnknown()
        {
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            Rectangle r = this.ClientRectangle;
            // Insets by one pixel on each side, so the fill and the frame sit just inside the
            // client area.
            r.Inflate(-1, -1);

            pevent.Graphics.FillRectangle(TVBUnknown._bkgBrush, r);
            pevent.Graphics.DrawRectangle(TVBUnknown._framePen, r);
            // draws the dots background and colored frame
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            Rectangle r = this.ClientRectangle;
            Graphics g = pevent.Graphics;

            float w_x = 0;
            float w_y = 0;

            // The message is measured first so its white patch is drawn before the name. Its text
            // is drawn last so the name's patch cannot cover it. Its top-left is the client size
            // minus the text size, which puts it in the bottom-right corner. Example: a 100x50
            // control with a 40x12 message puts it at (60,38).
            if (!string.IsNullOrEmpty(this._message))
            {
                SizeF szMessage = g.MeasureString(this._message, this.Font);

                w_y = (r.Height - szMessage.Height);
                w_x = (r.Width - szMessage.Width);

                pevent.Graphics.FillRectangle(TVBUnknown._whiteBrush, (int)w_x - 1, (int)w_y - 1, (int)szMessage.Width - 1, (int)szMessage.Height);
            }

            if (!string.IsNullOrEmpty(this.Name))
            {
                SizeF szName = g.MeasureString(this.Name, this.Font);

                // The name is centred. Example: a 30x12 name in 100x50 goes to (35,19).
                float y = (r.Height - szName.Height) / 2f;
                float x = (r.Width - szName.Width) / 2f;

                pevent.Graphics.FillRectangle(TVBUnknown._whiteBrush, (int)x - 1, (int)y - 1, (int)szName.Width - 1, (int)szName.Height);
            
                g.DrawString(this.Name, this.Font, TVBUnknown._nameBrush, x, y);
            }

            if (!string.IsNullOrEmpty(this._message))
            {
                g.DrawString(this._message, this.Font, TVBUnknown._messageBrush, w_x, w_y);
            }
        }
    }
}
