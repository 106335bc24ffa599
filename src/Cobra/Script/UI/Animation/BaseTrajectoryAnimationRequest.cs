/*
 * Start and end positions of a flight, and whether the flown object is destroyed on arrival.
 */
using UnityEngine;

namespace Cobra.Script.UI.Animation
{
    public abstract class BaseTrajectoryAnimationRequest
    {
        public Vector3 FromPosition { get; set; }
        public Vector3 ToPosition { get; set; }
        public bool DestroyWhenTargetReached { get; set; }
    }
}
