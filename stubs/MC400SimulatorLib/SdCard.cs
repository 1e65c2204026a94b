// Stand-in for the simulator engine MC400SimulatorLib.dll: the controller's SD card (FILE), the folder it is
// given, present while the simulator's SD card switch is on. ?FILE "DETECT"[0] tells whether it is in;
// FILE "PWD", "CD", "MD", "RD", "DEL", "REN", "COPY", "DIR" (a file a line: "name size", a folder "name
// <DIR>"), "TYPE", "CRC16", "BLOCK_START"/"BLOCK_NEXT"/"BLOCK_ABORT" (a file in blocks: the 4-character
// size of the file, then per block its 4-character length and 6 bits a character), "LOAD_PROGRAM",
// "SAVE_PROGRAM", "LOAD_PROJECT", "SAVE_PROJECT" (programs as files NAME.BAS, NAME.TXT or NAME.BIN) and
// "LOAD_SYSTEM" work on it; paths use \ or / from the card's root.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PluginLibrary
{
	internal partial class CommandLine
	{
		const int file_block = 512;
		/* the SD card folder the PC is in, and the file BLOCK_START opened with how much of it was given */
		string sd_folder = "\\";
		byte[] block_file;
		int block_given;

		double file_function()
		{
			string function = quoted().ToUpperInvariant();
			if (function != "DETECT") throw out_of_range();
			return card_present() ? 1 : 0;
		}

		bool card_present()
		{
			return controller.sdcard_present && !string.IsNullOrEmpty(controller.sdcard_directory);
		}

		/// <summary>The card's folder for a path on it, from the root (\...) or the current folder; null leaves the card.</summary>
		string card_path(string path, out string card_name)
		{
			List<string> parts = new List<string>();
			if (!path.StartsWith("\\") && !path.StartsWith("/")) parts.AddRange(sd_folder.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
			foreach (string part in path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (part == "..")
				{
					if (parts.Count == 0) throw new ControllerError(14, "Path not found: " + path);
					parts.RemoveAt(parts.Count - 1);
				}
				else if (part != ".") parts.Add(part);
			}
			card_name = "\\" + string.Join("\\", parts.ToArray());
			return Path.Combine(controller.sdcard_directory, string.Join(Path.DirectorySeparatorChar.ToString(), parts.ToArray()));
		}

		string card_path(string path)
		{
			string card_name;
			return card_path(path, out card_name);
		}

		bool file_statement(string word, StringBuilder output)
		{
			if (word != "FILE") return false;
			string function = quoted().ToUpperInvariant();
			List<string> args = new List<string>();
			while (peek() == '"' || next(','))
			{
				args.Add(quoted());
			}
			end();
			if (!card_present()) throw new ControllerError(14, "No SD card");
			Directory.CreateDirectory(controller.sdcard_directory);
			try
			{
				file_function(function, args, output);
			}
			catch (IOException e)
			{
				throw new ControllerError(14, e.Message);
			}
			catch (UnauthorizedAccessException e)
			{
				throw new ControllerError(14, e.Message);
			}
			return true;
		}

		void file_function(string function, List<string> args, StringBuilder output)
		{
			int needed = function == "REN" || function == "COPY" ? 2 : function == "PWD" || function == "DIR" || function.StartsWith("BLOCK_") && function != "BLOCK_START" ? 0 : 1;
			if (args.Count != needed) throw syntax();
			string path = needed > 0 ? card_path(args[0]) : null;
			switch (function)
			{
			case "PWD":
				output.Append(sd_folder + "\r\n");
				break;
			case "CD":
			{
				string name;
				path = card_path(args[0], out name);
				if (!Directory.Exists(path)) throw new ControllerError(14, "Path not found: " + args[0]);
				act(() => sd_folder = name);
				break;
			}
			case "MD":
				act(() => Directory.CreateDirectory(path));
				break;
			case "RD":
				act(() => Directory.Delete(path, false));
				break;
			case "DEL":
				if (!File.Exists(path)) throw new ControllerError(14, "File not found: " + args[0]);
				act(() => File.Delete(path));
				break;
			case "REN":
				act(() => File.Move(path, card_path(args[1])));
				break;
			case "COPY":
				act(() => File.Copy(path, card_path(args[1])));
				break;
			case "DIR":
			{
				string folder = card_path(sd_folder);
				foreach (string directory in Directory.GetDirectories(folder)) output.AppendFormat("{0} <DIR>\r\n", Path.GetFileName(directory));
				foreach (string file in Directory.GetFiles(folder)) output.AppendFormat("{0} {1}\r\n", Path.GetFileName(file), new FileInfo(file).Length);
				break;
			}
			case "TYPE":
				output.Append(File.ReadAllText(path, Session.encoding).Replace("\r\n", "\n").Replace("\n", "\r\n"));
				break;
			case "CRC16":
				output.Append(Download.crc16(File.ReadAllBytes(path)) + "\r\n");
				break;
			case "BLOCK_START":
			{
				byte[] data = File.ReadAllBytes(path);
				act(() => { block_file = data; block_given = 0; });
				output.Append(length64(data.Length) + next_block());
				break;
			}
			case "BLOCK_NEXT":
				if (block_file == null) throw out_of_range();
				output.Append(next_block());
				break;
			case "BLOCK_ABORT":
				act(() => block_file = null);
				break;
			case "LOAD_PROGRAM":
				act(() => load_program(path));
				break;
			case "SAVE_PROGRAM":
			{
				StoredProgram program = find(Path.GetFileNameWithoutExtension(args[0]));
				act(() => save_program(program, Path.GetDirectoryName(path)));
				break;
			}
			case "SAVE_PROJECT":
				act(() =>
				{
					Directory.CreateDirectory(path);
					foreach (StoredProgram program in controller.programs.Values) save_program(program, path);
				});
				break;
			case "LOAD_PROJECT":
				if (!Directory.Exists(path)) throw new ControllerError(14, "Path not found: " + args[0]);
				if (controller.lock_code != 0) throw locked();
				act(() =>
				{
					controller.programs.Clear();
					controller.running.Clear();
					foreach (string file in Directory.GetFiles(path)) load_program(file);
				});
				break;
			case "LOAD_SYSTEM":
			{
				/* the system software is kept as it is loaded; it starts with the next EX */
				byte[] image = File.ReadAllBytes(path);
				act(() =>
				{
					controller.system_image.Clear();
					controller.system_image.Add(new KeyValuePair<uint, byte[]>(0, image));
				});
				break;
			}
			default:
				throw out_of_range();
			}
		}

		/// <summary>A size in four 6-bit characters (+32), least significant first.</summary>
		static string length64(int length)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < 4; i++) text.Append((char)(((length >> (6 * i)) & 0x3f) + 32));
			return text.ToString();
		}

		/// <summary>The next block of the file BLOCK_START opened: its length in four characters and its bytes, or nothing at the end.</summary>
		string next_block()
		{
			int count = Math.Min(file_block, block_file.Length - block_given);
			if (count <= 0) return "";
			string block = length64(count) + encode64(block_file, block_given, block_given + count - 1).Substring(2);
			act(() => block_given += count);
			return block;
		}

		/// <summary>A file as a program named as the file: .BAS Basic, .TXT text, anything else binary.</summary>
		void load_program(string file)
		{
			string name = Path.GetFileNameWithoutExtension(file).ToUpperInvariant();
			string extension = Path.GetExtension(file).ToUpperInvariant();
			check_new_program(name, !controller.programs.ContainsKey(name));
			StoredProgram program = new StoredProgram { name = name, type = extension == ".BAS" ? basic : extension == ".TXT" ? text_file : 8 };
			if (program.type == 8) program.data = File.ReadAllBytes(file);
			else
			{
				string content = File.ReadAllText(file, Session.encoding).Replace("\r\n", "\n").TrimEnd('\n');
				if (content.Length > 0) program.lines.AddRange(content.Split('\n'));
			}
			controller.programs[name] = program;
		}

		void save_program(StoredProgram program, string folder)
		{
			string file = Path.Combine(folder, program.name + (program.type == basic ? ".BAS" : program.data == null ? ".TXT" : ".BIN"));
			if (program.data != null) File.WriteAllBytes(file, program.data);
			else File.WriteAllText(file, lines(program, 0, program.lines.Count - 1), Session.encoding);
		}
	}
}
