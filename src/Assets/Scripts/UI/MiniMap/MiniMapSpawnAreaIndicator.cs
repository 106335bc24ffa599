/*
 * Marks the Engineer spawn center on the minimap. Setup stores the map size and segment rect,
 * subscribes to the spawn manager's UnitSpawnRemoved and the state machine's GameStateChanged, and
 * shows the indicator. Each UnitSpawnRemoved calls Show again, which reads the spawn center from
 * the manager, repositions and fades in. When the game state changes to anything other than
 * Running, the UnitSpawnRemoved subscription is dropped, so later removals no longer reposition
 * it; Cleanup removes both subscriptions and destroys the object.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;

namespace Assets.Scripts.UI.MiniMap
{
    public class MiniMapSpawnAreaIndicator : MiniMapBaseIndicator
    {
        public void Setup(Vector2 miniMapSize, Rect activeSegmentRect)
        {
            MiniMapSize = miniMapSize;
            ActiveSegmentRect = activeSegmentRect;

            SubscribeUnitSpawnRemoved();
            Show();
        }

        private void SubscribeUnitSpawnRemoved()
        {
            // Removing before adding keeps a single subscription per handler if Setup runs again
            // on the same instance.
            MonoSingleton<BaseUnitSpawnManager>.instance.UnitSpawnRemoved -= OnUnitSpawnRemoved;
            MonoSingleton<BaseUnitSpawnManager>.instance.UnitSpawnRemoved += OnUnitSpawnRemoved;
            CobraStateMachine.GameStateChanged -= OnGameStateChanged;
            CobraStateMachine.GameStateChanged += OnGameStateChanged;
        }

        private void OnGameStateChanged(GameStateType gameStateType)
        {
            if (gameStateType == GameStateType.Running)
            {
                return;
            }
            MonoSingleton<BaseUnitSpawnManager>.instance.UnitSpawnRemoved -= OnUnitSpawnRemoved;
        }

        private void OnUnitSpawnRemoved()
        {
            Show();
        }

        protected override void Cleanup()
        {
            ClearEventListeners();
            OnDestroyed();
            Destroy(gameObject);
        }

        protected override void ClearEventListeners()
        {
            // The spawn manager singleton may already be gone during teardown; the static
            // GameStateChanged event is unsubscribed either way.
            if (MonoSingleton<BaseUnitSpawnManager>.instance != null)
            {
                MonoSingleton<BaseUnitSpawnManager>.instance.UnitSpawnRemoved -= OnUnitSpawnRemoved;
            }
            CobraStateMachine.GameStateChanged -= OnGameStateChanged;
        }

        public override void Hide(Action callback = null)
        {
            StopAllCoroutines();
            StartCoroutine(FadeOut(callback));
        }

        public override void Show(Action callback = null)
        {
            // The position is read from the manager on every Show, so a moved spawn center is
            // picked up each time.
            PositionIndicator(ConvertWorldPositionToMiniMapPosition(MonoSingleton<BaseUnitSpawnManager>.instance.GetSpawnCenterPosition(UnitType.Engineer)));
            gameObject.SetActive(true);
            StopAllCoroutines();
            StartCoroutine(FadeIn());
        }
    }
}
