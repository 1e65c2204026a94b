using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Imaging;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// The EditorSelection class holds information about the current selected controls in the HMIEditorControl.
    /// The EditorSelection object manages its grippers and the associated visual effects that results from different selection states.
    /// </summary>
    public class EditorSelection : INotifyPropertyChanged
    {
        private const int _gripSize = 11;
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        private List<ControlHost> _selectedControls = new List<ControlHost>();
        private HMIEditorControl _parent;
        private Gripper[] _grippers = new Gripper[8];
        private Rectangle _bounds = new Rectangle();
        private bool _boundsValid; // controls cannot change their bounds directly. Changing bounds will set this variable to false and
        // cause Bounds manager to recalc the union area of the set of selected controls. See Bounds property and CalcBounds
        private Rectangle _lastGripperBounds;
        private IAsyncResult _gripperUpdaterInProgress;

        /* Constructor */
        public EditorSelection(HMIEditorControl parent)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");
            _parent = parent;
            // Initialize grippers
            Bitmap gripperImg = UIElements.GripperImage;
            // The grippers become children of the editor, beside the hosted controls. This is why
            // code that walks _parent.Controls filters for ControlHost.
            for (int n = 0; n < _grippers.Length; n++) // 8 grippers
            {
                _grippers[n] = new Gripper(gripperImg, _gripSize);
                _grippers[n].GripDirection = _dir[n];
                _grippers[n].Visible = false;
                _grippers[n].Parent = _parent;
                _grippers[n].MouseDown += Gripper_MouseDown;
                _grippers[n].BringToFront();
                _grippers[n].Cursor = _cursor[n];
            }
        }
        #region Selection management
        /// <summary>
        /// _dir and _cursor are matched by index, so both arrays must keep the same order and
        /// length of 8. Opposite corners share one diagonal cursor: NW with SE, and SW with NE.
        /// </summary>
        private static Direction[] _dir = new Direction[] { Direction.North, Direction.South, Direction.East, Direction.West, Direction.North | Direction.West,
        Direction.South | Direction.East, Direction.South | Direction.West, Direction.North | Direction.East};
        private static Cursor[] _cursor = new Cursor[] { HMIEditorControl.Cursor_NorthSouth, HMIEditorControl.Cursor_NorthSouth, HMIEditorControl.Cursor_EastWest,
        HMIEditorControl.Cursor_EastWest, HMIEditorControl.Cursor_NorthWest, HMIEditorControl.Cursor_NorthWest, HMIEditorControl.Cursor_NorthEast, HMIEditorControl.Cursor_NorthEast};

        /// <summary>
        /// Add a control to the EditorSelection object
        /// </summary>
        /// <param name="c">The ControlHost object to add to the selection</param>
        internal void Add(ControlHost c)
        {
            if (_selectedControls.Contains(c))
                return;
            _selectedControls.Add(c);
            SubscribeElement(c);
            if (!Visible)
                Visible = true;

            RaiseSelectionChanged();
            // IsEmpty changes only on the move from 0 to 1 control.
            if (_selectedControls.Count == 1)
                NotifyPropertyChanged("IsEmpty");
            NotifyBoundsChanged();
        }
        /// <summary>
        /// Add a list of controls to the EditorSelection object
        /// </summary>
        /// <param name="list">The IEnumerable'ControlHost object to add to the selection</param>
        internal void Add(IEnumerable<ControlHost> list)
        {
            int countBefore = _selectedControls.Count;
            foreach (ControlHost c in list)
            {
                if (!_selectedControls.Contains(c))
                {
                    _selectedControls.Add(c);
                    SubscribeElement(c);
                }
            }
            if (countBefore != _selectedControls.Count)
            {
                if (!Visible)
                    Visible = true;
                RaiseSelectionChanged();
                if (_selectedControls.Count == 0 || countBefore == 0)
                    NotifyPropertyChanged("IsEmpty");
            }
            NotifyBoundsChanged();
        }
        /// <summary>
        /// When a second control joins, the first one also gets the border highlight, because it
        /// had none while it was alone.
        /// </summary>
        private void UpdateControlSelectedState(ControlHost c)
        {
            if (_selectedControls.Count > 1)
            {
                c.SetVisualEffect(ContentHost.VisualEffect.BorderHighlight, true);
                _selectedControls[0].SetVisualEffect(ContentHost.VisualEffect.BorderHighlight, true);
            }
            else
                c.SetVisualEffect(ContentHost.VisualEffect.BorderHighlight, false);
        }
        /// <summary>
        /// Remove a control from the EditorSelection object
        /// </summary>
        /// <param name="c">The ControlHost object to remove from the selection.</param>
        /// <remarks>If the control does not exist in the selection, nothing hasppens.
        /// If the control exists in the selection, and the only control in the list,
        /// then the control will be removed and the result will be that
        /// no control is selected.</remarks>
        internal void Remove(ControlHost c)
        {
            if (_selectedControls.Contains(c))
            {
                _selectedControls.Remove(c);
                UnSubscribeElement(c);
                _boundsValid = false;
                RaiseSelectionChanged();
            }
            if (_selectedControls.Count == 0)
            {
                Visible = false;
                NotifyPropertyChanged("IsEmpty");
            }
            NotifyBoundsChanged();
        }
        /// <summary>
        /// Remove a set of controls from the EditorSelection object
        /// </summary>
        /// <param name="list">The IEnumerable'ControlHost to remove from the selection.</param>
        internal void Remove(IEnumerable<ControlHost> list)
        {
            int countBefore = _selectedControls.Count;
            foreach (ControlHost c in list)
            {
                if (_selectedControls.Contains(c))
                {
                    _selectedControls.Remove(c);
                    UnSubscribeElement(c);
                }
            }
            if (countBefore != _selectedControls.Count)
            {
                if (_selectedControls.Count == 0)
                    Visible = false;
                _boundsValid = false;
                RaiseSelectionChanged();
                if (_selectedControls.Count == 0)
                    NotifyPropertyChanged("IsEmpty");
            }
            NotifyBoundsChanged();
        }
        /// <summary>
        /// Clear the EditorSelection object of any previously selected controls
        /// </summary>
        public void Clear()
        {
            if (_selectedControls.Count > 0)
            {
                foreach (ControlHost c in _selectedControls)
                    UnSubscribeElement(c);
                _selectedControls.Clear();
                _boundsValid = false;
                Visible = false;
                RaiseSelectionChanged();
                NotifyPropertyChanged("IsEmpty");
                NotifyBoundsChanged();
            }
        }
        /// <summary>
        /// Clear selection and set a list of controls as the selection
        /// </summary>
        /// <param name="newSelection">The ControlHost objects to be added as the selection</param>
        internal void Replace(IEnumerable<ControlHost> newSelection)
        {
            bool wasEmpty = IsEmpty;
            if (newSelection == null)
                Clear();
            else
            {
                for (int n = 0; n < _selectedControls.Count;) // remove controls not present in the newSelection list
                {
                    ControlHost c = _selectedControls[n];
                    // This is Enumerable.Contains over newSelection, called once for each selected
                    // control. newSelection is enumerated several times, so it must be a
                    // collection that can be read again.
                    if (!newSelection.Contains(c))
                    {
                        UnSubscribeElement(c);
                        _selectedControls.RemoveAt(n);
                    }
                    else
                        n++;
                }
                // Controls that stay keep their order and new ones are appended. The last one
                // becomes AnchorControl.
                foreach (ControlHost c in newSelection) // add new content host objects to the selection
                {
                    if (!_selectedControls.Contains(c))
                    {
                        SubscribeElement(c);
                        _selectedControls.Add(c);
                    }
                }
                Visible = !IsEmpty;

                // No events are raised when the selection was empty and stays empty.
                if (wasEmpty != IsEmpty) // notify of IsEmpty change 
                {
                    NotifyPropertyChanged("IsEmpty");
                    RaiseSelectionChanged();
                    NotifyBoundsChanged();
                }
                else if (!wasEmpty)
                {
                    RaiseSelectionChanged();
                    NotifyBoundsChanged();
                }
            }
            // Runs even after Clear, so the highlight always matches the final count.
            UpdateHighlightedState();
        }
        /// <summary>
        /// Replace current set of selected controls with a single control (or zero if null was given)
        /// </summary>
        /// <param name="newSelection">The single control to become the current selection</param>
        internal void Replace(ControlHost newSelection)
        {
            bool wasEmpty = IsEmpty;
            if (newSelection == null)
                Clear();
            else
            {
                // A control that is already selected stays in the list and is not subscribed a
                // second time. It is added and subscribed only when it was not in the list.
                for (int n = 0; n < _selectedControls.Count;) // remove controls not the newSelection object
                {
                    ControlHost c = _selectedControls[n];
                    if (!object.ReferenceEquals(c, newSelection))
                    {
                        UnSubscribeElement(c);
                        _selectedControls.RemoveAt(n);
                    }
                    else
                        n++;
                }
                 // if selection is empty.
                if (_selectedControls.Count == 0)
                {
                    SubscribeElement(newSelection);     // add the control (this code may execute in any case, if newSelection was the only object in list then removal above removed it,
                    _selectedControls.Add(newSelection);            // but purpose of loop above was to ensure that no other but [newSelection] were in the list, and now we know it wasn't a part of selection)
                }
                Visible = !IsEmpty;

                if (wasEmpty != IsEmpty) // notify of IsEmpty change 
                {
                    NotifyPropertyChanged("IsEmpty");
                    RaiseSelectionChanged();
                    NotifyBoundsChanged();
                }
                else if (!wasEmpty)
                {
                    RaiseSelectionChanged();
                    NotifyBoundsChanged();
                }
            }
            UpdateHighlightedState();
        }

        private void NotifyBoundsChanged()
        {
            // Location is derived from Bounds, so listeners of either property are told together.
            NotifyPropertyChanged("Bounds");
            NotifyPropertyChanged("Location");
        }

        private void SubscribeElement(ControlHost c)
        {
            c.LocationChanged += Control_LocationChanged;
            c.SizeChanged += Control_SizeChanged;
            // Subscribed so that a disposed control leaves the selection through Remove.
            c.Disposed += Control_Disposed;
            UpdateControlSelectedState(c);
            _boundsValid = false;
            BeginGripperUpdate();
        }

        private void UnSubscribeElement(ControlHost c)
        {
            c.LocationChanged -= Control_LocationChanged;
            c.SizeChanged -= Control_SizeChanged;
            c.Disposed -= Control_Disposed;
            // Both effects are cleared in one call, so a removed control keeps neither the
            // highlight nor the anchor icon.
            c.SetVisualEffect(ContentHost.VisualEffect.BorderHighlight | ContentHost.VisualEffect.AnchorIcon, false);
            _boundsValid = false;
            BeginGripperUpdate();

        }
        private Rectangle CalcBounds()
        {
            // The seeds are replaced by the first control. With no controls, the result has a
            // negative width and height, which BeginGripperUpdate treats as "nothing to place".
            int left = 32767;
            int right = -32768;
            int top = 32767;
            int bottom = -32768;
            Rectangle bnds;
            foreach (ControlHost c in _selectedControls)
            {
                bnds = c.Bounds;
                if (left > bnds.Left)
                    left = bnds.Left;
                if (right < bnds.Right)
                    right = bnds.Right;
                if (top > bnds.Top)
                    top = bnds.Top;
                if (bottom < bnds.Bottom)
                    bottom = bnds.Bottom;
            }
            return new Rectangle(left, top, right - left, bottom - top);
        }
        #endregion

        /* Draw current selection */
        private void DrawFrameRect(Graphics g, Rectangle rectArea)
        {
            // DrawRectangle outlines Width+1 by Height+1 pixels. Shifting by one and growing by
            // one puts the frame one pixel outside the content. Example: X=10, W=20 covers pixels
            // 10..29, and the lines fall at x=9 and x=30.
            rectArea.X -= 1;
            rectArea.Y -= 1;
            rectArea.Width += 1;
            rectArea.Height += 1;
            g.DrawRectangle(UIElements.PenBoundarySelection, rectArea);
        }

        /* Bounds & Location */
        /// <summary>
        /// Manage the bounds of all content host objects currently selected in the editor. (Read Only)
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                if (!_boundsValid)
                {
                    _bounds = CalcBounds();
                    // The flag is set before notifying, so a handler that reads Bounds gets the
                    // cached value and does not recompute again.
                    _boundsValid = true;
                    NotifyBoundsChanged();
                }
                return _bounds;
            }
        }

        /// <summary>
        /// Manage the starting position of the selection boundary.
        /// </summary>
        public Point Location
        {
            get
            {
                return Bounds.Location;
            }
            set
            {
                if (value != Bounds.Location)
                {
                    // Groups all the single location changes into one undo step. The finally block
                    // closes the group even if a move throws.
                    _parent.OpenUndoGroup("Move selected");
                    try
                    {
                        // Move all selected controls
                        MoveSelectedTo(value.X, value.Y);
                        NotifyBoundsChanged();
                    }
                    finally
                    {
                        _parent.CloseUndoGroup();
                    }
                }
            }
        }
        #region Move controls
        /// <summary>
        /// Move all selected controls by a delta amount
        /// </summary>
        /// <param name="dx">The delta amount to move in the horisontal direction</param>
        /// <param name="dy">The delta amount to move in the vertical direction</param>
        /// <remarks>Clipping will take place to avoid controls to be moved outside the view area</remarks>
        public void MoveSelected(int dx, int dy)
        {
            if (_selectedControls.Count == 0)
                return;

            Rectangle movedBounds = Bounds;
            movedBounds.Offset(dx, dy);
            Rectangle area = _parent.ClientRectangle;

            Point r = ClipMoved(movedBounds, area);
            // An axis marked int.MaxValue keeps the requested delta, so a selection larger than
            // the view can still be moved. When the correction would cancel the whole step (dx ==
            // -r.X), that axis does not move.
            if (r.X != 0 && r.X != int.MaxValue)
            {
                dx = (dx != -r.X) ? dx + r.X : 0;
            }
            if (r.Y != 0 && r.Y != int.MaxValue)
            {
                dy = (dy != -r.Y) ? dy + r.Y : 0;
            }
            if (dx == 0 && dy == 0)
                return;


            try
            {
                _parent.SuspendLayout();
                foreach (ControlHost c in _selectedControls)
                {
                    Point p = c.Location;
                    p.Offset(dx, dy);
                    c.Location = p;
                }
                // The grippers are shifted directly so they move together with the controls. The
                // posted update from LocationChanged later sets them from the recomputed bounds.
                foreach (Gripper g in _grippers)
                {
                    Point p = g.Location;
                    p.Offset(dx, dy);
                    g.Location = p;
                }
                _boundsValid = false;
                // Reading Bounds recomputes the union now and raises the Bounds and Location
                // notifications while layout is still suspended.
                Rectangle t = Bounds;
            }
            finally
            {
                _parent.ResumeLayout();
            }
        }
        /// <summary>
        /// Move all selected controls to a point
        /// </summary>
        /// <param name="x">The horisontal position where to translate the selection to</param>
        /// <param name="y">The vertical position where to translate the selection to</param>
        public void MoveSelectedTo(int x, int y)
        {
            // Turns an absolute target into a delta from the current top-left. Example: bounds at
            // (40,30) and target (100,30) give dx=60, dy=0. The move then goes through
            // MoveSelected clipping.
            Point p = Bounds.Location;
            p.X = x - p.X;
            p.Y = y - p.Y;
            if (p.X != 0 || p.Y != 0)
                MoveSelected(p.X, p.Y);
        }

        /// <summary>
        /// Returns the shift that brings target back inside area on each axis. 0 means the axis
        /// already fits. int.MaxValue means it cannot fit, because it sticks out on both sides or
        /// is larger than the area. Example: area 0..800 with target Left=-10 and Right=100 gives
        /// overlapLeft=10 and overlapRight=-700, so deltaX=10. With Left=-10 and Right=805 the
        /// result is int.MaxValue.
        /// </summary>
        private Point ClipMoved(Rectangle target, Rectangle area)
        {
            int overlapLeft = area.Left - target.Left; // amout of pixels outside on left side
            int overlapRight = target.Right - area.Right; // amout of pixels outside on right side
            int overlapTop = area.Top - target.Top; // etc.
            int overlapBottom = target.Bottom - area.Bottom;

            int deltaX = 0;
            int deltaY = 0;

            if (overlapLeft > 0)
                deltaX = (overlapRight < 0 && overlapLeft <= -overlapRight) ? overlapLeft : int.MaxValue;
            // This test runs after the left one and overrides it. When both sides stick out, the
            // result for the axis is always int.MaxValue.
            if (overlapRight > 0)
                deltaX = (overlapLeft < 0 && overlapRight <= -overlapLeft) ? -overlapRight : int.MaxValue;
            if (overlapTop > 0)
                deltaY = (overlapBottom < 0 && overlapTop <= -overlapBottom) ? overlapTop : int.MaxValue;
            if (overlapBottom > 0)
                deltaY = (overlapTop < 0 && overlapBottom <= -overlapTop) ? -overlapBottom : int.MaxValue;

            return new Point(deltaX, deltaY);
        }

        public void BringSelectedInsideView(bool moveAll)
        {
            if (_selectedControls.Count == 0)
                return;
            Rectangle movedBounds = Bounds;
            Rectangle area = _parent.ClientRectangle;
            Point r = ClipMoved(movedBounds, area);   // calculate nessecary move for clipping
            if (r.X == 0 && r.Y == 0)   // abort if no clipping is needed
                return;

            using (new Undo.UndoGroupScope(_parent, "BringSelectedInsideView"))
            {
                try
                {
                    _parent.SuspendLayout();
                    // Moving the whole selection keeps the controls' relative layout. An axis
                    // marked int.MaxValue (selection larger than the view) is left to the
                    // per-control pass below.
                    if (moveAll)        // first clip bounds as a whole
                    {
                        int ax = (r.X == int.MaxValue) ? 0 : r.X;       // MaxValue indicates that control is wider than view, dont move it is as a whole
                        int ay = (r.Y == int.MaxValue) ? 0 : r.Y;
                        if (ax != 0 || ay != 0)
                            foreach (ControlHost ch in _selectedControls)
                            {
                                Point p = ch.Location;
                                p.X += ax;
                                p.Y += ay;
                                ch.Location = p;
                            }
                    }
                    // Each control is clipped on its own. A control larger than the view on an
                    // axis is not moved on that axis.
                    if (!moveAll || r.X == int.MaxValue || r.Y == int.MaxValue) // and then clip any single. also in case a controls width is more than the editor window...
                        foreach (ControlHost ch in _selectedControls)
                        {
                            movedBounds = ch.Bounds;
                            r = ClipMoved(movedBounds, area);
                            int ax = (r.X == int.MaxValue) ? 0 : r.X;
                            int ay = (r.Y == int.MaxValue) ? 0 : r.Y;
                            if (ax != 0 || ay != 0)
                            {
                                Point p = ch.Location;
                                p.X += ax;
                                p.Y += ay;
                                ch.Location = p;
                            }
                        }
                }
                catch { }
                finally { _parent.ResumeLayout(false); }
            }
        }
        #endregion
        #region IEnumerable<ControlHost>
        internal IEnumerable<ControlHost> SelectedControls {
            get { return _selectedControls; }
            set { Replace(value); }
        }
        /// <summary>
        /// Number of selected controls
        /// </summary>
        public int ControlsCount
        {
            get
            {
                return _selectedControls.Count();
            }
        }
        #endregion
        /* Gripper */
        private void Gripper_MouseDown(object sender, MouseEventArgs args)
        {
            Gripper g = sender as Gripper;
            if (g != null)
                if ((args.Button & MouseButtons.Left) != 0)
                    _parent.Mode = _parent._modeResize.Start(g, args.Location);
        }

        #region ControlHost events

        private void Control_LocationChanged(object sender, EventArgs args)
        {
            _boundsValid = false;
            BeginGripperUpdate();
        }

        private void Control_SizeChanged(object sender, EventArgs args)
        {
            _boundsValid = false;
            BeginGripperUpdate();
        }

        private void Control_Disposed(object sender, EventArgs args)
        {
            _boundsValid = false;
            Remove(sender as ControlHost);
        }
        #endregion
        #region Gripper management

        // Gripper updater manager
        private void BeginGripperUpdate()
        {
            // No update is posted while the editor is being disposed.
            if (_gripperUpdaterInProgress == null && !_parent.Disposing)
            {
                // Captured when the update is posted, so the update can tell that the selection
                // became empty in the meantime.
                int oldCount = _selectedControls.Count;
                // Only one gripper update is posted at a time. A loop that moves many controls
                // raises many LocationChanged events but queues a single update. That update runs
                // on the UI thread after the current message, when all moves are done. The flag is
                // cleared at the end even if the update throws.
                _gripperUpdaterInProgress = _parent.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        try
                        {
                            Rectangle newBounds = Bounds;
                            // When the selection is empty, CalcBounds returns Width=-65535 (right
                            // -32768 minus left 32767). The negative size leaves the grippers
                            // where they are.
                            if (newBounds.Width >= 0 && newBounds.Height >= 0)
                            {
                                _parent.SuspendLayout();
                                foreach (Gripper g in _grippers)
                                    g.UpdatePosition(newBounds);
                            }
                        }
                        finally
                        {
                            _parent.ResumeLayout(true);

                        }
                        Rectangle gripBounds = GetGripperBounds();
                        // Forces a repaint when the last control left the selection, even though
                        // the gripper rectangle did not change. Otherwise the old frame stays on
                        // screen.
                        if (!_lastGripperBounds.Equals(gripBounds) || (_selectedControls.Count == 0 && oldCount != 0))
                        {
                            // Both the old and new areas are invalidated, so the frame is erased
                            // where it was and drawn where it is now.
                            _parent.Invalidate(_lastGripperBounds);
                            _parent.Invalidate(gripBounds);
                        }
                        _lastGripperBounds = gripBounds;
                    }
                    catch (Exception)
                    {//dont' care...
                    }
                    _gripperUpdaterInProgress = null;
                }));
            }
        }

        private Rectangle GetGripperBounds()
        {
            int top, left;
            top = left = int.MaxValue;
            int right, bottom;
            right = bottom = int.MinValue;

            foreach (Gripper g in _grippers)
            {
                Rectangle b = g.Bounds;
                if (b.X < left)
                    left = b.X;
                if (b.Y < top)
                    top = b.Y;
                if (b.Right > right)
                    right = b.Right;
                if (b.Bottom > bottom)
                    bottom = b.Bottom;
            }
            // Union of the eight gripper rectangles plus one pixel on the right and bottom. This
            // is the area to invalidate when the grippers move or hide. There are always eight
            // grippers, so the int.MaxValue and int.MinValue seeds are always replaced.
            return new Rectangle(left, top, right - left + 1, bottom - top + 1);
        }

        /* Image management */
        public void Paint(PaintEventArgs e)
        {
            // Only the frame is drawn here. The grippers are child controls and paint themselves.
            if (Visible && _selectedControls.Count > 0)
            {
                Rectangle r = Bounds;
                DrawFrameRect(e.Graphics, r);
            }
        }

        /// <summary>
        /// Get a bitmap image of the selection
        /// </summary>
        /// <param name="reuse">Reuse a compatible bitmap for the selection snapshot</param>
        /// <param name="transform"></param>
        /// <param name="includeFrame"></param>
        /// <param name="compatibility">A Control to be used for compatibility in bitmaap pixelformat</param>
        /// <returns>A bitmap that is a snapshot of the selection</returns>
        public Bitmap GetImage(Bitmap reuse, ColorMatrix transform, bool includeFrame, Control compatibility)
        {
            // With the frame included, the larger DrawArea is used so the grippers fit in the
            // image.
            Rectangle area = includeFrame ? DrawArea : Bounds;
            Bitmap r = UIElements.ResizeBitmap(area.Size, reuse, compatibility);
            if (r != null)
            {
                // Cleared because a reused bitmap can still hold an earlier snapshot.
                using (Graphics g = Graphics.FromImage(r))
                    g.Clear(Color.Transparent);

                DrawToBitmap(r, transform, 0, 0, includeFrame);
            }
            return r;
        }
        #region ApplyChanges

        internal void ApplyPositionChange(IEnumerable<ControlPosition> m, bool forceRedraw)
        {
            // m is enumerated twice, here and in the loop, so it must be a collection that can be
            // read again.
            if (!m.Any())
                return;

            Rectangle origBounds = Bounds;
            try
            {
                _parent.SuspendLayout();
                foreach (ControlPosition p in m)
                {
                    // The size goes to the content and the location to the host. The cached image
                    // is refreshed for the new size without an immediate redraw.
                    p.Control.Content.Size = p.NewPos.Size;
                    p.Control.Location = p.NewPos.Location;
                    p.Control.UpdateCachedImage(false);
                }
                Rectangle r = Bounds;
                _parent.FireMousePosChanged(r.X, r.Y);
            }
            finally
            {
                _parent.ResumeLayout();
                // Set after layout resumes, so the next read of Bounds recomputes from the final
                // positions.
                _boundsValid = false;
            }
            if (forceRedraw)
            {
                // Force redraw control(s)
                Rectangle redrawArea = Rectangle.Union(origBounds, Bounds);
                _parent.Invalidate(redrawArea, true);
            }
        }
        #endregion
        /* Draw pixelmap */
        public void DrawToBitmap(Bitmap image, ColorMatrix transform, int originX, int originY, bool drawFrame)
        {
            Rectangle ba = drawFrame ? DrawArea : Bounds;

            using (Graphics g = Graphics.FromImage(image))
            {

                // Draw selected controls
                foreach (ControlHost c in _selectedControls)
                {
                    Rectangle b = c.Bounds;
                    // Converts editor coordinates to bitmap coordinates. Example: ba.X=100,
                    // control X=110 and originX=0 draw the control at x=10.
                    b.X -= (ba.X - originX);
                    b.Y -= (ba.Y - originY);
                    c.DrawToGraphics(g, b.X, b.Y, transform);
                }


                if (drawFrame)
                {
                    Rectangle r = Bounds;
                    r.X -= (ba.X - originX);
                    r.Y -= (ba.Y - originY);
                    DrawFrameRect(g, r);

                    // Draw gripper controls
                    foreach (Control gr in _grippers)
                    {
                        Rectangle b = gr.Bounds;
                        b.X -= (ba.X - originX);
                        b.Y -= (ba.Y - originY);
                        // Keeps the gripper's target rectangle from starting at a negative
                        // position in the bitmap.
                        if (b.X < 0)
                            b.X = 0;
                        if (b.Y < 0)
                            b.Y = 0;
                        gr.DrawToBitmap(image, b);
                    }
                }
            }
        }

        #endregion

        /* Visible control manager */
        /// <summary>
        /// Draw area for the current selection (Read Only). This area equals Bounds, plus a margin to all directions.
        /// </summary>
        public Rectangle DrawArea
        {
            get
            {
                Rectangle r = Bounds;
                // The margin of 6 matches the gripper overhang. A gripper of size 11 reaches from
                // Left-6 to Right+5, so DrawArea just covers all eight grippers.
                r.Inflate(6, 6);
                return r;
            }
        }
        private bool _isVisible;
        /// <summary>
        /// Manages visiblity of the ediing grippers (borders and resize grippers)
        /// </summary>
        public bool Visible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (_isVisible != value)
                {
                    foreach (Control g in _grippers)
                    {
                        g.Visible = value;
                        // Grippers are brought to the front so they stay above the hosted
                        // controls.
                        if (value)
                            g.BringToFront();
                    }
                    // Repaints the last known gripper area so the frame appears or disappears.
                    _parent.Invalidate(_lastGripperBounds);
                    _isVisible = value;
                }
            }
        }

        public bool Contains(ContentHost c)
        {
            return _selectedControls.Contains(c as ControlHost);
        }

        /// <summary>
        /// Update highlight state calling SetVisualEffect for all objects in the selection, indicating selected state
        /// depending on actual selection count (BorderHighlight=true if ControlsCount > 1, else false)
        /// </summary>
        public void UpdateHighlightedState()
        {
            bool highlightState = _selectedControls.Count > 1;
            foreach (ControlHost c in _selectedControls)
                c.SetVisualEffect(ContentHost.VisualEffect.BorderHighlight, highlightState);
        }

        internal void SelectAll()
        {
            int controlsAdded = 0;
            foreach(ControlHost c in _parent.Controls.OfType<ControlHost>())
            {
                c.SetVisualEffect(ContentHost.VisualEffect.BorderHighlight, true);
                if (!_selectedControls.Contains(c))
                {
                        controlsAdded++;
                        _selectedControls.Add(c);
                        SubscribeElement(c);
                }
            }
            Visible = _selectedControls.Count > 0;
            if (controlsAdded > 0)
            {
                _boundsValid = false;
                if (controlsAdded == _selectedControls.Count)
                    NotifyPropertyChanged("IsEmpty");
                RaiseSelectionChanged();
                BeginGripperUpdate();
            }

        }

        public bool IsEmpty
        {
            get
            {
                return !_selectedControls.Any();
            }
        }
        public event EventHandler SelectionChanged;

        private void RaiseSelectionChanged()
        {
            var handler = SelectionChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
            // Runs after the SelectionChanged handlers, so the anchor icon follows the final
            // contents of the list.
            UpdateAnchorControlState();
        }

        public void SelectPrev()
        {
            if (IsEmpty)
            {   // No control is selected, select first control
                if (_parent.Controls.OfType<ControlHost>().Count() > 0)
                {
                    ControlHost curr = _parent.Controls.OfType<ControlHost>().First();
                    if(curr != null)
                        Add(curr);
                }
            }
            else if(ControlsCount < _parent.Controls.OfType<ControlHost>().Count() )
            {
                // Stepping starts from the anchor's index in the editor's children and wraps
                // around. The guard above ensures that an unselected ControlHost exists, so the
                // loop ends. Non-ControlHost children such as grippers are skipped.
                int idx = _parent.Controls.IndexOf(_selectedControls.Last());
                ControlHost curr;
                do
                {
                    if (--idx < 0)
                        idx = _parent.Controls.Count - 1;
                    curr = _parent.Controls[idx] as ControlHost;
                } while (curr == null || _selectedControls.Contains(curr));
                Replace(curr);
            }
        }
        public void SelectNext()
        {
            if (IsEmpty)
            {   // No control is selected, select first control
                if (_parent.Controls.OfType<ControlHost>().Count() > 0)
                {
                    ControlHost curr = _parent.Controls.OfType<ControlHost>().First();
                    if (curr != null)
                        Add(curr);
                }
            }
            else if (ControlsCount < _parent.Controls.OfType<ControlHost>().Count())
            {
                // Same walk as SelectPrev in the forward direction. The result replaces the whole
                // selection with one control.
                int idx = _parent.Controls.IndexOf(_selectedControls.Last());
                ControlHost curr;
                do
                {
                    if (++idx >= _parent.Controls.Count)
                        idx = 0;
                    curr = _parent.Controls[idx] as ControlHost;
                } while (curr == null || _selectedControls.Contains(curr));
                Replace(curr);
            }

        }
        public ContentHost AnchorControl
        {
            get
            {
                if (_selectedControls.Count <= 0)
                    return null;
                // The anchor is the control added last, because additions always go to the end of
                // the list.
                return _selectedControls[_selectedControls.Count - 1];
            }
        }

        private void UpdateAnchorControlState()
        {
            ContentHost anchor = null;
            foreach (ControlHost c in _selectedControls)
            {
                anchor = c;
                c.SetVisualEffect(ContentHost.VisualEffect.AnchorIcon, false);
            }
            // The anchor icon is shown only when more than one control is selected.
            if (anchor != null && _selectedControls.Count > 1)
                anchor.SetVisualEffect(ContentHost.VisualEffect.AnchorIcon, true);
        }

    }

    /// <summary>
    /// A windows Control that represents the border control of the selection's resize grippers
    /// </summary>
    internal class Gripper : System.Windows.Forms.Control
    {
        public delegate void GripperDragHandler(Gripper sender, int dx, int dy);
        bool _isDragging;
        Direction _dir;
        Point _lastDragPos;
        public event GripperDragHandler GripperDrag;

        public Gripper(Bitmap image, int size)
        {
            Visible = false;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
            this.Width = size;
            this.Height = size;
            this.BackgroundImageLayout = ImageLayout.Center;
            this.BackgroundImage = image;
            this.MouseDown += Control_MouseDown;
            this.MouseUp += Control_MouseUp;
            this.MouseMove += Control_MouseMove;
            this.MouseCaptureChanged += Control_MouseCaptureChaged;
        }

        private void Control_MouseCaptureChaged(object sender, EventArgs args)
        {
            if (_isDragging && GripperDrag != null && !Capture)
                _isDragging = false;
        }


        public Direction GripDirection
        {
            get
            {
                return _dir;
            }
            set
            {
                _dir = value;
            }
        }

        public void UpdatePosition(Rectangle area)
        {

            //  (NW) (N) (NE)
            //  (W)        (E)
            //  (SW) (S) (SE)

            Rectangle b = this.Bounds;
            // Centres the gripper on the frame line at area.X-1. With size 11, Width/2=5, so the
            // gripper covers area.X-6 .. area.X+4. East adds Width+1, which centres it on
            // area.Right, where DrawFrameRect draws the right edge.
            b.X = area.X - b.Width / 2 - 1;
            b.Y = area.Y - b.Height / 2 - 1;

            // West keeps the left position set above. Only the middle grippers (N and S) are
            // centred along the edge.
            if (((byte)_dir & (byte)Direction.East) != 0)
                b.X += area.Width + 1;
            else if (((byte)_dir & (byte)Direction.West) != 0)
            {
            }
            else
                b.X += area.Width / 2 + 1;

            // North keeps the top position. South moves to the bottom edge. East and West sit at
            // half height.
            if (((byte)_dir & (byte)Direction.North) == 0)
            {
                if (((byte)_dir & (byte)Direction.South) != 0)
                    b.Y += area.Height + 1;
                else
                    b.Y += area.Height / 2 + 1;
            }
            if (!Bounds.Equals(b))
            {
                Bounds = b;
                this.BringToFront();
            }
        }
        void Control_MouseDown(object sender, MouseEventArgs args)
        {
            _isDragging = true;
            _lastDragPos.X = args.X;
            _lastDragPos.Y = args.Y;
            // Capture keeps mouse moves coming after the pointer leaves the small gripper. Losing
            // capture ends the drag.
            Capture = true;
        }
        void Control_MouseUp(object sender, MouseEventArgs args)
        {
            _isDragging = false;
        }
        void Control_MouseMove(object sender, MouseEventArgs args)
        {
            if (_isDragging && GripperDrag != null)
            {
                // The delta is measured from the last reported position and then reset, so each
                // event reports only the new movement.
                GripperDrag(this, args.X - _lastDragPos.X, args.Y - _lastDragPos.Y);
                _lastDragPos.X = args.X;
                _lastDragPos.Y = args.Y;
            }
        }
    }
}
