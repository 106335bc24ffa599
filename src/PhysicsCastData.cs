using Assets.Scripts.Types;
using UnityEngine;

/// <summary>
/// The shape an ability casts to find what it hits: a sphere or a cone of SphereRadius, or a
/// rectangle of BoxSize (width, length), placed CastDistanceFromOrigin ahead of its origin.
/// </summary>
public class PhysicsCastData : MonoBehaviour
{
    [SerializeField]
    private PhysicsCastType _type = PhysicsCastType.Sphere;

    [SerializeField]
    private float _sphereRadius = 1f;

    [SerializeField]
    [Tooltip("Half-angle of the cone, in degrees")]
    private float _coneAngle = 45f;

    [SerializeField]
    [Tooltip("Width (x) and length (y) of the rectangle")]
    private Vector2 _boxSize = Vector2.one;

    [SerializeField]
    private float _castDistanceFromOrigin;

    public PhysicsCastType Type { get { return _type; } }
    public float SphereRadius { get { return _sphereRadius; } }
    public float ConeAngle { get { return _coneAngle; } }
    public Vector2 BoxSize { get { return _boxSize; } }
    public float CastDistanceFromOrigin { get { return _castDistanceFromOrigin; } }

    /// <summary>
    /// How far the shape reaches past its start: the rectangle's length, else the radius.
    /// </summary>
    public float ActualRange
    {
        get { return _type == PhysicsCastType.Rectangle ? _boxSize.y : _sphereRadius; }
    }
}
