// Stand-in for the engine's Resources, written from this project's callers: there is no asset folder, so
// Load and LoadAll answer from a registry the host fills (Resources.Register). A game object registered
// becomes a prefab (out of every scene, no messages, found by no search; Instantiate makes live copies),
// and it answers a Load of one of its component types with that component, as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        /// <summary>For the host: makes <paramref name="asset"/> loadable under <paramref name="path"/> (no extension, '/' between folders).</summary>
        public static void Register(string path, Object asset)
        {
            (asset as GameObject ?? (asset as Component)?.gameObject)?.transform.root.gameObject.MakeAsset();
            Assets[path] = asset;
        }

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type) => Assets.TryGetValue(path, out Object asset) ? As(asset, type) : null;

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = path.TrimEnd('/') + "/";
            return Assets.Where(a => a.Key.StartsWith(folder) || a.Key == path).Select(a => As(a.Value, typeof(T))).OfType<T>().ToArray();
        }

        private static Object As(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset)) return asset;
            return asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var done = new AsyncOperation();
            done.Complete();
            return done;
        }
    }

    /// <summary>Text content loaded as an asset.</summary>
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}
