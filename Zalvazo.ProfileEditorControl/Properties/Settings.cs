using System.Configuration;

namespace Zalvazo.ProfileEditorControl.Properties
{
	/// <summary>
	/// The editor's user settings: the id of the view the user last had shown.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings s_default = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return s_default; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string ShownView
		{
			get { return (string)this["ShownView"]; }
			set { this["ShownView"] = value; }
		}
	}
}
