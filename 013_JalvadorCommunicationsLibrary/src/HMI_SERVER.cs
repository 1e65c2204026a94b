/*
 * Builds HMI_SERVER command strings and sends them through Command.Execute, which returns the
 * response text the query overloads parse. Mode 1 queries server status, mode 2 raises editor
 * events and mode 3 queries client status. HmiClientData parses one line of the client list that
 * ExecuteGetHmiClientData fetches. IsSupported checks a caller's server and client versions
 * against a small static table of minimum versions, keyed by method name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;

namespace Jalvador.CommunicationsLibrary
{
	public class HMI_SERVER : Command
	{
		public enum HMI_SERVER_STATUS_t { HMI_SERVER_ERROR_NUMBER, HMI_SERVER_ERROR_STRING, HMI_SERVER_ERROR_PROGRAM, HMI_SERVER_ERROR_PROCESS }

		/// <summary>
		/// A null input passes through as null, and string concatenation then turns it into nothing
		/// between the quotes; ab"c becomes ab""c.
		/// </summary>
		private static string EscapeQuotes(string text)
		{
			return text == null ? null : text.Replace("\"", "\"\"");
		}

		public static bool ExecuteSetHmiEditorEvent(CommandQueue commandQueue, HMI_EDITOR_EVENT_t hmiEvent,
			ICommunicationsContext context)
		{
			// Reports success without building or queuing any command, so callers cannot tell the
			// event was skipped.
			if (hmiEvent == HMI_EDITOR_EVENT_t.HMI_FILE_CHANGED) return true; // deprecated


			// The event's flag value is sent as a decimal; TGI_FILE_CHANGED (4) yields
			// HMI_SERVER(2,4).
			string command = "HMI_SERVER(2," + (int)hmiEvent + ")";

			return Command.Execute(commandQueue, command, context);
		}

		public static bool ExecuteSetHmiEditorEvent(CommandQueue commandQueue, HMI_EDITOR_EVENT_t hmiEvent,
			string fileName, IPAddress clientAddress, ICommunicationsContext context)
		{
			if (hmiEvent == HMI_EDITOR_EVENT_t.HMI_FILE_CHANGED) return true; // deprecated


			// The file name is quote-escaped but the address is not. clientAddress must be
			// non-null, because ToString is called on it directly.
			string command = "HMI_SERVER(2," + (int)hmiEvent + ",\"" + EscapeQuotes(fileName) + "\",\"" + clientAddress.ToString() + "\")";

			return Command.Execute(commandQueue, command, context);
		}

		public static bool ExecuteSetHmiEditorEvent(CommandQueue commandQueue, HMI_EDITOR_EVENT_t hmiEvent,
			int value, IPAddress clientAddress, ICommunicationsContext context)
		{
			if (hmiEvent == HMI_EDITOR_EVENT_t.HMI_FILE_CHANGED) return true; // deprecated


			// The integer is sent unquoted, while the address is quoted.
			// ExecuteHmiConnectionTimeoutPoll uses this overload with -1 or 0.
			string command = "HMI_SERVER(2," + (int)hmiEvent + "," + value + ",\"" + clientAddress.ToString() + "\")";

			return Command.Execute(commandQueue, command, context);
		}

		public static bool ExecuteGetHmiClientStatus(CommandQueue commandQueue, HMI_CLIENT_STATUS_t status,
			out int value, ICommunicationsContext context)
		{
			string response;
			// A third argument of 0 asks for the numeric form; the string overload below sends 1.
			string command = "HMI_SERVER(3," + (int)status + ",0)";

			if (!Execute(commandQueue, command, out response, context))
			{
				value = 0;

				return false;
			}

			// A non-numeric response returns false, and TryParse leaves value at 0.
			if (!int.TryParse(response, out value))
				return false;

			return true;
		}

		public static bool ExecuteGetHmiClientStatus(CommandQueue commandQueue, HMI_CLIENT_STATUS_t status,
			out string value, ICommunicationsContext context)
		{
			string command = "HMI_SERVER(3," + (int)status + ",1)";

			return Execute(commandQueue, command, out value, context);
		}

		public static bool ExecuteGetHmiServerStatus(CommandQueue commandQueue, HMI_SERVER_STATUS_t status,
			out int value, ICommunicationsContext context)
		{
			string response;
			// Uses the same command text as the string overload below; only this one parses the
			// response as an integer.
			string command = "HMI_SERVER(1," + (int)status + ")";

			if (!Execute(commandQueue, command, out response, context))
			{
				value = 0;

				return false;
			}

			if (!int.TryParse(response, out value))
				return false;

			return true;
		}

		public static bool ExecuteGetHmiServerStatus(CommandQueue commandQueue, HMI_SERVER_STATUS_t status,
			out string value, ICommunicationsContext context)
		{
			string command = "HMI_SERVER(1," + (int)status + ")";

			return Execute(commandQueue, command, out value, context);
		}

		public static bool ExecuteActivatePageOnDevice(CommandQueue commandQueue, string pageName,
			IPAddress deviceIP, ICommunicationsContext context)
		{
			// The page name is quote-escaped. deviceIP must be non-null.
			string command = "HMI_SERVER(2,32,\"" + EscapeQuotes(pageName) + "\",\"" + deviceIP.ToString() + "\")";

			return Execute(commandQueue, command, context);
		}

		public class HmiClientData : ICloneable
		{
			public short session;
			public Version version;
			public IPAddress address;
			public HmiPlatform platform;
			public double osVersion;
			public Size dimensions;

			/// <summary>
			/// Expects six semicolon-separated fields, optionally ending in a colon: session,
			/// version, IP, platform, hex OS version and hex size. Any other field count or a parse
			/// exception yields null.
			/// </summary>
			public static HmiClientData FromString(string value)
			{
				string trimmed = value.Trim();
				if (trimmed.Length > 0 && trimmed[trimmed.Length - 1] == ':')
					trimmed = trimmed.Substring(0, trimmed.Length - 1);

				string[] splitIntoElements = trimmed.Split(';');

				if (splitIntoElements.Length == 6)
				{
					try
					{
						short sess = short.Parse(splitIntoElements[0]);

						Version ver = null;

						// An unparseable version becomes an empty Version (0.0) instead of
						// rejecting the line.
						if (!Version.TryParse(splitIntoElements[1], out ver))
						{
							ver = new Version();
						}

						IPAddress addr = IPAddress.Parse(splitIntoElements[2]);

						HmiPlatform plat = (HmiPlatform)int.Parse(splitIntoElements[3]);

						// The high 16 bits are the major number and the low 16 bits are
						// thousandths; hex 0006000A gives 6 + 10/1000 = 6.01. AllowHexSpecifier
						// rejects a "0x" prefix.
						uint version = uint.Parse(splitIntoElements[4], NumberStyles.AllowHexSpecifier);
						double osVer = ((version & 0x0000FFFF)) / 1000.0 + ((version >> 16) & 0x0000FFFF);

						uint size = uint.Parse(splitIntoElements[5].Trim(), NumberStyles.HexNumber);
						// The high half is the width and the low half is the height; hex 032001E0
						// gives 800 x 480.
						Size dim = new Size((int)((size >> 16) & 0x0000FFFF), (int)(size & 0x0000FFFF));

						return new HmiClientData { session = sess, version = ver, address = addr, platform = plat, osVersion = osVer, dimensions = dim };
					}
					catch (Exception e)
					{
						// The error is only traced, and the method falls through to return null.
						Trace.WriteLine(e.Message);
					}
				}

				return null;
			}

			public HmiClientData Clone()
			{
				// The copy is shallow, so the Version and IPAddress instances are shared with the
				// original.
				return (HmiClientData)(this.MemberwiseClone());
			}

			#region ICloneable Members

			object ICloneable.Clone()
			{
				return Clone();
			}
			#endregion
		}

		public static bool ExecuteGetHmiClientData(CommandQueue commandQueue, out List<HmiClientData> data, ICommunicationsContext context)
		{
			// data stays null when no line parses, even though the method still returns true, so
			// callers must check for null.
			data = null;

			string response;
			string command = "?HMI_SERVER(1,4);";

			if (!Execute(commandQueue, command, out response, context))
			{
				return false;
			}

			// Splitting on both CR and LF with empty entries removed handles either line ending.
			string[] lines = response.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

			foreach (string line in lines)
			{
				if (line.Length > 0)
				{
					HmiClientData hmiData = HmiClientData.FromString(line);

					if (hmiData != null)
					{
						if (data == null)
						{
							data = new List<HmiClientData>();
						}

						data.Add(hmiData);
					}
				}
			}

			return true;
		}

		public static bool ExecuteHmiConnectionTimeoutPoll(CommandQueue commandQueue, bool enable, IPAddress deviceIP,
			ICommunicationsContext context)
		{
			if (deviceIP == null)
			{
				// Without a device address, the event is sent with only its value, for example
				// HMI_SERVER(2,16,-1). The response is read but ignored.
				string command = "HMI_SERVER(2," + (int)HMI_EDITOR_EVENT_t.POLL_TIMEOUT_ENABLE + "," + (enable ? -1 : 0) + ")";

				string value;
				if (!Execute(commandQueue, command, out value, context))
				{
					return false;
				}
			}
			else
			{
				if (!ExecuteSetHmiEditorEvent(commandQueue, HMI_EDITOR_EVENT_t.POLL_TIMEOUT_ENABLE, enable ? -1 : 0, deviceIP, context))
				{
					return false;
				}
			}

			return true;
		}

		private class FunctionSupport
		{
			public string Name;
			public object[] Args;
			public double MinServerVersion;
			public Version MinClientVersion;

			public FunctionSupport(string name, double servVer, Version clientVer, params object[] args)
			{
				Name = name;
				MinServerVersion = servVer;
				MinClientVersion = clientVer;
				Args = args;
			}
		}

		/// <summary>
		/// Entries not listed here are treated as supported by IsSupported.
		/// </summary>
		private static FunctionSupport[] s_FunctionSupportInfo = new FunctionSupport[]
		{
			new FunctionSupport("ExecuteHmiConnectionTimeoutPoll", 0, new Version(1, 20, 1), null),
		};

		/// <summary>
		/// Looks up the entry by exact ordinal name. When both argument arrays are present, the
		/// entry's version checks are skipped on the first differing argument. For
		/// ExecuteHmiConnectionTimeoutPoll with client version 1.20.0, the result is false because
		/// 1.20.1 is greater. A null client version skips the client check, and unknown names
		/// return true.
		/// </summary>
		public static bool IsSupported(double verServer, Version verClient, string functionName, params object[] args)
		{
			foreach (FunctionSupport fs in s_FunctionSupportInfo)
			{
				if (string.CompareOrdinal(functionName, fs.Name) == 0)
				{
					bool argsIdentical = false;

					if (fs.Args != null && args != null)
					{
						int argLen = Math.Min(fs.Args.Length, args.Length);

						for (int i = 0; i < argLen; i++)
						{
							if (!fs.Args[i].Equals(args[i]))
							{
								argsIdentical = true;
								break;
							}
						}
					}

					if (!argsIdentical)
					{
						if (fs.MinServerVersion > verServer)
							return false;

						if (fs.MinClientVersion != null && verClient != null && fs.MinClientVersion > verClient)
							return false;

						return true;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Values are single bits and are sent as their integer values in mode-2 commands.
		/// </summary>
		public enum HMI_EDITOR_EVENT_t
		{
			HMI_FILE_CHANGED = 0x0001,
			REQUEST_TGI_FILE = 0x0002,
			TGI_FILE_CHANGED = 0x0004,
			FIRMWARE_CHANGED = 0x0008,
			POLL_TIMEOUT_ENABLE = 0x0010,
		}

		public enum HMI_CLIENT_STATUS_t { HMI_CLIENT_STARTUP, HMI_CLIENT_CURRENT_PAGE }

		/// <summary>
		/// Matched against the integer in the fourth field of a client-data line.
		/// </summary>
		public enum HmiPlatform { WindowsCE = 1, WindowsDesktop = 2 }
	}
}
