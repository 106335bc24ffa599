/*
 * Points collision plane slot 0 of each listed particle system at a given ground transform, so
 * those particles collide with that ground.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.AbilityModels
{
    public class HumanInfestationModel : BaseWeaponModel
    {
        // ---------------------- Components

        [SerializeField]
        private ParticleSystem[] _particleSystemsRecieveGroundClipping;

        public void SetGroundClippingPlanne(Transform groundClippingPlane)
        {
            foreach (ParticleSystem particleSystem in _particleSystemsRecieveGroundClipping)
            {
                particleSystem.collision.SetPlane(0, groundClippingPlane);
            }
        }
    }
}
