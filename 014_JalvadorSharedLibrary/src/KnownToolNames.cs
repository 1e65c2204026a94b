/*
 * Fixes the identifier strings of three tool windows; as const values they are copied into each
 * caller when it compiles.
 */
namespace Jalvador.SharedLibrary
{
    public static class KnownToolNames
    {
        public const string KnownToolName_ToolBox = "tool_ToolBoxControl";
        public const string KnownToolName_Breakpoints = "tool_BreakpointsControl";
        public const string KnownToolName_Output = "tool_OutputWindow";
    }
}
