/*
 * Writes remotely loaded JSON into the prefabs held by a ResourceManager, with one JSON text per
 * value of the enum TType. LoadRawData picks from a name-keyed dictionary each entry whose key is
 * the prefix followed by an enum name, then applies them all at once if the shared configuration
 * enables remote loading. Applying walks a JSON tree that mirrors the GameObject hierarchy: a
 * node's gameObjectId must equal the object's name, its components are populated by type name, and
 * its children are looked up by name under the transform. InstansiateResource then clones the
 * already changed prefab.
 */
using Assets.Scripts.Interfaces;
using Assets.Scripts.Utils;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Serialization
{
    public class GameObjectDeserializer<TType, TConcrete> where TConcrete : MonoBehaviour, IResource<TType>
    {
        // Fields
        readonly ResourceManager<TType, TConcrete> _resourceManager;
        readonly string _dataPrefix;
        /// <summary>
        /// Cleared at the start of each LoadRawData call, so it holds only the most recent data
        /// set.
        /// </summary>
        readonly Dictionary<TType, string> _typeJsons = new Dictionary<TType, string>();


        // Constructors
        public GameObjectDeserializer(ResourceManager<TType, TConcrete> resourceManager, string dataPrefix)
        {
            _resourceManager = resourceManager;
            _dataPrefix = dataPrefix;
        }


        // Methods
        public void LoadRawData(Dictionary<string, string> rawJsonData)
        {
            _typeJsons.Clear();

            var enumType = typeof(TType);
            var enumNames = Enum.GetNames(enumType);

            foreach (var enumName in enumNames)
            {
                string abilityJson;
                // The prefix and name are joined with no separator, e.g. prefix "Units" and enum
                // name "Foo" give the key "UnitsFoo".
                var key = _dataPrefix + enumName;

                // Enum values with no matching key are skipped, and their prefabs keep their
                // current values.
                if (!rawJsonData.TryGetValue(key, out abilityJson))
                {
                    continue;
                }

                _typeJsons.Add((TType)Enum.Parse(enumType, enumName), abilityJson);
            }

            ApplyAllLoadedData();
        }

        void ApplyAllLoadedData()
        {
            ConfigurationManager configurationManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);

            var sharedConfiguration = configurationManager.GetConfiguration<Configurations.SharedConfiguration>();
            // With remote loading off, the JSON stays stored in _typeJsons but is never applied to
            // a prefab.
            if (!sharedConfiguration.LoadAssetsRemotely)
            {
                return;
            }

            foreach (var result in _typeJsons)
            {
                if (string.IsNullOrEmpty(result.Value))
                {
                    continue;
                }

                var bowResource = _resourceManager.GetPrefab(result.Key);
                // Changes go onto the prefab returned by GetPrefab, not onto instances, so later
                // InstansiateResource calls copy them.
                ApplyAbilityJson(bowResource.gameObject, result.Value);
            }
        }

        public TConcrete InstansiateResource(TType type)
        {
            var prefab = _resourceManager.GetPrefab(type);
            TConcrete ability = UnityEngine.Object.Instantiate(prefab);

            return ability;
        }

        static void ApplyAbilityJson(GameObject abilityGameObject, string jsonToApply)
        {
            // The cast needs the top-level JSON to be an object or array; a bare value such as a
            // number gives a JValue, and the cast throws InvalidCastException.
            var jsonObjects = (JContainer)JsonConvert.DeserializeObject(jsonToApply);
            Populate(abilityGameObject, jsonObjects);
        }

        static void Populate(GameObject abilityGameObject, JContainer container)
        {
            var name = abilityGameObject.name;
            var identifier = container["gameObjectId"].Value<string>();

            // A name mismatch at this level skips this node and all its children without logging.
            if (name != identifier)
            {
                return;
            }

            var comps = container["components"] as JArray;

            if (comps != null)
            {
                foreach (JContainer comp in comps)
                {
                    // Each components entry is an object whose first property is named after the
                    // component type and holds the fields to set, e.g. {"Rigidbody": {"mass": 2}}.
                    var property = (JProperty)comp.First;

                    var compName = property.Name;
                    // The string overload looks up by type name and returns the first component of
                    // that type on the object.
                    var component = abilityGameObject.GetComponent(compName);

                    if (component == null)
                    {
                        Debug.LogErrorFormat("Failed to find component {0} in {1}!", compName, abilityGameObject);
                        continue;
                    }

                    // PopulateObject sets only the members present in the JSON, so other fields
                    // keep their prefab values.
                    JsonConvert.PopulateObject(property.Value.ToString(), component);
                }
            }

            var children = container["children"];
            if (children == null)
            {
                return;
            }

            foreach (JContainer child in children)
            {
                var childIdentifier = child["gameObjectId"].Value<string>();
                // The id is used as a name (or slash path) under this transform, and the recursive
                // call then checks it again against the found object's name.
                var childTransform = abilityGameObject.transform.Find(childIdentifier);
                if (childTransform == null)
                {
                    Debug.LogWarningFormat("Failed to find child gameobject {0} in {1}!", childIdentifier, abilityGameObject.name);
                    continue;
                }

                Populate(childTransform.gameObject, child);
            }
        }

        string GetResourceJson(TType type)
        {
            string result;
            // Returns null when no JSON was loaded for the type.
            return _typeJsons.TryGetValue(type, out result) ? result : null;
        }
    }
}
