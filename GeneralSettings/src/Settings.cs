/*
 * Holds the user-scoped DBPath setting, which LocalFileSettingsProvider stores, and exposes it
 * through the one shared Default instance.
 */
namespace GeneralSettings
{
    // User-scoped settings of the data folder that LocationSettings reads and writes.
    [global::System.Configuration.SettingsProvider(typeof(global::System.Configuration.LocalFileSettingsProvider))]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that calls from several threads are serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DBPath
        {
            get { return ((string)(this["DBPath"])); }
            // This changes only the in-memory value; it reaches the user's config file when Save
            // is called.
            set { this["DBPath"] = value; }
        }
    }
}
