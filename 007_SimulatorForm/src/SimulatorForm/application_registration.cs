using System;
using Microsoft.Win32;

using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace SimulatorForm
{
	public partial class simulator_registry
	{
		/// <summary>
		/// Always ends in a backslash so a path can be appended directly; set_subkey replaces it,
		/// moving every later open_key call under the new subkey.
		/// </summary>
		protected static string registry_prefix = @"Software\BellaDex\MC400\";
		/* open a path, creating as we go */
		public static RegistryKey open_key(RegistryKey hive, string path)
		{
			int i;	/* index of registry key path */
			RegistryKey key;	/* registry key being worked on */
			string[] p;	/* registry path names */
			
			// Empty names from doubled or trailing backslashes are dropped, e.g. the prefix plus
			// "Versions" gives four names.
			p = (registry_prefix + path).Split("\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			// The hive root is opened writable so the first missing name can be created under it.
			key = hive.OpenSubKey("", true);
			for (i = 0; i < p.Length; i++)
			{
				RegistryKey subkey;	/* opened subkey */
				
				if (key == null)	/* if previous key didn't open ok */
				{
					// Returns null if any step could not be opened or created.
					break;
				}
				subkey = key.OpenSubKey(p[i], true);
				if (subkey == null)
				{
					subkey = key.CreateSubKey(p[i]);
				}
				key = subkey;
			}
			return key;
		}

		public static void set_subkey(string subkey)
		{
			registry_prefix = string.Format(@"{0}{1}\", @"Software\BellaDex\MC400\", subkey);

		}
		
		/// <summary>
		/// Writes under the current user at the current prefix; if the key cannot be opened it
		/// shows an error and writes nothing.
		/// </summary>
		public static void write(string path, string key, string value)
		{
			RegistryKey section;
			
			/* open the key */
			section = open_key(Registry.CurrentUser, path);
			if (null == section)
			{
				MessageBox.Show("Error opening registry key " + path, "MC400Simulator", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			/* set the value */
			section.SetValue(key, value, RegistryValueKind.String);
		}
		
		public static int read_int32(string key, string value, int default_value)
		{
			// Stored text that does not parse as an int gives default_value.
			return int.TryParse(read_string(key, value, default_value.ToString()), out int output) ? output : default_value;
		}
	}
	public partial class application_registration
	{
		/// <summary>
		/// Machine-wide, so writes need administrator rights, hence the elevation below.
		/// </summary>
		protected static RegistryKey hive = Registry.LocalMachine;
		/// <summary>
		/// Picks the exe's or the library's file version: a differing first comma- or dot-separated part
		/// decides numerically, otherwise the one with more parts, otherwise the exe's. E.g.
		/// "2,0,0,0" against "1,9" gives the exe's. Commas become dots in the result.
		/// </summary>
		protected static string version()
		{
			int count;	/* version part index */
			string result = null;
			
			try
			{
				string process_version;	/* process file version */
				string[] process_version_parts;	/* version processs file */
				string dll_version;	/* dll file version */
				string[] dll_version_parts;	/* version of dll file */
				
				/* load the version of the process and the dll */
				process_version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
				// The library is looked for beside the exe.
				dll_version = FileVersionInfo.GetVersionInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MC400SimulatorLib.dll")).FileVersion;
			
				/* split the version into parts */
				process_version_parts = process_version.Split(',', '.');
				dll_version_parts = dll_version.Split(',', '.');
				
				/* compare version numbers */
				count = 0;
				while (0 == count)
				{
					int comparison;	/* version compare result */
					
					if ((count >= process_version_parts.Length)
						|| (count >= dll_version_parts.Length))	/* if we've reached the end of one version part list */
					{
						break;	/* exit the loop */
					}
					// int.Parse throws on a non-numeric part; the handler below shows it.
					comparison = int.Parse(process_version_parts[count]) - int.Parse(dll_version_parts[count]);
					if (comparison > 0)	/* if the process version is newer */
					{
						result = process_version;	/* indicate process version is the newest */
						break;
					}
					else if (comparison < 0)	/* if the data is newer */
					{
						result = dll_version;	/* indicate data version is the newest */
						break;
					}
					count++;
				}
				
				/* if the version is undecided */
				if (null == result)
				{
					int process_count;	/* loop count */
					int data_count;	/* loop count */
				        
					/* if the process version has more parts than the data version */
					data_count = dll_version_parts.Length;
					process_count = process_version_parts.Length;
					if (process_count > data_count)
					{
						/* indicate process version is newest */
						result = process_version;
					}
					else if (process_count < data_count)	/* if the data version has more parts */
					{
						/* indicate data version is newest */
						result = dll_version;
					}
				        
					/* if the version is still undecided */
					if (null == result)
					{
						/* indicate process version is the newest */
						result = process_version;
					}					
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message + e.StackTrace, "MC400Simulator");
			}
			return result?.Replace(',', '.');
		}

		/// <summary>
		/// Does nothing and returns false unless elevate_uac("/register") returns true.
		/// </summary>
		public static bool register_application(string reason)
		{
			bool result = false;	/* function result */
			Exception exception = null;	/* registry exception */
			
			if (elevate_uac(@"/register"))
			{
				string version;	/* process version */
				RegistryKey versions;	/* versions key */
				
				/* work out our version */
				version = application_registration.version();
				
				/* open registry key for versions */
				versions = simulator_registry.open_key(hive, "Versions");
				if (versions != null)
				{
					/* add our program in the form
						
						[HKEY_LOCAL_MACHINE\Software\BellaDex\MC400\Versions]
						"C:\Program Files\BellaDex\MC400Simulator\MC400Simulator.exe"="1.0.0.0"

					*/
					try
					{
						// The value name is the full exe path, so each install location keeps its
						// own entry.
						versions.SetValue(Assembly.GetExecutingAssembly().Location, version, RegistryValueKind.String);
						result = true;
					}
					catch (Exception e)
					{
						exception = e;
						reason += string.Format("{0} settting registry value {1}\\{2}={3}\n", exception.Message, versions.ToString(), version, Assembly.GetExecutingAssembly().Location);
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// A missing key counts as success.
		/// </summary>
		public static bool delete_value(string key, string value, string reason)
		{
			bool result = false;	/* function result */
			RegistryKey k;	/* opened registry key */
			Exception exception = null;

			k = hive.OpenSubKey(key, true);
			if (k == null)	/* if registry key does not exist */
			{
				result = true;	/* indicate success */
			}
			else
			{
				try
				{
					k.DeleteValue(value);
					result = true;	/* indicate success */
				}
				catch (Exception e)
				{
					exception = e;
					reason += string.Format("{0} deleting registry value {1}\\{2}\n", exception.Message, k.ToString(), value);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Removes the child only when it has no subkeys and no values; a missing parent or child
		/// counts as success, a non-empty child returns false.
		/// </summary>
		public static bool delete_key(string parent_key, string key, string reason)
		{
			bool result = false;	/* function result */
			RegistryKey k;	/* working registry key */
			RegistryKey p;	/* working registry key */
			Exception exception = null;	/* registery exception */
			
			p = hive.OpenSubKey(parent_key, true);
			if (p == null)	/* if registry key does not exists */
			{
				result = true;	/* indicate success */
			}
			else
			{
				// Read-only; opened only to check that it is empty.
				k = p.OpenSubKey(key, false);
				if (k == null)	/* if registry key does not exists */
				{
					result = true;	/* indicate success */
				}
				else if ((0 == k.GetSubKeyNames().Length) 
					&& (0 == k.ValueCount))
				{
					try
					{
						p.DeleteSubKeyTree(key);
						result = true;	/* function succeeded */
					}
					catch (Exception e)
					{
						exception = e;
						reason += string.Format("{0} deleting registry SubKeyTree {1}\\{2}\n", exception.Message, p.ToString(), key);
					}
				}
				else
				{
					reason += string.Format("Cannot delete SubKeyTree {0} as it is not empty\n", k.ToString());
					result = false;	/* indicate function failed */
				}
			}
			return result;
		}

		public static bool unregister_application(string reason)
		{
			if (elevate_uac(@"/unregister"))
			{
				// Children go first so each parent can be empty; && stops at the first key still
				// in use, keeping entries left by other installs.
				delete_value(@"Software\BellaDex\MC400\Versions", Assembly.GetExecutingAssembly().Location, reason);
				/* only delete the tree if both peices were ok */
				if (   delete_key(@"Software\BellaDex\MC400", "Versions", reason)
					&& delete_key(@"Software\BellaDex", "MC400", reason))
				{
					delete_key(@"Software", "BellaDex", reason);
				}
			}
			return true;
		}
	}
}
