/*
 * Gets or sets a VR value by address, parsing replies in the invariant culture and formatting
 * values through ToStringForController.
 */
using System.Globalization;

namespace Jalvador.CommunicationsLibrary
{
	public class VR : Command
	{
		public static bool ExecuteGet(CommandQueue commandQueue, int address, out double value, ICommunicationsContext context)
		{
			value = double.NaN;

			string response;
			if (!Command.Execute(commandQueue, string.Format("?VR({0});", address),
				out response, context))
				return false;

			// Invariant culture makes "1.5" parse regardless of locale. On failure, TryParse sets
			// value to 0, not NaN.
			return double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		public static bool ExecuteSet(CommandQueue commandQueue, int address, double value, ICommunicationsContext context)
		{
			return Command.Execute(commandQueue, string.Format("VR({0}) = {1}", address, ToStringForController(value)), context);
		}
	}
}
