using System.Collections.Generic;
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// The prefabs of one kind under a resources folder, found by their type.
    /// </summary>
    public class ResourceManager<TType, TConcrete> where TConcrete : Component, IResource<TType>
    {
        private readonly string _resourcesFolder;
        private Dictionary<TType, TConcrete> _prefabs;

        public ResourceManager(string resourcesFolder)
        {
            _resourcesFolder = resourcesFolder;
        }

        /// <summary>
        /// The prefab of the given type, or null (with an error) when the folder holds none; the folder is read on
        /// the first lookup.
        /// </summary>
        public TConcrete GetPrefab(TType type)
        {
            if (_prefabs == null)
            {
                _prefabs = new Dictionary<TType, TConcrete>();
                foreach (var prefab in Resources.LoadAll<TConcrete>(_resourcesFolder))
                {
                    _prefabs[prefab.Type] = prefab;
                }
            }

            TConcrete result;
            if (!_prefabs.TryGetValue(type, out result))
            {
                Debug.LogErrorFormat("No {0} of type {1} in resources folder {2}", typeof(TConcrete).Name, type, _resourcesFolder);
            }
            return result;
        }

        /// <summary>
        /// A new instance of the prefab of the given type, or null when there is no such prefab.
        /// </summary>
        public TConcrete Instantiate(TType type)
        {
            var prefab = GetPrefab(type);
            return prefab == null ? null : Object.Instantiate(prefab);
        }
    }
}
