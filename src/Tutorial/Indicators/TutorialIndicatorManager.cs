/*
 * Creates and tracks tutorial indicators: world indicators parented under this manager, and defend
 * icons placed in the game UI's unit canvas container. World indicators report their own
 * destruction through their Destroyed event, which removes them from the tracking list. Defend
 * icons have no such hook and stay listed until DestroyAllIndicators, which destroys everything
 * tracked and empties both lists.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Managers;

namespace Tutorial.Indicators
{
    public class TutorialIndicatorManager : MonoSingleton<TutorialIndicatorManager>
    {
        [Tooltip("The tutorial world indicator prefab")]
        [SerializeField]
        private TutorialWorldIndiactor _worldIndicatorPrefab;

        [Tooltip("The tutorial defend icon prefab")]
        [SerializeField]
        private CanvasFollowWorldObject _defendFollowWorldObject;

        private readonly List<TutorialWorldIndiactor> _activeTutorialWorldIndicators = new List<TutorialWorldIndiactor>();
        private readonly List<CanvasFollowWorldObject> _activeFollowWorldObjectsIndicators = new List<CanvasFollowWorldObject>();

        protected override void InternalInit()
        {
        }

        protected override void InternalOnDestroy()
        {
        }

        public TutorialWorldIndiactor CreateWorldIndicator(Transform target, float size = 1.0f)
        {
            TutorialWorldIndiactor indicator = Instantiate(_worldIndicatorPrefab, transform);
            indicator.Setup(target, size);
            // Subscribing here keeps the list in step when an indicator is destroyed by other
            // code, since its OnDestroy raises Destroyed.
            indicator.Destroyed += RemoveWorldIndicator;
            _activeTutorialWorldIndicators.Add(indicator);
            return indicator;
        }

        public CanvasFollowWorldObject CreateDefendIconIndicator(Transform target)
        {
            CanvasFollowWorldObject element = Instantiate(_defendFollowWorldObject, GameUIManager.instance.UnitCanvasContainer);
            element.Follow(target);
            _activeFollowWorldObjectsIndicators.Add(element);
            return element;
        }

        private void RemoveWorldIndicator(TutorialWorldIndiactor worldIndicator)
        {
            _activeTutorialWorldIndicators.Remove(worldIndicator);
        }

        public void DestroyAllIndicators()
        {
            int length = _activeTutorialWorldIndicators.Count;
            for (int i = 0; i < length; i++)
            {
                TutorialWorldIndiactor indicator = _activeTutorialWorldIndicators[i];
                // Unsubscribed first so that the indicator's OnDestroy, which runs later because
                // Unity defers Destroy to the end of the frame, no longer calls back into this
                // list; the lists are cleared below instead. The count is cached before the loop,
                // and the deferred Destroy leaves the list unchanged while iterating.
                indicator.Destroyed -= RemoveWorldIndicator;
                Destroy(indicator.gameObject);
            }

            length = _activeFollowWorldObjectsIndicators.Count;
            for (int i = 0; i < length; i++)
            {
                CanvasFollowWorldObject element = _activeFollowWorldObjectsIndicators[i];
                Destroy(element.gameObject);
            }

            _activeTutorialWorldIndicators.Clear();
            _activeFollowWorldObjectsIndicators.Clear();
        }
    }
}
