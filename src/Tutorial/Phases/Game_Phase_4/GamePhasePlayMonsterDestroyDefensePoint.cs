/*
 * Spawns helicopter and soldier dummy bots and waits for the defense point to die. When a bot dies
 * it is removed from _bots, and if fewer than _respawnableBotsMaximumAmount remain, a bot of the
 * same type is respawned after a random delay between the minimum and maximum respawn times. That
 * respawn is skipped if the game state is no longer Running. The step resolves Success on the
 * defense point's Died event, and no handler added here is ever removed.
 */
using System.Collections.Generic;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_4
{
    public class GamePhasePlayMonsterDestroyDefensePoint : TutorialStepBehaviour
    {
        [SerializeField]
        [Tooltip("The amount of Helicopter bot units we should spawn")]
        private int _amountOfHelicopterBots = 3;

        [SerializeField]
        [Tooltip("The amount of Soldier bot units we should spawn")]
        private int _amountOfSoldierBots = 3;

        [Range(2f, 5f)]
        [SerializeField]
        [Tooltip("The minimum respawn time for the defense point bots")]
        private float _minimumRespawnTime = 5f;

        [Range(7f, 12f)]
        [SerializeField]
        [Tooltip("The maximum respawn time for the defense point bots")]
        private float _maximumRespawnTime = 10f;

        [Range(0, 6)]
        [SerializeField]
        [Tooltip("The maximum number of allowed respawnable bots")]
        private int _respawnableBotsMaximumAmount = 2;

        /// <summary>
        /// Live bots spawned by this step; after each death, their count decides whether a
        /// replacement is scheduled.
        /// </summary>
        private readonly List<BaseUnit> _bots = new List<BaseUnit>();

        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();

            for (int i = 0; i < _amountOfHelicopterBots; i++)
            {
                // Every bot goes through SpawnDummyBot, so each one gets the death handler that
                // can schedule its replacement.
                SpawnDummyBot(UnitType.DummyHelicopter);
            }
            
            for (int i = 0; i < _amountOfSoldierBots; i++)
            {
                SpawnDummyBot(UnitType.DummySoldier);
            }
            
            // This lambda is never unsubscribed, because ClearEventsListeners does nothing.
            DefensePoint.Instance.Damageable.Died += damageable =>
            {
                promise.Resolve(StepResult.Success);
            };

            return promise;
        }

        private void SpawnDummyBot(UnitType unitType)
        {
            BaseUnit tutorialBot = TutorialUtil.SpawnDummyUnit(unitType);
            _bots.Add(tutorialBot);

            // With 6 bots and a maximum of 2, deaths bring the count to 5, 4, 3 and 2 with no
            // respawn, and only the death that leaves 1 schedules one; respawns that are still
            // waiting are not counted, so several can be pending at once.
            tutorialBot.Damageable.Died += damageable =>
            {
                _bots.Remove(tutorialBot);
                if (_bots.Count >= _respawnableBotsMaximumAmount)
                {
                    return;
                }
                
                // Random.Range with float arguments picks a value between both bounds, inclusive;
                // with the defaults this is between 5 and 10.
                WaitFor(Random.Range(_minimumRespawnTime, _maximumRespawnTime)).Done(() =>
                {
                    // The game may have left the Running state during the wait, in which case no
                    // bot is spawned.
                    if (CobraStateMachine.Instance.GameState != GameStateType.Running)
                    {
                        return;
                    }
                    
                    // Calling SpawnDummyBot again gives the new bot the same handler, so the
                    // respawn cycle continues for that unit type.
                    SpawnDummyBot(unitType);
                });
            };
        }

        protected override void OnStepExitSuccess()
        {
            return;
        }

        protected override void OnStepExitFailed()
        {
            return;
        }

        protected override void OnStepUpdate()
        {
            return;
        }

        protected override void ClearEventsListeners()
        {
            return;
        }
    }
}
