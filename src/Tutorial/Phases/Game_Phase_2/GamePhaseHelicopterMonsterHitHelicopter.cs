/*
 * Lets the dummy monster attack the player. On entry it removes the player's invulnerability and
 * calls TutorialUtil.SetUnitAttackTarget with a health threshold, keeping the TutorialAI it
 * returns. When that AI reports state 3 resolved, the step sets the AI's behaviour state to 2,
 * forces passive health regeneration on the player if the component exists, and resolves Success.
 * Exiting on success makes the player invulnerable again.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using RSG;
using Tutorial;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_2
{
    public class GamePhaseHelicopterMonsterHitHelicopter : TutorialStepBehaviour
    {
        [Tooltip("The helicopter's target health to resolve monster's attack target state")]
        [Range(0, 1)]
        [SerializeField]
        private float _targetDamagedHealthToResolveState = 0.5f;
        
        private Promise<StepResult> _promise;
        private TutorialAI _dummyMonsterAi;
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(false);

            BaseUnit dummyMonster = UnitManager.MonsterUnits[0];

            // The returned AI is kept so the state handler can change its behaviour and cleanup
            // can unsubscribe from it.
            _dummyMonsterAi = TutorialUtil.SetUnitAttackTarget(dummyMonster, PlayerControllerClient.Me.Unit, _targetDamagedHealthToResolveState);
            _dummyMonsterAi.StateResolved += MonsterAiStateResolved;

            return _promise;
        }

        private void MonsterAiStateResolved(int stateIndex)
        {
            // Only Damaged status is interesting 
            if (stateIndex != 3)
                return;

            // Set before the promise resolves, so the AI's new state is already in place when the
            // next step starts.
            _dummyMonsterAi.SetBehaviorState(2);
            
            // Activate the passive health regen. The player has had enough of the tutorial
            PassiveHealthRegeneration regen = PlayerControllerClient.Me.Unit.GetComponent<PassiveHealthRegeneration>();
            // A missing component is only logged; the step still resolves Success.
            if (regen == null)
            {
                UnityEngine.Debug.LogError("No PassiveHealthRegeneration component found on local player");
            }
            else
            {
                regen.ForceHealthRegenerationActivation();
            }

            _promise.Resolve(StepResult.Success);            
        }

        protected override void OnStepExitSuccess()
        {
            // Invulnerability is restored only on success; OnStepExitFailed leaves the player
            // vulnerable.
            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(true);
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            if (_dummyMonsterAi != null)
                _dummyMonsterAi.StateResolved -= MonsterAiStateResolved;
        }
    }
}
