namespace Valmebex.SydeRex.Properties
{
    // User-scoped settings of the program (Settings.settings).
    [global::System.Configuration.SettingsProvider(typeof(global::System.Configuration.LocalFileSettingsProvider))]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRestricted
        {
            get { return ((bool)(this["IsRestricted"])); }
            set { this["IsRestricted"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ProxyAuto
        {
            get { return ((bool)(this["ProxyAuto"])); }
            set { this["ProxyAuto"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyDomain
        {
            get { return ((string)(this["ProxyDomain"])); }
            set { this["ProxyDomain"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyPort
        {
            get { return ((string)(this["ProxyPort"])); }
            set { this["ProxyPort"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyUsername
        {
            get { return ((string)(this["ProxyUsername"])); }
            set { this["ProxyUsername"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyPassword
        {
            get { return ((string)(this["ProxyPassword"])); }
            set { this["ProxyPassword"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RemoteUsername
        {
            get { return ((string)(this["RemoteUsername"])); }
            set { this["RemoteUsername"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RemotePassword
        {
            get { return ((string)(this["RemotePassword"])); }
            set { this["RemotePassword"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ModemDomain
        {
            get { return ((string)(this["ModemDomain"])); }
            set { this["ModemDomain"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ModemPath
        {
            get { return ((string)(this["ModemPath"])); }
            set { this["ModemPath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("80")]
        public string ModemPort
        {
            get { return ((string)(this["ModemPort"])); }
            set { this["ModemPort"] = value; }
        }
    }
}
