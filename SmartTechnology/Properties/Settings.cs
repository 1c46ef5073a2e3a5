using System.Configuration;

namespace SmartTechnology.Properties
{
    /// <summary>
    /// The user's settings: the editor window's place and size (kept by WindowRestore) and whether the tips page
    /// opens at startup (StartupPage). A width of 0 means no size has been saved yet.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings s_default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return s_default; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double left
        {
            get { return (double)this["left"]; }
            set { this["left"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double top
        {
            get { return (double)this["top"]; }
            set { this["top"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double width
        {
            get { return (double)this["width"]; }
            set { this["width"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double height
        {
            get { return (double)this["height"]; }
            set { this["height"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool maximised
        {
            get { return (bool)this["maximised"]; }
            set { this["maximised"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowStartupPage
        {
            get { return (bool)this["ShowStartupPage"]; }
            set { this["ShowStartupPage"] = value; }
        }
    }
}
