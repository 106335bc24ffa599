/*
 * Introduces the mini-map. OnStepEnter turns on movement, fire controls and the mini-map, makes
 * the player invulnerable, reveals the hidden dummy monster and binds an off-screen indicator to
 * it. It resolves Success once ObjectivePointsManager finishes activating its next point. On each
 * step update, the monster's mini-map icon and the off-screen indicator pulse on a fixed interval.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UI;
using Assets.Scripts.Units;
using RSG;
using UnityEngine;

/// <summary>
/// "In city-mode, your mini-map shows monsters and defense points. A turret shows when they can't see you."
/// Added manual [RangeAttribute(x,y)] to change value of _pulsationInterval
/// </summary>
namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCityIntroduceMiniMapAndMoveToWaypoint : TutorialStepBehaviour
    {
        private BaseUnit _dummyMonster;
        private float _lastPulsationTime;
        private OutOfScreenIndicator _outOfScreenIndicator;

        [Range(2, 8), SerializeField, Tooltip("The amount of time between each indicatiors pulsation iteration")]
        private float _pulsationInterval = 1.5f;

        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> stepReadyPromise = new Promise<StepResult>();

            ControlManager.instance.SetMovementJoystick(true);
            ControlManager.instance.SetFireControls(true);
            GameUIManager.instance.SetMiniMap(true);

            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(true);
            _dummyMonster = UnitManager.MonsterUnits[0];
            _dummyMonster.SetVisibility(isVisible: true);
            // 'as' yields null if the monster is not a BaseMonster.
            _outOfScreenIndicator = MonoSingleton<OutOfScreenIndicatorManager>.instance.BindToTarget(_dummyMonster as BaseMonster);

            ObjectivePointsManager.instance.ActivateNextPoint(null, true).Done(() =>
            {
                stepReadyPromise.Resolve(StepResult.Success);
            });

            return stepReadyPromise;
        }

        protected override void OnStepExitSuccess()
        {
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
            TryPulseIndicators();
        }

        protected override void ClearEventsListeners()
        {
        }

        private void TryPulseIndicators()
        {
            // Example: with an interval of 1.5 and the last pulse at 10.0, an update at 11.2 is
            // skipped, while one at 11.6 pulses and stores 11.6. _lastPulsationTime starts at 0,
            // so the first pulse comes on the first update once Time.time reaches the interval.
            if (Time.time - _lastPulsationTime < _pulsationInterval) { return; }
            _lastPulsationTime = Time.time;

            GameUIManager.instance.MiniMapUi.GetUnitMiniMapIndicator(UnitType.DummyMonster).Pulse(5);
            _outOfScreenIndicator.Pulse(5);
        }
    }
}
