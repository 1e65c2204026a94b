/*
 * Keeps one cached GdiBitmap for reuse as a drawing surface. GetBitmap hands out the cached bitmap
 * when it is large enough. Otherwise it makes a new one at the largest width and height ever
 * requested, so buffers only grow. The caller owns the bitmap until ReturnBitmap, which keeps it
 * or disposes it. Only one borrower at a time gets the cached copy; a second request made before
 * the return gets a new bitmap.
 */
using System;
using Jalvador.HMI.Controls.Rendering;

namespace Jalvador.HMI.Support
{
    public class BitmapSurfaceProvider : IBitmapSurfaceProvider, IDisposable
    {
        #region Private data
        private GdiBitmap _current;
        private int _maxW;
        private int _maxH;
        #endregion

        /// <summary>
        /// Only raises the stored maxima; each dimension is tracked separately.
        /// </summary>
        public void SetPossibleMaxSize(int w, int h)
        {
            if (_maxW < w)
            {
                _maxW = w;
            }

            if (_maxH < h)
            {
                _maxH = h;
            }
        }

        public GdiBitmap GetBitmap(int w, int h)
        {
            lock (this)
            {
                GdiBitmap ret = _current;
                SetPossibleMaxSize(w, h);

                // Example: after a request for 120x80, a request for 50x200 raises the maxima to
                // 120x200. The cached bitmap is too short, so it is disposed and a new 120x200
                // bitmap is made.
                if (_current == null || _current.Width < w || _current.Height < h)
                {
                    if (_current != null)
                    {
                        _current.Dispose();
                        _current = null;
                    }

                    ret = new GdiBitmap(_maxW, _maxH, null);
                }

                // The cache is emptied whether or not the cached bitmap was handed out, so the
                // caller is the sole owner.
                _current = null;

                return ret;
            }
        }

        public void ReturnBitmap(GdiBitmap bmp)
        {
            if (bmp == null)
            {
                throw new ArgumentNullException("bmp");
            }

            lock (this)
            {
            if (_current != null)
            {
                // A returned bitmap replaces the cached one only if it is larger in both
                // dimensions. Example: with a 200x100 bitmap cached, a returned 300x100 one is
                // disposed.
                if (bmp.Width > _current.Width && bmp.Height > _current.Height)
                {
                    _current.Dispose();
                    _current = bmp;
                }
                else
                {
                    bmp.Dispose();
                }
            }
            else
            {
                if (bmp.Width > 0 && bmp.Height > 0)
                {
                    _current = bmp;
                }
                else
                {
                    bmp.Dispose();
                }
            }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_current != null)
            {
                _current.Dispose();
                _current = null;
            }
        }

        #endregion
    }
}
