// Stand-in for the engine's CharacterController, written from this project's callers: an upright capsule
// that Move displaces; shapes it then overlaps are reported with OnControllerColliderHit (no sliding).
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 velocity { get; private set; }

        public override Bounds bounds
        {
            get
            {
                Capsule(out Vector3 a, out Vector3 b, out float r);
                return new Bounds((a + b) * 0.5f, new Vector3(2f * r, (b - a).magnitude + 2f * r, 2f * r));
            }
        }

        internal override bool Capsule(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 scale = transform.lossyScale;
            r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
            float half = Mathf.Max(0f, height * Mathf.Abs(scale.y) * 0.5f - r);
            Vector3 c = transform.TransformPoint(center);
            a = c - Vector3.up * half;
            b = c + Vector3.up * half;
            return true;
        }

        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
            CollisionFlags flags = CollisionFlags.None;
            Capsule(out Vector3 a, out Vector3 b, out float r);
            foreach (Collider other in Physics.OverlapSphere((a + b) * 0.5f, (b - a).magnitude * 0.5f + r))
            {
                if (other == this || other.isTrigger) continue;
                Vector3 point = other.ClosestPoint(Geometry.ClosestOnSegment(a, b, other.ClosestPoint(transform.position)));
                if ((Geometry.ClosestOnSegment(a, b, point) - point).sqrMagnitude > r * r) continue;
                // This stub reports every contact as Sides and never sets the engine's Above (2)
                // or Below (4) flags, so nothing that tests those flags here ever sees them set.
                flags |= CollisionFlags.Sides;
                // This stub passes the whole motion vector as moveDirection, where Unity gives a
                // unit direction and the travelled length separately.
                SendTo("OnControllerColliderHit", new ControllerColliderHit(this, other, point, motion));
            }
            return flags;
        }
    }

    [System.Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1
    }

    public class ControllerColliderHit
    {
        internal ControllerColliderHit(CharacterController controller, Collider collider, Vector3 point, Vector3 moveDirection)
        {
            this.controller = controller;
            this.collider = collider;
            this.point = point;
            this.moveDirection = moveDirection;
        }

        public CharacterController controller { get; }
        public Collider collider { get; }
        public Vector3 point { get; }
        public Vector3 moveDirection { get; }
    }
}
