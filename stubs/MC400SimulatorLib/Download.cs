// Stand-in for the simulator engine MC400SimulatorLib.dll: the controller side of the fast program
// download. Per program: SOH header ETX crc3 STX (ACK or NAK), the body, ETX crc3 (ACK or NAK); BS
// erases all programs, EOT ends. Programs that arrive whole wait for the commit (&M), which replaces the
// programs of the same names and keeps the others unless BS came.
using System.Collections.Generic;
using System.IO;

namespace PluginLibrary
{
	internal class Download
	{
		const byte ACK = 0x06, NAK = 0x15, SOH = 0x01, STX = 0x02, ETX = 0x03, EOT = 0x04, BS = 0x08, FS = 0x1C, GS = 0x1D;

		enum State { idle, header, header_crc, header_end, body_length, body, body_crc }
		internal enum Transfer { line_by_line, direct_block, encode64_block }

		readonly Session session;
		readonly Controller controller;
		readonly List<byte> field = new List<byte>();
		State state = State.idle;
		Transfer transfer;
		StoredProgram program;
		byte[] header;
		int length;

		/// <summary>A new download; with append (LOAD_PROJECT(2)) the programs of the one not yet committed stay.</summary>
		public Download(Session session, Controller controller, bool append)
		{
			this.session = session;
			this.controller = controller;
			lock (controller)
			{
				if (append) return;
				controller.pending.Clear();
				controller.pending_erase = false;
			}
		}

		/// <summary>Takes one byte; true when EOT ends the download.</summary>
		public bool feed(byte b)
		{
			switch (state)
			{
			case State.idle:
				if (b == EOT) return true;
				if (b == BS)
				{
					lock (controller) controller.pending_erase = true;
				}
				else if (b == SOH)
				{
					field.Clear();
					state = State.header;
				}
				break;
			case State.header:
			case State.body:
				if (b == ETX)
				{
					header = field.ToArray();
					field.Clear();
					state = state == State.header ? State.header_crc : State.body_crc;
				}
				else
				{
					field.Add(b);
				}
				break;
			case State.body_length:
				field.Add(b);
				if (field.Count == 4)
				{
					length = (field[0] - 32) | ((field[1] - 32) << 6) | ((field[2] - 32) << 12) | ((field[3] - 32) << 18);
					field.Clear();
					state = State.body;
				}
				break;
			case State.header_crc:
			case State.body_crc:
				field.Add(b);
				if (field.Count == 3)
				{
					int crc = ((field[0] - 32) << 12) | ((field[1] - 32) << 6) | (field[2] - 32);
					field.Clear();
					if (state == State.header_crc)
					{
						state = State.header_end;
						if (crc != crc16(header)) program = null;
						else start_program(header);
					}
					else
					{
						end_program(crc);
					}
				}
				break;
			case State.header_end:
				/* STX closes the header */
				if (program == null)
				{
					session.send(session.download_channel, ((char)NAK).ToString());
					state = State.idle;
				}
				else
				{
					session.send(session.download_channel, ((char)ACK).ToString());
					state = transfer == Transfer.encode64_block ? State.body_length : State.body;
				}
				break;
			}
			return false;
		}

		/// <summary>
		/// The header is "name FS type [GS storage]"; a locked controller, a name too long or a full program
		/// store refuses it (NAK).
		/// </summary>
		void start_program(byte[] text)
		{
			string[] parts = Session.encoding.GetString(text).Split((char)FS);
			lock (controller)
			{
				int count = controller.programs.Count + controller.pending.Count;
				if (controller.lock_code != 0 || parts[0].Length == 0 || parts[0].Length > Controller.max_name_length || (!controller.programs.ContainsKey(parts[0]) && count >= Controller.max_programs))
				{
					program = null;
					return;
				}
			}
			program = new StoredProgram { name = parts[0] };
			if (parts.Length > 1)
			{
				string[] type = parts[1].Split((char)GS);
				int.TryParse(type[0], out program.type);
				if (type.Length > 1) int.TryParse(type[1], out program.storage);
			}
			transfer = transfer_type(program.type, program.storage);
		}

		/// <summary>Which body form a program type takes, as the PC chooses it.</summary>
		internal static Transfer transfer_type(int type, int storage)
		{
			switch (type)
			{
			case 1:	/* encrypted Basic */
				return Transfer.direct_block;
			case 4: case 6: case 7: case 8: case 10: case 11:	/* IEC program, temp file, project, binary, IEC library, HMI design */
				return Transfer.encode64_block;
			default:
				return storage == 1 ? Transfer.encode64_block : Transfer.line_by_line;
			}
		}

		void end_program(int crc)
		{
			byte[] body = header;
			if (transfer == Transfer.encode64_block)
			{
				body = decode64(body, length);
			}
			bool ok = crc == crc16(body);
			if (ok)
			{
				if (transfer == Transfer.line_by_line)
				{
					string text = Session.encoding.GetString(body);
					if (text.EndsWith("\r")) text = text.Substring(0, text.Length - 1);
					if (text.Length != 0) program.lines.AddRange(text.Split('\r'));
					/* a line longer than the controller takes refuses the program */
					ok = program.lines.TrueForAll(line => line.Length <= Controller.max_line_length);
				}
				else
				{
					program.data = body;
				}
				if (ok) lock (controller) controller.pending.Add(program);
			}
			session.send(session.download_channel, ((char)(ok ? ACK : NAK)).ToString());
			state = State.idle;
		}

		/// <summary>6 bits a character (+32), least significant bits first.</summary>
		internal static byte[] decode64(byte[] text, int length)
		{
			MemoryStream result = new MemoryStream();
			int bits = 0, shift = 0;
			for (int i = 0; i < text.Length && result.Length < length; i++)
			{
				bits |= (text[i] - 32) << shift;
				shift += 6;
				if (shift >= 8)
				{
					result.WriteByte((byte)(bits & 0xff));
					bits >>= 8;
					shift -= 8;
				}
			}
			return result.ToArray();
		}

		/// <summary>CRC-16, polynomial 0x8005, initial 0, most significant bit first.</summary>
		internal static int crc16(IEnumerable<byte> data)
		{
			int crc = 0;
			foreach (byte b in data)
			{
				crc ^= b << 8;
				for (int i = 0; i < 8; i++)
				{
					crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x8005) & 0xffff : (crc << 1) & 0xffff;
				}
			}
			return crc;
		}
	}
}
