/*
 * Reads output state with ?READ_OP and converts the first response element to a bitmap or a bool.
 * Every overload first sets its out value to zero or false, returns false if Command.Execute fails
 * or the response is empty, and then parses.
 */
namespace Jalvador.CommunicationsLibrary
{
	public class READ_OP : Command
	{
        public static bool Execute(CommandQueue commandQueue, int startAddress, int endAddress, out ulong bitmap, ICommunicationsContext context)
        {
            bitmap = 0;

			string value;

			if (!Command.Execute(commandQueue, string.Format("?READ_OP({0},{1})[0];", startAddress, endAddress),
				out value, context))
				return false;

			if (string.IsNullOrEmpty(value))
				return false;

			// A non-numeric value, or one too large for the type, returns false with bitmap 0.
			return ulong.TryParse(value, out bitmap);
		}

        public static bool Execute(CommandQueue commandQueue, int startAddress, int endAddress, out uint bitmap, ICommunicationsContext context)
		{
			bitmap = 0;

			string value;

			if (!Command.Execute(commandQueue, string.Format("?READ_OP({0},{1})[0];", startAddress, endAddress),
				out value, context))
				return false;

			if (string.IsNullOrEmpty(value))
				return false;

			return uint.TryParse(value, out bitmap);
		}

		/// <summary>
		/// Reads a single address; any nonzero integer is true, so "1" gives true and "0" gives
		/// false.
		/// </summary>
		public static bool Execute(CommandQueue commandQueue, int address, out bool value, ICommunicationsContext context)
		{
			value = false;

			string response;

			if (!Command.Execute(commandQueue, string.Format("?READ_OP({0})[0];", address),
				out response, context))
				return false;

			if (string.IsNullOrEmpty(response))
				return false;

			int iValue;
			if (!int.TryParse(response, out iValue))
				return false;

			value = (0 != iValue);

			return true;
		}
	}
}
