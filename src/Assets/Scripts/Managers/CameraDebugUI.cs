using UnityEngine;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// The camera's debug panel, which the camera manager holds a reference to; the scripts use none of its members.
    /// </summary>
    public class CameraDebugUI : MonoBehaviour
    {
    }
}
