// Stand-in for the engine's UnityEngine.EventSystems, written from this project's callers: the current event
// system is the first one enabled; there is no pointer here, so none is over a UI object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> Enabled = new List<EventSystem>();

        public static EventSystem current => Enabled.Count > 0 ? Enabled[0] : null;

        /// <summary>The selected object; the host sets it when it simulates a selection.</summary>
        public GameObject currentSelectedGameObject { get; set; }

        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;

        private void OnEnable() => Enabled.Add(this);
        private void OnDisable() => Enabled.Remove(this);
    }

    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down
    }
}
