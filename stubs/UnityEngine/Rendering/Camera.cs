// Stand-in for the engine's Camera, written from this project's callers: nothing is rendered; points are
// projected between world and screen for real, as a perspective camera over the whole Screen.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;

        /// <summary>The first enabled camera made (there are no tags here to mark the main one).</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();

        private float TanHalfFov => (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        private float Aspect => (float)Screen.width / Screen.height;

        /// <summary>Screen pixels (origin bottom left) and, in z, the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = local.x / (local.z * TanHalfFov * Aspect);
            float y = local.y / (local.z * TanHalfFov);
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float x = (position.x / Screen.width * 2f - 1f) * position.z * TanHalfFov * Aspect;
            float y = (position.y / Screen.height * 2f - 1f) * position.z * TanHalfFov;
            return transform.position + transform.rotation * new Vector3(x, y, position.z);
        }

        /// <summary>A ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }
}
