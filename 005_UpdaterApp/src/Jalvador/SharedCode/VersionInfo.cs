/*
 * Keeps the engine version parts as string constants and joins them into one dotted version.
 */
namespace Jalvador.SharedCode {
	static class VersionInfo {
		public const string EngineMajor = "1";
		public const string EngineMinor = "23";
		public const string Build = "0";
		public const string Revision = "560";
		public const string Version = EngineMajor + "." + EngineMinor + "." + Build + "." + Revision;
	}
}
