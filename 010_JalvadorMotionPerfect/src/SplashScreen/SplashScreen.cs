/*
 * Shows a borderless splash window whose pixels come from a bitmap with the version string drawn
 * onto it. Open first clears any earlier window. CreateBitmap then loads an image and a text
 * layout from files beside the assembly when they pass FileVerify.Verify, and falls back to an
 * embedded resource image. The window is registered, created centred on the screen and given the
 * bitmap's pixels through a layered-window update with per-pixel alpha. Close destroys the window
 * and disposes the bitmap. _bitmap and _splashInfo are shared between these steps and replaced on
 * each Open.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Drawing;

using Jalvador.SharedCode;

namespace Jalvador.MotionPerfect.SplashScreen
{
    class SplashScreen
    {
        #region PInvoke

        private const string SplashScreenClassName = "WpfSplashScreen";

        /// <summary>
        /// Held in a static field so the delegate handed to the native window class stays reachable
        /// for as long as the window can call it.
        /// </summary>
        private static readonly Native.WindowProc _splashWndProc = new Native.WindowProc(Native.DefWindowProc);
        private static readonly IntPtr IDC_ARROW = new IntPtr((int)Native.IDC.IDC_ARROW);

        #endregion

        // Private fields
        private IntPtr _splashScreenHwnd = IntPtr.Zero;
        private Bitmap _bitmap = null;
        private Native.BLENDFUNCTION _blendFunc;
        private SplashInfo _splashInfo;


        /// <summary>
        /// File names derive from relativeImageFileName. For "splash.png" the code looks beside the
        /// assembly for splash.png and splash.png.sign for the image, and for splash.info and
        /// splash.info.sign for the text layout.
        /// </summary>
        private void CreateBitmap(string relativeImageFileName, string resourceID)
        {
            ReleaseBitmap();

            // Defaults are set first, so a missing, unverified or unreadable info file still
            // leaves a complete layout.
            _splashInfo.SetDefaults();

            Assembly a = typeof(SplashScreen).Assembly;

            if (!String.IsNullOrEmpty(relativeImageFileName))
            {

                var exeName = a.Location;

                var folderName = Path.GetDirectoryName(exeName);

                var dllFileName = Path.Combine(folderName, relativeImageFileName);
                var signFileName = dllFileName + ".sign";

                var fullInfoName = Path.ChangeExtension(dllFileName, ".info");
                var signFullInfoName = fullInfoName + ".sign";

                if (File.Exists(dllFileName) && File.Exists(signFileName) && FileVerify.Verify(dllFileName, signFileName, "Jalvador.MotionPerfect.SignVerify.public.bin", FileVerify.VerifySignNative))
                {
                    _bitmap = new Bitmap(dllFileName);
                }

                // The info file is handled independently of the image, so a verified layout also
                // applies when the resource image is used as fallback.
                if (File.Exists(fullInfoName) && File.Exists(signFullInfoName) && 
                    FileVerify.Verify(fullInfoName, signFullInfoName, "Jalvador.MotionPerfect.SignVerify.public.bin", FileVerify.VerifySignNative))
                {
                    using (FileStream fs = new FileStream(fullInfoName, FileMode.Open, FileAccess.Read))
                    {
                        if (!_splashInfo.ReadBinary(fs))
                        {
                            _splashInfo.SetDefaults();
                        }
                    }
                }
            }

            // The embedded resource is tried only when no file image was loaded; with neither,
            // _bitmap stays null and Open shows nothing.
            if (_bitmap == null && !String.IsNullOrEmpty(resourceID))
            {
                var resourceStream = a.GetManifestResourceStream(resourceID);

                if (resourceStream != null && resourceStream.CanRead)
                {
                    _bitmap = new Bitmap(resourceStream);
                }
            }  
        }

        public void Open(string fileName, string resourceID)
        {
            // Closing first destroys any window and bitmap from an earlier call, so repeated Open
            // calls replace the splash window rather than add another.
            Close();
            CreateBitmap(fileName, resourceID);

            if (_bitmap == null)
                return;

            IntPtr hInstance = Marshal.GetHINSTANCE(typeof(SplashScreen).Module);

            Native.WNDCLASSEX wndClassEx = new Native.WNDCLASSEX()
            {
                style = 0x0001 | 0x0002,
                lpfnWndProc = _splashWndProc,
                cbClsExtra = 0,
                cbWndExtra = 0,
                hInstance = hInstance,
                hCursor = Native.LoadCursor(IntPtr.Zero, IDC_ARROW),
                hbrBackground = IntPtr.Zero,
                lpszClassName = SplashScreenClassName,
                lpszMenuName = string.Empty
            };
            
            // A zero result skips creating the window, and the loaded bitmap stays in place until
            // Close.
            ushort registerResult = Native.RegisterClassEx(wndClassEx);

            // If the registration succeeded
            if (registerResult != 0)
            {
                int width = _bitmap.Width;
                int height = _bitmap.Height;

                int screenWidth = Native.GetSystemMetrics(0); 
                int screenHeight = Native.GetSystemMetrics(1);  

                // Centres the window: a 600 by 400 bitmap on a 1920 by 1080 screen gets x = 660
                // and y = 340.
                int x = (screenWidth - width) / 2;
                int y = (screenHeight - height) / 2;
                _splashScreenHwnd = Native.CreateWindowEx((uint)(Native.WS.WS_EX.WS_EX_TOOLWINDOW | Native.WS.WS_EX.WS_EX_LAYERED), SplashScreenClassName,
                    string.Empty, Native.WS.WS_POPUP | Native.WS.WS_VISIBLE, x, y, width, height,
                    IntPtr.Zero, IntPtr.Zero, hInstance, IntPtr.Zero);

                IntPtr screenDC = Native.GetDC(_splashScreenHwnd);
                IntPtr memDC = Native.CreateCompatibleDC(screenDC);

                // The text must be drawn into _bitmap before GetHbitmap copies it, or the splash
                // would show the image without the version string.
                DrawElements();

                // The background argument is ARGB value 0, which is transparent black.
                IntPtr hBitmap = _bitmap.GetHbitmap(Color.FromArgb(0));
                Native.BITMAP bitmap = new Native.BITMAP();

                Native.GetBitmapInformation(hBitmap, Marshal.SizeOf(bitmap), ref bitmap);
         

                // Must do this to flush pixels... for some reason...
                int data = Marshal.ReadInt32(bitmap.bmBits);

                IntPtr oldBitmap = Native.SelectObject(memDC, hBitmap);

                _blendFunc = new Native.BLENDFUNCTION(255);


                var newSizePoint = new Native.POINT(width, height);
                var newPositionPoint = new Native.POINT(x, y);
                var initialPositionPoint = new Native.POINT(0, 0);

                  Native.UpdateLayeredWindow(_splashScreenHwnd, screenDC, ref newPositionPoint, ref newSizePoint, memDC,
                    ref initialPositionPoint, 0, ref _blendFunc, (uint)Native.ULW.ULW_ALPHA);

                Native.ReleaseDC(_splashScreenHwnd, screenDC);

                // The previous bitmap is selected back into memDC before hBitmap is deleted,
                // because a GDI bitmap should not be deleted while it is selected into a device
                // context.
                oldBitmap = Native.SelectObject(memDC, oldBitmap);

                Native.DeleteObject(hBitmap);
                Native.DeleteDC(memDC);
         
            }
        }

        /// <summary>
        /// Works when no window is open: the handle check skips DestroyWindow, and ReleaseBitmap
        /// does nothing for a null bitmap.
        /// </summary>
        public void Close()
        {
            if (_splashScreenHwnd != IntPtr.Zero)
                Native.DestroyWindow(_splashScreenHwnd);

            _splashScreenHwnd = IntPtr.Zero;
            ReleaseBitmap();
        }

        private void ReleaseBitmap()
        {
            if (_bitmap != null)
            {
                _bitmap.Dispose();
                _bitmap = null;
            }
        }

        private uint MakeRGB(byte r, byte g, byte b, byte a)
        {
           return ((uint)((r | ((ushort)(g) << 8)) | (((uint)(b)) << 16) | (((uint)(a)) << 24)));
        }

        private void DrawElements()
        {
            // The text comes from VersionInfo.SplashVersion and is drawn without the editing
            // outline.
            var splashString = VersionInfo.SplashVersion;
          
            _splashInfo.DrawInfo(_bitmap, splashString, false);
        }
    }
}
