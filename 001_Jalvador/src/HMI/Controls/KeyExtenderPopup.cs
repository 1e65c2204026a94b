/*
 * Builds a small pop-up keypad of extra keys around a key the user is holding, and shows it in its
 * own native window. KeyExtenderPopup creates a KeyExtenderPopupContent and asks it to choose a
 * 3x3 arrangement of the extra keys that fits on the primary screen. That call also loads the
 * chosen keys and returns the screen rectangle for them. That rectangle then sizes a topmost,
 * non-activating popup window, so the layout must be built before Create is called. The content is
 * reparented into the window and presses whatever key is under the cursor. The content captures
 * the mouse while it moves, and on release it closes the owner, which destroys the window and
 * raises Closed.
 */
using System;
using System.Collections.Generic;
using Jalvador.HMI.Support;
using System.Windows.Forms;
using System.Drawing;

namespace Jalvador.HMI.Controls
{
    class KeyExtenderPopupContent : KeypadBase
    {
        public KeyExtenderPopupContent(KeyExtenderPopup owner, Rendering.DefaultRenderParamDictionary defaultRenderParams)
            : base(defaultRenderParams)
        {
            _owner = owner;
        }

        /// <summary>
        /// Taking mouse capture on the first move means the content keeps getting mouse events even
        /// after the pointer leaves it. A release anywhere still reaches OnMouseUp and closes the
        /// popup.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!this.Capture)
            {
                this.Capture = true;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_owner != null)
            {
                _owner.Close();
            }
        }

        private KeyExtenderPopup _owner;

        /// <summary>
        /// Tries each 3x3 arrangement in s_buttonLayout in order, places it so that key 0 lands
        /// exactly on the pivot (the pressed key's screen rectangle), and keeps the first one lying
        /// wholly inside the screen area. If none fits, it keeps the one with the largest on-screen
        /// overlap. Only the used part of the chosen grid is then loaded as a LayoutDef, and its
        /// screen rectangle is returned for the window.
        /// </summary>
        internal Rectangle CreateAndLoadLayout(Rectangle pivot, LayoutDef.Row keys, int btnHGap, int btnVGap, Rendering.RenderParamDictionary rpBase)
        {
            // An empty key list yields an empty rectangle and loads no layout.
            if (keys == null || keys.Keys.Count == 0)
            {
                //no keys.
                return new Rectangle(0, 0, 0, 0);
            }

            Size screenSize = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Size;

            // The screen test uses a rectangle of the working-area size placed at the origin.
            Rectangle rawScreenArea = new Rectangle(0, 0, screenSize.Width, screenSize.Height);
            Point zeroPos = pivot.Location;
            Rectangle layout = pivot;
            Rectangle layoutScreen = pivot;
            int foundIndex = 0;
            int foundArea = 0;
            // Each arrangement takes 9 bytes of the table, so the arrangement count is its length
            // divided by 9.
            int layouts = KeyExtenderPopupContent.s_buttonLayout.Length / 9;

            //look through the extender layouts for one with a center
            //button existing at pivot on-screen.
            for (int lo = 0; lo < layouts; lo++)
            {
                Point ptZeroElement;
                int loOffset = lo * 9;
                // The screen rectangle turns grid cells into pixels, with one cell per pivot size
                // plus gap, and shifts by the gap so the outer margin is included. Example: pivot
                // at (100,200), 40x30, gaps 4, extents X=0,Y=0,W=3,H=2, key 0 at cell (1,1) gives
                // X=100-44-4=52, Y=200-34-4=162, W=3*44+4=136, H=2*34+4=72. The cell of key 0 then
                // starts at 52+4+44=100, the pivot's X.
                Rectangle layout2 = this.GetLayoutExtents(loOffset, keys.Keys, out ptZeroElement);
                //calc actual on-screen area.
                Rectangle layoutScreen2 = new Rectangle(
                    pivot.X + (layout2.X - ptZeroElement.X) * (pivot.Width + btnHGap) - btnHGap,
                    pivot.Y + (layout2.Y - ptZeroElement.Y) * (pivot.Height + btnVGap) - btnVGap,
                    (layout2.Width * (pivot.Width + btnHGap)) + btnHGap,
                    (layout2.Height * (pivot.Height + btnVGap)) + btnVGap);

                //pick screen area
                if (rawScreenArea.Contains(layoutScreen2))  //just go with it.
                {
                    // A fully visible arrangement wins at once; later ones are not tried.
                    layout = layout2;
                    layoutScreen = layoutScreen2;
                    foundIndex = loOffset;
                    break;
                }

                //otherwise find what fits most.
                //area.
                Rectangle isection = rawScreenArea;
                isection.Intersect(layoutScreen2);

                if (lo == 0)
                {
                    // The first arrangement seeds the best result even if none of it is on screen,
                    // so some layout is always chosen.
                    foundArea = isection.Width * isection.Height;
                    zeroPos = ptZeroElement;
                    layout = layout2;
                    layoutScreen = layoutScreen2;
                    foundIndex = loOffset;
                    continue;
                }

                //keep the layout with the largest on-screen intersection.
                if (isection.Width > 0 && isection.Height > 0 && foundArea < isection.Width * isection.Height)
                {
                    // A later arrangement replaces the best only with a strictly larger non-empty
                    // overlap, so ties keep the earlier one.
                    foundArea = isection.Width * isection.Height;
                    zeroPos = ptZeroElement;
                    layout = layout2;
                    layoutScreen = layoutScreen2;
                    foundIndex = loOffset;
                }

            }//loop all layouts.


            //Shrink used area to save memory..
            LayoutDef.Row[] layoutRows = new LayoutDef.Row[layout.Height];
            // Copies only the rows and columns inside the extents of the chosen arrangement. The
            // table offset is foundIndex plus row*3 plus column within the 3x3 grid.
            for (int shrH = 0; shrH < layout.Height; shrH++)
            {
                int start = foundIndex + ((layout.Y + shrH) * 3) + layout.X;

                List<KeyDef> shrLayoutRow = new List<KeyDef>(layout.Width);
                for (int shrW = 0; shrW < layout.Width; shrW++)
                {
                    // Grid cells holding an index beyond the supplied keys still fall inside the
                    // extents. They get a blank KeyDef so every row stays as wide as the extents.
                    if (s_buttonLayout[start] < keys.Keys.Count)
                    {
                        shrLayoutRow.Add(keys.Keys[s_buttonLayout[start]]);
                    }
                    else
                    {
                        shrLayoutRow.Add(new KeyDef(null, null, null, null, 1, 1, 1, 0, null, null));
                    }
                    ++start;
                }
                //shrink the row
                layoutRows[shrH] = new LayoutDef.Row(shrLayoutRow);
            }
            // The control takes the pixel size of the chosen screen rectangle, margins included.
            this.Size = layoutScreen.Size;
            LayoutDef ref2 = new LayoutDef("popup", layoutRows,
                new int[] { btnHGap, btnVGap, btnHGap, btnVGap },
                btnHGap,
                btnVGap,
                rpBase
            );
            //load the layout.
            if (ref2 != null)
            {
                this.LoadLayoutDef(ref2);
            }

            return layoutScreen;
        }

        /// <summary>
        /// Calculate area of a 3x3 array filled with indexes in keys to determine element rectangle and center.
        /// </summary>
        /// <param name="layoutIndex">-1 defines a arbitrary array</param>
        /// <param name="keys"></param>
        /// <param name="ptZeroElement"></param>
        /// <returns></returns>
        Rectangle GetLayoutExtents(int layoutIndex, List<KeyDef> keys, out Point ptZeroElement)
        {
            // Works out the bounding box, in grid cells, of every cell whose table entry is a
            // valid key index for this key count. It also finds the cell holding index 0, which
            // the caller aligns with the pivot. Example: with 2 keys, only cells holding 0 or 1
            // count, so the box spans just those two cells. Callers pass a non-empty list, so
            // index 0 is always in range and the box is never empty.
            int countKeys = (byte)keys.Count;
            int ix_min = 255; int ix_max = 0;
            int iy_min = 255; int iy_max = 0;

            int index_center_x = 0;
            int index_center_y = 0;

            for (int i = 0; i < 9; i++)
            {
                byte ii = s_buttonLayout[i + layoutIndex];

                // Cell i sits in row-major order: column i%3, row i/3.
                int xx = (i % 3);
                int yy = (i / 3);

                if (ii < countKeys)
                {
                    if (ix_min > xx)
                    {
                        ix_min = xx;
                    }
                    if (ix_max < xx)
                    {
                        ix_max = xx;
                    }

                    if (iy_min > yy)
                    {
                        iy_min = yy;
                    }
                    if (iy_max < yy)
                    {
                        iy_max = yy;
                    }
                }

                // If no cell holds 0, the zero element stays at (0,0).
                if (ii == 0)
                {
                    index_center_x = xx;
                    index_center_y = yy;
                }

            }//loop via available physical buttons

            ptZeroElement = new Point(index_center_x, index_center_y);
            return new Rectangle(ix_min, iy_min, ix_max - ix_min + 1, iy_max - iy_min + 1);
        }

        /// <summary>
        /// The table holds 3x3 grids stored back to back in row-major order. Each byte is the index
        /// of the key shown in that cell.
        /// </summary>
        static byte[] s_buttonLayout = {
              8, 7, 4, 5, 2, 1, 6, 3, 0,
              7, 6, 8, 2, 1, 4, 3, 0, 5,
              4, 2, 1, 5, 3, 0, 6, 7, 8,
              2, 1, 3, 4, 0, 5, 6, 7, 8,
              1, 2, 4, 0, 3, 5, 8, 7, 6,
              4, 5, 8, 1, 2, 6, 0, 3, 7,
              4, 1, 0, 5, 2, 3, 6, 7, 8,
              1, 0, 2, 3, 4, 5, 6, 7, 8,
              0, 1, 2, 3, 4, 5, 6, 7, 8,
        };
    }

    class KeyExtenderPopup : CustomWindow
    {
        public event System.EventHandler Closed;

        private KeyExtenderPopupContent _content;
        public KeyExtenderPopupContent Content
        {
            get { return _content; }
            private set { _content = value; }
        }

        /// <summary>
        /// Builds and lays out the content before creating the window, because the window is
        /// created at the rectangle the content returns. The pivot is the pressed key's draw
        /// rectangle converted to screen coordinates. If creating the window fails, the content is
        /// disposed and Content is left null.
        /// </summary>
        public KeyExtenderPopup(KeypadBase parent, KeypadBase.Key k, LayoutDef.Row keys, int btnHGap, int btnVGap, Rendering.RenderParamDictionary rp)
        {
            Content = new KeyExtenderPopupContent(this, parent.Renderer.DefaultRenderParams);
            Content.Font = parent.Font;

            Content.Anchor = AnchorStyles.None;
            // The background is derived from the parent's colour so the popup stands out against
            // the keypad under it.
            Content.BackColor = Utilities.GetDestinguishableColor(0.15f, 0.40f, parent.BackColor);

            // The parent's layout set is copied to the content before its layout is created.
            Content.SetLayouts(parent.LayoutSet);

            //content auto-resizes itself..
            Rectangle rect = Content.CreateAndLoadLayout(
                parent.RectangleToScreen(k.DrawRect), keys, btnHGap, btnVGap, rp);

            //create window..
            if (this.Create("KeyExtenderPopupContent",
                Win32.WindowStyles.WS_CLIPCHILDREN | Win32.WindowStyles.WS_POPUP,
                Win32.WindowStylesEx.WS_EX_NOACTIVATE | Win32.WindowStylesEx.WS_EX_TOOLWINDOW | Win32.WindowStylesEx.WS_EX_TOPMOST,
                rect, parent.Handle))
            {
                this.AddChild(Content.Handle);

                // Pressing the key under the current cursor position lets a press that opened the
                // popup carry straight on into it.
                Point mouse_point = Content.PointToClient(System.Windows.Forms.Control.MousePosition);
                Content.TryPressKey(mouse_point.X, mouse_point.Y);
            }
            else
            {
                Content.Dispose();
                Content = null;
            }
        }

        /// <summary>
        /// Destroying the window reaches OnDestroy through the base window procedure, and OnDestroy
        /// raises Closed.
        /// </summary>
        public void Close()
        {
            this.Destroy();
        }

        public void Show()
        {
            this.Show(Win32.ShowWindowCommands.Show);
        }

        protected override void OnDestroy()
        {
            FireClosedEvent();
            base.OnDestroy();
        }

        public bool IsWindowCreated
        {
            get
            {
                return this.m_hwnd != IntPtr.Zero;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The window is destroyed before the content is disposed, so Closed is raised
                // while Content is still set.
                this.Destroy();

                if (this.Content != null)
                {
                    this.Content.Dispose();
                    this.Content = null;
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Returns 1 without filling, so the base class's background fill is skipped for this
        /// window.
        /// </summary>
        protected override IntPtr OnEraseBackground(IntPtr hDC)
        {
            return CustomWindow.s_lresult1;
        }


        private void FireClosedEvent()
        {
            if (Closed != null)
            {
                Closed(this, System.EventArgs.Empty);
            }
        }

    }
}
