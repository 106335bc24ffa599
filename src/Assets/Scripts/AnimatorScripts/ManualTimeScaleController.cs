using UnityEngine;

namespace Assets.Scripts.AnimatorScripts
{
    /// <summary>
    /// Controls animator's timescale
    /// </summary>
    public class ManualTimeScaleController : MonoBehaviour
    {
        /// <summary>
        /// Multiplier for the animator's speed; 1 means normal speed.
        /// </summary>
        public float ManualTimeScale = 1.0f;
    }
}
