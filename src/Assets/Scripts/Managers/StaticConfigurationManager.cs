/*
 * Builds one ConfigurationManager from the data held by ConfigurationSettings.Instance and exposes
 * the typed configuration sections it returns as static properties for the rest of the game.
 */
using MideRel.Analytics.Configuration;
using MideRel.Appsflyer.Configuration;
using MideRel.Configuration.BuiltIn;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using Assets.Scripts.Configurations;
using Assets.Scripts.Networking.Meta;

namespace Assets.Scripts.Managers
{
    public static class StaticConfigurationManager
    {
        /// <summary>
        /// Setters are private, so these values are fixed by the static constructor and are not
        /// replaced at runtime.
        /// </summary>
        public static GameServerConfiguration GameServerConfiguration { get; private set; }
        public static ClientConfiguration ClientConfiguration { get; private set; }
        public static SharedConfiguration SharedConfiguration { get; private set; }
        public static AppsflyerConfiguration AppsflyerConfiguration { get; private set; }

        public static ConfigurationManager ConfigurationManager { get; private set; }

        public static AnalyticsManagerConfiguration AnalyticsManagerConfiguration { get; private set; }

        public static BuildConfiguration BuildConfiguration { get; private set; }

        /// <summary>
        /// Runs once, on the first access to any member of this class, so every section is read up
        /// front. ConfigurationManager must be assigned before the GetConfiguration calls. If any
        /// step throws, each later access to the class throws a TypeInitializationException.
        /// </summary>
        static StaticConfigurationManager()
        {
            ConfigurationManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
            GameServerConfiguration = ConfigurationManager.GetConfiguration<GameServerConfiguration>();
            SharedConfiguration = ConfigurationManager.GetConfiguration<SharedConfiguration>();
            ClientConfiguration = ConfigurationManager.GetConfiguration<ClientConfiguration>();
            AppsflyerConfiguration = ConfigurationManager.GetConfiguration<AppsflyerConfiguration>();
            AnalyticsManagerConfiguration = ConfigurationManager.GetConfiguration<AnalyticsManagerConfiguration>();
            BuildConfiguration = ConfigurationManager.GetConfiguration<BuildConfiguration>();
        }
    }
}
