/*
 * Drives a scripted scene where the dummy monster walks to the next objective point while the
 * invulnerable player practises aiming. Target events from the player's AutoAimComponent move the
 * hand pointer: to the joystick when there is no target, and to the main ability button when one
 * is acquired. The step succeeds once the monster's life ratio drops to the configured threshold.
 * On success the monster is set to follow the player at the secondary ability's range. If the
 * monster has no TutorialAI, the promise is rejected and Scenes.ReturnToPeloaderScene is called.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;
using RSG;
using Tutorial;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_2
{
    /*
     * Scenario specific intro step, this has very specific components and patterns
     * dependant on the scene and therefore doesn't need to be abstracted away as
     * other steps in this subfolder
     */
    public class GamePhaseHelicopterMonsterMoveToWaypointAndUseMainAbility : TutorialStepBehaviour
    {
        [Tooltip("The amount of health (ratio) the monster should have in order to resolve this step")]
        [Range(0, 1)]
        [SerializeField]
        private float _monsterTargetHealthToResolveStep = 0.9f;

        /// <summary>
        /// Starts null, so a null target reported before anything was acquired shows no pointer.
        /// Repeated reports of the same target do not restart the pointer animation either.
        /// </summary>
        private Transform _lastAcquiredTarget;
        private BaseUnit _dummyMonster;
        private TutorialAI _dummyMonsterAi;
        private Promise<StepResult> _promise;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            // Player can't be damaged during this step
            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(true);

            _dummyMonster = UnitManager.MonsterUnits[0];
            _dummyMonster.Damageable.HealthChanged += OnDummyMonsterHealthChanged;
            _dummyMonster.SetVisibility(true, false);

            PlayerControllerClient.Me.Unit.AutoAimComponent.TargetAcquired += AutoAimComponentOnTargetAcquired;

            // The destination is read with GetNextPoint before ActivateNextPoint is called below.
            _dummyMonsterAi = TutorialUtil.SetUnitGoToTarget(_dummyMonster,
                ObjectivePointsManager.instance.GetNextPoint().transform.position);
            if (_dummyMonsterAi == null)
            {
                // _dummyMonster and the auto-aim handler are already assigned at this point, so
                // ClearEventsListeners can still remove both subscriptions.
                _promise.Reject(new System.Exception($"DummyMonster expected to have {nameof(TutorialAI)} component attached it"));
                Scenes.ReturnToPeloaderScene();
                return _promise;
            }

            ObjectivePointsManager.instance.ActivateNextPoint(_dummyMonster, false);

            return _promise;
        }

        private void AutoAimComponentOnTargetAcquired(Transform transform)
        {
            if (_lastAcquiredTarget == transform)
                return;

            // A null transform means auto-aim lost its target, so the player is pointed back to
            // the joystick to move closer.
            if (transform == null)
                TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeLeft);
            else
                TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton, HandpointerAnimationType.Click);

            _lastAcquiredTarget = transform;
        }

        private void OnDummyMonsterHealthChanged(Damageable damageable, float lifeRatio)
        {
            if (damageable.LifeRatio > _monsterTargetHealthToResolveStep)
                return;
            
            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
            int secondaryAitIndex = AbilityUtil.GetSecondaryAbilityIndex(PlayerControllerClient.Me.Unit.IsArmy);
            // The follow distance is the secondary ability's range as given by
            // AbilityUtil.GetAbilityRange with false as its second argument.
            float abilityRange = AbilityUtil.GetAbilityRange(PlayerControllerClient.Me.Unit.GetAbilityByIndex(secondaryAitIndex), false);
            TutorialUtil.SetUnitFollowTarget(_dummyMonster, PlayerControllerClient.Me.Unit.gameObject, abilityRange);
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            if (_dummyMonster != null && _dummyMonster.Damageable != null)
                _dummyMonster.Damageable.HealthChanged -= OnDummyMonsterHealthChanged;

            // Each link in the chain is checked, because the player, its unit or its auto-aim
            // component may already be gone during cleanup.
            if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.AutoAimComponent != null)
                PlayerControllerClient.Me.Unit.AutoAimComponent.TargetAcquired -= AutoAimComponentOnTargetAcquired;
        }
    }
}
