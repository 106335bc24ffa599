// The level-design tool's scene (LevelDesign/SegmentSpawner), which a level designer opens and plays on its own:
// the game scene's parts that a server and a spawned segment use (GameScene.cs), no match, and a canvas with the
// segments' dropdown and the Host button. `--segment-spawner` on the host's command line loads it.
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using LevelDesign;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static partial class HostScenes
    {
        /// <summary>The tool's scene: out of the game's build order, after its last scene (SRDebugger, 6).</summary>
        public const int SegmentSpawnerScene = 7;

        static partial void RegisterSegmentSpawnerScene()
        {
            SceneManager.RegisterSceneLoader(SegmentSpawnerScene, "SegmentSpawner", GameScene.BuildSegmentSpawner);
        }
    }

    internal static partial class GameScene
    {
        /// <summary>
        /// The network manager, the segment's managers (its blocks, buildings and spawn points), the match's UI that
        /// holds the buildings' health bars (with the monster spawns and shared elements it looks up), and the tool.
        /// </summary>
        internal static void BuildSegmentSpawner()
        {
            BuildNetworkManager();
            Object("Managers", typeof(NetworkIdentity), typeof(MonsterSpawnManager), typeof(ScorchedEarthManager), typeof(NetworkedSegmentManager),
                typeof(BuildingManager), typeof(SegmentUnitSpawnManager));
            BuildUi();
            GameObject canvas = ClientUi.Canvas("SegmentSpawner");
            canvas.AddComponent<NetworkIdentity>();
            var spawner = canvas.AddComponent<SegmentSpawner>();
            Set(spawner, "_dropdown", ClientUi.Node(canvas, "Segments", typeof(Image), typeof(Dropdown)).GetComponent<Dropdown>());
            ClientUi.Button(canvas, "Host", "Host", spawner, nameof(SegmentSpawner.StartServer));
            canvas.AddComponent<SpawnedSegmentLog>();
            LoadSharedElements(HostScenes.SegmentSpawnerScene);
        }
    }

    /// <summary>What the engine's scene view shows the level designer: the spawned segment's blocks (its cells' holders), logged.</summary>
    public class SpawnedSegmentLog : MonoBehaviour
    {
        private void OnEnable() => NetworkedSegmentManager.PostSegmentSpawnServer += Log;

        private void OnDisable() => NetworkedSegmentManager.PostSegmentSpawnServer -= Log;

        private static void Log()
        {
            IEnumerable<string> blocks = FindObjectsOfType<Cell>().Select(cell => cell.transform.parent.name).Distinct();
            Debug.Log("Segment " + SegmentManager.CurrentSegmentName + " spawned, blocks: " + string.Join(", ", blocks));
        }
    }
}
