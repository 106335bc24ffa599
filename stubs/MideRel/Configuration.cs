// Stand-in for the maker's configuration library (MideRel.Configuration and the configuration
// classes it ships), written from this project's callers: every IConfigurable class is read from one
// section of the settings file that ships with the game (settings.json, beside the game's assembly).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MideRel.Configuration.Interfaces
{
    /// <summary>A class whose values come from the settings section named after it.</summary>
    public interface IConfigurable
    {
    }
}

namespace MideRel.Configuration.Data
{
    /// <summary>The settings file's contents: the current deployment and one section per configuration class.</summary>
    public class ConfigurationData
    {
        public string CurrentDeployment { get; set; }

        public Dictionary<string, JObject> Configurations { get; set; }

        /// <summary>One object per class, so a value set through one manager is seen through every other.</summary>
        [JsonIgnore]
        internal readonly Dictionary<Type, object> Loaded = new Dictionary<Type, object>();
    }

    public class ConfigurationSettings
    {
        public const string FileName = "settings.json";

        private static ConfigurationSettings _instance;

        public static ConfigurationSettings Instance
        {
            get { return _instance ?? (_instance = new ConfigurationSettings()); }
        }

        public ConfigurationData Data { get; private set; }

        private ConfigurationSettings()
        {
            var path = Path.Combine(AppContext.BaseDirectory, FileName);
            Data = JsonConvert.DeserializeObject<ConfigurationData>(File.ReadAllText(path));
        }
    }
}

namespace MideRel.Configuration.Concrete
{
    using MideRel.Configuration.Data;
    using MideRel.Configuration.Interfaces;

    public class ConfigurationManager
    {
        private readonly ConfigurationData _data;

        public ConfigurationManager(ConfigurationData data)
        {
            _data = data;
        }

        /// <summary>The configuration of type T, read from the section named after T on first use.</summary>
        public T GetConfiguration<T>() where T : class, IConfigurable
        {
            lock (_data.Loaded)
            {
                object configuration;
                if (!_data.Loaded.TryGetValue(typeof(T), out configuration))
                {
                    JObject section;
                    if (_data.Configurations == null || !_data.Configurations.TryGetValue(typeof(T).Name, out section))
                    {
                        throw new KeyNotFoundException("No configuration section named " + typeof(T).Name + " in " + ConfigurationSettings.FileName);
                    }
                    configuration = section.ToObject<T>();
                    _data.Loaded[typeof(T)] = configuration;
                }
                return (T)configuration;
            }
        }
    }
}

namespace MideRel.Configuration.BuiltIn
{
    public class BuildConfiguration : Interfaces.IConfigurable
    {
        public string BundleVersion { get; set; }
    }
}

namespace MideRel.Analytics.Configuration
{
    /// <summary>Settings of the analytics service, which is not reached here.</summary>
    public class AnalyticsManagerConfiguration : MideRel.Configuration.Interfaces.IConfigurable
    {
    }
}

namespace MideRel.Appsflyer.Configuration
{
    /// <summary>Settings of the attribution service, which is not reached here.</summary>
    public class AppsflyerConfiguration : MideRel.Configuration.Interfaces.IConfigurable
    {
    }
}
