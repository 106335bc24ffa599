/*
 * An artillery ability that plays a lift animation, applies a zero speed aura, and spawns its
 * projectile only after the animator's lift state exits. Start subscribes to an
 * OnExitStateMachineBehaviour on the owner's animator. That callback sets a flag, which the throw
 * coroutine polls every frame before calling the base spawn. One second after the throw, the speed
 * aura is removed.
 */
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Data;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class PavementTossAbility : ActivatedTapArtilleryProjectileWeapon
    {
        /// <summary>
        /// Reset on pre-activation and set by the animator exit callback; it gates the throw
        /// coroutine.
        /// </summary>
        private bool _shouldThrow;

        protected override void Start()
        {
            base.Start();

            if (OwningBaseUnit == null || OwningBaseUnit.ModelAnimator == null)
            {
                Debug.LogError("Null owning base unit or model animator on pavement toss ability");
                // Without this subscription the flag is never set, and ThrowPavement keeps
                // waiting.
                return;
            }

            var liftOnStateExit = OwningBaseUnit.ModelAnimator.GetBehaviour<OnExitStateMachineBehaviour>();
            if (liftOnStateExit == null)
            {
                Debug.LogError("Could not locate animator OnExit state machine behaviour on pavement toss ability");
                return;
            }

            liftOnStateExit.OnStateExitAction += OnPavementTossPreReleaseExit;
        }

        protected override void PreActivationAnimation()
        {
            base.PreActivationAnimation();
            // Returns before the speed aura and the lift trigger when the ability is not listening
            // for a tap.
            if (!IsListeningToTap)
            {
                return;
            }

            // Adds a speed aura with value 0; ThrowPavement removes it with the same arguments
            // after the throw.
            OwningBaseUnit.TemporalStatModifiers.AddAuraEffect(TemporalStatModifierType.Speed, 0f);

            _shouldThrow = false;
            OwningBaseUnit.ModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.PavementLift]);
        }

        protected override void PostActivationAnimation()
        {
            base.PostActivationAnimation();
            OwningBaseUnit.ModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.PavementToss]);
        }

        private void OnPavementTossPreReleaseExit(string eventName)
        {
            _shouldThrow = true;
        }

        protected override void InstansiateProjectile(NetworkConnection ownerNetworkConnection)
        {
            StartCoroutine(ThrowPavement(ownerNetworkConnection));
        }

        private System.Collections.IEnumerator ThrowPavement(NetworkConnection ownerNetworkConnection)
        {
            // Polls once per frame until the animator exit callback fires.
            while (!_shouldThrow)
            {
                yield return null;
            }

            base.InstansiateProjectile(ownerNetworkConnection);

            yield return new WaitForSeconds(1f);

            OwningBaseUnit.TemporalStatModifiers.RemoveAuraEffect(TemporalStatModifierType.Speed, 0f);
        }
    }
}
