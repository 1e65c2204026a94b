// Stand-in for the simulator engine MC400SimulatorLib.dll: the words its command line knows - commands,
// system variables and axis parameters, modifiers and constants - and the token table (TOKENTABLE) that
// lists them for the PC: "C<id><name>,<min quoted>,<max quoted>,<min numeric>,<max numeric>,<modifiers>,
// <exception><flags>", "V<id><name>,<modifiers><flags>", "M<id><name>,<min>,<max>,<modifier bit>",
// "T<id><name>,<value>", between "[TOKENTABLE]" and "[EOT]".
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PluginLibrary
{
	/// <summary>A system variable or axis parameter: its modifier bits, whether it can be set, whether it holds text.</summary>
	internal class Variable
	{
		public string name;
		public int modifiers;
		public bool writable, text;
	}

	internal static class Keywords
	{
		internal const int axis = 1, proc = 2, slot = 4;

		/* command, min and max quoted arguments, min and max numeric arguments, modifiers, flags
		   (c command, f function, b brackets, r allowed in a program) */
		static readonly object[,] commands = {
			{ "PRINT", 0, 255, 0, 255, 0, "cr" }, { "REM", 0, 0, 0, 0, 0, "cr" },
			{ "VR", 0, 0, 1, 1, 0, "cfbr" }, { "TABLE", 0, 0, 1, Controller.max_arguments, 0, "cfbr" },
			{ "TABLEVALUES", 0, 0, 3, 3, 0, "cbr" }, { "SCOPE", 0, 0, 1, Controller.max_arguments, 0, "cbr" },
			{ "TRIGGER", 0, 0, 0, 0, 0, "cr" }, { "EXECUTE", 1, 1, 0, 1, 0, "c" },
			{ "RUN", 1, 1, 0, 2, 0, "cr" }, { "STOP", 0, 1, 0, 1, 0, "cr" }, { "HALT", 0, 0, 0, 0, 0, "c" },
			{ "TRON", 0, 1, 0, 1, 0, "cr" }, { "TROFF", 0, 1, 0, 1, 0, "cr" }, { "STEPLINE", 1, 1, 0, 1, 0, "c" },
			{ "NEW", 0, 1, 0, 0, 0, "c" }, { "SELECT", 1, 1, 0, 1, 0, "c" }, { "LIST", 0, 1, 0, 0, 0, "c" },
			{ "DIR", 0, 0, 0, 0, 0, "c" }, { "PROCESS", 0, 0, 0, 0, 0, "c" }, { "COMPILE", 0, 0, 0, 0, 0, "c" },
			{ "COPY", 2, 2, 0, 0, 0, "c" }, { "RENAME", 2, 2, 0, 0, 0, "c" }, { "RUNTYPE", 1, 1, 1, 2, 0, "c" },
			{ "BREAK_ADD", 1, 1, 1, 1, 0, "c" }, { "BREAK_DELETE", 0, 1, 1, 1, 0, "c" },
			{ "BREAK_LIST", 0, 1, 0, 0, 0, "c" }, { "BREAK_RESET", 0, 1, 0, 0, 0, "c" },
			{ "MPE", 0, 0, 1, 1, 0, "cb" }, { "LOAD_PROJECT", 0, 0, 1, 1, 0, "cb" },
			{ "PRMBLK", 0, Controller.max_arguments, 1, Controller.max_arguments, 0, "cfb" },
			{ "TOKENTABLE", 0, 0, 0, 0, 0, "c" }, { "IOMAP", 0, 0, 0, 1, 0, "cb" },
			{ "IN", 0, 0, 1, 2, 0, "fbr" }, { "READ_OP", 0, 0, 1, 2, 0, "fbr" }, { "OP", 0, 0, 1, 2, 0, "cfbr" },
			{ "AIN", 0, 0, 1, 1, 0, "fbr" }, { "AOUT", 0, 0, 1, 1, 0, "cfbr" }, { "FILE", 1, 3, 0, 0, 0, "cf" },
			{ "LOCK", 0, 0, 0, 1, 0, "cb" }, { "UNLOCK", 0, 0, 1, 1, 0, "cb" }, { "EX", 0, 0, 0, 0, 0, "c" },
			{ "RUN_SYSTEM", 0, 0, 0, 0, 0, "c" }, { "STORE", 0, 0, 0, 0, 0, "c" },
			{ "DATUM", 0, 0, 1, 1, 0, "cbr" }, { "RS", 0, 0, 0, 1, 0, "cbr" }, { "ETHERNET", 0, 0, 3, 9, 0, "cfb" },
			{ "FPGA_PROGRAM", 0, 0, 1, 1, 0, "cb" }, { "HMI_SERVER", 0, 2, 2, 3, 0, "cfb" },
			{ "TIME", 0, 0, 0, 0, 0, "cf" }, { "DATE", 0, 0, 0, 0, 0, "cf" },
		};

		/* system variables: name, modifiers, writable, text */
		static readonly object[,] system_variables = {
			{ "VERSION", 0, false, false }, { "CONTROL", 0, false, false }, { "SERIAL_NUMBER", 0, false, false },
			{ "SECURITY_CODE", 0, false, false }, { "SERVO_PERIOD", 0, false, false }, { "WDOG", 0, true, false },
			{ "MOTION_ERROR", 0, false, false }, { "SYSTEM_ERROR", 0, false, false }, { "NIN", 0, false, false },
			{ "NIO", 0, false, false }, { "N_ANA_IN", 0, false, false }, { "N_ANA_OUT", 0, false, false },
			{ "SCOPE_POS", 0, false, false }, { "SCOPE_CYCLE_COUNT", 0, false, false }, { "FREE", 0, false, false },
			{ "TICKS", 0, true, false }, { "INPUTS0", 0, false, false }, { "INPUTS1", 0, false, false },
			{ "COMMSTYPE", slot, false, false }, { "COMMSPOSITION", slot, false, false },
			{ "TIME$", 0, false, true }, { "DATE$", 0, false, true },
			{ "IP_ADDRESS", 0, true, true }, { "IP_NETMASK", 0, true, true }, { "IP_GATEWAY", 0, true, true },
		};

		/* axis parameters: kept per axis, zero until set */
		static readonly string[] axis_parameters = {
			"ATYPE", "UNITS", "SPEED", "ACCEL", "DECEL", "CREEP", "JOGSPEED", "FE_LIMIT", "SERVO", "P_GAIN", "I_GAIN",
			"D_GAIN", "VFF_GAIN", "DPOS", "MPOS", "FE", "MSPEED", "MTYPE", "AXISSTATUS", "FWD_JOG", "REV_JOG", "FAST_JOG",
			"DATUM_IN", "FHOLD_IN", "FS_LIMIT", "FWD_IN", "OV_GAIN", "REP_DIST", "REV_IN", "RS_LIMIT",
		};

		/* modifiers: name, first and last index, bit */
		internal static readonly object[,] modifiers = {
			{ "AXIS", 0, Controller.axes - 1, axis }, { "PROC", 0, Controller.processes - 1, proc },
			{ "SLOT", -1, Controller.comms_slots - 1, slot },
		};

		internal static readonly Dictionary<string, double> constants = new Dictionary<string, double> { { "ON", 1 }, { "OFF", 0 } };

		internal static readonly Dictionary<string, Variable> variables = new Dictionary<string, Variable>();

		static Keywords()
		{
			for (int i = 0; i < system_variables.GetLength(0); i++)
			{
				variables.Add((string)system_variables[i, 0], new Variable { name = (string)system_variables[i, 0], modifiers = (int)system_variables[i, 1], writable = (bool)system_variables[i, 2], text = (bool)system_variables[i, 3] });
			}
			foreach (string name in axis_parameters)
			{
				variables.Add(name, new Variable { name = name, modifiers = axis, writable = true });
			}
		}

		/// <summary>The TOKENTABLE reply: every command, variable, modifier and constant, one a line.</summary>
		internal static string token_table()
		{
			StringBuilder table = new StringBuilder("[TOKENTABLE]\r\n");
			int id = 1;
			for (int i = 0; i < commands.GetLength(0); i++, id++)
			{
				table.AppendFormat("C{0}{1},{2},{3},{4},{5},{6},0<{7}>\r\n", id, commands[i, 0], commands[i, 1], commands[i, 2], commands[i, 3], commands[i, 4], commands[i, 5], commands[i, 6]);
			}
			foreach (Variable variable in variables.Values)
			{
				/* e: readable by the PC; w: can be set; s: the oscilloscope can sample it */
				table.AppendFormat("V{0}{1},{2}<e{3}{4}>\r\n", id++, variable.name, variable.modifiers, variable.writable ? "w" : "", variable.text ? "" : "s");
			}
			for (int i = 0; i < modifiers.GetLength(0); i++, id++)
			{
				/* a modifier with no index from 0 up (SLOT without comms slots) is left out: the table holds no negative numbers */
				if ((int)modifiers[i, 2] < 0) continue;
				table.AppendFormat("M{0}{1},{2},{3},{4}\r\n", id, modifiers[i, 0], System.Math.Max(0, (int)modifiers[i, 1]), modifiers[i, 2], modifiers[i, 3]);
			}
			foreach (KeyValuePair<string, double> constant in constants)
			{
				table.AppendFormat("T{0}{1},{2}\r\n", id++, constant.Key, constant.Value.ToString("F1", CultureInfo.InvariantCulture));
			}
			return table.Append("[EOT]\r\n").ToString();
		}
	}
}
