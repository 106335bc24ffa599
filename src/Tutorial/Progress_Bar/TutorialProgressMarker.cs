/*
 * Shows one tutorial progress marker as either its completed or its uncompleted container,
 * switching them only when the state changes.
 */
using UnityEngine;

namespace Tutorial.Progress_Bar
{
    /// <summary>
    /// Utility class holding a progress marker
    /// </summary>
    public class TutorialProgressMarker : MonoBehaviour
    {
        [Tooltip("Container holding marker assets for uncompleted state")]
        [SerializeField] private GameObject _uncompletedContainer;
        [Tooltip("Container holding marker assets for completed state")]
        [SerializeField] private GameObject _completedContainer;
        [SerializeField, Tooltip("The default state of the marker upon creation - completed/uncompleted")] private bool _defaultState = false;
        private bool _isCompleted;

        private void Awake()
        {
            SetCompletion(_defaultState);
        }
        
        public void SetCompletion(bool isCompleted)
        {
            // _isCompleted starts false, so when _defaultState is also false, Awake returns here
            // and both containers keep their scene setup.
            if (isCompleted == _isCompleted)
                return;
            
            _uncompletedContainer.SetActive(!isCompleted);
            _completedContainer.SetActive(isCompleted);
            _isCompleted = isCompleted;
        }
    }
}
