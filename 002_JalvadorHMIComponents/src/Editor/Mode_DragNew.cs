/*
 * Shows a half-transparent preview of a new HMI component while it is dragged over the editor and,
 * on drop, places the real control there. Start hides the selection handles and builds the
 * position snapper. OnDragEnter reads the component description from the drag data, creates a
 * ControlHost for it and renders it at half opacity into an off-screen bitmap. OnDragOver moves
 * that bitmap under the pointer with grid or object snapping and keeps it inside the client area,
 * and OnPaint draws it. A drop calls Stop(false), which commits the host to the context, selects
 * it and records one undo action; leaving, a buttonless mouse move or a failure cancels and
 * disposes the preview.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Jalvador.TGDLib;
using Jalvador.HMIComponents.Editor.Undo;
using System.Drawing.Imaging;

namespace Jalvador.HMIComponents.Editor
{
        /// <summary>
        /// Only use this instance type, allows selecting.
        /// </summary>
        class Mode_DragNew : ModeCanvas, IMode
        {
                /// <summary>
                /// The host being inserted. This mode owns and disposes it until Stop hands it to
                /// the context, after which the field is cleared.
                /// </summary>
                ControlHost _newControl;
                HMIEditorControl _context;

                /// <summary>
                /// Half-transparent snapshot of _newControl, drawn as the drag preview; it is null
                /// when no preview exists.
                /// </summary>
                Bitmap _moveDaemon;
                /// <summary>
                /// Top-left of the preview in this control's client coordinates. It is also the
                /// location the committed control receives.
                /// </summary>
                Point _moveDaemonPosition;
                Size _moveDaemonSize;
                /// <summary>
                /// Created in Start and used by MovetoPosition and OnPaint when snap-to-object is
                /// on.
                /// </summary>
                private PosSnapper _snapper;
                /// <summary>
                /// Set while Stop runs, so a nested Stop call returns at once.
                /// </summary>
                private bool _inStop = false;

                /// <summary>
                /// Create the insertion mode manager
                /// </summary>
                /// <param name="context">The Editor Control this manager will be associated with</param>
                public Mode_DragNew(HMIEditorControl context)
                {
                        // Double buffering with user painting keeps the preview from flickering,
                        // since it is redrawn on every drag-over.
                        DoubleBuffered = true;

                        SetStyle(ControlStyles.AllPaintingInWmPaint |
                        ControlStyles.OptimizedDoubleBuffer |
                        ControlStyles.UserPaint |
                        ControlStyles.Selectable ,
                        true);

                        _context = context;

                        // The overlay itself must accept drops to receive the drag events handled
                        // below.
                        AllowDrop = true;
                }

                /// <summary>
                /// Centres the preview on the pointer, snaps it, then clamps it into the client
                /// area. Example: pointer (100, 80) and a 40×20 preview give (80, 70); in a
                /// 300-wide client an X of 280 gives a right edge of 320, so X is pulled back by 20
                /// to 260.
                /// </summary>
                private void MovetoPosition(Point localPos)
                {
                        _moveDaemonPosition.X = localPos.X - (_moveDaemonSize.Width / 2);
                        _moveDaemonPosition.Y = localPos.Y - (_moveDaemonSize.Height / 2);

                        // Grid snapping takes precedence; snap-to-object applies only when the
                        // grid is off.
                        if (_context.UseGrid)
                        {
                                _context.SnapToGrid(ref _moveDaemonPosition);
                        }
                        else if (Mode_Move.GetSnapToObjectEnabled(_context))
                        {
												_snapper.SnapRect(ref _moveDaemonPosition, _moveDaemonSize, PosSnapper.RectAnchor.SidesAndCenter, PosSnapper.SearchRangle, PosSnapper.Side.Any);
                        }

                        // Left and top are clamped first, so a preview larger than the client area
                        // ends flush with the right or bottom edge and can start at a negative
                        // coordinate.
                        if (_moveDaemonPosition.X < 0)
                        {
                                _moveDaemonPosition.X = 0;
                        }
                        if (_moveDaemonPosition.Y < 0)
                        {
                                _moveDaemonPosition.Y = 0;
                        }
                        Rectangle contextRect = ClientRectangle;
                        int right = _moveDaemonSize.Width + _moveDaemonPosition.X;
                        if (right > contextRect.Right)
                        {
                                _moveDaemonPosition.X -= (right - contextRect.Right);
                        }
                        int bottom = _moveDaemonSize.Height + _moveDaemonPosition.Y;
                        if (bottom > contextRect.Bottom)
                        {
                                _moveDaemonPosition.Y -= (bottom - contextRect.Bottom);
                        }

                        Invalidate();
                }

                /// <summary>
                /// Start this mode 
                /// </summary>
                /// <param name="context"></param>
                /// <returns></returns>
                public IMode Start(HMIEditorControl context, IHMIComponentDescription component)
                {
                        // Hides the selection handles for the duration of the drag; Stop shows
                        // them again if anything is selected.
                        context.Selection.Visible = false;
                        base.Start(_context, null);

                        AllowDrop = true;
                        // The snapper must exist before the first drag-over, because
                        // MovetoPosition and OnPaint use it.
                        _snapper = context.InitSnapper(true);
                        return this;
                }

                /// <summary>
                /// Commits the preview as a real control unless cancel is true or no host exists,
                /// then releases the preview resources and ends the mode. Calls after the mode has
                /// ended do nothing.
                /// </summary>
                public override void Stop(bool cancel)
                {
                if (_inStop)
                    return;
                    // Undo collection is switched off while the control is placed. If it was on
                    // beforehand, it is switched back on only to add an UndoCreateControl for the
                    // new host, and the finally block restores the caller's setting in every case.
                    bool wasCollectingUndo = _context.IsCollectingUndo;
                        try
                        {
                        _context.IsCollectingUndo = false;
                    _inStop = true;
                                if (!IsEnded)
                                {
                                        if (cancel == false && null != _newControl)
                                        {
                                                // The snapped preview position becomes the control's
                                                // location, so the drop lands where the preview was
                                                // last drawn.
                                                _newControl.Location = _moveDaemonPosition;
                                                _newControl.Visible = true;
                                                _newControl.Content.Visible = true;
                                                // A name is generated from the content type and
                                                // replaces the component name set in
                                                // CreateComponentInstance.
                                                _newControl.Content.Name = _context.GenerateNextControlName(_newControl.Content.GetType());
                                                _newControl.UpdateCachedImage(false);
                                                _context.AddControlHost(_newControl, true);
                                                _context.Selection.Replace(_newControl);
                                                if (wasCollectingUndo)
                                                {
                                                        _context.IsCollectingUndo = true;
                                                        _context.AddUndoAction(new UndoCreateControl(_newControl, _context));
                                                }
                                                // Clearing the field stops DestroyContent below from
                                                // disposing the control that the context now holds.
                                                _newControl = null;
                                        }
                                        // Also runs on cancel, disposing an uncommitted host and
                                        // the preview bitmap.
                                        DestroyContent();
                                        if (!_context.Selection.IsEmpty)
                                        {
                                                _context.Selection.Visible = true;
                                        }

                                        base.Stop(cancel);

                                        // Drops are refused again until the next Start.
                                        AllowDrop = false;
                                }
                        }
                        finally
                        { 
                        _inStop = false;

                                _context.IsCollectingUndo = wasCollectingUndo;
                        }
                }

                //---------------------------
                //
                // Events
                //
                //---------------------------

                /// <summary>
                /// Finish this component and install it into the Context
                /// </summary>
                /// <param name="e"></param>
                protected override void OnDragEnter(DragEventArgs e)
                {
                        // Builds the preview for the dragged component. The description is read
                        // from the plain data object first; the nested WPF object is used only as
                        // a fallback.
                        base.OnDragEnter(e);

                        // There isn't the Jalvador.IHMIComponentDescription in DragEventArgs format. 
                        // But we can obtain it. Only we will need to use Reflection.
                        // A WinForms drag (and Mono, which has no innerData) carries the description directly.
                        IHMIComponentDescription componentDescription = e.Data.GetData(typeof(IHMIComponentDescription)) as IHMIComponentDescription;
                        if (componentDescription == null)
                                componentDescription = FromWpfDataObject();
                        // A separate method, so WPF is only loaded for a WPF drag.
                        IHMIComponentDescription FromWpfDataObject()
                        {
                        System.Reflection.FieldInfo info = e.Data.GetType().GetField("innerData", System.Reflection.BindingFlags.NonPublic |
                                                            System.Reflection.BindingFlags.Instance);
                        Object obj = info.GetValue(e.Data);
                        info = obj.GetType().GetField("innerData", System.Reflection.BindingFlags.NonPublic |
                                                            System.Reflection.BindingFlags.Instance);
                        var dataObject = info.GetValue(obj) as System.Windows.DataObject;

                        return dataObject.GetData("Jalvador-IHMIComponentDescription") as IHMIComponentDescription;
                        }

                        // A new preview is built when none exists or when the current host's type
                        // full name equals the described type name; otherwise the existing preview
                        // is kept.
                        if (_newControl == null || _newControl.GetType().FullName == componentDescription.ComponentDescription.TypeName)
                        {
                                try
                                {
                                        // Any earlier host and bitmap are disposed before new ones
                                        // replace them.
                                        DestroyContent();

                                        ControlHost iToolData = CreateComponentInstance(componentDescription.ComponentDescription, new Point(0, 0));
                                        if (iToolData != null)
                                        {
                                                _newControl = iToolData;

                                                _newControl.UpdateCachedImage(false);

                                                // Matrix33 scales the alpha channel, so the preview
                                                // is drawn at half opacity.
                                                ColorMatrix cm = new ColorMatrix();
                                                cm.Matrix33 = 0.5F;

                                                // The bitmap matches the host size. _moveDaemonSize
                                                // is set together with it, so painting and
                                                // positioning use the same bounds.
                                                Size size = _newControl.Size;
                                                _moveDaemon = new Bitmap(size.Width, size.Height);
                                                using (Graphics grfx = Graphics.FromImage(_moveDaemon))
                                                {
                                                        _moveDaemonSize = size;
                                                        _newControl.DrawToGraphics(grfx, 0, 0, cm);
                                                }
                                        }
                                        // The overlay is shown and raised even when no host could
                                        // be created; in that case the effect set below refuses
                                        // the drop.
                                        Visible = true;
                                        Enabled = true;
                                        BringToFront();
                                }
                                catch (Exception)
                                {
                                        // Any failure while building the preview cancels the mode
                                        // and releases what was created.
                                        Stop(true);
                                }
                        }

                        // Copy is offered only when a host exists.
                        e.Effect = (_newControl != null ? DragDropEffects.Copy : DragDropEffects.None);
                }

                /// <summary>
                /// Click event to finalize!
                /// </summary>
                /// <param name="e"></param>
                protected override void OnDragOver(DragEventArgs e)
                {
                        // Drag coordinates arrive in screen space and are converted to client
                        // coordinates before positioning.
                        base.OnDragOver(e);
                        Point pt = new Point(e.X, e.Y);

                        pt = PointToClient(pt);
                        MovetoPosition(pt);

                        e.Effect = DragDropEffects.Copy;
                }

                /// <summary>
                /// Just in Case we don't want this we can remove it
                /// </summary>
                /// <param name="e"></param>
                protected override void OnDragLeave(EventArgs e)
                {
                        // Leaving the overlay cancels the insertion and discards the preview.
                        base.OnDragLeave(e);
                        Stop(true);
                }

                protected override void OnDragDrop(DragEventArgs e)
                {
                        base.OnDragDrop(e);
                        // Only a drag that produced a host is committed; the overlay then hides.
                        if (_newControl != null)
                        {
                                Stop(false);
                            _context.IgnoreDragEnterFor(100);
                            Hide();
                        }
                        e.Effect = DragDropEffects.None;
                }

                protected override void OnPaint(PaintEventArgs e)
                {
                        if (null != _moveDaemon)
                        {
                                // Draws the preview bitmap at its snapped position.
                                Rectangle sourceRect = new Rectangle(0, 0, _moveDaemonSize.Width, _moveDaemonSize.Height);
                                e.Graphics.DrawImage(_moveDaemon, _moveDaemonPosition.X, _moveDaemonPosition.Y, sourceRect, GraphicsUnit.Pixel);
                                if (Mode_Move.GetSnapToObjectEnabled(_context))
                                {
                                        // The source rectangle is moved to the preview position,
                                        // so the snapper receives the preview's client bounds.
                                        sourceRect.Location = _moveDaemonPosition;
                                        _snapper.Draw(e.Graphics, sourceRect);
                                }

                        }
                }

                protected override void OnMouseMove(MouseEventArgs e)
                {
                        base.OnMouseMove(e);
                        // A move with no mouse button held means no drag is under way, so any
                        // leftover insertion is cancelled and the overlay hidden.
                        if (MouseButtons.None == e.Button)
                        {
                                Stop(true);
                                Hide();
                        }
                }

                /// <summary>
                /// Disposes the host's content as well as the host, then the preview bitmap; fields
                /// that are already null are skipped.
                /// </summary>
                void DestroyContent()
                {
                        if (null != _newControl)
                        {
                                _newControl.Content.Dispose();
                                _newControl.Dispose();
                                _newControl = null;
                        }
                        if (null != _moveDaemon)
                        {
                                _moveDaemon.Dispose();
                                _moveDaemon = null;
                        }
                }

                #region Factory Interface
                /// <summary>
                /// via reflecion create an instance of an HMI control..
                /// </summary>
                /// <param name="component"></param>
                /// <returns></returns>
                private ControlHost CreateComponentInstance(Jalvador.TGDLib.Component component, Point point)
                {
                        // The context builds the host from the component's assembly and type
                        // names. A null host makes this method return null, which leaves
                        // OnDragEnter without a preview.
                        ControlHost controlHost = _context.CreateControlHost(component.AssemblyName, component.TypeName);

                        //
                        // Create control Host Class..
                        //
                        Control instance = controlHost == null ? null : controlHost.Content;

                        if (null != instance)
                        {
                                String name = component.Name;
                                if (string.IsNullOrEmpty(instance.Text) && !instance.GetType().Name.Equals(@"DateTimePicker"))	// WORKAROUND: control DateTimePicker should not get Text property of host Control set as it's own Text.
                                {
                                        instance.Text = name;
                                }
                                // The name and location are always set from the description and
                                // the given point; Stop later renames the content.
                                instance.Name = name;
                                instance.Location = point;
                        }

                        return controlHost;
                }
                #endregion
        }
}
