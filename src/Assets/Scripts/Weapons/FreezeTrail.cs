/*
 * Server-side slowing area left behind by the freeze trail weapon: the weapon calls Init with the
 * slow strength and duration, and each Activate call from the base activator adds a timed speed
 * modifier to the touching unit and asks clients to play a slow-area effect at the trail's
 * position.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using UnityEngine.Networking;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    /// <summary>
    /// This class represent a trail that applies a slow effect on units touching it. a.k.a the ice trail
    /// </summary>
    public class FreezeTrail : BaseActivator
    {
        #region Private member data

        /// <summary>
        /// Both values stay at 0 until Init runs on the server.
        /// </summary>
        private float _speedReductionAmount;
        private float _speedReductionTime;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the trail values needed for it's function.
        /// </summary>
        /// <param name="speedReductionAmount"></param>
        /// <param name="speedReductionTime"></param>
        [Server]
        public void Init(float speedReductionAmount,float speedReductionTime)
        {
            // Each server-only method here returns early with a warning when no server is active,
            // so a client call changes nothing.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.FreezeTrail::Init(System.Single,System.Single)' called on client");
                return;
            }
            _speedReductionTime = speedReductionTime;
            _speedReductionAmount = speedReductionAmount;
        }

        #endregion

        #region Private Methods

        [Server]
        protected override void Activate(Collider other)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.FreezeTrail::Activate(UnityEngine.Collider)' called on client");
                return;
            }
            // The client effect plays even when the collider has no unit, since ApplySlowEffect
            // just returns in that case; the effect's duration matches the slow's duration.
            ApplySlowEffect(other); 
            
            if(EffectManager.Instance != null)
            {
                EffectManager.Instance.PlayEffectOnClients(EffectType.SlowArea, transform.position, 1f, _speedReductionTime);
            }
        }

        [Server]
        private void ApplySlowEffect(Collider other)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.FreezeTrail::ApplySlowEffect(UnityEngine.Collider)' called on client");
                return;
            }
            BaseUnit baseUnit = other.GetComponent<BaseUnit>();
            // Colliders without a BaseUnit component on the same object are ignored.
            if (baseUnit == null) return;


            baseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, _speedReductionTime, _speedReductionAmount);
        }
        #endregion
    }
}
