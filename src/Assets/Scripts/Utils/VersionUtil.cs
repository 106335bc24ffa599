/*
 * Builds version text from build and client configuration, which is read once from
 * ConfigurationSettings.
 */
using Assets.Scripts.Networking.Meta;
using MideRel.Configuration.BuiltIn;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;

namespace Assets.Scripts.Utils
{
	public static class VersionUtil
	{
		private static readonly ClientConfiguration _clientConfiguration;
		private static readonly BuildConfiguration _buildConfiguration;

		/// <summary>
		/// The static constructor runs on first use of the class, so later configuration changes
		/// are not picked up by either field.
		/// </summary>
		static VersionUtil()
		{
			var configurationManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
			_buildConfiguration = configurationManager.GetConfiguration<BuildConfiguration>();
			_clientConfiguration = configurationManager.GetConfiguration<ClientConfiguration>();
		}

		public static string GetFullVersion()
		{
			// The result has the form "<bundle> - <deployment> - Local", with Remote in place of
			// Local when ConnectLocal is false.
			return _buildConfiguration.BundleVersion + " - " + ConfigurationSettings.Instance.Data.CurrentDeployment + " - " + (_clientConfiguration.ConnectLocal ? "Local" : "Remote");
		}

		public static string GetBundleVersion()
		{
			return _buildConfiguration.BundleVersion;
		}
	}
}
