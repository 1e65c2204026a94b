/*
 * Each public wrapper checks IsWindows first and passes the call to user32 or gdi32. Otherwise it
 * works on two managed tables: s_Objects maps handles made by Add to pen, brush, region or bitmap
 * objects, and s_Dcs holds each DC's selections, origins, clip and background color. Drawing calls
 * build a Graphics through GraphicsFromHdc, which applies that state. A memory DC must have a
 * bitmap selected (CreateCompatibleDC, CreateCompatibleBitmap, SelectObject) before anything draws
 * on it. DeleteDC and DeleteObject free what Add allocated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
	/// <summary>
	/// The user32/gdi32 calls, structures and constants the HMI uses. On Windows each call goes to
	/// the system. Elsewhere (Mono) there is no gdi32: device contexts, pens, brushes, regions and
	/// memory bitmaps are kept here and drawn with System.Drawing on the Graphics behind the HDC.
	/// The raw-window calls (CustomWindow) stay Windows-only.
	/// </summary>
	public static class Win32
	{
		/// <summary>
		/// Only Win32NT and WinCE count as Windows; every other platform value takes the managed
		/// path.
		/// </summary>
		public static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT
			|| Environment.OSVersion.Platform == PlatformID.WinCE;

		public const uint WM_ERASEBKGND = 0x0014;
		public const uint WM_PAINT = 0x000F;
		public const uint WM_FONTCHANGE = 0x001D;
		public static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

		#region Structures and enums
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			/// <summary>
			/// Right and Bottom are edges, not sizes: RECT(10, 20, 110, 70) has Width 100 and
			/// Height 50.
			/// </summary>
			public int Left, Top, Right, Bottom;

			public RECT(int left, int top, int right, int bottom)
			{
				Left = left; Top = top; Right = right; Bottom = bottom;
			}

			public int X { get { return Left; } }
			public int Y { get { return Top; } }
			public int Width { get { return Right - Left; } }
			public int Height { get { return Bottom - Top; } }
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int X, Y;
		}

		/// <summary>
		/// The fields follow the native WNDCLASSW order; with sequential layout and Unicode
		/// strings, the struct marshals directly to RegisterClassW.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WNDCLASS
		{
			public uint style;
			public IntPtr lpfnWndProc;
			public int cbClsExtra;
			public int cbWndExtra;
			public IntPtr hInstance;
			public IntPtr hIcon;
			public IntPtr hCursor;
			public IntPtr hbrBackground;
			[MarshalAs(UnmanagedType.LPWStr)] public string lpszMenuName;
			[MarshalAs(UnmanagedType.LPWStr)] public string lpszClassName;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct CREATESTRUCT
		{
			public IntPtr lpCreateParams;
			public IntPtr hInstance;
			public IntPtr hMenu;
			public IntPtr hwndParent;
			public int cy;
			public int cx;
			public int y;
			public int x;
			public int style;
			public IntPtr lpszName;
			public IntPtr lpszClass;
			public uint dwExStyle;
		}

		[Flags]
		public enum WindowStyles : uint
		{
			WS_POPUP = 0x80000000,
			WS_CLIPCHILDREN = 0x02000000,
		}

		[Flags]
		public enum WindowStylesEx : uint
		{
			WS_EX_TOPMOST = 0x00000008,
			WS_EX_TOOLWINDOW = 0x00000080,
			WS_EX_NOACTIVATE = 0x08000000,
		}

		public enum ShowWindowCommands
		{
			Hide = 0,
			Show = 5,
		}

		public enum StockObjects
		{
			NULL_BRUSH = 5,
			DC_PEN = 19,
		}

		public enum TernaryRasterOperations : uint
		{
			SRCCOPY = 0x00CC0020,
		}
		#endregion

		#region GDI object wrappers
		/// <summary>A GDI pen, deleted on Dispose.</summary>
		public sealed class Pen : IDisposable
		{
			/// <summary>
			/// Becomes zero after Dispose, so a second Dispose does nothing.
			/// </summary>
			public IntPtr Handle { get; private set; }

			public Pen(int style, int width, Color color)
			{
				// Off Windows only style 5 is recognised: it marks the pen as null so RoundRect
				// draws no outline, and any other style draws a solid line.
				Handle = IsWindows ? NativeMethods.CreatePen(style, width, Color2COLORREF(color))
					: Add(new PenObj { Color = color, Width = width, Null = style == 5 /*PS_NULL*/ });
			}

			public void Dispose()
			{
				if (Handle != IntPtr.Zero) DeleteObject(Handle);
				Handle = IntPtr.Zero;
			}
		}

		/// <summary>A GDI solid brush, deleted on Dispose.</summary>
		public sealed class SolidBrush : IDisposable
		{
			public IntPtr Handle { get; private set; }

			public SolidBrush(Color color)
			{
				Handle = IsWindows ? NativeMethods.CreateSolidBrush(Color2COLORREF(color))
					: Add(new BrushObj { Color = color });
			}

			public void Dispose()
			{
				if (Handle != IntPtr.Zero) DeleteObject(Handle);
				Handle = IntPtr.Zero;
			}
		}

		/// <summary>Selects an object into a DC and puts the previous one back on Dispose.</summary>
		public sealed class SelectGdiObject : IDisposable
		{
			private IntPtr _dc, _old;

			public SelectGdiObject(IntPtr dc, IntPtr obj)
			{
				_dc = dc;
				// Keeps the object that was selected before, so Dispose can restore it exactly
				// once; it suits a using block.
				_old = SelectObject(dc, obj);
			}

			public void Dispose()
			{
				if (_dc != IntPtr.Zero) SelectObject(_dc, _old);
				_dc = IntPtr.Zero;
			}
		}

		public static uint Color2COLORREF(Color color)
		{
			// COLORREF packs red in the low byte, then green, then blue: R 0x12, G 0x34, B 0x56
			// gives 0x563412. Alpha is dropped.
			return (uint)(color.R | (color.G << 8) | (color.B << 16));
		}

		private static Color COLORREF2Color(uint c)
		{
			// The reverse of Color2COLORREF; the result is always opaque.
			return Color.FromArgb((int)(c & 0xff), (int)((c >> 8) & 0xff), (int)((c >> 16) & 0xff));
		}
		#endregion

		#region Managed GDI (Mono)
		private class PenObj { public Color Color; public int Width; public bool Null; }
		private class BrushObj { public Color Color; public bool Null; }
		private class RgnObj { public Rectangle Rect; }
		private class BitmapObj { public Bitmap Bitmap; }
		private class DcState
		{
			/// <summary>
			/// A new DC starts with a black one-pixel pen, a white brush, no bitmap, no clip and a
			/// white background (0xffffff).
			/// </summary>
			public object Pen = s_DcPen, Brush = s_WhiteBrush, Bitmap;
			public Rectangle? Clip;
			public Point Origin, Viewport;
			public uint BkColor = 0xffffff;
			public bool Memory;
		}

		private static readonly PenObj s_DcPen = new PenObj { Color = Color.Black, Width = 1 };
		private static readonly BrushObj s_WhiteBrush = new BrushObj { Color = Color.White };
		private static readonly BrushObj s_NullBrush = new BrushObj { Null = true };
		private static readonly Dictionary<IntPtr, object> s_Objects = new Dictionary<IntPtr, object>();
		private static readonly Dictionary<IntPtr, DcState> s_Dcs = new Dictionary<IntPtr, DcState>();

		/// <summary>
		/// The handle is the lookup key, and its native byte is freed again by DeleteObject.
		/// </summary>
		private static IntPtr Add(object o)
		{
			// A one-byte native block gives a handle that no real HDC or other object can share.
			IntPtr h = Marshal.AllocHGlobal(1);
			lock (s_Objects) s_Objects[h] = o;
			return h;
		}

		private static object Get(IntPtr h)
		{
			object o;
			lock (s_Objects) s_Objects.TryGetValue(h, out o);
			return o;
		}

		/// <summary>
		/// Creates state on first use, so any HDC (including one never made here) gets the defaults
		/// the first time it is touched; only DeleteDC removes an entry.
		/// </summary>
		private static DcState Dc(IntPtr dc)
		{
			lock (s_Dcs)
			{
				DcState s;
				if (!s_Dcs.TryGetValue(dc, out s)) s_Dcs[dc] = s = new DcState();
				return s;
			}
		}

		/// <summary>Object handles are kept in the same table as the DCs' selections.</summary>
		private static IntPtr Handle(object o)
		{
			// The stock objects get fixed pseudo-handles (0x70000000 OR their stock index, with
			// the white brush at index 0) and are never in s_Objects. Any other object is found by
			// a linear search, and zero comes back when it is not registered.
			if (o == s_DcPen) return new IntPtr((int)StockObjects.DC_PEN | 0x70000000);
			if (o == s_NullBrush) return new IntPtr((int)StockObjects.NULL_BRUSH | 0x70000000);
			if (o == s_WhiteBrush) return new IntPtr(0x70000000);
			lock (s_Objects)
				foreach (KeyValuePair<IntPtr, object> kv in s_Objects)
					if (kv.Value == o) return kv.Key;
			return IntPtr.Zero;
		}

		private static object Resolve(IntPtr h)
		{
			// The reverse of Handle: the pseudo-handles map back to the shared stock objects, and
			// everything else is looked up in s_Objects.
			long v = h.ToInt64();
			if (v == ((int)StockObjects.DC_PEN | 0x70000000)) return s_DcPen;
			if (v == ((int)StockObjects.NULL_BRUSH | 0x70000000)) return s_NullBrush;
			if (v == 0x70000000) return s_WhiteBrush;
			return Get(h);
		}

		/// <summary>
		/// A Graphics on the surface behind dc (a memory DC's selected bitmap, or the Graphics that
		/// handed the HDC out), with the DC's origin and clip applied. The caller disposes it.
		/// </summary>
		public static Graphics GraphicsFromHdc(IntPtr dc)
		{
			if (IsWindows) return Graphics.FromHdc(dc);
			DcState s = Dc(dc);
			Graphics g;
			if (s.Memory)
			{
				BitmapObj b = s.Bitmap as BitmapObj;
				// Drawing on a memory DC before a bitmap is selected fails here.
				if (b == null) throw new InvalidOperationException("No bitmap selected into the memory DC");
				g = Graphics.FromImage(b.Bitmap);
			}
			else
				g = Graphics.FromHdc(dc);
			// Maps logical to device coordinates: with the window origin at (100, 50) and the
			// viewport at (0, 0), the translation is (-100, -50), so logical (100, 50) lands on
			// pixel (0, 0).
			g.TranslateTransform(s.Viewport.X - s.Origin.X, s.Viewport.Y - s.Origin.Y);
			// Set after the translation, so the clip rectangle is in the translated coordinates;
			// it is intersected with any clip the Graphics already had.
			if (s.Clip.HasValue) g.SetClip(s.Clip.Value, CombineMode.Intersect);
			return g;
		}
		#endregion

		#region GDI calls
		public static IntPtr GetDC(IntPtr hWnd)
		{
			if (IsWindows) return NativeMethods.GetDC(hWnd);
			// Only used to make compatible objects: a memory DC serves.
			return CreateCompatibleDC(IntPtr.Zero);
		}

		public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
		{
			if (IsWindows) return NativeMethods.ReleaseDC(hWnd, hDC);
			return DeleteDC(hDC) ? 1 : 0;
		}

		public static IntPtr CreateCompatibleDC(IntPtr hdc)
		{
			if (IsWindows) return NativeMethods.CreateCompatibleDC(hdc);
			// The placeholder object only reserves a handle, so DeleteDC can free it through
			// DeleteObject.
			IntPtr h = Add(new object());
			Dc(h).Memory = true;
			return h;
		}

		public static bool DeleteDC(IntPtr hdc)
		{
			if (IsWindows) return NativeMethods.DeleteDC(hdc);
			lock (s_Dcs) s_Dcs.Remove(hdc);
			// For an HDC not made by Add, DeleteObject finds nothing and this returns false.
			return DeleteObject(hdc);
		}

		public static IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height)
		{
			if (IsWindows) return NativeMethods.CreateCompatibleBitmap(hdc, width, height);
			// Sizes are raised to at least 1×1, because a Bitmap cannot have zero or negative
			// size.
			return Add(new BitmapObj { Bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height)) });
		}

		public static IntPtr SelectObject(IntPtr hdc, IntPtr obj)
		{
			if (IsWindows) return NativeMethods.SelectObject(hdc, obj);
			// An unknown handle changes nothing and returns zero.
			object o = Resolve(obj);
			if (o == null) return IntPtr.Zero;
			DcState s = Dc(hdc);
			object old;
			// Pens, brushes and bitmaps replace their slot and return the previous object's
			// handle. A region is copied into the clip and returns SIMPLEREGION (2) instead of a
			// handle, so later changes to the region do not reach the DC.
			if (o is PenObj) { old = s.Pen; s.Pen = o; }
			else if (o is BrushObj) { old = s.Brush; s.Brush = o; }
			else if (o is BitmapObj) { old = s.Bitmap; s.Bitmap = o; }
			else if (o is RgnObj) { s.Clip = ((RgnObj)o).Rect; return new IntPtr(2); /*SIMPLEREGION*/ }
			else return IntPtr.Zero;
			// Zero when the slot was empty, as the bitmap slot of a new DC is.
			return old == null ? IntPtr.Zero : Handle(old);
		}

		public static bool DeleteObject(IntPtr obj)
		{
			if (IsWindows) return NativeMethods.DeleteObject(obj);
			object o;
			lock (s_Objects)
			{
				// Unknown handles and the stock pseudo-handles are not in the table, so deleting
				// them returns false.
				if (!s_Objects.TryGetValue(obj, out o)) return false;
				s_Objects.Remove(obj);
			}
			BitmapObj b = o as BitmapObj;
			// A bitmap object owns its Bitmap, so the Bitmap is disposed together with the handle.
			if (b != null) b.Bitmap.Dispose();
			Marshal.FreeHGlobal(obj);
			return true;
		}

		public static IntPtr GetStockObject(StockObjects obj)
		{
			if (IsWindows) return NativeMethods.GetStockObject((int)obj);
			// Any stock object other than DC_PEN resolves to the null brush.
			return Handle(obj == StockObjects.DC_PEN ? (object)s_DcPen : s_NullBrush);
		}

		public static bool RoundRect(IntPtr hdc, int left, int top, int right, int bottom, int width, int height)
		{
			if (IsWindows) return NativeMethods.RoundRect(hdc, left, top, right, bottom, width, height);
			DcState s = Dc(hdc);
			PenObj pen = s.Pen as PenObj;
			BrushObj brush = s.Brush as BrushObj;
			using (Graphics g = GraphicsFromHdc(hdc))
			using (GraphicsPath path = RoundPath(left, top, right - 1, bottom - 1, width, height))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				// Fills before outlining, so the outline is drawn on top; a null brush or null pen
				// skips its step, and the pen is never narrower than 1.
				if (brush != null && !brush.Null)
					using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(brush.Color))
						g.FillPath(b, path);
				if (pen != null && !pen.Null)
					using (System.Drawing.Pen p = new System.Drawing.Pen(pen.Color, Math.Max(1, pen.Width)))
						g.DrawPath(p, path);
			}
			return true;
		}

		private static GraphicsPath RoundPath(int l, int t, int r, int b, int ew, int eh)
		{
			GraphicsPath path = new GraphicsPath();
			// The corner ellipse is capped at the box size; if either dimension is zero or less, a
			// plain rectangle is used.
			ew = Math.Min(ew, r - l); eh = Math.Min(eh, b - t);
			if (ew <= 0 || eh <= 0)
			{
				path.AddRectangle(new Rectangle(l, t, r - l, b - t));
				return path;
			}
			// The arcs run clockwise from the top-left corner: 180–270°, then top-right 270–360°,
			// bottom-right 0–90° and bottom-left 90–180°. With box 0..9 and a 4×4 ellipse, they
			// sit at (0,0), (5,0), (5,5) and (0,5).
			path.AddArc(l, t, ew, eh, 180, 90);
			path.AddArc(r - ew, t, ew, eh, 270, 90);
			path.AddArc(r - ew, b - eh, ew, eh, 0, 90);
			path.AddArc(l, b - eh, ew, eh, 90, 90);
			path.CloseFigure();
			return path;
		}

		public static bool DrawFocusRect(IntPtr hDC, ref RECT lprc)
		{
			if (IsWindows) return NativeMethods.DrawFocusRect(hDC, ref lprc);
			using (Graphics g = GraphicsFromHdc(hDC))
			using (System.Drawing.Pen p = new System.Drawing.Pen(Color.Black, 1))
			{
				p.DashStyle = DashStyle.Dot;
				// A black dotted outline on the rectangle's inside edge, kept one pixel in from
				// the right and bottom.
				g.DrawRectangle(p, lprc.X, lprc.Y, lprc.Width - 1, lprc.Height - 1);
			}
			return true;
		}

		public static bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop)
		{
			if (IsWindows) return NativeMethods.BitBlt(hdc, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
			// Copies from the bitmap selected in the source DC, pixel for pixel at the same size;
			// with no bitmap it returns false. Off Windows every raster operation draws as a copy.
			BitmapObj src = Dc(hdcSrc).Bitmap as BitmapObj;
			if (src == null) return false;
			using (Graphics g = GraphicsFromHdc(hdc))
				g.DrawImage(src.Bitmap, new Rectangle(nXDest, nYDest, nWidth, nHeight), new Rectangle(nXSrc, nYSrc, nWidth, nHeight), GraphicsUnit.Pixel);
			return true;
		}

		public static IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect)
		{
			if (IsWindows) return NativeMethods.CreateRectRgn(nLeftRect, nTopRect, nRightRect, nBottomRect);
			// The region is kept as a single rectangle built from its edges.
			return Add(new RgnObj { Rect = Rectangle.FromLTRB(nLeftRect, nTopRect, nRightRect, nBottomRect) });
		}

		/// <summary>1 and a copy of the clip in hrgn when the DC has a clip, 0 when it has none.</summary>
		public static int GetClipRgn(IntPtr hdc, IntPtr hrgn)
		{
			// Writes into an existing region object; it returns 0 when the DC has no clip or hrgn
			// is not a region made here.
			if (IsWindows) return NativeMethods.GetClipRgn(hdc, hrgn);
			DcState s = Dc(hdc);
			RgnObj r = Get(hrgn) as RgnObj;
			if (!s.Clip.HasValue || r == null) return 0;
			r.Rect = s.Clip.Value;
			return 1;
		}

		public static int SelectClipRgn(IntPtr hdc, IntPtr hrgn)
		{
			if (IsWindows) return NativeMethods.SelectClipRgn(hdc, hrgn);
			RgnObj r = Get(hrgn) as RgnObj;
			// A zero or unknown region clears the clip. The rectangle is copied, so changing the
			// region later leaves the DC unchanged.
			Dc(hdc).Clip = r != null ? (Rectangle?)r.Rect : null;
			return r != null ? 2 /*SIMPLEREGION*/ : 1 /*NULLREGION*/;
		}

		public static int IntersectClipRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect)
		{
			if (IsWindows) return NativeMethods.IntersectClipRect(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect);
			DcState s = Dc(hdc);
			Rectangle r = Rectangle.FromLTRB(nLeftRect, nTopRect, nRightRect, nBottomRect);
			// Without a clip the rectangle becomes the clip. Otherwise they intersect:
			// (0,0)-(100,100) with (50,50)-(150,150) gives (50,50)-(100,100), and disjoint
			// rectangles give an empty clip.
			s.Clip = s.Clip.HasValue ? Rectangle.Intersect(s.Clip.Value, r) : r;
			return 2;
		}

		public static int OffsetRgn(IntPtr hrgn, int nXOffset, int nYOffset)
		{
			if (IsWindows) return NativeMethods.OffsetRgn(hrgn, nXOffset, nYOffset);
			RgnObj r = Get(hrgn) as RgnObj;
			if (r == null) return 0;
			// Rect is a field of a class, so Offset changes the stored rectangle in place rather
			// than a copy.
			r.Rect.Offset(nXOffset, nYOffset);
			return 2;
		}

		public static uint SetBkColor(IntPtr hdc, int crColor)
		{
			if (IsWindows) return NativeMethods.SetBkColor(hdc, crColor);
			DcState s = Dc(hdc);
			uint old = s.BkColor;
			// The stored COLORREF is what ExtTextOut's opaque fill uses later.
			s.BkColor = (uint)crColor;
			return old;
		}

		public static bool ExtTextOut(IntPtr hdc, int X, int Y, uint fuOptions, ref RECT lprc, string lpString, uint cbCount, int[] lpDx)
		{
			if (IsWindows) return NativeMethods.ExtTextOut(hdc, X, Y, fuOptions, ref lprc, lpString, cbCount, lpDx);
			DcState s = Dc(hdc);
			using (Graphics g = GraphicsFromHdc(hdc))
			{
				// Option 0x2 (ETO_OPAQUE) fills lprc with the background color before the text is
				// drawn.
				if ((fuOptions & 0x2) != 0)
					using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(COLORREF2Color(s.BkColor)))
						g.FillRectangle(b, lprc.X, lprc.Y, lprc.Width, lprc.Height);
				if (!String.IsNullOrEmpty(lpString))
					g.DrawString(lpString, Control.DefaultFont, Brushes.Black, X, Y);
			}
			return true;
		}

		public static bool SetWindowOrgEx(IntPtr hdc, int X, int Y, out POINT lpPoint)
		{
			if (IsWindows) return NativeMethods.SetWindowOrgEx(hdc, X, Y, out lpPoint);
			DcState s = Dc(hdc);
			// Returns the previous origin through lpPoint; GraphicsFromHdc reads the new one.
			lpPoint = new POINT { X = s.Origin.X, Y = s.Origin.Y };
			s.Origin = new Point(X, Y);
			return true;
		}

		public static bool SetViewportOrgEx(IntPtr hdc, int X, int Y, out POINT lpPoint)
		{
			if (IsWindows) return NativeMethods.SetViewportOrgEx(hdc, X, Y, out lpPoint);
			DcState s = Dc(hdc);
			lpPoint = new POINT { X = s.Viewport.X, Y = s.Viewport.Y };
			s.Viewport = new Point(X, Y);
			return true;
		}

		public static int AddFontResource(string lpszFilename)
		{
			if (IsWindows) return NativeMethods.AddFontResource(lpszFilename);
			// Fonts are found through fontconfig; the file is only checked here.
			return System.IO.File.Exists(lpszFilename) ? 1 : 0;
		}

		public static bool RemoveFontResource(string lpFileName)
		{
			if (IsWindows) return NativeMethods.RemoveFontResource(lpFileName);
			return System.IO.File.Exists(lpFileName);
		}
		#endregion

		#region Window calls
		public static IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam)
		{
			if (IsWindows) return NativeMethods.SendMessage(hWnd, Msg, wParam, lParam);
			// Off Windows nothing is sent, and the result is zero.
			return IntPtr.Zero;
		}

		/// <summary>The handle of the control that has the keyboard focus, or zero.</summary>
		public static IntPtr GetFocus()
		{
			if (IsWindows) return NativeMethods.GetFocus();
			// Follows ActiveControl from the active form down through nested containers to the
			// innermost control, and returns its handle only if that control reports Focused.
			Control c = Form.ActiveForm;
			ContainerControl cc;
			while ((cc = c as ContainerControl) != null && cc.ActiveControl != null)
				c = cc.ActiveControl;
			return c != null && c.Focused ? c.Handle : IntPtr.Zero;
		}

		/// <summary>Mono's text boxes draw their own caret: it stays where the box puts it.</summary>
		public static bool GetCaretPos(out Point lpPoint)
		{
			if (IsWindows) return NativeMethods.GetCaretPos(out lpPoint);
			lpPoint = Point.Empty;
			return false;
		}

		public static bool SetCaretPos(int X, int Y)
		{
			if (IsWindows) return NativeMethods.SetCaretPos(X, Y);
			// Off Windows the caret cannot be moved, so this reports failure.
			return false;
		}

		public static ushort RegisterClassW(ref WNDCLASS lpWndClass) { return NativeMethods.RegisterClassW(ref lpWndClass); }

		public static IntPtr CreateWindowExW(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam)
		{
			return NativeMethods.CreateWindowExW(dwExStyle, lpClassName, lpWindowName, dwStyle, x, y, nWidth, nHeight, hWndParent, hMenu, hInstance, lpParam);
		}

		public static IntPtr DefWindowProcW(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam) { return NativeMethods.DefWindowProcW(hWnd, msg, wParam, lParam); }
		public static bool DestroyWindow(IntPtr hWnd) { return NativeMethods.DestroyWindow(hWnd); }
		public static IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent) { return NativeMethods.SetParent(hWndChild, hWndNewParent); }
		public static bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow) { return NativeMethods.ShowWindow(hWnd, (int)nCmdShow); }
		/// <summary>
		/// lpRect is passed as a raw pointer, so IntPtr.Zero invalidates the whole client area.
		/// </summary>
		public static bool InvalidateRectPtrNull(IntPtr hWnd, IntPtr lpRect, bool bErase) { return NativeMethods.InvalidateRect(hWnd, lpRect, bErase); }
		public static bool GetClientRect(IntPtr hWnd, out RECT lpRect) { return NativeMethods.GetClientRect(hWnd, out lpRect); }
		#endregion

		/// <summary>
		/// Private, so every caller goes through the platform checks above; functions that take
		/// strings marshal them as UTF-16.
		/// </summary>
		private static class NativeMethods
		{
			[DllImport("gdi32.dll")] public static extern IntPtr CreatePen(int fnPenStyle, int nWidth, uint crColor);
			[DllImport("gdi32.dll")] public static extern IntPtr CreateSolidBrush(uint crColor);
			[DllImport("gdi32.dll")] public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
			[DllImport("gdi32.dll")] public static extern bool DeleteObject(IntPtr hObject);
			[DllImport("gdi32.dll")] public static extern IntPtr GetStockObject(int fnObject);
			[DllImport("gdi32.dll")] public static extern bool RoundRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight);
			[DllImport("gdi32.dll")] public static extern IntPtr CreateCompatibleDC(IntPtr hdc);
			[DllImport("gdi32.dll")] public static extern bool DeleteDC(IntPtr hdc);
			[DllImport("gdi32.dll")] public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);
			[DllImport("gdi32.dll")] public static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop);
			[DllImport("gdi32.dll")] public static extern IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);
			[DllImport("gdi32.dll")] public static extern int GetClipRgn(IntPtr hdc, IntPtr hrgn);
			[DllImport("gdi32.dll")] public static extern int SelectClipRgn(IntPtr hdc, IntPtr hrgn);
			[DllImport("gdi32.dll")] public static extern int IntersectClipRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);
			[DllImport("gdi32.dll")] public static extern int OffsetRgn(IntPtr hrgn, int nXOffset, int nYOffset);
			[DllImport("gdi32.dll")] public static extern uint SetBkColor(IntPtr hdc, int crColor);
			[DllImport("gdi32.dll", CharSet = CharSet.Unicode)] public static extern bool ExtTextOut(IntPtr hdc, int X, int Y, uint fuOptions, ref RECT lprc, string lpString, uint cbCount, int[] lpDx);
			[DllImport("gdi32.dll")] public static extern bool SetWindowOrgEx(IntPtr hdc, int X, int Y, out POINT lpPoint);
			[DllImport("gdi32.dll")] public static extern bool SetViewportOrgEx(IntPtr hdc, int X, int Y, out POINT lpPoint);
			[DllImport("gdi32.dll", CharSet = CharSet.Unicode)] public static extern int AddFontResource(string lpszFilename);
			[DllImport("gdi32.dll", CharSet = CharSet.Unicode)] public static extern bool RemoveFontResource(string lpFileName);
			[DllImport("user32.dll")] public static extern bool DrawFocusRect(IntPtr hDC, ref RECT lprc);
			[DllImport("user32.dll")] public static extern IntPtr GetDC(IntPtr hWnd);
			[DllImport("user32.dll")] public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
			[DllImport("user32.dll")] public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
			[DllImport("user32.dll")] public static extern IntPtr GetFocus();
			/// <summary>
			/// System.Drawing.Point stands in for POINT, since both are two ints in X, Y order.
			/// </summary>
			[DllImport("user32.dll")] public static extern bool GetCaretPos(out Point lpPoint);
			[DllImport("user32.dll")] public static extern bool SetCaretPos(int X, int Y);
			[DllImport("user32.dll", SetLastError = true)] public static extern ushort RegisterClassW(ref WNDCLASS lpWndClass);
			[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)] public static extern IntPtr CreateWindowExW(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);
			[DllImport("user32.dll")] public static extern IntPtr DefWindowProcW(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
			[DllImport("user32.dll")] public static extern bool DestroyWindow(IntPtr hWnd);
			[DllImport("user32.dll")] public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
			[DllImport("user32.dll")] public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
			[DllImport("user32.dll")] public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);
			[DllImport("user32.dll")] public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);
		}
	}
}
