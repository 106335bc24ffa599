/*
 * Runs the tutorial step where the dummy monster walks to the defense point and the player must
 * kill it. The defense point is made vulnerable, but a health listener makes it invulnerable once
 * its life ratio falls to 0.3 or below. If the player's unit is dead on entry, the monster
 * sequence waits for the next UnitSpawned; otherwise it starts at once. The monster's death
 * resolves Success, and a successful exit clears indicators, sets the global RoundOver state and
 * completes the current game phase.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using RSG;
using Tutorial.Indicators;
using UnityEngine;

/// <summary>
/// "Protect the turret by destroying the monster. The turret is invulnerable to monsters."
/// </summary>
namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCityDestroyMonsterAttackingDefensePoint : TutorialStepBehaviour
    {
        [TextArea, SerializeField, Tooltip("The defend announcement message")]
        private string _defendMessage;

        private Promise<StepResult> _promise;
        private float DEFENSE_POINT_MINIMUM_ALLOWED_HEALTH_RATIO = 0.3f;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            // Disabling the invulnerability even if it would be set to false later in the flow, just so we're sure. 
            DefensePoint.Instance.Damageable.SetInvulnerability(false);
            // Subscribed before the sequence starts, so the health floor also applies while
            // waiting for a respawn.
            DefensePoint.Instance.Damageable.HealthChanged += DefensePointHealthChanged;

            if (PlayerControllerClient.Me.Unit.Damageable.IsAlive == false)
            {
                PlayerControllerClient.Me.ServerController.UnitSpawned += OnUnitSpawned;
            }
            else
            {
                ActivateMonsterAttackDefensePointSequence();
            }

            return _promise;
        }

        private void OnUnitSpawned(PlayerControllerServer playerControllerServer, BaseUnit baseUnit)
        {
            // One-shot: unsubscribing keeps a later respawn from starting a second monster
            // sequence.
            PlayerControllerClient.Me.ServerController.UnitSpawned -= OnUnitSpawned;
            ActivateMonsterAttackDefensePointSequence();
        }

        private void DefensePointHealthChanged(Damageable damageable, float f)
        {
            // Example: at a ratio of 0.35 nothing happens. At 0.3 or 0.2 the point becomes
            // invulnerable and the listener is removed, so this acts at most once.
            if (damageable.LifeRatio > DEFENSE_POINT_MINIMUM_ALLOWED_HEALTH_RATIO || damageable.IsInvulnerable) { return; }

            DefensePoint.Instance.Damageable.HealthChanged -= DefensePointHealthChanged;
            damageable.SetInvulnerability(true);
        }

        private void ActivateMonsterAttackDefensePointSequence()
        {
            // Set here rather than in OnStepEnter, so it also covers a unit that was just
            // respawned.
            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(true);

            BaseUnit dummyMonster = UnitManager.MonsterUnits[0];

            dummyMonster.Damageable.SetInvulnerability(false);
            MonoSingleton<TutorialIndicatorManager>.instance.CreateWorldIndicator(dummyMonster.CameraFollowTarget, 1);
            MonoSingleton<TutorialIndicatorManager>.instance.CreateDefendIconIndicator(DefensePoint.Instance.transform);

            MonoSingleton<GameUIManager>.instance.InGameAnnouncement.TryPlayMessage(_defendMessage, true);
            // The monster is sent to the defense point's position as it is at this moment.
            TutorialUtil.SetUnitGoToTarget(dummyMonster, DefensePoint.Instance.transform.position);

            dummyMonster.Damageable.Died += damageable =>
            {
                _promise.Resolve(StepResult.Success);
            };
        }

        protected override void OnStepExitSuccess()
        {
            MonoSingleton<TutorialIndicatorManager>.instance.DestroyAllIndicators();

            // Round over is set before the flow manager is told the phase is complete.
            CobraStateMachine.Instance.SetGlobalState(GameStateType.RoundOver, false);

            MonoSingleton<Assets.Scripts.Tutorial.TutorialFlowManager>.instance.CompleteCurrentGamePhase();
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            // The object will not exist if we disabled the game at the end of the phase.
            if (DefensePoint.Instance != null && DefensePoint.Instance.Damageable != null)
            {
                DefensePoint.Instance.Damageable.HealthChanged -= DefensePointHealthChanged;
            }

            if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.ServerController != null)
            {
                PlayerControllerClient.Me.ServerController.UnitSpawned -= OnUnitSpawned;
            }
        }
    }
}
