/*
 * Owns an off-screen GDI bitmap selected into a memory device context compatible with a control's
 * DC, so drawing done through GetGraphics can later be copied onto a Graphics with BitBlt.
 * Initialize creates the handles and DrawTo copies pixels out. Dispose restores the DC's original
 * selection before deleting both handles.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
	public class GdiBitmap : IDisposable
	{
		// Fields
		private IntPtr _bmp = IntPtr.Zero;
		private IntPtr _hMemDC = IntPtr.Zero;
		private IntPtr _bmpOldSelectedInDC = IntPtr.Zero;
		// NOTE: _area is relative to the containing GdiBitmap
		private Rectangle _area = new Rectangle();
 
		// Properties
		public int Width { get; protected set; }
		public int Height { get; protected set; }
 
		// Constructor
		public GdiBitmap(Rectangle area, Control c)
			: this(area.Width, area.Height, c)
		{
			// Set after the chained constructor runs, because Initialize resets the area's
			// position to (0,0).
			_area.X = area.X;
			_area.Y = area.Y;
		}
 
		public GdiBitmap(int width, int height, Control c)
		{
			IntPtr controlHdc = (c != null) ? c.Handle : IntPtr.Zero;
			IntPtr dc = IntPtr.Zero;
 
			try
			{
				dc = Win32.GetDC(controlHdc);
				Initialize(width, height, dc);
			}
			finally
			{
				// The DC from GetDC is only borrowed for creating compatible objects and is
				// released right away.
				if (dc != IntPtr.Zero)
				{
					Win32.ReleaseDC(controlHdc, dc);
				}
			}
		}
 
		protected void Initialize(int width, int height, IntPtr compatibleDC)
		{
			_bmp = Win32.CreateCompatibleBitmap(compatibleDC, width, height);
			_hMemDC = Win32.CreateCompatibleDC(compatibleDC);
			// The previously selected object is kept so Dispose can put it back, since a GDI
			// object still selected into a DC cannot be deleted.
			_bmpOldSelectedInDC = Win32.SelectObject(_hMemDC, _bmp);
			_area.X = 0;
			_area.Y = 0;
			_area.Width = width;
			_area.Height = height;
			Width = width;
			Height = height;
		}
 
		// IDisposable implementation
		public void Dispose()
		{
			if (_hMemDC != IntPtr.Zero)
			{
				Win32.SelectObject(_hMemDC, _bmpOldSelectedInDC);
				Win32.DeleteDC(_hMemDC);
			}
 
			if (_bmp != IntPtr.Zero)
			{
				Win32.DeleteObject(_bmp);
				_bmp = IntPtr.Zero;
			}
 
			Width = 0;
			Height = 0;
		}
 
		public Rectangle Bounds { get { return _area; } }

		public void DrawTo(Graphics g)
		{
			DrawTo(g, _area.X, _area.Y, Width, Height);
		}
 
		public void DrawTo(Graphics g, int x, int y, int w, int h)
		{
			if (_bmp == IntPtr.Zero)
			{
				return;
			}
 
			IntPtr ClientDC = IntPtr.Zero;
 
			try
			{
				ClientDC = g.GetHdc();
 
				// Clamps the copied size to the bitmap's size; the source position passed to
				// BitBlt is (0,0).
				if (w > Width)
					w = Width;
 
				if (h > Height)
					h = Height;
				
				Win32.BitBlt(ClientDC, x, y, w, h, _hMemDC, 0, 0,
					Win32.TernaryRasterOperations.SRCCOPY);
			}
			finally
			{
				if (ClientDC != IntPtr.Zero)
				{
					g.ReleaseHdc(ClientDC);
				}
			}
		}
 
		public Graphics GetGraphics()
		{
			return Win32.GraphicsFromHdc(_hMemDC);
		}
 
		public bool MatchSize(Size size)
		{
			return _area.Width == size.Width && _area.Height == size.Height;
		}

		public void SetDrawingOrigin(int x, int y)
		{
			if(_hMemDC != IntPtr.Zero)
			{
				Win32.POINT pt;
				Win32.SetWindowOrgEx(_hMemDC, x, y, out pt);
				Win32.SetViewportOrgEx(_hMemDC, x, y, out pt);
			}
		}
	}
}
