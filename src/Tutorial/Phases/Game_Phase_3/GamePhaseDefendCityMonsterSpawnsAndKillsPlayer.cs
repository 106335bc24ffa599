/*
 * Runs a tutorial step in which a strong dummy monster is spawned and hunts down the local player,
 * and the step succeeds once the player is killed. On entry the player is made vulnerable and the
 * warning is shown after a delay. Once the monster's spawn input lock has elapsed, its inferno
 * rage is forced on and the tutorial AI is told to attack the player. The AI's state changes
 * resolve the step's promise. Meanwhile, a health listener makes the monster invulnerable once it
 * is worn down, and each frame the rage is forced on again whenever its buff runs out.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCityMonsterSpawnsAndKillsPlayer : TutorialStepBehaviour
    {
        [SerializeField, TextArea, Tooltip("The warning message text")]
        private string _warningMessage;

        private const float DEAD_TARGET_LIFE_RATIO = 0f;

        /// <summary>
        /// Returned from OnStepEnter and resolved only with Success, when the AI reports its Kill
        /// state.
        /// </summary>
        private Promise<StepResult> _promise;
        private TutorialAI _tutorialAi;
        private BaseUnit _dummyMonster;

        private InfernoRageAbility _infernoRageAbility;

        /// <summary>
        /// Time.time of the last forced rage activation, which OnStepUpdate compares against
        /// BuffDuration.
        /// </summary>
        private float _lastInfernoRageActivationTime;

        [Tooltip("The mighty monster health")]
        [SerializeField, Range(100, 1500)]
        private float _newMonsterHealthAmount = 1000;

        [Tooltip("The amount of time we wait before showing the new monster warning message")]
        [Range(0, 4)]
        [SerializeField]
        private float _timeToWaitBeforeShowingWarningMessage = 2;

        /// <summary>
        /// Once the monster's LifeRatio falls to or below this value it becomes invulnerable. For
        /// example, with 1000 health and 0.3 that happens at 300 health or less.
        /// </summary>
        [Tooltip("The killer monster minimum allowed health ratio")]
        [Range(0, 1f)]
        [SerializeField]
        private float _killerMonsterMinimumAllowedHealthRatio = .3f;

        [Tooltip("The Killer monster base movement speed multiplier")]
        [SerializeField, Range(.5f, 3f)]
        private float _killerMonsterBaseMovementSpeedMultiplier = 1.0f;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            // The player must be killable, because the player's death is what ends this step with
            // success.
            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(false);

            WaitFor(_timeToWaitBeforeShowingWarningMessage).Done(() =>
            {
                GameUIManager.instance.InGameAnnouncement.TryPlayMessage(_warningMessage, false);
            });

            _dummyMonster = SpawnDummyMonster();
            // Subscribed right after spawning, so that every hit from the start counts toward the
            // invulnerability threshold.
            _dummyMonster.Damageable.HealthChanged += OnKillerMonsterHealthChanged;
            // The ability lookup and the AI targeting wait until the spawn input lock has elapsed.
            WaitFor(_dummyMonster.SpawnInputLockDuration).Done(() =>
            {
                _infernoRageAbility = _dummyMonster.GetAbility<InfernoRageAbility>();
                // A monster without the ability leaves _infernoRageAbility null, which also turns
                // off the per-frame reactivation.
                if(_infernoRageAbility != null) ActivateInfernoRage();
                _tutorialAi = TutorialUtil.SetUnitAttackTarget(_dummyMonster, PlayerControllerClient.Me.Unit, 0f);
                _tutorialAi.StateResolved += OnTutorialAiStateResolved;
            });
 
            return _promise;
        }

        private void ActivateInfernoRage()
        {
            _lastInfernoRageActivationTime = Time.time;
            _infernoRageAbility.ForceActivate(true);
        }

        private void OnKillerMonsterHealthChanged(Damageable damageable, float f)
        {
            if (damageable.LifeRatio > _killerMonsterMinimumAllowedHealthRatio) return;
            // Unsubscribing here means invulnerability is applied once, on the first health change
            // at or below the threshold.
            damageable.HealthChanged -= OnKillerMonsterHealthChanged;
            damageable.SetInvulnerability(true);
        }

        private void OnTutorialAiStateResolved(int stateIndex)
        {
            // The int is cast to AI_State, and every state other than Kill is ignored.
            if ((TutorialAI.AI_State)stateIndex != TutorialAI.AI_State.Kill) return;
            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess()
        {
            GameUIManager.instance.SetSuicideButton(true);
        }

        protected override void OnStepExitFailed(){}

        protected override void OnStepUpdate()
        {
            // The rage is forced on again once a full buff duration has passed. For example, with
            // BuffDuration 5 and a last activation at 10, frames before 15 return early and the
            // first frame at 15 or later reactivates it.
            if(_infernoRageAbility == null || Time.time - _lastInfernoRageActivationTime < _infernoRageAbility.BuffDuration) return;
            ActivateInfernoRage();
        }

        protected override void ClearEventsListeners()
        {
            if (_tutorialAi != null) _tutorialAi.StateResolved -= OnTutorialAiStateResolved;
            // The null checks let teardown run even if no monster was spawned or it has lost its
            // Damageable.
            if(_dummyMonster != null && _dummyMonster.Damageable != null) _dummyMonster.Damageable.HealthChanged -= OnKillerMonsterHealthChanged;
        }

        private BaseUnit SpawnDummyMonster()
        {
            var dummyMonster = TutorialUtil.SpawnDummyUnit(UnitType.DummyMonster);
            // Life is set with the Army meta type and the inspector health amount, and the speed
            // override follows.
            dummyMonster.Damageable.InitDynamicLife(UnitMetaType.Army, _newMonsterHealthAmount);
            dummyMonster.OverrideBaseMovementSpeedMultiplier(_killerMonsterBaseMovementSpeedMultiplier);
            dummyMonster.TryAnimateSpawn();
            return dummyMonster;
        }
    }
}
