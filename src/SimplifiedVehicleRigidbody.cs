using UnityEngine;

/// <summary>
/// A vehicle body moved by forces alone: a force changes the velocity by its size over the mass,
/// the velocity moves the vehicle each physics step, and drag slows it down.
/// </summary>
public class SimplifiedVehicleRigidbody : MonoBehaviour
{
    [SerializeField]
    private float _mass = 1f;

    [SerializeField, Tooltip("Share of the velocity lost per second")]
    private float _drag = 1f;

    private Vector3 _velocity;

    public void AddForce(Vector3 force)
    {
        _velocity += force / _mass;
    }

    private void FixedUpdate()
    {
        transform.position += _velocity * Time.fixedDeltaTime;
        _velocity *= Mathf.Clamp01(1f - _drag * Time.fixedDeltaTime);
    }
}
