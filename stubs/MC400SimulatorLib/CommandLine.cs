// Stand-in for the simulator engine MC400SimulatorLib.dll: the controller's command line. It knows the
// statements the PC tools send (?/PRINT, VR, TABLE, TABLEVALUES, EXECUTE, RUN, STOP, NEW, SELECT, MPE,
// LOAD_PROJECT, DIR, SCOPE, TRIGGER, NAME AXIS(n) = v, and the program editor's ! and & commands) and reads
// VR, TABLE, VERSION, SCOPE_POS, SCOPE_CYCLE_COUNT, NAME AXIS|SLOT|PROC|PORT(n), IN(n), INPUTS0/1, READ_OP(n),
// AIN(n)/AINn, AOUT(n)/AOUTn; anything else gives a %[COMMAND n] error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace PluginLibrary
{
	internal class CommandLine
	{
		const int vr_size = 65536, table_size = 512000, channels = 1024;

		class ControllerError : Exception
		{
			public readonly int number;
			public ControllerError(int number, string message) : base(message) { this.number = number; }
		}

		static ControllerError syntax() { return new ControllerError(1, "Syntax error"); }

		readonly Controller controller;
		readonly Session session;
		string text;
		int pos;

		public CommandLine(Controller controller, Session session)
		{
			this.controller = controller;
			this.session = session;
		}

		/// <summary>Runs a command line; the output lines end in CR LF, an error is one %[..] line.</summary>
		public string execute(string command)
		{
			StringBuilder output = new StringBuilder();
			controller.scope.advance(controller.servo_cycle(), evaluate, controller.table);
			try
			{
				foreach (string statement in split(command))
				{
					run_statement(statement, output);
				}
			}
			catch (ControllerError e)
			{
				output.AppendFormat("%[COMMAND {0}] {1}\r\n", e.number, e.Message);
			}
			return output.ToString();
		}

		/// <summary>Statements are separated by ':' outside quotes; editor commands are one statement.</summary>
		static List<string> split(string command)
		{
			List<string> result = new List<string>();
			string trimmed = command.Trim();
			if (trimmed.StartsWith("!") || trimmed.StartsWith("&"))
			{
				result.Add(trimmed);
				return result;
			}
			bool quoted = false;
			int start = 0;
			for (int i = 0; i < command.Length; i++)
			{
				if (command[i] == '"') quoted = !quoted;
				else if (command[i] == ':' && !quoted)
				{
					result.Add(command.Substring(start, i - start));
					start = i + 1;
				}
			}
			result.Add(command.Substring(start));
			return result;
		}

		void run_statement(string statement, StringBuilder output)
		{
			string saved_text = text;
			int saved_pos = pos;
			text = statement.Trim();
			pos = 0;
			try
			{
				if (text.Length == 0 || text[0] == '\'') return;
				if (text[0] == '!' || text[0] == '&')
				{
					editor(output);
					return;
				}
				if (text[0] == '?')
				{
					pos = 1;
					print(output);
					return;
				}
				string word = identifier().ToUpperInvariant();
				switch (word)
				{
				case "PRINT":
					print(output);
					break;
				case "REM":
					break;
				case "VR":
				{
					int index = address(vr_size);
					expect('=');
					double value = expression();
					end();
					controller.vr[index] = value;
					break;
				}
				case "TABLE":
					table_statement();
					break;
				case "TABLEVALUES":
					tablevalues(output);
					break;
				case "SCOPE":
					scope_statement();
					break;
				case "TRIGGER":
					end();
					controller.scope.trigger(controller.servo_cycle());
					break;
				case "EXECUTE":
				{
					string inner = quoted();
					if (next(',')) expression();
					end();
					output.Append(execute(inner));
					break;
				}
				case "RUN":
				{
					string name = quoted();
					while (next(',')) expression();
					end();
					run_program(find(name), output);
					break;
				}
				case "STOP": case "HALT": case "TRON": case "TROFF": case "STEPLINE":
					if (!at_end())
					{
						string name = quoted();
						while (next(',')) expression();
						find(name);
					}
					end();
					break;
				case "NEW":
				{
					string name = quoted();
					end();
					if (string.Compare(name, "ALL", true) == 0) controller.programs.Clear();
					else controller.programs.Remove(name);
					output.Append("OK\r\n");
					break;
				}
				case "SELECT":
				{
					string name = quoted();
					int type = next(',') ? (int)expression() : 0;
					end();
					if (!controller.programs.ContainsKey(name))
					{
						controller.programs[name] = new StoredProgram { name = name, type = type };
					}
					controller.selected = name;
					output.Append(name + " selected");
					break;
				}
				case "MPE":
				{
					int mode = (int)argument();
					end();
					session.after_reply = () => session.set_channel_mode(mode == 4);
					break;
				}
				case "LOAD_PROJECT":
				{
					int mode = (int)argument();
					end();
					if (mode < 0 || mode > 2) throw new ControllerError(3, "Parameter out of range");
					int channel = session.channel_mode ? -1 : 0;
					session.after_reply = () => session.start_download(channel, mode == 1);
					break;
				}
				case "DIR":
					foreach (StoredProgram program in controller.programs.Values)
					{
						output.AppendFormat("{0} {1} {2}\r\n", program.name, program.type, program.data != null ? program.data.Length : program.lines.Count);
					}
					break;
				default:
				{
					string modifier_text = modifier();
					if (modifier_text == null) throw new ControllerError(2, "Unknown command " + word);
					expect('=');
					double value = expression();
					end();
					controller.parameters[word + modifier_text] = value;
					break;
				}
				}
			}
			finally
			{
				text = saved_text;
				pos = saved_pos;
			}
		}

		/// <summary>RUN: the program's lines run in turn; a line that fails stops it with a COMPILE error.</summary>
		void run_program(StoredProgram program, StringBuilder output)
		{
			for (int line = 0; line < program.lines.Count; line++)
			{
				try
				{
					foreach (string statement in split(program.lines[line]))
					{
						run_statement(statement, output);
					}
				}
				catch (ControllerError e)
				{
					output.AppendFormat("%[COMPILE Line {0}] ({1}) - {2} ##{3}:{0}##\r\n", line + 1, e.number, e.Message, program.name);
					return;
				}
			}
		}

		StoredProgram find(string name)
		{
			StoredProgram program;
			if (!controller.programs.TryGetValue(name, out program))
			{
				throw new ControllerError(4, "StoredProgram not found: " + name);
			}
			return program;
		}

		/// <summary>?/PRINT: numbers (with [d] decimals, else 4) and quoted texts; a trailing ; keeps the line open.</summary>
		void print(StringBuilder output)
		{
			bool newline = true;
			while (!at_end())
			{
				if (peek() == '"')
				{
					output.Append(quoted());
				}
				else
				{
					double value = expression();
					int decimals = 4;
					if (next('['))
					{
						decimals = (int)expression();
						expect(']');
					}
					output.Append(value.ToString("F" + decimals, CultureInfo.InvariantCulture));
				}
				newline = true;
				if (next(';')) newline = false;
				else if (next(',')) { output.Append('\t'); newline = false; }
				else end();
			}
			if (newline) output.Append("\r\n");
		}

		/// <summary>TABLE(n) = v sets one value, TABLE(s, v1, v2, ...) sets from s on.</summary>
		void table_statement()
		{
			expect('(');
			List<double> values = new List<double>();
			do values.Add(expression()); while (next(','));
			expect(')');
			int start = check(values[0], table_size);
			if (next('='))
			{
				if (values.Count != 1) throw syntax();
				values[0] = start;
				values.Add(expression());
			}
			end();
			check(start + values.Count - 2, table_size);
			for (int i = 1; i < values.Count; i++)
			{
				controller.table[start + i - 1] = values[i];
			}
		}

		/// <summary>TABLEVALUES(start, end, format): format 0 all values, 1 runs of 3 or more as "k&lt;count&gt; value".</summary>
		void tablevalues(StringBuilder output)
		{
			expect('(');
			int first = check(expression(), table_size);
			expect(',');
			int last = check(expression(), table_size);
			expect(',');
			int format = (int)expression();
			expect(')');
			end();
			if (last < first || format < 0 || format > 1) throw new ControllerError(3, "Parameter out of range");
			List<string> parts = new List<string>();
			for (int i = first; i <= last; )
			{
				double value = table_value(i);
				int count = 1;
				while (format == 1 && i + count <= last && table_value(i + count) == value) count++;
				if (count < 3) count = 1;
				string number = value.ToString("F4", CultureInfo.InvariantCulture);
				parts.Add(count == 1 ? number : string.Format("k{0} {1}", count, number));
				i += count;
			}
			output.Append(string.Join(",", parts.ToArray()) + "\r\n");
		}

		/// <summary>SCOPE(ON, period, start, end, source, ...) sets the scope up; SCOPE(OFF) turns it off.</summary>
		void scope_statement()
		{
			expect('(');
			string mode = identifier().ToUpperInvariant();
			if (mode == "OFF")
			{
				expect(')');
				end();
				controller.scope.off();
				return;
			}
			if (mode != "ON") throw syntax();
			expect(',');
			int period = (int)expression();
			expect(',');
			int first = check(expression(), table_size);
			expect(',');
			int last = check(expression(), table_size);
			List<string> sources = new List<string>();
			while (next(','))
			{
				skip();
				int start = pos;
				expression();
				sources.Add(text.Substring(start, pos - start).Trim());
			}
			expect(')');
			end();
			if (period < 1 || sources.Count == 0 || (last - first + 1) / sources.Count < 1) throw new ControllerError(3, "Parameter out of range");
			controller.scope.set_on(period, first, (last - first + 1) / sources.Count, sources.ToArray());
		}

		/// <summary>The value of an expression the scope samples.</summary>
		double evaluate(string source)
		{
			string saved_text = text;
			int saved_pos = pos;
			text = source;
			pos = 0;
			try
			{
				double value = expression();
				end();
				return value;
			}
			finally
			{
				text = saved_text;
				pos = saved_pos;
			}
		}

		double parameter(string key)
		{
			double value;
			return controller.parameters.TryGetValue(key, out value) ? value : 0;
		}

		/// <summary>An AXIS, SLOT, PROC or PORT modifier after a name, as " AXIS(n)"; null, reading nothing, when none follows.</summary>
		string modifier()
		{
			int saved = pos;
			string word = identifier().ToUpperInvariant();
			if ((word == "AXIS" || word == "SLOT" || word == "PROC" || word == "PORT") && peek() == '(')
			{
				return string.Format(" {0}({1})", word, address(channels));
			}
			pos = saved;
			return null;
		}

		double table_value(int index)
		{
			double value;
			return controller.table.TryGetValue(index, out value) ? value : 0;
		}

		/// <summary>
		/// The program editor: !NAME,n (lines, or bytes for binary), !NAME,il (line i), !NAME,a,bl (block a..b
		/// sent between STX and ETX on channel -1), !NAME,z (CRC); &amp;M commits a download.
		/// </summary>
		void editor(StringBuilder output)
		{
			if (text[0] == '&')
			{
				if (text != "&M") throw new ControllerError(2, "Unknown command " + text);
				if (controller.pending_erase) controller.programs.Clear();
				foreach (StoredProgram loaded in controller.pending) controller.programs[loaded.name] = loaded;
				controller.pending.Clear();
				controller.pending_erase = false;
				return;
			}
			int comma = text.IndexOf(',');
			if (comma < 0) throw syntax();
			StoredProgram program = find(text.Substring(1, comma - 1));
			string args = text.Substring(comma + 1);
			int size = program.data != null ? program.data.Length : program.lines.Count;
			if (args == "n")
			{
				output.Append(size + "\r\n");
			}
			else if (args == "z")
			{
				List<byte> bytes = new List<byte>();
				if (program.data != null) bytes.AddRange(program.data);
				else foreach (string line in program.lines)
				{
					bytes.AddRange(Session.encoding.GetBytes(line));
					bytes.Add(0xAA);
				}
				output.Append(Download.crc16(bytes) + "\r\n");
			}
			else if (args.EndsWith("l"))
			{
				string[] range = args.Substring(0, args.Length - 1).Split(',');
				int first, last;
				if (!int.TryParse(range[0], out first) || first < 0) throw syntax();
				if (range.Length == 1)
				{
					if (first >= program.lines.Count) throw new ControllerError(3, "Parameter out of range");
					output.Append(program.lines[first] + "\r\n");
					return;
				}
				if (range.Length != 2 || !int.TryParse(range[1], out last)) throw syntax();
				last = Math.Min(last, size - 1);
				string block = program.data != null ? encode64(program.data, first, last) : lines(program, first, last);
				session.after_reply = () => session.send(-1, "\x02" + block + "\x03");
			}
			else
			{
				throw syntax();
			}
		}

		static string lines(StoredProgram program, int first, int last)
		{
			StringBuilder block = new StringBuilder();
			for (int i = first; i <= last; i++) block.Append(program.lines[i] + "\r\n");
			return block.ToString();
		}

		/// <summary>A binary block: the byte count in two 6-bit characters, then 6 bits a character (+32).</summary>
		static string encode64(byte[] data, int first, int last)
		{
			int count = Math.Max(0, last - first + 1);
			StringBuilder block = new StringBuilder();
			block.Append((char)((count & 0x3f) + 32));
			block.Append((char)(((count >> 6) & 0x3f) + 32));
			int bits = 0, shift = 0;
			for (int i = first; i < first + count || shift > 0; )
			{
				if (shift < 6 && i < first + count)
				{
					bits |= data[i++] << shift;
					shift += 8;
				}
				block.Append((char)(32 + (bits & 0x3f)));
				bits >>= 6;
				shift -= 6;
			}
			return block.ToString();
		}

		/* ---- expressions ---- */

		double expression()
		{
			double value = term();
			for (;;)
			{
				if (next('+')) value += term();
				else if (next('-')) value -= term();
				else return value;
			}
		}

		double term()
		{
			double value = factor();
			for (;;)
			{
				if (next('*')) value *= factor();
				else if (next('/'))
				{
					double divisor = factor();
					if (divisor == 0) throw new ControllerError(5, "Division by zero");
					value /= divisor;
				}
				else return value;
			}
		}

		double factor()
		{
			skip();
			if (next('-')) return -factor();
			if (next('+')) return factor();
			if (next('('))
			{
				double value = expression();
				expect(')');
				return value;
			}
			if (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
			{
				int start = pos;
				while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
				if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
				{
					pos++;
					if (pos < text.Length && (text[pos] == '-' || text[pos] == '+')) pos++;
					while (pos < text.Length && char.IsDigit(text[pos])) pos++;
				}
				double value;
				if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value)) throw syntax();
				return value;
			}
			string word = identifier().ToUpperInvariant();
			double result;
			switch (word)
			{
			case "VR":
				return controller.vr.TryGetValue(address(vr_size), out result) ? result : 0;
			case "TABLE":
				return table_value(address(table_size));
			case "VERSION":
				return double.Parse(controller.SystemVersion, CultureInfo.InvariantCulture);
			case "SCOPE_POS":
				return controller.scope.pos;
			case "SCOPE_CYCLE_COUNT":
				return controller.scope.cycle_count;
			case "IN": case "AIN": case "AOUT":
				return parameter(word + "(" + address(channels) + ")");
			case "READ_OP":
				return parameter("OP(" + address(channels) + ")");
			case "INPUTS0": case "INPUTS1":
			{
				/* inputs 0-15 or 16-31 as the bits of one word */
				int bits = 0, first = word == "INPUTS0" ? 0 : 16;
				for (int i = 0; i < 16; i++)
				{
					if (parameter("IN(" + (first + i) + ")") != 0) bits |= 1 << i;
				}
				return bits;
			}
			case "":
				throw syntax();
			default:
			{
				string modifier_text = modifier();
				if (modifier_text != null) return parameter(word + modifier_text);
				Match channel = Regex.Match(word, "^(AIN|AINBI|AOUT)([0-9]+)$");
				if (channel.Success) return parameter(channel.Groups[1].Value + "(" + int.Parse(channel.Groups[2].Value) + ")");
				throw new ControllerError(2, "Unknown command " + word);
			}
			}
		}

		int address(int size)
		{
			return check(argument(), size);
		}

		static int check(double value, int size)
		{
			if (value < 0 || value >= size || value != Math.Floor(value)) throw new ControllerError(3, "Parameter out of range");
			return (int)value;
		}

		double argument()
		{
			expect('(');
			double value = expression();
			expect(')');
			return value;
		}

		string identifier()
		{
			skip();
			int start = pos;
			while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
			return text.Substring(start, pos - start);
		}

		/// <summary>A quoted text; a doubled quote stands for one quote.</summary>
		string quoted()
		{
			expect('"');
			StringBuilder value = new StringBuilder();
			for (;;)
			{
				if (pos >= text.Length) throw syntax();
				char c = text[pos++];
				if (c == '"')
				{
					if (pos < text.Length && text[pos] == '"') pos++;
					else return value.ToString();
				}
				value.Append(c);
			}
		}

		void skip()
		{
			while (pos < text.Length && text[pos] == ' ') pos++;
		}

		char peek()
		{
			skip();
			return pos < text.Length ? text[pos] : '\0';
		}

		bool next(char c)
		{
			if (peek() != c) return false;
			pos++;
			return true;
		}

		void expect(char c)
		{
			if (!next(c)) throw syntax();
		}

		bool at_end()
		{
			return peek() == '\0';
		}

		void end()
		{
			if (!at_end()) throw syntax();
		}
	}
}
