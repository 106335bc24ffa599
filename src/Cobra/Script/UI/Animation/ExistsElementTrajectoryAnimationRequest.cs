/*
 * Flight request for a transform that already exists in the scene.
 */
using UnityEngine;

namespace Cobra.Script.UI.Animation
{
    public class ExistsElementTrajectoryAnimationRequest : BaseTrajectoryAnimationRequest
    {
        public Transform ElementToAnimate { get; set; }
    }
}
