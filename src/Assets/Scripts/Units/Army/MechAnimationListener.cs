/*
 * Component holding an inspector-set step-sound pitch range and a public step callback that takes
 * a step index.
 */
using UnityEngine;

namespace Assets.Scripts.Units.Army
{
    public class MechAnimationListener : MonoBehaviour 
    {
        [SerializeField] 
        private float _stepSoundPitchRandomRange = 0.2f;

        public void StepAnimation(int step)
        {
            
        }
    }
}
