namespace CaldaVel.Properties
{
	using System.CodeDom.Compiler;
	using System.Configuration;

	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[ApplicationScopedSetting]
		[DefaultSettingValue("127.0.0.1")]
		public string ServerUrl
		{
			get { return (string)this["ServerUrl"]; }
		}
	}
}
