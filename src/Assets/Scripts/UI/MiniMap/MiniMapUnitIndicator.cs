/*
 * Keeps a minimap marker on top of one unit. Setup binds the unit, copies the map size and active
 * segment rectangle into the base indicator, subscribes to the unit's death and visibility events
 * (and, in some cases, its burrow events), then fades the marker in. Each frame, Update converts
 * the followed transform's world position to minimap space and places the marker there. Burrowing
 * fades the marker out and unburrowing fades it back in. Death or loss of visibility fades it out
 * with Cleanup as the callback, which unsubscribes, clears the unit and destroys the GameObject.
 */
using Assets.Scripts.Player.Controller;
using UnityEngine;
using System;

namespace Assets.Scripts.UI.MiniMap
{
    ///  <summary>
    /// 	The MiniMap unit indicator class which should contain the necessary code for repositioning the unit indicator sprite position on the map.
    /// </summary>
    public class MiniMapUnitIndicator : MiniMapBaseIndicator
    {
        private BaseUnit _baseUnit;

        public BaseUnit BaseUnit
        {
            get { return _baseUnit; }
        }

        private void Update()
        {
            MoveIndicator();
        }

        private void MoveIndicator()
        {
            // Before Setup binds a unit, and after Cleanup clears it, the marker is not moved.
            if (_baseUnit == null)
            {
                return;
            }

            var monsterMiniMapPosition = ConvertWorldPositionToMiniMapPosition(FollowTarget.position);
            PositionIndicator(monsterMiniMapPosition);
        }

        public void Setup(BaseUnit baseUnit, Vector2 miniMapSize, Rect activeSegmentRect)
        {
            _baseUnit = baseUnit;
            FollowTarget = _baseUnit.transform;
            MiniMapSize = miniMapSize;
            ActiveSegmentRect = activeSegmentRect;

            // Setup expects the unit to have a Damageable; these subscriptions are undone in
            // ClearEventListeners.
            _baseUnit.Damageable.Died += OnUnitDied;
            _baseUnit.UnitVisibilityChanged += OnUnitVisibilityChanged;

            var monster = _baseUnit as BaseMonster;
            // Burrow events are followed only when a local player controller with a selection
            // controller exists and is not in monster selection; otherwise burrowing leaves the
            // marker shown.
            if (monster && PlayerControllerClient.Me != null && PlayerControllerClient.Me.UnitSelectionControllerClient != null && !PlayerControllerClient.Me.UnitSelectionControllerClient.IsMonsterSelection)
            {
                monster.BurrowedStateChanged += OnBurrowedStateChanged;
            }

            Show();
        }

        public override void Show(Action callback = null)
        {
            // The object is activated first because Unity cannot start a coroutine on an inactive
            // GameObject.
            gameObject.SetActive(true);
            // Stopping any running fade first keeps a fade-in and a fade-out from running at the
            // same time.
            StopAllCoroutines();
            StartCoroutine(FadeIn(callback));
        }

        public override void Hide(Action callback = null)
        {
            StopAllCoroutines();
            StartCoroutine(FadeOut(callback));
        }

        private void OnBurrowedStateChanged(BaseMonster baseMonster, bool isBurrowed)
        {
            if (isBurrowed)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        private void OnUnitDied(Damageable damageable)
        {
            // Passing Cleanup as the callback ties the marker's removal to the fade-out.
            Hide(Cleanup);
        }

        private void OnUnitVisibilityChanged(BaseUnit baseUnit, bool isVisible)
        {
            // Only a change to invisible matters here; a true value is ignored.
            if (isVisible)
            {
                return;
            }
            Hide(Cleanup);
        }

        protected override void Cleanup()
        {
            // Listeners must be removed before _baseUnit is cleared, because ClearEventListeners
            // returns early once the unit is null.
            ClearEventListeners();
            _baseUnit = null;
            OnDestroyed();
            Destroy(gameObject);
        }

        protected override void ClearEventListeners()
        {
            if (_baseUnit == null)
            {
                return;
            }

            _baseUnit.UnitVisibilityChanged -= OnUnitVisibilityChanged;

            // The burrow handler is removed for any monster, even when Setup skipped adding it;
            // removing a handler that was never added has no effect in C#.
            var monster = _baseUnit as BaseMonster;
            if (monster)
            {
                monster.BurrowedStateChanged -= OnBurrowedStateChanged;
            }

            // Unity's implicit bool check skips a Damageable that is missing or destroyed.
            if (_baseUnit.Damageable)
            {
                _baseUnit.Damageable.Died -= OnUnitDied;
            }
        }
    }
}
