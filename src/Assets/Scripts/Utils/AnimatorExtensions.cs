/*
 * Wraps the animator's trigger, bool and float setters so that a call on an animator that is not
 * ready does nothing. The trigger and bool setters each have a hash overload and a name overload.
 * The name overload turns the name into a hash through AnimatorConsts.AnimatorParameterHashes and
 * forwards it. TrySetFloat takes only a name.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Setting an animator's parameters only when there is an animator ready to take them: a missing, disabled
    /// or inactive animator is left alone.
    /// </summary>
    public static class AnimatorExtensions
    {
        private static bool IsReady(Animator animator)
        {
            // A Unity object's == also treats a destroyed animator as null.
            return animator != null && animator.isInitialized;
        }

        private static int Hash(AnimatorConsts.AnimatorParameterName parameterName)
        {
            return AnimatorConsts.AnimatorParameterHashes[parameterName];
        }

        public static void TrySetTrigger(this Animator animator, int parameterHash)
        {
            if (IsReady(animator))
            {
                animator.SetTrigger(parameterHash);
            }
        }

        public static void TrySetTrigger(this Animator animator, AnimatorConsts.AnimatorParameterName parameterName)
        {
            // The name is looked up before the readiness check, so the lookup runs even for a null
            // animator. TrySetFloat looks the name up only once the animator is ready.
            animator.TrySetTrigger(Hash(parameterName));
        }

        public static void TryResetTrigger(this Animator animator, int parameterHash)
        {
            if (IsReady(animator))
            {
                animator.ResetTrigger(parameterHash);
            }
        }

        public static void TryResetTrigger(this Animator animator, AnimatorConsts.AnimatorParameterName parameterName)
        {
            animator.TryResetTrigger(Hash(parameterName));
        }

        public static void TrySetBool(this Animator animator, int parameterHash, bool value)
        {
            if (IsReady(animator))
            {
                animator.SetBool(parameterHash, value);
            }
        }

        public static void TrySetBool(this Animator animator, AnimatorConsts.AnimatorParameterName parameterName, bool value)
        {
            animator.TrySetBool(Hash(parameterName), value);
        }

        public static void TrySetFloat(this Animator animator, AnimatorConsts.AnimatorParameterName parameterName, float value)
        {
            if (IsReady(animator))
            {
                animator.SetFloat(Hash(parameterName), value);
            }
        }
    }
}
