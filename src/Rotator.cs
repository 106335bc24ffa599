using UnityEngine;

/// <summary>
/// Spins its transform around a local axis (given as Euler degrees per degree of turn) while
/// enabled.
/// </summary>
public class Rotator : MonoBehaviour
{
    [SerializeField]
    private Vector3 _axis = Vector3.forward;

    [SerializeField]
    [Tooltip("Degrees per second")]
    private float _speed = 360f;

    private void Update()
    {
        transform.Rotate(_axis * (_speed * Time.deltaTime));
    }
}
