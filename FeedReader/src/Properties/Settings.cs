/*
 * Holds the data layer's connection string as an application-scoped setting behind one
 * synchronized shared instance. The attribute marks it as a connection string and supplies the
 * value used when the configuration file has none.
 */
namespace FeedReader.Properties
{
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// The Feed database; on this machine, the SQL Server stand-in (stubs/SqlServer).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=127.0.0.1,1433;Initial Catalog=Feed;User ID=feed;Password=feed;Encrypt=False")]
        public string RSSConnectionString
        {
            get
            {
                // Application-scoped settings have no setter, so pointing at another database
                // means changing the configuration.
                return ((string)(this["RSSConnectionString"]));
            }
        }
    }
}
