/*
 * Draws a laser beam each frame from this transform straight ahead, ending at the first hit on the
 * bullet-collision mask or at the maximum range. It scrolls the beam texture according to the
 * beam's length and moves the laser point to the end, facing along the beam.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LaserPointer : MonoBehaviour
{
    private const float DEFAULT_LASER_MAX_RANGE = 1000f;

    private LineRenderer _lineRenderer;
    private Material _material;

    /// <summary>
    /// Cached range parameter. Needed in case Update() occurs before the first Init() e.g NetworkManager prefab instantiation
    /// </summary>
    private float? _range;

    [SerializeField] private Transform _laserPoint;
    [SerializeField] private float _offsetMultiplier = 0.1f;

    private void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        // Reading .material gives this renderer its own instance, so the texture offset changes
        // below affect no other laser.
        _material = _lineRenderer.material;
    }

    public void Init(float range)
    {
        _range = range;
    }

    private void Update()
    {
        Vector3 raycastEndPoint;
        RaycastHit raycastHit;

        // Before Init is called, the range falls back to 1000 units.
        float finalRange = _range ?? DEFAULT_LASER_MAX_RANGE;

        bool hitTrace = Physics.Raycast(transform.position, transform.forward, out raycastHit, finalRange, Masks.BulletCollisions);

        if (hitTrace)
        {
            raycastEndPoint = raycastHit.point;
        }
        else
        {
            raycastEndPoint = transform.position + transform.forward * finalRange;
        }

        _lineRenderer.SetPosition(0, transform.position);
        _lineRenderer.SetPosition(1, raycastEndPoint);

        Vector3 movementDirection = raycastEndPoint - transform.position;
        // The offset grows with the beam's length, so a 50-unit beam with the 0.1 multiplier gets
        // an offset of 5.
        _material.mainTextureOffset = new Vector2(movementDirection.magnitude * _offsetMultiplier, 1);

        _laserPoint.position = raycastEndPoint;
        _laserPoint.forward = movementDirection.normalized;
    }
}
