/*
 * Gathers the modifier strings known for system variables as constants, so callers compare against
 * one shared spelling.
 */
namespace Jalvador.SharedLibrary
{
	public class SystemVariableKnownModifiers
	{
		public const string Global = "";
		public const string Any = "Any";
		public const string Axis = "AXIS";
		public const string Slot = "SLOT";
		public const string Process = "PROC";
		public const string Port = "PORT";
	}
}
