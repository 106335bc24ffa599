/*
 * Flight request that spawns ParticlesAmount copies of a prefab, one every
 * DelayBetweenInstantiation seconds.
 */
using UnityEngine;

namespace Cobra.Script.UI.Animation
{
    public class PrefabTrajectoryAnimationRequest : BaseTrajectoryAnimationRequest
    {
        public int ParticlesAmount { get; set; }
        public GameObject PrefabToInstantiate { get; set; }
        public float DelayBetweenInstantiation { get; set; }
    }
}
