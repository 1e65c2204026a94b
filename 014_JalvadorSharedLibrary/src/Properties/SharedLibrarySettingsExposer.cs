/*
 * Gives outside code the default SharedLibSettings instance, typed only as
 * ApplicationSettingsBase.
 */
using System.Configuration;
namespace Jalvador.SharedLibrary.Properties {
	public static class SharedLibrarySettingsExposer
	{
		public static ApplicationSettingsBase Default
		{
			get { return SharedLibSettings.Default; }
		}
	}
}
