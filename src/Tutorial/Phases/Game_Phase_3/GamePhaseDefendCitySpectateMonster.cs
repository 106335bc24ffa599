/*
 * Has the tutorial monster destroy the nearest portal's building and walk to the next objective
 * point. The step succeeds when that point's activation completes. While the monster walks, it
 * becomes invulnerable once its health falls to the configured ratio, and that invulnerability is
 * lifted when the step exits with success.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Tutorial;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCitySpectateMonster : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;
        private BaseUnit _dummyMonster;

        [SerializeField, Range(0, 1f), Tooltip("The killer monster minimum allowed health ratio")]
        private float _killerMonsterMinimumAllowedHealthRatio = .3f;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            //Artificially destroy the closest portal's building
            var cachedClostestPortal = PortalsManager.Instance.CachedClostestPortal;
            // Each link in the chain is checked, so a missing portal, building or Damageable skips
            // the kill.
            if (cachedClostestPortal != null && cachedClostestPortal.Building != null && cachedClostestPortal.Building.Damageable != null)
            {
                cachedClostestPortal.Building.Damageable.Kill();
            }
            
            // This needs at least one registered monster unit, and it takes the first one.
            _dummyMonster = UnitManager.MonsterUnits[0];
            _dummyMonster.Damageable.HealthChanged += OnKillerMonsterHealthChanged;
            
            TutorialUtil.SetUnitGoToTarget(_dummyMonster, ObjectivePointsManager.instance.GetNextPoint().transform.position);
            // The promise resolves once ActivateNextPoint's returned promise completes for this
            // monster.
            ObjectivePointsManager.instance.ActivateNextPoint(_dummyMonster).Done(() => _promise.Resolve(StepResult.Success));

            return _promise;
        }

        private void OnKillerMonsterHealthChanged(Damageable damageable, float f)
        {
            // For example, with the ratio at 0.3, the first health change that leaves 30% or less
            // of its life or below makes the monster invulnerable and removes this listener.
            if (damageable.LifeRatio > _killerMonsterMinimumAllowedHealthRatio) return;
            damageable.HealthChanged -= OnKillerMonsterHealthChanged;
            damageable.SetInvulnerability(true);
        }

        protected override void OnStepExitSuccess()
        {
            // Invulnerability granted during the walk is removed on success. This runs even if the
            // threshold was never reached.
            _dummyMonster.Damageable.SetInvulnerability(false);
        }

        protected override void OnStepExitFailed(){}

        protected override void OnStepUpdate(){}

        protected override void ClearEventsListeners()
        {
            if(_dummyMonster != null && _dummyMonster.Damageable != null) _dummyMonster.Damageable.HealthChanged -= OnKillerMonsterHealthChanged;
        }
    }
}
