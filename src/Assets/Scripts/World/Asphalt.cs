/*
 * Stretches and textures an asphalt strip to fit the most recently spawned segment. Start
 * subscribes to the segment manager's server and client post-spawn events, and OnDestroy
 * unsubscribes. Each handler loads a texture named after the segment, falling back to a default
 * one. SetupAsphalt then applies that texture and places and scales the transform from segment
 * manager values.
 */
namespace Assets.Scripts.World
{
    using Assets.Scripts.Managers;
    using Assets.Scripts.Networking;
    using UnityEngine;

    [RequireComponent(typeof(MeshRenderer))]
    public class Asphalt : MonoBehaviour
    {
        private const string DEFAULT_ASPHALT_TEXTURE_NAME = "Default_Asphalt";
        private const string ASPHALT_MAP_TEXTURE_PATH = "UI/Textures/Asphalt/{0}";

        private MeshRenderer _meshRenderer;
        private void Awake()
        {
            _meshRenderer = GetComponent<MeshRenderer>();
        }

        private void Start()
        {
            NetworkedSegmentManager.PostSegmentSpawnClient += OnPostSegmentSpawnClient;
            NetworkedSegmentManager.PostSegmentSpawnServer += OnPostSegmentSpawnServer;
        }

        private void OnDestroy()
        {
            NetworkedSegmentManager.PostSegmentSpawnClient -= OnPostSegmentSpawnClient;
            NetworkedSegmentManager.PostSegmentSpawnServer -= OnPostSegmentSpawnServer;
        }

        private void OnPostSegmentSpawnServer()
        {
            // Returns unless this instance is also a client, so non-client instances leave the
            // asphalt unchanged.
            if (!WelrenexNetworkManager.IsClient) return;
            SetupAsphalt(GetAsphaltTexture(SegmentManager.CurrentSegmentName));
        }

        private void OnPostSegmentSpawnClient(string segmentname, Vector3 center, Vector3 extents)
        {
            SetupAsphalt(GetAsphaltTexture(segmentname));
        }

        private Texture GetAsphaltTexture(string mapName)
        {
            string path = string.Format(ASPHALT_MAP_TEXTURE_PATH, mapName);

            // For a segment named "Forest" this loads "UI/Textures/Asphalt/Forest" from Resources.
            Texture tex = Resources.Load<Texture>(path);

            if (tex == null)
            {
                Debug.LogWarningFormat("Tried to load Asphalt map for {0} but it doesn't exist", mapName);

                // The default texture may also be missing, in which case null is returned and
                // applied.
                path = string.Format(ASPHALT_MAP_TEXTURE_PATH, DEFAULT_ASPHALT_TEXTURE_NAME);
                tex = Resources.Load<Texture>(path);
            }

            return tex;
        }

        private void SetupAsphalt(Texture texture)
        {
            // Reading material gives this renderer its own material instance, so other renderers
            // keep their texture.
            _meshRenderer.material.SetTexture("_Color_Map", texture);

            transform.position = new Vector3(SegmentManager.GetLastSegmentMiddlePosition(), 0, 0);
            // X spans the segment length, centred on its middle; Y follows segment depth.
            transform.localScale = new Vector3(SegmentManager.GetLastSegmentLength(), SegmentManager.GetSegmentDepth(), 1);
        }
    }
}
