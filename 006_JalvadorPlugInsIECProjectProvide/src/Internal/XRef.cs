/*
 * Declares a native function that takes a parent window handle, a project path, old and new ANSI
 * strings, output list box and file handles, flags and data, and returns an int.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

using Jalvador.PlugIns.IECProjectProvider.Properties;


namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
	class XRef
	{
		[DllImport("K5XRef.dll", EntryPoint = "K5XRef_AutoReplaceInFiles", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int XRef_AutoReplaceInFiles( 
  IntPtr hwndParent , [MarshalAs(UnmanagedType.LPStr)]  string szProjectPath,  
  [MarshalAs(UnmanagedType.LPStr)]  string szOld, [MarshalAs(UnmanagedType.LPStr)] 
     string szNew,  IntPtr hwndOutputListbox,  IntPtr fOutputFile,  
  uint dwFlags,  uint dwData ) ;
	}
}
