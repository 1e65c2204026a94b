/*
 * Computes the ratio between device-independent pixels and device pixels once, then caches it.
 * Until the main window has a presentation source, the getter returns 1.0 and tries again on the
 * next call.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    public static class DPIScalingHelper
    {
        private static double _scaleToDevicePixels = 1.0;
        private static bool _notInitialized = true;

        public static double ScaleToDevicePixels
        {
            get
            {
                if(_notInitialized)
                {
                    var app = Application.Current;

                    if(app != null && app.MainWindow != null)
                    {
                        var source = PresentationSource.FromVisual(app.MainWindow);

                        if(source != null && source.CompositionTarget != null)
                        {
                            // The square root of the determinant gives the per-axis factor for
                            // uniform scaling. At 150% scaling each axis is multiplied by 1/1.5,
                            // so the determinant is 0.444 and its root is 0.667.
                            _scaleToDevicePixels = Math.Sqrt(source.CompositionTarget.TransformFromDevice.Determinant);
                            _notInitialized = false;
                        }
                    }
                }

                return _scaleToDevicePixels;
            }
        }
    }
}
