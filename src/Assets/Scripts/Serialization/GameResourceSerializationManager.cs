using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Pathfinding.Ionic.Zip;
using MideRel.Utils;
using RSG;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Ability = Assets.Scripts.Abilities.BaseAbility;
using Spawnable = Assets.Scripts.Weapons.BaseSpawnable;
using Unit = BaseUnit;

namespace Assets.Scripts.Serialization
{
    public static class GameResourceSerializationManager
    {
        // Fields
        static readonly GameObjectDeserializer<AbilityType, Ability> AbilityDeserializer
            = new GameObjectDeserializer<AbilityType, Ability>(GameResourceManager.AbilityResourceManager, "Abilities");
        static readonly GameObjectDeserializer<UnitType, Unit> UnitDeserializer
            = new GameObjectDeserializer<UnitType, Unit>(GameResourceManager.UnitResourceManager, "Units");
        static readonly GameObjectDeserializer<SpawnableType, Spawnable> SpawnableDeserializer
            = new GameObjectDeserializer<SpawnableType, Spawnable>(GameResourceManager.SpawnablesResourceManager, "Spawnables");

        const string StatsSubDirectory = "abilities-stats/";
        static readonly string BaseDirectory;

        // File name of the zip to be downloaded
        const string FileName = "CobraStats.zip";

        // The directory for downloaded data on this device
        static readonly string DeviceDataPath;


        // Constructors
        static GameResourceSerializationManager()
        {
            // The cache sits under persistentDataPath, so downloaded versions survive restarts,
            // with one folder per version.
            DeviceDataPath = Application.persistentDataPath + "/Data/";

            var configurationManager = new MideRel.Configuration.Concrete.ConfigurationManager(
                MideRel.Configuration.Data.ConfigurationSettings.Instance.Data);
            var sharedConfiguration = configurationManager.GetConfiguration<Configurations.SharedConfiguration>();
            // With remote loading off BaseDirectory stays null, and any remote URL built from it
            // has no host.
            if (!sharedConfiguration.LoadAssetsRemotely)
            {
                return;
            }

            BaseDirectory = sharedConfiguration.ConfigurationJsonRepositoryUrl + StatsSubDirectory;
        }


        // Properties

        /// <summary>
        /// The current version of game resources that has been loaded
        /// </summary>
        public static string CurrentVersion { get; private set; }


        // Methods
        static string GetRemoteFileUrl(string version)
        {
            // Remote layout is <repository>/abilities-stats/<version>/CobraStats.zip.
            return BaseDirectory + version + "/" + FileName;
        }

        /// <summary>
        /// Returns the local directory path for a resources version
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        static string GetLocalStoragePath(string version)
        {
            return DeviceDataPath + version + "/";
        }

        /// <summary>
        /// Returns the local directory with the file name for a resources version
        /// </summary>
        static string GetLocalStorageZipFilename(string version)
        {
            // The local copy is renamed data.zip, inside its own version folder.
            return GetLocalStoragePath(version) + "data.zip";
        }

        /// <summary>
        /// Ensures the game resources are at the correct version by downloading them if necessary
        /// </summary>
        /// <param name="version">The desired version</param>
        /// <param name="timeout">Time (seconds) to allow the data qquest to run before timing out</param>
        /// <param name="resolve"></param>
        /// <param name="reject">Action to invoke if there is any error</param>
        /// <returns></returns>
        static IEnumerator EnsureGameResourcesVersion(string version, float timeout, Action resolve, Action<Exception> reject)
        {
            // If we're already loaded on this version, resolve
            // (Could check the local cache to be completely sure, but that would not save any network traffic).
            if (CurrentVersion == version)
            {
                Debug.LogFormat("Resources version {0} confirmed", version);
                resolve.SafeInvoke();
                yield break;
            }

            Debug.LogFormat("Loading game data version {0}", version);

            var fileName = GetLocalStorageZipFilename(version);
            // Returns early if the zip is already cached, so a corrupt cached file is reused and
            // never downloaded again.
            yield return TryLoadData(fileName, version, timeout);

            // ReadDataZip throws if the download failed and no file exists, or if the zip is
            // unreadable; reject is called in that case.
            Dictionary<string, string> data = null;
            Exception readError = null;
            try
            {
                data = ReadDataZip(fileName);
            }
            catch (Exception e)
            {
                readError = e;
            }

            if (readError != null)
            {
                Debug.LogErrorFormat("EnsureGameResourcesVersion caught an exception: {0}", readError);
                if (reject != null)
                {
                    reject(readError);
                }
                yield break;
            }

            if (data == null)
            {
                // On null data the promise is left neither resolved nor rejected.
                Debug.LogError("Null data on EnsureGameResourcesVersion!!!");
                yield break;
            }

            AbilityDeserializer.LoadRawData(data);
            UnitDeserializer.LoadRawData(data);
            SpawnableDeserializer.LoadRawData(data);
            // The version is recorded only after all three deserializers have applied their data.
            CurrentVersion = version;

            resolve.SafeInvoke();
        }

        /// <summary>
        /// Tries to load the zipped JSON data at the give URL and write it to disk.
        /// </summary>
        /// <param name="fileName">Local filename to store the downloaded data under</param>
        /// <param name="version">Version of data to add to the URL</param>
        /// <param name="timeout">Timeout in seconds for web request, in seconds</param>
        /// <param name="retryNumber">Number of  times this has beein attempted</param>
        /// <returns></returns>
        static IEnumerator TryLoadData(string fileName, string version, float timeout, int retryNumber = 0)
        {
            // An existing file counts as a complete download; there is no version or integrity
            // check.
            if (File.Exists(fileName))
            {
                yield break;
            }

            var didLoad = false;
            var url = GetRemoteFileUrl(version);
            Debug.Log("Downloading resource json from " + url);

            // Call to the URL and attempt to download the data zip.
            using (var fileDownloader = new WWW(url))
            {
                yield return fileDownloader.WaitForWww(timeout);

                try
                {
                    // Status not complete, did we error out?
                    if (!fileDownloader.isDone || !string.IsNullOrEmpty(fileDownloader.error))
                    {
                        throw new Exception(fileDownloader.error);
                    }

                    if (!Directory.Exists(DeviceDataPath))
                    {
                        Directory.CreateDirectory(DeviceDataPath);
                    }

                    if (!Directory.Exists(GetLocalStoragePath(version)))
                    {
                        Directory.CreateDirectory(GetLocalStoragePath(version));
                    }

                    // Directories must exist first, since WriteAllBytes does not create them.
                    File.WriteAllBytes(fileName, fileDownloader.bytes);

                    didLoad = true;
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("TryLoadData caught an exception: {0}", e);
                }
            }

            if (didLoad)
            {
                yield break;
            }

            retryNumber++;
            // Up to four attempts in total (the first plus three retries), after which the app
            // quits.
            if (retryNumber > 3)
            {
                Debug.LogError("Failed to load data after max retry count. Terminating process.");
                Application.Quit();
                yield break;
            }

            Debug.LogWarningFormat("Failed to load data, retrying.");
            // Retries run nested inside this coroutine, with no delay between attempts.
            yield return TryLoadData(fileName, version, timeout, retryNumber);
        }

        /// <summary>
        /// Reads a downloaded data zip and returns the file name and contents in a dictionary
        /// </summary>
        /// <param name="fileName">Path and filename of the zip</param>
        /// <returns></returns>
        static Dictionary<string, string> ReadDataZip(string fileName)
        {
            var rawJsonMap = new Dictionary<string, string>();

            // Unpack the json data into a dictionary for access
            var jsonData = ZipFile.Read(fileName);
            foreach (ZipEntry e in jsonData.Entries)
            {
                if (e.IsDirectory)
                {
                    continue;
                }

                // Load the raw json
                var memStream = new MemoryStream();
                e.Extract(memStream);
                memStream.Flush();
                memStream.Position = 0;
                // Rewinding to the start is required, or the reader sees an empty stream after
                // extraction.
                var rawJson = new StreamReader(memStream).ReadToEnd();

                // Add the raw json into the return dictionary, under its filename (without the extension)
                var extensionIndex = e.FileName.LastIndexOf(".", StringComparison.Ordinal);
                // An entry without a dot gives an index of -1, which makes Substring throw, and a
                // duplicate key makes Add throw.
                rawJsonMap.Add(e.FileName.Substring(0, extensionIndex), rawJson);
            }

            return rawJsonMap;
        }

        public static IPromise LoadVersion(string version, float timeout = 10f)
        {
            return new Promise(
                (resolve, reject) =>
                {
                    // The coroutine runs on a shared helper object, so its lifetime depends on
                    // that object rather than on the caller.
                    JBMonoHelper.HelperGameObject.StartCoroutine(EnsureGameResourcesVersion(version, timeout, resolve, reject));
                });
        }

        public static Ability InstansiateAbility(AbilityType abilityType)
        {
            return AbilityDeserializer.InstansiateResource(abilityType);
        }

        public static Unit InstansiateUnit(UnitType unitType)
        {
            return UnitDeserializer.InstansiateResource(unitType);
        }

        public static Spawnable InstansiateSpawnable(SpawnableType spawnableType)
        {
            return SpawnableDeserializer.InstansiateResource(spawnableType);
        }
    }
}
