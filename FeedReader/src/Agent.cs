/*
 * Holds the agent's application-scoped settings behind one shared instance, which
 * ApplicationSettingsBase.Synchronized wraps for use from several threads. FeedsPerThread sets how
 * many feeds an AgentTask claims at once.
 */
namespace FeedReader
{
    /// <summary>
    /// The agent's settings.
    /// </summary>
    public sealed class Agent : global::System.Configuration.ApplicationSettingsBase
    {
        private static Agent defaultInstance = ((Agent)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Agent())));

        public static Agent Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// How many feeds one AgentTask takes from dbo.GetFeedsForUpdate.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int FeedsPerThread
        {
            get
            {
                // Reads the configured value, or 10 from the attribute when the file sets none;
                // the indexer returns object, so the stored value must be an int.
                return ((int)(this["FeedsPerThread"]));
            }
        }
    }
}
