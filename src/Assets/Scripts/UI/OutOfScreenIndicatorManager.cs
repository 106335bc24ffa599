/*
 * Creates, tracks and removes screen-edge indicators as children of this singleton. At round start
 * it binds one indicator per monster after the army spawn delay, and joining a running round binds
 * them at once. Round over destroys them all, while a monster's death destroys only its own. The
 * shared list is the single record used to skip duplicates and to apply SetActive to every
 * indicator, and _isActive carries that setting to indicators created later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;

namespace Assets.Scripts.UI {
    public class OutOfScreenIndicatorManager : MonoSingleton<OutOfScreenIndicatorManager> {
        [Tooltip("The prefab of the out of screen indicator component")]
        [SerializeField]
        private OutOfScreenIndicator _outOfScreenIndicatorPrefab = null;

        private bool _isActive = false;

        private readonly List<OutOfScreenIndicator> _outOfScreenIndicators = new List<OutOfScreenIndicator>();

        #region Cobra Methods

        public OutOfScreenIndicator BindToTarget(BaseMonster targetMonster) {
            var indicator = Instantiate(_outOfScreenIndicatorPrefab);
            // Passing false keeps the prefab's local layout under this parent instead of
            // preserving its world position.
            indicator.transform.SetParent(transform, false);
            indicator.BindToTarget(targetMonster);

            _outOfScreenIndicators.Add(indicator);
            // New indicators take the current active flag, so ones created while hidden stay
            // hidden until SetActive(true).
            indicator.gameObject.SetActive(_isActive);

            targetMonster.Damageable.Died += damageable => {
                DestroyMonsterIndicator(indicator);
            };

            return indicator;
        }

        /// <summary>
        /// Unlike the monster overload, this adds no death hook; these indicators are only removed
        /// by DestroyAllIndicators at round over.
        /// </summary>
        public OutOfScreenIndicator BindToTarget(Transform targetTransform) {
            var indicator = Instantiate(_outOfScreenIndicatorPrefab);
            indicator.transform.SetParent(transform, false);
            indicator.BindToTarget(targetTransform);

            _outOfScreenIndicators.Add(indicator);
            indicator.gameObject.SetActive(_isActive);

            return indicator;
        }

        #endregion

        #region Private methods

        protected override void InternalInit() {
            global::StateMachine.Base.BaseRoundOverState.RoundOverClient += OnRoundOverClient;
            NetworkedSegmentManager.ClientJoinedActiveRound += OnClientJoinedActiveRound;
            StateMachine.States.GameRunningState.RoundStartedClient += OnRoundStartedClient;
        }

        protected override void InternalOnDestroy() {
            global::StateMachine.Base.BaseRoundOverState.RoundOverClient -= OnRoundOverClient;
            NetworkedSegmentManager.ClientJoinedActiveRound -= OnClientJoinedActiveRound;
            StateMachine.States.GameRunningState.RoundStartedClient -= OnRoundStartedClient;
        }

        private void DestroyMonsterIndicator(OutOfScreenIndicator indicator) {
            // Death can fire after round over has already destroyed the indicator, or after this
            // manager is gone. Unity's overloaded bool test catches destroyed objects.
            if (!this || !this.gameObject || indicator == null || !indicator || !indicator.gameObject) {
                return;
            }

            // A false result means the indicator was already removed, so Destroy is never called
            // on it twice.
            if (!_outOfScreenIndicators.Remove(indicator)) {
                return;
            }

            Destroy(indicator.gameObject);
        }

        public void SetActive(bool isActive) {
            _isActive = isActive;
            foreach (OutOfScreenIndicator outOfScreenIndicator in _outOfScreenIndicators) {
                outOfScreenIndicator.gameObject.SetActive(isActive);
            }
        }

        private void OnRoundOverClient(RoundOverData roundOverData) {
            DestroyAllIndicators();
        }

        private void OnClientJoinedActiveRound() {
            BindOutOfScreenIndicators();
        }

        private void OnRoundStartedClient() {
            StartCoroutine(BindOutOfScreenIndicatorsDelayed());
        }

        private IEnumerator BindOutOfScreenIndicatorsDelayed() {
          // We're waiting OutOfScreenIndicators until army units are spawned
            if (GlobalConfigManager.instance != null) {
              // Without a config manager the bind happens in the same frame.
              yield return new WaitForSeconds(GlobalConfigManager.instance.ArmyUnitSpawnDelay);
            }
            
            BindOutOfScreenIndicators();
        }
        
        private void BindOutOfScreenIndicators() {
            // Skipped when there is no local controller or the local unit is a monster. A local
            // player whose unit has not spawned yet still gets indicators.
            if (PlayerControllerClient.Me == null || (PlayerControllerClient.Me.Unit && PlayerControllerClient.Me.Unit.IsMonster)) {
                return;
            }

            for (var index = 0; index < UnitManager.MonsterUnits.Count; index++) {
                var monsterUnit = UnitManager.MonsterUnits[index];

                // Skips monsters that already have an indicator, so the join path and the round
                // start path never bind the same monster twice.
                if (_outOfScreenIndicators.FirstOrDefault(x => x.TargetMonster == monsterUnit) != null) {
                    continue;
                }

                BindToTarget(monsterUnit as BaseMonster);
            }
        }

        private void DestroyAllIndicators() {
            // Walking backwards keeps the remaining indices valid as entries are removed.
            for (var index = _outOfScreenIndicators.Count - 1; index >= 0; index--) {
                var indicator = _outOfScreenIndicators[index];
                _outOfScreenIndicators.Remove(indicator);
                Destroy(indicator.gameObject);
            }
        }

        #endregion
    }
}
