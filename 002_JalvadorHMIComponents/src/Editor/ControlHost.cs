/*
 * Wraps a Windows Forms control in an editor host that keeps its own location and size in step
 * with the control, and paints a bitmap snapshot of the control instead of the live control.
 * Assigning ContentPropertyChanged attaches a PropertyBinder to each writable property of the
 * control. Each binder calls PropertyChangedDispatcher, which forwards the change to the editor's
 * handler, also reports Left/Top or Width/Height when Location or Size changes, and marks the
 * snapshot stale. OnPaint rebuilds a stale snapshot through WM_PRINT, then draws the editor's
 * overlay effects on top. Clone copies the control by ICloneable, then binary serialization, then
 * property-by-property copying.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;
using System.Collections.Generic;
using Jalvador.HMIComponents;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// Host drawn in the editor in place of the content control; the host and the content share
    /// Size and Location through paired change handlers that each check for inequality before
    /// writing.
    /// </summary>
    class ControlHost : ContentHost
    {
        /// <summary>
        /// Snapshot of the content's pixels, rebuilt by UpdateCachedImage; it stays null if
        /// UIElements.ResizeBitmap returns null, and then nothing is drawn.
        /// </summary>
        Bitmap _image;

        /// <summary>
        /// Handler set through ContentPropertyChanged; while it is null, changes are not forwarded.
        /// </summary>
        PropertyChangedHandler _propertyChangedDispatcher;
        /// <summary>
        /// Re-entrancy flag, true while a change is being forwarded, so changes caused by the
        /// handler itself are not forwarded a second time.
        /// </summary>
        bool _isGeneratingEvents = false;
        /// <summary>
        /// Captured from the content's properties when a handler is assigned, and null until then;
        /// used to report Top/Left/Width/Height alongside Location/Size changes.
        /// </summary>
        PropertyDescriptor _pdTop = null;
        PropertyDescriptor _pdLeft = null;
        PropertyDescriptor _pdWidth = null;
        PropertyDescriptor _pdHeight = null;

        /// <summary>
        /// One binder per writable content property; every binder is disposed and the list rebuilt
        /// on each assignment to ContentPropertyChanged.
        /// </summary>
        List<PropertyBinder> _propertyBinders = new List<PropertyBinder>();
        /// <summary>
        /// False means _image no longer matches the content, so the next OnPaint refreshes it
        /// before drawing.
        /// </summary>
        bool _imageValid = false;

        public ControlHost(HMIEditorControl editor, Control content, string hostName, string originalAssemblyName, string originalTypeName)
            : base(editor, content, hostName, originalAssemblyName, originalTypeName)
        {

            // UserPaint with AllPaintingInWmPaint and DoubleBuffer lets OnPaint draw the cached
            // bitmap and overlays in one buffered pass.
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            // Starting from the content's bounds and size limits means the sync handlers have
            // nothing to correct at first.
            this.Bounds = content.Bounds;
            this.MinimumSize = content.MinimumSize;
            this.MaximumSize = content.MaximumSize;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            // These subscriptions make the host follow moves or resizes made directly on the
            // content.
            _content.SizeChanged += new EventHandler(OnContentSizeChanged);
            _content.LocationChanged += new EventHandler(OnContentLocationChanged);
        }

        public Size PreferredSize
        {
            // Reports the content's preferred size, not the host's.
            get { return _content.PreferredSize; }
        }

        // calls the application's registered dispatcher
        private void PropertyChangedDispatcher(object sender, PropertyDescriptor propertyInfo, object oldValue, object newValue)
        {
            // With no handler set, nothing is forwarded, but the snapshot is still invalidated at
            // the end.
            if (_propertyChangedDispatcher != null)
            {
                //always block recessive generation of duplicate property changes
                bool wasGeneratingEvents = _isGeneratingEvents;
                // The earlier flag value is kept so that finally clears the flag only if this call
                // set it; a nested call leaves it as it found it.
                try
                {
                    // When the handler changes another content property, the binder calls back in
                    // here with the flag already set, and that nested change is dropped.
                    if (!_isGeneratingEvents)
                    {
                        _isGeneratingEvents = true;
                        _propertyChangedDispatcher(sender, propertyInfo, oldValue, newValue);
                        // Location and Size are also reported as their component properties.
                        // Example: Location moving from (10,20) to (15,20) also reports Left
                        // 10→15, and no Top change because Y is the same.
                        if (propertyInfo.Name == "Location")
                        {
                            Point pt_old = (Point)oldValue;
                            Point pt_new = (Point)newValue;
                            // fire the other two options...
                            if (_pdLeft != null && pt_old.X != pt_new.X)
                                _propertyChangedDispatcher(sender, _pdLeft, pt_old.X, pt_new.X);
                            if (_pdTop != null && pt_old.Y != pt_new.Y)
                                _propertyChangedDispatcher(sender, _pdTop, pt_old.Y, pt_new.Y);
                        }
                        else if (propertyInfo.Name == "Size")
                        {
                            Size sz_old = (Size)oldValue;
                            Size sz_new = (Size)newValue;
                            // fire the other two options...
                            if (_pdWidth != null && sz_old.Width != sz_new.Width)
                                _propertyChangedDispatcher(sender, _pdWidth, sz_old.Width, sz_new.Width);
                            if (_pdHeight != null && sz_old.Height != sz_new.Height)
                                _propertyChangedDispatcher(sender, _pdHeight, sz_old.Height, sz_new.Height);
                        }
                        else if (propertyInfo.Name == "Name")
                        {
                            // A Name change updates the tooltip the editor shows for this host.
                            Editor.SetToolTip(this, (string)newValue);
                        }
                    }
                }
                finally
                {
                    if (!wasGeneratingEvents)
                        _isGeneratingEvents = false;
                }
            }
            // Every change, forwarded or not, marks the snapshot stale and queues a repaint.
            InvalidateCachedImage();
        }

        /// <summary>
        /// Only marks the snapshot stale and requests a paint; the rebuild itself happens lazily in
        /// OnPaint.
        /// </summary>
        private void InvalidateCachedImage()
        {
            _imageValid = false;
            Invalidate();
        }

        /// <summary>
        /// Write-only: assigning a handler binds every writable content property to
        /// PropertyChangedDispatcher, and assigning null only disposes the existing binders.
        /// </summary>
        public PropertyChangedHandler ContentPropertyChanged
        {
            set
            {
                foreach (PropertyBinder pb in _propertyBinders) { pb.Dispose(); }
                _propertyBinders.Clear();
                if (value != null)
                {
                    // The Top/Left/Width/Height descriptors are kept even if read-only, while
                    // binders are made only for writable properties.
                    PropertyDescriptorCollection props = TypeDescriptor.GetProperties(_content);
                    foreach (PropertyDescriptor p in props)
                    {
                        if (p.Name == "Top") { _pdTop = p; }
                        else if (p.Name == "Left") { _pdLeft = p; }
                        else if (p.Name == "Width") { _pdWidth = p; }
                        else if (p.Name == "Height") { _pdHeight = p; }
                        if (!p.IsReadOnly)
                        {
                            _propertyBinders.Add(new PropertyBinder(_content, p, new PropertyChangedHandler(this.PropertyChangedDispatcher)));
                        }
                    }
                }
                // Stored after binding; the binders reach the handler only through
                // PropertyChangedDispatcher, which reads this field on each call.
                _propertyChangedDispatcher = value;
            }
        }

        /// <summary>
        /// The finalizer runs Dispose(false), which still clears the binders and unhooks the
        /// content events.
        /// </summary>
        ~ControlHost() { Dispose(false); }

        /*
         *  http://msdn.microsoft.com/en-us/library/ms997577.aspx
         */
        private static bool SetVisibleStyle(Control c, bool makeVisible)
        {
            // Toggles WS_VISIBLE directly in the window style rather than through Control.Visible;
            // returns true at once if the style already matches, otherwise the result of
            // SetWindowPos.
            uint oldStyle = (uint)Win32.GetWindowLong(c.Handle, Win32.GWL_STYLE);
            bool isVisibleStyle = (oldStyle & unchecked((uint)Win32.WindowStyles.WS_VISIBLE)) == (uint)Win32.WindowStyles.WS_VISIBLE;
            if (isVisibleStyle == makeVisible) { return true; }

            if (makeVisible)
            {
                // After the style bit is set, SetWindowPos with the ignore-move, ignore-resize and
                // ignore-z-order flags only shows the window, without moving, resizing, reordering
                // or activating it.
                Win32.SetWindowLong(c.Handle, Win32.GWL_STYLE, (int)(oldStyle | (uint)Win32.WindowStyles.WS_VISIBLE));
                    return Win32.SetWindowPos(c.Handle, IntPtr.Zero, 0, 0, 0, 0,
                    Win32.SetWindowPosFlags.DoNotActivate | Win32.SetWindowPosFlags.IgnoreMove |
                    Win32.SetWindowPosFlags.DoNotChangeOwnerZOrder | Win32.SetWindowPosFlags.DoNotSendChangingEvent |
                    Win32.SetWindowPosFlags.IgnoreResize | Win32.SetWindowPosFlags.IgnoreZOrder |
                    Win32.SetWindowPosFlags.ShowWindow);
            }
            else
            {
                // The complement mask clears just the visible bit and keeps every other style bit.
                oldStyle &= ~(uint)Win32.WindowStyles.WS_VISIBLE;
                Win32.SetWindowLong(c.Handle, Win32.GWL_STYLE, (int)(oldStyle));
                    return Win32.SetWindowPos(c.Handle, IntPtr.Zero, 0, 0, 0, 0,
                    Win32.SetWindowPosFlags.HideWindow | Win32.SetWindowPosFlags.DoNotActivate | Win32.SetWindowPosFlags.IgnoreMove |
                    Win32.SetWindowPosFlags.DoNotChangeOwnerZOrder | Win32.SetWindowPosFlags.DoNotSendChangingEvent |
                    Win32.SetWindowPosFlags.IgnoreResize | Win32.SetWindowPosFlags.IgnoreZOrder);
            }
        }

        /// <summary>
        /// Updates the _image cached version of the control to reflect the most recent state.
        /// </summary>
        public void UpdateCachedImage(bool invalidateControl)
        {
            // If the content is larger than the host in either dimension, no snapshot is taken and
            // _imageValid stays as it was, so a stale snapshot is tried again on the next paint.
            Size sz = _content.Size;
            if (sz.Width > Size.Width || sz.Height > Size.Height)
                return;

            // ResizeBitmap receives the old bitmap and the content size, and its result replaces
            // _image.
            _image = UIElements.ResizeBitmap(sz, _image, this);

            if (_image != null)
            {
                // The content window is given the visible style only for the duration of WM_PRINT,
                // then returned to its earlier state.
                bool wasVisible = Win32.HasVisibleStyle(_content.Handle);
                if (!wasVisible)
                    SetVisibleStyle(_content, true);

                using (Graphics gfx = System.Drawing.Graphics.FromImage(_image))
                {
                    // PRF_NONCLIENT | PRF_CLIENT | PRF_CHILDREN | PRF_OWNED
                    Win32.SendMessage(_content.Handle, (uint)Win32.WindowsMessages.WM_PRINT, gfx.GetHdc(), new IntPtr(0x36L));
                    // The HDC taken from gfx has to be released before that Graphics is used again
                    // or disposed.
                    gfx.ReleaseHdc();
                }

                if (!wasVisible) //restore the visible style
                    SetVisibleStyle(_content, false);
            }

            // Set even when _image is null, so OnPaint does not retry until something invalidates
            // the snapshot again.
            _imageValid = true;
            // OnPaint passes false because it is already painting.
            if (invalidateControl)
                Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            // Assigning null disposes every binder, so the content no longer calls back into this
            // host.
            this.ContentPropertyChanged = null;
            if (_content != null)
            {
                // Removing a newly built delegate works because delegates with the same target and
                // method compare equal.
                _content.SizeChanged -= new EventHandler(OnContentSizeChanged);
                _content.LocationChanged -= new EventHandler(OnContentLocationChanged);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Host and content positions are mirrored in both directions; the inequality checks stop
        /// the two change events from calling each other endlessly.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (_content.Location != Location)
                _content.Location = Location;
        }

        void OnContentLocationChanged(object sender, System.EventArgs args)
        {
            if (_content.Location != Location)
                Location = _content.Location;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Resizing the host resizes the content and marks the snapshot stale; the content's
            // SizeChanged then finds the sizes equal and does nothing.
            if (!Size.Equals(_content.Size))
            {
                _content.Size = Size;
                _imageValid = false;
            }
        }

        void OnContentSizeChanged(object sender, EventArgs args)
        {
            // Setting Size here raises OnSizeChanged, which finds the sizes equal and neither
            // writes back nor invalidates.
            if (_content.Size != Size)
                Size = _content.Size;
        }

        //If an optional transform is provided, it is used to draw the control; otherwise a drawing cachedImage is rendered and rapidly painted
        public void DrawToGraphics(Graphics g, int x, int y, ColorMatrix transform)
        {
            // Draws the snapshot at (x, y) even if it is stale; a null transform draws it without
            // color changes.
            if (_image != null)
            {
                if (transform != null)
                {
                    Rectangle dest = new Rectangle();
                    dest.X = x;
                    dest.Y = y;
                    dest.Size = _content.Bounds.Size;
                    ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();
                    // The matrix applies only to bitmap drawing. For example, Matrix33 set to 0.5
                    // draws the control half transparent.
                    imageAttributes.SetColorMatrix(transform, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                    g.DrawImage(_image, dest, 0, 0, dest.Width, dest.Height, GraphicsUnit.Pixel, imageAttributes);
                }
                else
                {
                    // The source rectangle starts at the bitmap's origin and has the content's
                    // size, so only that part of _image is drawn at (x, y).
                    Rectangle dest = new Rectangle();
                    dest.X = 0;
                    dest.Y = 0;
                    dest.Size = _content.Bounds.Size;
                    g.DrawImage(_image, x, y, dest, GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// Uses the first strategy that applies: ICloneable, then binary serialization for
        /// serializable types, then a new instance with public read-write properties copied.
        /// Exceptions in every strategy are swallowed, and a null copy makes Clone return null.
        /// </summary>
        internal virtual ControlHost Clone()
        {
            Control copy = null;

            if (_content is ICloneable)
            {
                try
                {
                    ICloneable featureProvider = _content as ICloneable;
                    // 'as Control' gives null if Clone returns something that is not a Control.
                    copy = featureProvider.Clone() as Control;
                }
                catch (Exception)
                {
                }
            }
            else if (_content.GetType().IsSerializable)
            {
                //use binary serialization to do the clone
                try
                {
                    IFormatter formatter = new BinaryFormatter();
                    Stream stream = new MemoryStream();
                    using (stream)
                    {
                        formatter.Serialize(stream, _content);
                        // The stream has to be rewound before Deserialize reads back what was just
                        // written.
                        stream.Seek(0, SeekOrigin.Begin);
                        copy = (Control)formatter.Deserialize(stream);
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Exhaustive... copy all the properties
                try
                {
                    Type t = _content.GetType();
                    // This needs a public parameterless constructor; if there is none, the outer
                    // catch leaves copy null.
                    copy = (Control)Activator.CreateInstance(t);
                    PropertyInfo[] properties = t.GetProperties();
                    foreach (PropertyInfo p in properties)
                    {
                        // WindowTarget is skipped by name, and a failure on one property is
                        // ignored so the rest are still copied.
                        if (p.CanRead && p.CanWrite && p.Name != "WindowTarget")
                        {
                            try
                            {
                                object originalValue = p.GetGetMethod().Invoke(_content, null);
                                object newValue = p.GetGetMethod().Invoke(copy, null);
                                // Setters run only where a value differs from the new instance's
                                // own value; equal BackColor values, for example, are skipped.
                                if (originalValue == null && newValue == null)
                                    continue;
                                if ((originalValue == null) || (newValue == null) || (!originalValue.Equals(newValue)))
                                {
                                    p.GetSetMethod().Invoke(copy, new object[] { originalValue });
                                }
                            }
                            catch (Exception)
                            {
                                //lots of fishy exceptions here!!
                                //OK
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //OK - fishy!
                }
            }

            if (copy != null)
            {
                // The new host gets a null host name and the same original assembly and type
                // names; CopyMemberHosts then copies member hosts from this one.
                ControlHost n = new ControlHost(Editor, copy, null, _originalType.AssemblyName, _originalType.ControlType);
                n.CopyMemberHosts(this);

                return n;
            }
            else
            {
                //copy failed
                return null;
            }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // The snapshot is rebuilt lazily. The bool overload then draws nothing if the rebuild
            // left the snapshot invalid or null.
            if (!_imageValid)
                UpdateCachedImage(false);
            DrawToGraphics(e.Graphics, 0, 0, false);

            Rectangle r = ClientRectangle;
            // The hover fill is drawn only while the mouse pointer lies inside the host.
            if (IsVisualEffectOn(ContentHost.VisualEffect.ContentHighlight))
            {
                if (ClientRectangle.Contains(PointToClient(Control.MousePosition)))
                {
                    e.Graphics.FillRectangle(UIElements.BrushHoverComponent, r);
                }
            }
            if (IsVisualEffectAllowed(ContentHost.VisualEffect.Frame))
            {
                // The outline also depends on the editor's DrawControlOulines setting.
                if (Editor.DrawControlOulines)
                {
                    // Width and height are reduced by 1 because DrawRectangle covers one pixel
                    // beyond the given size.
                    Rectangle inner = new Rectangle(0, 0, r.Width - 1, r.Height - 1);
                    e.Graphics.DrawRectangle(UIElements.PenOutlineComponent, inner);
                }
            }
            if (IsVisualEffectOn(ContentHost.VisualEffect.AnchorIcon))
                e.Graphics.DrawImageUnscaled(UIElements.AnchorImage, 4, 4);
            if (IsVisualEffectOn(ContentHost.VisualEffect.BorderHighlight))
                DrawHighlightedRect(e.Graphics, r);

            base.OnPaint(e);
        }

        public static void DrawHighlightedRect(Graphics graphics, Rectangle frameRect)
        {
            // Insets the frame by the pen width so that the thick pen, which straddles the
            // outline, stays inside. Example: a 3.0 pen gives w=3, and a 100x50 frame at (0,0)
            // becomes 97x47 at (1,1).
            int w = (int)(UIElements.PenHighlightedComponent.Width + 0.5); //the width of the pen (expanded to an integer)
            frameRect.Width -= w;
            frameRect.Height -= w;
            frameRect.X += w / 2;
            frameRect.Y += w / 2;
            graphics.DrawRectangle(UIElements.PenHighlightedComponent, frameRect);
        }

        /// <summary>
        /// Unlike the ColorMatrix overload, this one draws nothing while the snapshot is stale, and
        /// draws the whole bitmap rather than a rectangle of the content's size.
        /// </summary>
        public void DrawToGraphics(Graphics g, int x, int y, bool highlighted)
        {
            if (_imageValid && (_image != null))
            {
                g.DrawImageUnscaled(_image, x, y);
                if (highlighted)
                {
                    Rectangle frameRect = ClientRectangle;
                    // The highlight frame uses the host's client size, moved to (x, y).
                    frameRect.Location = new Point(x, y);
                    ControlHost.DrawHighlightedRect(g, frameRect);
                }
            }
        }

        public int DbgID { get; private set; }
    }
}
