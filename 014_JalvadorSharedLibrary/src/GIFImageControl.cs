/*
 * Plays an animated GIF inside a WPF Image. The image named by Source is loaded once into a GDI+
 * bitmap, System.Drawing.ImageAnimator steps through its frames, and each new frame is copied into
 * Source as a WPF BitmapSource. Animation starts and stops with the PlayAnimation property and
 * with the control's visibility. ImageAnimator reports frame changes on its own thread, so each
 * update is queued back onto the control's Dispatcher before it touches the image.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.ComponentModel;
using System.Windows.Threading;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public class GIFImageControl : Image
    {
        #region Animation Behavior
        /// <summary>
        /// Defaults to true, so a GIF starts animating as soon as it is loaded unless this is
        /// switched off.
        /// </summary>
        public static readonly DependencyProperty PlayAnimationProperty = DependencyProperty.Register("PlayAnimation", typeof(bool), typeof(GIFImageControl), new UIPropertyMetadata(true, PlayAnimation_Changed));

        public bool PlayAnimation
        {
            get { return (bool)GetValue(PlayAnimationProperty); }
            set { SetValue(PlayAnimationProperty, value); }
        }

        /// <summary>
        /// Turning animation on registers the frame callback only once a bitmap exists. Turning it
        /// off unregisters the callback, so no further frame updates are queued.
        /// </summary>
        static void PlayAnimation_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (GIFImageControl)d;
            if ((bool)e.NewValue)
            {
                if (source._Bitmap != null)
                {
                    System.Drawing.ImageAnimator.Animate(source._Bitmap, source.OnFrameChanged);
                }
            }
            else
            {
                System.Drawing.ImageAnimator.StopAnimate(source._Bitmap, source.OnFrameChanged);
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Runs after the XAML attributes, including Source, have been applied, so the bitmap loads
        /// once at initialization.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            SetImageGIFSource();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// GDI+ copy of the GIF that ImageAnimator advances. It is owned by this control and
        /// disposed when it is replaced.
        /// </summary>
        private System.Drawing.Bitmap _Bitmap;

        public GIFImageControl()
        {
            // Pauses frame updates while the control is hidden. When the control is shown again,
            // animation resumes only if PlayAnimation is still true.
            this.IsVisibleChanged += (o, e) =>
            {
                if (_Bitmap == null) return;

                if (this.IsVisible)
                {
                    if (this.PlayAnimation)
                        System.Drawing.ImageAnimator.Animate(_Bitmap, OnFrameChanged);
                }
                else
                {
                    System.Drawing.ImageAnimator.StopAnimate(_Bitmap, OnFrameChanged);
                }
            };
        }

        /// <summary>
        /// Stops animating any previous bitmap before disposing it, so ImageAnimator is not left
        /// holding a disposed bitmap.
        /// </summary>
        private void SetImageGIFSource()
        {
            if (_Bitmap != null)
            {
                System.Drawing.ImageAnimator.StopAnimate(_Bitmap, OnFrameChanged);
                _Bitmap.Dispose();
                _Bitmap = null;
            }

            System.IO.Stream stream = null;
            try
            {
                // Source's string form is parsed as an absolute URI and opened as an application
                // resource stream.
                var streamResourceInfo = Application.GetResourceStream(new
                        Uri(Source.ToString()));
                stream = streamResourceInfo.Stream;
                _Bitmap = new System.Drawing.Bitmap(stream);
            }
            catch (Exception xevc)
            {
                // In the designer a load failure simply returns and leaves _Bitmap null.
                if (DesignerProperties.GetIsInDesignMode(this))
                    // Ignore expected exceptions in the DesignTime
                    // mode and preserve the XAML designer from crashing
                    return;
                // Outside the designer, the failure is rethrown with a localized message built
                // from the source URI and the inner exception's message.
                throw new ApplicationException(
                    string.Format(Localizable.ErrImageXLoadErrorY,
                    Source.ToString(), xevc.Message), xevc);
            }
            if (this.PlayAnimation)
                System.Drawing.ImageAnimator.Animate(_Bitmap, OnFrameChanged);
        }

        private delegate void OnFrameChangedDelegate();

        /// <summary>
        /// Called on ImageAnimator's thread. BeginInvoke queues the update to the UI thread without
        /// waiting for it.
        /// </summary>
        private void OnFrameChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new OnFrameChangedDelegate(OnFrameChangedInMainThread));
        }

        private void OnFrameChangedInMainThread()
        {
            // Rechecks PlayAnimation, because callbacks already queued can still run after
            // animation was turned off.
            if (this.PlayAnimation)
            {
                System.Drawing.ImageAnimator.UpdateFrames(_Bitmap);
                // Every frame replaces Source with a newly created BitmapSource of the current
                // frame.
                Source = GetBitmapSource(_Bitmap);
                this.InvalidateVisual();
            }
        }

        [DllImport("gdi32.dll")]
        private static extern IntPtr DeleteObject(IntPtr hDc);

        private static BitmapSource GetBitmapSource(System.Drawing.Bitmap gdiBitmap)
        {
            // GetHbitmap creates a new GDI handle on each call. The finally block deletes it after
            // conversion, even if the conversion throws.
            IntPtr hBitmap = gdiBitmap.GetHbitmap();
            try
            {
                BitmapSource wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());

                return wpfBitmap;
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        #endregion
    }
}
