using System.Linq;
using Assets.Scripts.Types;
using UnityEngine;

/// <summary>
/// The overlap casts abilities use to find their targets, over the colliders in the layer mask.
/// Boxes and cones are tested on the ground plane, so height never keeps a collider out.
/// </summary>
public static class PhysicsCastingUtil
{
    /// <summary>
    /// Alternating projections between a collider and a convex shape converge on their closest
    /// points; a few steps settle the simple shapes colliders have.
    /// </summary>
    private const int ClosestPointSteps = 4;

    public static Collider[] Cast(Vector3 origin, Quaternion rotation, PhysicsCastData physicsCastData, int layerMask)
    {
        Vector3 forward = rotation * Vector3.forward;
        Vector3 start = origin + forward * physicsCastData.CastDistanceFromOrigin;
        switch (physicsCastData.Type)
        {
            case PhysicsCastType.Rectangle:
                return BoxCast(start + forward * (physicsCastData.BoxSize.y / 2f), rotation, physicsCastData.BoxSize, layerMask);
            case PhysicsCastType.Cone:
                return SphereCast(start, physicsCastData.SphereRadius, layerMask)
                    .Where(collider => IsInCone(collider, start, forward, physicsCastData.ConeAngle)).ToArray();
            default:
                return SphereCast(start, physicsCastData.SphereRadius, layerMask);
        }
    }

    public static Collider[] SphereCast(Vector3 center, float radius, int layerMask)
    {
        return Physics.OverlapSphere(center, radius, layerMask);
    }

    /// <summary>
    /// A box centred on center, size.x wide and size.y long along the rotation's forward.
    /// </summary>
    public static Collider[] BoxCast(Vector3 center, Quaternion rotation, Vector2 size, int layerMask)
    {
        Quaternion inverse = Quaternion.Inverse(rotation);
        return Physics.OverlapSphere(center, Mathf.Infinity, layerMask).Where(collider =>
        {
            Vector3 query = center;
            for (int i = 0; i < ClosestPointSteps; i++)
            {
                Vector3 local = inverse * (collider.ClosestPoint(query) - center);
                if (Mathf.Abs(local.x) <= size.x / 2f && Mathf.Abs(local.z) <= size.y / 2f)
                {
                    return true;
                }
                local.x = Mathf.Clamp(local.x, -size.x / 2f, size.x / 2f);
                local.z = Mathf.Clamp(local.z, -size.y / 2f, size.y / 2f);
                query = center + rotation * local;
            }
            return false;
        }).ToArray();
    }

    /// <summary>
    /// An upright capsule standing on position, like a character controller's.
    /// </summary>
    public static Collider[] CapsuleCast(Vector3 position, float height, float radius, int layerMask)
    {
        Vector3 bottom = position + Vector3.up * radius;
        Vector3 top = position + Vector3.up * Mathf.Max(radius, height - radius);
        return Physics.OverlapSphere((bottom + top) / 2f, (top - bottom).magnitude / 2f + radius, layerMask).Where(collider =>
        {
            Vector3 onAxis = (bottom + top) / 2f;
            for (int i = 0; i < ClosestPointSteps; i++)
            {
                Vector3 onCollider = collider.ClosestPoint(onAxis);
                onAxis = ClosestOnSegment(bottom, top, onCollider);
                if ((onCollider - onAxis).sqrMagnitude <= radius * radius)
                {
                    return true;
                }
            }
            return false;
        }).ToArray();
    }

    /// <summary>
    /// The position itself when a capsule fits there, else the nearest free spot on rings one
    /// capsule width apart, trying up to maxIterations rings; the position when none is free.
    /// </summary>
    public static Vector3 FindNearestCollisionFreeCapsuleCast(Vector3 position, float height, float radius, int maxIterations, int layerMask)
    {
        const int directions = 8;
        if (CapsuleCast(position, height, radius, layerMask).Length == 0)
        {
            return position;
        }

        for (int ring = 1; ring <= maxIterations; ring++)
        {
            for (int i = 0; i < directions; i++)
            {
                Vector3 candidate = position + Quaternion.Euler(0f, i * 360f / directions, 0f) * Vector3.forward * (ring * radius * 2f);
                if (CapsuleCast(candidate, height, radius, layerMask).Length == 0)
                {
                    return candidate;
                }
            }
        }

        return position;
    }

    private static bool IsInCone(Collider collider, Vector3 apex, Vector3 forward, float halfAngle)
    {
        Vector3 toTarget = collider.ClosestPoint(apex) - apex;
        toTarget.y = 0f;
        forward.y = 0f;
        return toTarget.sqrMagnitude < 1E-6f || Vector3.Angle(forward, toTarget) <= halfAngle;
    }

    private static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 point)
    {
        Vector3 ab = b - a;
        float length = ab.sqrMagnitude;
        return length < 1E-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(point - a, ab) / length);
    }
}
