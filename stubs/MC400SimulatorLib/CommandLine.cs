// Stand-in for the simulator engine MC400SimulatorLib.dll: the controller's command line. It runs the
// statements its keyword table (Keywords.cs) lists: ?/PRINT, VR, TABLE, TABLEVALUES, SCOPE, TRIGGER,
// EXECUTE, MPE, LOAD_PROJECT, TOKENTABLE, IOMAP, OP, AOUT, LOCK, UNLOCK, EX, STORE, DATUM, RS, ETHERNET,
// FPGA_PROGRAM, HMI_SERVER, TIME, DATE and "NAME [AXIS(n)] = v", the program commands (Programs.cs),
// PRMBLK (Blocks.cs) and FILE (SdCard.cs); expressions read VR, TABLE, IN, READ_OP, AIN, AOUT, PRMBLK,
// the system variables and axis parameters. Anything else gives a %[COMMAND n] error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace PluginLibrary
{
	internal partial class CommandLine
	{
		class ControllerError : Exception
		{
			public readonly int number;
			public ControllerError(int number, string message) : base(message) { this.number = number; }
		}

		static ControllerError syntax() { return new ControllerError(1, "Syntax error"); }
		static ControllerError unknown(string word) { return new ControllerError(2, "Unknown command " + word); }
		static ControllerError out_of_range() { return new ControllerError(3, "Parameter out of range"); }

		readonly Controller controller;
		readonly Session session;
		string text;
		int pos;
		/* parse only (COMPILE, EXECUTE "...",0): statements are checked, nothing is changed or run */
		bool checking;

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

		/// <summary>
		/// Statements are separated by ':' outside quotes; editor commands and TIME=hh:mm:ss, DATE=dd:mm:yy
		/// are one statement.
		/// </summary>
		static List<string> split(string command)
		{
			List<string> result = new List<string>();
			string trimmed = command.Trim();
			if (trimmed.StartsWith("!") || trimmed.StartsWith("&") || Regex.IsMatch(trimmed, @"^(TIME|DATE)\s*=", RegexOptions.IgnoreCase))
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

		/// <summary>Makes a change to the controller, unless the statement is only being checked.</summary>
		void act(Action change)
		{
			if (!checking) change();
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
				if (program_statement(word, output) || block_statement(word, output) || file_statement(word, output)) return;
				switch (word)
				{
				case "PRINT":
					print(output);
					break;
				case "REM":
					break;
				case "VR":
				{
					int index = address(Controller.vr_size);
					expect('=');
					double value = expression();
					end();
					act(() => controller.vr[index] = value);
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
					act(() => controller.scope.trigger(controller.servo_cycle()));
					break;
				case "EXECUTE":
				{
					string inner = quoted();
					bool parse_only = next(',') && expression() == 0;
					end();
					if (parse_only) check_statements(inner);
					else if (!checking) output.Append(execute(inner));
					break;
				}
				case "MPE":
				{
					int mode = (int)argument();
					end();
					if (mode < 0 || mode > 4) throw out_of_range();
					act(() => session.after_reply += () => session.set_channel_mode(mode != 0));
					break;
				}
				case "LOAD_PROJECT":
				{
					int mode = (int)argument();
					end();
					if (mode < 0 || mode > 2) throw out_of_range();
					if (controller.lock_code != 0) throw locked();
					int channel = session.channel_mode ? -1 : 0;
					/* 0 and 1 start a new download; 2 adds to the programs of the one not yet committed */
					act(() => session.after_reply += () => session.start_download(channel, mode == 2));
					break;
				}
				case "TOKENTABLE":
					end();
					output.Append(Keywords.token_table());
					break;
				case "IOMAP":
					if (next('('))
					{
						double map = expression();
						expect(')');
						if (map < 0 || map > 2) throw out_of_range();
					}
					end();
					output.Append(io_map());
					break;
				case "OP":
				{
					expect('(');
					int channel = check(expression(), Controller.io_channels);
					expect(',');
					bool on = expression() != 0;
					expect(')');
					end();
					if (channel < Controller.built_in_inputs) throw out_of_range();
					act(() => controller.outputs[channel] = on);
					break;
				}
				case "AOUT":
				{
					int channel = address(Controller.analogue_channels);
					expect('=');
					double value = expression();
					end();
					act(() => controller.analogue_out[channel] = value);
					break;
				}
				case "LOCK":
				{
					if (at_end())
					{
						/* the controller keeps no hint for its lock code */
						break;
					}
					int code = (int)argument();
					end();
					if (code <= 0) throw out_of_range();
					if (controller.lock_code != 0) throw locked();
					act(() => controller.lock_code = code);
					break;
				}
				case "UNLOCK":
				{
					int code = (int)argument();
					end();
					if (controller.lock_code != 0 && code != controller.lock_code) throw new ControllerError(8, "Invalid lock code");
					act(() => controller.lock_code = 0);
					break;
				}
				case "EX": case "RUN_SYSTEM":
					end();
					act(() => restart(output));
					break;
				case "STORE":
					/* the memory this controller keeps already survives its restarts: nothing to copy */
					end();
					break;
				case "DATUM":
				{
					int mode = (int)argument();
					end();
					if (mode < 0 || mode > 6) throw out_of_range();
					/* no axis of this controller moves, so none is in error or needs homing */
					break;
				}
				case "RS":
					if (next('('))
					{
						double mode = expression();
						expect(')');
						if (mode < 0 || mode > 2) throw out_of_range();
					}
					end();
					break;
				case "ETHERNET":
					ethernet_statement(output);
					break;
				case "FPGA_PROGRAM":
				{
					/* -1 lists the FPGA images the controller holds: it holds none */
					double image = argument();
					end();
					if (image != -1) throw out_of_range();
					break;
				}
				case "HMI_SERVER":
					hmi_server(output);
					break;
				case "TIME": case "DATE":
					expect('=');
					set_clock(word == "TIME", text.Substring(pos).Trim());
					break;
				default:
					assignment(word);
					break;
				}
			}
			finally
			{
				text = saved_text;
				pos = saved_pos;
			}
		}

		static ControllerError locked() { return new ControllerError(9, "Controller locked"); }

		/// <summary>Checks the statements of a line without running them.</summary>
		void check_statements(string line)
		{
			bool saved = checking;
			checking = true;
			try
			{
				foreach (string statement in split(line))
				{
					run_statement(statement, new StringBuilder());
				}
			}
			finally
			{
				checking = saved;
			}
		}

		/// <summary>"NAME [AXIS(n)] = value": a system variable or an axis parameter the controller can set.</summary>
		void assignment(string word)
		{
			Variable variable;
			string key = variable_key(word, out variable);
			expect('=');
			if (!variable.writable) throw new ControllerError(7, "Read only variable " + word);
			if (variable.text)
			{
				string address = ip_address(text.Substring(pos).Trim());
				act(() => controller.ethernet[ethernet_function(word)] = address);
				return;
			}
			double value = expression();
			end();
			if (word == "TICKS")
			{
				act(() => { controller.ticks_base = (long)value; controller.ticks_set_cycle = controller.servo_cycle(); });
			}
			else
			{
				act(() => controller.parameters[key] = value);
			}
		}

		/// <summary>
		/// A known variable and its modifier, as the key its value is kept under ("MPOS AXIS(2)"); an axis
		/// parameter without a modifier is that of axis 0.
		/// </summary>
		string variable_key(string word, out Variable variable)
		{
			if (!Keywords.variables.TryGetValue(word, out variable)) throw unknown(word);
			if (variable.modifiers == 0) return word;
			int saved = pos;
			string name = identifier().ToUpperInvariant();
			for (int i = 0; i < Keywords.modifiers.GetLength(0); i++)
			{
				if (name == (string)Keywords.modifiers[i, 0] && (variable.modifiers & (int)Keywords.modifiers[i, 3]) != 0 && peek() == '(')
				{
					double index = argument();
					if (index != Math.Floor(index) || index < (int)Keywords.modifiers[i, 1] || index > (int)Keywords.modifiers[i, 2])
					{
						if (!checking) throw out_of_range();
						index = (int)Keywords.modifiers[i, 1];
					}
					return string.Format("{0} {1}({2})", word, name, index);
				}
			}
			pos = saved;
			if (variable.modifiers != Keywords.axis) throw syntax();
			return word + " AXIS(0)";
		}

		/// <summary>The value of a numeric system variable or axis parameter.</summary>
		double variable_value(string word)
		{
			Variable variable;
			string key = variable_key(word, out variable);
			switch (word)
			{
			case "VERSION":
				return double.Parse(controller.SystemVersion, CultureInfo.InvariantCulture);
			case "CONTROL":
				/* a locked controller reports its type plus 1000 */
				return Controller.product_id + (controller.lock_code != 0 ? 1000 : 0);
			case "SERVO_PERIOD":
				return Controller.servo_period;
			case "NIN":
				return Controller.built_in_inputs + Controller.built_in_io;
			case "NIO":
				return Controller.built_in_inputs + Controller.built_in_io;
			case "N_ANA_IN":
				return Controller.analogue_inputs;
			case "N_ANA_OUT":
				return Controller.analogue_outputs;
			case "SCOPE_POS":
				return controller.scope.pos;
			case "SCOPE_CYCLE_COUNT":
				return controller.scope.cycle_count;
			case "FREE":
			{
				int used = 0;
				foreach (StoredProgram program in controller.programs.Values) used += program.bytes().Count;
				return Controller.program_memory - used;
			}
			case "TICKS":
				return controller.ticks_base - (controller.servo_cycle() - controller.ticks_set_cycle);
			case "INPUTS0": case "INPUTS1":
			{
				/* inputs 0-15 or 16-31 as the bits of one word */
				int bits = 0, first = word == "INPUTS0" ? 0 : 16;
				for (int i = 0; i < 16; i++)
				{
					if (input(first + i)) bits |= 1 << i;
				}
				return bits;
			}
			case "MOTION_ERROR": case "SYSTEM_ERROR":
				/* no axis moves and nothing fails: no error bit is ever set */
				return 0;
			case "COMMSTYPE": case "COMMSPOSITION":
				/* no module is fitted */
				return word == "COMMSTYPE" ? 0 : -1;
			default:
			{
				if (variable.text) throw syntax();
				double value;
				return controller.parameters.TryGetValue(key, out value) ? value : 0;
			}
			}
		}

		/// <summary>A text system variable (TIME$, DATE$, IP_...) at pos, or null (pos unchanged) when none is there.</summary>
		string text_value()
		{
			int saved = pos;
			string word = identifier().ToUpperInvariant();
			Variable variable;
			if (Keywords.variables.TryGetValue(word, out variable) && variable.text)
			{
				DateTime now = DateTime.Now + controller.clock_offset;
				if (word == "TIME$") return now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
				if (word == "DATE$") return now.ToString("dd/MM/yy", CultureInfo.InvariantCulture);
				string value;
				return controller.ethernet.TryGetValue(ethernet_function(word), out value) ? value : "";
			}
			if (word == "HMI_SERVER" && peek() == '(')
			{
				expect('(');
				int function = (int)expression();
				expect(',');
				int item = (int)expression();
				expect(')');
				/* 1,4: the panels connected to the controller's HMI server, one a line: there are none */
				if (function == 1 && item == 4) return "";
			}
			pos = saved;
			return null;
		}

		static int ethernet_function(string word)
		{
			return word == "IP_ADDRESS" ? 0 : word == "IP_NETMASK" ? 2 : 8;
		}

		/// <summary>A dotted IPv4 address, as IP_NETMASK = 255.255.255.0 gives it.</summary>
		static string ip_address(string value)
		{
			string[] parts = value.Split('.');
			int part;
			if (parts.Length != 4) throw syntax();
			foreach (string p in parts)
			{
				if (!int.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out part) || part > 255) throw syntax();
			}
			return value;
		}

		/// <summary>TIME=hh:mm:ss or DATE=dd:mm:yy moves the controller's clock.</summary>
		void set_clock(bool time, string value)
		{
			string[] parts = value.Split(':');
			int a, b, c;
			if (parts.Length != 3 || !int.TryParse(parts[0], out a) || !int.TryParse(parts[1], out b) || !int.TryParse(parts[2], out c)) throw syntax();
			if (a < 0 || b < 0 || c < 0 || c > 99 || (time ? a > 23 || b > 59 || c > 59 : a < 1 || b < 1 || b > 12 || a > DateTime.DaysInMonth(2000 + c, b))) throw out_of_range();
			DateTime now = DateTime.Now + controller.clock_offset;
			DateTime wanted = time ? now.Date + new TimeSpan(a, b, c) : new DateTime(2000 + c, b, a) + now.TimeOfDay;
			act(() => controller.clock_offset += wanted - now);
		}

		/// <summary>
		/// EX: the controller starts again - processes and scope end, then MC_CONFIG and the autorun programs
		/// run. The session stays open in its mode, so the parameter blocks the PC reads through it stay too.
		/// </summary>
		void restart(StringBuilder output)
		{
			controller.running.Clear();
			controller.scope.off();
			List<StoredProgram> start = new List<StoredProgram>();
			foreach (StoredProgram program in controller.programs.Values)
			{
				program.modified = false;
				if (program.type == mc_config) start.Insert(0, program);
				else if (program.autorun != -1) start.Add(program);
			}
			foreach (StoredProgram program in start)
			{
				string error = compile(program);
				if (error != null) output.Append(error);
				else start_process(program, program.type == mc_config || program.autorun == any_process ? -1 : program.autorun, output);
			}
		}

		/// <summary>IOMAP: the controller's digital and analogue I/O, in the order of its channels.</summary>
		static string io_map()
		{
			int io = Controller.built_in_inputs + Controller.built_in_io;
			string virtual_io = string.Format("{0}-{1} : Virtual\r\n", io, Controller.io_channels - 1);
			string virtual_analogue = string.Format("{0}-{1} : Virtual\r\n", Controller.analogue_inputs, Controller.analogue_channels - 1);
			return "Digital Input map :\r\n" +
				string.Format("0-{0} : Built-in Inputs\r\n", Controller.built_in_inputs - 1) +
				string.Format("{0}-{1} : Built-in Bi-Directional IO\r\n", Controller.built_in_inputs, io - 1) + virtual_io +
				"Digital Output map :\r\n" +
				string.Format("0-{0} : Reserved\r\n", Controller.built_in_inputs - 1) +
				string.Format("{0}-{1} : Built-in Bi-Directional IO\r\n", Controller.built_in_inputs, io - 1) + virtual_io +
				"Analogue Input map :\r\n" +
				string.Format("0-{0} : Built-in Inputs [12-bit, unipolar, 10V]\r\n", Controller.analogue_inputs - 1) + virtual_analogue +
				"Analogue Output map :\r\n" +
				string.Format("0-{0} : Built-in Outputs [16-bit, bipolar, 10V]\r\n", Controller.analogue_outputs - 1) + virtual_analogue;
		}

		/// <summary>An input: the built-in inputs are not wired, the bi-directional and virtual lines read their outputs.</summary>
		bool input(int channel)
		{
			return channel >= Controller.built_in_inputs && controller.outputs[channel];
		}

		/// <summary>
		/// ETHERNET(0,slot,function[,endpoint,parameter]) reads, ETHERNET(1|2,slot,function,values...) sets a
		/// setting of the controller's own port (slot -1): IP address, addressing mode, mask, MPE port,
		/// gateway, data area. It has no MAC address, token or Modbus port, firmware or endpoints of its own.
		/// </summary>
		void ethernet_statement(StringBuilder output)
		{
			expect('(');
			List<int> values = new List<int>();
			do values.Add((int)expression()); while (next(','));
			expect(')');
			end();
			if (values.Count < 3 || values[0] < 0 || values[0] > 2 || values[1] != -1) throw out_of_range();
			int function = values[2];
			string value;
			if (!controller.ethernet.TryGetValue(function, out value)) throw out_of_range();
			if (values[0] == 0)
			{
				if (values.Count != 3) throw out_of_range();
				output.Append(value + "\r\n");
				return;
			}
			bool address = function == 0 || function == 2 || function == 8;
			if (values.Count != (address ? 7 : 4)) throw out_of_range();
			for (int i = 3; i < values.Count; i++)
			{
				if (values[i] < 0 || values[i] > (address ? 255 : 65535)) throw out_of_range();
			}
			value = address ? string.Join(".", values.GetRange(3, 4).ConvertAll(v => v.ToString()).ToArray()) : values[3].ToString();
			if ((function == 1 || function == 9) && values[3] > 1) throw out_of_range();
			act(() => controller.ethernet[function] = value);
		}

		/// <summary>HMI_SERVER(1,n) reads the server's status, HMI_SERVER(2,event,...) tells it of an editor event; no panel is connected, so HMI_SERVER(3,...) has none to ask.</summary>
		void hmi_server(StringBuilder output)
		{
			expect('(');
			int function = (int)expression();
			while (next(','))
			{
				if (peek() == '"') quoted();
				else expression();
			}
			expect(')');
			end();
			if (function == 1) output.Append("0\r\n");
			else if (function != 2) throw out_of_range();
		}

		/// <summary>
		/// ?/PRINT: numbers (with [d] decimals, else 4) and texts; a trailing ; keeps the line open. PRINT #n,...
		/// writes to channel n (0, 5, 6 or 7): in channel mode after the reply, else with the output.
		/// </summary>
		void print(StringBuilder output)
		{
			int channel = 0;
			StringBuilder printed = null;
			if (next('#'))
			{
				channel = (int)expression();
				if (channel != 0 && (channel < 5 || channel > 7)) throw out_of_range();
				expect(',');
				if (channel != 0 && session.channel_mode) output = printed = new StringBuilder();
			}
			bool newline = true;
			while (!at_end())
			{
				string value = peek() == '"' ? quoted() : text_value();
				if (value != null)
				{
					output.Append(value);
				}
				else
				{
					double number = expression();
					int decimals = 4;
					if (next('['))
					{
						decimals = (int)expression();
						expect(']');
					}
					output.Append(number.ToString("F" + decimals, CultureInfo.InvariantCulture));
				}
				newline = true;
				if (next(';')) newline = false;
				else if (next(',')) { output.Append('\t'); newline = false; }
				else end();
			}
			if (newline) output.Append("\r\n");
			if (printed != null) act(() => session.after_reply += () => session.send(channel, printed.ToString()));
		}

		/// <summary>TABLE(n) = v sets one value, TABLE(s, v1, v2, ...) sets from s on.</summary>
		void table_statement()
		{
			expect('(');
			List<double> values = new List<double>();
			do values.Add(expression()); while (next(','));
			expect(')');
			if (values.Count > Controller.max_arguments) throw out_of_range();
			int start = check(values[0], Controller.table_size);
			if (next('='))
			{
				if (values.Count != 1) throw syntax();
				values[0] = start;
				values.Add(expression());
			}
			end();
			check(start + values.Count - 2, Controller.table_size);
			act(() =>
			{
				for (int i = 1; i < values.Count; i++)
				{
					controller.table[start + i - 1] = values[i];
				}
			});
		}

		/// <summary>TABLEVALUES(start, end, format): format 0 all values, 1 runs of 3 or more as "k&lt;count&gt; value".</summary>
		void tablevalues(StringBuilder output)
		{
			expect('(');
			int first = check(expression(), Controller.table_size);
			expect(',');
			int last = check(expression(), Controller.table_size);
			expect(',');
			int format = (int)expression();
			expect(')');
			end();
			if (last < first || format < 0 || format > 1) throw out_of_range();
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
				act(() => controller.scope.off());
				return;
			}
			if (mode != "ON") throw syntax();
			expect(',');
			int period = (int)expression();
			expect(',');
			int first = check(expression(), Controller.table_size);
			expect(',');
			int last = check(expression(), Controller.table_size);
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
			if (period < 1 || sources.Count == 0 || (last - first + 1) / sources.Count < 1) throw out_of_range();
			act(() => controller.scope.set_on(period, first, (last - first + 1) / sources.Count, sources.ToArray()));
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

		double table_value(int index)
		{
			double value;
			return controller.table.TryGetValue(index, out value) ? value : 0;
		}

		/// <summary>IN(n), READ_OP(n) as 0 or 1; IN(a,b), READ_OP(a,b) as the bits of channels a to b (at most 32).</summary>
		double io_value(string word)
		{
			expect('(');
			int first = check(expression(), Controller.io_channels), last = first;
			if (next(',')) last = check(expression(), Controller.io_channels);
			expect(')');
			if (last < first || last - first >= 32) throw out_of_range();
			long bits = 0;
			for (int channel = first; channel <= last; channel++)
			{
				if (word == "IN" ? input(channel) : controller.outputs[channel]) bits |= 1L << (channel - first);
			}
			return bits;
		}

		/// <summary>An analogue channel: the built-in inputs are not wired, the virtual inputs read their outputs.</summary>
		double analogue_value(string word, int channel)
		{
			if (word == "AOUT") return controller.analogue_out[channel];
			return channel < Controller.analogue_inputs ? 0 : controller.analogue_out[channel];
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
					if (divisor == 0 && !checking) throw new ControllerError(5, "Division by zero");
					value = divisor == 0 ? 0 : value / divisor;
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
				return controller.vr.TryGetValue(address(Controller.vr_size), out result) ? result : 0;
			case "TABLE":
				return table_value(address(Controller.table_size));
			case "IN": case "READ_OP":
				return io_value(word);
			case "AIN": case "AOUT":
				return analogue_value(word, address(Controller.analogue_channels));
			case "PRMBLK":
			{
				/* 5: how many blocks, 6: how many items a block takes */
				double function = argument();
				if (function == 5) return Controller.max_blocks;
				if (function == 6) return Controller.max_block_items;
				throw out_of_range();
			}
			case "FILE":
				return file_function();
			case "HMI_SERVER":
			{
				/* HMI_SERVER(1,n): the server's status values; it reports no error */
				expect('(');
				double function = expression();
				expect(',');
				expression();
				expect(')');
				if (function != 1) throw out_of_range();
				return 0;
			}
			case "TIME":
				return (DateTime.Now + controller.clock_offset).TimeOfDay.TotalSeconds;
			case "DATE":
				return Math.Floor(((DateTime.Now + controller.clock_offset) - new DateTime(2000, 1, 1)).TotalDays);
			case "":
				throw syntax();
			default:
			{
				if (Keywords.constants.TryGetValue(word, out result)) return result;
				if (Keywords.variables.ContainsKey(word)) return variable_value(word);
				Match channel = Regex.Match(word, "^(AIN|AINBI|AOUT)([0-9]+)$");
				if (channel.Success) return analogue_value(channel.Groups[1].Value == "AOUT" ? "AOUT" : "AIN", check(int.Parse(channel.Groups[2].Value), Controller.analogue_channels));
				throw unknown(word);
			}
			}
		}

		int address(int size)
		{
			return check(argument(), size);
		}

		/// <summary>An index from 0 to size - 1; while only checking, any value passes (it is known when the line runs).</summary>
		int check(double value, int size)
		{
			if (value < 0 || value >= size || value != Math.Floor(value))
			{
				if (checking) return 0;
				throw out_of_range();
			}
			return (int)value;
		}

		double argument()
		{
			expect('(');
			double value = expression();
			expect(')');
			return value;
		}

		/// <summary>A name: letters, digits and _ (at most 32), with a trailing $ for a text variable.</summary>
		string identifier()
		{
			skip();
			int start = pos;
			while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
			if (pos > start && pos < text.Length && text[pos] == '$') pos++;
			if (pos - start > Controller.max_word_length) throw new ControllerError(1, "Name too long");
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
