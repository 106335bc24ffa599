/*
 * Shared variable that holds a MaskMultiplayer array. The implicit conversion stores the array
 * reference itself in a new shared variable.
 */
using BehaviorDesigner.Runtime;

namespace AI.Behaviors
{
    public class SharedMaskMultiplayerArray : SharedVariable<MaskMultiplayer[]>
    {
        public static implicit operator SharedMaskMultiplayerArray(MaskMultiplayer[] value)
        {
            var sharedMask = new SharedMaskMultiplayerArray();
            sharedMask.mValue = value;
            return sharedMask;
        }
    }
}
