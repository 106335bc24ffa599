/*
 * Checks that the shipped settings load every configuration, with meta server endpoints on this
 * machine, and that all configuration managers hand out one shared object.
 */
using Assets.Scripts.Configurations;
using Assets.Scripts.Managers;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using Xunit;

namespace Game.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ShippedSettingsLoadEveryConfigurationWithTheMetaServerOnThisMachine()
        {
            // The client's endpoint is fixed at port 5080 on the loopback address; for the game
            // server's internal endpoint only the loopback address is checked, with any port.
            Assert.Equal("http://127.0.0.1:5080/", StaticConfigurationManager.ClientConfiguration.MetaServerEndpoint);
            Assert.StartsWith("http://127.0.0.1:", StaticConfigurationManager.GameServerConfiguration.InternalMetaServerEndpoint);
            Assert.False(string.IsNullOrEmpty(StaticConfigurationManager.BuildConfiguration.BundleVersion));
            Assert.NotNull(StaticConfigurationManager.AppsflyerConfiguration);
            Assert.NotNull(StaticConfigurationManager.AnalyticsManagerConfiguration);

            // Every manager hands out the same object, so a value PreloaderFlow sets (GameLift) is the one the game reads.
            Assert.Same(StaticConfigurationManager.SharedConfiguration,
                new ConfigurationManager(ConfigurationSettings.Instance.Data).GetConfiguration<SharedConfiguration>());
        }
    }
}
