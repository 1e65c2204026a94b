/*
 * Implements rubber-band selection in the editor: a rectangle dragged from the press point
 * highlights each control host lying fully inside it, and on release the highlighted hosts become
 * the selection. Start records the anchor, hooks mouse, key, paint and capture events on the
 * context, captures the mouse, saves the cursor, and clears the selection unless Ctrl or Alt is
 * held. While dragging, the border highlight on each host serves as the pending selection: in
 * Replace and Add mode hosts entering the rope get highlighted, and in Remove mode they lose it.
 * Stop then applies or discards that state, unhooks every handler, restores the cursor and raises
 * Ended once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Jalvador.HMIComponents.Editor
{
        class Mode_ModifySelection : IMode
        {
                EditorSelection _selection;
                HMIEditorControl _context;

                Point _startMove;
                Point _endMove;
                /// <summary>
                /// Current rope in context client coordinates; it is empty until the pointer moves
                /// away from the anchor.
                /// </summary>
                Rectangle _rope = new Rectangle();
                /// <summary>
                /// Hosts whose highlight the rope has changed, so that leaving the rope restores
                /// exactly those hosts.
                /// </summary>
                List<ControlHost> _inRope = new List<ControlHost>();
                /// <summary>
                /// Cursor in use when Start ran; Stop restores it.
                /// </summary>
                Cursor _oldCursor;

                public Mode_ModifySelection(HMIEditorControl context, EditorSelection selection)
                {
                        _selection = selection;
                        _context = context;
                        IsEnded = false;
                }

                private enum Mode { Replace, Add, Remove }

                /// <summary>
                /// Losing mouse capture cancels the operation.
                /// </summary>
                protected void Context_MouseCaptureChanged(Object sender, EventArgs e)
                {
                        Stop(true);
                }

                protected void Context_MouseMove(Object sender, MouseEventArgs args)
                {

                        // The old rope area is repainted first so the previous outline is erased.
                        // The 1-pixel inflation covers the right and bottom edge, which
                        // DrawRectangle paints one pixel past the rectangle.
                        if (!_rope.IsEmpty)
                        {
                                Rectangle inflatedOldRope = _rope;
                                inflatedOldRope.Inflate(1, 1);
                                _context.Invalidate(inflatedOldRope);
                        }

                        _endMove = args.Location;

                        // The rope is normalised so its width and height are never negative.
                        // Example: anchor (50, 40) and pointer (20, 90) give X 20, width 30, Y 40,
                        // height 50.
                        _rope.X = _endMove.X < _startMove.X ? _endMove.X : _startMove.X;
                        _rope.Width = Math.Abs(_endMove.X - _startMove.X);
                        _rope.Y = _endMove.Y < _startMove.Y ? _endMove.Y : _startMove.Y;
                        _rope.Height = Math.Abs(_endMove.Y - _startMove.Y);
                        
                        if (!_rope.IsEmpty)
                        {
                                Rectangle inflatedNewRope = _rope;
                                inflatedNewRope.Inflate(1, 1);
                                _context.Invalidate(inflatedNewRope);
                        }

                        // Modifiers are read on every move, so pressing or releasing Ctrl or Alt
                        // mid-drag changes how hosts entering the rope afterwards are treated.
                        Mode mode = ModeFromKeys(Control.ModifierKeys);
                        SetCursor(mode);
                        ModifyInRope(_rope, mode);
                }

                /// <summary>
                /// Only hosts lying entirely inside the rope count. A host entering the rope is
                /// highlighted, except in Remove mode where its highlight is turned off. A host
                /// leaving gets its highlight set back to whether the selection contains it, and
                /// hosts that stay in or out are not touched.
                /// </summary>
                private void ModifyInRope(Rectangle rope, Mode mode)
                {
                        foreach (Control control in _context.Controls)
                        {
                                ControlHost host = control as ControlHost;
                                if (host != null)
                                {
                                        bool inRopeNow = rope.Contains(host.Bounds);
                                        bool wasInRope = _inRope.Contains(host);

                                        if (inRopeNow)
                                        {
                                                if (!wasInRope)
                                                {
                                                        host.SetVisualEffect(ContentHost.VisualEffect.BorderHighlight, mode != Mode.Remove);
                                                        _inRope.Add(host);
                                                }
                                        }
                                        else if (wasInRope)
                                        {
                                                host.SetVisualEffect(ContentHost.VisualEffect.BorderHighlight, _selection.Contains(host));
                                                _inRope.Remove(host);
                                        }
                                }
                        }
                }

                private void SetCursor(Mode mode)
                {
                        if (mode == Mode.Remove)
                        {
                                _context.Cursor = HMIEditorControl.Cursor_RopeRemove;
                        }
                        else if (mode == Mode.Add)
                        {
                                _context.Cursor = HMIEditorControl.Cursor_RopeAdd;
                        }
                        else
                        {
                                _context.Cursor = HMIEditorControl.Cursor_Rope;
                        }
                }

                /// <summary>
                /// Finish our selection operation
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="args"></param>
                protected void Context_OnMouseUp(Object sender, MouseEventArgs args)
                {
                        // Releasing the button commits the selection.
                        Stop(false);
                }

                /// <summary>
                /// Paint the selection rope
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                protected void Context_Paint(object sender, PaintEventArgs e)
                {
                        // Nothing is drawn for an empty rope, such as after a click without
                        // movement.
                        if (!_rope.IsEmpty)
                        {
                                e.Graphics.DrawRectangle(UIElements.PenBoundarySelection, _rope);
                        }
                }

                /// <summary>
                /// The key handlers only refresh the cursor, so it reflects a modifier change
                /// before the mouse moves; membership waits for the next move.
                /// </summary>
                protected void Context_PreviewKeyDown(Object sender, PreviewKeyDownEventArgs e)
                {
                        SetCursor(ModeFromKeys(Control.ModifierKeys));
                }

                protected void Context_KeyUp(Object sender, KeyEventArgs e)
                {
                        SetCursor(ModeFromKeys(Control.ModifierKeys));
                }

                /// <summary>
                /// Start this task
                /// </summary>
                /// <param name="context"></param>
                /// <param name="mouseInContext"></param>
                /// <returns></returns>
                public IMode Start(HMIEditorControl context, Point mouseInContext)
                {
                        // Only the size is reset here; the first move recomputes the whole
                        // rectangle from the anchor.
                        _startMove = mouseInContext;
                        _rope.Width = _rope.Height = 0;
                        IsEnded = false;    // probably is't possible that we will use instance of Mode_ModifySelection twice, but who knows..
                        _context.MouseUp += new MouseEventHandler(Context_OnMouseUp);
                        _context.MouseMove += new MouseEventHandler(Context_MouseMove);
                        _context.PreviewKeyDown += new PreviewKeyDownEventHandler(Context_PreviewKeyDown);
                        _context.KeyUp += new KeyEventHandler(Context_KeyUp);
                        _context.Paint += new PaintEventHandler(Context_Paint);
                        _context.MouseCaptureChanged += Context_MouseCaptureChanged;

                        // Capturing the mouse keeps move and up events coming to the context after
                        // the pointer leaves it.
                        _context.Capture = true;

                        // Save the old cursor so it can be restored when this mode ends.
                        _oldCursor = _context.Cursor;
                        _inRope.Clear();
                        Mode mode = ModeFromKeys(Control.ModifierKeys);
                        // Replace starts from an empty selection; Add and Remove keep the current
                        // selection so they can modify it.
                        if (mode == Mode.Replace)
                        {
                                _selection.Clear();
                        }

                        return this;
                }

                /// <summary>
                /// Raised once from Stop, carrying the cancel flag.
                /// </summary>
                public virtual event ModeEnded Ended;

                public virtual bool IsEnded { get; protected set; }

                bool _inStop;
                /// <summary>
                /// Ends the operation only once: after IsEnded is set, later calls do nothing, and
                /// _inStop blocks a nested call while one is running.
                /// </summary>
                public void Stop(bool cancel)
                {
                    if (_inStop)
                                return;
                    try
                    {
                        _inStop = true;
                        if (!IsEnded)
                                {
                                        _context.ResumeLayout();
                                        // Apply the new selection
                                        if (!cancel)
                                        {
                                                // On commit, each host's highlight decides
                                                // membership: highlighted hosts are added and all
                                                // other hosts are removed.
                                                foreach (ControlHost host in _context.Controls.OfType<ControlHost>())
                                                {
                                                        if (host.HasVisualEffect(ContentHost.VisualEffect.BorderHighlight))
                                                        {
                                                                _selection.Add(host);
                                                        }
                                                        else
                                                        {
                                                                _selection.Remove(host);
                                                        }
                                                }
                                        }
                                        else
                                        {
                                                // On cancel, the highlights are brought back in line
                                                // with the selection. After a Replace start the
                                                // selection was already cleared in Start, so it
                                                // stays empty.
                                                _selection.UpdateHighlightedState();
                                        }
                                        // Removing a freshly created delegate works because
                                        // delegates compare equal by target and method.
                                        _context.MouseUp -= new MouseEventHandler(Context_OnMouseUp);
                                        _context.MouseMove -= new MouseEventHandler(Context_MouseMove);
                                        _context.PreviewKeyDown -= new PreviewKeyDownEventHandler(Context_PreviewKeyDown);
                                        _context.KeyUp -= new KeyEventHandler(Context_KeyUp);
                                        _context.Paint -= new PaintEventHandler(Context_Paint);
                                        _context.MouseCaptureChanged -= Context_MouseCaptureChanged;
                                        _context.Cursor = _oldCursor;

                                        // The last rope outline is erased by repainting its
                                        // inflated area.
                                        if (!_rope.IsEmpty)
                                        {
                                                _rope.Inflate(1, 1);
                                                _context.Invalidate(_rope);
                                        }
                                        
                                        // IsEnded is set before Ended is raised, so a handler that
                                        // calls Stop again does nothing.
                                        IsEnded = true;
                                        // Call the event (if not, pass the buck)
                                        if (null != Ended)
                                        {
                                                Ended(this, cancel);
                                        }
                                }
                        }
                        finally
                        { 
                        _inStop = false;
                }
                }

                #region IDisposable Members

                /// <summary>
                /// Deconstruct Any Objects Floating around..
                /// </summary>
                public void Dispose()
                {
                        // Only references are dropped here; the event handlers are unhooked in
                        // Stop, so Stop should run before Dispose.
                        _selection = null;
                        _context = null;
                        _oldCursor = null;
                }
                #endregion

                /// <summary>
                /// Get the operation mode based on the keys pressed.
                /// </summary>
                /// <param name="keys"></param>
                /// <returns></returns>
                private Mode ModeFromKeys(Keys keys)
                {
                        // order matters - pressing both, remove objects from selection
                        if ((keys & Keys.Alt) == Keys.Alt)
                        {
                                return Mode.Remove;
                        }
                        if ((keys & Keys.Control) == Keys.Control)
                        {
                                return Mode.Add;
                        }
                        // With neither Alt nor Ctrl held, for example with Shift alone or no
                        // modifier, the mode is Replace.
                        return Mode.Replace;
                }
        }
}
