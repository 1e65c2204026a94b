using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;

namespace SimulatorForm
{
	public partial class simulator_registry
	{
		/// <summary>
		/// Reads under the current user at the current prefix; a missing key or value gives
		/// default_value.
		/// </summary>
		public static string read_string(string path, string key, string default_value)
		{
			RegistryKey section = open_key(Registry.CurrentUser, path);
			if (null == section)
			{
				return default_value;
			}
			object value = section.GetValue(key);
			return (null == value) ? default_value : value.ToString();
		}
	}

	public partial class application_registration
	{
		/// <summary>
		/// True when this process may write the machine-wide registry. Otherwise the program is
		/// started again elevated with the same action, and this instance does nothing more.
		/// </summary>
		protected static bool elevate_uac(string argument)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return true;	/* no UAC */
			}
			if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
			{
				return true;
			}
			try
			{
				ProcessStartInfo info = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location, argument);
				info.UseShellExecute = true;
				info.Verb = "runas";
				using (Process elevated = Process.Start(info))
				{
					elevated.WaitForExit();
				}
			}
			catch (Win32Exception)
			{
				/* the user refused the elevation */
			}
			return false;
		}

		/// <summary>
		/// Unregisters this installation and removes the settings the simulator kept for the
		/// current user.
		/// </summary>
		public static bool remove_application(string reason)
		{
			if (elevate_uac(@"/remove"))
			{
				unregister_application(reason);
				try
				{
					Registry.CurrentUser.DeleteSubKeyTree(@"Software\BellaDex\MC400", false);
					RegistryKey company = Registry.CurrentUser.OpenSubKey(@"Software\BellaDex", true);
					if ((null != company) && (0 == company.SubKeyCount) && (0 == company.ValueCount))
					{
						Registry.CurrentUser.DeleteSubKeyTree(@"Software\BellaDex", false);
					}
				}
				catch (Exception e)
				{
					reason += string.Format("{0} deleting registry SubKeyTree {1}\\{2}\n", e.Message, Registry.CurrentUser.ToString(), @"Software\BellaDex\MC400");
					return false;
				}
			}
			return true;
		}
	}
}
