/*
 * Makes a fixed sequence of calls into external classes and wraps the first exception any of them
 * raises in an ApplicationException carrying a localized message.
 */
using System;

using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
	internal class RuntimeLoader
	{
		public static void LoadRuntime()
		{
			try
			{
				// call some DLL functions to load the COPAL runtime.

				DBOpt.EditLibraries(IntPtr.Zero, "<ALWAYSQUIET>", 0);
				Cmp.BuildDefault(string.Empty, IntPtr.Zero);
				MW.GetVersion();
				DBSrv.GetVersion();
				DBReg.GetVersion();
				GDI.GetStyle();
			}
			catch (Exception ex)
			{
				throw new ApplicationException(Localizable.FailedToLoadCOPALPRuntime, ex);
			}

		}
	}
}
