// Stand-in for the engine's physics, written from this project's callers: ray and sphere queries over
// the colliders present (enabled, on active objects, in the layer mask), trigger messages, and plain
// rigidbody motion (velocity and gravity, no collision response).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        private static readonly HashSet<(Collider, Collider)> Touching = new HashSet<(Collider, Collider)>();

        private static IEnumerable<Collider> Colliders(int layerMask)
        {
            return Object.Live.OfType<Collider>().Where(c => c.Active && (layerMask & (1 << c.gameObject.layer)) != 0).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool found = false;
            foreach (Collider c in Colliders(layerMask))
            {
                // As the engine does, a ray takes no collider that holds its origin.
                if (c.ClosestPoint(ray.origin) == ray.origin) continue;
                if (!c.Raycast(ray, maxDistance, out float distance, out Vector3 normal) || found && distance >= hitInfo.distance) continue;
                found = true;
                hitInfo = new RaycastHit(c, ray.GetPoint(distance), normal, distance);
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return Colliders(layerMask).Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
        {
            Collider[] found = OverlapSphere(position, radius, layerMask);
            int count = Mathf.Min(found.Length, results.Length);
            System.Array.Copy(found, results, count);
            return count;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            return OverlapSphere(position, radius, layerMask).Length > 0;
        }

        /// <summary>One fixed step, run by PlayerLoop.RunFrame: moves free rigidbodies, then sends trigger and collision messages for the boxes around the shapes that meet.</summary>
        internal static void Step(float deltaTime)
        {
            foreach (Rigidbody body in Object.Live.OfType<Rigidbody>().ToArray())
            {
                if (body.isKinematic || !body.gameObject.activeInHierarchy) continue;
                if (body.useGravity) body.velocity += gravity * deltaTime;
                body.transform.position += body.velocity * deltaTime;
                Vector3 w = body.angularVelocity;
                // This stub has no angular drag, so a spin never slows down; Unity's rigidbodies
                // default to an angular drag of 0.05.
                if (w != Vector3.zero) body.transform.rotation = Quaternion.AngleAxis(w.magnitude * deltaTime * Mathf.Rad2Deg, w) * body.transform.rotation;
            }

            Collider[] all = Colliders(AllLayers).ToArray();
            Bounds[] bounds = all.Select(c => c.bounds).ToArray();
            Rigidbody[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool moving = trigger
                        ? bodies[i] != null || bodies[j] != null || a is CharacterController || b is CharacterController
                        : bodies[i] != null && !bodies[i].isKinematic || bodies[j] != null && !bodies[j].isKinematic;
                    bool sameBody = bodies[i] != null && bodies[i] == bodies[j];
                    bool ignored = GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer);
                    if (moving && !sameBody && !ignored && bounds[i].Intersects(bounds[j])) now.Add((a, b));
                }
            foreach ((Collider a, Collider b) in now) Send(a, b, Touching.Contains((a, b)) ? "Stay" : "Enter");
            foreach ((Collider a, Collider b) in Touching.Where(p => !now.Contains(p)).ToArray())
                if (a && b) Send(a, b, "Exit");
            Touching.Clear();
            Touching.UnionWith(now);
        }

        /// <summary>OnTriggerEnter/Stay/Exit(Collider) when either is a trigger, else OnCollisionEnter/Stay/Exit.</summary>
        private static void Send(Collider a, Collider b, string phase)
        {
            string message = (a.isTrigger || b.isTrigger ? "OnTrigger" : "OnCollision") + phase;
            // Collision messages get a null argument in this stub, while Unity passes a Collision
            // that describes the contact.
            a.SendTo(message, b.isTrigger || a.isTrigger ? b : null);
            b.SendTo(message, b.isTrigger || a.isTrigger ? a : null);
        }
    }
    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider collider { get; }
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public float distance { get; }
        /// <summary>
        /// This stub always gives the collider's transform, while Unity gives the transform of the
        /// hit collider's rigidbody when there is one.
        /// </summary>
        public Transform transform => collider?.transform;
    }

    [System.Serializable]
    public struct LayerMask
    {
        private int _mask;

        public int value
        {
            get => _mask;
            set => _mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask._mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { _mask = mask };
    }

    /// <summary>Ray and point tests on simple shapes, for the colliders.</summary>
    internal static class Geometry
    {
        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            return len < 1E-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        /// <summary>Entry distance of a ray into a capsule from a to b of radius r; a ray starting inside does not hit.</summary>
        internal static bool RayCapsule(Ray ray, Vector3 a, Vector3 b, float r, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 o = ray.origin, d = ray.direction;
            if ((ClosestOnSegment(a, b, o) - o).sqrMagnitude <= r * r) return false;
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float k2 = baba - bard * bard;
            if (baba > 1E-12f && k2 > 1E-12f)
            {
                float k1 = baba * Vector3.Dot(oa, d) - baoa * bard;
                float k0 = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
                float h = k1 * k1 - k2 * k0;
                if (h >= 0f)
                {
                    float t = (-k1 - Mathf.Sqrt(h)) / k2, y = baoa + t * bard;
                    if (t >= 0f && y > 0f && y < baba) distance = t;
                }
            }
            foreach (Vector3 c in new[] { a, b })
            {
                Vector3 oc = o - c;
                float q = Vector3.Dot(oc, d), h = q * q - (Vector3.Dot(oc, oc) - r * r);
                if (h >= 0f && -q - Mathf.Sqrt(h) >= 0f) distance = Mathf.Min(distance, -q - Mathf.Sqrt(h));
            }
            if (distance > maxDistance) return false;
            Vector3 p = ray.GetPoint(distance);
            normal = (p - ClosestOnSegment(a, b, p)).normalized;
            return true;
        }
    }
}
