namespace FENROZA.BackEnd.Properties
{
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int FileCrawlerDefaultThumbnailBuffer
        {
            get
            {
                return ((int)(this["FileCrawlerDefaultThumbnailBuffer"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("160")]
        public int FileCrawlerDefaultThumbnailWidth
        {
            get
            {
                return ((int)(this["FileCrawlerDefaultThumbnailWidth"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        public int FileSystemReconciliationTimeoutInMinutes
        {
            get
            {
                return ((int)(this["FileSystemReconciliationTimeoutInMinutes"]));
            }
        }
    }
}
