// Stand-in for the simulator engine MC400SimulatorLib.dll (a native controller build that cannot be had):
// a controller that keeps VR, TABLE, programs, processes, parameter blocks, axis parameters and I/O in
// memory, runs a servo-cycle clock for its oscilloscope, uses the SD card folder it is given, and serves
// its command line on the MPE port of the address it is given, until the caller's run flag is cleared.
// Its sizes below are the ones its static data (XMLData/ControllerData/Static/Controller_400.xml) gives.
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
		/* set by COMPILE or RUN, cleared by any change */
		public bool compiled;
		/* the process RUNTYPE starts it on at power-up: -1 none, -2 any */
		public int autorun = -1;
		/* breakpoint lines, counted from 1 */
		public SortedSet<int> breakpoints = new SortedSet<int>();
		/* an MC_CONFIG changed since the controller last started */
		public bool modified;

		public int size { get { return data != null ? data.Length : lines.Count; } }

		/// <summary>The text the CRC (!NAME,z) and FREE count: each line then 0xAA, or the bytes.</summary>
		public List<byte> bytes()
		{
			List<byte> result = new List<byte>();
			if (data != null) result.AddRange(data);
			else foreach (string line in lines)
			{
				result.AddRange(Session.encoding.GetBytes(line));
				result.Add(0xAA);
			}
			return result;
		}
	}

	/// <summary>A program running, paused or stepped on a process.</summary>
	internal class Process
	{
		public int number;
		public StoredProgram program;
		/* the next line to run, counted from 0 */
		public int line;
	}

	public unsafe class Controller
	{
		/* what this controller is and has */
		internal const int product_id = 400, axes = 8, processes = 8, comms_slots = 0;
		internal const int vr_size = 65536, table_size = 512000, program_memory = 1000000, max_programs = 256;
		internal const int max_name_length = 15, max_line_length = 120, max_word_length = 32, max_arguments = 64;
		/* digital I/O: 0-7 inputs, 8-15 bi-directional, the rest virtual (outputs read back as inputs) */
		internal const int io_channels = 1024, built_in_inputs = 8, built_in_io = 8;
		/* analogue I/O: 2 built-in inputs (12 bit) and outputs (16 bit), the rest virtual */
		internal const int analogue_channels = 36, analogue_inputs = 2, analogue_outputs = 2;
		internal const int max_blocks = 16, max_block_items = 64;

		readonly IPAddress address;
		readonly int mpe_port;
		readonly string flash_file;
		internal readonly string sdcard_directory;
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
		/* system variables and axis parameters ("WDOG", "MPOS AXIS(0)"): zero until set */
		internal readonly Dictionary<string, double> parameters = new Dictionary<string, double>();
		/* the Ethernet settings (ETHERNET, IP_ADDRESS, IP_NETMASK, IP_GATEWAY) by ETHERNET function number */
		internal readonly Dictionary<int, string> ethernet = new Dictionary<int, string>();
		internal readonly bool[] outputs = new bool[io_channels];
		internal readonly double[] analogue_out = new double[analogue_channels];
		internal readonly Dictionary<int, Process> running = new Dictionary<int, Process>();
		internal readonly Dictionary<int, ParameterBlock> blocks = new Dictionary<int, ParameterBlock>();
		internal readonly Scope scope = new Scope();
		internal TimeSpan clock_offset;
		internal long ticks_base, ticks_set_cycle;
		/* LOCK(code): 0 when unlocked */
		internal int lock_code;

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
			SystemVersion = "2.0199";
			ethernet[0] = address.ToString();
			ethernet[1] = "0";
			ethernet[2] = IPAddress.IsLoopback(address) ? "255.0.0.0" : "255.255.255.0";
			ethernet[4] = mpe_port.ToString();
			ethernet[8] = "0.0.0.0";
			ethernet[9] = "0";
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
