/*
 * Spawns a set number of dummy helicopter and soldier bots and succeeds when every one of them has
 * died. On entry, the ability button that matches the handpointer position is enabled and its
 * ability is cached. On every update, the pointer is shown on that button while the ability's
 * cooldown is ready and hidden while it is not. _isPointerShown stops the animation from
 * restarting each frame.
 */
using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Units;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_4
{
    public class GamePhasePlayMonsterDestroyArmyUsingAbility : TutorialStepBehaviour
    {
        [Tooltip("The handpointer ability button position type")]
        [SerializeField]
        private HandpointerPositionType _handpointerPositionType;

        [Tooltip("The amount of Helicopter bot units we should spawn")]
        [SerializeField]
        private int _amountOfHelicopterBots = 3;

        [Tooltip("The amout of Soldier bot units we should spawn")]
        [SerializeField]
        private int _amountOfSoldierBots = 3;

        private List<BaseUnit> _tutorialBots;
        private bool _isPointerShown;
        /// <summary>
        /// This is null when the position type maps to no ability index. In that case no ability is
        /// cached and the pointer is never shown.
        /// </summary>
        private int? _abilityButtonIndex;
        private BaseAbility _ability;

        protected override IPromise<StepResult> OnStepEnter()
        {
            // This promise is local, so only the Died handlers below can resolve it.
            var promise = new Promise<StepResult>();

            _abilityButtonIndex = TutorialUtil.GetHandpointerAbilityIndex(_handpointerPositionType);
            if (_abilityButtonIndex.HasValue)
            {
                _ability = PlayerControllerClient.Me.Unit.GetAbilityByIndex(_abilityButtonIndex.Value);
                ControlManager.instance.SetAbilityButton(_abilityButtonIndex.Value, true);
            }

            _tutorialBots = new List<BaseUnit>();
            // Create helicopters
            for (var i = 0; i < _amountOfHelicopterBots; i++)
            {
                var helicopterBot = TutorialUtil.SpawnDummyUnit(UnitType.DummyHelicopter);
                _tutorialBots.Add(helicopterBot);
                // The handler captures this iteration's local variable, so each death removes its
                // own bot from the shared list.
                helicopterBot.Damageable.Died += delegate
                {
                    _tutorialBots.Remove(helicopterBot);
                    if(_tutorialBots.Count == 0) promise.Resolve(StepResult.Success);
                };
            }

            // Create soldiers
            for (var i = 0; i < _amountOfSoldierBots; i++)
            {
                var soldierBot = TutorialUtil.SpawnDummyUnit(UnitType.DummySoldier);
                _tutorialBots.Add(soldierBot);
                soldierBot.Damageable.Died += delegate
                {
                    _tutorialBots.Remove(soldierBot);
                    if(_tutorialBots.Count == 0) promise.Resolve(StepResult.Success);
                };
            }

            return promise;
        }

        private void TryActivateHandpointerOnAbilityButton()
        {
            // The index check comes first, so _ability is read only when an index was found. A
            // cooldown that is not ready hides the pointer.
            if (!_abilityButtonIndex.HasValue || !_ability.Cooldown.IsReady)
            {
                TryStopHandpointer();
                return;
            }

            // The flag keeps the pointer animation from restarting on every frame while the
            // ability stays ready.
            if (_isPointerShown) return;
            _isPointerShown = true;
            TutorialUiPointers.instance.ActivateUiPointer(_handpointerPositionType, HandpointerAnimationType.Click);
        }

        private void TryStopHandpointer()
        {
            if (!_isPointerShown) return;
            _isPointerShown = false;
            TutorialUiPointers.instance.StopHandpointerAnimation();
        }

        protected override void OnStepExitSuccess()
        {
            // This stops the animation without checking _isPointerShown.
            TutorialUiPointers.instance.StopHandpointerAnimation();
        }

        protected override void OnStepExitFailed() { }

        protected override void OnStepUpdate()
        {
            // Pointer visibility is rechecked every frame as the ability's cooldown changes.
            TryActivateHandpointerOnAbilityButton();
        }

        protected override void ClearEventsListeners() { }
    }
}
