// Stand-in for the maker's log-shipping service (InfraClient.Logging), written from this project's
// callers: when enabled in the settings file, every engine log entry is written to the console,
// tagged with the build's version, where the original shipped it to a logging service.
using System;
using MideRel.Configuration.BuiltIn;
using MideRel.Configuration.Interfaces;
using UnityEngine;

namespace InfraClient.Logging.Configuration
{
    public class InfraLoggingConfiguration : IConfigurable
    {
        public bool Enabled { get; set; }
    }
}

namespace InfraClient.Logging
{
    using InfraClient.Logging.Configuration;

    public class InfraLoggingService
    {
        private readonly string _bundleVersion;

        public InfraLoggingService(InfraLoggingConfiguration configuration, BuildConfiguration buildConfiguration)
        {
            _bundleVersion = buildConfiguration.BundleVersion;
            if (configuration.Enabled)
            {
                Application.logMessageReceived += Write;
            }
        }

        private void Write(string condition, string stackTrace, LogType type)
        {
            Console.WriteLine("[{0}] {1}: {2}", _bundleVersion, type, condition);
        }
    }
}
