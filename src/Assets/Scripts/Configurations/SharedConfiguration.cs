using Beebyte.Obfuscator;
using MideRel.Configuration;
using MideRel.Configuration.Interfaces;

namespace Assets.Scripts.Configurations
{
	/// <summary>
	/// This class holds all property value that should be shared by both server and client.
	/// </summary>
	[Skip]
	public class SharedConfiguration : IConfigurable
	{
		public bool LoadAssetsRemotely { get; set; }

		public bool DebugMode { get; set; }

		public bool AnalyticsEnabled { get; set; }

		public bool GameLiftEnabled { get; set; }

		public string ConfigurationJsonRepositoryUrl { get; set; }

		public int GameVersion { get; set; }
	}
}
