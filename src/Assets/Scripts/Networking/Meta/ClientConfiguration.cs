/*
 * Client-side settings exposed as settable properties of an IConfigurable: server selection and
 * endpoint version, local connection, debug, performance and tutorial switches, version display,
 * and identifiers and tokens for external services.
 */
using Beebyte.Obfuscator;
using MideRel.Configuration;
using MideRel.Configuration.Interfaces;

namespace Assets.Scripts.Networking.Meta
{
	[Skip]
	public class ClientConfiguration : IConfigurable
	{
		public bool ConnectLocal { get; set; }

		public bool DebugArmory { get; set; }

		public bool UseQaServer { get; set; }

		public bool UseDevServer { get; set; }

		public bool MonitorPerformance { get; set; }

		public string MetaServerEndpoint { get; set; }

		public int EndpointVersion { get; set; }

		public bool MonsterOverride { get; set; }

		public bool TutorialEnabled { get; set; }

		public bool FullVersionInformation { get; set; }

		#region Convenient Values

		public string FacebookAppId { get; set; }

		public string RealtimeApplicationKey { get; set; }

		public string RealtimeAuthenticationToken { get; set; }

		#endregion
	}
}
