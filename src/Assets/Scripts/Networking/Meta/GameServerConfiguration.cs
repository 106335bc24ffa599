/*
 * Plain settings holder for the game server: feature flags, an internal endpoint with its version,
 * and log routing options, filled and read through IConfigurable with no logic of its own, so each
 * value means only what its readers make of it.
 */
using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using MideRel.Configuration.Interfaces;

namespace Assets.Scripts.Networking.Meta
{
    [Skip]
    public class GameServerConfiguration : IConfigurable
    {
        // Properties
        public bool DevMode { get; set; }
        public bool UseLocalMetaVariables { get; set; }
        public bool ValidateAbilities { get; set; }
        public bool DisconnectDuplicateLogins { get; set; }
        public bool DisconnectIdlePlayers { get; set; }
        public string InternalMetaServerEndpoint { get; set; }
        public int InternalEndpointVersion { get; set; }
        public bool IsProduction { get; set; }
        public bool ModelsDisabled { get; set; }
        public bool LogToSqs { get; set; }
        public LogSeverityLevel MinSqsLogLevel { get; set; }
        public string SqsLogUrl { get; set; }
    }
}
