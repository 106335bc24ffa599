using UnityEngine;

namespace Assets.Scripts.FX
{
    /// <summary>
    /// The cocoon a monster's infestation wraps a human in; its animation plays over the time the
    /// transformation takes.
    /// </summary>
    public class CocoonController : BaseEffect
    {
        /// <summary>
        /// The cocoon's animation is one second long, so it plays at one over the duration.
        /// </summary>
        public float TransformationDuration
        {
            set
            {
                Animator animator = GetComponentInChildren<Animator>();
                if (animator != null && value > 0f)
                {
                    animator.speed = 1f / value;
                }
            }
        }
    }
}
