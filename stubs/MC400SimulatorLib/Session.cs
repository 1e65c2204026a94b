// Stand-in for the simulator engine MC400SimulatorLib.dll: one MPE connection. It splits the byte stream
// into channels (channel mode: ESC + '0', '5'-'9' or '/'), runs command lines on channel 0, 8 and -1, takes
// the fast program download (ENQ/ACK framing with the 3-character CRC) and the system software load; VT on
// channel 0 stops a download and drops the next character.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PluginLibrary
{
	internal class Session
	{
		const byte ENQ = 0x05, ACK = 0x06, NAK = 0x15, SOH = 0x01, STX = 0x02, ETX = 0x03, EOT = 0x04, BS = 0x08, VT = 0x0B, ESC = 0x1B, FS = 0x1C, GS = 0x1D, DC4 = 0x14;
		internal static readonly Encoding encoding = new UTF8Encoding(false);

		readonly Controller controller;
		readonly Socket socket;
		readonly CommandLine command_line;
		Thread thread;
		volatile bool stop;

		/* channel mode */
		internal bool channel_mode;
		int in_channel, out_channel;
		bool in_escape;

		/* command lines being typed, per channel */
		readonly List<byte> line0 = new List<byte>(), line8 = new List<byte>(), line_minus1 = new List<byte>();
		bool skip_next;

		/* program download: -2 when idle, else the channel it runs on */
		internal int download_channel = -2;
		Download download;

		/* system software load */
		enum SystemLoad { none, confirm, size, address, data }
		SystemLoad system_load;
		readonly List<byte> system_field = new List<byte>();
		uint system_size, system_address;
		MemoryStream system_data;

		internal Action after_reply;

		public Session(Controller controller, Socket socket)
		{
			this.controller = controller;
			this.socket = socket;
			command_line = new CommandLine(controller, this);
		}

		public void Start()
		{
			thread = new Thread(receive) { IsBackground = true, Name = "MPE session" };
			thread.Start();
		}

		public void Stop()
		{
			stop = true;
			try { socket.Close(); } catch (Exception) { }
			if (thread != null) thread.Join(2000);
		}

		void receive()
		{
			byte[] buffer = new byte[4096];
			try
			{
				while (!stop)
				{
					if (!socket.Poll(100 * 1000, SelectMode.SelectRead)) continue;
					int count = socket.Receive(buffer);
					if (count <= 0) break;
					for (int i = 0; i < count; i++) receive_byte(buffer[i]);
				}
			}
			catch (Exception) { }
			try { socket.Close(); } catch (Exception) { }
		}

		void receive_byte(byte b)
		{
			/* the system software load sees the raw stream */
			if (system_load >= SystemLoad.size)
			{
				system_byte(b);
				return;
			}
			if (!channel_mode)
			{
				channel_byte(0, b);
				return;
			}
			if (in_escape)
			{
				in_escape = false;
				if (b == ESC)
				{
					channel_byte(in_channel, b);
				}
				else if (b == '/' || b == '0' || (b >= '5' && b <= '9'))
				{
					in_channel = b - '0';
				}
				return;
			}
			if (b == ESC) in_escape = true;
			else channel_byte(in_channel, b);
		}

		void channel_byte(int channel, byte b)
		{
			if (channel == 0 && b == VT && system_load == SystemLoad.none)
			{
				download_channel = -2;
				line0.Clear();
				skip_next = true;
				return;
			}
			if (download_channel == channel)
			{
				if (download.feed(b)) download_channel = -2;
				return;
			}
			if (channel == 0)
			{
				if (system_load == SystemLoad.confirm)
				{
					confirm_system_load(b);
				}
				else if (skip_next)
				{
					skip_next = false;
				}
				else if (b == ETX)
				{
					line0.Clear();	/* ^C drops what was typed */
				}
				else if (b == ESC)
				{
					skip_next = true;
				}
				else if (b == '\r')
				{
					string command = encoding.GetString(line0.ToArray());
					line0.Clear();
					run(0, command);
				}
				else if (b != '\n')
				{
					line0.Add(b);
				}
			}
			else if (channel == 8 || channel == -1)
			{
				List<byte> line = channel == 8 ? line8 : line_minus1;
				if (b == '\n' || b == '\r')
				{
					string command = encoding.GetString(line.ToArray());
					line.Clear();
					run(channel, command);
				}
				else if (b != DC4)
				{
					line.Add(b);
				}
			}
		}

		/// <summary>
		/// Runs one command line and answers on its channel: channel 0 with the echo, the output and
		/// the prompt; channel 8 (and -1) with the echo and the output, each ended by LF DC4 (which stands
		/// for the output's last line end).
		/// </summary>
		void run(int channel, string command)
		{
			after_reply = null;
			string output;
			if (string.Compare(command.Trim(), "LOADSYSTEM", true) == 0 && channel == 0 && !channel_mode)
			{
				send(0, command + "\r\nWARNING: This will stop the controller\r\nContinue [Y/N] ? ");
				system_load = SystemLoad.confirm;
				return;
			}
			lock (controller)
			{
				output = command_line.execute(command);
			}
			if (channel == 0)
			{
				send(0, command + "\r\n" + output + ">>");
			}
			else
			{
				if (output.EndsWith("\r\n")) output = output.Substring(0, output.Length - 2);
				send(channel, command + "\n\x14" + output + "\n\x14");
			}
			if (after_reply != null) after_reply();
		}

		/// <summary>Switches channel mode on (MPE(4)) or off.</summary>
		internal void set_channel_mode(bool on)
		{
			channel_mode = on;
			in_channel = out_channel = 0;
			in_escape = false;
		}

		/// <summary>Starts the fast download on the given channel: ENQ says the controller is ready.</summary>
		internal void start_download(int channel, bool append)
		{
			download = new Download(this, controller, append);
			download_channel = channel;
			send(channel, ((char)ENQ).ToString());
		}

		internal void send(int channel, string text)
		{
			send(channel, encoding.GetBytes(text));
		}

		internal void send(int channel, byte[] data)
		{
			MemoryStream stream = new MemoryStream();
			if (channel_mode && channel != out_channel)
			{
				stream.WriteByte(ESC);
				stream.WriteByte((byte)('0' + channel));
				out_channel = channel;
			}
			stream.Write(data, 0, data.Length);
			try
			{
				socket.Send(stream.ToArray());
			}
			catch (Exception) { }
		}

		void confirm_system_load(byte b)
		{
			if (b == 'Y' || b == 'y')
			{
				send(0, "Y\b\r\nSystem will shut down in 5 seconds.");
				system_load = SystemLoad.size;
				system_field.Clear();
				lock (controller)
				{
					controller.system_image.Clear();
				}
			}
			else if (b != '\r' && b != '\n')
			{
				send(0, ((char)b).ToString() + "\r\n>>");
				system_load = SystemLoad.none;
			}
		}

		/// <summary>
		/// The system software load echoes every byte: per section a big-endian size, a big-endian
		/// address and the data; a size of 0 ends the load.
		/// </summary>
		void system_byte(byte b)
		{
			send(0, new byte[] { b });
			if (system_load == SystemLoad.data)
			{
				system_data.WriteByte(b);
				if (system_data.Length == system_size)
				{
					lock (controller)
					{
						controller.system_image.Add(new KeyValuePair<uint, byte[]>(system_address, system_data.ToArray()));
					}
					system_load = SystemLoad.size;
				}
				return;
			}
			system_field.Add(b);
			if (system_field.Count < 4) return;
			uint value = ((uint)system_field[0] << 24) | ((uint)system_field[1] << 16) | ((uint)system_field[2] << 8) | system_field[3];
			system_field.Clear();
			if (system_load == SystemLoad.size)
			{
				system_size = value;
				system_load = value == 0 ? SystemLoad.none : SystemLoad.address;
			}
			else
			{
				system_address = value;
				system_data = new MemoryStream();
				system_load = SystemLoad.data;
			}
		}
	}
}
