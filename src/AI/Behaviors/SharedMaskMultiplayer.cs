/*
 * Behavior-tree shared variable that holds a MaskMultiplayer. Its implicit conversion lets a plain
 * value be assigned wherever the shared variable is expected.
 */
using System;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace AI.Behaviors
{
    [Serializable]
    public class SharedMaskMultiplayer : SharedVariable<MaskMultiplayer>
    {
        public static implicit operator SharedMaskMultiplayer(MaskMultiplayer value)
        {
            var sharedMask = new SharedMaskMultiplayer();
            sharedMask.mValue = value;
            return sharedMask;
        }
    }
}
