// Stand-in for the engine's scene management, written from this project's callers. No scene files exist:
// the host registers, per build index, a loader that builds what the scene holds
// (SceneManager.RegisterSceneLoader). A load asked for finishes in the next frame, after its Start calls
// (PlayerLoop.RunFrame): game objects made by the loader join that scene, and their Awake/OnEnable run once
// the loader has built them all. A single-mode load destroys the objects of every other loaded scene except
// those kept with DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes are kept as handles in a list and built by calling the action the host registered for
    /// the build index with RegisterSceneLoader, a method Unity's SceneManager does not have. Loads
    /// and unloads are both queued and carried out only in FinishPendingLoads at the next frame's
    /// start. While a loader runs, TargetHandle points newly made objects at the scene being built
    /// and then goes back to the active scene.
    /// </summary>
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal readonly int Handle;
        private readonly int? _buildIndex;

        internal Scene(int handle, int? buildIndex = null)
        {
            Handle = handle;
            _buildIndex = buildIndex;
        }

        private SceneManager.SceneData Data => SceneManager.Data(Handle);

        public int buildIndex => Data?.BuildIndex ?? _buildIndex ?? -1;
        public string name => Data?.Name ?? SceneManager.NameOf(buildIndex);
        public bool isLoaded => Data != null && Data.Loaded;

        public GameObject[] GetRootGameObjects()
        {
            int handle = Handle;
            return GameObject.Roots().Where(g => g.SceneHandle == handle).ToArray();
        }

        public override bool Equals(object other) => other is Scene s && s.Handle == Handle;
        public override int GetHashCode() => Handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            internal int Handle;
            internal int BuildIndex;
            internal string Name;
            internal bool Loaded;
        }

        private sealed class Loader
        {
            internal string Name;
            internal Action Build;
        }

        private sealed class Pending
        {
            internal int BuildIndex;
            internal LoadSceneMode Mode;
            internal SceneData Unload;
            internal AsyncOperation Operation;
        }

        internal const int DontDestroyOnLoadHandle = -1;
        private static readonly Dictionary<int, Loader> Loaders = new Dictionary<int, Loader>();
        private static readonly List<SceneData> Loaded = new List<SceneData>();
        private static readonly List<Pending> Queue = new List<Pending>();
        private static readonly SceneData DontDestroy = new SceneData { Handle = DontDestroyOnLoadHandle, BuildIndex = -1, Name = "DontDestroyOnLoad", Loaded = true };
        private static int _nextHandle = 1;
        private static SceneData _active = NewScene(-1, "Untitled");

        /// <summary>The scene new game objects join: the active one, or the one a loader is building.</summary>
        internal static int TargetHandle { get; private set; } = _active.Handle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>For the host: what the scene at this build index holds is what <paramref name="build"/> creates.</summary>
        public static void RegisterSceneLoader(int buildIndex, string name, Action build)
        {
            Loaders[buildIndex] = new Loader { Name = name, Build = build };
        }

        internal static string NameOf(int buildIndex) => Loaders.TryGetValue(buildIndex, out Loader l) ? l.Name : null;

        internal static SceneData Data(int handle)
        {
            return handle == DontDestroyOnLoadHandle ? DontDestroy : Loaded.FirstOrDefault(s => s.Handle == handle);
        }

        private static SceneData NewScene(int buildIndex, string name)
        {
            var data = new SceneData { Handle = _nextHandle++, BuildIndex = buildIndex, Name = name, Loaded = true };
            Loaded.Add(data);
            return data;
        }

        public static int sceneCount => Loaded.Count;

        public static Scene GetActiveScene() => new Scene(_active.Handle);

        public static Scene GetSceneAt(int index) => new Scene(Loaded[index].Handle);

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            SceneData data = Loaded.FirstOrDefault(s => s.BuildIndex == buildIndex);
            return data != null ? new Scene(data.Handle) : new Scene(0, buildIndex);
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = Data(scene.Handle);
            if (data == null || data == DontDestroy) return false;
            if (data != _active) ChangeActive(data);
            return true;
        }

        private static void ChangeActive(SceneData data)
        {
            Scene previous = new Scene(_active.Handle);
            _active = data;
            TargetHandle = data.Handle;
            activeSceneChanged?.Invoke(previous, new Scene(data.Handle));
        }

        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex, mode);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Loaders.ContainsKey(sceneBuildIndex))
            {
                Debug.LogError($"Scene with build index {sceneBuildIndex} has no loader registered by the host.");
                return null;
            }
            var pending = new Pending { BuildIndex = sceneBuildIndex, Mode = mode, Operation = new AsyncOperation() };
            Queue.Add(pending);
            return pending.Operation;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = Data(scene.Handle);
            if (data == null || data == DontDestroy || Loaded.Count < 2) return null;
            var pending = new Pending { Unload = data, Operation = new AsyncOperation() };
            Queue.Add(pending);
            return pending.Operation;
        }

        /// <summary>Called by PlayerLoop.RunFrame at the start of each frame.</summary>
        internal static void FinishPendingLoads()
        {
            foreach (Pending p in Queue.ToArray())
            {
                // A queued operation whose allowSceneActivation is false does nothing here until
                // it is set, whereas Unity loads the scene up to a progress of 0.9 and holds back
                // only its activation.
                if (!p.Operation.allowSceneActivation) continue;
                Queue.Remove(p);
                if (p.Unload != null) Unload(p.Unload);
                else Load(p.BuildIndex, p.Mode);
                p.Operation.Complete();
            }
        }

        private static void Unload(SceneData data)
        {
            if (!Loaded.Contains(data)) return;
            // Objects made while the scene goes (a leaving object asking a singleton back) join the scene that stays active.
            if (data == _active && Loaded.Count > 1) ChangeActive(Loaded.First(s => s != data));
            foreach (GameObject root in new Scene(data.Handle).GetRootGameObjects()) root.DestroyNow();
            data.Loaded = false;
            Loaded.Remove(data);
        }

        private static void CollectActive(GameObject go, List<GameObject> found)
        {
            found.Add(go);
            foreach (Transform child in go.transform.Children)
                if (child.gameObject.activeSelf) CollectActive(child.gameObject, found);
        }

        private static void Load(int buildIndex, LoadSceneMode mode)
        {
            Loader loader = Loaders[buildIndex];
            SceneData data = NewScene(buildIndex, loader.Name);
            SceneData previous = _active;
            if (mode == LoadSceneMode.Single)
            {
                _active = data;
                TargetHandle = data.Handle;
                foreach (SceneData other in Loaded.Where(s => s != data).ToArray()) Unload(other);
            }

            bool wasBuilding = Cloner.Building;
            Cloner.Building = true;
            TargetHandle = data.Handle;
            try
            {
                loader.Build();
            }
            finally
            {
                Cloner.Building = wasBuilding;
                TargetHandle = _active.Handle;
            }
            // Every object active when the scene loads wakes, even one an earlier Awake has hidden (its OnEnable
            // then waits until it is shown again).
            var activeAtLoad = new List<GameObject>();
            foreach (GameObject root in new Scene(data.Handle).GetRootGameObjects())
                if (root.activeInHierarchy) CollectActive(root, activeAtLoad);
            foreach (GameObject go in activeAtLoad)
                foreach (Component c in go.GetComponents<Component>())
                    if (go.activeInHierarchy || c is MonoBehaviour) c.OnActivated();
            if (mode == LoadSceneMode.Single)
            {
                _active = previous;
                ChangeActive(data);
            }
            sceneLoaded?.Invoke(new Scene(data.Handle), mode);
        }
    }
}
