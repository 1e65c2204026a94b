// Stand-in for the simulator engine MC400SimulatorLib.dll: the controller's programs and processes. SELECT,
// NEW, LIST, DIR, COPY, RENAME, RUNTYPE, COMPILE; RUN, STOP, HALT, TRON, STEPLINE, TROFF and PROCESS on its
// processes; BREAK_ADD, BREAK_DELETE, BREAK_LIST, BREAK_RESET; the program editor's ! (named program) and &
// (selected program) commands. A started process announces itself ("%[Process n:Program NAME] - Running"),
// then runs through its program's lines; a breakpoint, TRON or STEPLINE leaves its process paused at a line
// ("%[Process n:Line l] - Paused"). The processes report on channel 9 in channel mode, else in the command's
// output.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace PluginLibrary
{
	internal partial class CommandLine
	{
		/* program types (as the PC numbers them) */
		const int basic = 0, encrypted_basic = 1, text_file = 3, mc_config = 9, last_type = 11;
		/* RUNTYPE without a process: the program starts on any free one */
		const int any_process = -2;

		bool program_statement(string word, StringBuilder output)
		{
			switch (word)
			{
			case "RUN":
			{
				StoredProgram program = find(quoted());
				int process = next(',') ? process_number() : -1;
				if (next(',')) expression();
				end();
				string error = compile(program);
				if (error != null) output.Append(error);
				else act(() => start_process(program, process, output));
				return true;
			}
			case "TRON": case "STEPLINE": case "TROFF": case "STOP":
			{
				StoredProgram program = find(quoted());
				int number = next(',') ? process_number() : -1;
				end();
				Process process = null;
				foreach (Process p in controller.running.Values)
				{
					if (p.program == program && (number < 0 || p.number == number)) process = p;
				}
				if (word == "STOP")
				{
					act(() => { foreach (Process p in new List<Process>(controller.running.Values)) if (p.program == program && (number < 0 || p.number == number)) controller.running.Remove(p.number); });
					return true;
				}
				if (word == "TROFF")
				{
					if (process == null) throw new ControllerError(10, "Process not paused");
					act(() =>
					{
						notify(string.Format("%[Process {0}:Line {1}] - Released", process.number, process.line + 1), output);
						continue_process(process, true, output);
					});
					return true;
				}
				string error = compile(program);
				if (error != null)
				{
					output.Append(error);
				}
				else act(() =>
				{
					/* a program not yet on a process starts paused at its first line */
					if (process == null) process = new_process(program, number);
					else if (word == "STEPLINE" && !run_line(process, output)) return;
					if (process.line >= program.lines.Count) controller.running.Remove(process.number);
					else notify(string.Format("%[Process {0}:Line {1}] - Paused", process.number, process.line + 1), output);
				});
				return true;
			}
			case "HALT":
				end();
				act(() => controller.running.Clear());
				return true;
			case "PROCESS":
			{
				bool extended = identifier().ToUpperInvariant() == "X";
				end();
				process_list(extended, output);
				return true;
			}
			case "NEW":
			{
				string name = at_end() ? controller.selected : peek() == '"' ? quoted() : identifier();
				end();
				if (name == null) throw syntax();
				if (controller.lock_code != 0) throw locked();
				act(() =>
				{
					if (string.Compare(name, "ALL", true) == 0) controller.programs.Clear();
					else controller.programs.Remove(name);
					foreach (Process p in new List<Process>(controller.running.Values)) if (!controller.programs.ContainsValue(p.program)) controller.running.Remove(p.number);
				});
				output.Append("OK\r\n");
				return true;
			}
			case "SELECT":
			{
				string name = quoted();
				int type = basic;
				if (next(','))
				{
					type = (int)expression();
					if (type < 0 || type > last_type) throw out_of_range();
				}
				end();
				if (!controller.programs.ContainsKey(name)) check_new_program(name, true);
				act(() =>
				{
					if (!controller.programs.ContainsKey(name)) controller.programs[name] = new StoredProgram { name = name, type = type };
					controller.selected = controller.programs[name].name;
				});
				output.Append(name + " selected");
				return true;
			}
			case "LIST":
			{
				StoredProgram program = at_end() ? find(controller.selected) : find(peek() == '"' ? quoted() : identifier());
				end();
				output.Append(lines(text_program(program), 0, program.lines.Count - 1));
				return true;
			}
			case "DIR":
			{
				string mode = identifier().ToUpperInvariant();
				end();
				if (mode.Length > 1 || (mode.Length == 1 && "XABFD".IndexOf(mode[0]) < 0)) throw syntax();
				/* name, type, size, compiled size, autorun process (0 none, -1 any), then A (autorun), R (read only), M (MC_CONFIG changed since EX) */
				foreach (StoredProgram program in controller.programs.Values)
				{
					output.AppendFormat("{0} {1} {2} {3} {4}{5}{6}{7}\r\n", program.name, program.type, program.size, program.compiled ? program.bytes().Count : 0,
						program.autorun == any_process ? -1 : Math.Max(program.autorun, 0), program.autorun != -1 ? " A" : "", program.type == encrypted_basic ? " R" : "", program.modified ? " M" : "");
				}
				return true;
			}
			case "COMPILE":
			{
				end();
				StoredProgram program = find(controller.selected);
				string error = compile(program);
				if (error != null) output.Append(error);
				else act(() => notify(string.Format("%[COMPILE {0} SUCCESS {1}]", program.name, program.bytes().Count), null));
				return true;
			}
			case "COPY": case "RENAME":
			{
				StoredProgram program = find(quoted());
				next(',');
				string name = quoted();
				end();
				if (controller.programs.ContainsKey(name)) throw new ControllerError(12, "Program exists: " + name);
				check_new_program(name, word == "COPY");
				act(() =>
				{
					if (word == "RENAME") controller.programs.Remove(program.name);
					StoredProgram copy = word == "RENAME" ? program : new StoredProgram { type = program.type, lines = new List<string>(program.lines), data = program.data };
					copy.name = name;
					controller.programs[name] = copy;
				});
				output.Append("OK");
				return true;
			}
			case "RUNTYPE":
			{
				StoredProgram program = find(quoted());
				expect(',');
				bool autorun = expression() != 0;
				int process = -1;
				if (next(','))
				{
					double value = expression();
					if (value != -1) process = process_number(value);
				}
				end();
				if (autorun && program.type != basic && program.type != mc_config) throw new ControllerError(11, "Not a program that runs: " + program.name);
				act(() => program.autorun = !autorun ? -1 : process >= 0 ? process : any_process);
				return true;
			}
			case "BREAK_ADD": case "BREAK_DELETE":
			{
				StoredProgram program = peek() == '"' ? find(quoted()) : find(controller.selected);
				if (peek() == ',') next(',');
				int line = (int)expression();
				end();
				if (line < 1 || line > text_program(program).lines.Count) throw out_of_range();
				if (word == "BREAK_ADD")
				{
					act(() => program.breakpoints.Add(line));
					output.Append(line + "\r\n");
				}
				else act(() => program.breakpoints.Remove(line));
				return true;
			}
			case "BREAK_LIST": case "BREAK_RESET":
			{
				StoredProgram only = at_end() ? null : find(quoted());
				end();
				foreach (StoredProgram program in controller.programs.Values)
				{
					if (only != null && program != only) continue;
					if (word == "BREAK_RESET")
					{
						act(() => program.breakpoints.Clear());
						continue;
					}
					if (program.breakpoints.Count == 0 && only == null) continue;
					output.AppendFormat("Program: {0}\r\n", program.name);
					foreach (int line in program.breakpoints) output.AppendFormat("Line {0}: {1}\r\n", line, program.lines[line - 1]);
				}
				return true;
			}
			}
			return false;
		}

		StoredProgram find(string name)
		{
			StoredProgram program;
			if (name == null || !controller.programs.TryGetValue(name, out program))
			{
				throw new ControllerError(4, "Program not found: " + name);
			}
			return program;
		}

		/// <summary>A program held as lines (not an encrypted or binary one), which can be listed and edited.</summary>
		StoredProgram text_program(StoredProgram program)
		{
			if (program.data != null) throw new ControllerError(11, "Not a text program: " + program.name);
			if (controller.lock_code != 0) throw locked();
			return program;
		}

		/// <summary>A new program name must fit and the program store must have room for one more.</summary>
		void check_new_program(string name, bool adds)
		{
			if (controller.lock_code != 0) throw locked();
			if (name.Length == 0 || name.Length > Controller.max_name_length || (adds && controller.programs.Count >= Controller.max_programs)) throw out_of_range();
		}

		int process_number()
		{
			return process_number(expression());
		}

		int process_number(double value)
		{
			if (value < 0 || value >= Controller.processes || value != Math.Floor(value))
			{
				if (checking) return 0;
				throw out_of_range();
			}
			return (int)value;
		}

		/// <summary>
		/// Checks a program's lines without running them; a line that fails gives the COMPILE error that
		/// names the program and line, else null and the program counts as compiled.
		/// </summary>
		string compile(StoredProgram program)
		{
			if (program.type != basic && program.type != mc_config) throw new ControllerError(11, "Not a program that runs: " + program.name);
			if (checking) return null;
			checking = true;
			try
			{
				for (int line = 0; line < program.lines.Count; line++)
				{
					try
					{
						foreach (string statement in split(program.lines[line]))
						{
							run_statement(statement, new StringBuilder());
						}
					}
					catch (ControllerError e)
					{
						return string.Format("%[COMPILE Line {0}] ({1}) - {2} ##{3}:{0}##\r\n", line + 1, e.number, e.Message, program.name);
					}
				}
			}
			finally
			{
				checking = false;
			}
			program.compiled = true;
			return null;
		}

		/// <summary>A process for the program: the one given, or the highest free one.</summary>
		Process new_process(StoredProgram program, int number)
		{
			if (number < 0)
			{
				for (number = Controller.processes - 1; number >= 0 && controller.running.ContainsKey(number); number--) ;
				if (number < 0) throw new ControllerError(13, "No free process");
			}
			else if (controller.running.ContainsKey(number))
			{
				throw new ControllerError(13, "Process in use: " + number);
			}
			Process process = new Process { number = number, program = program };
			controller.running[number] = process;
			return process;
		}

		void start_process(StoredProgram program, int number, StringBuilder output)
		{
			try
			{
				Process process = new_process(program, number);
				notify(string.Format("%[Process {0}:Program {1}] - Running", process.number, program.name), output);
				continue_process(process, false, output);
			}
			catch (ControllerError e)
			{
				output.AppendFormat("%[COMMAND {0}] {1}\r\n", e.number, e.Message);
			}
		}

		/// <summary>Runs the process's lines until the program ends, a line fails or a breakpoint pauses it.</summary>
		void continue_process(Process process, bool from_breakpoint, StringBuilder output)
		{
			while (process.line < process.program.lines.Count)
			{
				if (!from_breakpoint && process.program.breakpoints.Contains(process.line + 1))
				{
					notify(string.Format("%[Process {0}:Line {1}] - Paused", process.number, process.line + 1), output);
					return;
				}
				from_breakpoint = false;
				if (!run_line(process, output)) return;
			}
			controller.running.Remove(process.number);
		}

		/// <summary>Runs the process's next line; a failure ends the process with a run-time error.</summary>
		bool run_line(Process process, StringBuilder output)
		{
			int line = process.line++;
			try
			{
				foreach (string statement in split(process.program.lines[line]))
				{
					run_statement(statement, output);
				}
				return true;
			}
			catch (ControllerError e)
			{
				controller.running.Remove(process.number);
				notify(string.Format("%[Process {0}:Line {1}] ({2}) - {3}", process.number, line + 1, e.number, e.Message), output);
				return false;
			}
		}

		/// <summary>A message of the processes: on channel 9 after the reply in channel mode, else in the output.</summary>
		void notify(string message, StringBuilder output)
		{
			if (session.channel_mode) session.after_reply += () => session.send(9, message + "\n\x14");
			else if (output != null) output.Append(message + "\r\n");
		}

		/// <summary>
		/// PROCESS: in channel mode "process,status,program,line" (X adds time, load and type), else a table
		/// "Process Type Status Program Line Time Load Priority". A process here is paused (status 3).
		/// </summary>
		void process_list(bool extended, StringBuilder output)
		{
			if (!session.channel_mode) output.Append("Process Type Status Program Line Time Load Priority\r\n");
			foreach (Process process in controller.running.Values)
			{
				if (!session.channel_mode)
					output.AppendFormat("{0} BASIC Paused {1} {2} 00:00:00 0.0 0\r\n", process.number, process.program.name, process.line + 1);
				else if (extended)
					output.AppendFormat("{0},3,{1},{2},00:00:00,0.0,BASIC\r\n", process.number, process.program.name, process.line + 1);
				else
					output.AppendFormat("{0},3,{1},{2}\r\n", process.number, process.program.name, process.line + 1);
			}
		}

		/// <summary>
		/// The program editor: "!NAME,..." acts on the named program, "&amp;..." on the selected one. n: size
		/// (lines, or bytes); z: CRC; v: variables; al: line a; a,bl: lines a..b sent between STX and ETX on
		/// channel -1; ad, a,bd: delete (b = -1: to the end); ai,text: insert before line a; ar,text: replace
		/// line a (lines counted from 0; the stored line is the reply). &amp;M commits a download, &amp;C names
		/// the selected program, &amp;q tells whether the directory is corrupt, &amp;k gives the programs' checksum.
		/// </summary>
		void editor(StringBuilder output)
		{
			string args;
			StoredProgram program = null;
			if (text[0] == '&')
			{
				args = text.Substring(1);
				switch (args)
				{
				case "M":
					act(commit);
					return;
				case "C":
					output.Append((controller.selected ?? "") + "\r\n");
					return;
				case "q":
					/* the directory is kept whole: it is never corrupt */
					output.Append("0\r\n");
					return;
				case "k":
				{
					int sum = 0;
					foreach (StoredProgram each in controller.programs.Values) sum += Download.crc16(each.bytes());
					output.Append((sum & 0xffff) + "\r\n");
					return;
				}
				}
				program = find(controller.selected);
			}
			else
			{
				int comma = text.IndexOf(',');
				if (comma < 0) throw syntax();
				program = find(text.Substring(1, comma - 1));
				args = text.Substring(comma + 1);
			}
			if (args == "n")
			{
				output.Append(program.size + "\r\n");
				return;
			}
			if (args == "z")
			{
				output.Append(Download.crc16(program.bytes()) + "\r\n");
				return;
			}
			if (args == "v")
			{
				/* the controller's programs use the global VR, TABLE and system variables only: no program has variables of its own */
				text_program(program);
				return;
			}
			Match edit = Regex.Match(args, @"^(?<a>-?\d+)(,(?<b>-?\d+))?(?<op>[lrid])(,(?<text>.*))?$", RegexOptions.Singleline);
			if (!edit.Success) throw syntax();
			int first = int.Parse(edit.Groups["a"].Value), last = edit.Groups["b"].Success ? int.Parse(edit.Groups["b"].Value) : first;
			char op = edit.Groups["op"].Value[0];
			string line = edit.Groups["text"].Value;
			if ((op == 'i' || op == 'r') != edit.Groups["text"].Success || (op != 'l' && op != 'd' && edit.Groups["b"].Success)) throw syntax();
			if (op == 'l' && edit.Groups["b"].Success)
			{
				/* a block goes to channel -1 (the fast upload): lines, or bytes for a binary program */
				if (controller.lock_code != 0) throw locked();
				last = Math.Min(last, program.size - 1);
				string block = program.data != null ? encode64(program.data, first, last) : lines(program, first, last);
				act(() => session.after_reply += () => session.send(-1, "\x02" + block + "\x03"));
				return;
			}
			text_program(program);
			if (program.type == encrypted_basic || program.type > text_file && program.type != mc_config) throw new ControllerError(11, "Program cannot be edited: " + program.name);
			int count = program.lines.Count;
			if (op == 'd' && last == -1) last = count - 1;
			bool valid = op == 'i' ? first >= 0 && first <= count
				: op == 'd' ? (count == 0 && first == 0) || (first >= 0 && first <= last && last < count)
				: first >= 0 && first < count;
			if (!valid || line.Length > Controller.max_line_length) throw out_of_range();
			switch (op)
			{
			case 'l':
				output.Append(program.lines[first] + "\r\n");
				return;
			case 'd':
				if (last >= first) act(() => program.lines.RemoveRange(first, last - first + 1));
				break;
			case 'i':
				act(() => program.lines.Insert(first, line));
				output.Append(line + "\r\n");
				break;
			case 'r':
				act(() => program.lines[first] = line);
				output.Append(line + "\r\n");
				break;
			}
			act(() =>
			{
				program.compiled = false;
				if (program.type == mc_config) program.modified = true;
			});
		}

		/// <summary>&amp;M: the programs of the download replace those of the same names (BS having erased all first).</summary>
		void commit()
		{
			if (controller.pending_erase)
			{
				controller.programs.Clear();
				controller.running.Clear();
			}
			foreach (StoredProgram loaded in controller.pending)
			{
				StoredProgram old;
				if (controller.programs.TryGetValue(loaded.name, out old))
				{
					foreach (Process p in new List<Process>(controller.running.Values)) if (p.program == old) controller.running.Remove(p.number);
				}
				loaded.modified = loaded.type == mc_config;
				controller.programs[loaded.name] = loaded;
			}
			controller.pending.Clear();
			controller.pending_erase = false;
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
	}
}
