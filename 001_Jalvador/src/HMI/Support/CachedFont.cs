using System;
using Microsoft.Win32;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;

namespace Jalvador.HMI.Support
{
#if !TOOL_VS2008
    /// <summary>
    /// Installs the fonts shipped beside the executable and creates fonts.
    /// </summary>
    public class CachedFont
    {
        public delegate void LogMessageHandler(string msg);

        static CachedFont()
        {
            string path = Path.GetDirectoryName(typeof(CachedFont).Assembly.ManifestModule.FullyQualifiedName);

            string[] fontfolders = new string[] { Path.Combine(path, "Fonts") };

            LogMessageHandler handler = delegate(string msg)
            {
                JalvadorLogger.WriteLine(msg);
            };

            InstallFonts(fontfolders, handler);
        }

        public static void InstallFonts(string[] fontFolders, LogMessageHandler logger)
        {
            int NumberOfFontsInstalled = 0;
            foreach (String fontFolder in fontFolders)
            {
                if (Directory.Exists(fontFolder))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(fontFolder);
                    FileInfo[] fontFiles = directoryInfo.GetFiles();
                    foreach (FileInfo fontFile in fontFiles)
                    {
                        if (Win32.AddFontResource(fontFile.FullName) == 0)
                        {
                            if (logger != null)
                            {
                                logger(string.Format("Could not add font {0}", fontFile.FullName));
                            }
                        }
                        else
                        {
                            NumberOfFontsInstalled++;
                            if (logger != null)
                            {
                                logger(string.Format("Installed: {0}", fontFile.FullName));
                            }
                        }
                    }
                }
            }
            if (NumberOfFontsInstalled > 0)
            {
                Win32.SendMessage(Win32.HWND_BROADCAST, Win32.WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        
        /// <summary>
        /// Creates a font.
        /// </summary>
        /// <param name="faceName">Name of the font face.</param>
        /// <param name="size">Font size.</param>
        /// <param name="style">Style of the font.</param>
        /// <returns>A new Font.</returns>
        public static Font CreateFont(string faceName, float size, FontStyle style)
        {
            return new Font(faceName, size, style);
        }

        public static void UninstallFonts(string[] fontFolders, LogMessageHandler logger)
        {
            int NumberOfFontsRemoved = 0;
            foreach (String fontFolder in fontFolders)
            {
                if (Directory.Exists(fontFolder))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(fontFolder);
                    FileInfo[] fontFiles = directoryInfo.GetFiles();
                    foreach (FileInfo fontFile in fontFiles)
                    {
                        if (!Win32.RemoveFontResource(fontFile.FullName))
                        {
                            if (logger != null)
                            {
                                logger(string.Format("Could not un-install font {0}", fontFile.FullName));
                            }
                        }
                        else
                        {
                            NumberOfFontsRemoved++;
                            if (logger != null)
                            {
                                logger(string.Format("In-installed: {0}", fontFile.FullName));
                            }
                        }
                    }
                }
            }
            if (NumberOfFontsRemoved > 0)
            {
                Win32.SendMessage(Win32.HWND_BROADCAST, Win32.WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
#endif
}
