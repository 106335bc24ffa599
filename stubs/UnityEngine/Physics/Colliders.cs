// Stand-in for the engine's colliders and Rigidbody, written from this project's callers: simple shapes
// (box, sphere, capsule, character capsule) placed by their transform, which Physics queries test for real.
using System;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal bool Active => _enabled && !IsDestroyed && gameObject.activeInHierarchy;

        /// <summary>The world-space box around the shape.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The shape in world space: a capsule from a to b (a sphere when a == b) of the given radius, or, for a box, none.</summary>
        internal virtual bool Capsule(out Vector3 a, out Vector3 b, out float radius)
        {
            a = b = transform.position;
            radius = 0f;
            return false;
        }

        /// <summary>The point of the shape nearest to <paramref name="position"/> (the point itself when inside).</summary>
        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            if (!Capsule(out Vector3 a, out Vector3 b, out float radius)) return bounds.ClosestPoint(position);
            Vector3 onAxis = Geometry.ClosestOnSegment(a, b, position);
            Vector3 away = position - onAxis;
            return away.magnitude <= radius ? position : onAxis + away.normalized * radius;
        }

        /// <summary>Where the ray first meets the shape within maxDistance.</summary>
        internal virtual bool Raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            Capsule(out Vector3 a, out Vector3 b, out float radius);
            return Geometry.RayCapsule(ray, a, b, radius, maxDistance, out distance, out normal);
        }

        /// <summary>Sends a physics message (OnTriggerEnter, ...) to the scripts on this collider's object.</summary>
        internal void SendTo(string message, object argument)
        {
            foreach (MonoBehaviour b in gameObject.GetComponents<MonoBehaviour>())
                if (b.isActiveAndEnabled) Messages.Send(b, message, argument);
        }

        protected static float MaxAbs(Vector3 v) => Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 half = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                Quaternion r = transform.rotation;
                Vector3 ax = r * new Vector3(half.x, 0, 0), ay = r * new Vector3(0, half.y, 0), az = r * new Vector3(0, 0, half.z);
                var extents = new Vector3(
                    Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                    Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                    Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(transform.TransformPoint(center), extents * 2f);
            }
        }

        private Bounds LocalBox => new Bounds(center, size);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            return transform.TransformPoint(LocalBox.ClosestPoint(transform.InverseTransformPoint(position)));
        }

        internal override bool Raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 localOrigin = transform.InverseTransformPoint(ray.origin);
            Vector3 localEnd = transform.InverseTransformPoint(ray.GetPoint(1f));
            normal = Vector3.zero;
            distance = 0f;
            var localRay = new Ray(localOrigin, localEnd - localOrigin);
            if (!LocalBox.IntersectRay(localRay, out float localDistance)) return false;
            Vector3 localHit = localRay.GetPoint(localDistance);
            distance = Vector3.Distance(ray.origin, transform.TransformPoint(localHit));
            if (distance > maxDistance) return false;
            Vector3 off = Vector3.Scale(localHit - center, new Vector3(1f / Mathf.Max(size.x, 1E-06f), 1f / Mathf.Max(size.y, 1E-06f), 1f / Mathf.Max(size.z, 1E-06f)));
            int axis = Mathf.Abs(off.x) >= Mathf.Abs(off.y) && Mathf.Abs(off.x) >= Mathf.Abs(off.z) ? 0 : Mathf.Abs(off.y) >= Mathf.Abs(off.z) ? 1 : 2;
            Vector3 localNormal = Vector3.zero;
            localNormal[axis] = Mathf.Sign(off[axis]);
            normal = (transform.rotation * localNormal).normalized;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * radius * MaxAbs(transform.lossyScale) * 2f);

        internal override bool Capsule(out Vector3 a, out Vector3 b, out float r)
        {
            a = b = transform.TransformPoint(center);
            r = radius * MaxAbs(transform.lossyScale);
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        /// <summary>The axis the capsule runs along: 0 for X, 1 for Y, 2 for Z.</summary>
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                Capsule(out Vector3 a, out Vector3 b, out float r);
                Vector3 span = b - a;
                return new Bounds((a + b) * 0.5f, new Vector3(Mathf.Abs(span.x), Mathf.Abs(span.y), Mathf.Abs(span.z)) + Vector3.one * 2f * r);
            }
        }

        internal override bool Capsule(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 axis = Vector3.zero;
            axis[direction] = 1f;
            Vector3 scale = transform.lossyScale;
            r = radius * Mathf.Max(Mathf.Abs(scale[(direction + 1) % 3]), Mathf.Abs(scale[(direction + 2) % 3]));
            float half = Mathf.Max(0f, height * Mathf.Abs(scale[direction]) * 0.5f - r);
            Vector3 c = transform.TransformPoint(center), worldAxis = (transform.rotation * axis) * half;
            a = c - worldAxis;
            b = c + worldAxis;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                // This stub changes the velocity at once, so a read right after this call already
                // shows it; Unity stores forces and applies them during the next physics step.
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }

        /// <summary>A push away from the explosion, fading linearly to nothing at its radius.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            // This stub applies the push at once as force divided by mass, like an impulse, while
            // Unity's default mode is ForceMode.Force, which also scales by the time step. This
            // stub also has no upwards modifier or mode argument.
            Vector3 away = transform.position - explosionPosition;
            float falloff = explosionRadius > 0f ? 1f - Mathf.Clamp01(away.magnitude / explosionRadius) : 1f;
            velocity += away.normalized * explosionForce * falloff / mass;
        }

        /// <summary>
        /// This stub divides by mass; Unity turns torque into angular velocity through the body's
        /// inertia tensor, so spin rates differ between the two.
        /// </summary>
        public void AddTorque(float x, float y, float z) => angularVelocity += new Vector3(x, y, z) / mass * Time.fixedDeltaTime;
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }
}
