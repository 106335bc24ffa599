using Assets.Scripts.LevelDesign;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Linq;

namespace LevelDesign
{
    /// <summary>
    /// This class is responsible for providing an editor utility, akin to a main menu,
    /// for hosting a server and spawning a given segment into the world.
    /// </summary>

    public class SegmentSpawner : NetworkBehaviour
    {
        #region SerializeFields

        [Tooltip("A UI dropdown containing all of the available segments")]
        [SerializeField] private Dropdown _dropdown;

        #endregion

        #region PrivateFields

        private const float TIME_TO_WAIT_BEFORE_SPAWNING_SEGMENT = 0.5f;

        #endregion

        #region UnityFunctions

        /// <summary>
        /// The dropdown's option text is the segment asset's name, and SpawnSegment passes that
        /// name back.
        /// </summary>
        private void Awake()
        {
            //fetch all segment assets in the Segments resources folder
            var segmentList = Resources.LoadAll<SegmentData>("Segments")
                .Select(x => x.name).ToList();
            
            _dropdown.ClearOptions();
            _dropdown.AddOptions(segmentList);
        }
        
        #endregion

        #region PublicFunctions

        /// <summary>
        /// This function is called upon the "Host" button being clicked. It causes a server to be started,
        /// and upon the server being started, a segment will be loaded.
        /// </summary>
        public void StartServer()
        {
            WelrenexNetworkManager.Instance.SimpleServer(true);
        }

        #endregion
        
        #region UNetClientFunctions

        public override void OnStartServer()
        {
            base.OnStartServer();
            // Waits half a second after the server starts before spawning.
            PromiseUtils.WaitFor(TIME_TO_WAIT_BEFORE_SPAWNING_SEGMENT).Done(SpawnSegment);
        }

        private void SpawnSegment()
        {
            // Adds ClientOnly authority before the spawn, so client-only content is spawned on
            // this host too.
            SegmentManager.AddSpawnAuthority(SpawnAuthorityType.ClientOnly);
            NetworkedSegmentManager.Instance.SpawnSegmentServerPromise(_dropdown.options[_dropdown.value].text);
        }

        #endregion
    }
}
