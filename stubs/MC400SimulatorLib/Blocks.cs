// Stand-in for the simulator engine MC400SimulatorLib.dll: the controller's parameter blocks (PRMBLK), lists
// of values the PC reads in one command. PRMBLK(0|1,block,type,names...) defines or extends a block (type 0
// axis parameters, 1 system variables, 2 VR and 3 TABLE numbers or ranges "a..b", 5 I/O channels; the
// programs here have no local variables for type 4), PRMBLK(7,block) lists it as "type:names",
// PRMBLK(3,block[,axes]) gives all values, PRMBLK(4,block[,axes]) the "index:value" of those changed since
// last given (one line an axis), PRMBLK(10,block,index[,axis],value) sets one, PRMBLK(8,block) and
// PRMBLK(9) delete; ?PRMBLK(5) and ?PRMBLK(6) give the number of blocks and of items a block takes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PluginLibrary
{
	internal class ParameterBlock
	{
		public int type;
		public List<string> names = new List<string>();
		/* the values last given, by axis (-1 for a block without axes), for PRMBLK(4,...) */
		public Dictionary<int, string[]> given = new Dictionary<int, string[]>();
	}

	internal partial class CommandLine
	{
		const int axis_block = 0, system_block = 1, vr_block = 2, table_block = 3, io_block = 5;

		bool block_statement(string word, StringBuilder output)
		{
			if (word != "PRMBLK") return false;
			expect('(');
			List<string> args = raw_arguments();
			end();
			int function = whole_number(args[0]);
			int index = args.Count > 1 ? whole_number(args[1]) : -1;
			if (function != 9 && (index < 0 || index >= Controller.max_blocks)) throw out_of_range();
			ParameterBlock block;
			controller.blocks.TryGetValue(index, out block);
			switch (function)
			{
			case 0: case 1:
				define(index, function == 1 ? block : null, args);
				break;
			case 3: case 4:
				if (block == null) throw out_of_range();
				block_values(block, function == 3, args, output);
				break;
			case 7:
				if (args.Count != 2) throw syntax();
				if (block != null) output.AppendFormat("{0}:{1}\r\n", block.type, string.Join(",", block.names.ToArray()));
				break;
			case 8:
				if (args.Count != 2) throw syntax();
				act(() => controller.blocks.Remove(index));
				break;
			case 9:
				if (args.Count != 1) throw syntax();
				act(() => controller.blocks.Clear());
				break;
			case 10:
				if (block == null || args.Count < 4 || args.Count > 5) throw out_of_range();
				set_block_value(block, whole_number(args[2]), args.Count == 5 ? whole_number(args[3]) : -1, args[args.Count - 1], output);
				break;
			default:
				throw out_of_range();
			}
			return true;
		}

		/// <summary>The arguments up to the closing bracket, split at commas outside quotes.</summary>
		List<string> raw_arguments()
		{
			List<string> args = new List<string>();
			int start = pos;
			bool in_quotes = false;
			for (; pos < text.Length; pos++)
			{
				char c = text[pos];
				if (c == '"') in_quotes = !in_quotes;
				else if (!in_quotes && (c == ',' || c == ')'))
				{
					args.Add(text.Substring(start, pos - start).Trim());
					start = pos + 1;
					if (c == ')')
					{
						pos++;
						return args;
					}
				}
			}
			throw syntax();
		}

		static int whole_number(string value)
		{
			int number;
			if (!int.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number)) throw syntax();
			return number;
		}

		/// <summary>Numbers and ranges "a..b" as the numbers they stand for, each below size.</summary>
		List<int> numbers(IEnumerable<string> items, int size)
		{
			List<int> result = new List<int>();
			foreach (string item in items)
			{
				int dots = item.IndexOf("..");
				int first = whole_number(dots < 0 ? item : item.Substring(0, dots)), last = dots < 0 ? first : whole_number(item.Substring(dots + 2));
				if (first < 0 || last < first || last >= size) throw out_of_range();
				for (int i = first; i <= last; i++) result.Add(i);
			}
			return result;
		}

		void define(int index, ParameterBlock extended, List<string> args)
		{
			if (args.Count < 4) throw syntax();
			int type = whole_number(args[2]);
			List<string> items = args.GetRange(3, args.Count - 3);
			List<string> names = new List<string>();
			switch (type)
			{
			case axis_block: case system_block:
				foreach (string item in items)
				{
					Variable variable;
					string name = item.ToUpperInvariant();
					if (!Keywords.variables.TryGetValue(name, out variable)) throw unknown(item);
					if ((type == axis_block) != (variable.modifiers == Keywords.axis) || (type == system_block && variable.modifiers != 0)) throw out_of_range();
					names.Add(name);
				}
				break;
			case vr_block: case table_block: case io_block:
				foreach (int number in numbers(items, type == vr_block ? Controller.vr_size : type == table_block ? Controller.table_size : Controller.io_channels))
				{
					names.Add(number.ToString(CultureInfo.InvariantCulture));
				}
				break;
			default:
				/* 4, local variables: no program here has variables of its own */
				throw out_of_range();
			}
			if (extended != null && extended.type != type) throw out_of_range();
			if ((extended != null ? extended.names.Count : 0) + names.Count > Controller.max_block_items) throw out_of_range();
			act(() =>
			{
				ParameterBlock block = extended ?? new ParameterBlock { type = type };
				block.names.AddRange(names);
				block.given.Clear();
				controller.blocks[index] = block;
			});
		}

		void block_values(ParameterBlock block, bool all, List<string> args, StringBuilder output)
		{
			List<int> axes = numbers(args.GetRange(2, args.Count - 2), block.type == axis_block ? Controller.axes : 2);
			if ((block.type == axis_block || block.type == io_block) != (axes.Count > 0) || (block.type == io_block && axes.Count > 1)) throw out_of_range();
			if (axes.Count == 0) axes.Add(-1);
			List<string> lines = new List<string>();
			foreach (int axis in axes)
			{
				string[] values = new string[block.names.Count];
				for (int i = 0; i < values.Length; i++) values[i] = block_value(block, block.names[i], axis);
				string[] given;
				block.given.TryGetValue(axis, out given);
				List<string> items = new List<string>();
				for (int i = 0; i < values.Length; i++)
				{
					if (all) items.Add(values[i]);
					else if (given == null || given[i] != values[i]) items.Add(i + ":" + values[i]);
				}
				act(() => block.given[axis] = values);
				lines.Add(string.Join(",", items.ToArray()));
			}
			output.Append(string.Join("\n", lines.ToArray()) + "\r\n");
		}

		/// <summary>A value as the block gives it: a number, or a text in quotes with &amp;, comma, quote and control characters as &amp;hh.</summary>
		string block_value(ParameterBlock block, string name, int axis)
		{
			int number = block.type == axis_block || block.type == system_block ? 0 : int.Parse(name, CultureInfo.InvariantCulture);
			double value;
			switch (block.type)
			{
			case axis_block:
				value = evaluate(string.Format("{0} AXIS({1})", name, axis));
				break;
			case vr_block:
				controller.vr.TryGetValue(number, out value);
				break;
			case table_block:
				value = table_value(number);
				break;
			case io_block:
				value = (axis == 0 ? input(number) : controller.outputs[number]) ? 1 : 0;
				break;
			default:
				if (Keywords.variables[name].text)
				{
					string saved_text = text;
					int saved_pos = pos;
					text = name;
					pos = 0;
					string content = text_value();
					text = saved_text;
					pos = saved_pos;
					StringBuilder quoted = new StringBuilder("\"");
					foreach (char c in content) quoted.Append(c < 32 || c == '&' || c == ',' || c == '"' ? string.Format("&{0:x2}", (int)c) : c.ToString());
					return quoted.Append('"').ToString();
				}
				value = evaluate(name);
				break;
			}
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>PRMBLK(10,...): sets the item as the statement that sets it would.</summary>
		void set_block_value(ParameterBlock block, int item, int axis, string value, StringBuilder output)
		{
			if (item < 0 || item >= block.names.Count || (block.type == axis_block) != (axis >= 0) || (axis >= Controller.axes)) throw out_of_range();
			string name = block.names[item];
			if (value.StartsWith("\"") && value.EndsWith("\"") && value.Length >= 2)
			{
				value = value.Substring(1, value.Length - 2);
				for (int i = value.IndexOf('&'); i >= 0 && i + 2 < value.Length; i = value.IndexOf('&', i + 1))
				{
					value = value.Substring(0, i) + (char)Convert.ToInt32(value.Substring(i + 1, 2), 16) + value.Substring(i + 3);
				}
			}
			switch (block.type)
			{
			case axis_block:
				run_statement(string.Format("{0} AXIS({1}) = {2}", name, axis, value), output);
				break;
			case vr_block:
				run_statement(string.Format("VR({0}) = {1}", name, value), output);
				break;
			case table_block:
				run_statement(string.Format("TABLE({0}) = {1}", name, value), output);
				break;
			case io_block:
				run_statement(string.Format("OP({0},{1})", name, value), output);
				break;
			default:
				run_statement(string.Format("{0} = {1}", name, value), output);
				break;
			}
		}
	}
}
