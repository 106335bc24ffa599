/*
 * Runs the tutorial step that teaches the secondary ability and finishes when the first monster
 * dies. On entry it recalculates the main ability's damage with a 0 override, sets the secondary
 * ability's cooldown to 3 seconds, enables the secondary button and points at it. If either
 * ability is missing, the error is logged and the promise resolves Fail, but setup keeps going.
 * Static tap-listening events from ActivatedTapArtilleryProjectileWeapon move the hand pointer
 * between the monster and the secondary button. The monster's Died event resolves Success.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using RSG;
using UnityEngine;
using Object = System.Object;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    public class GamePhaseIntroduceSecondaryAbilityAndKillMonsterStep : TutorialStepBehaviour
    {
        /// <summary>
        /// Passed to the main ability's RecalculateDamage once on entry; none of this step's exit
        /// handlers reset it.
        /// </summary>
        private const float MAIN_ABILITY_OVERRIDE_DAMAGE_AMOUNT = 0f;
        /// <summary>
        /// Written directly to the secondary ability's Cooldown.CooldownTime on entry, and also
        /// left in place when the step exits.
        /// </summary>
        private const float SECONDARY_ABILITY_OVERRIDE_COOLDOWN_TIME = 3f;
        
        /// <summary>
        /// Stored so the tap-start handler can attach the follow pointer to this monster's
        /// transform.
        /// </summary>
        private BaseUnit _targetDummy;

        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();
            
            int mainAbilityIndex = AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.IsArmy);
            int secondaryAbilityIndex = AbilityUtil.GetSecondaryAbilityIndex(PlayerControllerClient.Me.Unit.IsArmy);

            // The as cast gives null when the main ability is not a BaseDamageAbility, which leads
            // to the Fail branch.
            var mainAbility = PlayerControllerClient.Me.Unit.GetAbilityByIndex(mainAbilityIndex) as BaseDamageAbility;
            if (mainAbility != null)
            {
                mainAbility.DynamicDamageAmount.RecalculateDamage(MAIN_ABILITY_OVERRIDE_DAMAGE_AMOUNT);
            }
            else
            {
                // Shouldn't get to here, but if we do, we don't want the test to halt
                UnityEngine.Debug.LogError("Unable to get player's main ability");
                // There is no return after this resolve, so the buttons, pointer and listeners
                // below are still set up.
                promise.Resolve(StepResult.Fail);
            }

            BaseAbility secondaryAbility = PlayerControllerClient.Me.Unit.GetAbilityByIndex(secondaryAbilityIndex);
            if(secondaryAbility != null)
            {
                secondaryAbility.Cooldown.CooldownTime = SECONDARY_ABILITY_OVERRIDE_COOLDOWN_TIME;
            }
            else
            {
                // Shouldn't get to here, but if we do, we don't want the test to halt
                UnityEngine.Debug.LogError("Unable to get player's secondary ability");
                promise.Resolve(StepResult.Fail);
            }
            
            ControlManager.instance.SetAbilityButton(secondaryAbilityIndex, true);
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.SecondaryAbilityButton, HandpointerAnimationType.Click);

            // These events are static, so ClearEventsListeners has to remove both handlers;
            // otherwise they would keep moving the pointer after the step ends.
            ActivatedTapArtilleryProjectileWeapon.OnTapListeningStartedClient += ActivatedTapArtilleryProjectileWeaponOnOnTapListeningStartedClient;
            ActivatedTapArtilleryProjectileWeapon.OnTapListeningEndedClient += ActivatedTapArtilleryProjectileWeaponOnOnTapListeningEndedClient;

            // Expects at least one monster unit; index 0 of an empty list would throw.
            _targetDummy = UnitManager.MonsterUnits[0];
            // The handler is an inline lambda that is not stored anywhere, so ClearEventsListeners
            // has no reference with which to remove it.
            _targetDummy.Damageable.Died += damageable => promise.Resolve(StepResult.Success);
                    
            return promise;
        }

        private void ActivatedTapArtilleryProjectileWeaponOnOnTapListeningStartedClient(BaseUnit ownerBaseUnit)
        {
            // While the weapon is listening for a tap, the pointer follows the monster's transform
            // and shows where to tap.
            TutorialUiPointers.instance.ActivateUiFollowPointer(_targetDummy.transform, HandpointerAnimationType.Click);
        }

        private void ActivatedTapArtilleryProjectileWeaponOnOnTapListeningEndedClient(BaseUnit ownerBaseUnit)
        {
            // When tap listening ends, the pointer goes back to the secondary button, ready for
            // the next use after the shortened cooldown.
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.SecondaryAbilityButton, HandpointerAnimationType.Click);
        }

        protected override void OnStepExitSuccess()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
        }

        protected override void OnStepExitFailed()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            ActivatedTapArtilleryProjectileWeapon.OnTapListeningStartedClient -= ActivatedTapArtilleryProjectileWeaponOnOnTapListeningStartedClient;
            ActivatedTapArtilleryProjectileWeapon.OnTapListeningEndedClient -= ActivatedTapArtilleryProjectileWeaponOnOnTapListeningEndedClient;
        }
    }
}
