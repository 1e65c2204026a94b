/*
 * Forwards a destination folder to a native library entry point as an ANSI string using cdecl, and
 * ignores any exception raised by the call or the library load.
 */
using System;
using System.Runtime.InteropServices;

using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
	internal static class LicJALVADOR
	{
		[DllImport("K5LicJALVADOR.dll", EntryPoint = "K5JALVADOR", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern void DoJALVADOR(string szDestDir);

		public static void K5TIO(string szDestDir)
		{
			try
			{
				DoJALVADOR(szDestDir);
			}
			catch (Exception)
			{
			}
		}
	}
}
