// Stand-in for the simulator engine MC400SimulatorLib.dll (a native controller build that cannot be had):
// a controller that keeps VR, TABLE, programs, axis parameters and I/O in memory, runs a servo-cycle clock
// for its oscilloscope, and serves its command line on the MPE port of the address it is given, until the
// caller's run flag is cleared.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PluginLibrary
{
	/// <summary>
	/// One program held by the controller: text lines for text-like types, bytes for binary types.
	/// </summary>
	internal class StoredProgram
	{
		public string name;
		public int type;
		public int storage;
		public List<string> lines = new List<string>();
		public byte[] data;
	}

	public unsafe class Controller
	{
		readonly IPAddress address;
		readonly int mpe_port;
		readonly string flash_file;
		readonly string sdcard_directory;
		readonly List<Session> sessions = new List<Session>();

		/* controller memory, guarded by lock(this) */
		internal readonly Dictionary<int, double> vr = new Dictionary<int, double>();
		internal readonly Dictionary<int, double> table = new Dictionary<int, double>();
		internal readonly Dictionary<string, StoredProgram> programs = new Dictionary<string, StoredProgram>(StringComparer.OrdinalIgnoreCase);
		internal readonly List<KeyValuePair<uint, byte[]>> system_image = new List<KeyValuePair<uint, byte[]>>();
		internal readonly List<StoredProgram> pending = new List<StoredProgram>();
		internal bool pending_erase;
		internal string selected;
		internal volatile bool sdcard_present;
		/* "MPOS AXIS(0)", "IN(3)", "AOUT(1)", "OP(2)": zero until set */
		internal readonly Dictionary<string, double> parameters = new Dictionary<string, double>();
		internal readonly Scope scope = new Scope();

		/// <summary>The servo period in microseconds.</summary>
		internal const int servo_period = 1000;
		readonly Stopwatch clock = Stopwatch.StartNew();

		/// <summary>Servo cycles since the controller started.</summary>
		internal long servo_cycle()
		{
			return clock.Elapsed.Ticks / (servo_period * 10);
		}

		public Controller(IPAddress address, int mpe_port, string flash_file, string sdcard_directory)
		{
			this.address = address;
			this.mpe_port = mpe_port;
			this.flash_file = flash_file;
			this.sdcard_directory = sdcard_directory;
			SystemVersion = "2.0100";
		}

		/// <summary>The firmware version the controller reports (?VERSION).</summary>
		public string SystemVersion { get; internal set; }

		/// <summary>Why Run returned false.</summary>
		public string Error { get; private set; }

		/// <summary>
		/// Serves the MPE port until *run is 0, following *sdcard for the card; false when the port
		/// cannot be opened.
		/// </summary>
		public bool Run(int* run, int* sdcard)
		{
			TcpListener listener = new TcpListener(address, mpe_port);
			try
			{
				listener.Start();
			}
			catch (SocketException e)
			{
				Error = string.Format("{0} opening MPE port {1}:{2}", e.Message, address, mpe_port);
				return false;
			}
			try
			{
				while (*run != 0)
				{
					sdcard_present = *sdcard != 0;
					if (listener.Pending())
					{
						Session session = new Session(this, listener.AcceptSocket());
						lock (sessions)
						{
							sessions.Add(session);
						}
						session.Start();
					}
					else
					{
						Thread.Sleep(20);
					}
				}
			}
			finally
			{
				listener.Stop();
				lock (sessions)
				{
					foreach (Session session in sessions)
					{
						session.Stop();
					}
					sessions.Clear();
				}
			}
			return true;
		}
	}
}
