namespace Jalvador.PlugIns.IECProjectProvider.Properties
{
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("IP")]
		public string ConnectionParam_Ip
		{
			get { return ((string)(this["ConnectionParam_Ip"])); }
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("41100")]
		public string ConnectionParam_RemotePort
		{
			get { return ((string)(this["ConnectionParam_RemotePort"])); }
			set { this["ConnectionParam_RemotePort"] = value; }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("SINT,USINT,BYTE,INT,UINT,WORD,DINT,UDINT,DWORD")]
		public string BitFieldBaseTypes
		{
			get { return ((string)(this["BitFieldBaseTypes"])); }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("8,8,8,16,16,16,32,32,32")]
		public string BitFieldBaseTypesSizes
		{
			get { return ((string)(this["BitFieldBaseTypesSizes"])); }
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("10")]
		public uint DefaultCycleTime
		{
			get { return ((uint)(this["DefaultCycleTime"])); }
			set { this["DefaultCycleTime"] = value; }
		}
	}
}
